namespace ap.installer.UI
{
    /// <summary>
    /// Which failure an error page tells of.
    /// </summary>
    public enum ErrorType
    {
        InstallError,
        UninstallError,
        UpdateError,
        InternetError
    }
}
