using System;
using ap.installer.UI;
using ap.installer.Utils;

namespace ap.installer.AppCore
{
    /// <summary>
    /// On install, records the homepage/search choices, writes the installed mark and what to
    /// restore on uninstall; on uninstall (installed false), removes the installed mark.
    /// </summary>
    internal class UpdateInstalledRegistry : IInstallationStep
    {
        private readonly bool _installed;
        private readonly string[] _args;

        public UpdateInstalledRegistry(bool installed, params string[] args)
        {
            _installed = installed;
            _args = args;
        }

        public string StepName { get { return "UpdateInstalledRegistry"; } }

        public void Init()
        {
            CommunicationUtils.SendFlowReport(StepName, _installed ? "Marking the installation in registry ..." : "Removing the installation mark from registry ...", false);
        }

        public void Perform()
        {
            try
            {
                bool nonAdmin = new CmdLineArgs(_args.Length > 0 ? _args : Environment.GetCommandLineArgs()).CheckArg("nonadmin");

                if (!_installed)
                {
                    if (nonAdmin)
                    {
                        InstallUtils.RemoveInstalledMarkNonAdmin();
                    }
                    else
                    {
                        InstallUtils.RemoveInstalledMark();
                    }
                    return;
                }

                var selections = new InstallerSelectionsViewModel();
                CommunicationUtils.DataCollector.Homepage = selections.HomePageSelection;
                CommunicationUtils.DataCollector.Search = selections.SearchSelection;
                // 0 is "Keep my current settings": nothing to restore on uninstall.
                int hp = selections.HomePageSelection != 0 ? 1 : 0;
                int se = selections.SearchSelection != 0 ? 1 : 0;

                if (nonAdmin)
                {
                    InstallUtils.GenerateSuccessfullInstallMarkNonAdmin();
                    InstallUtils.SaveRevertSettingsInfoNonAdmin(hp, se);
                }
                else
                {
                    InstallUtils.GenerateSuccessfullInstallMark();
                    InstallUtils.SaveRevertSettingsInfo(hp, se);
                }
            }
            catch (System.Exception exc)
            {
                throw new ap.installer.Exception.InstallationException(exc) { Step = this };
            }
        }

        public void Report()
        {
            CommunicationUtils.SendFlowReport(StepName, _installed ? "Installation has been marked in registry" : "Installation mark has been removed from registry", true);
        }
    }
}
