using System;
using System.IO;
using ap.installer.Utils;

namespace ap.installer.AppCore
{
    /// <summary>
    /// Deletes a folder with all its content, when it exists.
    /// </summary>
    internal class RemoveFolder : IInstallationStep
    {
        private string _folder;

        public RemoveFolder(string folder)
        {
            _folder = folder;
        }

        public string StepName { get { return "RemoveFolder"; } }

        public void Init()
        {
            CommunicationUtils.SendFlowReport(StepName, string.Format("Removing {0} ...", _folder), false);
        }

        public void Perform()
        {
            try
            {
                if (Directory.Exists(_folder))
                {
                    Directory.Delete(_folder, true);
                }
            }
            catch (System.Exception exc)
            {
                throw new ap.installer.Exception.RemoveFolderException(exc) { Step = this };
            }
        }

        public void Report()
        {
            CommunicationUtils.SendFlowReport(StepName, string.Format("{0} has been removed", _folder), true);
        }
    }
}
