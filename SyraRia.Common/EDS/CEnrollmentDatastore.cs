/*
 * Keeps the enrolled users in EDS.xml and offers reads and changes keyed by user name and domain.
 * Reads go through GetAllUsersInfo and the generic Read helper, which return a caller-supplied
 * fallback when the file cannot be loaded or the user is unknown. Writes go through Save or
 * Modify, which hold m_objLock while writing and then record the file's text. A FileSystemWatcher,
 * debounced by a one-shot timer, compares the file's text with that record. A write by this
 * process therefore raises EDSUpdatedHandler from the write itself and not again from the watcher,
 * while a change made by another process raises it from the watcher.
 */
using System;
using System.IO;
using System.Linq;
using System.Threading;
using NLog;
using SyraRia.TBAUtilities;

namespace SyraRia.EDS
{
    /// <summary>
    /// The enrollment datastore, EDS.xml in the data folder. EDSUpdatedHandler is raised after every
    /// save made here and when another process changes the file.
    /// </summary>
    public class CEnrollmentDatastore
    {
        private const string EDS_FILE = "EDS.xml";
        private static Logger m_Logger = LogManager.GetCurrentClassLogger();
        private static readonly object m_objInstanceLock = new object();
        private static CEnrollmentDatastore m_objInstance;

        private readonly object m_objLock = new object();
        private readonly FileSystemWatcher m_objWatcher;
        private readonly Timer m_objChangeTimer;
        /// <summary>
        /// The text of EDS.xml as last written by this process or last seen by OnFileChanged; null
        /// when the file was missing or unreadable. It is updated only under m_objLock.
        /// </summary>
        private string m_strLastContent;

        public event EDSUpdatedEventDelegate EDSUpdatedHandler;

        private CEnrollmentDatastore()
        {
            // Taken before watching begins, so the first watcher callback has a baseline to
            // compare against.
            m_strLastContent = Content();
            // The timer is created stopped (Infinite due time and period). It must exist before
            // the watcher handlers, which reschedule it.
            m_objChangeTimer = new Timer(delegate (object state) { OnFileChanged(); }, null, Timeout.Infinite, Timeout.Infinite);
            try
            {
                m_objWatcher = new FileSystemWatcher(DataFolder.Path, EDS_FILE);
                m_objWatcher.NotifyFilter = NotifyFilters.LastWrite | NotifyFilters.FileName | NotifyFilters.Size;
                // Each event pushes the single due time 150 ms ahead. A burst of events spaced
                // closer than that therefore ends in one OnFileChanged call, made after the last
                // event.
                FileSystemEventHandler changed = delegate (object sender, FileSystemEventArgs e) { m_objChangeTimer.Change(150, Timeout.Infinite); };
                m_objWatcher.Changed += changed;
                m_objWatcher.Created += changed;
                m_objWatcher.Deleted += changed;
                m_objWatcher.Renamed += delegate (object sender, RenamedEventArgs e) { m_objChangeTimer.Change(150, Timeout.Infinite); };
                m_objWatcher.EnableRaisingEvents = true;
            }
            catch (Exception exp)
            {
                // Without a watcher the store still reads and writes, but changes made by other
                // processes raise no event.
                m_Logger.Error("EDS.xml cannot be watched: " + exp.Message);
            }
        }

        public static CEnrollmentDatastore GetInstance()
        {
            lock (m_objInstanceLock)
            {
                if (m_objInstance == null)
                    m_objInstance = new CEnrollmentDatastore();
                return m_objInstance;
            }
        }

        /// <summary>Reads EDS.xml; STATUS_EDS_SUCCESS (1), or STATUS_EDS_FAILURE with a null collection.</summary>
        public int GetAllUsersInfo(out EDSUserCollection objUsers)
        {
            try
            {
                // The lock stops a load from interleaving with a write from Save or Modify in this
                // process.
                lock (m_objLock)
                    objUsers = DataFolder.Load<EDSUserCollection>(EDS_FILE);
                return (int)EDSStatus.STATUS_EDS_SUCCESS;
            }
            catch (Exception exp)
            {
                m_Logger.Error("EDS.xml cannot be read: " + exp.Message);
                // Callers check the status before using the collection, because it is null here.
                objUsers = null;
                return (int)EDSStatus.STATUS_EDS_FAILURE;
            }
        }

        public void Save(EDSUserCollection objUsers)
        {
            // Unlike Modify, this catches no exceptions from the write; when the write throws, no
            // event is raised.
            lock (m_objLock)
            {
                DataFolder.Save(EDS_FILE, objUsers);
                m_strLastContent = Content();
            }
            // Raised after the lock is released, so m_objLock is not held while handlers run.
            RaiseUpdated();
        }

