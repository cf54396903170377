/*
 * Marks one kind of setup failure; Report and Step come from InstallationException.
 */
namespace ap.installer.Exception
{
    class UnzipException : InstallationException
    {
        internal UnzipException()
        {
        }

        internal UnzipException(System.Exception ex)
            : base(ex)
        {
        }
    }
}
