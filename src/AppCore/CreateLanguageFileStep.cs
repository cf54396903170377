/*
 * Records the installer's UI language for the app. The culture name of the current UI thread is
 * mapped through LanguagesUtil to a language code, which is written as plain text, not JSON, into
 * the options folder the nonadmin switch selects.
 */
using System;
using System.Globalization;
using System.IO;
using ap.installer.Utils;

namespace ap.installer.AppCore
{
    /// <summary>
    /// Writes Options/Language.txt with the language code of the current UI culture.
    /// </summary>
    internal class CreateLanguageFileStep : IInstallationStep
    {
        private readonly string[] _args;

        public CreateLanguageFileStep(params string[] args)
        {
            _args = args;
        }

        public string StepName { get { return "CreateLanguageFileStep"; } }

        public void Init()
        {
            CommunicationUtils.SendFlowReport(StepName, "Creating language file ...", false);
        }

        public void Perform()
        {
            try
            {
                // The nonadmin switch selects the per-user options folder; without it the shared
                // options folder is used, matching the other options-file steps.
                string folder = new CmdLineArgs(_args).CheckArg("nonadmin") ? InstallUtils.GetAppDataOptionsFolder() : InstallUtils.GetOptionsFolder();
                Directory.CreateDirectory(folder);
                // The file is overwritten on every run, so it always holds the code for the
                // culture of the latest installer run.
                File.WriteAllText(Path.Combine(folder, StringUtils.LanguageTxtFileName),
                    LanguagesUtil.GetCurrentCultureCode(CultureInfo.CurrentUICulture.Name));
            }
            catch (System.Exception exc)
            {
                throw new ap.installer.Exception.CreateInstallTxt(exc) { Step = this };
            }
        }

        public void Report()
        {
            CommunicationUtils.SendFlowReport(StepName, "Language file has been created", true);
        }
    }
}
