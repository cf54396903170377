/*
 * Fetches a text list over HTTP and saves it under the app data folder, with the URL and file name
 * fixed at construction. The public constructor supplies the black list defaults, and the
 * protected one lets subclasses reuse the same flow with another URL and file. Perform checks the
 * overwrite rule first, then downloads, then writes; Init and Report name the file before and
 * after.
 */
using System;
using System.IO;
using ap.installer.Utils;

namespace ap.installer.AppCore
{
    /// <summary>
    /// Downloads the URL black list into the app data folder. Without overwrite an existing file
    /// is kept. The notification black list and white list steps derive from it.
    /// </summary>
    internal class CreateBlacklistFileStep : IInstallationStep
    {
        private readonly bool _overwrite;
        private readonly string _url;
        private readonly string _fileName;

        public CreateBlacklistFileStep(bool overwrite)
            : this(overwrite, StringUtils.BlackListURL, StringUtils.BlListTxtFileName)
        {
        }

        protected CreateBlacklistFileStep(bool overwrite, string url, string fileName)
        {
            _overwrite = overwrite;
            _url = url;
            _fileName = fileName;
        }

        /// <summary>
        /// Uses the runtime type name, so a subclass reports under its own name without overriding
        /// this.
        /// </summary>
        public string StepName { get { return GetType().Name; } }

        public void Init()
        {
            CommunicationUtils.SendFlowReport(StepName, string.Format("Creating {0} ...", _fileName), false);
        }

        public void Perform()
        {
            try
            {
                string file = Path.Combine(InstallUtils.APAppDataPath, _fileName);
                // With overwrite false, a file that is already present ends the step early and no
                // request is sent; Report still announces the file as created.
                if (!_overwrite && File.Exists(file))
                {
                    return;
                }

                // The download happens before the folder or file is touched, so a failed request
                // leaves any existing file unchanged.
                string content = RestUtils.SendGetRequest(_url);
                Directory.CreateDirectory(InstallUtils.APAppDataPath);
                File.WriteAllText(file, content);
            }
            catch (System.Exception exc)
            {
                // Failures of either the request or the write are reported as DownloadException
                // for this step.
                throw new ap.installer.Exception.DownloadException(exc) { Step = this };
            }
        }

        public void Report()
        {
            CommunicationUtils.SendFlowReport(StepName, string.Format("{0} has been created", _fileName), true);
        }
    }
}
