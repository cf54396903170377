/*
 * Marks one kind of setup failure; unlike most siblings, its constructors are public, and both
 * defer to InstallationException.
 */
namespace ap.installer.Exception
{
    class PrerequisitesException : InstallationException
    {
        public PrerequisitesException()
        {
        }

        public PrerequisitesException(System.Exception ex)
            : base(ex)
        {
        }
    }
}
