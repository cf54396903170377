/*
 * Serializes the web protection switch gathered earlier into config.txt, in the per-user options
 * folder under the nonadmin switch and the shared one otherwise. The value is read from
 * ServiceDataCollector, so GetFeatureFlagDataStep must run first; otherwise whatever value the
 * collector already holds is written.
 */
using System;
using System.Collections.Generic;
using System.IO;
using ap.installer.Utils;
using Newtonsoft.Json;

namespace ap.installer.AppCore
{
    /// <summary>
    /// Writes config.txt in the options folder with the features the feature-flag service
    /// switched on (web protection), for the updated app to read.
    /// </summary>
    internal class CreateConfigFile : IInstallationStep
    {
        private string[] _args;

        public CreateConfigFile(params string[] args)
        {
            _args = args;
        }

        public string StepName { get { return "CreateConfigFile"; } }

        public void Init()
        {
            CommunicationUtils.SendFlowReport(StepName, "Creating config file ...", false);
        }

        public void Perform()
        {
            try
            {
                string folder = new CmdLineArgs(_args).CheckArg("nonadmin") ? InstallUtils.GetAppDataOptionsFolder() : InstallUtils.GetOptionsFolder();
                Directory.CreateDirectory(folder);
                // Written as a JSON object with one boolean, e.g. {"webprotection":true}; the file
                // is replaced each run, not merged.
                var config = new Dictionary<string, bool> { { "webprotection", CommunicationUtils.ServiceDataCollector.IsWebProtection } };
                File.WriteAllText(Path.Combine(folder, StringUtils.ConfigTxtFileName), JsonConvert.SerializeObject(config));
            }
            catch (System.Exception exc)
            {
                // Any folder or write failure is wrapped in the same exception type the
                // install.txt steps use, with this step attached.
                throw new ap.installer.Exception.CreateInstallTxt(exc) { Step = this };
            }
        }

        public void Report()
        {
            CommunicationUtils.SendFlowReport(StepName, "Config file has been created", true);
        }
    }
}
