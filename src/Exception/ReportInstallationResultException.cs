/*
 * A setup failure type with only constructors; it reports through InstallationException, which may
 * itself perform a report step.
 */
namespace ap.installer.Exception
{
    class ReportInstallationResultException : InstallationException
    {
        internal ReportInstallationResultException()
        {
        }

        internal ReportInstallationResultException(System.Exception ex)
            : base(ex)
        {
        }
    }
}
