using System;
using System.Collections;
using NLog;
using SyraRia.AUTH;
using SyraRia.WDS;

namespace SyraRia.WLO
{
    /// <summary>Whether saved website sign-ins are used (WebLogOn_Module_On = 1).</summary>
    public enum eWebLogOnStatus
    {
        WebLogOn_Module_Off = 0,
        WebLogOn_Module_On = 1
    }

    /// <summary>One saved sign-in of a website as the manager lists it.</summary>
    public class WebNamesAndStatus
    {
        public string m_strCommonName;
        public bool b_IsDefaultInQL;
        public string m_strUserID;
        public string m_strPassword;
        public string m_strFormID;
        public int m_intStatus;
        public string m_strFullAddress;
        /// <summary>The site's icon as image file bytes, or null.</summary>
        public byte[] QLImageData;
    }

    /// <summary>
    /// Website log-on (WLO): the current user's saved website sign-ins in WDS.xml, the module's
    /// on/off status, and the fingerprint check before passwords are shown. OnWDSUpdated is
    /// raised after every change.
    /// </summary>
    public class CWebsiteLogOnModule
    {
        public delegate void WDSUpdateDelegate();
        public event WDSUpdateDelegate OnWDSUpdated;

        private static Logger m_Logger = LogManager.GetCurrentClassLogger();
        private static readonly CWebsiteLogOnModule m_Instance = new CWebsiteLogOnModule();

        private CWebsiteLogOnModule()
        {
        }

        public static CWebsiteLogOnModule GetInstance()
        {
            return m_Instance;
        }

        public eWebLogOnStatus GetWebLogOnStatus()
        {
            try
            {
                return CWebsiteLogOnDatastore.GetInstance().Load().WebLogOnStatus == (int)eWebLogOnStatus.WebLogOn_Module_On
                    ? eWebLogOnStatus.WebLogOn_Module_On : eWebLogOnStatus.WebLogOn_Module_Off;
            }
            catch (Exception e)
            {
                m_Logger.Error("GetWebLogOnStatus: " + e.Message);
                return eWebLogOnStatus.WebLogOn_Module_Off;
            }
        }

        public void SetWebLogOnStatus(int iStatus)
        {
            Change(store =>
            {
                store.WebLogOnStatus = iStatus;
                return true;
            });
        }

        /// <summary>The current user's sites: address -> ArrayList of WebNamesAndStatus, one per sign-in.</summary>
        public void GetLogInPolicyForSites(out Hashtable htSites)
        {
            htSites = new Hashtable();
            try
            {
                WDSUser user = CurrentUser(CWebsiteLogOnDatastore.GetInstance().Load());
                if (user == null)
                    return;
                foreach (WDSWebsite site in user.Websites)
                {
                    ArrayList lstSignIns = new ArrayList();
                    foreach (WDSProfile profile in site.Profiles)
                    {
                        lstSignIns.Add(new WebNamesAndStatus
                        {
                            m_strCommonName = CommonName(site.Name),
                            b_IsDefaultInQL = site.IsQLDefault(profile),
                            m_strUserID = profile.UserID,
                            m_strPassword = profile.Password,
                            m_strFormID = profile.FormId,
                            m_intStatus = profile.IsLogInWithFP,
                            m_strFullAddress = profile.FullAddress,
                            QLImageData = site.IconData
                        });
                    }
                    htSites[site.Name] = lstSignIns;
                }
            }
            catch (Exception e)
            {
                m_Logger.Error("GetLogInPolicyForSites: " + e.Message);
            }
        }

        /// <summary>Replaces that user's sites with the given ones (site icons already saved are kept).</summary>
        public void SaveLogInfromDatagrid(WDSUser objUser)
        {
            Change(store =>
            {
                WDSUser old = store.Users.Find(u => u.Is(objUser.Name, objUser.Domain));
                if (old != null)
                {
                    foreach (WDSWebsite site in objUser.Websites)
                    {
                        WDSWebsite oldSite = null;
                        if (site.IconData == null && old.GetWebsite(site.Name, ref oldSite))
                            site.IconData = oldSite.IconData;
                    }
                    store.Users.Remove(old);
                }
                store.Users.Add(objUser);
                return true;
            });
        }

        /// <summary>Removes a site of the current user.</summary>
        public void RemoveWebsite(string strURL)
        {
            ChangeUser(user => user.Websites.RemoveAll(site => site.IsAddress(strURL)) > 0);
        }

        /// <summary>Removes one sign-in (by its user ID) of a site; a site left without sign-ins goes too.</summary>
        public void RemoveProfile(string strURL, string strProfile)
        {
            ChangeUser(user =>
            {
                WDSWebsite site = null;
                if (!user.GetWebsite(strURL, ref site) || site.Profiles.RemoveAll(p => p.UserID == strProfile) == 0)
                    return false;
                if (site.QLAccountName == strProfile)
                    site.QLAccountName = null;
                if (site.Profiles.Count == 0)
                    user.DeleteWebsite(strURL);
                return true;
            });
        }

        /// <summary>Removes every site of the current user.</summary>
        public void RemoveAllWebsite()
        {
            ChangeUser(user =>
            {
                user.Websites.Clear();
                return true;
            });
        }

        /// <summary>Asks the listeners to show the site's sign-ins again (raised when the current user has that site).</summary>
        public void UpdateWebLogOnDetails(string strURL)
        {
            WDSUser user = CurrentUser(CWebsiteLogOnDatastore.GetInstance().Load());
            WDSWebsite site = null;
            if (user != null && user.GetWebsite(strURL, ref site))
                RaiseUpdated();
        }

        /// <summary>
        /// Before the passwords of a site are shown (iType 1) or printed (iType 2): a fingerprint
        /// verification of the current user; true only when the touch is one of their fingers.
        /// </summary>
        public bool ShowPasswordDetails(string strURL, int iType)
        {
            m_Logger.Trace("Verifying the user before showing the passwords of " + strURL + " (" + iType + ")");
            return CAuthenticationModule.GetInstance().VerifyUserForFPR(Environment.UserName, Environment.UserDomainName)
                == (int)CAuthenticationModule.AuthenticationResult.VERIFIED;
        }

        /// <summary>The name a site is listed under: its host without "www.", or the address itself.</summary>
        private static string CommonName(string strAddress)
        {
            Uri uri;
            string host = Uri.TryCreate(strAddress, UriKind.Absolute, out uri) && !string.IsNullOrEmpty(uri.Host) ? uri.Host : strAddress;
            return host != null && host.StartsWith("www.", StringComparison.OrdinalIgnoreCase) ? host.Substring(4) : host;
        }

        /// <summary>The current user's websites in the store; null when they have none.</summary>
        private static WDSUser CurrentUser(WDSStore store)
        {
            return store.Users.Find(u => u.Is(Environment.UserName, Environment.UserDomainName));
        }

        private void ChangeUser(Func<WDSUser, bool> change)
        {
            Change(store =>
            {
                WDSUser user = CurrentUser(store);
                return user != null && change(user);
            });
        }

        private void Change(Func<WDSStore, bool> change)
        {
            if (CWebsiteLogOnDatastore.GetInstance().Update(change))
                RaiseUpdated();
        }

        private void RaiseUpdated()
        {
            WDSUpdateDelegate handler = OnWDSUpdated;
            if (handler != null)
                handler();
        }
    }
}
