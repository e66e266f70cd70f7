/*
 * Runs one per-session background process that watches a fingerprint sensor and acts on touches.
 * Main takes a named mutex and reads the session user and their enrolled fingers. It then
 * initializes the sensor, starts two inter-process transceivers, subscribes to config and session
 * events and sets the sensor LED. Next it starts a start-menu thread and a worker thread, then
 * blocks on a hidden modal form until that form closes. The worker loops in VerifyLoginUser: it
 * parks on m_EventWorkerRest while nobody is enrolled, touch control is off or an LED change is
 * running, and otherwise runs identifications that lead to quick launch or a session disconnect.
 * The config handler, the power handlers and QuitWorkerThread wake it through Set, and aborts of
 * the running authentication make an identification return. The static flags m_IsActiveSession and
 * m_IsTriggeringLED are written by the handlers and read by the worker.
 */
using System;
using System.Linq;
using System.Threading;
using System.Windows.Forms;
using SyraRia.OAE;
using SyraRia.OAE.Stub;
using SyraRia.ENRL;
using SyraRia.EDS;
using SyraRia.QLAccountDS;
using SyraRia.FPLSSODS;
using SyraRia.TBAUtilities;
using SyraRia.Icons;

using NLog;

using System.IO;
using System.Runtime.InteropServices;

namespace SyraRia.TouchControl
{
    /// <summary>
    /// Every member is static, and Main is the only place that creates the sensor, config, event
    /// and form objects, so the worker and the handlers rely on Main's setup having run first.
    /// </summary>
    internal class TouchControl
    {
        #region WTSDisconnectSession

        private const Int32 WTS_CURRENT_SESSION = -1;
        /// <summary>
        /// current WTS server handle
        /// </summary>
#pragma warning disable 414
        private static readonly IntPtr WTS_CURRENT_SERVER_HANDLE = IntPtr.Zero;
#pragma warning restore 414

        /// <summary>
        /// Called only from the FUS branch of VerifyLoginUser, with the current server handle and
        /// the console session ID; bWait false asks the call to return without waiting for the
        /// disconnect to complete.
        /// </summary>
        [DllImport("wtsapi32.dll", SetLastError = true)]
        protected static extern bool WTSDisconnectSession(IntPtr hServer, Int32 sessionId, bool bWait);

        /// <summary>
        /// Supplies the ID of the session attached to the physical console, which is the session
        /// that WTSDisconnectSession disconnects.
        /// </summary>
        [DllImport("Kernel32.dll", SetLastError = true)]
        protected static extern Int32 WTSGetActiveConsoleSessionId();

        #endregion

        #region Private Members

        /// <summary>
        /// ShowDialog on this form is what keeps Main alive; closing it from the session handler
        /// lets Main go on to its cleanup. It is also passed to QuickLaunch.
        /// </summary>
        static TouchControlHiddenForm m_hideForm = null;
        /// <summary>
        /// used to hand windows session message
        /// </summary>
        static WindowsSessionMessageHandler m_objmessageHandler = null;

        /// <summary>
        /// Every use below is guarded by a null check, so a missing logger only silences the trace
        /// and error lines.
        /// </summary>
        private static Logger m_Logger = LogManager.GetLogger("SyraRia.TouchControl.Log");
        /// <summary>
        /// Named mutex that Main waits on for 100 ms; a second instance in the same session
        /// namespace fails the wait and exits at once.
        /// </summary>
        static Mutex m_objMutex = null;
        /// <summary>
        /// Manual-reset event that parks the worker; it stays signaled until the worker itself
        /// calls Reset after waking.
        /// </summary>
        static ManualResetEvent m_EventWorkerRest = null;
        /// <summary>
        /// Started on a named channel in Main after the sensor is ready, and stopped only after the
        /// hidden form closes.
        /// </summary>
        public static CInterProcessCommunicator m_objInterProcessCommunicatorForWLOSSO = null;
        public static CFPLSSOInterProcessCommunicator m_objInterProcessCommunicatorForFPLSSO = null;
 
        /// <summary>
        /// Sensor interface; the handlers use it to test whether an authentication is running and
        /// to abort it so the worker's identification call returns.
        /// </summary>
        static IOAE m_isensor = null;
        /// <summary>
        /// Computed once at startup by IsFusUserEnrolled and never refreshed; the FUS branch
        /// requires it to be true before disconnecting the session.
        /// </summary>
        static bool m_bAnotherUserEnrolled = false;
        /// <summary>
        /// Filled with m_strdomainname by GetSessionUser in Main before any thread starts; the
        /// worker passes both to every identification.
        /// </summary>
        static string m_strusername = "";
        static string m_strdomainname = "";
        static CLoginUserUtilities m_objloginuser = null;
        /// <summary>
        /// Source of IsAnyUserEnrolled, IsTouchControlEnabled and IsLEDEnabled, and the raiser of
        /// ConfigUpdatedEvent.
        /// </summary>
        static TouchControlConfig m_objTouchControlConfig = null;
        static TouchToLaunch m_objTouchToLaunch = null;
        /// <summary>
        /// Finger count at startup only; the start-menu thread reads it once and nothing updates it
        /// later.
        /// </summary>
        static int m_iInitialFingerCount = 0;
        /// <summary>
        /// Thread to create or delete the touchcontrlo from start menu controlled by TouchControlBGThreadProc
        /// </summary>
        static Thread m_TouchControlBGThread = null;
        /// <summary>
        /// Thread to process for TouchControlThreadProc to handle the services and user experience for touch control
        /// </summary>
        static Thread m_WorkerThread = null;

