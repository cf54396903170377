using System;
using System.Diagnostics;
using System.IO;
using System.ServiceProcess;
using ap.installer.Utils;

namespace ap.installer.AppCore
{
    /// <summary>
    /// Stops and deletes a Windows service, then kills any process still running from its
    /// executable. With failOnError false a failure is only traced and the procedure goes on.
    /// </summary>
    internal class UnInstallService : IInstallationStep
    {
        private string _serviceName;
        private string _exeName;
        private bool _failOnError;

        public UnInstallService(string serviceName, string exeName, bool failOnError)
        {
            _serviceName = serviceName;
            _exeName = exeName;
            _failOnError = failOnError;
        }

        public string StepName { get { return "UnInstallService"; } }

        public void Init()
        {
            CommunicationUtils.SendFlowReport(StepName, string.Format("Removing service {0} ...", _serviceName), false);
        }

        public void Perform()
        {
            try
            {
                using (var service = new ServiceController(_serviceName))
                {
                    if (service.Status != ServiceControllerStatus.Stopped)
                    {
                        service.Stop();
                        service.WaitForStatus(ServiceControllerStatus.Stopped, TimeSpan.FromSeconds(30));
                    }
                }

                new ExecuteCommandStep(StringUtils.SCEXEName, "delete", _serviceName) { HideWindow = true }.Perform();

                foreach (Process process in Process.GetProcessesByName(Path.GetFileNameWithoutExtension(_exeName)))
                {
                    using (process)
                    {
                        process.Kill();
                        process.WaitForExit();
                    }
                }
            }
            catch (ap.installer.Exception.ExecuteCommandException exc)
            {
                if (_failOnError)
                {
                    exc.Step = this;
                    throw;
                }
                Trace.WriteLine(string.Format("Exception in UnInstallService {0}: {1}", _serviceName, exc));
            }
            catch (System.Exception exc)
            {
                if (_failOnError)
                {
                    throw new ap.installer.Exception.ExecuteCommandException(exc) { Step = this };
                }
                Trace.WriteLine(string.Format("Exception in UnInstallService {0}: {1}", _serviceName, exc));
            }
        }

        public void Report()
        {
            CommunicationUtils.SendFlowReport(StepName, string.Format("Service {0} has been removed", _serviceName), true);
        }
    }
}
