/*
 * Starts the splash-screen program when a finger touches the sensor, for the user of the current
 * session. The constructor reads the session user once and subscribes to the config's updated
 * event. On a finger-on event the handler checks several settings and starts an STA thread. That
 * thread marks the run in the enrollment datastore, starts the splash screen, waits for it to
 * exit, then clears the mark and the running flag. The running flag stops a second splash from
 * starting while one thread is waiting.
 */
using System;
using NLog;
using System.Threading;
using System.Diagnostics;
using SyraRia.EDS;
using SyraRia.TBAUtilities;

namespace SyraRia.TouchControl
{
    class TouchToLaunch
    {
        #region Logger
        private static Logger m_Logger;
        #endregion

        /// <summary>
        /// The event source for finger-on notifications; the handler also resets its IsFingerOn
        /// flag.
        /// </summary>
        private TouchControlConfig m_objTouchControlConfig;

        private CLoginUserUtilities m_objloginuser;
        /// <summary>
        /// Replaced with a new thread on each launch; nothing in this class joins or stops it.
        /// </summary>
        private Thread m_thdTouchToLaunch;

        /// <summary>
        /// Blocks a second start while the splash process is running; set before its thread starts.
        /// </summary>
        private Boolean m_IsAPPRunning = false; 

        /// <summary>
        /// Filled once by GetSessionUser in the constructor and used for every datastore lookup
        /// afterwards, so a later change of session user is not picked up.
        /// </summary>
        private String m_strUserName;                                                          
        private String m_strDomainName;      

