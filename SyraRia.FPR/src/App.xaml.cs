/*
 * Starts the fingerprint application as a single instance. The constructor picks the UI culture
 * from the registry and creates a named mutex. OnStartup takes that mutex, reads the command line,
 * runs the start-up prompts and checks, then shows ApplicationShell as a modal main window. The
 * prompts run in one of two helper methods chosen by Windows version; each helper sets
 * bShuttondownApp when the user backs out, and OnStartup then skips building the shell. Because
 * shutdown is explicit, OnStartup ends with Shutdown(0) once the shell dialog closes, and OnExit
 * releases the mutex only if bIsMutexAcquired shows it was taken.
 */
using System.Windows;
using System.Threading;
using SyraRia.OAE;
using System.Globalization;
using System;
using System.Linq;
using SyraRia.SharedResources;
using System.Windows.Threading;
using System.Diagnostics;
using System.Text;
using SyraRia.OAE.Domain;
using SyraRia.OAE.Stub;
using SyraRia.TBAUtilities;

namespace SyraRia.FPR
{
    public partial class App : System.Windows.Application
    {
        /// <summary>
        /// Named mutex shared by every copy of the app that opens the same name; the copy that
        /// holds it is the only one allowed past OnStartup.
        /// </summary>
        static Mutex m_Mutex;
        /// <summary>
        /// Becomes true only after WaitOne succeeds in OnStartup; OnExit checks it because
        /// releasing a mutex the thread does not own throws.
        /// </summary>
        static bool bIsMutexAcquired;
        /// <summary>
        /// Keeps the startup arguments from OnStartup; only the bio unit scan reads them.
        /// </summary>
        static string[] cmdLineArgs = null;
        /// <summary>
        /// Product name taken from the token after purchase on the command line; stays empty when
        /// no such token follows.
        /// </summary>
        string strPurchaseProductName = "";
        private ApplicationShell AppShell;

        /// <summary>
        /// Dispatcher of the UI thread, captured in OnStartup before the prompt helpers run so they
        /// can queue CloseApp on it.
        /// </summary>
        private System.Windows.Threading.Dispatcher m_mainDispathch;
        /// <summary>
        /// Set by the prompt helpers when the user backs out or declines recovery; OnStartup then
        /// skips creating the shell.
        /// </summary>
        private bool bShuttondownApp = false;

        TrialNotification ntf;

        /// <summary>
        /// True when the command line contains purchase; the shell is then given the purchase flags
        /// and PremiumTrialVerify is not called.
        /// </summary>
        bool bNeedPurchase = false;

        public App()
        {
            try
            {
                // Assigned in the constructor, so the grid licence is in place before OnStartup
                // creates any window.
                Xceed.Wpf.DataGrid.Licenser.LicenseKey = "XXXXX-XXXXX-XXXXX-XXXX";
                // here is to setting the language in both the thread and UI
                String strUICulture = GetUICulture();
                // Both the UI culture, used for resource lookup, and the formatting culture of the
                // startup thread take the same value, so text and number formats follow one
                // language.
                System.Threading.Thread.CurrentThread.CurrentUICulture = new CultureInfo(strUICulture);
                System.Threading.Thread.CurrentThread.CurrentCulture = new CultureInfo(strUICulture);
                // Created without initial ownership; ownership is taken later by WaitOne in
                // OnStartup, so constructing App never blocks another copy.
                m_Mutex = new Mutex(false, "SyraRia Application Singleton");
                // With explicit shutdown, closing the start-up prompts or the shell does not end
                // the process by itself; every exit goes through Shutdown.
                ShutdownMode = System.Windows.ShutdownMode.OnExplicitShutdown;
            }
            catch
            {
                // Any failure while setting the culture or creating the mutex ends the application
                // before startup.
                Shutdown();
            }
        }
        /// <summary>
        /// Reads the language from registry and converts to culture
        /// </summary>
        /// <returns>The specific culture</returns>
        public static string GetUICulture()
        {
            // 1033 is the fallback when the key or value is absent or the read fails; it falls
            // into the default branch, giving en-US.
            int iLangId = 1033;

            try
            {
                Microsoft.Win32.RegistryKey rKey = Microsoft.Win32.Registry.LocalMachine.OpenSubKey("Software\\SyraRia");
                if (rKey != null)
                {
                    // The value is cast straight to int, so a value stored as another type throws
                    // InvalidCastException, which the empty catch swallows, keeping 1033.
                    iLangId = (int)rKey.GetValue("LanguageID", 1033);
                }
            }
            catch { }
            string strCulture = "";
            // Only three IDs map to a non-English culture; for example 1036 gives fr-FR, while
            // 1041 or any other value gives en-US.
            switch (iLangId)
            {
                case 1031:
                    strCulture = "de-DE";
                    break;
                case 1034:
                    strCulture = "es-ES";
                    break;
                case 1036:
                    strCulture = "fr-FR";
                    break;
                default:
                    strCulture = "en-US";
                    break;
            }
            return strCulture;
        }
        internal int Run()
        {
            int error = 0;
            try
            {
                // Exceptions that escape the dispatcher loop are only written to debug output, and
                // the method then returns 0 as if the loop had ended normally.
                error = base.Run();
            }
            catch (Exception e) {
                Debug.WriteLine(e.StackTrace);
            }
            return error;
        }

