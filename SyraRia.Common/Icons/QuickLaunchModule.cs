using System;
using System.Collections.Generic;
using NLog;
using SyraRia.OAE.Domain;
using SyraRia.TBAUtilities;

namespace SyraRia.Icons
{
    /// <summary>One user's Quick Launch entries in QuickLaunch.xml.</summary>
    public class QLUserData
    {
        public string Name { get; set; }
        public string Domain { get; set; }
        /// <summary>Items assigned to fingers.</summary>
        public List<QLData> Items { get; set; } = new List<QLData>();
        /// <summary>Unassigned icons, kept with their kind (their finger is eNone).</summary>
        public List<QLData> Icons { get; set; } = new List<QLData>();
    }

    /// <summary>QuickLaunch.xml: every user's Quick Launch entries.</summary>
    public class QLStore
    {
        public List<QLUserData> Users { get; set; } = new List<QLUserData>();
    }

    /// <summary>
    /// The Quick Launch items of each user: items assigned to fingers (QLData) and icons not
    /// assigned (QLIcon). Every call reads QuickLaunch.xml afresh, so the manager application and
    /// the touch control see each other's changes.
    /// </summary>
    public class QuickLaunchModule
    {
        public const string StoreName = "QuickLaunch.xml";
        private static Logger m_Logger = LogManager.GetCurrentClassLogger();
        private static readonly QuickLaunchModule m_Instance = new QuickLaunchModule();

        private QuickLaunchModule()
        {
        }

        public static QuickLaunchModule GetInstance()
        {
            return m_Instance;
        }

        /// <summary>The items of one finger; an empty list when there are none.</summary>
        public void GetQLDataForUser(string strUserName, string strDomainName, eFingerType eFinger, out List<QLData> lstQLData)
        {
            lstQLData = new List<QLData>();
            try
            {
                QLUserData user = FindUser(DataFolder.Load<QLStore>(StoreName), strUserName, strDomainName, false);
                if (user != null)
                    lstQLData = user.Items.FindAll(item => item.QLFinger == eFinger);
            }
            catch (Exception e)
            {
                m_Logger.Error("GetQLDataForUser: " + e.Message);
            }
        }

        /// <summary>Stores an item for its finger; the same item already there is replaced.</summary>
        public void AddQLDataForUser(string strUserName, string strDomainName, QLData objQLData)
        {
            Update(strUserName, strDomainName, user =>
            {
                Put(user.Items, objQLData);
                return true;
            });
        }

        /// <summary>Removes one item (same finger, kind and path); true when it was there.</summary>
        public bool RemoveQLDataForUser(string strUserName, string strDomainName, QLData objQLData)
        {
            return Update(strUserName, strDomainName, user => user.Items.RemoveAll(item => item.IsSameItem(objQLData)) > 0);
        }

        /// <summary>Adds unassigned icons of one kind; an icon already there is not added twice.</summary>
        public void AddQLIconForUser(string strUserName, string strDomainName, eQLIconDataBaseType eType, List<QLIcon> lstQLIcon)
        {
            Update(strUserName, strDomainName, user =>
            {
                foreach (QLIcon icon in lstQLIcon)
                {
                    Put(user.Icons, ConvertQLIcon2QLData(icon, eFingerType.eNone, eType));
                }
                return true;
            });
        }

        /// <summary>Moves the items of these fingers back to the unassigned icons.</summary>
        public void RemoveQLData2QLIcon(string strUserName, string strDomainName, List<eFingerType> lstFingers)
        {
            Update(strUserName, strDomainName, user =>
            {
                List<QLData> moved = user.Items.FindAll(item => lstFingers.Contains(item.QLFinger));
                foreach (QLData item in moved)
                {
                    eFingerType finger;
                    eQLIconDataBaseType type;
                    QLData icon = ConvertQLIcon2QLData(ConvertQLData2QLIcon(item, out finger, out type), eFingerType.eNone, type);
                    user.Items.Remove(item);
                    Put(user.Icons, icon);
                }
                return moved.Count > 0;
            });
        }

        /// <summary>The icon of an item, with the finger and kind it had.</summary>
        public QLIcon ConvertQLData2QLIcon(QLData objQLData, out eFingerType eFinger, out eQLIconDataBaseType eType)
        {
            eFinger = objQLData.QLFinger;
            eType = objQLData.QLDataBaseType;
            return new QLIcon
            {
                QLIconLaunchPath = objQLData.QLIconLaunchPath,
                QLIconTip = objQLData.QLIconTip,
                QLIconType = objQLData.QLIconType,
                QLIconUri = objQLData.QLIconUri
            };
        }

        /// <summary>An item for a finger made from an icon.</summary>
        public QLData ConvertQLIcon2QLData(QLIcon objQLIcon, eFingerType eFinger, eQLIconDataBaseType eType)
        {
            return new QLData
            {
                QLIconLaunchPath = objQLIcon.QLIconLaunchPath,
                QLIconTip = objQLIcon.QLIconTip,
                QLIconType = objQLIcon.QLIconType,
                QLIconUri = objQLIcon.QLIconUri,
                QLFinger = eFinger,
                QLDataBaseType = eType
            };
        }

        /// <summary>Loads the store, applies the change to the user (created if new) and saves it when the change says so.</summary>
        private bool Update(string strUserName, string strDomainName, Func<QLUserData, bool> change)
        {
            try
            {
                return DataFolder.Change<QLStore>(StoreName, store => change(FindUser(store, strUserName, strDomainName, true)));
            }
            catch (Exception e)
            {
                m_Logger.Error("QuickLaunch.xml update failed: " + e.Message);
                return false;
            }
        }

        /// <summary>Adds the entry to the list, in place of the same item already there.</summary>
        private static void Put(List<QLData> lstEntries, QLData objEntry)
        {
            lstEntries.RemoveAll(item => item.IsSameItem(objEntry));
            lstEntries.Add(objEntry);
        }

        private static QLUserData FindUser(QLStore store, string strUserName, string strDomainName, bool bCreate)
        {
            QLUserData user = store.Users.Find(u => CLoginUserUtilities.IsSameUser(u.Name, u.Domain, strUserName, strDomainName));
            if (user == null && bCreate)
            {
                user = new QLUserData { Name = strUserName, Domain = strDomainName };
                store.Users.Add(user);
            }
            return user;
        }
    }
}
