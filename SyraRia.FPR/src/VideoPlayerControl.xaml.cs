/*
 * Code-behind for a control that shows either an enrollment video (myMediaElement) or a still
 * image (myImage). Every playback path first calls CheckMediaPlay10, and when it returns false
 * only the image is shown. m_bVideoPlaying records whether Play was last issued; when it is set, a
 * new play first stops the element, clears its resources and reassigns the same source so playback
 * restarts from the beginning. Visibility changes start the video only while
 * FindSensorControl.m_iFindSensorPage is 2, and the MediaEnded handler returns to the image and
 * clears the flag.
 */
using System;
using System.Windows.Controls;
using System.Windows;
using System.Threading;
using System.Windows.Media;
using SyraRia.TBAUtilities;
using NLog;

namespace SyraRia.FPR
{
    /// <summary>
    /// Interaction logic for VideoPlayerControl.xaml
    /// </summary>
    public partial class VideoPlayerControl : UserControl
    {
        /// <summary>
        /// Null when the logger lookup throws; only the visibility handler logs, and it checks for
        /// null first.
        /// </summary>
        Logger m_objLogger = null;

        /// <summary>
        /// Tracks this control's own calls, not the element's real state: set after Play, cleared
        /// after Stop or when the media ends.
        /// </summary>
        bool m_bVideoPlaying;

        public VideoPlayerControl()
        {
            InitializeComponent();

            m_bVideoPlaying = false;

            // Get the Logger
            try
            {
                m_objLogger = NLog.LogManager.GetLogger("SyraRia.FPR.log");
            }
            catch (Exception)
            {
                m_objLogger = null;
            }

            this.Unloaded += delegate { return; };
        }

        private bool IsUserEnrolled()
        {
            InitialSetup objInitialSetup = new InitialSetup();
            int[] lstEnrolledFingerIDs;
            int intEnrolledFingerCount = 0;

            CLoginUserUtilities objLoginUserUtilities = new CLoginUserUtilities();
            string strUserName = "";
            string strUserDomainname = "";

            objLoginUserUtilities.GetSessionUser(ref strUserName, ref strUserDomainname);

            objInitialSetup.IsEnrolledUser(strUserName, strUserDomainname, out lstEnrolledFingerIDs, out intEnrolledFingerCount);
            if (intEnrolledFingerCount > 0)
            {
                return true;
            }
            else 
            {
                return false;
            }
        }

        public bool CheckMediaPlay10()
        {
            // Before Windows Vista
            if (System.Environment.OSVersion.Version.Major < 6)
            {
                try
                {
                    string value;
                    // OpenSubKey returns null when the key is absent, so the GetValue call then
                    // throws NullReferenceException; the catch below swallows it and the method
                    // returns true. A non-string value makes the cast throw, with the same
                    // outcome.
                    using (Microsoft.Win32.RegistryKey objPlayerKey = Microsoft.Win32.Registry.LocalMachine.OpenSubKey("Software\\Microsoft\\MediaPlayer\\PlayerUpgrade"))
                    {
                        value = (string)objPlayerKey.GetValue("PlayerVersion");
                    }
                    if (value != null)
                    {
                        int iSeparatorPos = 0;
                        iSeparatorPos = value.IndexOf(',');
                        // A comma at index 0, or no comma at all, falls back to searching for a
                        // dot.
                        if (iSeparatorPos <= 0 || iSeparatorPos > value.Length - 1)
                        {
                            iSeparatorPos = value.IndexOf('.');
                            if (iSeparatorPos <= 0 || iSeparatorPos > value.Length - 1)
                            {
                                return false;
                            }
                            else
                            {
                                String strVersion = value.Substring(0, iSeparatorPos);
                                // Convert.ToInt32 throws FormatException when the part before the
                                // separator is not a number, which also ends in the catch and a
                                // true result.
                                if (Convert.ToInt32(strVersion) > 9)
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
                            String strVersion = value.Substring(0, iSeparatorPos);
                            if (Convert.ToInt32(strVersion) > 9)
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
                catch (Exception)
                {
                }

                
            }
            // Reached on major version 6 and later, and after any exception in the registry check.
            return true;
        }

        /// <summary>
        /// Plays only when the control becomes visible and the find-sensor page number is 2; otherwise
        /// it stops any playback.
        /// </summary>
        private void StackPanel_IsVisibleChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            if (CheckMediaPlay10() == true)
            {
                if (m_objLogger != null)
                {
                    // Logs the control's own Visibility property value, which can differ from the
                    // IsVisible value checked next.
                    m_objLogger.Trace(Visibility.ToString());
                }
                if (this.IsVisible == true && FindSensorControl.m_iFindSensorPage == 2)
                {
                    try
                    {
                        // Restart sequence: stopping, clearing resources and reassigning the
                        // source makes Play start the video from the beginning instead of
                        // resuming.
                        if (m_bVideoPlaying == true)
                        {
                            myMediaElement.Stop();
                            myMediaElement.Resources.Clear();
                            myMediaElement.Source = new Uri("Media\\enrollment.wmv", UriKind.Relative);
                            m_bVideoPlaying = false;
                        }
                        myImage.Visibility = Visibility.Hidden;
                        myMediaElement.Visibility = Visibility.Visible;
                        
                        myMediaElement.Play();
                        m_bVideoPlaying = true;
                    }
                    catch (Exception)
                    {
                    }
                }
                else
                {
                    try
                    {
                        // Stops only if the image is not showing and the flag says a play was
                        // issued; either way, the element is left visible and the image hidden.
                        if (myImage.Visibility != Visibility.Visible && m_bVideoPlaying == true)
                        {
                            myMediaElement.Stop();
                            myMediaElement.Resources.Clear();
                            m_bVideoPlaying = false;
                        }
                        myImage.Visibility = Visibility.Hidden;
                        myMediaElement.Visibility = Visibility.Visible;
                    }
                    catch (Exception)
                    {
                    }
                }
            }
            else
            {
                // Without a suitable player only the image is shown, and playback is never
                // attempted.
                myImage.Visibility = Visibility.Visible;
                myMediaElement.Visibility = Visibility.Hidden;
                myMediaElement.Resources.Clear();
            }
        }

        /// <summary>
        /// Runs the same restart sequence as the visibility handler, then plays; any exception is
        /// swallowed and leaves the current state.
        /// </summary>
        private void Button_Click(object sender, RoutedEventArgs e)
        {
            // Play the screen cast after user click Next button on ProfileFingerCount page of Tray Application setup.
            try
            {
                if (CheckMediaPlay10() == true)
                {
                    if (m_bVideoPlaying == true)
                    {
                        myMediaElement.Stop();
                        myMediaElement.Resources.Clear();
                        myMediaElement.Source = new Uri("Media\\enrollment.wmv", UriKind.Relative);
                        m_bVideoPlaying = false;
                    }
                    myMediaElement.Visibility = Visibility.Visible;
                    // Blocks the UI thread for one second after making the element visible and
                    // before hiding the image.
                    Thread.Sleep(1000);
                    myImage.Visibility = Visibility.Hidden;
                    myMediaElement.Play();
                    m_bVideoPlaying = true;
                }
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// Returning to the image and clearing the flag means the next play skips the
        /// stop-and-reload step.
        /// </summary>
        private void myMediaElement_MediaEnded(object sender, RoutedEventArgs e)
        {
            myMediaElement.Visibility = Visibility.Hidden;
            myMediaElement.Stop();
            myMediaElement.Resources.Clear();
            myImage.Visibility = Visibility.Visible;
            m_bVideoPlaying = false;
        }
    }
}
