/*
 * Validates and unpacks zip archives with SharpZipLib. IsZipValid opens an archive, optionally
 * with a password, and tests it, turning any failure into false. ExtractZipFile writes each file
 * entry under an output folder and recreates its subfolders. It skips entries that would land
 * outside that folder and entries whose directory contains a given name, relying on IsInsideFolder
 * for the path check.
 */
using System;
using System.IO;
using System.Linq;
using ICSharpCode.SharpZipLib.Core;
using ICSharpCode.SharpZipLib.Zip;

namespace ap.installer.Utils
{
    public static class ZipUtils
    {
        /// <summary>
        /// Splits on backslashes and creates each prefix in turn from the first segment as root:
        /// for C:\a\b it checks C:\, then C:\a, then C:\a\b. A path with no backslash creates
        /// nothing.
        /// </summary>
        private static void CreateFolders(string path)
        {
            string[] pathTree = path.Split(new char[] { '\\' });

            if (pathTree.Count() > 1)
            {
                string thisPath = pathTree[0] + "\\";
                for (int i = 1; i < pathTree.Count(); i++)
                {
                    thisPath = Path.Combine(thisPath, pathTree[i]);
                    while (!Directory.Exists(thisPath))
                    {
                        Directory.CreateDirectory(thisPath);
                    }
                }
            }
        }
        private static bool IsInsideFolder(string folder, string path)
        {
            // Both paths are made absolute before comparing, and a null or empty folder means the
            // current directory. The trailing separator added below stops C:\out from matching
            // C:\outside\x by prefix, and case is ignored in the comparison.
            string baseDir = Path.GetFullPath(String.IsNullOrEmpty(folder) ? "." : folder);
            if (!baseDir.EndsWith(Path.DirectorySeparatorChar.ToString()))
                baseDir += Path.DirectorySeparatorChar;
            return Path.GetFullPath(path).StartsWith(baseDir, StringComparison.OrdinalIgnoreCase);
        }

        public static bool IsZipValid(string archiveFilenameIn, string password = null)
        {
            try
            {
                using (ZipFile zf = new ZipFile(archiveFilenameIn))
                {
                    if (!String.IsNullOrEmpty(password)) zf.Password = password;
                    // Passing true makes the test read and check entry data, not just headers. A
                    // missing file, a wrong password or a corrupt archive all end in false, either
                    // from this result or through the catch.
                    return zf.TestArchive(true);
                }
            }
            catch
            {
                return false;
            }
        }

        public static void ExtractZipFile(
            string archiveFilenameIn,
            string password,
            string outFolder,
            string ignoreDirectoryName = null
            )
        {
            // Declared outside try so that finally can close it; it stays null if opening or
            // parsing the archive throws.
            ZipFile zf = null;
            try
            {
                FileStream fileStream = File.OpenRead(archiveFilenameIn);
                zf = new ZipFile(fileStream);
                if (!String.IsNullOrEmpty(password))
                {
                    zf.Password = password;		// AES encrypted entries are handled automatically
                }
                foreach (ZipEntry zipEntry in zf)
                {
                    if (!zipEntry.IsFile)
                    {
                        continue;           // Ignore directories
                    }
                    String entryFileName = zipEntry.Name;

                    byte[] buffer = new byte[4096];     // 4K is optimum
                    Stream zipStream = zf.GetInputStream(zipEntry);

                    String fullZipToPath = Path.Combine(outFolder, entryFileName);
                    // Entry names can hold relative segments such as ..; any entry that resolves
                    // outside outFolder after combining is skipped and never written.
                    if (!IsInsideFolder(outFolder, fullZipToPath)) continue;
                    string directoryName = Path.GetDirectoryName(fullZipToPath);
                    // Contains is a substring test on the whole directory path, so an
                    // ignoreDirectoryName of cache skips entries under both out\cache and
                    // out\mycache.
                    if (ignoreDirectoryName != null && directoryName.Contains(ignoreDirectoryName)) continue;
                    if (directoryName.Length > 0)
                        Directory.CreateDirectory(directoryName);
                    ShFileUtils.DeleteOrRename(fullZipToPath);
                    // Unzip file in buffered chunks. This is just as fast as unpacking to a buffer the full size
                    // of the file, but does not waste memory.
                    // The "using" will close the stream even if an exception occurs.
                    using (FileStream streamWriter = File.Create(fullZipToPath))
                    {
                        StreamUtils.Copy(zipStream, streamWriter, buffer);
                    }
                }
            }
            finally
            {
                if (zf != null)
                {
                    // The archive was opened over a FileStream created here, and setting
                    // IsStreamOwner before Close makes Close release that file handle as well.
                    zf.IsStreamOwner = true; // Makes close also shut the underlying stream
                    // Ensure we release resources
                    zf.Close();
                }
            }
        }
    }
}