        /// <summary>
        /// Starts true and only QuitWorkerThread sets it false. Nothing sets it back, so once it
        /// clears, the worker loop ends for the rest of the process.
        /// </summary>
        static bool m_IsActiveSession = true;
        /// <summary>
        /// True only while a power handler aborts an authentication and rewrites the LED; while it
        /// is set the worker skips identification.
        /// </summary>
        static bool m_IsTriggeringLED = false;
        ///
        /// specify the is the modal dialog has been showed
        /// 
        static bool m_IsDialogShowed = false;
        /// <summary>
        /// Output of GetEnrolledFingerIDs in Main, filled alongside m_iInitialFingerCount.
        /// </summary>
        static int[] m_lstInitialFingerIDs = null;
        #endregion

        #region Private methods

        /// <summary>
        /// Worker body: runs the identification loop only when the process is user-interactive,
        /// otherwise returns at once while the hidden form keeps the process running.
        /// </summary>
        private static void TouchControlThreadProc()
        {
            try
            {
                if (m_Logger != null)
                    m_Logger.Trace("Entering TouchControlThreadProc()");

                // The inner catch logs failures of VerifyLoginUser at error level by message only;
                // the outer try covers the surrounding trace calls.
                try
                {
                    if (m_Logger != null)
                        m_Logger.Trace("Entering verifyLoginUser thread");

                    // A non-interactive process (for example one run as a service) never enters
                    // VerifyLoginUser.
                    if (IsSessionUser())
                    {
                        VerifyLoginUser();
                    }
                }
                catch (System.Exception ex)
                {
                    if (m_Logger != null)
                        m_Logger.Error(ex.Message);
                }
                finally
                {
                    if (m_Logger != null)
                        m_Logger.Trace("Exiting verifyLoginUser thread");
                }

            }
            catch (System.Exception e)
            {
                if (m_Logger != null)
                    m_Logger.Error("Exception Occured in TouchControlThreadProc(): " + e.Message);
            }
            finally
            {
                if (m_Logger != null)
                    m_Logger.Trace("Exiting TouchControlThreadProc()");
            }
        }
        /// <summary>
        /// Runs once on its own STA thread and adds or removes the start-menu entry from the
        /// startup finger count: 0 removes it, 3 adds it.
        /// </summary>
        private static void TouchControlBGThreadProc()
        { 
           try
            {
                if (m_Logger != null)
                    m_Logger.Trace("Entering TouchControlBGThreadProc()");
                StartMenuConrol startctrl = new StartMenuConrol();
                // Any value of zero or below, including a negative count from
                // GetEnrolledFingerIDs, is treated as no enrolled fingers.
                if (m_iInitialFingerCount <= 0)
                {
                    /// not finger enrolled here
                    if (m_Logger != null)
                        m_Logger.Trace("Delete the syraria tray from start menu");

                    startctrl.UpdatedateStartMenu(false);
                }
                else
                {
                    /// fingers are enrolled here
                    if (m_Logger != null)
                        m_Logger.Trace("Add the syraria tray to start menu");

                    startctrl.UpdatedateStartMenu(true);
                }
             }
           catch (System.Exception e)
           {
               if (m_Logger != null)
                   m_Logger.Error("Exception Occured in TouchControlBGThreadProc(): " + e.Message);
           }
           finally
           {
               if (m_Logger != null)
                   m_Logger.Trace("Exiting TouchControlBGThreadProc()");
           }
        }
        /// <summary>
        /// The main entry point for the TouchControl application.
        /// </summary>
        [STAThread]
        static void Main()
        {
            if (m_Logger != null)
                m_Logger.Trace("Entering Main()");

            // Create a mutex that will prevent any more than one instance of this service process from running
            m_objMutex = new Mutex(false, "TouchControlMutex");
			if(m_objMutex == null)
            {
                m_Logger.Trace("Create Mutex failed");
            }
			
            // Tracks whether this instance owns the mutex, so the finally block releases it only
            // after a successful wait.
            bool hasMutex = false;
			
            // Waiting for the mutex
            try
            {
                
                if (m_Logger != null)
                    m_Logger.Trace("Entering TouchControl");
				
				// Waits at most 100 ms; when another instance holds the mutex the whole setup is
				// skipped and Main exits through the finally block.
				if(m_objMutex.WaitOne(100, false))
				{
					hasMutex = true;
					
                    // The session user is read first because the enrollment queries, the FUS check
                    // and every later identification are keyed on these two strings.
                    m_objloginuser = new CLoginUserUtilities();
                    m_objloginuser.GetSessionUser(ref m_strusername, ref m_strdomainname);

                    // Evaluated once here; later enrollment changes do not update it.
                    m_bAnotherUserEnrolled = IsFusUserEnrolled(m_strusername, m_strdomainname);

                    m_iInitialFingerCount = CEnrollmentModule.GetInstance().GetEnrolledFingerIDs(m_strusername, m_strdomainname, out m_lstInitialFingerIDs);
   
                    // The sensor is initialized before the handlers are attached and before
                    // TriggerLED, since both query or drive it.
                    m_isensor = COAE.GetInstance();
                    m_isensor.Initialize();
     
                    //make QuickLaunch available to WLO login
                    m_objInterProcessCommunicatorForWLOSSO = new CInterProcessCommunicator();
                    m_objInterProcessCommunicatorForWLOSSO.StartTransceiver("SyraRiaWLOSSO");

                    //make QuickLaunch available to FPL login
                    m_objInterProcessCommunicatorForFPLSSO = new CFPLSSOInterProcessCommunicator();
                    m_objInterProcessCommunicatorForFPLSSO.StartTransceiver("SyraRiaFPLSSO");

                    // Subscribed before the worker starts, so an enrollment or enable change
                    // during startup can already wake the worker.
                    m_objTouchControlConfig = new TouchControlConfig();
                    m_objTouchControlConfig.ConfigUpdatedEvent += new ConfigUpdatedEventDelegate(OnConfigUpdatedHandler);

                    ///
                    /// for bio signin popup
                    /// 
                    m_objTouchToLaunch = new TouchToLaunch();
					
                    // Logoff, lock and disconnect messages arriving through this handler are what
                    // end the process's main loop.
                    m_objmessageHandler = new WindowsSessionMessageHandler();
                    m_objmessageHandler.WindowsSessionMessageRecieved += new WindowsSessionMessageDelegate(m_messageHandler_WindowsSessionMessageRecieved);

                    // Created signaled, so the worker's first wait falls through once and it
                    // checks its conditions again.
                    m_EventWorkerRest = new ManualResetEvent(true);
					
                    // We have a dummy modal dialog to keep the application running
                    m_hideForm = new TouchControlHiddenForm();

                    // Cleared before the startup LED call; only the power handlers set it, and
                    // only around an abort.
                    m_IsTriggeringLED = false;
                    // Startup LED choice: the CUSTOM_TORRITIX edition on battery takes the same
                    // path as a resume (false). Every other case takes the power-status-change
                    // path (true).
                    if (InstallationUtilities.GetCustomID() == (int)customEdition.CUSTOM_TORRITIX
                        && SystemInformation.PowerStatus.PowerLineStatus == PowerLineStatus.Offline)
                    {
                        // TriggerLED(false) forces the default-flash setting; TriggerLED(true)
                        // reads the user's idle color when the default is off.
                        TriggerLED(false);
                    }
                    else
                    {
                        TriggerLED(true);
                    }

                    //start thread deal with control touch in start menu
                    m_TouchControlBGThread = new Thread(new ThreadStart(TouchControlBGThreadProc));
                    // The apartment state has to be set before Start; setting it on a running
                    // thread throws.
                    m_TouchControlBGThread.SetApartmentState(ApartmentState.STA);
                    m_TouchControlBGThread.Start();

                    // Initialize the worker thread that the timer will be triggering
                    m_WorkerThread = new Thread(new ThreadStart(TouchMonitor));
                    // Created with default settings, so it is a foreground thread; the process
                    // does not end after Main returns until this loop has exited, which
                    // QuitWorkerThread arranges.
                    m_WorkerThread.Start();

                    // Set just before and cleared just after ShowDialog, so the session handler
                    // calls Close only while the dialog is actually running.
                    m_IsDialogShowed = true;
                    ///
                    /// here is the main loop for the touchcontrol lives
                    /// 
                    m_hideForm.ShowDialog();
                    m_IsDialogShowed = false;

                    //Thread is exiting, stop Worker and cleanup
                    QuitWorkerThread();

                    // Detaching stops further session messages from calling QuitWorkerThread or
                    // Close after the form is gone.
                    if (m_objmessageHandler != null)
                    {
                        m_objmessageHandler.WindowsSessionMessageRecieved -= new WindowsSessionMessageDelegate(m_messageHandler_WindowsSessionMessageRecieved);
                    }

                    // Detached after the worker has been told to quit, so late config events no
                    // longer reach the sensor.
                    m_objTouchControlConfig.ConfigUpdatedEvent -= new ConfigUpdatedEventDelegate(OnConfigUpdatedHandler);


                    // Both transceivers are stopped last, in the order they were started.
                    m_objInterProcessCommunicatorForWLOSSO.StopTransceiver();
                    m_objInterProcessCommunicatorForFPLSSO.StopTransceiver();

                    if (m_Logger != null)
                        m_Logger.Trace("Thread exit successfully");
				}
            }
            catch (System.Exception e)
            {
                if (m_Logger != null)
                    m_Logger.Error("Exception Occured in Main(): " + e.Message);
            }
            finally
            {
                // Releasing a mutex this thread does not own throws, hence the check on hasMutex.
                if (hasMutex == true)
                {
                    m_objMutex.ReleaseMutex();
                    hasMutex = false;
                }
                if (m_Logger != null)
                    m_Logger.Trace("Exiting Main()");
            }
        }
        /// <summary>
        /// Stops the worker. The flag is cleared before Set, so a worker woken by Set sees the
        /// session as inactive and breaks instead of parking again. A running authentication is
        /// aborted so a pending identification returns. All exceptions are swallowed.
        /// </summary>
        private static void QuitWorkerThread()
        {
            try
            {
                m_IsActiveSession = false;

                // An abort is issued only when both a transaction and an authentication are in
                // progress; the config and power handlers use the same test.
                if (m_isensor.IsTransactionInProgress() == true
                    && m_isensor.IsAuthenticationInProgress() == true)
                {
                    if (m_Logger != null)
                        m_Logger.Trace("Abort Current Authentication Transaction");
                    m_isensor.AbortAuthenticationTransaction();
                }

                // Wakes a parked worker; if it was not parked, the event stays signaled until its
                // next wait.
                m_EventWorkerRest.Set();
            }
            catch (System.Exception)
            {
            }
        }

