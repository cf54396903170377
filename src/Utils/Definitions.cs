namespace ap.installer.Utils
{
    class Definitions
    {
        /// <summary>
        /// The .NET Framework versions InstallUtils.GetDotNetVersion tells apart.
        /// </summary>
        internal enum FrameworkVersion
        {
            V2,
            V30,
            V35,
            V40
        }
    }
}
