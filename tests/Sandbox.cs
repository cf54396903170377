using System;
using System.CodeDom.Compiler;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using ap.installer.Utils;
using ICSharpCode.SharpZipLib.Zip;
using Microsoft.CSharp;
using Microsoft.Win32;

[assembly: Xunit.CollectionBehavior(DisableTestParallelization = true)]

namespace ap.installer.Tests
{
    /// <summary>
    /// One test's machine: the installer's folders under a temporary folder, the vendor's services
    /// answered by a listener on 127.0.0.1, a few registry keys Windows always has, and on Dispose
    /// every file and registry key the installer wrote removed again.
    /// </summary>
    internal sealed class Sandbox : IDisposable
    {
        private static readonly string[] VendorServices =
        {
            "https://flow.telemetry.example/", "https://stats-events.example/", "http://staging-cloudflow.vendor.example/",
            "https://featureflags.vendor.example/", "https://sandbox-featureflags-api.vendor.example/",
            "https://acs.vendor.example/", "https://acscdn.vendor.example/"
        };

        private static readonly string[] MicrosoftKeys =
        {
            @"SOFTWARE\Microsoft\NET Framework Setup\NDP\v4", @"SOFTWARE\Microsoft\Windows\CurrentVersion\Uninstall"
        };

        private static readonly HttpListener Listener = new HttpListener();
        private static readonly Dictionary<string, Queue<byte[]>> Answers = new Dictionary<string, Queue<byte[]>>();
        private static readonly Dictionary<string, HttpStatusCode> Statuses = new Dictionary<string, HttpStatusCode>();
        private static readonly List<KeyValuePair<string, string>> Received = new List<KeyValuePair<string, string>>();
        private static readonly Lazy<byte[]> AppBytes = new Lazy<byte[]>(CompileApp);

        internal static readonly string ListenerUrl;
        private static readonly string SystemPath = Environment.GetEnvironmentVariable("PATH");

        static Sandbox()
        {
            var probe = new TcpListener(IPAddress.Loopback, 0);
            probe.Start();
            ListenerUrl = string.Format("http://127.0.0.1:{0}/", ((IPEndPoint)probe.LocalEndpoint).Port);
            probe.Stop();
            Listener.Prefixes.Add(ListenerUrl);
            Listener.Start();
            new Thread(Serve) { IsBackground = true }.Start();
            foreach (string service in VendorServices)
            {
                WebRequest.RegisterPrefix(service, new ToListener());
            }
        }

        /// <summary>
        /// The install id of the Statistics.txt files every sandbox starts with: writing a new one
        /// sets the folder's ACL, which Mono cannot.
        /// </summary>
        internal const string InstallId = "0b6f3a9e-2c4d-4e8f-a1b2-c3d4e5f60718";

        internal readonly string Root = Path.Combine(Path.GetTempPath(), "installer-test-" + Guid.NewGuid().ToString("N"));

        /// <summary>
        /// The installer writes under SOFTWARE\Calmevik of HKLM and HKCU, and the sandbox adds keys
        /// Windows has under SOFTWARE\Microsoft: a registry that has either already is not the
        /// tests' own. A SOFTWARE key the sandbox makes goes with it.
        /// </summary>
        private static readonly RegistryKey[] Hives = { Registry.LocalMachine, Registry.CurrentUser };
        private readonly bool[] _hadSoftware = Hives.Select(hive => hive.OpenSubKey("SOFTWARE") != null).ToArray();

