/*
 * Launches a user's configured Quick Launch items for one finger touch, once Quick Launch is
 * enabled and the user is enrolled. The item list from QuickLaunchModule is split three ways:
 * local items, websites, and one desktop action such as lock or shutdown. Websites with a stored
 * logon profile get the credentials passed over the web logon IPC channel and their address
 * swapped for the profile's full address before launch. Local shortcuts are resolved and started,
 * and link entries are rebuilt in the icon store and reported in one message box. The desktop
 * action runs last, after the websites and local items have been launched.
 */
using System;
using System.Collections.Generic;
using System.Text;
using SyraRia.Icons;
using System.Threading;
using SyraRia.TBAUtilities;
using SyraRia.SharedResources;
using NLog;
using SyraRia.WDS;
using SyraRia.EDS;
using SyraRia.WLO;
using System.Diagnostics;
using System.IO;
using SyraRia.FPLSSODS;
using SyraRia.QLAccountDS;

namespace SyraRia.TouchControl
{
    /// <summary>
    /// Creates its utility objects in the constructor and holds no per-call state, so
    /// StartQuickLaunch can be called repeatedly on one instance.
    /// </summary>
    class QuickLaunch
    {
        private CQuickLaunchUtilities m_objCQuickLaunchUtilities = null;
        private CWebsiteUtilities m_objCWebsiteUtilities = null;

        /// <summary>
        /// Comes from GetInstance, so every QuickLaunch shares the same web logon module and sees
        /// its current on/off status.
        /// </summary>
        private CWebsiteLogOnModule m_objCWebsiteLogOnModule = null;

        #region Logger
        // Create a logger for use
        static private Logger m_Logger;
        #endregion

        public QuickLaunch()
        {
            try
            {
                m_objCQuickLaunchUtilities = new CQuickLaunchUtilities();
                m_objCWebsiteUtilities = new CWebsiteUtilities();

                m_objCWebsiteLogOnModule = CWebsiteLogOnModule.GetInstance();

                #region Logger
                // The logger is static, so each construction reassigns the one shared by all
                // instances. If anything in this try throws, including creating the utilities
                // above, the logger is left null, and every log call in the class checks for null
                // first.
                m_Logger = LogManager.GetLogger("SyraRia.TouchControl.Log"); // TouchControl Log
                #endregion
            }
            catch (Exception)
            {
                #region Logger
                m_Logger = null;
                #endregion
            }
        }
        ~QuickLaunch()
        {
        }