        /// <summary>
        /// Watches scanner on the background
        /// </summary>
        private static void TouchMonitor()
        {
            // An unhandled exception on a thread ends the process, so anything escaping the worker
            // is swallowed here.
            try
            {
                TouchControlThreadProc();
            }
            catch (System.Exception)
            {
            }
        }

        /// <summary>
        /// Handler whenever there are configuration update events within WBF
        /// </summary>
        /// <param name="ConfigUpdatedEvent"></param>
        private static void OnConfigUpdatedHandler(eConfigUpdatedEventType ConfigUpdatedEvent)
        {
            // Enabling events wake the parked worker. Disabling events and template updates abort
            // a running authentication so the identification returns and the worker re-checks its
            // conditions. Other event values fall through the switch with no action.
            try
            {
                if (m_Logger != null)
                    m_Logger.Trace("Entering OnConfigUpdatedHandler()");

                switch (ConfigUpdatedEvent)
                {
                    case eConfigUpdatedEventType.ConfigUpdated_Event_AnyUserEnrolled:
                        {
                            if (m_Logger != null)
                                m_Logger.Trace("Config Updated Event: Any User Enrolled");
                            // The worker re-reads IsAnyUserEnrolled after waking and goes back to
                            // waiting if it is still false.
                            m_EventWorkerRest.Set();
                        }
                        break;
                    case eConfigUpdatedEventType.ConfigUpdated_Event_NoUserEnrolled:
                        {
                            if (m_Logger != null)
                                m_Logger.Trace("Config Updated Event: No User Enrolled");
                            // After the abort, the worker sees IsAnyUserEnrolled false on its next
                            // pass and parks on the event.
                            if (m_isensor.IsTransactionInProgress() == true
                                && m_isensor.IsAuthenticationInProgress() == true)
                            {
                                if (m_Logger != null)
                                    m_Logger.Trace("Abort Current Authentication Transaction");
                                m_isensor.AbortAuthenticationTransaction();
                            }
                        }
                        break;
                    case eConfigUpdatedEventType.ConfigUpdated_Event_TouchControlEnabled:
                        {
                            if (m_Logger != null)
                                m_Logger.Trace("Config Updated Event: TouchControl Enabled");
                            // As with enrollment, a Set is enough here, because the worker
                            // re-checks IsTouchControlEnabled after waking.
                            m_EventWorkerRest.Set();
                        }
                        break;
                    case eConfigUpdatedEventType.ConfigUpdated_Event_TouchControlDisabled:
                        {
                            if (m_Logger != null)
                                m_Logger.Trace("Config Updated Event: TouchControl Disabled");
                            // After the abort, the worker sees IsTouchControlEnabled false and
                            // parks.
                            if (m_isensor.IsTransactionInProgress() == true
                                && m_isensor.IsAuthenticationInProgress() == true)
                            {
                                if (m_Logger != null)
                                    m_Logger.Trace("Abort Current Authentication Transaction");
                                m_isensor.AbortAuthenticationTransaction();
                            }
                        }
                        break;
                    case eConfigUpdatedEventType.ConfigUpdated_Event_FingerTemplateUpdated:
                        {
                            if (m_Logger != null)
                                m_Logger.Trace("Config Updated Event: FingerTemplate Updated");
                            // No Set is needed: the aborted identification returns, the conditions
                            // still hold, and the worker starts a new identification on its next
                            // pass.
                            if (m_isensor.IsTransactionInProgress() == true
                                && m_isensor.IsAuthenticationInProgress() == true)
                            {
                                if (m_Logger != null)
                                    m_Logger.Trace("Abort Current Authentication Transaction");
                                m_isensor.AbortAuthenticationTransaction();
                            }
                        }
                        break;
                }
            }
            catch (System.Exception e)
            {
                // Failures here are only traced, so a lost config event can leave the worker
                // parked until the next Set.
                if (m_Logger != null)
                    m_Logger.Trace("Exiting OnConfigUpdatedHandler()" + e.Message);
            }
            finally
            {
                if (m_Logger != null)
                    m_Logger.Trace("Exiting OnConfigUpdatedHandler()");
            }
        }

