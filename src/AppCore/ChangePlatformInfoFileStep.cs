/*
 * Rewrites the platform entry of install.txt in place. Perform picks the options folder by the
 * nonadmin switch, loads any existing file as a flat JSON object, replaces only its platform value
 * and writes the whole object back. Init and Report only send flow reports before and after the
 * work.
 */
using System;
using System.Collections.Generic;
using System.IO;
using ap.installer.Utils;
using Newtonsoft.Json;

namespace ap.installer.AppCore
{
    /// <summary>
    /// Update step that sets "platform" in the options folder's install.txt to the current
    /// platform, keeping the file's other keys.
    /// </summary>
    internal class ChangePlatformInfoFileStep : IInstallationStep
    {
        private string[] _args;

        public ChangePlatformInfoFileStep(params string[] args)
        {
            _args = args;
        }

        public string StepName { get { return "ChangePlatformInfoFileStep"; } }

        public void Init()
        {
            CommunicationUtils.SendFlowReport(StepName, "Changing platform info file ...", false);
        }

        public void Perform()
        {
            try
            {
                // The nonadmin switch selects the per-user options folder; without it the shared
                // one is used, the same choice the other options-file steps make.
                string folder = new CmdLineArgs(_args).CheckArg("nonadmin") ? InstallUtils.GetAppDataOptionsFolder() : InstallUtils.GetOptionsFolder();
                string file = Path.Combine(folder, StringUtils.InstallTxtFileName);
                // Existing content must be a JSON object with simple values; a nested object or
                // array makes deserialization fail, and the catch below turns that into
                // CreateInstallTxt.
                var info = File.Exists(file)
                    ? JsonConvert.DeserializeObject<Dictionary<string, string>>(File.ReadAllText(file))
                    : new Dictionary<string, string>();
                info["platform"] = InstallUtils.GetPlatform(_args);
                // Only needed when the file was absent; for an existing folder this is a no-op.
                Directory.CreateDirectory(folder);
                File.WriteAllText(file, JsonConvert.SerializeObject(info));
            }
            catch (System.Exception exc)
            {
                throw new ap.installer.Exception.CreateInstallTxt(exc) { Step = this };
            }
        }

        public void Report()
        {
            CommunicationUtils.SendFlowReport(StepName, "Platform info file has been changed", true);
        }
    }
}
