using System;
using ap.installer.Utils;

namespace ap.installer.AppCore
{
    /// <summary>
    /// Removes the product's uninstall entry (HKLM, or HKCU for nonadmin and for enablewp, which
    /// replaces the per-user install) and hands the old install date to Installed, so the update
    /// can write the new entry with it.
    /// </summary>
    internal class RemoveUninstallInfoStep : IInstallationStep
    {
        internal delegate void InstalledDate(string installedDate);

        internal InstalledDate Installed { get; set; }

        private string[] _args;

        public RemoveUninstallInfoStep(params string[] args)
        {
            _args = args;
        }

        public string StepName { get { return "RemoveUninstallInfoStep"; } }

        public void Init()
        {
            CommunicationUtils.SendFlowReport(StepName, "Removing uninstall info ...", false);
        }

        public void Perform()
        {
            try
            {
                var cmd = new CmdLineArgs(_args.Length > 0 ? _args : Environment.GetCommandLineArgs());
                string date = cmd.CheckArg("nonadmin") || cmd.CheckArg("enablewp") ? InstallUtils.RemoveUnInstallerNonAdmin() : InstallUtils.RemoveUnInstaller();
                Installed?.Invoke(date);
            }
            catch (System.Exception exc)
            {
                throw new ap.installer.Exception.CreateUninstallException(exc) { Step = this };
            }
        }

        public void Report()
        {
            CommunicationUtils.SendFlowReport(StepName, "Uninstall info has been removed", true);
        }
    }
}
