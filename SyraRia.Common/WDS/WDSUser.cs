using System;
using System.Collections.Generic;
using SyraRia.TBAUtilities;

namespace SyraRia.WDS
{
    /// <summary>One saved sign-in (account) of a website.</summary>
    public class WDSProfile
    {
        public string UserID { get; set; }
        public string Password { get; set; }
        public string FormId { get; set; }
        /// <summary>The sign-in status shown in the manager (RegisteredWebsite.LogInStatus).</summary>
        public int IsLogInWithFP { get; set; }
        /// <summary>The address the browser opens for this sign-in.</summary>
        public string FullAddress { get; set; }
        public string CommonId { get; set; }
    }

    /// <summary>A website (Name is its address) with its sign-ins; QLAccountName names the Quick Launch default.</summary>
    public class WDSWebsite
    {
        public string Name { get; set; }
        public string QLAccountName { get; set; }
        /// <summary>The site's icon as image file bytes, when one was saved.</summary>
        public byte[] IconData { get; set; }
        public List<WDSProfile> Profiles { get; set; } = new List<WDSProfile>();

        public void AddProfile(WDSProfile objProfile)
        {
            Profiles.Add(objProfile);
        }

        /// <summary>Whether the sign-in is the site's Quick Launch default.</summary>
        internal bool IsQLDefault(WDSProfile objProfile)
        {
            return !string.IsNullOrEmpty(QLAccountName) && objProfile.UserID == QLAccountName;
        }

        internal bool IsAddress(string strAddress)
        {
            return string.Equals(Name, strAddress, StringComparison.OrdinalIgnoreCase);
        }
    }

    /// <summary>The websites of one user (keyed by name and domain).</summary>
    public class WDSUser
    {
        public string Name { get; set; }
        public string Domain { get; set; }
        public List<WDSWebsite> Websites { get; set; } = new List<WDSWebsite>();

        public void AddWebsite(WDSWebsite objWebsite)
        {
            Websites.Add(objWebsite);
        }

        /// <summary>Sets objWebsite to the site with that address; false (objWebsite unchanged) when there is none.</summary>
        public bool GetWebsite(string strAddress, ref WDSWebsite objWebsite)
        {
            WDSWebsite found = Websites.Find(site => site.IsAddress(strAddress));
            if (found == null)
                return false;
            objWebsite = found;
            return true;
        }

        public void DeleteWebsite(string strAddress)
        {
            Websites.RemoveAll(site => site.IsAddress(strAddress));
        }

        internal bool Is(string strUserName, string strDomainName)
        {
            return CLoginUserUtilities.IsSameUser(Name, Domain, strUserName, strDomainName);
        }
    }

    /// <summary>WDS.xml: every user's websites and the website log-on status (1 = on, the default).</summary>
    public class WDSStore
    {
        public int WebLogOnStatus { get; set; } = 1;
        public List<WDSUser> Users { get; set; } = new List<WDSUser>();
    }
}
