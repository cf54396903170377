using System;
using ap.installer.Utils;

namespace ap.installer.AppCore
{
    /// <summary>
    /// Extracts the downloaded package into the install folder.
    /// </summary>
    internal class UnzipStep : IInstallationStep
    {
        private readonly string _zipFile;
        private readonly string _folder;

        public UnzipStep(string zipFile, string folder)
        {
            _zipFile = zipFile;
            _folder = folder;
        }

        public string StepName { get { return "UnzipStep"; } }

        public void Init()
        {
            CommunicationUtils.SendFlowReport(StepName, "Extracting package ...", false);
        }

        public void Perform()
        {
            try
            {
                ZipUtils.ExtractZipFile(_zipFile, null, _folder);
            }
            catch (System.Exception exc)
            {
                throw new ap.installer.Exception.UnzipException(exc) { Step = this };
            }
        }

        public void Report()
        {
            CommunicationUtils.SendFlowReport(StepName, "Package has been extracted", true);
        }
    }
}
