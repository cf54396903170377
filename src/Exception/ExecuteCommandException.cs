/*
 * Marks one kind of setup failure; the second constructor wraps the underlying exception so that
 * Report can print it.
 */
namespace ap.installer.Exception
{
    class ExecuteCommandException : InstallationException
    {
        internal ExecuteCommandException()
        {
        }

        internal ExecuteCommandException(System.Exception ex)
            : base(ex)
        {
        }
    }
}
