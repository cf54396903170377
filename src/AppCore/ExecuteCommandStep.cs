using System.Diagnostics;
using ap.installer.Utils;

namespace ap.installer.AppCore
{
    /// <summary>
    /// Starts a program with the given arguments, joined by spaces as they are. By default it waits
    /// for the program to exit; its exit code is not checked. A program that cannot be started
    /// fails the step with ExecuteCommandException.
    /// </summary>
    internal class ExecuteCommandStep : IInstallationStep
    {
        protected string _fileName;
        protected string[] _args;

        public bool WaitForExit { get; set; } = true;

        /// <summary>
        /// Starts the program elevated, through the shell's runas verb.
        /// </summary>
        public bool AsAdmin { get; set; }

        /// <summary>
        /// Starts the program in the desktop user's session (the one of UserName when that is
        /// given), for an installer that runs under the system account.
        /// </summary>
        public bool AsUser { get; set; }

        public string UserName { get; set; }

        public bool HideWindow { get; set; }

        /// <summary>
        /// Shown as the step's progress message; without it Init names the program.
        /// </summary>
        public string InitMessage { get; set; }

        public string WorkingFolder { get; set; }

        internal ExecuteCommandStep(string fileName, params string[] args)
        {
            _fileName = fileName;
            _args = args;
        }

        public string StepName { get { return "ExecuteCommand"; } }

        public void Init()
        {
            CommunicationUtils.SendFlowReport(StepName, InitMessage ?? string.Format("Executing {0} ...", _fileName), false);
        }

        public void Perform()
        {
            try
            {
                string arguments = string.Join(" ", _args);
                if (AsUser)
                {
                    ProcessAsUser.Start(_fileName, arguments, WorkingFolder, UserName, WaitForExit);
                    return;
                }

                var startInfo = new ProcessStartInfo(_fileName, arguments)
                {
                    UseShellExecute = AsAdmin,
                    WorkingDirectory = WorkingFolder ?? string.Empty,
                    CreateNoWindow = HideWindow,
                    WindowStyle = HideWindow ? ProcessWindowStyle.Hidden : ProcessWindowStyle.Normal
                };
                if (AsAdmin)
                {
                    startInfo.Verb = "runas";
                }

                using (Process process = Process.Start(startInfo))
                {
                    if (WaitForExit)
                    {
                        process.WaitForExit();
                    }
                }
            }
            catch (System.Exception exc)
            {
                throw new ap.installer.Exception.ExecuteCommandException(exc) { Step = this };
            }
        }

        public void Report()
        {
            CommunicationUtils.SendFlowReport(StepName, string.Format("{0} has been executed", _fileName), true);
        }
    }
}