        /// <summary>
        /// Runs the whole launch for one touch. Any exception is caught and logged, so the caller
        /// never sees a failure, and items launched before the exception stay launched. hForm must
        /// not be null once there are items to launch, because it is brought to the foreground
        /// first.
        /// </summary>
        public void StartQuickLaunch(String strUserName, String strDomainName, Int32 intFingerID, TouchControlHiddenForm hForm)
        {
            #region Logger
            if (m_Logger != null)
            {
                m_Logger.Trace("Entering StartQuickLaunch()");
            }
            #endregion
            #region Logger
            if (m_Logger != null)
            {
                m_Logger.Trace("UserName = {0}; DomainName = {1}; FingerID = {2}", strUserName, strDomainName, intFingerID.ToString());
            }            
            #endregion

            try
            {
                // IsQuickLaunchEnabled checks the flag for the account this process runs under,
                // not for strUserName. IsUserEnrolled must return 0 for the launch to proceed; any
                // other value does nothing but the trailing GC.Collect.
                if (IsQuickLaunchEnabled() == true && CEnrollmentDatastore.GetInstance().IsUserEnrolled(strUserName, strDomainName) == 0)
                {
                    #region Logger
                    if (m_Logger != null)
                    {
                        m_Logger.Trace("Prepare to QuickLaunch");
                    }                    
                    #endregion

                    List<QLData> QLDataList = null;
                    // The finger ID is cast straight to eFingerType, so it must match that enum's
                    // numbering.
                    QuickLaunchModule.GetInstance().GetQLDataForUser(strUserName, strDomainName, (OAE.Domain.eFingerType)intFingerID, out QLDataList);

                    if (QLDataList.Count > 0)
                    {
                        #region Logger
                        if (m_Logger != null)
                        {
                            m_Logger.Trace("Item is not Zero, Launch Item");
                        }                        
                        #endregion

                        // Called before anything is started, so the touch-control form is brought
                        // to the foreground ahead of the launched windows.
                        hForm.MakeForeground();

                        List<QLData> WebSiteList = new List<QLData>();
                        List<QLData> LocalItemList = new List<QLData>();
                        List<String> LaunchSiteList = new List<string>();

                        // Holds at most one desktop action; _Undefined means none was found.
                        eACPIType ACPIType = eACPIType._Undefined;

                        // Sorts items by their data type. Items with a null or empty launch path
                        // are skipped, and items of any other type fall through and are ignored.
                        foreach (QLData item in QLDataList)
                        {
                            if (item.QLIconLaunchPath != "" && item.QLIconLaunchPath != null)
                            {
                                #region Logger
                                if (m_Logger != null)
                                {
                                    m_Logger.Trace("Launch: " + item.QLIconLaunchPath);
                                }
                                #endregion

                                if (item.QLDataBaseType == eQLIconDataBaseType.LocalItem)
                                {
                                    LocalItemList.Add(item);
                                }
                                else if (item.QLDataBaseType == eQLIconDataBaseType.WebSite)
                                {
                                    WebSiteList.Add(item);
                                }
                                else if (item.QLDataBaseType == eQLIconDataBaseType.Desktop)
                                {
                                    // Desktop actions are matched by exact, case-sensitive
                                    // launch-path strings. A string that matches none of them
                                    // leaves ACPIType unchanged and is ignored.
                                    if (item.QLIconLaunchPath == "Lock")
                                    {
                                        ACPIType = eACPIType._Lock;                                        
                                    }
                                    else if (item.QLIconLaunchPath == "Log Off")
                                    {
                                        ACPIType = eACPIType._LogOff;
                                    }
                                    else if (item.QLIconLaunchPath == "Shut Down")
                                    {
                                        ACPIType = eACPIType._ShutDown;
                                    }
                                    else if (item.QLIconLaunchPath == "Restart")
                                    {
                                        ACPIType = eACPIType._Restart;
                                    }
                                    else if (item.QLIconLaunchPath == "Sleep")
                                    {
                                        ACPIType = eACPIType._Sleep;
                                    }
                                    else if (item.QLIconLaunchPath == "Hibernate")
                                    {
                                        ACPIType = eACPIType._Hibernate;
                                    }
                                    else if (item.QLIconLaunchPath == "Control Panel")
                                    {
                                        // Control Panel is started at once from the System folder,
                                        // only if control.exe exists there. It does not set
                                        // ACPIType, so the loop keeps going after it.
                                        String ControlPanelPath = Environment.GetFolderPath(Environment.SpecialFolder.System);
                                        ControlPanelPath = ControlPanelPath + @"\control.exe";
                                        if (File.Exists(ControlPanelPath))
                                        {
                                            Process objControlPanel = new Process();
                                            objControlPanel.StartInfo = new ProcessStartInfo(ControlPanelPath);
                                            objControlPanel.Start();
                                            // Dispose only releases the Process handle; it neither
                                            // waits for nor stops Control Panel.
                                            objControlPanel.Dispose();
                                        }
                                    }

                                    //Launch Route For ACPI, only support one.
                                    if (ACPIType != eACPIType._Undefined)
                                    {
                                        // Stops sorting at the first recognised power action, so
                                        // later items never reach either list. Example: [WebSite
                                        // A, Desktop "Lock", LocalItem B] launches A, skips B,
                                        // then locks.
                                        break;
                                    }
                                }
                            }
                        }

                        if (WebSiteList.Count > 0)
                        {
                            #region Logger
                            if (m_Logger != null)
                            {
                                m_Logger.Trace("Website Count: " + WebSiteList.Count.ToString());
                            }
                            #endregion

                            #region Prepare LogOn Profile
                            QLAccountDS.CQLAccountProfile objProfile = null;
                            Boolean bHaveProfile = false;
                            WDSProfile m_sCLogOnProfile = default(WDSProfile);
                            #endregion

                            foreach (QLData item in WebSiteList)
                            {
                                // Reset on every item so a profile found for an earlier site can't
                                // change this item's address; m_sCLogOnProfile itself is reused
                                // across iterations.
                                bHaveProfile = false;

                                // Profiles are looked up only while the web logon module reports
                                // On. Otherwise every site is launched with its stored path
                                // unchanged.
                                if(m_objCWebsiteLogOnModule.GetWebLogOnStatus() == WLO.eWebLogOnStatus.WebLogOn_Module_On)
                                {
                                    if (CWebsiteLogOnDatastore.GetInstance().GetQLProfile(strUserName, strDomainName, item.QLIconLaunchPath, out m_sCLogOnProfile) == (int)WDS.CWebsiteLogOnDatastore.eUpdateStatus.WDSUpdate_OK)
                                    {
                                        objProfile = new QLAccountDS.CQLAccountProfile();
                                        // The IPC profile gets the site name from
                                        // GetFirstPartOfWebsite of the stored path, along with the
                                        // user ID, password and form ID read from the datastore.
                                        objProfile.WebsiteName = m_objCWebsiteUtilities.GetFirstPartOfWebsite(item.QLIconLaunchPath);
                                        objProfile.UserID = m_sCLogOnProfile.UserID;
                                        objProfile.Password = m_sCLogOnProfile.Password;
                                        objProfile.FormId = m_sCLogOnProfile.FormId;
                                        TouchControl.m_objInterProcessCommunicatorForWLOSSO.AddQLAccountProfile(objProfile);

                                        bHaveProfile = true;
                                    }

                                    if (bHaveProfile)
                                    {
                                        // Replaces the launch path on the QLData object itself
                                        // with the profile's full address, so the object holds the
                                        // new path from here on.
                                        item.QLIconLaunchPath = m_sCLogOnProfile.FullAddress;
                                    }                                                                   
                                }

                                // Every website item is queued, whether or not a profile was
                                // found.
                                LaunchSiteList.Add(item.QLIconLaunchPath);
                            }
                        }

                        if (LaunchSiteList.Count > 0)
                        {
                            // Every queued site, from this website loop, is handed over in one
                            // call.
                            m_objCQuickLaunchUtilities.LaunchWebsite(LaunchSiteList);
                        }

                        if (LocalItemList.Count > 0)
                        {
                            #region Logger
                            if (m_Logger != null)
                            {
                                m_Logger.Trace("Local Item Count: " + LocalItemList.Count.ToString());
                            }                            
                            #endregion

                            Process objAutorun = null;
                            FileInfo objFileInfo = null;

                            #region Prepare Item Type In Lnk File
                            String strLnkRealName = "";
                            Boolean bIsLink = false;
                            Boolean bIsContainLnkFile = false;
                            // Builds the message body: Mui.GetString(663), a blank line, then one
                            // line per name added in the loop below.
                            String strNotFoundFile = Mui.GetString(663) + "\n";
                            strNotFoundFile += "\n";
                            #endregion

                            #region Prepare FPL File Profile
                            CFPLSSOProfile objFPLSSOProfile = null;
                            #endregion

                            #region Prepare LogOn Profile
                            QLAccountDS.CQLAccountProfile objProfile = null;
                            WDSProfile m_sCLogOnProfile = default(WDSProfile);
                            #endregion

                            foreach (QLData item in LocalItemList)
                            {
                                bIsLink = false;
                                //1. Check Lnk  
                                m_objCQuickLaunchUtilities.ResolveShortcut(item.QLIconLaunchPath, ref strLnkRealName, ref bIsLink);
                                // ResolveShortcut fills strLnkRealName and bIsLink through ref.
                                // When bIsLink is set, the resolved name is listed in the message
                                // and the entry is removed and re-added to the store. The item is
                                // never started.
                                if (bIsLink)
                                {
                                    //has non-exist item
                                    bIsContainLnkFile = true;
                                    // Added before RemoveQLDataForUser is called, so the name is
                                    // reported even if the removal fails.
                                    strNotFoundFile += strLnkRealName + "\n";
                                    //update QLData for this user
                                    if (QuickLaunchModule.GetInstance().RemoveQLDataForUser(strUserName, strDomainName, item))
                                    {
                                        #region Logger
                                        if (m_Logger != null)
                                        {
                                            m_Logger.Trace("Delete QLData Successfully");
                                        }
                                        #endregion
                                        //add new
                                        //prepare
                                        OAE.Domain.eFingerType eFinger = OAE.Domain.eFingerType._undefined;
                                        eQLIconDataBaseType newType = eQLIconDataBaseType._undefined;

                                        // Re-adding needs the QLData converted back to a QLIcon.
                                        // The finger and data type come back from the conversion,
                                        // and newType decides which list the icon is added to.
                                        QLIcon newItem = QuickLaunchModule.GetInstance().ConvertQLData2QLIcon(item, out eFinger, out newType);
                                        List<QLIcon> QLIconList = new List<QLIcon>();
                                        QLIconList.Add(newItem);

                                        // Runs only after a successful removal, so a failed
                                        // removal leaves the store unchanged rather than holding a
                                        // duplicate.
                                        QuickLaunchModule.GetInstance().AddQLIconForUser(strUserName, strDomainName, newType, QLIconList);

                                        #region Logger
                                        if (m_Logger != null)
                                        {
                                            m_Logger.Trace("Add QLIcon to QLIconDB Successfully");
                                        }
                                        #endregion
                                    }
                                }
                                //2. Check Profile
                                if (!bIsLink && strLnkRealName != null && strLnkRealName != "" 
                                    && m_objCWebsiteLogOnModule.GetWebLogOnStatus() == WLO.eWebLogOnStatus.WebLogOn_Module_On 
                                    && CWebsiteLogOnDatastore.GetInstance().GetQLProfile(strUserName, strDomainName, strLnkRealName, out m_sCLogOnProfile) == (int)WDS.CWebsiteLogOnDatastore.eUpdateStatus.WDSUpdate_OK)
                                {
                                    // The IPC profile is named after the resolved target itself,
                                    // not a shortened form, unlike the website branch above.
                                    objProfile = new QLAccountDS.CQLAccountProfile();
                                    objProfile.WebsiteName = strLnkRealName;
                                    objProfile.UserID = m_sCLogOnProfile.UserID;
                                    objProfile.Password = m_sCLogOnProfile.Password;
                                    objProfile.FormId = m_sCLogOnProfile.FormId;
                                    TouchControl.m_objInterProcessCommunicatorForWLOSSO.AddQLAccountProfile(objProfile);
                                }
                                //3. Start Process
                                if (!bIsLink && strLnkRealName != null && strLnkRealName != "")
                                {
                                    #region Logger
                                    if (m_Logger != null)
                                    {
                                        m_Logger.Trace("Launch: " + strLnkRealName);
                                    }
                                    #endregion

                                    #region FPL SSO
                                    // .fpl targets are matched case-insensitively and registered
                                    // with the FPL SSO channel before the process is started.
                                    if (strLnkRealName.ToLower().EndsWith(".fpl"))
                                    {
                                        objFPLSSOProfile = new FPLSSODS.CFPLSSOProfile();
                                        objFPLSSOProfile.ItemName = strLnkRealName;
                                        TouchControl.m_objInterProcessCommunicatorForFPLSSO.AddFPLSSOProfile(objFPLSSOProfile);
                                    }
                                    #endregion

                                    // The target must be a path FileInfo accepts. Its directory
                                    // becomes the working directory, so relative paths the program
                                    // uses resolve beside it.
                                    objFileInfo = new FileInfo(strLnkRealName);
                                    objAutorun = new Process();
                                    objAutorun.StartInfo = new ProcessStartInfo(strLnkRealName);
                                    objAutorun.StartInfo.WorkingDirectory = objFileInfo.DirectoryName;
                                    objAutorun.StartInfo.WindowStyle = ProcessWindowStyle.Normal;
                                    objAutorun.Start();
                                    // The handle is released right after Start; this thread never
                                    // waits for the launched program.
                                    objAutorun.Dispose();
                                }
                            }

                            // Shown once after all local items are handled, listing every link
                            // name collected. ShowMyDialog is called and then the box is closed.
                            if (bIsContainLnkFile == true)
                            {
                                SyraRiaMessageBox TSMsgBoxObj = new SyraRiaMessageBox();
                                TSMsgBoxObj.ShowMyDialog(strNotFoundFile, 0);
                                TSMsgBoxObj.Close();
                            }
                        }

                        // Runs after websites and local items are started, so a shutdown, restart
                        // or logoff comes after everything else was launched.
                        if (ACPIType != eACPIType._Undefined)
                        {
                            CACPIUtilities m_objCACPIUtilities = new CACPIUtilities();
                            m_objCACPIUtilities.StartACPI(ACPIType);
                        }
                    }
                }

                // Inside the try, so it is skipped when an exception is caught.
                GC.Collect();
            }
            catch (Exception exc)
            {
                #region Logger
                if (m_Logger != null)
                {
                    // Only the message is logged, not the stack trace, so the failing step is
                    // known only from the last Trace entry.
                    m_Logger.Error("Exception Occured in StartQuickLaunch(): " + exc.Message);
                }
                #endregion
            }
            finally
            {
                #region Logger
                if (m_Logger != null)
                {
                    m_Logger.Trace("Exiting StartQuickLaunch()");
                }
                #endregion
            }
        }