        /// <summary>Removes every user's auto-logon mark.</summary>
        public void ClearAutoLogonUser()
        {
            Modify(delegate (EDSUserCollection objUsers)
            {
                // The change reports whether anything was set, so an already clear file is not
                // rewritten and no event is raised.
                bool bChanged = objUsers.Users.Any(u => u.AutoLogon);
                objUsers.Users.ForEach(u => u.AutoLogon = false);
                return bChanged;
            });
        }

        /// <summary>
        /// Marks the user as the one to log on automatically, with the password, in the given
        /// collection (the caller saves it); false when the user is not in it.
        /// </summary>
        public bool SetAutoLogonUsers(ref EDSUserCollection objUsers, string strUserName, string strDomainName, string strPassword)
        {
            // Only the passed collection changes; nothing is written until the caller saves it. On
            // success exactly one user in it has AutoLogon set.
            EDSUser objUser = objUsers == null ? null : objUsers.FindUser(strUserName, strDomainName);
            if (objUser == null)
                return false;
            objUsers.Users.ForEach(u => u.AutoLogon = false);
            objUser.AutoLogon = true;
            objUser.Password = strPassword;
            return true;
        }

        /// <summary>Stores the credentials of the user to switch to.</summary>
        public bool SaveFUSInfo(string strUserName, string strDomainName, string strPassword)
        {
            return Modify(delegate (EDSUserCollection objUsers)
            {
                // Always reports a change, so the file is rewritten and the event raised even when
                // the values are unchanged.
                objUsers.FUSUserName = strUserName;
                objUsers.FUSDomain = strDomainName;
                objUsers.FUSPassword = strPassword;
                return true;
            });
        }

        /// <summary>
        /// True when another enrolled user (one with a finger) can be switched to. The sensor and disk
        /// storage the product distinguishes are both EDS.xml here.
        /// </summary>
        public bool GetFusUser(string strUserName, string strDomainName, bool bSensorStorage, bool bSecuritySensor)
        {
            EDSUserCollection objUsers;
            if (GetAllUsersInfo(out objUsers) != (int)EDSStatus.STATUS_EDS_SUCCESS)
                return false;
            // Only other users with a finger count. Example: with A enrolled and B without
            // fingers, asking for A gives false and asking for B gives true. An unreadable file
            // gives false.
            return objUsers.Users.Any(u => !u.Is(strUserName, strDomainName) && u.IsEnrolled);
        }

        public void GetFusFlag(string strUserName, string strDomainName, ref bool bEnabled)
        {
            // The incoming value is kept when EDS cannot be read or the user is unknown; the other
            // Get methods below work the same way.
            bEnabled = Read(strUserName, strDomainName, u => u.FUSEnabled, bEnabled);
        }

        public void GetQLFlag(string strUserName, string strDomainName, ref bool bEnabled)
        {
            bEnabled = Read(strUserName, strDomainName, u => u.QLEnabled, bEnabled);
        }

        public void GetLEDEnabled(string strUserName, string strDomainName, ref bool bEnabled)
        {
            bEnabled = Read(strUserName, strDomainName, u => u.LEDEnabled, bEnabled);
        }

        public void GetLEDDefaultEnabled(string strUserName, string strDomainName, ref bool bEnabled)
        {
            bEnabled = Read(strUserName, strDomainName, u => u.LEDDefaultEnabled, bEnabled);
        }

        public void GetLEDColor(string strUserName, string strDomainName, ref string strColor)
        {
            strColor = Read(strUserName, strDomainName, u => u.LEDColor, strColor);
        }

        /// <summary>0 when the user has an enrolled finger, else 1.</summary>
        public int IsUserEnrolled(string strUserName, string strDomainName)
        {
            // The mapping is inverted against the boolean: an enrolled user gives 0, while a user
            // who is not enrolled, unknown or unreadable gives 1.
            return Read(strUserName, strDomainName, u => u.IsEnrolled, false) ? 0 : 1;
        }

        /// <summary>0 = on; 1 (off) for an unknown user.</summary>
        public void GetTouchToLaunchStatus(string strUserName, string strDomainName, out int iStatus)
        {
            iStatus = Read(strUserName, strDomainName, u => u.TouchToLaunchStatus, 1);
        }

        /// <summary>0 = on; 1 (off) for an unknown user.</summary>
        public void GetShowStartWindowAgainStatus(string strUserName, string strDomainName, out int iStatus)
        {
            iStatus = Read(strUserName, strDomainName, u => u.ShowStartWindowAgainStatus, 1);
        }