        /// <summary>
        /// Used with BeginInvoke to queue CloseApp on the UI dispatcher instead of calling it in
        /// the middle of a prompt.
        /// </summary>
        private delegate void CloseAppDelegate();

        private delegate void ShowAppDelegate();


        protected override void OnStartup(StartupEventArgs e)
        {
            base.OnStartup(e);

            // Environment.CommandLine is the whole raw command line, and Contains is
            // case-sensitive, so StartFromServices matches anywhere in it. Such a launch exits
            // before touching the mutex, leaving bIsMutexAcquired false for OnExit.
            if (Environment.CommandLine.Contains("StartFromServices"))
            {
                Shutdown(0);
                return;
            }
            try
            {
                // Waits up to 100 ms for the single-instance mutex; if another copy holds it, this
                // copy shuts down. Once acquired, the mutex is owned by this UI thread, and OnExit
                // releases it on the same thread.
                if (m_Mutex.WaitOne(100))
                {
                    bIsMutexAcquired = true;
                    // Captured before the prompt helpers run, since they queue shutdown through
                    // it.
                    m_mainDispathch = this.Dispatcher;

                    cmdLineArgs = e.Args;

                    // The bio unit argument is read only for the TCS1 SDK type; the first argument
                    // containing biounit in any letter case wins and the rest are ignored.
                    if (eSDKType.TCS1 == COAEStub.GetInstance().GetSDKType())
                    {
                        foreach (String arg in cmdLineArgs)
                        {
                            if (arg.ToLower().Contains("biounit"))
                            {
                                // The ID is whatever follows the last colon, e.g. /BioUnit:3 gives
                                // 3. With no colon, LastIndexOf returns -1 and the whole argument
                                // is parsed, which throws and lands in the outer catch that shuts
                                // the app down.
                                Int32 pos = arg.LastIndexOf(':');
                                String substr = arg.Substring(pos + 1);
                                COAEStub.GetInstance().WBFInitializeBioUnitID(Convert.ToUInt32(substr));
                                break; 
                            }
                        }
                    }

                    // Detection is a case-sensitive substring test on the raw command line, so any
                    // text containing purchase turns the purchase flow on, even without a separate
                    // token.
                    if (Environment.CommandLine.Contains("purchase"))
                    {
                        bNeedPurchase = true;
                        String[] strTemp = Environment.CommandLine.Split(' ');
                        // The loop stops one short of the end so strTemp[i + 1] stays in range; a
                        // purchase token in last place yields no name. Token matching ignores case
                        // and the last match wins, e.g. app.exe purchase Pro gives Pro, while two
                        // spaces before Pro give an empty name.
                        for (int i = 0; i < strTemp.Length - 1; i++)
                        {
                            if (strTemp[i].ToLower() == "purchase")
                            {
                                strPurchaseProductName = strTemp[i + 1];
                            }
                        }
                    }
                    else
                    {
                        bNeedPurchase = false;
                    }

                    // App will be shutdown when return.
                    if (System.Environment.OSVersion.Version.Major == 6 && System.Environment.OSVersion.Version.Minor == 1)
                    {
                        // Windows 6.1 uses the helper whose back-out paths call Shutdown directly;
                        // other versions queue it on the dispatcher. Both helpers set
                        // bShuttondownApp, which is checked next.
                        ApplicationShellDialogThreadForWin7();
                        if (bShuttondownApp == false)
                        {
                            if (bNeedPurchase == false)
                            {
                                PremiumTrialVerify();
                            }
                        
                            // The shell becomes MainWindow and receives the purchase settings
                            // parsed above before LaunchFPR is called.
                            AppShell = new ApplicationShell();
                            AppShell.bNeedShowPurchase = bNeedPurchase;
                            AppShell.strPurchaseProductName = strPurchaseProductName;

                            this.MainWindow = AppShell;
                            AppShell.LaunchFPR();

                            // StartServer is handed ShowPurchasePanelWithParams as its callback;
                            // the server is started just before the modal dialog opens and stopped
                            // right after it closes.
                            URLHandlerServer URLHandlerSvr = new URLHandlerServer();
                            URLHandlerSvr.StartServer(AppShell.ShowPurchasePanelWithParams);
                            // ShowDialog blocks here in a nested message loop until the shell
                            // closes; startup then falls through to the final Shutdown.
                            AppShell.ShowDialog();
                            URLHandlerSvr.StopServer();
                        }
                    }
                    else
                    {
                        // Same sequence as the 6.1 branch, differing only in how the prompt helper
                        // ends the app.
                        ApplicationShellDialogThread();
                        if (bShuttondownApp == false)
                        {

                            if (bNeedPurchase == false)
                            {
                                PremiumTrialVerify();
                            }
                            
                            AppShell = new ApplicationShell();
                            AppShell.bNeedShowPurchase = bNeedPurchase;
                            AppShell.strPurchaseProductName = strPurchaseProductName;

                            this.MainWindow = AppShell;
                            AppShell.LaunchFPR();

                            URLHandlerServer URLHandlerSvr = new URLHandlerServer();
                            URLHandlerSvr.StartServer(AppShell.ShowPurchasePanelWithParams);
                            AppShell.ShowDialog();
                            URLHandlerSvr.StopServer();
                        }
                    }
                }
                else
                {
                    Shutdown(0);
                }
            }
            catch (Exception ex)
            {
                // Any exception during startup, including a bio unit ID that fails to parse, is
                // written to debug output and ends the app.
                Debug.WriteLine(ex.StackTrace);
                Shutdown(0);
            }

            // Reached on every path past the StartFromServices check, including after the shell
            // closes; without it, explicit shutdown mode would leave the process running.
            Shutdown(0);
        }

