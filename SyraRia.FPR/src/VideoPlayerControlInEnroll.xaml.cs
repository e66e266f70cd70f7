/*
 * Code-behind for an enrollment video control that plays the video automatically when it becomes
 * visible, but only for a session user with no enrolled fingers; enrolled users see the still
 * image instead. Every action first calls CheckMediaPlay10, the same version check as
 * VideoPlayerControl's, and shows only the image when it fails. m_bVideoPlaying, also exposed
 * through VideoPlaying, drives the same restart sequence before each play: stop, clear resources,
 * reassign the source. The pause, resume and stop handlers act on the element directly, and every
 * playback handler swallows exceptions.
 */
using System;
using System.Windows.Controls;
using System.Windows;
using System.Threading;
using System.Windows.Input;
using System.Windows.Media;
using SyraRia.TBAUtilities;

namespace SyraRia.FPR
{
    /// <summary>
    /// Interaction logic for VideoPlayerControlInEnroll.xaml
    /// </summary>
    public partial class VideoPlayerControlInEnroll : UserControl
    {
        bool m_bVideoPlaying;
        /// <summary>
        /// Setting this only changes the flag; it neither starts nor stops the media. Setting it to
        /// true makes the next play run the stop-and-reload step first.
        /// </summary>
        public bool VideoPlaying
        {
            get { return m_bVideoPlaying; }
            set { m_bVideoPlaying = value; }
        }

        public VideoPlayerControlInEnroll()
        {
            InitializeComponent();

            m_bVideoPlaying = false;

            this.Unloaded += delegate { return; };
        }

        /// <summary>
        /// Looks up the session user through CLoginUserUtilities and returns true when
        /// IsEnrolledUser reports a count above zero. It runs on every visibility change, so the
        /// enrollment state is read fresh each time.
        /// </summary>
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
                    // A missing key throws on GetValue, and the catch falls through to return
                    // true.
                    string value;
                    using (Microsoft.Win32.RegistryKey objPlayerKey = Microsoft.Win32.Registry.LocalMachine.OpenSubKey("Software\\Microsoft\\MediaPlayer\\PlayerUpgrade"))
                    {
                        value = (string)objPlayerKey.GetValue("PlayerVersion");
                    }
                    if (value != null)
                    {
                        int iSeparatorPos = 0;
                        iSeparatorPos = value.IndexOf(',');
                        // A comma at index 0, or none at all, sends the parse to the dot instead.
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
                                // A non-numeric prefix makes Convert.ToInt32 throw
                                // FormatException, which the catch turns into a true result.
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
            return true;
        }

        /// <summary>
        /// Fires both when the control is shown and when it is hidden. For an unenrolled user only
        /// the transition to visible acts; hiding the control does not stop playback.
        /// </summary>
        private void StackPanel_IsVisibleChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            if (CheckMediaPlay10() == true)
            {
                if (IsUserEnrolled() == false)
                {
                    if (this.IsVisible == true)
                    {

                        try
                        {
                            // Stopping, clearing and reassigning the source makes the following
                            // Play start from the beginning rather than resume.
                            if (m_bVideoPlaying == true)
                            {
                                myMediaElement.Stop();
                                myMediaElement.Resources.Clear();
                                myMediaElement.Source = new Uri("Media\\enrollment.wmv", UriKind.Relative);
                                m_bVideoPlaying = false;
                            }

                            myMediaElement.Visibility = Visibility.Visible;
                            // Blocks the UI thread for one second between showing the element and
                            // hiding the image.
                            Thread.Sleep(1000);

                            myImage.Visibility = Visibility.Hidden;
                            myMediaElement.Play();
                            m_bVideoPlaying = true;
                        }
                        catch (Exception)
                        {
                        }
                    }
                }
                else
                {
                    // Tests the control's own Visibility property, not IsVisible, so it also
                    // switches to the image when the control is hidden through an ancestor.
                    if (this.Visibility == Visibility.Visible)
                    {
                        myImage.Visibility = Visibility.Visible;
                        myMediaElement.Visibility = Visibility.Hidden;
                    }
                }
            }
            else
            {
                myImage.Visibility = Visibility.Visible;
                myMediaElement.Visibility = Visibility.Hidden;
            }
        }

        /// <summary>
        /// Returns to the image and clears the flag, so the next play skips the stop-and-reload
        /// step.
        /// </summary>
        private void Element_MediaEnded(object sender, RoutedEventArgs e)
        {
            myMediaElement.Visibility = Visibility.Hidden;
            myMediaElement.Stop();
            myMediaElement.Resources.Clear();
            myImage.Visibility = Visibility.Visible;
            m_bVideoPlaying = false;
        }

        /// <summary>
        /// Runs the same restart-then-play sequence as the visibility handler, but regardless of
        /// the user's enrollment state.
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
        /// Not wired in the XAML; the PlayButton image has no MouseDown handler.
        /// </summary>
        private void PlayButton_MouseDown(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            // Same restart-then-play sequence as Button_Click.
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
        /// Pauses without changing the flag, which stays true, so a later Button_Click restarts
        /// from the beginning instead of continuing.
        /// </summary>
        private void PauseButton_MouseDown(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            try
            {
                if (CheckMediaPlay10() == true)
                {
                    myMediaElement.Pause();
                }
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// Calls Play without touching the flag or visibility, so a paused video continues from
        /// where it stopped.
        /// </summary>
        private void ResumeButton_MouseDown(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            try
            {
                if (CheckMediaPlay10() == true)
                {
                    myMediaElement.Play();
                }
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// Clears the flag, so the next play skips the reload step; unlike MediaEnded, this leaves
        /// the element visible and the image hidden.
        /// </summary>
        private void StopButton_MouseDown(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            try
            {
                if (CheckMediaPlay10() == true)
                {
                    myMediaElement.Stop();
                    m_bVideoPlaying = false;
                }
            }
            catch (Exception)
            {
            }
        }
    }
}
