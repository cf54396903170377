/*
 * Marks one kind of setup failure; it adds only constructors, and the second keeps the causing
 * exception as InnerException.
 */
namespace ap.installer.Exception
{
    class GetFeatureFlagDataException : InstallationException
    {
        internal GetFeatureFlagDataException()
        {
        }
    
        internal GetFeatureFlagDataException(System.Exception ex)
            : base(ex)
        {
        }
    }
}
