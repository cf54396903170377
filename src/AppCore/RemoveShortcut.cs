using System;
using System.IO;
using ap.installer.Utils;

namespace ap.installer.AppCore
{
    /// <summary>
    /// Deletes the product's start-menu folder (all users, or the current user's for nonadmin and
    /// for enablewp, which replaces the per-user install), when it exists.
    /// </summary>
    internal class RemoveShortcut : IInstallationStep
    {
        private string[] _args;

        public RemoveShortcut(params string[] args)
        {
            _args = args;
        }

        public string StepName { get { return "RemoveShortcut"; } }

        public void Init()
        {
            CommunicationUtils.SendFlowReport(StepName, "Removing shortcuts ...", false);
        }

        public void Perform()
        {
            try
            {
                var cmd = new CmdLineArgs(_args.Length > 0 ? _args : Environment.GetCommandLineArgs());
                string folder = cmd.CheckArg("nonadmin") || cmd.CheckArg("enablewp") ? InstallUtils.GetStartMenuPathNonAdmin() : InstallUtils.GetStartMenuPath();
                if (Directory.Exists(folder))
                {
                    Directory.Delete(folder, true);
                }
            }
            catch (System.Exception exc)
            {
                throw new ap.installer.Exception.RemoveFolderException(exc) { Step = this };
            }
        }

        public void Report()
        {
            CommunicationUtils.SendFlowReport(StepName, "Shortcuts have been removed", true);
        }
    }
}