        private bool IsSensorConnected()
        {
            return InitialSetup.SensorConnected();
        }

        /// <summary>
        /// Returns false only on Windows before version 6, when the Media Player version can be
        /// read and its major part is 9 or less or has no separator; on Windows 6 and later, or
        /// when the lookup throws, it returns true.
        /// </summary>
        public bool CheckMediaPlay10()
        {
            if (Environment.OSVersion.Version.Major < 6)
            {
                try
                {
                    string strPlayerVersion;
                    using (Microsoft.Win32.RegistryKey objPlayerKey = Microsoft.Win32.Registry.LocalMachine.OpenSubKey("Software\\Microsoft\\MediaPlayer\\PlayerUpgrade"))
                    {
                        // If the key is absent, OpenSubKey returns null and GetValue throws, so
                        // the catch returns true; a value that is not a string also throws on the
                        // cast.
                        strPlayerVersion = (string)objPlayerKey.GetValue("PlayerVersion");
                    }
                    if (strPlayerVersion != null)
                    {
                        int iSplit = 0;
                        // Example: 10,0,0,3646 has its comma at index 2, so the major part is 10
                        // and the result is true; 9.0.0.4503 has no comma, falls back to the dot,
                        // gives 9 and returns false.
                        iSplit = strPlayerVersion.IndexOf(',');
                        // IndexOf returns -1 when the character is missing, which takes the
                        // same path as a separator at the start.
                        if (iSplit <= 0 || iSplit > strPlayerVersion.Length - 1)
                        {
                            iSplit = strPlayerVersion.IndexOf('.');
                            if (iSplit <= 0 || iSplit > strPlayerVersion.Length - 1)
                            {
                                return false;
                            }
                            else
                            {
                                string strMajorVersion = strPlayerVersion.Substring(0, iSplit);
                                // A major part that is not a number makes Convert throw, which the
                                // catch turns into true.
                                if (Convert.ToInt32(strMajorVersion) > 9)
                                {
                                    return true;
                                }
                                else
                                {
                                    return false;
                                }
                            }
                        }
                        else
                        {
                            string strMajorVersion = strPlayerVersion.Substring(0, iSplit);
                            if (Convert.ToInt32(strMajorVersion) > 9)
                            {
                                return true;
                            }
                            else
                            {
                                return false;
                            }
                        }
                    }
                    else
                    {
                        return false;
                    }
                }
                catch
                {
                    return true;
                }
            }

            return true;
        }

