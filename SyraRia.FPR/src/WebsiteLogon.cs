/*
 * Connects the website logon grid with the CWebsiteLogOnModule singleton. GetRegisteredWebSites
 * turns the module's address-to-logins table into one row per login, masking passwords unless an
 * entry in lstRevealedWebsites matches. It also fills m_lstRegisteredWebsites with the same rows
 * carrying their stored passwords. SetRegisteredWebSites goes the other way, grouping rows by
 * address into WDS objects for the current Windows user and saving them through the module. Module
 * updates reach listeners through eventWLOUpdated after SubscribetoWLOEvent; the remaining methods
 * pass calls straight to the module.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Diagnostics;
using System.Diagnostics.CodeAnalysis;
using System.Windows.Media.Imaging;
using SyraRia.OAE;
using NLog;
using SyraRia.TBAUtilities;
using SyraRia.WDS;
using SyraRia.WLO;
using SyraRia.SharedResources;

namespace SyraRia.FPR
{
    /// <summary>
    ///this class is provide the function which are support the Website logon
    /// </summary>
    public class WebsiteLogon
    {
        #region Variables
        /// <summary>
        /// Object that handles logging
        /// </summary>
        private NLog.Logger m_objLogger = null;
        #endregion
       
        /// <summary>
        /// The entries whose passwords are revealed; GetRegisteredWebSites shows the real password
        /// only for these.
        /// </summary>
        public static List<RegisteredWebsite> lstRevealedWebsites = new List<RegisteredWebsite>();
        /// <summary>
        /// The entries last loaded, with their stored passwords; the grid shows the copies that
        /// GetRegisteredWebSites returns.
        /// </summary>
        public static ObservableCollection<RegisteredWebsite> m_lstRegisteredWebsites = new ObservableCollection<RegisteredWebsite>();
  
        #region Constructors

        /// <summary>
        /// Initializes a new instance of the <see cref="WebsiteLogon"/> class.
        /// </summary>
        public WebsiteLogon()
        {
            try
            {
                // A failed logger lookup leaves m_objLogger null; every trace below checks for
                // that.
                m_objLogger = LogManager.GetLogger("SyraRia.FPR.log");
            }
            catch (Exception)
            {
                m_objLogger = null;
            }
        }
        #endregion

        /// <summary> 
        /// Raised when WSO_Updated is raised by WLO Module
        /// </summary>
        public event RefreshDataDelegate eventWLOUpdated;

        /// <summary>
        /// Subscribe to WLO_Updated event raised by WLO Module
        /// </summary>
        public void SubscribetoWLOEvent()
        {
            // Each call adds another handler, so calling it twice makes eventWLOUpdated fire twice
            // per module update.
            CWebsiteLogOnModule.GetInstance().OnWDSUpdated += new CWebsiteLogOnModule.WDSUpdateDelegate(WebsiteLogon_OnWDSUpdated);
        }

        public void UnSubscribetoWLOEvent()
        {
            // A new delegate for the same instance and method compares equal to the one added, so
            // this removes one earlier subscription; with none, it does nothing.
            CWebsiteLogOnModule.GetInstance().OnWDSUpdated -= new CWebsiteLogOnModule.WDSUpdateDelegate(WebsiteLogon_OnWDSUpdated);
        }
        
        /// <summary>Call when WDS gets updated
        /// this will then call the WLO_Updated method if eventWLOUpdated has subscribers
        /// </summary> 
        private void WebsiteLogon_OnWDSUpdated()
        {
            // Raising an event with no subscribers would throw NullReferenceException, hence the
            // check.
            if (eventWLOUpdated != null)
            {
                eventWLOUpdated();
            }
        }
         

        public string GetLoginUserName()
        {
            return Environment.UserName;
        }

        #region method GetWebsiteLogonStatus
        /// <summary>
        /// Get the WebsiteLogon data from the middle object
        /// </summary>
        /// <returns>websitelogondata object</returns>
        public WebsiteLogonData GetWebsiteLogonStatus()
        {
            // Returns a fresh WebsiteLogonData on each call, holding the status read from the
            // module at that moment.
            return new WebsiteLogonData() { WebsiteLogonStatus = CWebsiteLogOnModule.GetInstance().GetWebLogOnStatus() };
        }
        #endregion

        #region method GetRegisteredWebSites
        /// <summary>
        /// Get all websites saved by the current user.
        /// </summary>
        /// <returns>a collection of RegisterWebsites</returns>
        public ICollection<RegisteredWebsite> GetRegisteredWebSites()
        { 
            // These are the rows returned to the caller; their passwords are masked unless
            // revealed.
            ObservableCollection<RegisteredWebsite> lstBaseSite = new ObservableCollection<RegisteredWebsite>();

            // Replaced, not cleared, on every call, so anyone holding the old collection still
            // sees the previous rows.
            m_lstRegisteredWebsites = new ObservableCollection<RegisteredWebsite>();

            Hashtable ht;
            // The table maps each site address, the key, to an ArrayList of WebNamesAndStatus, one
            // per saved login.
            CWebsiteLogOnModule.GetInstance().GetLogInPolicyForSites(out ht);

            foreach (object objKey in ht.Keys)
            {
                if (m_objLogger != null)
                {
                    m_objLogger.Trace("Website is " + objKey);
                }

                RegisteredWebsite site = new RegisteredWebsite();

                RegisteredWebsite siteStored = new RegisteredWebsite();

                // Each login of the address becomes one row, so a site with two saved user names
                // yields two rows sharing the same Address.
                foreach (WebNamesAndStatus webns in ((ArrayList)ht[objKey]))
                { 
                    // The icon is decoded once and the same bitmap is shared by both the shown
                    // and the stored entry.
                    BitmapImage imgForWL = QLIconData.ExtractBitmapFromByteStream(webns.QLImageData);

                    site.WebSiteName = webns.m_strCommonName;

                    site.DefaultInQL = webns.b_IsDefaultInQL;

                    site.Address = (string)objKey;

                    site.UserName = webns.m_strUserID;

                    site.FormID = webns.m_strFormID;

                    site.LogInStatus = webns.m_intStatus;

                    site.FullAddress = webns.m_strFullAddress;

                    site.ImageForWL = imgForWL;
                    
                    siteStored.WebSiteName = webns.m_strCommonName;

                    siteStored.DefaultInQL = webns.b_IsDefaultInQL;

                    siteStored.Address = (string)objKey;

                    siteStored.UserName = webns.m_strUserID;

                    // Only the stored copy always receives the real password.
                    siteStored.Password = webns.m_strPassword;

                    siteStored.FormID = webns.m_strFormID;

                    siteStored.LogInStatus = webns.m_intStatus;

                    siteStored.FullAddress = webns.m_strFullAddress;

                    siteStored.ImageForWL = imgForWL;


                    if (m_objLogger != null)
                    {
                        m_objLogger.Trace("strList.Count = " + lstRevealedWebsites.Count);
                    }
                    
                    // A real password goes into the returned list only when lstRevealedWebsites holds an entry
                    // with the same address and user name; all other logins get the fixed mask.
                    if(lstRevealedWebsites.Count != 0)
                    {
                    bool bFound = false;
                    // Matching uses Address and UserName only, so revealing one login of a site
                    // does not reveal the site's other logins.
                    foreach (RegisteredWebsite rw in lstRevealedWebsites)
                    {

                        if (site.Address == rw.Address && site.UserName == rw.UserName)
                        {
                            site.Password = webns.m_strPassword;
                            bFound = true;
                            break;
                        }
                    }
                    if (!bFound)
                    {
                        // The mask is the same fixed string whatever the real password's length.
                        site.Password = "*********";
                    }
                    }
                    else
                    {
                        site.Password = "*********";
                    }
                    if (m_objLogger != null)
                    {
                        m_objLogger.Trace("UserName is " + site.UserName);
                    }

                    // The two lists grow in step, so the same index refers to the same login in
                    // both.
                    lstBaseSite.Add(site);
                    m_lstRegisteredWebsites.Add(siteStored);

                    // Fresh objects for the next login; reusing the ones just added would
                    // overwrite rows already in the lists.
                    site = new RegisteredWebsite();
                    siteStored = new RegisteredWebsite();
                }
            }
           
            return lstBaseSite;
        }

        #endregion

        #region Method SortWebsiteList
        /// <summary>
        /// Sort the register website collection by specified field and type
        /// </summary>
        /// <param name="lstRegisteredWebsites">Data collection will be sorted</param>
        /// <param name="strField">Value of Field</param>
        /// <param name="nSortType">Type to sort</param>
        /// <returns></returns>
        public ObservableCollection<RegisteredWebsite> SortWebsiteList(ObservableCollection<RegisteredWebsite> lstRegisteredWebsites, string strField, int nSortType)
        {
            // nSortType is 1 means ascending, -1 means descending

            ObservableCollection<RegisteredWebsite> lstNewRegisteredWebsites = new ObservableCollection<RegisteredWebsite>();

            // An insertion sort: each item is inserted before the first element that should follow
            // it, which costs O(n²) culture-sensitive CompareTo calls. An unknown field name
            // returns an empty collection, and with an nSortType other than 1 or -1 only the first
            // item is kept.
            if (strField == "WebSiteName")
            {
                foreach (RegisteredWebsite curSite in lstRegisteredWebsites)
                {
                    // The first item needs no search.
                    if (lstNewRegisteredWebsites.Count == 0)
                    {
                        lstNewRegisteredWebsites.Add(curSite);
                    }
                    else
                    {
                        if (nSortType == -1)
                        {
                            int nIndex = 0;
                            // Descending: the search stops at the first element smaller than the
                            // current one, so equal names stay in input order.
                            for (nIndex = 0; nIndex < lstNewRegisteredWebsites.Count; nIndex++)
                            {
                                if (curSite.WebSiteName.CompareTo(lstNewRegisteredWebsites[nIndex].WebSiteName) > 0)
                                {
                                    break;

                                }
                            }

                            lstNewRegisteredWebsites.Insert(nIndex, curSite);
                        }
                        else if (nSortType == 1)
                        {
                            int nIndex = 0;
                            for (nIndex = 0; nIndex < lstNewRegisteredWebsites.Count; nIndex++)
                            {
                                // Ascending example: names B, A, C give [B]; A is less than B and
                                // goes to index 0; C is less than neither and goes to the end,
                                // giving A, B, C. Equal names keep input order because only
                                // strictly greater elements stop the search.
                                if (curSite.WebSiteName.CompareTo(lstNewRegisteredWebsites[nIndex].WebSiteName) < 0)
                                {
                                    break;

                                }
                            }

                            lstNewRegisteredWebsites.Insert(nIndex, curSite);
                        }
                    }
                }
            }
            else if (strField == "UserName")
            {
                // Same insertion as for WebSiteName, keyed on UserName.
                foreach (RegisteredWebsite curSite in lstRegisteredWebsites)
                {
                    if (lstNewRegisteredWebsites.Count == 0)
                    {
                        lstNewRegisteredWebsites.Add(curSite);
                    }
                    else
                    {
                        if (nSortType == -1)
                        {
                            int nIndex = 0;
                            for (nIndex = 0; nIndex < lstNewRegisteredWebsites.Count; nIndex++)
                            {
                                if (curSite.UserName.CompareTo(lstNewRegisteredWebsites[nIndex].UserName) > 0)
                                {
                                    break;

                                }
                            }

                            lstNewRegisteredWebsites.Insert(nIndex, curSite);
                        }
                        else if (nSortType == 1)
                        {
                            int nIndex = 0;
                            for (nIndex = 0; nIndex < lstNewRegisteredWebsites.Count; nIndex++)
                            {
                                if (curSite.UserName.CompareTo(lstNewRegisteredWebsites[nIndex].UserName) < 0)
                                {
                                    break;

                                }
                            }

                            lstNewRegisteredWebsites.Insert(nIndex, curSite);
                        }
                    }
                }
            }
            else if (strField == "Password")
            {
                // Sorting compares whatever Password holds, so rows carrying the same mask compare
                // equal and keep their input order.
                foreach (RegisteredWebsite curSite in lstRegisteredWebsites)
                {
                    if (lstNewRegisteredWebsites.Count == 0)
                    {
                        lstNewRegisteredWebsites.Add(curSite);
                    }
                    else
                    {
                        if (nSortType == -1)
                        {
                            int nIndex = 0;
                            for (nIndex = 0; nIndex < lstNewRegisteredWebsites.Count; nIndex++)
                            {
                                if (curSite.Password.CompareTo(lstNewRegisteredWebsites[nIndex].Password) > 0)
                                {
                                    break;

                                }
                            }

                            lstNewRegisteredWebsites.Insert(nIndex, curSite);
                        }
                        else if (nSortType == 1)
                        {
                            int nIndex = 0;
                            for (nIndex = 0; nIndex < lstNewRegisteredWebsites.Count; nIndex++)
                            {
                                if (curSite.Password.CompareTo(lstNewRegisteredWebsites[nIndex].Password) < 0)
                                {
                                    break;

                                }
                            }

                            lstNewRegisteredWebsites.Insert(nIndex, curSite);
                        }
                    }
                }
            }
            // The returned collection holds the same objects as the input, only reordered.
            return lstNewRegisteredWebsites;
        }

        #endregion

        #region method UpdataWebsiteLogonData
        /// <summary>
        /// Update WLO module data
        /// </summary>
        /// <param name="lstRegisteredWebsites"></param>
        public void UpdataWebsiteLogonData(ICollection<RegisteredWebsite> lstRegisteredWebsites)
        {
            if (m_objLogger != null)
            {
                m_objLogger.Trace("before SetRegisteredWebSites()");
            }
            // The traces bracket the save, so a failure inside it shows in the log between the two
            // lines.
            SetRegisteredWebSites(lstRegisteredWebsites);

            if (m_objLogger != null)
            {
                m_objLogger.Trace("after SetRegisteredWebSites()");
            }
        }
        #endregion

        #region method UpdataWebsiteLogonStatus
        /// <summary>
        /// Update WLO module status
        /// </summary>
        /// <param name="iWLOStatus">website logon status</param>
        public void UpdataWebsiteLogonStatus(int iWLOStatus)
        {
            // The status is passed to the module unchanged, with no range check here.
            SetWebsiteLogonStatus(iWLOStatus);
        }
        #endregion

        #region Method WebsiteLogonStatus
        /// <summary>
        /// Set the WebsiteLogon status to the middle object
        /// </summary>
        /// <param name="iWLOStatus">the status of the WebsiteLogon</param>
        private void SetWebsiteLogonStatus(int iWLOStatus)
        {
            CWebsiteLogOnModule.GetInstance().SetWebLogOnStatus(iWLOStatus);
        }
        #endregion

        #region Method SetRegisteredWebSites
        /// <summary>
        /// Set the WebsiteLogon sites into the middle object
        /// </summary>
        /// <param name="lstRegisteredWebsites">the list of RegisterWebsite information</param>
        private void SetRegisteredWebSites(ICollection<RegisteredWebsite> lstRegisteredWebsites)
        {
            // objProfile and eachSite serve the first row; later rows create new ones.
            WDSProfile objProfile = new WDSProfile();
            WDSWebsite eachSite = new WDSWebsite();
            ArrayList lstWDSWebsite = new ArrayList();
            WDSUser objWDSUser = new WDSUser();
            // The saved data is tied to the current Windows user name and domain.
            objWDSUser.Name = Environment.UserName;
            objWDSUser.Domain = Environment.UserDomainName;


            if (m_objLogger != null)
            {
                m_objLogger.Trace("WDSProfile count : " + lstRegisteredWebsites.Count);
            }
            foreach (RegisteredWebsite objSite in lstRegisteredWebsites)
            {
                // The first item reuses the objects created above.
                if (lstWDSWebsite.Count == 0)
                {
                    if (m_objLogger != null)
                    {
                        m_objLogger.Trace("lstWDSWebsite.Count  is 0 ");
                    }

                    objProfile.UserID = objSite.UserName;
                    objProfile.Password = objSite.Password;
                    objProfile.FormId = objSite.FormID;
                    objProfile.IsLogInWithFP = objSite.LogInStatus;
                    objProfile.FullAddress = objSite.FullAddress;
                    objProfile.CommonId = objSite.CommonId;

                    eachSite.Name = objSite.Address;
                    if (objSite.DefaultInQL)
                    {
                        eachSite.QLAccountName = objSite.UserName;
                    }
                    eachSite.AddProfile(objProfile);

                    lstWDSWebsite.Add(eachSite);

                    objWDSUser.AddWebsite(eachSite);

                }
                else
                {
                    bool bFindSameSite = false;

                    if (m_objLogger != null)
                    {
                        m_objLogger.Trace("lstWDSWebsite.Count is  " + lstWDSWebsite.Count);
                    }

                    // Each row after the first gets its own profile, so every row becomes a
                    // separate profile under its site.
                    objProfile = new WDSProfile();

                    objProfile.UserID = objSite.UserName;
                    objProfile.Password = objSite.Password;
                    objProfile.FormId = objSite.FormID;
                    objProfile.IsLogInWithFP = objSite.LogInStatus;
                    objProfile.FullAddress = objSite.FullAddress;
                    objProfile.CommonId = objSite.CommonId;

                    foreach (WDSWebsite site in lstWDSWebsite)
                    {
                        // Names in lstWDSWebsite stay unique because a site is added only when no
                        // match is found. Example: rows A/u1, B/u2, A/u3 give site A with profiles
                        // u1 and u3, and site B with u2.
                        if (objSite.Address == site.Name)
                        {
                            if (m_objLogger != null)
                            {
                                m_objLogger.Trace("find same website  ");
                            }
                            bFindSameSite = true;
                            // The user's copy of the site is fetched into eachSite and deleted,
                            // then re-added after the profile is attached, replacing the user's
                            // entry for that address.
                            objWDSUser.GetWebsite(objSite.Address, ref eachSite);
                            objWDSUser.DeleteWebsite(objSite.Address);

                            // When several rows of a site are marked DefaultInQL, the last one
                            // processed sets QLAccountName.
                            if (objSite.DefaultInQL)
                            {
                                eachSite.QLAccountName = objSite.UserName;
                            }
                            eachSite.AddProfile(objProfile);

                            objWDSUser.AddWebsite(eachSite);
                        }
                    }
                    if (!bFindSameSite)
                    {
                        if (m_objLogger != null)
                        {
                            m_objLogger.Trace("not find same website  ");
                        }

                        // A new site object, so sites already added are not changed.
                        eachSite = new WDSWebsite();
                        eachSite.Name = objSite.Address;
                        if (objSite.DefaultInQL)
                        {
                            eachSite.QLAccountName = objSite.UserName;
                        }
                        eachSite.AddProfile(objProfile);
                        if (m_objLogger != null)
                        {
                            m_objLogger.Trace("not find same website  ");
                        }
                        lstWDSWebsite.Add(eachSite);
                        if (m_objLogger != null)
                        {
                            m_objLogger.Trace("not find same website  ");
                        }
                        objWDSUser.AddWebsite(eachSite);
                        if (m_objLogger != null)
                        {
                            m_objLogger.Trace("not find same website  ");
                        }

                    }
                }

            }
            if (m_objLogger != null)
            {
                m_objLogger.Trace("before SaveLogInfromDatagrid()");
            }
            // The whole user built from the rows is saved in one call; an empty input saves a user
            // with no websites.
            CWebsiteLogOnModule.GetInstance().SaveLogInfromDatagrid(objWDSUser);

            if (m_objLogger != null)
            {
                m_objLogger.Trace("after SaveLogInfromDatagrid()");
            }
        }

        #endregion
        #region Method RemoveWebsite
        /// <summary>
        /// Remove website with specified url
        /// </summary>
        /// <param name="strURL">URL of web site to be removed </param>
        public void RemoveWebsite(string strURL)
        {
            CWebsiteLogOnModule.GetInstance().RemoveWebsite(strURL);
        }

        public void RemoveProfile(string strURL, string strProfile)
        {
            // The URL and profile name are passed unchanged; matching them is left to the module.
            CWebsiteLogOnModule.GetInstance().RemoveProfile(strURL, strProfile);
        }

        /// <summary>
        /// Removes all website
        /// </summary>
        public void RemoveAllWebsite()
        {
            CWebsiteLogOnModule.GetInstance().RemoveAllWebsite();
        }
        #endregion

        #region Method ShowLogonDetails
        /// <summary>
        /// Show the LogonDetails from given url 
        /// </summary>
        /// <param name="strURL">the url of the website need to show detials</param>
        public void ShowLogonDetails(string strURL)
        {
            CWebsiteLogOnModule.GetInstance().UpdateWebLogOnDetails(strURL);
        }

        /// <summary>
        /// iType is passed to the module unchanged.
        /// </summary>
        public bool ShowPasswordDetails(string strURL, int iType)
        {
            return CWebsiteLogOnModule.GetInstance().ShowPasswordDetails(strURL, iType);
        }
        #endregion
    }
}
