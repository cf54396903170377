namespace ap.installer.Events.Model
{
    class CompleteUninstallRequestModel
    {
        public bool IsHomepageRestore { get; set; }
        public bool IsSearchRestore { get; set; }
        public long CreateDate { get; set; }
        public string IP { get; set; }
        public string InstallId { get; set; }
        public string MachineId { get; set; }
        public string Version { get; set; }
    }
}
