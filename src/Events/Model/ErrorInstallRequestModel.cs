namespace ap.installer.Events.Model
{
    class ErrorInstallRequestModel : CompleteInstallRequestModel
    {
        public string ErrorDescription { get; set; }
        public string Step { get; set; }
    }
}
