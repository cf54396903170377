using System;
using System.Diagnostics;
using Newtonsoft.Json;

namespace ap.installer.Utils
{
    /// <summary>
    /// What a procedure shares with its steps and views: the scenario that runs, the progress
    /// event, the data the result reports send, and the flow reports sent to the event service.
    /// </summary>
    class CommunicationUtils
    {
        /// <summary>
        /// InstallationProgressView.CancelReport is indexed by this order.
        /// </summary>
        internal enum Scenarion
        {
            None,
            Install,
            Update,
            Uninstall
        }

        internal static Scenarion CurrentScenario { get; set; }

        /// <summary>
        /// Set by the start from --preprod: reports then go to the staging event service and the
        /// web protection uses the preprod safety page.
        /// </summary>
        internal static bool IsPreprod { get; set; }

        /// <summary>
        /// A positive totalSteps starts a new count of steps; 0 is one more step of the current one.
        /// </summary>
        internal delegate void ProgressHandler(int totalSteps, string msg);

        internal static event ProgressHandler ReportProgress;

        internal static void InitProgressCounter(int totalSteps, string msg)
        {
            ReportProgress?.Invoke(totalSteps, msg);
        }

        /// <summary>
        /// Sends what a step is doing to the event service. A message sent while the step starts
        /// (done is false) is also shown as the next progress step.
        /// </summary>
        internal static void SendFlowReport(string step, string msg, bool done = true)
        {
            Trace.WriteLine(string.Format("{0}: {1}", step, msg));
            if (!done)
            {
                ReportProgress?.Invoke(0, msg);
            }

            var flowReport = new
            {
                Scenario = CurrentScenario.ToString(),
                Step = step,
                Message = msg,
                Done = done,
                InstallId = DataCollector.InstallId,
                MachineId = DataCollector.MachineId,
                Partner = DataCollector.Partner,
                Campaign = DataCollector.Campaign,
                Version = DataCollector.Version
            };
            RestUtils.SendReport(JsonConvert.SerializeObject(flowReport), "InstallerFlow");
        }

        internal static InstallDataCollector DataCollector { get; } = new InstallDataCollector();

        /// <summary>
        /// The values the result reports send, filled by the steps that learn them.
        /// </summary>
        internal class InstallDataCollector
        {
            public string Version { get; set; } = InstallUtils.GetSelfVersion();
            public string InstallDate { get; set; } = DateTime.Now.ToString("yyyyMMdd");
            public string Campaign { get; set; } = string.Empty;
            public string Partner { get; set; } = string.Empty;
            public string InstallId { get; set; }
            public string MachineId { get; set; }
            public int Homepage { get; set; }
            public int Search { get; set; }
            public string ErrorDescription { get; set; }
            public bool RestoreHomepage { get; set; }
            public bool RestoreSearch { get; set; }
        }

        internal static class ASDataCollector
        {
            internal static string ActiveEventUrl
            {
                get { return IsPreprod ? StringUtils.StagingEventURL : StringUtils.EventURL; }
            }
        }

        /// <summary>
        /// What the feature-flag service tells for this install, filled by GetFeatureFlagDataStep.
        /// </summary>
        internal static class ServiceDataCollector
        {
            internal static bool IsWebProtection { get; set; }

            /// <summary>
            /// Where DownloadStep gets the package when no --url= is given.
            /// </summary>
            internal static string PackageUrl { get; set; }
        }
    }
}
