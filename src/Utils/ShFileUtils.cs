using System;
using System.IO;

namespace ap.installer.Utils
{
    class ShFileUtils
    {
        /// <summary>
        /// Makes room for a new file at path: the old file is deleted, or, when it is in use and
        /// cannot be deleted, renamed aside so the new one can still be written.
        /// </summary>
        internal static void DeleteOrRename(string path)
        {
            if (!File.Exists(path))
            {
                return;
            }

            try
            {
                File.Delete(path);
            }
            catch (System.Exception e) when (e is IOException || e is UnauthorizedAccessException)
            {
                File.Move(path, string.Format("{0}.{1}.old", path, Guid.NewGuid().ToString("N")));
            }
        }
    }
}
