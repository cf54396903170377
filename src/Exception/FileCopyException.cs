/*
 * A setup failure type that inherits everything from InstallationException; the second constructor
 * stores the cause as inner.
 */
namespace ap.installer.Exception
{
    class FileCopyException : InstallationException
    {
        internal FileCopyException()
        {
        }

        internal FileCopyException(System.Exception ex)
            : base(ex)
        {
        }
    }
}
