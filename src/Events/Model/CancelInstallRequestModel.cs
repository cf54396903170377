namespace ap.installer.Events.Model
{
    class CancelInstallRequestModel : CompleteInstallRequestModel
    {
    }
}
