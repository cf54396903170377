namespace ap.installer.Events.Model
{
    class CancelUninstallRequestModel : CompleteUninstallRequestModel
    {
        public string ProductVersion { get; set; }
    }
}
