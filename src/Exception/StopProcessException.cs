/*
 * A setup failure type that inherits all behaviour; the second constructor stores the underlying
 * exception as InnerException.
 */
namespace ap.installer.Exception
{
    class StopProcessException : InstallationException
    {
        internal StopProcessException()
        {
        }

        internal StopProcessException(System.Exception ex)
            : base(ex)
        {
        }
    }
}
