/*
 * Marks one kind of setup failure; the second constructor wraps the cause so that Report can print
 * it.
 */
namespace ap.installer.Exception
{
    class SaveWPPathException : InstallationException
    {
        internal SaveWPPathException()
        {
        }

        internal SaveWPPathException(System.Exception ex)
            : base(ex)
        {
        }
    }
}
