/*
 * Installer step that deletes a fixed list of leftover files from the current user's temp folder
 * (Path.GetTempPath()). A file is deleted only if it exists, and any exception is swallowed per
 * file, so a locked file doesn't stop the rest or fail the step. Init and Report only send
 * progress messages.
 */
using System;
using System.IO;
using ap.installer.Utils;

namespace ap.installer.AppCore
{
    internal class RemoveTempData : IInstallationStep
    {
        public string StepName { get { return "RemoveTempData"; } }
        public void Report()
        {
            CommunicationUtils.SendFlowReport(StepName, "The few files has been marked for removal from Temp folder", true);
        }
        private bool _bExecute = false;
        private string _path = string.Empty;
        /// <summary>
        /// Batch script format: {0} is a folder removed in a loop until it no longer exists, then
        /// {1} is a file deleted.
        /// </summary>
        private string _template = @"
:Repeat
rmdir ""{0}"" /S /Q
if exist ""{0}"" goto Repeat
del ""{1}""";

        private string[] tempFiles = new string[] { "murl.db", "CalmevikPrivacy.zip" };

        public void Perform()
        {
            foreach (string myFile in tempFiles)
            {
                string fullTempFile = Path.Combine(Path.GetTempPath(), myFile);
                if (File.Exists(fullTempFile))
                {
                    try
                    {
                        File.Delete(fullTempFile);
                    }
                    catch (System.Exception)
                    {
                    }
                }
            }
        }

        public void Init()
        {
            CommunicationUtils.SendFlowReport(StepName, string.Format("Marking the following files for removal from Temp folder: {0}", _path), false);
        }      

    }
}
