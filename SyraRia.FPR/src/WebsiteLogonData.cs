using SyraRia.WLO;

namespace SyraRia.FPR
{
    /// <summary>
    /// The website logon status (on or off) as the WLO module reports it.
    /// </summary>
    public class WebsiteLogonData
    {
        public eWebLogOnStatus WebsiteLogonStatus { get; set; }
    }
}