        internal Sandbox()
        {
            if (Hives.Any(hive => hive.OpenSubKey(@"SOFTWARE\Microsoft") != null || hive.OpenSubKey(@"SOFTWARE\Calmevik") != null))
            {
                throw new InvalidOperationException("The tests need a registry of their own, without SOFTWARE\\Microsoft or SOFTWARE\\Calmevik.");
            }
            Environment.SetEnvironmentVariable("ProgramFiles", Path.Combine(Root, "ProgramFiles"));
            Environment.SetEnvironmentVariable("XDG_CONFIG_HOME", Path.Combine(Root, "AppData"));
            Environment.SetEnvironmentVariable("XDG_DATA_HOME", Path.Combine(Root, "LocalAppData"));
            Environment.SetEnvironmentVariable("PATH", Path.Combine(Root, "bin") + Path.PathSeparator + SystemPath);
            Directory.CreateDirectory(Path.Combine(Root, "bin"));
            InstallUtils.APAppDataPath = Path.Combine(InstallUtils.GetAppDataFolder(), @"Calmevik\Calmevik Privacy\");
            foreach (string key in MicrosoftKeys)
            {
                Registry.LocalMachine.CreateSubKey(key).Close();
                Registry.CurrentUser.CreateSubKey(key).Close();
            }
            using (RegistryKey cryptography = Registry.LocalMachine.CreateSubKey(@"SOFTWARE\Microsoft\Cryptography"))
            {
                cryptography.SetValue("MachineGuid", "5f8a3c52-6f1e-4d7b-9d2a-3b1c7e0f4a61");
            }

            foreach (string options in new[] { InstallUtils.GetOptionsFolder(), InstallUtils.GetAppDataOptionsFolder() })
            {
                Directory.CreateDirectory(options);
                File.WriteAllText(Path.Combine(options, StringUtils.StatisticsTxtFileName), "{ \"install_id\" : \"" + InstallId + "\"}");
            }

            CommunicationUtils.CurrentScenario = CommunicationUtils.Scenarion.None;
            CommunicationUtils.IsPreprod = false;
            CommunicationUtils.ServiceDataCollector.IsWebProtection = false;
            CommunicationUtils.ServiceDataCollector.PackageUrl = null;
            var data = CommunicationUtils.DataCollector;
            data.Partner = data.Campaign = string.Empty;
            data.InstallId = data.MachineId = data.ErrorDescription = null;
            lock (Answers)
            {
                Answers.Clear();
                Statuses.Clear();
                Received.Clear();
            }
        }

        public void Dispose()
        {
            for (int i = 0; i < Hives.Length; i++)
            {
                Hives[i].DeleteSubKeyTree(_hadSoftware[i] ? @"SOFTWARE\Microsoft" : "SOFTWARE", false);
                Hives[i].DeleteSubKeyTree(@"SOFTWARE\Calmevik", false);
            }
            Registry.ClassesRoot.DeleteSubKeyTree("CalmevikPrivacy", false);
            Directory.Delete(Root, true);
            File.Delete(Path.Combine(Path.GetTempPath(), StringUtils.APZipFileName));
            if (Directory.Exists(InstallUtils.GetCalmevikProgramDataFolder()))
            {
                Directory.Delete(InstallUtils.GetCalmevikProgramDataFolder(), true);
            }
        }

        /// <summary>
        /// The bodies the listener answers a path with, one a request; the last one stays. Null
        /// answers 500. Unknown paths are answered with {}.
        /// </summary>
        internal string Answer(string path, params byte[][] bodies)
        {
            lock (Answers)
            {
                Answers[path] = new Queue<byte[]>(bodies);
            }
            return ListenerUrl + path;
        }

        /// <summary>
        /// The status the listener answers a path with, in place of 200.
        /// </summary>
        internal void Status(string path, HttpStatusCode status)
        {
            lock (Answers)
            {
                Statuses[path] = status;
            }
        }

        /// <summary>
        /// What reached the listener: the path and query, and the body.
        /// </summary>
        internal static List<KeyValuePair<string, string>> Requests(string startOfPath)
        {
            lock (Answers)
            {
                return Received.Where(r => r.Key.StartsWith(startOfPath)).ToList();
            }
        }

        /// <summary>
        /// A package as the vendor serves it: the app under Application/, and the given files.
        /// </summary>
        internal static byte[] Package(params string[] moreFiles)
        {
            var zip = new MemoryStream();
            using (var stream = new ZipOutputStream(zip))
            {
                foreach (string name in new[] { "Application/" + InstallUtils.ApProcessName }.Concat(moreFiles))
                {
                    stream.PutNextEntry(new ZipEntry(name));
                    byte[] content = name.EndsWith(InstallUtils.ApProcessName) ? AppBytes.Value : Encoding.UTF8.GetBytes(name);
                    stream.Write(content, 0, content.Length);
                }
            }
            return zip.ToArray();
        }

        /// <summary>
        /// Puts a small program at path that, each time it runs, adds a line with its arguments
        /// (joined by |) to path + ".args". Mono runs it as the installer would run the app; marked
        /// executable, it is also found on PATH.
        /// </summary>
        internal static string PlaceApp(string path)
        {
            Directory.CreateDirectory(Path.GetDirectoryName(path));
            File.WriteAllBytes(path, AppBytes.Value);
            System.Diagnostics.Process.Start("chmod", "+x \"" + path + "\"").WaitForExit();
            return path;
        }

        /// <summary>
        /// The argument lines the app at path ran with, waiting a while for one not waited for.
        /// </summary>
        internal static string[] RunsOf(string path, int expected = 1)
        {
            string file = path + ".args";
            for (int i = 0; i < 100 && (!File.Exists(file) || File.ReadAllLines(file).Length < expected); i++)
            {
                Thread.Sleep(100);
            }
            return File.Exists(file) ? File.ReadAllLines(file) : new string[0];
        }

        private static byte[] CompileApp()
        {
            string exe = Path.Combine(Path.GetTempPath(), "installer-test-app-" + Guid.NewGuid().ToString("N") + ".exe");
            var options = new CompilerParameters { GenerateExecutable = true, OutputAssembly = exe };
            CompilerResults result = new CSharpCodeProvider().CompileAssemblyFromSource(options,
                "[assembly: System.Reflection.AssemblyFileVersion(\"2.1.0.0\")]\n" +
                "[assembly: System.Reflection.AssemblyInformationalVersion(\"2.1.0.0\")]\n" +
                "static class App { static void Main(string[] args) { System.IO.File.AppendAllText(" +
                "System.Reflection.Assembly.GetEntryAssembly().Location + \".args\", string.Join(\"|\", args) + \"\\n\"); } }");
            if (result.Errors.HasErrors)
            {
                throw new InvalidOperationException(result.Errors[0].ToString());
            }
            byte[] bytes = File.ReadAllBytes(exe);
            File.Delete(exe);
            return bytes;
        }

        private static void Serve()
        {
            while (true)
            {
                HttpListenerContext context = Listener.GetContext();
                string path = context.Request.Url.PathAndQuery.TrimStart('/');
                byte[] body = Encoding.UTF8.GetBytes("{}");
                HttpStatusCode status;
                lock (Answers)
                {
                    Received.Add(new KeyValuePair<string, string>(path, new StreamReader(context.Request.InputStream).ReadToEnd()));
                    Queue<byte[]> answers;
                    if (Answers.TryGetValue(path, out answers))
                    {
                        body = answers.Count > 1 ? answers.Dequeue() : answers.Peek();
                    }
                    if (!Statuses.TryGetValue(path, out status))
                    {
                        status = HttpStatusCode.OK;
                    }
                }
                context.Response.StatusCode = body == null ? 500 : (int)status;
                context.Response.OutputStream.Write(body ?? new byte[0], 0, body == null ? 0 : body.Length);
                context.Response.Close();
            }
        }

        /// <summary>
        /// Sends a request for a vendor service to the listener, as /host/path.
        /// </summary>
        private class ToListener : IWebRequestCreate
        {
            public WebRequest Create(Uri uri)
            {
                return WebRequest.CreateDefault(new Uri(ListenerUrl + uri.Host + uri.PathAndQuery));
            }
        }
    }
}