        /// <summary>
        /// Valid user for touch control
        /// </summary>
        private static void VerifyLoginUser()
        {
            // Worker loop: park while conditions fail, run one identification per pass, then act
            // on the result. Only a FUS disconnect or an inactive session ends the loop.
            try
            {
                if (m_Logger != null)
                    m_Logger.Trace("Entering VerifyLoginUser()");
                
                if (m_Logger != null)
                    m_Logger.Trace("Username is " + m_strusername + ", Domainname is " + m_strdomainname);

                // Seeded with FAIL and -1, so the exit test at the bottom has a defined value even
                // when a pass skips identification.
                sTouchControlTransactionEvent TouchControlTransactionEvent;
                TouchControlTransactionEvent.TransactionResult = eTouchControlTransactionIdentifiedResult.TOUCHCONTROLTRANSACTION_IDENTIFIED_FAIL;
                TouchControlTransactionEvent.FingerID = -1;

                /// after this, all the configuration is the same for the RW and BG thread, we can handle this without context lock
                while(true)
                {
                    // Parks only when a condition fails. With no user enrolled, touch control
                    // disabled or an LED change running, the worker waits here instead of
                    // spinning.
                    if (true == m_IsActiveSession)
                    {
                        if ((!m_objTouchControlConfig.IsAnyUserEnrolled) || (!m_objTouchControlConfig.IsTouchControlEnabled) || (m_IsTriggeringLED))
                        {
                            if (m_Logger != null)
                                m_Logger.Trace("Before wait m_EventWorkerRest");

                            // Reset comes after the wait, and the conditions are checked again
                            // below, so a Set made after the check above is never lost. Set is
                            // called by the config handler, by the LED handler and by
                            // QuitWorkerThread.
                            m_EventWorkerRest.WaitOne();
                            // Reset comes after waking, so the next pass parks again unless
                            // another Set arrives in between.
                            m_EventWorkerRest.Reset();

                            if (m_Logger != null)
                                m_Logger.Trace("m_EventWorkerRest signaled");
                        }
                    }

                    // Re-check after waking. Example: a TouchControlEnabled event wakes the worker
                    // but nobody is enrolled, so continue returns to the top and it parks again.
                    if (true == m_IsActiveSession)
                    {
                        if (!m_objTouchControlConfig.IsAnyUserEnrolled)
                            continue;
                        if (!m_objTouchControlConfig.IsTouchControlEnabled)
                            continue;
                        if (m_IsTriggeringLED)
                            continue;
                    }

                    // Skipped once QuitWorkerThread has cleared the flag, so a woken worker goes
                    // straight to the exit test.
                    if (true == m_IsActiveSession)
                    {
                        if (m_Logger != null)
                            m_Logger.Trace("Start TouchControl Identify");

                        // A new transaction object is used for each pass.
                        TouchControlTransaction TouchControlTransaction = new TouchControlTransaction();
                        TouchControlTransactionEvent = TouchControlTransaction.IsUserIdentified(m_strusername, m_strdomainname);
                        // Only a match for the session's own user starts quick launch, passing the
                        // matched finger ID and the hidden form.
                        if (TouchControlTransactionEvent.TransactionResult == eTouchControlTransactionIdentifiedResult.TOUCHCONTROLTRANSACTION_IDENTIFIED_CURRENTUSER)
                        {
                            if (m_Logger != null)
                                m_Logger.Trace("Current User: Start Quick launch");

                            QuickLaunch objQuickLaunch = new QuickLaunch();
                            objQuickLaunch.StartQuickLaunch(m_strusername, m_strdomainname, TouchControlTransactionEvent.FingerID, m_hideForm);
                        }
                        else if (TouchControlTransactionEvent.TransactionResult == eTouchControlTransactionIdentifiedResult.TOUCHCONTROLTRANSACTION_IDENTIFIED_FUSUSER)
                        {
                            if (m_Logger != null)
                                m_Logger.Trace("FUS User: Start FUS");

                            // The disconnect path needs OS major version 6 or later, the FUS flag
                            // on for the process user, and another enrolled user found at startup.
                            if (System.Environment.OSVersion.Version.Major > 5
                                && IsFusEnabled()
                                && m_bAnotherUserEnrolled)
                            {
                                if (m_Logger != null)
                                    m_Logger.Trace("FUS Starting-->");

                                /// 
                                ///  FUS starts here
                                /// 
                                try
                                {
                                    // Disconnects the console session; failures of the native call
                                    // are traced and the worker still goes on to the exit test.
                                    WTSDisconnectSession(WTS_CURRENT_SERVER_HANDLE, WTSGetActiveConsoleSessionId(), false);
                                }
                                catch (Exception ex)
                                {
                                    if (m_Logger != null)
                                        m_Logger.Trace("Exception in WTSDisconnectSession(): " + ex.Message);
                                }

                                if (m_Logger != null)
                                    m_Logger.Trace("FUS Ending<--");

                                // The result stays FUSUSER, so after this 2000 ms pause the exit
                                // test ends the loop and the worker thread finishes.
                                System.Threading.Thread.Sleep(2000);
                            }
                            else
                            {
                                // user doesn't need fus, check if user is last user to clear autologon
                                EDS.EDSUserCollection pUserCollection = null;

                                // The status only decides whether autologon is cleared. The result
                                // is then rewritten to NOTCURRENTUSER, so this path keeps the loop
                                // running instead of breaking.
                                System.Int32 eStatus = CEnrollmentDatastore.GetInstance().GetAllUsersInfo(out pUserCollection);

                                if (eStatus == (int)EDSStatus.STATUS_EDS_SUCCESS)
                                {
                                    CEnrollmentDatastore.GetInstance().ClearAutoLogonUser();
                                }

                                /// couldn't handle FUS here, it means it is a FUS-not-enroled user

                                TouchControlTransactionEvent.TransactionResult = eTouchControlTransactionIdentifiedResult.TOUCHCONTROLTRANSACTION_IDENTIFIED_NOTCURRENTUSER;
                            }
                        }
                        else
                        {
                            if (m_Logger != null)
                                m_Logger.Trace("Do Nothing");

                        }
                        // A full collection is forced after every identification pass that ran.
                        System.GC.Collect();
                    }

                    // Example: a session lock runs QuitWorkerThread, the flag goes false, and the
                    // loop breaks here at the end of the current pass.
                    if ((TouchControlTransactionEvent.TransactionResult == eTouchControlTransactionIdentifiedResult.TOUCHCONTROLTRANSACTION_IDENTIFIED_FUSUSER)
                        || (true != m_IsActiveSession))
                    {
                        break;
                    }
                }
                if (m_Logger != null)
                    m_Logger.Trace("Exit VerifyLoginUser()");
            }
            catch (System.Exception e)
            {
                if (m_Logger != null)
                    m_Logger.Trace("Exiting VerifyLoginUser()" + e.Message);
            }
            finally
            {
                if (m_Logger != null)
                    m_Logger.Trace("Exiting VerifyLoginUser()");
            }
        }

