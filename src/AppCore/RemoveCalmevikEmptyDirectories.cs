/*
 * Cleans up folders left empty after removal. Each listed folder is deleted only when it exists
 * and InstallUtils finds it empty, so folders that still hold content are left alone.
 */
using System;
using System.IO;
using ap.installer.Utils;

namespace ap.installer.AppCore
{
    /// <summary>
    /// Deletes each of the given folders that exists and is empty.
    /// </summary>
    internal class RemoveCalmevikEmptyDirectories : IInstallationStep
    {
        private string[] _folders;

        public RemoveCalmevikEmptyDirectories(params string[] folders)
        {
            _folders = folders;
        }

        public string StepName { get { return "RemoveCalmevikEmptyDirectories"; } }

        public void Init()
        {
            CommunicationUtils.SendFlowReport(StepName, "Removing empty directories ...", false);
        }

        public void Perform()
        {
            try
            {
                // Folders are handled in the given order, and emptiness is checked at that moment.
                // List a child before its parent, so the parent can already be empty by the time
                // it is checked.
                foreach (string folder in _folders)
                {
                    if (Directory.Exists(folder) && InstallUtils.IsDirectoryEmpty(folder))
                    {
                        // The non-recursive Delete matches the emptiness check; the first failure
                        // stops the loop and is reported as RemoveFolderException.
                        Directory.Delete(folder);
                    }
                }
            }
            catch (System.Exception exc)
            {
                throw new ap.installer.Exception.RemoveFolderException(exc) { Step = this };
            }
        }

        public void Report()
        {
            CommunicationUtils.SendFlowReport(StepName, "Empty directories have been removed", true);
        }
    }
}
