namespace ap.installer.Events.Model
{
    class ErrorUninstallRequestModel : CancelUninstallRequestModel
    {
        public string ErrorDescription { get; set; }
    }
}
