/*
 * A setup failure type that inherits Report and Step; the second constructor keeps the underlying
 * exception as InnerException.
 */
namespace ap.installer.Exception
{
    class RemoveFolderException : InstallationException
    {
        internal RemoveFolderException()
        {
        }

        internal RemoveFolderException(System.Exception ex)
            : base(ex)
        {
        }
    }
}