        public TouchToLaunch()
        {
            try
            {
                m_objloginuser = new CLoginUserUtilities();
                m_objloginuser.GetSessionUser(ref m_strUserName, ref m_strDomainName);

                m_objTouchControlConfig = new TouchControlConfig();
                // Subscribed before the logger is assigned, so an event raised in between finds
                // m_Logger null and skips logging.
                m_objTouchControlConfig.ConfigUpdatedEvent += new ConfigUpdatedEventDelegate(OnConfigUpdatedHandler);

                #region Logger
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
        /// <summary>
        /// Removing a fresh delegate works because delegate equality compares target and method.
        /// Any error, such as a null config after a failed constructor, is swallowed.
        /// </summary>
        ~TouchToLaunch()
        {
            try
            {
                m_objTouchControlConfig.ConfigUpdatedEvent -= new ConfigUpdatedEventDelegate(OnConfigUpdatedHandler);
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// Only ConfigUpdated_Event_SensorFingerOn is handled; every other event type is ignored.
        /// </summary>
        private void OnConfigUpdatedHandler(eConfigUpdatedEventType ConfigUpdatedEvent)
        {
            #region Logger
            if (m_Logger != null)
            {
                m_Logger.Trace("Entering OnConfigUpdatedHandler()");
            }
            #endregion

            try
            {
                switch (ConfigUpdatedEvent)
                {
                    case eConfigUpdatedEventType.ConfigUpdated_Event_SensorFingerOn:
                        {
                            #region Logger
                            if (m_Logger != null)
                            {
                                m_Logger.Trace("Config Updated Event: Finger On");
                            }
                            #endregion
                            
                            // The checks short-circuit in order, so while a splash is running, or
                            // under the XP check, the datastore is not queried at all.
                            // IsUserEnrolled must return 0.
                            if (m_IsAPPRunning == false && IsTSRunningInXP() == false 
                                && IsTouchToLaunchEnabled() == true && IsShowStartWindowAgain() == true 
                                && CEnrollmentDatastore.GetInstance().IsUserEnrolled(m_strUserName, m_strDomainName) == 0)
                            {
                                if (m_Logger != null)
                                {
                                    m_Logger.Trace("UserName: " + m_strUserName + " + DomainName:" + m_strDomainName);
                                    m_Logger.Trace("Prepare to launch SyraRiaApplication");
                                }

                                m_thdTouchToLaunch = new Thread(ThreadProc);

                                // The thread is set to a single-threaded apartment before Start;
                                // SetApartmentState throws once the thread is running.
                                m_thdTouchToLaunch.SetApartmentState(ApartmentState.STA);
                                m_thdTouchToLaunch.Priority = ThreadPriority.Normal;
                                // ThreadProc sets the flag again and is the only place that clears
                                // it, on exit or on error.
                                m_IsAPPRunning = true;
                                m_thdTouchToLaunch.Start();
                            }

                            // Cleared on every finger-on event, whether or not a launch started.
                            m_objTouchControlConfig.IsFingerOn = false;
                        }
                        break;
                    default:
                        break;
                }
            }
            catch (Exception exc)
            {
                #region Logger
                if (m_Logger != null)
                {
                    m_Logger.Trace("Exiting OnConfigUpdatedHandler()" + exc.Message);
                }
                #endregion
            }
            finally
            {
                #region Logger
                if (m_Logger != null)
                {
                    m_Logger.Trace("Exiting OnConfigUpdatedHandler()");
                }
                #endregion
            }
        }

        /// <summary>
        /// Runs on the launch thread and blocks there for the splash screen's whole lifetime.
        /// </summary>
        private void ThreadProc()
        {
            try
            {
                #region Logger
                if (m_Logger != null)
                {
                    m_Logger.Trace("Entering ThreadProc()");
                }
                #endregion

                String strDirPath = "";
                // The install path is joined to the file name without a separator, so it must
                // already end with one.
                CDBUtilities.GetInstance().GetInstallDirPath(ref strDirPath);

                m_IsAPPRunning = true;
                // Status 1 marks a run started from touch; it is written before the splash process
                // is started.
                SetRunFromTTLStatus(1);
                Process objSplashProcess = Process.Start(strDirPath + "SyraRia.SplashScreen.exe");
                // Blocks this thread until the splash process exits. If Start throws, the catch
                // resets the running flag and the status.
                objSplashProcess.WaitForExit();
                objSplashProcess.Dispose();
                m_IsAPPRunning = false;
                SetRunFromTTLStatus(0);
            }
            catch (Exception exc)
            {
                #region Logger
                if (m_Logger != null)
                {
                    m_Logger.Error("Exception Occured in ThreadProc(): " + exc.Message);
                }
                #endregion
                m_IsAPPRunning = false;
                SetRunFromTTLStatus(0);
            }
            finally
            {
                #region Logger
                if (m_Logger != null)
                {
                    m_Logger.Trace("Exiting ThreadProc()");
                }
                #endregion
            }
        }

        /// <summary>
        /// Returns true only when the stored status is 0. It starts at 1, so a datastore that
        /// throws or leaves it unchanged means disabled.
        /// </summary>
        private bool IsTouchToLaunchEnabled()
        {
            Boolean bRet = false;
            Int32 TouchToLaunchStatus = 1;
            try
            {
                #region Logger
                if (m_Logger != null)
                {
                    m_Logger.Trace("Entering IsTouchToLaunchEnabled()");
                }
                #endregion

                CEnrollmentDatastore.GetInstance().GetTouchToLaunchStatus(m_strUserName, m_strDomainName, out TouchToLaunchStatus);

                if (TouchToLaunchStatus == 0)
                {
                    bRet = true;
                }
            }
            catch (Exception exc)
            {
                #region Logger
                if (m_Logger != null)
                {
                    m_Logger.Error("Exception Occured in IsTouchToLaunchEnabled(): " + exc.Message);
                }
                #endregion
            }
            finally
            {
                #region Logger
                if (m_Logger != null)
                {
                    m_Logger.Trace("Exiting IsTouchToLaunchEnabled() with bRet= " + bRet.ToString());
                }
                #endregion
            }
            return bRet;
        }

        /// <summary>
        /// Same rule as IsTouchToLaunchEnabled: status 0 means show, and the initial 1 or an
        /// exception means don't.
        /// </summary>
        private bool IsShowStartWindowAgain()
        {
            Boolean bRet = false;
            Int32 ShowStartWindowAgainStatus = 1;
            try
            {
                #region Logger
                if (m_Logger != null)
                {
                    m_Logger.Trace("Entering IsShowStartWindowAgain()");
                }
                #endregion

                CEnrollmentDatastore.GetInstance().GetShowStartWindowAgainStatus(m_strUserName, m_strDomainName, out ShowStartWindowAgainStatus);

                if (ShowStartWindowAgainStatus == 0)
                {
                    bRet = true;
                }
            }
            catch (Exception exc)
            {
                #region Logger
                if (m_Logger != null)
                {
                    m_Logger.Error("Exception Occured in IsShowStartWindowAgain(): " + exc.Message);
                }
                #endregion
            }
            finally
            {
                #region Logger
                if (m_Logger != null)
                {
                    m_Logger.Trace("Exiting IsShowStartWindowAgain() with bRet= " + bRet.ToString());
                }
                #endregion
            }
            return bRet;
        }

        /// <summary>
        /// Writes the status for the session user; failures are logged and ignored, so callers
        /// never see them.
        /// </summary>
        private void SetRunFromTTLStatus(Int32 status)
        {
            try
            {
                #region Logger
                if (m_Logger != null)
                {
                    m_Logger.Trace("Entering SetRunFromTTLStatus()");
                }
                #endregion

                CEnrollmentDatastore.GetInstance().SetRunFromTTLStatus(m_strUserName, m_strDomainName, status);
            }
            catch (Exception exc)
            {
                #region Logger
                if (m_Logger != null)
                {
                    m_Logger.Error("Exception Occured in SetRunFromTTLStatus(): " + exc.Message);
                }
                #endregion
            }
            finally
            {
                #region Logger
                if (m_Logger != null)
                {
                    m_Logger.Trace("Exiting SetRunFromTTLStatus()");
                }
                #endregion
            }
        }

        /// <summary>
        /// Returns true only on systems with a major version below 6 when a running process's name
        /// contains the matched substring; on later versions it always returns false.
        /// </summary>
        private Boolean IsTSRunningInXP()
        {
            Boolean bRet = false;
            try
            {
                #region Logger
                if (m_Logger != null)
                {
                    m_Logger.Trace("Entering IsTSRunningInXP()");
                }
                #endregion

                if (Environment.OSVersion.Version.Major < 6) //Earlier than Windows Vista
                {
                    #region Logger
                    if (m_Logger != null)
                    {
                        m_Logger.Trace("OS Version is Windows XP");
                    }
                    #endregion                     

                    // Names are lower-cased before matching, so the check ignores case; the loop
                    // keeps going after a match, but the result is the same.
                    foreach (System.Diagnostics.Process theprocess in System.Diagnostics.Process.GetProcesses())
                    {
                        if (theprocess.ProcessName.ToLower().Contains("syrariaapplication"))
                        {
                            bRet = true;
                        }
                    }
                }
            }
            catch (Exception exc)
            {
                #region Logger
                if (m_Logger != null)
                {
                    m_Logger.Error("Exception Occured in IsTSRunningInXP(): " + exc.Message);
                }
                #endregion
            }
            finally
            {
                #region Logger
                if (m_Logger != null)
                {
                    m_Logger.Trace("Exiting IsTSRunningInXP() with bRet= " + bRet.ToString());
                }
                #endregion
            }
            return bRet;
        }
    }
}
