/*
 * Removes subfolders matched by a name prefix from one parent folder as a cleanup step. A missing
 * parent folder means there is nothing to remove, and the step still reports success.
 */
using System;
using System.IO;
using ap.installer.Utils;

namespace ap.installer.AppCore
{
    /// <summary>
    /// Deletes every subfolder of a folder whose name starts with the given name (e.g. the .NET
    /// user settings folders "Calmevik-Privacy.exe_Url_..."), when the folder exists.
    /// </summary>
    internal class RemoveAppdataFolder : IInstallationStep
    {
        private string _folder;
        private string _name;

        public RemoveAppdataFolder(string folder, string name)
        {
            _folder = folder;
            _name = name;
        }

        public string StepName { get { return "RemoveAppdataFolder"; } }

        public void Init()
        {
            CommunicationUtils.SendFlowReport(StepName, string.Format("Removing {0}* from {1} ...", _name, _folder), false);
        }

        public void Perform()
        {
            try
            {
                if (Directory.Exists(_folder))
                {
                    // The pattern is the name followed by *, matched against direct children only.
                    // E.g. name App matches App_Url_x, but not an App_Url_x inside another
                    // subfolder.
                    foreach (string directory in Directory.GetDirectories(_folder, _name + "*"))
                    {
                        // Deletion is recursive, so everything inside each matched folder goes
                        // too. A failure stops the loop, and later matches remain.
                        Directory.Delete(directory, true);
                    }
                }
            }
            catch (System.Exception exc)
            {
                // Enumeration or deletion errors are reported as RemoveFolderException for this
                // step.
                throw new ap.installer.Exception.RemoveFolderException(exc) { Step = this };
            }
        }

        public void Report()
        {
            CommunicationUtils.SendFlowReport(StepName, string.Format("{0}* has been removed from {1}", _name, _folder), true);
        }
    }
}
