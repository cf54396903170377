namespace ap.installer.Events.Model
{
    /// <summary>
    /// The install result report; the cancel and error reports carry the same fields.
    /// </summary>
    class CompleteInstallRequestModel
    {
        public string CampaignId { get; set; }
        public long CreateDate { get; set; }
        public int HomepageSet { get; set; }
        public string IP { get; set; }
        public string InstallId { get; set; }
        public string LanguageIso2 { get; set; }
        public string MachineId { get; set; }
        public string OsBit { get; set; }
        public string OsVersion { get; set; }
        public string PartnerID { get; set; }
        public string PartnerId { get; set; }
        public int SearchSet { get; set; }
        public string Version { get; set; }
        public string ProductVersion { get; set; }
    }
}
