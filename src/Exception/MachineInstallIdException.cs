/*
 * A setup failure type with no logic of its own; Report comes from InstallationException, and the
 * second constructor wraps the cause.
 */
namespace ap.installer.Exception
{
    class MachineInstallIdException : InstallationException
    {
        internal MachineInstallIdException() 
        {
        }

        internal MachineInstallIdException(System.Exception ex)
            : base(ex)
        {
        }
    }
}