        /// <summary>
        /// Returns false unless GetQLFlag sets the flag, including when it throws. The flag is read
        /// for Environment.UserName and Environment.UserDomainName.
        /// </summary>
        private bool IsQuickLaunchEnabled()
        {
            #region Logger
            if (m_Logger != null)
            {
                m_Logger.Trace("Entering IsQuickLaunchEnabled()");
            }
            #endregion
            Boolean bRet = false;
            try
            {
                // bRet starts false and is passed by ref, so it stays false if the datastore
                // leaves it unchanged.
                CEnrollmentDatastore.GetInstance().GetQLFlag(Environment.UserName, Environment.UserDomainName, ref bRet);

                if (bRet)
                {
                    #region Logger
                    if (m_Logger != null)
                    {
                        m_Logger.Trace("QuickLaunch is enabled");
                    }
                    #endregion
                }
                else
                {
                    #region Logger
                    if (m_Logger != null)
                    {
                        m_Logger.Trace("QuickLaunch is disabled");
                    }
                    #endregion     
                }
            }
            catch (Exception exc)
            {
                #region Logger
                if (m_Logger != null)
                {
                    m_Logger.Error("Exception Occured in IsQuickLaunchEnabled(): " + exc.Message);
                }
                #endregion
            }
            finally
            {
                #region Logger
                if (m_Logger != null)
                {
                    m_Logger.Trace("Exiting IsQuickLaunchEnabled()");
                }
                #endregion

            }
            return bRet;
        }
    }
}