        /// <summary>
        /// Shuts down with exit code 0; it is called directly or queued through CloseAppDelegate.
        /// </summary>
        private void CloseApp()
        {
            Shutdown(0);
        }

        private void ApplicationShellDialogThreadForWin7()
        {
            // Queues the splash close at Loaded priority on the current dispatcher, so it runs
            // when the dispatcher next processes its queue rather than immediately.
            Dispatcher.CurrentDispatcher.BeginInvoke(DispatcherPriority.Loaded,
            (DispatcherOperationCallback)delegate(object arg)
            {
                CloseSplashScreen();
                return null;
            }, this);
            // The get-start prompt appears only when no user is enrolled, and refusing it ends
            // startup. Here CloseApp is called at once, while the other helper queues it.
            if (!ApplicationController.Current.EnrolledUser && !ApplicationController.Current.PopupGetStartWnd())
            {
                bShuttondownApp = true;
                CloseApp();
                return;
            }
            //no fingerprints enrolled, ask to quit or Enroll
            if (!ApplicationController.Current.PopupVerifyWnd())
            {
                bShuttondownApp = true;
                CloseApp();
                return;
            }

            //do a auto detection before app loaded.
            bool bInitRet = IsSensorConnected();

            // An old player only causes an OK message; startup continues after it.
            if (CheckMediaPlay10() == false)
            {
                SyraRiaMessageBox tbx = new SyraRiaMessageBox();
                tbx.ShowMyDialog(Mui.GetString(491), (int)SyraRiaMessageBox.ButtonMode.MODE_OK);
                tbx.Close();
                tbx = null;
            }

            // The flash recovery prompt is shown only when the sensor is connected, the property
            // query succeeds and reports no init start, the device ID is 0x2550 or 0x1600, the
            // custom ID is TORRITIX_INC, and both the device and sensor flags are set.
            if (bInitRet == true)
            {
                bool bInitStart = false;
                bool bFlash = false;
                int DevSN = 0;
                bool bDevice = false;
                bool bSensor = false;
                // A failed property query skips the recovery prompt, and startup goes on normally.
                if (COAEStub.GetInstance().GetSensorAllProperty(out bInitStart, out bFlash, out DevSN, out bDevice, out bSensor) == true)
                {
                    if (bInitStart == false)
                    {
                        if (DevSN == 0x2550 || DevSN == 0x1600)
                        {
                            if(InstallationUtilities.GetCustomID() == CustomId.TORRITIX_INC)
                            {
                                if (bDevice == true)
                                {
                                    if (bSensor == true)
                                    {
                                        SyraRiaMessageBox tbx = new SyraRiaMessageBox();
                                        if(tbx.ShowMyDialog(Mui.GetString(489), (int)SyraRiaMessageBox.ButtonMode.MODE_YESNO) == true)
                                        {
                                            // After recovery the method returns with
                                            // bShuttondownApp still false, so OnStartup goes on to
                                            // build the shell.
                                            COAEStub.GetInstance().RecoverySensorFlash();
                                            tbx.Close();
                                            tbx = null;
                                            return;
                                        }
                                        else
                                        {
                                            tbx.Close();
                                            tbx = null;
                                            // Declining recovery queues a shutdown on the main
                                            // dispatcher, and OnStartup builds no main window.
                                            bShuttondownApp = true;
                                            m_mainDispathch.BeginInvoke(DispatcherPriority.Normal, new CloseAppDelegate(this.CloseApp));
                                        }
                                    }
                                }
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Runs the same checks as ApplicationShellDialogThreadForWin7, but every shutdown is
        /// queued on m_mainDispathch, so CloseApp runs only when the dispatcher processes its
        /// queue. The flag still stops OnStartup from building the shell in the meantime.
        /// </summary>
        private void ApplicationShellDialogThread()
        {
            Dispatcher.CurrentDispatcher.BeginInvoke(DispatcherPriority.Loaded,
            (DispatcherOperationCallback)delegate(object arg)
            {
                CloseSplashScreen();
                return null;
            }, this);

            if (!ApplicationController.Current.EnrolledUser && !ApplicationController.Current.PopupGetStartWnd())
            {
                bShuttondownApp = true;
                m_mainDispathch.BeginInvoke(DispatcherPriority.Normal, new CloseAppDelegate(this.CloseApp));
                return;
            }
            //no fingerprints enrolled, ask to quit or Enroll
            if (!ApplicationController.Current.PopupVerifyWnd())
            {
                bShuttondownApp = true;
                m_mainDispathch.BeginInvoke(DispatcherPriority.Normal, new CloseAppDelegate(this.CloseApp));
                return;
            }

            //do a auto detection before app loaded.
            bool bInitRet = IsSensorConnected();

            if (CheckMediaPlay10() == false)
            {
                SyraRiaMessageBox tbx = new SyraRiaMessageBox();
                tbx.ShowMyDialog(Mui.GetString(491), (int)SyraRiaMessageBox.ButtonMode.MODE_OK);
                tbx.Close();
                tbx = null;
            }

            if (bInitRet == true)
            {
                bool bInitStart = false;
                bool bFlash = false;
                int DevSN = 0;
                bool bDevice = false;
                bool bSensor = false;
                if (COAEStub.GetInstance().GetSensorAllProperty(out bInitStart, out bFlash, out DevSN, out bDevice, out bSensor) == true)
                {
                    if (bInitStart == false)
                    {
                        if (DevSN == 0x2550 || DevSN == 0x1600)
                        {
                            if (InstallationUtilities.GetCustomID() == CustomId.TORRITIX_INC)
                            {
                                if (bDevice == true)
                                {
                                    if (bSensor == true)
                                    {
                                        SyraRiaMessageBox tbx = new SyraRiaMessageBox();
                                        if (tbx.ShowMyDialog(Mui.GetString(489), (int)SyraRiaMessageBox.ButtonMode.MODE_YESNO) == true)
                                        {
                                            // Accepting starts the flash recovery and lets startup
                                            // continue to the shell.
                                            COAEStub.GetInstance().RecoverySensorFlash();
                                            tbx.Close();
                                            tbx = null;
                                            return;
                                        }
                                        else
                                        {
                                            tbx.Close();
                                            tbx = null;
                                            bShuttondownApp = true;
                                            // Declining queues CloseApp, and the flag keeps
                                            // OnStartup from creating the shell before it runs.
                                            m_mainDispathch.BeginInvoke(DispatcherPriority.Normal, new CloseAppDelegate(this.CloseApp));
                                        }
                                    }
                                }
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Releases the single-instance mutex on the way out so a later copy can start; a failure
        /// is only traced, and base.OnExit always runs.
        /// </summary>
        protected override void OnExit(ExitEventArgs e)
        {
            try
            {
                if (bIsMutexAcquired)
                {
                    m_Mutex.ReleaseMutex();
                    bIsMutexAcquired = false;
                }
            }
            catch(Exception ex)
            {
                Debug.WriteLine(ex.StackTrace);
            }

            base.OnExit(e);
        }

        static void CloseSplashScreen()
        {
            // Opens or creates the named manual-reset event and signals it. Being manual-reset, it
            // stays signaled for every waiter until reset; the local handle is closed right away.
            using (var evt = new System.Threading.EventWaitHandle(false, System.Threading.EventResetMode.ManualReset, @"CloseSplashScreenEvent.SyraRia.SplashScreenStarter"))
                evt.Set();
        }

        private void PremiumTrialVerify()
        {
        }

    }
}
