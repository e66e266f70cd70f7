/*
 * Tells the user whether a sensor is connected and, when it is, shows a Yes button and checks
 * whether a firmware recovery should be offered. While the control is loaded, it subscribes to the
 * authentication module's sensor callback and turns on sensor event listening. It undoes both on
 * unload, so a connect or disconnect updates the text and the button live. Clicking Yes looks up
 * the session user's enrollment, hides the static shell, and then either shows it again on the
 * setup page if the user is verified or closes it. The shell must be assigned before Yes is
 * clicked by a user with enrolled fingers.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using SyraRia.AUTH;
using SyraRia.OAE.Stub;
using SyraRia.TBAUtilities;
using SyraRia.SharedResources;

namespace SyraRia.FPR
{
    public partial class FindSensorControl : UserControl
    {
        /// <summary>
        /// Static and shared by every instance. It must be set by the caller before
        /// button_Yes_Click reaches shell.Hide, or that call throws and only a message box reports
        /// it.
        /// </summary>
        public static ApplicationShell shell;
        /// <summary>
        /// Static page marker. It starts at 1 and is set to 2 whenever Yes is clicked, whatever the
        /// enrollment result.
        /// </summary>
        public static int m_iFindSensorPage=1;
        public FindSensorControl()
        {
            InitializeComponent();
            
            // Every exception in this setup is swallowed. If an early step throws, the control is
            // still created, but the later steps never run: strings may be unset, handlers
            // unsubscribed and the initial sensor state never applied.
            try
            {
                ProjectGlobal.LoadStrings(this.LayoutRoot);
                Mui.SetString(TextNote, 232);
                Mui.SetString(button_Yes, 503);
                // Subscribing on Loaded rather than here means the singleton module refers to this
                // control only while it is in the visual tree.
                this.Loaded += new RoutedEventHandler(delegate(object e, RoutedEventArgs i)
                {
                    CAuthenticationModule.GetInstance().CheckSensorForFPR += new CheckSensorForFPRDelegate(FindSensorControl_CheckSensorForFPR);
                    CAuthenticationModule.GetInstance().ListenSensorEvent(true);
                });

                this.Unloaded += new RoutedEventHandler(delegate(object e, RoutedEventArgs i)
                {
                    // Removing with a new delegate instance works because delegate removal matches
                    // on target and method, not on object identity.
                    CAuthenticationModule.GetInstance().CheckSensorForFPR -= new CheckSensorForFPRDelegate(FindSensorControl_CheckSensorForFPR);
                    CAuthenticationModule.GetInstance().ListenSensorEvent(false);
                });


                // When no sensor is found, string 219 replaces the note and Yes is hidden.
                // Otherwise the note keeps string 232 from above and the flash check runs at once.
                if (!InitialSetup.SensorConnected())
                {
                    TextNote.Text = Mui.GetString(219);
                    button_Yes.Visibility = System.Windows.Visibility.Hidden;
                }
                else
                {
                    CheckSensorFlash();
                }               
            }
            catch
            {
            }
        
        
        
        }

      
        private void  button_Yes_Click(object sender, RoutedEventArgs e)
        {
            
            InitialSetup initial_setup = new InitialSetup();
            m_iFindSensorPage = 2;
            int[] fingerIndexlist;
            int fingerIndexlistcount = 0;
            String session_user, session_domain;
            // The session user and domain start as empty strings and are filled through ref
            // parameters. If the lookup leaves them empty, the enrollment query runs with empty
            // names.
            CLoginUserUtilities loginUtilities = new CLoginUserUtilities();
            session_user = "";
            session_domain = "";
            loginUtilities.GetSessionUser(ref session_user, ref session_domain);

            // The enrollment result is stored on the controller before any branching, so it is
            // updated even when no fingers are enrolled.
            ApplicationController.Current.EnrolledUser = initial_setup.IsEnrolledUser(session_user, session_domain, out fingerIndexlist, out fingerIndexlistcount);
          
            // With a count of zero nothing else happens: the shell stays as it is and no
            // navigation occurs.
            if (fingerIndexlistcount > 0)
            {
                try
                {
                    // A failure to hide is only reported in a message box, and the verification
                    // step still runs.
                    shell.Hide();
                }
                catch (Exception ex)
                {
                    MessageBox.Show(ex.ToString() );
                }
                
                if (initial_setup.IsUserVerified(session_user, session_domain))
                {
                    try
                    {
                        shell.Show();
                        ApplicationController.Current.NavigateToSyraRiaManager(FPRPage.SetupFp);
                   }
                    catch (Exception ex)
                    {
                         MessageBox.Show(ex.ToString());
                    }

                }
                else
                {
                    // An unverified user ends the flow by closing the shell after it was hidden.
                    shell.Close();                                         
                    
                }
            }


         }

        /// <summary>
        /// Callback from the authentication module. It mirrors the constructor's connected and
        /// not-connected handling, so the UI follows the sensor state in both directions.
        /// </summary>
        private void FindSensorControl_CheckSensorForFPR(bool IsSensorConnected)
        {
            if (IsSensorConnected)
            {
                TextNote.Text = Mui.GetString(232);
                button_Yes.Visibility = System.Windows.Visibility.Visible;

                // Runs on every reconnect, so the recovery question can be asked again each time
                // the sensor is plugged back in.
                CheckSensorFlash();
            }
            else
            {
                TextNote.Text = Mui.GetString(219);
                button_Yes.Visibility = System.Windows.Visibility.Hidden;
            }

        }

        /// <summary>
        /// Offers firmware recovery only when every condition holds: properties were read, the
        /// sensor is not in ROM, its ID is one of the two listed, the custom ID is TORRITIX_INC, a flash
        /// command was issued and bPowerOnFlash is true. Recovery runs only if the user accepts the
        /// dialog.
        /// </summary>
        private void CheckSensorFlash()
        {
            bool inROM;
            bool approved;
            int sensorID;
            bool flash_cmd_issued;

            bool bPowerOnFlash = true;

            // All five values come from one call. A false return skips every later check, so no
            // dialog appears and no recovery is attempted.
            if (COAEStub.GetInstance().GetSensorAllProperty(out inROM, out approved, out sensorID, out flash_cmd_issued, out bPowerOnFlash))
            {
                if (!inROM)
                {
                    if (sensorID == 9552 || sensorID == 5632)
                    {
                        if (InstallationUtilities.GetCustomID() == CustomId.TORRITIX_INC)
                        {
                            if (flash_cmd_issued)
                            {
                                if (bPowerOnFlash)
                                {
                                    SyraRiaMessageBox msgBox = new SyraRiaMessageBox();
                                    if (msgBox.ShowMyDialog(Mui.GetString(489), (int)SyraRiaMessageBox.ButtonMode.MODE_YESNO))
                                    {
                                        COAEStub.GetInstance().RecoverySensorFlash();
                                    }
                                }
                            }
                        }
                    }
                }
            }
        }

     
      }
}
