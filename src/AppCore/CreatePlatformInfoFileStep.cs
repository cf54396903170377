/*
 * Creates install.txt from scratch, holding a single platform entry computed by
 * InstallUtils.GetPlatform from the installer's arguments. It replaces any previous content,
 * whereas ChangePlatformInfoFileStep merges into an existing file. Both pick the folder by the
 * nonadmin switch, so for the same arguments they address the same file.
 */
using System;
using System.Collections.Generic;
using System.IO;
using ap.installer.Utils;
using Newtonsoft.Json;

namespace ap.installer.AppCore
{
    /// <summary>
    /// Writes Options/install.txt as {"platform": …} with the platform this install is for.
    /// </summary>
    internal class CreatePlatformInfoFileStep : IInstallationStep
    {
        private readonly string[] _args;

        public CreatePlatformInfoFileStep(params string[] args)
        {
            _args = args;
        }

        public string StepName { get { return "CreatePlatformInfoFileStep"; } }

        public void Init()
        {
            CommunicationUtils.SendFlowReport(StepName, "Creating platform info file ...", false);
        }

        public void Perform()
        {
            try
            {
                string folder = new CmdLineArgs(_args).CheckArg("nonadmin") ? InstallUtils.GetAppDataOptionsFolder() : InstallUtils.GetOptionsFolder();
                Directory.CreateDirectory(folder);
                // Serialized as a one-key object such as {"platform":"<value>"}; any other keys
                // from an earlier file are lost.
                File.WriteAllText(Path.Combine(folder, StringUtils.InstallTxtFileName),
                    JsonConvert.SerializeObject(new Dictionary<string, string> { { "platform", InstallUtils.GetPlatform(_args) } }));
            }
            catch (System.Exception exc)
            {
                // Folder or write failures are reported as CreateInstallTxt for this step.
                throw new ap.installer.Exception.CreateInstallTxt(exc) { Step = this };
            }
        }

        public void Report()
        {
            CommunicationUtils.SendFlowReport(StepName, "Platform info file has been created", true);
        }
    }
}