        /// <summary>
        /// check if a FUS user is enrolled
        /// </summary>
        /// <param name="strusername"></param>
        /// <param name="strdomainname"></param>
        /// <returns></returns>
        private static bool IsFusUserEnrolled(string strusername, string strdomainname)
        {
            if (m_Logger != null)
                m_Logger.Trace("Entering IsFusUserEnrolled()");

            // Stays false when the sensor query fails or throws, so FUS is then never offered.
            bool bIsFusUserEnrolled = false;
            try
            {
                bool bIsSecuritySensor = false;
                bool bIsFlashStorage = false;
                int iSensorID = 0;
                bool bSupportCompareOnChip = false;
                bool bSupportPowerOnFpFlash = false;
                
                // All five sensor properties are filled in one call; if it returns false, none of
                // the branches below run.
                if (COAEStub.GetInstance().GetSensorAllProperty(out bIsSecuritySensor,
                    out bIsFlashStorage,
                    out iSensorID,
                    out bSupportCompareOnChip,
                    out bSupportPowerOnFpFlash))
                {
                    // A security sensor always queries FUS enrollment with the sensor-storage flag
                    // set to true.
                    if ((bIsSecuritySensor == true))
                    {
                        if (m_Logger != null)
                            m_Logger.Trace("Security Sensor in Enhanced mode");

                        bIsFusUserEnrolled = CEnrollmentDatastore.GetInstance().GetFusUser(strusername, strdomainname, true, bIsSecuritySensor);
                    }
                    else if (bIsSecuritySensor == false)
                    {
                        if (m_Logger != null)
                            m_Logger.Trace("Not Security Sensor");

                        // Sensor storage is used for a non-security sensor only when the sensor
                        // ID is one of these two values, the edition is CUSTOM_DEFAULT,
                        // compare-on-chip is supported and power-on flash is not. Every other
                        // non-security case falls through to disk storage (false).
                        if (iSensorID == 9552 || iSensorID == 5632)
                        {
                            // Example: sensor ID 5632, default edition, compare-on-chip true and
                            // power-on flash false goes to sensor storage; the same sensor with
                            // power-on flash true falls through to disk storage.
                            if (InstallationUtilities.GetCustomID() == (int)customEdition.CUSTOM_DEFAULT)
                            {
                                if (bSupportCompareOnChip == true && bSupportPowerOnFpFlash == false)
                                {
                                    if (m_Logger != null)
                                        m_Logger.Trace("Not Security Sensor: Use Flash to store");

                                    bIsFusUserEnrolled = CEnrollmentDatastore.GetInstance().GetFusUser(strusername, strdomainname, true, bIsSecuritySensor);
                                    // Returns early, but the finally block still traces the
                                    // result.
                                    return bIsFusUserEnrolled;
                                }
                            }
                        }

                        if (m_Logger != null)
                            m_Logger.Trace("Not Security Sensor: Use HDD to store");

                        // Disk-storage lookup for every non-security case not caught above.
                        bIsFusUserEnrolled = CEnrollmentDatastore.GetInstance().GetFusUser(strusername, strdomainname, false, bIsSecuritySensor);
                    }
                }
            }
            catch (System.Exception e)
            {
                if (m_Logger != null)
                    m_Logger.Trace("Exiting IsFusUserEnrolled()" + e.Message);
            }
            finally
            {
                if (m_Logger != null)
                    m_Logger.Trace("Exiting IsFusUserEnrolled() With Return: " + bIsFusUserEnrolled);
            }
            
            return bIsFusUserEnrolled;
        }

