using System;
using System.Collections.Generic;
using System.IO;
using ap.installer.Utils;
using Newtonsoft.Json;

namespace ap.installer.AppCore
{
    /// <summary>
    /// Writes the system's uninstall entry and Options/uninstallInfo.txt with the installed
    /// version. UninstallByBundleStep derives from it for a bundle install.
    /// </summary>
    internal class UninstallInfoStep : IInstallationStep
    {
        private readonly bool _runBundle;
        private readonly string[] _args;

        public string InstalledDate { get; set; }

        public UninstallInfoStep(params string[] args)
            : this(false, args)
        {
        }

        protected UninstallInfoStep(bool runBundle, string[] args)
        {
            _runBundle = runBundle;
            _args = args;
        }

        public string StepName { get { return GetType().Name; } }

        public void Init()
        {
            CommunicationUtils.SendFlowReport(StepName, "Creating uninstall information ...", false);
        }

        public void Perform()
        {
            try
            {
                bool nonAdmin = new CmdLineArgs(_args.Length > 0 ? _args : Environment.GetCommandLineArgs()).CheckArg("nonadmin");

                string version;
                if (nonAdmin)
                {
                    version = _runBundle ? InstallUtils.CreateUninstallerNonAdmin(InstalledDate, true) : InstallUtils.CreateUninstallerNonAdmin(InstalledDate);
                }
                else
                {
                    version = _runBundle ? InstallUtils.CreateUninstaller(InstalledDate, true) : InstallUtils.CreateUninstaller(InstalledDate);
                }

                string folder = nonAdmin ? InstallUtils.GetAppDataOptionsFolder() : InstallUtils.GetOptionsFolder();
                Directory.CreateDirectory(folder);
                File.WriteAllText(Path.Combine(folder, StringUtils.UninstallInfoTxtFileName),
                    JsonConvert.SerializeObject(new Dictionary<string, string> { { "version", version } }));
            }
            catch (System.Exception exc)
            {
                throw new ap.installer.Exception.CreateUninstallException(exc) { Step = this };
            }
        }

        public void Report()
        {
            CommunicationUtils.SendFlowReport(StepName, "Uninstall information has been created", true);
        }
    }
}
