/*
 * Copies one file to a fixed destination as a single install step. Init and Report name the
 * source. Perform does nothing when the source is absent, so that case still ends with a success
 * report.
 */
using System;
using System.IO;
using ap.installer.Utils;

namespace ap.installer.AppCore
{
    /// <summary>
    /// Copies a file over the target, creating the target folder; a missing source is skipped.
    /// </summary>
    internal class FileCopyStep : IInstallationStep
    {
        private readonly string _from;
        private readonly string _to;

        public FileCopyStep(string from, string to)
        {
            _from = from;
            _to = to;
        }

        public string StepName { get { return "FileCopyStep"; } }

        public void Init()
        {
            CommunicationUtils.SendFlowReport(StepName, string.Format("Copying {0} ...", _from), false);
        }

        public void Perform()
        {
            try
            {
                if (File.Exists(_from))
                {
                    // The destination folder is created first so the copy also works on a fresh
                    // install; GetDirectoryName takes the part of _to before its file name.
                    Directory.CreateDirectory(Path.GetDirectoryName(_to));
                    // Overwrite is true, so an existing target is replaced instead of raising an
                    // IOException.
                    File.Copy(_from, _to, true);
                }
            }
            catch (System.Exception exc)
            {
                // Any copy or folder failure surfaces as FileCopyException for this step.
                throw new ap.installer.Exception.FileCopyException(exc) { Step = this };
            }
        }

        public void Report()
        {
            CommunicationUtils.SendFlowReport(StepName, string.Format("{0} has been copied", _from), true);
        }
    }
}
