/*
 * A setup failure type whose reporting comes from InstallationException; the second constructor
 * wraps the underlying cause.
 */
namespace ap.installer.Exception
{
    class CreatePartnerException : InstallationException
    {
        internal CreatePartnerException()
        {
        }

        internal CreatePartnerException(System.Exception ex)
            : base(ex)
        {
        }
    }
}
