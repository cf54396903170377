/*
 * Holds the installer's fixed strings as compile-time constants. These are service endpoints made
 * by joining a domain constant with a path, web pages used as links, process and executable names,
 * archive and text file names, and a fallback country code. Because every member is const, each
 * value is copied into the code that reads it when that code is compiled, so changing one means
 * rebuilding its readers.
 */
namespace ap.installer.Utils
{
    /// <summary>
    /// Has only constants and no instance state, so members are read through the class name and
    /// creating an instance gains nothing.
    /// </summary>
    public class StringUtils
    {

        //URLs
        /// <summary>
        ///   Connection Service (ACS) Domain
        /// </summary>
        public const string ACSMelrariaDomain = "https://acs.vendor.example";
        /// <summary>
        /// Joining two constants is itself a constant expression, so the full URL is fixed at
        /// compile time and follows any change to the domain constant above.
        /// </summary>
        public const string BlackListURL = ACSMelrariaDomain + "/api/v2/url/blacklist";
        public const string WhiteListURL = ACSMelrariaDomain + "/api/v2/url/permanentwhitelist";

        /// <summary>
        /// Connection Service (ACS) CDN Domain
        /// </summary>
        public const string ACSCDNmelrariaDomain = "https://acscdn.vendor.example";
        /// <summary>
        /// Built on the CDN host rather than the API host used by BlackListURL and WhiteListURL.
        /// </summary>
        public const string NotificationBlackListURL = ACSCDNmelrariaDomain + "/urlnotificationlist.json";

        /// <summary>
        /// Product Domain
        /// </summary>
        public const string CalmevikDomain = "https://www.product.example";
        /// <summary>
        /// All four page links below share this domain constant, so changing it moves every one of
        /// them.
        /// </summary>
        public const string TermsAndConditionURL = CalmevikDomain + "/terms-of-use";
        public const string PrivacyPolicyURL = CalmevikDomain + "/privacy-policy";
        /// <summary>
        /// [PARTNER] and [CAMPAIGN] are literal placeholders inside the query string; nothing here
        /// replaces them, so a caller must substitute real values before opening the link.
        /// </summary>
        public const string ThankyouURL = CalmevikDomain + "/calmevik-privacy/thank-you?partner=[PARTNER]&campaign=[CAMPAIGN]";
        public const string DCISafetyPageURL = CalmevikDomain + "/ap-unsafe";
        /// <summary>
        /// Built on its own host rather than CalmevikDomain, so changing CalmevikDomain leaves this
        /// link as it is.
        /// </summary>
        public const string HelpURL = "https://support.product.example/hc/en-us";
        
     
        /// <summary>
        /// Feature flags Sand box API Domain
        /// </summary>
        public const string SandboxFeatureFlagsAPICalmevikDomain = "https://sandbox-featureflags-api.vendor.example";
        /// <summary>
        /// The sandbox pair uses the same paths as FeatureFlagURL and FeatureFlagFeatureURL below
        /// and differs only in host, so a caller picks an environment by choosing which constant to
        /// read.
        /// </summary>
        public const string FeatureFlagStagingURL = SandboxFeatureFlagsAPICalmevikDomain + "/api/Update/AP";
        public const string FeatureFlagFeatureStagingURL = SandboxFeatureFlagsAPICalmevikDomain + "/api/feature/AP";

        /// <summary>
        /// Feature flags API Domain
        /// </summary>
        public const string FeatureflagsCalmevikDomain = "https://featureflags.vendor.example";
        /// <summary>
        /// The two production endpoints differ in one path segment, mirroring the sandbox pair
        /// above.
        /// </summary>
        public const string FeatureFlagURL = FeatureflagsCalmevikDomain+"/api/Update/AP";
        public const string FeatureFlagFeatureURL = FeatureflagsCalmevikDomain + "/api/feature/AP";

        /// <summary>
        /// ALRIFEN Domain
        /// </summary>
        public const string ALRIFENDomain = "https://stats-events.example";
        /// <summary>
        /// EventURL adds a suffix to the path used by EventFlowURL, so the two point at different
        /// endpoints on one host.
        /// </summary>
        public const string EventURL = ALRIFENDomain + "/v1/event-stat-AP";
        public const string EventFlowURL = ALRIFENDomain + "/v1/event-stat";

        /// <summary>
        /// Sandbox Preprod ALRIFEN
        /// </summary>
        public const string StagingEventFlowURL = StagingCloudflowCalmevikDomain + "/v1/event-stat";

        /// <summary>
        /// Sand Box Cloud flow Domain
        /// </summary>
        public const string StagingCloudflowCalmevikDomain = "http://staging-cloudflow.vendor.example";
        /// <summary>
        /// StagingEventFlowURL above is also built from this domain. C# lets a const refer to one
        /// declared later in the class, as long as the references form no cycle.
        /// </summary>
        public const string StagingEventURL = StagingCloudflowCalmevikDomain+ "/v1/event-stat-ap";

