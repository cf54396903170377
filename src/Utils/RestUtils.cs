/*
 * Sends the installer's HTTP requests. SendErrorEvent gathers install details from
 * CommunicationUtils.DataCollector and InstallUtils into a JSON object. SendReport wraps that
 * object under a "Data" key and posts it to the event endpoint through SendPostRequest. These
 * three reporting methods catch every exception and only trace it, while SendGetRequest builds its
 * address with BuildUri and lets errors reach the caller. ServiceUtils separately checks whether a
 * Windows service with a given name is installed.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Diagnostics;
using System.Linq;
using System.Text;
using System.Net;
using Newtonsoft.Json;
using ap.installer.Utils;

namespace ap.installer.Utils
{
    public static class RestUtils
    {
        /// <summary>
        /// SendReport adds the Type, ProductID and EventVersion query parameters to this base
        /// address.
        /// </summary>
        private const string EventUrl = "https://flow.telemetry.example/v1/event-stat";

        /// <summary>
        /// Send error report to the event statistics server
        /// </summary>
        internal static void SendErrorEvent(string type, string message)
        {
            // Any failure, including reading the data collector or serializing, is traced and
            // dropped so that reporting an error never throws into the caller.
            try
            {
                var dataCollector = CommunicationUtils.DataCollector;
                // JsonConvert writes these property names as they stand, such as "InstallId", so
                // renaming one changes the JSON the server receives. Language comes from the
                // installed OS UI culture, not the current thread's culture.
                var detectReportRequest = new
                {
                    Campaign = dataCollector.Campaign,
                    InstallId = dataCollector.InstallId,
                    Language = System.Globalization.CultureInfo.InstalledUICulture.TwoLetterISOLanguageName,
                    MachineId = dataCollector.MachineId,
                    Partner = dataCollector.Partner,
                    OSVersion = InstallUtils.GetOSVersion(),
                    Version = dataCollector.Version,
                    Message = message
                };
                string progRequest = JsonConvert.SerializeObject(detectReportRequest);
                RestUtils.SendReport(progRequest, type);
            }
            catch (System.Exception error)
            {
                Trace.WriteLine(string.Format("Failed to report progress in SendErrorEvent: {0}", error));
            }
        }

        /// <summary>
        /// Exceptions from BuildUri, the network or a non-OK status reach the caller. If the
        /// response has no stream, an empty string is returned.
        /// </summary>
        public static string SendGetRequest(string url, IList<KeyValuePair<string, string>> parameters = null)
        {
            var uri = BuildUri(url, parameters);
            var webReq = (HttpWebRequest)WebRequest.Create(uri);
            webReq.Method = "GET";

            using (var webResponse = (HttpWebResponse)webReq.GetResponse())
            {
                var responseString = string.Empty;
                // GetResponse already throws WebException for error statuses, so this check sees
                // other codes such as 204.
                if (webResponse.StatusCode != HttpStatusCode.OK)
                {
                    var msg = String.Format("Request failed. Received HTTP {0}", webResponse.StatusCode);
                    throw new ApplicationException(msg);
                }

                using (var stream = webResponse.GetResponseStream())
                {
                    if (stream != null)
                    {
                        using (var responseStreamReader = new StreamReader(stream))
                        {
                            responseString = responseStreamReader.ReadToEnd();
                        }
                    }
                }
                return responseString;
            }
        }

        private static Uri BuildUri(string url, IList<KeyValuePair<string, string>> parameters = null)
        {
            var builder = new StringBuilder(url);
            if (parameters != null)
            {
                builder.Append("?");
                var needAppend = false;
                foreach (var parameter in parameters)
                {
                    // The flag puts "&" before every pair except the first.
                    if (needAppend)
                    {
                        builder.Append("&");
                    }
                    else
                    {
                        needAppend = true;
                    }

                    builder.AppendFormat("{0}={1}", parameter.Key, parameter.Value);
                }
            }

            return new Uri(builder.ToString());
        }

        /// <summary>
        /// Report event
        /// </summary>
        public static void SendReport(string progRequest, string type)
        {
            String url = string.Empty;
            String body = string.Empty;
            try
            {
                string productID = "ap";
                string eventVersion = "1";

                // For type "error" this gives the base address followed by
                // "?Type=error&ProductID=ap&EventVersion=1".
                url = String.Format("{0}?Type={1}&ProductID={2}&EventVersion={3}",
                    EventUrl,
                    type,
                    productID,
                    eventVersion);

                // Doubled braces are literal braces in String.Format, so {"Message":"x"} becomes
                // {"Data": {"Message":"x"}}. progRequest must already be valid JSON for the body
                // to be valid.
                body = String.Format("{{\"Data\": {0}}}", progRequest);
                RestUtils.SendPostRequest(url, body);
            }
            catch (System.Exception error)
            {
                Trace.WriteLine(string.Format("Failed to report progress in SendReport: {0}", error));
            }
        }

        public static String SendPostRequest(string url, string body)
        {
            // Returns the response text only for HTTP 200 with a readable stream. Every other
            // outcome, including any caught exception, falls through to null.
            try
            {
                var webReq = (HttpWebRequest)WebRequest.Create(url);

                var data = Encoding.UTF8.GetBytes(body);

                webReq.Method = "POST";
                webReq.ContentType = "application/json";
                // This must be set before GetRequestStream and must equal the byte count, which
                // for UTF-8 can exceed the character count.
                webReq.ContentLength = data.Length;
                // A null Proxy sends the request directly and ignores the system proxy settings.
                webReq.Proxy = null;

                using (Stream stream = webReq.GetRequestStream())
                {
                    stream.Write(data, 0, data.Length);
                }
                using (var webResponse = (HttpWebResponse)webReq.GetResponse())
                {
                    if (webResponse.StatusCode == HttpStatusCode.OK)
                    {
                        Stream responseStream = webResponse.GetResponseStream();

                        if (responseStream != null)
                        {
                            using (var reader = new StreamReader(responseStream))
                            {
                                return reader.ReadToEnd();
                            }
                        }
                    }
                    else
                    {
                        Trace.WriteLine("response status code :" + webResponse.StatusCode);
                    }
                }
            }
            catch (System.Exception error)
            {
                Trace.WriteLine(string.Format("Failed to report progress in SendPostRequest: {0}", error));

            }

            return null;
        }
    }

    class ServiceUtils
    {
        internal static Boolean isServiceExist(String _name)
        {
            var services = System.ServiceProcess.ServiceController.GetServices();
            // ServiceName is compared with ordinal, case-sensitive equality, so "Spooler" does not
            // match "spooler".
            var service = services.FirstOrDefault(s => s.ServiceName == _name);
            return service == null ? false : true;
        }
    }
}
