/*
 * Marks one kind of setup failure; either constructor works, and the second keeps the causing
 * exception as InnerException.
 */
namespace ap.installer.Exception
{
    class CreateUninstallException : InstallationException
    {
        internal CreateUninstallException()
        {
        }

        internal CreateUninstallException(System.Exception ex)
            : base(ex)
        {
        }
    }
}
