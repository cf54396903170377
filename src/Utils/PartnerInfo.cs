using Newtonsoft.Json;

namespace ap.installer.Utils
{
    /// <summary>
    /// The content of Options/Partner.txt, for example {"partner":"p1","campaign":"c1"}.
    /// </summary>
    class PartnerInfo
    {
        [JsonProperty("partner")]
        public string Partner { get; set; }

        [JsonProperty("campaign")]
        public string Campaign { get; set; }
    }
}
