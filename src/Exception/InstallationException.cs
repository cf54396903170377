/*
 * Base for the installer's failure types: it holds an optional inner cause and the failing Step.
 * Report formats both into a trace line and the shared error description, then sends an error
 * result through the report step that matches CommunicationUtils.CurrentScenario at call time.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using ap.installer.AppCore;
using ap.installer.Utils;

namespace ap.installer.Exception
{
    class InstallationException : System.Exception
    {
        /// <summary>
        /// Install and Update both send the install-error report and Uninstall sends the
        /// uninstall-error one; every exception instance builds its own copy of this map.
        /// </summary>
        private Dictionary<CommunicationUtils.Scenarion, ExceptionReporter> _reporter = new Dictionary<CommunicationUtils.Scenarion, ExceptionReporter>
        {
          {CommunicationUtils.Scenarion.Install,    () => new ReportInstallationResultStep(ReportInstallationResultStep.InstallState.Error).Perform()},
          {CommunicationUtils.Scenarion.Uninstall , () => new ReportUnInstallationResultStep(ReportUnInstallationResultStep.UnInstallState.Error).Perform()},
          {CommunicationUtils.Scenarion.Update,     () => new ReportInstallationResultStep(ReportInstallationResultStep.InstallState.Error).Perform()}

        };

        private delegate void ExceptionReporter();

        internal IInstallationStep Step { get; set; }

        public InstallationException()
        {
        }

        public InstallationException(System.Exception ex)
            : base(string.Empty, ex)
        {
        }

        internal virtual void Report()
        {
            String exceptionName = GetType().Name;
            String stepName = Step != null ? Step.GetType().Name : "Unknown step";
            // Example: a DownloadException with Step unset yields "DownloadException failed
            // Unknown step Exception " followed by the inner exception's text.
            String reportMessage = string.Format("{0} failed {1} Exception {2}", exceptionName, stepName, InnerException);

            Trace.WriteLine(reportMessage);

            CommunicationUtils.DataCollector.ErrorDescription = reportMessage;
           
            // With the scenario set to None, only the trace line and the stored description are
            // produced.
            if (CommunicationUtils.CurrentScenario != CommunicationUtils.Scenarion.None)
                _reporter[CommunicationUtils.CurrentScenario]();
        }
    }
}
