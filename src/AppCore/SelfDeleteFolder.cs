using System;
using System.IO;
using ap.installer.Utils;

namespace ap.installer.AppCore
{
    /// <summary>
    /// When execute is true, starts a hidden batch script that keeps trying to delete the folder
    /// until it is gone (the installer may still run from it), then deletes itself.
    /// </summary>
    internal class SelfDeleteFolder : IInstallationStep
    {
        private string _folder;
        private bool _execute;
        private string _template = @"
:Repeat
rmdir ""{0}"" /S /Q
if exist ""{0}"" goto Repeat
del ""{1}""";

        public SelfDeleteFolder(string folder, bool execute)
        {
            _folder = folder;
            _execute = execute;
        }

        public string StepName { get { return "SelfDeleteFolder"; } }

        public void Init()
        {
            CommunicationUtils.SendFlowReport(StepName, string.Format("Marking {0} for removal ...", _folder), false);
        }

        public void Perform()
        {
            if (!_execute)
            {
                return;
            }

            try
            {
                string script = Path.Combine(Path.GetTempPath(), "SelfDelete_" + Guid.NewGuid().ToString("N") + ".bat");
                File.WriteAllText(script, string.Format(_template, _folder, script));
                new ExecuteCommandStep(StringUtils.CMDEXEName, "/C", "\"" + script + "\"") { HideWindow = true, WaitForExit = false }.Perform();
            }
            catch (System.Exception exc)
            {
                throw new ap.installer.Exception.RemoveFolderException(exc) { Step = this };
            }
        }

        public void Report()
        {
            CommunicationUtils.SendFlowReport(StepName, string.Format("{0} has been marked for removal", _folder), true);
        }
    }
}