        /// <summary>
        /// determine if the current is a user session, not a boot or others
        /// </summary>
        /// <returns>true, session user, false, other-window session</returns>
        private static bool IsSessionUser()
        {
            if (m_Logger != null)
                m_Logger.Trace("Entering IsSessionUser()");

            bool bValid = false;
            try
            {
                // UserInteractive is false for a process without a visible desktop, such as a
                // service, which keeps the worker from ever identifying.
                bValid = System.Environment.UserInteractive;

                if (m_Logger != null)
                    m_Logger.Trace("current session return " + bValid);
            }
            catch (System.Exception e)
            {
                if (m_Logger != null)
                    m_Logger.Trace("Exiting IsSessionUser()" + e.Message);
            }
            finally
            {
                if (m_Logger != null)
                    m_Logger.Trace("Exiting IsSessionUser()");
            }
            return bValid;
        }

        /// <summary>
        /// is FUS enabled?
        /// </summary>
        /// <returns></returns>
        private static bool IsFusEnabled()
        {
            if (m_Logger != null)
                m_Logger.Trace("Entering IsFusEnabled()");

            bool blEnabled = false;
            try
            {
                // The flag is read for the process account from Environment, not for the session
                // user captured in Main; it stays false if the call throws.
                CEnrollmentDatastore.GetInstance().GetFusFlag(Environment.UserName, Environment.UserDomainName, ref blEnabled);
                if (blEnabled)
                {
                    if (m_Logger != null)
                        m_Logger.Trace("Fus is enabled");
                }
                else
                {
                    if (m_Logger != null)
                        m_Logger.Trace("Fus is disabled");
                }
            }
            catch (System.Exception e)
            {
                if (m_Logger != null)
                    m_Logger.Trace("Exiting IsFusEnabled()" + e.Message);
            }
            finally
            {
                if (m_Logger != null)
                    m_Logger.Trace("Exiting IsFusEnabled()");
            }
            return blEnabled;
        }
        /// <summary>
        /// Logoff, console or remote disconnect and lock stop the worker and close the form, which
        /// ends Main. Connect, logon and unlock do nothing, and nothing here restarts the worker.
        /// Resume and power-status messages re-drive the LED on one edition.
        /// </summary>
        static void m_messageHandler_WindowsSessionMessageRecieved(WindowsSessionChangeMessages msg, long data)
        {
            try
            {

                if (m_Logger != null)
                    m_Logger.Trace("Entering m_messageHandler_WindowsSessionMessageRecieved(): " + msg.ToString());

                if (msg == WindowsSessionChangeMessages.WTS_SESSION_LOGOFF
                    || msg == WindowsSessionChangeMessages.WTS_CONSOLE_DISCONNECT
                    || msg == WindowsSessionChangeMessages.WTS_REMOTE_DISCONNECT
                    || msg == WindowsSessionChangeMessages.WTS_SESSION_LOCK)
                {
                    QuitWorkerThread();
                    
                    // Close is skipped before ShowDialog starts or after it has returned.
                    if(m_IsDialogShowed)
                        m_hideForm.Close();
                }
                else if (msg == WindowsSessionChangeMessages.WTS_CONSOLE_CONNECT
                   || msg == WindowsSessionChangeMessages.WTS_REMOTE_CONNECT
                   || msg == WindowsSessionChangeMessages.WTS_SESSION_LOGON
                   || msg == WindowsSessionChangeMessages.WTS_SESSION_UNLOCK)
                {
                }
                else if (msg == WindowsSessionChangeMessages.MY_WM_PBT_RESUMEAUTOMATIC)
                {
                    // LED changes on power events apply only to the CUSTOM_TORRITIX edition, with
                    // the LED setting on and a sensor that supports LEDs. Resume passes false and
                    // a power-status change passes true.
                    if (InstallationUtilities.GetCustomID() == (int)customEdition.CUSTOM_TORRITIX
                        && m_objTouchControlConfig.IsLEDEnabled
                        && COAEStub.GetInstance().SupportLED())
                    {
                        // With an authentication running, the flag is raised before the abort so
                        // the worker parks instead of starting a new identification. The LED is
                        // then rewritten, the flag cleared, and Set wakes the worker to resume.
                        if (m_isensor.IsTransactionInProgress() == true
                            && m_isensor.IsAuthenticationInProgress() == true)
                        {
                            if (m_Logger != null)
                                m_Logger.Trace("Abort Current Authentication Transaction");
                            m_IsTriggeringLED = true;
                            m_isensor.AbortAuthenticationTransaction();
                            TriggerLED(false);
                            m_IsTriggeringLED = false;
                            m_EventWorkerRest.Set();
                        }
                        else
                        {
                            // No authentication is running, so the LED can be rewritten without
                            // stopping the worker.
                            TriggerLED(false);
                        }
                    }
                }
                else if (msg == WindowsSessionChangeMessages.MY_WM_POWERBROADCAST_POWERSTATUSCHANGE)
                {
                    if (InstallationUtilities.GetCustomID() == (int)customEdition.CUSTOM_TORRITIX
                        && m_objTouchControlConfig.IsLEDEnabled
                        && COAEStub.GetInstance().SupportLED())
                    {
                        // Same sequence as the resume case, but passes true so the idle color
                        // setting is used.
                        if (m_isensor.IsTransactionInProgress() == true
                            && m_isensor.IsAuthenticationInProgress() == true)
                        {
                            if (m_Logger != null)
                                m_Logger.Trace("Abort Current Authentication Transaction");
                            m_IsTriggeringLED = true;
                            m_isensor.AbortAuthenticationTransaction();
                            TriggerLED(true);
                            m_IsTriggeringLED = false;
                            m_EventWorkerRest.Set();
                        }
                        else
                        {
                            TriggerLED(true);
                        }
                    }
                }


                    
            }
            catch (System.Exception e)
            {
                if (m_Logger != null)
                    m_Logger.Error("Exception Occured in m_messageHandler_WindowsSessionMessageRecieved(): " + e.Message);
            }
            finally
            {
                if (m_Logger != null)
                    m_Logger.Trace("Exiting m_messageHandler_WindowsSessionMessageRecieved()");
            }

        }
        /// <summary>
        /// Reads the LED-enabled setting, which defaults to true, and pushes it to the sensor. When
        /// enabled, it picks a color and default flag and rewrites the lightshow XML. true with the
        /// default on copies the XML unchanged; true with the default off writes the user's color;
        /// false forces the default off and writes the starting color string.
        /// </summary>
        private static void TriggerLED(bool bIsIdleShowed)
        {
            try
            {
                if (m_Logger != null)
                    m_Logger.Trace("Entering TriggerLED()");
                if (COAEStub.GetInstance().SupportLED())
                {
                    bool bLEDEnabled = true;
                    // first get LED enabled or not
                    CEnrollmentDatastore.GetInstance().GetLEDEnabled(Environment.UserName, Environment.UserDomainName, ref bLEDEnabled);
                    // enable or disable LED setting in OAE
                    COAEStub.GetInstance().EnableLightShow(bLEDEnabled);
                    // When the LED is disabled, only EnableLightShow(false) runs and the lightshow
                    // XML is left as it was.
                    if (bLEDEnabled)
                    {
                        if (m_Logger != null)
                            m_Logger.Trace("LED Enabled");
                        bool bLEDDefaultEnabled = true;
                        // get LED default enabled or not
                        CEnrollmentDatastore.GetInstance().GetLEDDefaultEnabled(Environment.UserName, Environment.UserDomainName, ref bLEDDefaultEnabled);
                        // WPF Color.ToString gives a "#AARRGGBB" string; GetLEDColor may replace
                        // it, and WriteColorToXml later turns "#" into "0x".
                        string strLEDColor = System.Windows.Media.Color.FromArgb(0,0,0,0).ToString();
                        if (bIsIdleShowed)
                        {
                            if(!bLEDDefaultEnabled)
                                // if LED default is disabled, get the LED color
                                CEnrollmentDatastore.GetInstance().GetLEDColor(Environment.UserName, Environment.UserDomainName, ref strLEDColor);
                        }
                        else
                        {
                            // use default flash setting when go to high power state
                            bLEDDefaultEnabled = false;
                        }
                        // set XML file proper
                        SetLEDSetting(strLEDColor, bLEDDefaultEnabled);
                    }
                }
            }
            catch (System.Exception e)
            {
                if (m_Logger != null)
                    m_Logger.Error("Exception Occured in TriggerLED(): " + e.Message);
            }
            finally
            {
                if (m_Logger != null)
                    m_Logger.Trace("Exiting TriggerLED()");
            }
        }
        /// <summary>
        /// Does nothing unless the sensor directory under Program Files and its default lightshow
        /// XML both exist. Otherwise it writes an edited copy under the common application data
        /// folder and points the sensor at that copy.
        /// </summary>
        private static void SetLEDSetting(string strLEDColor, bool bIsDefaultEnabled)
        {
            try
            {
                if (m_Logger != null)
                    m_Logger.Trace("Entering SetLEDSetting()");
                // get application directory
                string strDir = Environment.GetFolderPath(Environment.SpecialFolder.ProgramFiles);
                strDir += @"\Fingerprint Sensor";
                if (Directory.Exists(strDir))
                {
                    // get default XML path
                    string strDefaultPath = strDir + @"\AFSS Default Lightshows.xml";
                    if (File.Exists(strDefaultPath))
                    {
                        // get our XML setting path
                        string strDir2 = Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData) + @"\SyraRia";
                        // The folder is created first so the later Save does not fail on a missing
                        // directory.
                        if (!Directory.Exists(strDir2))
                            Directory.CreateDirectory(strDir2);
                        string strPath = strDir2 + @"\DefaultLightShowForTS.xml";

                        // write LED color and enabled setting to the XML
                        WriteColorToXml(strDefaultPath, strPath, strLEDColor, bIsDefaultEnabled);

                        // use our XML setting
                        COAEStub.GetInstance().SetLightShow(strPath);
                    }
                }
            }
            catch (System.Exception e)
            {
                if (m_Logger != null)
                    m_Logger.Error("Exception Occured in SetLEDSetting(): " + e.Message);
            }
            finally
            {
                if (m_Logger != null)
                    m_Logger.Trace("Exiting SetLEDSetting()");
            }
        }

