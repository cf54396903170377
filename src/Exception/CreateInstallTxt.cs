/*
 * Marks one kind of setup failure; it adds only constructors and inherits the reporting from
 * InstallationException.
 */
namespace ap.installer.Exception
{
    class CreateInstallTxt : InstallationException
    {
        internal CreateInstallTxt()
        {
        }

        internal CreateInstallTxt(System.Exception ex)
            : base(ex)
        {
        }
    }
}
