using System;
using System.Diagnostics;
using System.IO;
using ap.installer.Utils;

namespace ap.installer.AppCore
{
    /// <summary>
    /// Kills every running process of the given executable (e.g. "Calmevik-Privacy.exe") and
    /// waits for each to exit.
    /// </summary>
    internal class StopProcess : IInstallationStep
    {
        private string _processName;

        public StopProcess(string processName)
        {
            _processName = processName;
        }

        public string StepName { get { return "StopProcess"; } }

        public void Init()
        {
            CommunicationUtils.SendFlowReport(StepName, string.Format("Stopping {0} ...", _processName), false);
        }

        public void Perform()
        {
            try
            {
                foreach (Process process in Process.GetProcessesByName(Path.GetFileNameWithoutExtension(_processName)))
                {
                    using (process)
                    {
                        process.Kill();
                        process.WaitForExit();
                    }
                }
            }
            catch (System.Exception exc)
            {
                throw new ap.installer.Exception.StopProcessException(exc) { Step = this };
            }
        }

        public void Report()
        {
            CommunicationUtils.SendFlowReport(StepName, string.Format("{0} has been stopped", _processName), true);
        }
    }
}
