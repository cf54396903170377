/*
 * A setup failure type with no logic of its own; Report and Step come from InstallationException.
 */
namespace ap.installer.Exception
{
    class DownloadException : InstallationException
    {
        internal DownloadException()
        {
        }

        internal DownloadException(System.Exception ex)
            : base(ex)
        {
        }
    }
}