        /// <summary>
        /// Pre Production Privacy Domain
        /// </summary>
        public const string PPCalmevikPrivacyDomain = "http://stage.product.example";
        /// <summary>
        /// Same path as DCISafetyPageURL, on a different host.
        /// </summary>
        public const string DCISafetyPagePreprodURL = PPCalmevikPrivacyDomain + "/ap-unsafe";

     
        /// <summary>
        /// Flow Domain
        /// </summary>
        public const string FlowCalmevikDomain = "https://flow.vendor.example";
        /// <summary>
        /// Same path as EventFlowURL, on a different host.
        /// </summary>
        public const string EventURLFlow = FlowCalmevikDomain + "/v1/event-stat";
       
   

        /// <summary>
        /// RT Privacy Domain
        /// </summary>
        public const string RTCalmevikPrivacyDomain = "http://rt.product-lists.example";
        /// <summary>
        /// The last segment of this URL matches TypoListTxtFileName, so a download can be stored
        /// under that constant.
        /// </summary>
        public const string TypoListURL = RTCalmevikPrivacyDomain + "/notifications/download/rt/typolist.txt";

        /// <summary>
        /// URL for links
        /// </summary>
        public const string URLInfoAbout = "https://www.product.example";
        /// <summary>
        /// URLInfoAbout and APConnectionURL name the same host and differ only in scheme.
        /// </summary>
        public const string APConnectionURL = "http://www.product.example";

        /// <summary>
        /// Process Names
        /// </summary>
        public const string APInstallerProcessesName = "CalmevikPrivacyInstaller";

        /// <summary>
        /// EXE names
        /// </summary>
        public const string APEXEName = "Calmevik-Privacy.exe";
        /// <summary>
        /// APEXEName and APInstallerEXEName hold the same string, so a check against either matches
        /// the same file; the separate installer name below adds a suffix.
        /// </summary>
        public const string APInstallerEXEName = "Calmevik-Privacy.exe";
        public const string CalmevikPrivacyInstallerEXEName = "Calmevik-Privacy-Installer.exe";
        /// <summary>
        /// System tools and browser executables are kept as bare file names with no directory part.
        /// </summary>
        public const string CMDEXEName = "cmd.exe";
        public const string SCEXEName = "sc.exe";
        public const string DCIServiceEXEName = "DCIService.exe";
        public const string RunDLL32EXEName = "RunDLL32.Exe";
        public const string NetEXEName = "net.exe";
        public const string VPNServiceEXEName = "AP-Feature-Service.exe";
        public const string FirefoxEXEName = "firefox.exe";
        public const string ChromeEXEName = "chrome.exe";
        public const string IexploreEXEName = "iexplore.exe";
        public const string MsEdgeEXEName = "msedge.exe";

        /// <summary>
        /// Host name only, with no scheme or path, unlike the URL constants above.
        /// </summary>
        public const string APURL = "product.example";

        /// <summary>
        /// Zip file names
        /// </summary>
        public const string APZipFileName = "CalmevikPrivacy.zip";
        /// <summary>
        /// Both zip constants hold the same file name.
        /// </summary>
        public const string WebprotectionZipFileName = "CalmevikPrivacy.zip";

        /// <summary>
        /// Text file names
        /// </summary>
        public const string UpdateServerTxtFileName = "UpdateServer.txt";
        /// <summary>
        /// Bare file names with no directory part, so each has to be combined with a folder before
        /// it can be used as a path.
        /// </summary>
        public const string BlListTxtFileName = "bllist.txt";
        public const string PartnerTxtFileName = "Partner.txt";
        public const string NotificationBlListTxtFileName = "notification_bllist.txt";
        public const string ConfigTxtFileName = "config.txt";
        public const string InstallTxtFileName = "install.txt";
        public const string ServicePartnerInfoTxtFileName = "ServicePartnerInfo.txt";
        public const string UninstallTxtFileName = "uninstall.txt";
        public const string LanguageTxtFileName = "Language.txt";
        public const string StatisticsTxtFileName = "Statistics.txt";
        public const string TypoListTxtFileName = "typolist.txt";
        public const string WtListTxtFileName = "wtlist.txt";
        public const string PwListTxtFileName = "pwlist.txt";
        public const string VisitedTxtFileName = "visited.txt";
        public const string DciLogTxtFileName = "dcilog.txt";
        public const string UninstallInfoTxtFileName = "uninstallInfo.txt";

        /// <summary>
        /// Icon file name
        /// </summary>
        public const string CalmevikPrivacyIconICOFileName = "CalmevikPrivacyIcon.ico";
        public const string AssistantWinServiceEXEName = "AP-Assistant-Service.exe";

        /// <summary>
        /// Get the country ISO and Country Code
        /// </summary>
        public const string GeoIpServiceUrl = "http://geo.vendor.example/";
        /// <summary>
        /// Two-letter ISO 3166-1 alpha-2 code kept as the default country value.
        /// </summary>
        public const string DefaultCountryISO = "US";
    }

}
