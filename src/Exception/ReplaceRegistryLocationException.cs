/*
 * Marks one kind of setup failure; it adds only constructors, and all reporting behaviour is
 * inherited from InstallationException unchanged.
 */
namespace ap.installer.Exception
{
    class ReplaceRegistryLocationException : InstallationException
    {
        internal ReplaceRegistryLocationException()
        {
        }

        internal ReplaceRegistryLocationException(System.Exception ex)
            : base(ex)
        {
        }
    }
}
