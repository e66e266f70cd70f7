using System;
using NLog;
using SyraRia.TBAUtilities;

namespace SyraRia.WDS
{
    /// <summary>
    /// The website log-on datastore, WDS.xml: per user, the websites with their saved sign-ins.
    /// Every call reads the file afresh, so the manager and the touch control share it.
    /// </summary>
    public class CWebsiteLogOnDatastore
    {
        public enum eUpdateStatus
        {
            WDSUpdate_OK = 0,
            WDSUpdate_NotFound = 1,
            WDSUpdate_Failed = 2
        }

        public const string StoreName = "WDS.xml";
        private static Logger m_Logger = LogManager.GetCurrentClassLogger();
        private static readonly CWebsiteLogOnDatastore m_Instance = new CWebsiteLogOnDatastore();

        private CWebsiteLogOnDatastore()
        {
        }

        public static CWebsiteLogOnDatastore GetInstance()
        {
            return m_Instance;
        }

        /// <summary>
        /// The Quick Launch (default) sign-in of the site at strAddress: the site saved under that
        /// address or under its host name. WDSUpdate_OK when found; otherwise objProfile is null.
        /// </summary>
        public int GetQLProfile(string strUserName, string strDomainName, string strAddress, out WDSProfile objProfile)
        {
            objProfile = null;
            try
            {
                WDSUser user = Load().Users.Find(u => u.Is(strUserName, strDomainName));
                if (user == null || string.IsNullOrEmpty(strAddress))
                    return (int)eUpdateStatus.WDSUpdate_NotFound;
                WDSWebsite site = null;
                if (!user.GetWebsite(strAddress, ref site))
                {
                    Uri uri;
                    if (!Uri.TryCreate(strAddress, UriKind.Absolute, out uri) || !user.GetWebsite(uri.Host, ref site))
                        return (int)eUpdateStatus.WDSUpdate_NotFound;
                }
                objProfile = site.Profiles.Find(site.IsQLDefault);
                return objProfile != null ? (int)eUpdateStatus.WDSUpdate_OK : (int)eUpdateStatus.WDSUpdate_NotFound;
            }
            catch (Exception e)
            {
                m_Logger.Error("GetQLProfile: " + e.Message);
                return (int)eUpdateStatus.WDSUpdate_Failed;
            }
        }

        /// <summary>Removes one user's websites.</summary>
        public void CleanUpUser(string strUserName, string strDomainName)
        {
            Update(store => store.Users.RemoveAll(u => u.Is(strUserName, strDomainName)) > 0);
        }

        /// <summary>Removes every user's websites.</summary>
        public void CleanUpAllUser()
        {
            Update(store =>
            {
                store.Users.Clear();
                return true;
            });
        }

        internal WDSStore Load()
        {
            return DataFolder.Load<WDSStore>(StoreName);
        }

        /// <summary>Loads the store, applies the change and saves it when the change says so; true when saved.</summary>
        internal bool Update(Func<WDSStore, bool> change)
        {
            try
            {
                return DataFolder.Change(StoreName, change);
            }
            catch (Exception e)
            {
                m_Logger.Error("WDS.xml update failed: " + e.Message);
                return false;
            }
        }
    }
}
