/*
 * Fetches the installation archive with bounded retries. Perform resolves the URL once, then
 * repeats Download and the optional Validator check until an attempt yields an accepted file.
 * Download streams the HTTP response straight into a fixed path inside the target folder,
 * overwriting the previous attempt. The URL comes from ServiceDataCollector unless --url is given,
 * so GetFeatureFlagDataStep is expected to run first.
 */
using System;
using System.IO;
using System.Net;
using ap.installer.Utils;

namespace ap.installer.AppCore
{
    /// <summary>
    /// Downloads the package (from --url= or the feature-flag package address) into a folder,
    /// trying again up to the given number of attempts until the file passes the Validator.
    /// </summary>
    internal class DownloadStep : IInstallationStep
    {
        private readonly string _file;
        private readonly TimeSpan _timeout;
        private readonly int _retries;
        private readonly string[] _args;

        /// <summary>
        /// Called with the downloaded path and null; returning false counts as a failed attempt.
        /// Left null, the first completed download is accepted.
        /// </summary>
        public Func<string, string, bool> Validator { get; set; }

        public DownloadStep(bool webProtection, string folder, TimeSpan timeout, int retries, params string[] args)
        {
            // The archive name depends on whether the web-protection package or the main package
            // is being fetched.
            _file = Path.Combine(folder, webProtection ? StringUtils.WebprotectionZipFileName : StringUtils.APZipFileName);
            _timeout = timeout;
            _retries = retries;
            _args = args;
        }

        public string StepName { get { return "DownloadStep"; } }

        public void Init()
        {
            CommunicationUtils.SendFlowReport(StepName, "Downloading package ...", false);
        }

        public void Perform()
        {
            string url = new CmdLineArgs(_args).GetArgValue("url") ?? CommunicationUtils.ServiceDataCollector.PackageUrl;
            System.Exception lastError = null;

            // _retries is the total number of attempts; with 0 or less, no request is made and the
            // step throws DownloadException without an inner exception.
            for (int attempt = 0; attempt < _retries; attempt++)
            {
                try
                {
                    Download(url);
                    if (Validator == null || Validator(_file, null))
                    {
                        return;
                    }
                    // A download that completed but was rejected clears the earlier error. E.g.
                    // attempts 1 and 2 throw, then attempt 3 fails validation: the
                    // DownloadException thrown carries no inner exception.
                    lastError = null;
                }
                catch (System.Exception exc)
                {
                    lastError = exc;
                }
            }

            if (lastError != null)
            {
                throw new ap.installer.Exception.DownloadException(lastError) { Step = this };
            }
            throw new ap.installer.Exception.DownloadException() { Step = this };
        }

        private void Download(string url)
        {
            var request = (HttpWebRequest)WebRequest.Create(url);
            // The same value bounds both the wait for the response and each read of the body; it
            // is converted to int milliseconds, so it must fit that range.
            request.Timeout = (int)_timeout.TotalMilliseconds;
            request.ReadWriteTimeout = (int)_timeout.TotalMilliseconds;

            using (var response = request.GetResponse())
            using (var stream = response.GetResponseStream())
            using (var file = File.Create(_file))
            {
                stream.CopyTo(file);
            }
        }

        public void Report()
        {
            CommunicationUtils.SendFlowReport(StepName, "Package has been downloaded", true);
        }
    }
}