        public void SetTouchToLaunchStatus(string strUserName, string strDomainName, int iStatus)
        {
            // An unknown user leaves both the file and the event untouched.
            ModifyUser(strUserName, strDomainName, u => u.TouchToLaunchStatus = iStatus);
        }

        public void SetRunFromTTLStatus(string strUserName, string strDomainName, int iStatus)
        {
            ModifyUser(strUserName, strDomainName, u => u.RunFromTTLStatus = iStatus);
        }

        /// <summary>1 when any user has an enrolled finger, else 0.</summary>
        public int IsEnrollmentExistsForAnyUser()
        {
            EDSUserCollection objUsers;
            if (GetAllUsersInfo(out objUsers) != (int)EDSStatus.STATUS_EDS_SUCCESS)
                return 0;
            return objUsers.Users.Any(u => u.IsEnrolled) ? 1 : 0;
        }

        /// <summary>The user's record; null (and false) when unknown.</summary>
        public bool GetUser(string strUserName, string strDomainName, out EDSUser objUser)
        {
            // Returns the record from the loaded collection. Changing it writes nothing to EDS.xml
            // unless a collection is saved through Save or Modify.
            objUser = Read(strUserName, strDomainName, u => u, null);
            return objUser != null;
        }

        public void SetSerialNumber(string strSerialNumber)
        {
            Modify(delegate (EDSUserCollection objUsers)
            {
                objUsers.SerialNumber = strSerialNumber;
                return true;
            });
        }

        /// <summary>Loads, changes and (when the change says so) saves EDS.xml; false on failure.</summary>
        internal bool Modify(Func<EDSUserCollection, bool> change)
        {
            bool bSaved = false;
            try
            {
                // The lock covers load, change and save, so two Modify calls in this process
                // cannot lose each other's edits. The change delegate runs inside the lock and
                // must not wait on another thread that needs it.
                lock (m_objLock)
                {
                    bSaved = DataFolder.Change(EDS_FILE, change);
                    // Recording the new text before releasing the lock lets OnFileChanged
                    // recognise the watcher's notice of this write and stay silent.
                    if (bSaved)
                        m_strLastContent = Content();
                }
            }
            catch (Exception exp)
            {
                m_Logger.Error("EDS.xml cannot be updated: " + exp.Message);
                return false;
            }
            if (bSaved)
                RaiseUpdated();
            // Returns true also when the change asked for no save; it returns false only when an
            // exception occurred.
            return true;
        }

        private bool ModifyUser(string strUserName, string strDomainName, Action<EDSUser> change)
        {
            // Set inside the change delegate, which Modify runs synchronously, so its value is
            // final when Modify returns.
            bool bFound = false;
            Modify(delegate (EDSUserCollection objUsers)
            {
                EDSUser objUser = objUsers.FindUser(strUserName, strDomainName);
                if (objUser != null)
                    change(objUser);
                // A missing user makes the change report false, so nothing is saved.
                return bFound = objUser != null;
            });
            return bFound;
        }

        private T Read<T>(string strUserName, string strDomainName, Func<EDSUser, T> get, T fallback)
        {
            EDSUserCollection objUsers;
            if (GetAllUsersInfo(out objUsers) != (int)EDSStatus.STATUS_EDS_SUCCESS)
                return fallback;
            EDSUser objUser = objUsers.FindUser(strUserName, strDomainName);
            return objUser == null ? fallback : get(objUser);
        }

        /// <summary>The text of EDS.xml as it is now; null when missing or unreadable.</summary>
        private static string Content()
        {
            try
            {
                // The file is compared as whole text, so a rewrite with identical content counts
                // as no change.
                return File.ReadAllText(DataFolder.FileOf(EDS_FILE));
            }
            catch (Exception)
            {
                // A missing file yields null, and a move between null and some text is itself a
                // change.
                return null;
            }
        }

        /// <summary>A change seen on disk that this process did not write.</summary>
        private void OnFileChanged()
        {
            // Runs on a timer thread, so for changes made outside this process the
            // EDSUpdatedHandler listeners are called from that thread.
            lock (m_objLock)
            {
                string strContent = Content();
                // Equal text means the notice came from this process's own write, or from a
                // rewrite with the same content.
                if (strContent == m_strLastContent)
                    return;
                m_strLastContent = strContent;
            }
            RaiseUpdated();
        }

        private void RaiseUpdated()
        {
            try
            {
                // A throwing listener is logged and stops the listeners after it in the invocation
                // list. The exception does not reach Save, Modify or the timer.
                EDSUpdatedEventDelegate handler = EDSUpdatedHandler;
                if (handler != null)
                    handler();
            }
            catch (Exception exp)
            {
                m_Logger.Error("Exception in an EDSUpdatedHandler: " + exp.Message);
            }
        }
    }
}