        /// <summary>
        /// Loads the default lightshow, edits colors only when the default setting is off and a
        /// color is given, and always saves the result to strXmlPath, unchanged or not.
        /// </summary>
        private static void WriteColorToXml(string strDefaultPath, string strXmlPath, string strLEDColor, bool bIsDefaultEnabled)
        {
            try
            {
                if (m_Logger != null)
                {
                    m_Logger.Trace("Entering WriteColorToXml()");
                    m_Logger.Trace("DefaultPath: " + strDefaultPath + "; XmlPath: "
                        + strXmlPath + "; LEDColor: " + strLEDColor + "; IsDefaultEnabled: " + bIsDefaultEnabled);
                }
                // load default XML setting
                System.Xml.XmlDocument xmldoc = new System.Xml.XmlDocument();
                // With no resolver, Load does not fetch external DTDs or entities referenced by
                // the file.
                xmldoc.XmlResolver = null;
                xmldoc.Load(strDefaultPath);

                if (bIsDefaultEnabled == false)
                {
                    // A null or empty color leaves the document unchanged, so the saved file
                    // matches the default.
                    if (strLEDColor != null && strLEDColor != "" && strLEDColor != string.Empty)
                    {
                        // set color like bee0ee on XML
                        strLEDColor = strLEDColor.Replace("#", "0x");
                        // Selected from the document node, so this matches only a root element
                        // with this name; any other root skips the edit.
                        System.Xml.XmlNode lightshowCollection = xmldoc.SelectSingleNode("lightshowCollection");
                        if (lightshowCollection != null)
                        {
                            // Only element children are cast; comments and whitespace nodes are
                            // skipped by the type check.
                            foreach (System.Xml.XmlNode node in lightshowCollection.ChildNodes)
                            {
                                if (node.NodeType == System.Xml.XmlNodeType.Element)
                                {
                                    System.Xml.XmlElement xmlElem = (System.Xml.XmlElement)node;
                                    string strValue = xmlElem.GetAttribute("serviceState");
                                    // Only entries whose serviceState is "1" or "8" get both
                                    // attributes; example: "#FFBEE0EE" is written as "0xFFBEE0EE"
                                    // while other entries keep their default colors.
                                    if (strValue == "1"
                                        || strValue == "8")
                                    {
                                        xmlElem.SetAttribute("startColor1", strLEDColor);
                                        xmlElem.SetAttribute("endColor0", strLEDColor);
                                    }
                                }
                            }
                        }
                    }
                }
                // save the XML file
                xmldoc.Save(strXmlPath);
            }
            catch (System.Exception e)
            {
                // A load or save failure is logged and SetLEDSetting still points the sensor at
                // whatever file is at strXmlPath.
                if (m_Logger != null)
                    m_Logger.Error("Exception Occured in WriteColorToXml(): " + e.Message);
            }
            finally
            {
                if (m_Logger != null)
                    m_Logger.Trace("Exiting WriteColorToXml()");
            }
        }
        #endregion
    }
}
