using System;
using System.Collections.Generic;
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using NLog;
using SyraRia.ENRL;
using SyraRia.Icons;
using SyraRia.OAE;
using SyraRia.OAE.Domain;
using SyraRia.SharedResources;
using SyraRia.TBAUtilities;

namespace SyraRia.FPR
{
    /// <summary>
    /// The application's state and navigation: whether the session user has enrolled fingers, the
    /// startup dialogs, and the manager pages of the shell.
    /// </summary>
    public class ApplicationController
    {
        private static Logger m_Logger = LogManager.GetCurrentClassLogger();
        private static ApplicationController m_Current;

        private string m_strUserName = "";
        private string m_strDomainName = "";
        private ApplicationShell m_Shell;

        /// <summary>
        /// Reads the session user and whether that user has enrolled fingers.
        /// </summary>
        private ApplicationController()
        {
            new CLoginUserUtilities().GetSessionUser(ref m_strUserName, ref m_strDomainName);
            GetEnrolledFingers();
        }

        public static ApplicationController Current
        {
            get
            {
                if (m_Current == null)
                {
                    m_Current = new ApplicationController();
                }
                return m_Current;
            }
        }

        /// <summary>
        /// True while the session user has at least one enrolled finger.
        /// </summary>
        public bool EnrolledUser { get; set; }

        /// <summary>
        /// True once the shell shows the manager (ExploreFeatures and its pages) rather than the
        /// first-run pages.
        /// </summary>
        public bool IsNavigationStatus { get; private set; }

        internal string UserName
        {
            get { return m_strUserName; }
        }

        internal string DomainName
        {
            get { return m_strDomainName; }
        }

        internal ApplicationShell Shell
        {
            set { m_Shell = value; }
        }

        /// <summary>
        /// The get-started window for a user with nothing enrolled: what the program does
        /// (LearnMoreGettingStarted), Continue or Cancel. True for Continue.
        /// </summary>
        public bool PopupGetStartWnd()
        {
            Window window = NewDialog();
            StackPanel panel = (StackPanel)window.Content;
            panel.Children.Insert(0, new LearnMoreGettingStarted());
            return window.ShowDialog() == true;
        }

        /// <summary>
        /// An enrolled session user verifies with a finger (three tries, waiting while no sensor is
        /// connected; Cancel aborts the capture); true when verified. A user with no finger is asked to enroll or quit; true
        /// for enroll.
        /// </summary>
        public bool PopupVerifyWnd()
        {
            if (!EnrolledUser)
            {
                SyraRiaMessageBox box = new SyraRiaMessageBox();
                bool bEnroll = box.ShowMyDialog(Mui.GetString("info-enroll-or-quit"), (int)SyraRiaMessageBox.ButtonMode.MODE_YESNO);
                box.Close();
                return bEnroll;
            }

            Window window = NewDialog();
            StackPanel panel = (StackPanel)window.Content;
            TextBlock prompt = new TextBlock();
            prompt.TextWrapping = TextWrapping.Wrap;
            Mui.SetString(prompt, "info-swipe-to-verify");
            panel.Children.Insert(0, prompt);
            ((Button)((StackPanel)panel.Children[1]).Children[0]).Visibility = Visibility.Collapsed;

            bool bVerified = false;
            bool bCancelled = false;
            window.Closing += delegate
            {
                if (!bVerified)
                {
                    bCancelled = true;
                    COAE.GetInstance().AbortAuthenticationTransaction();
                }
            };
            Thread worker = new Thread(delegate ()
            {
                bool bWaitingForSensor = false;
                for (int i = 0; i < 3 && !bVerified && !bCancelled;)
                {
                    // Without a sensor the note of the sensor page is shown until one is connected;
                    // a capture that fails then counts as no try.
                    if (!InitialSetup.SensorConnected())
                    {
                        if (!bWaitingForSensor)
                        {
                            bWaitingForSensor = true;
                            window.Dispatcher.BeginInvoke(new Action(delegate { prompt.Text = Mui.GetString(219); }));
                        }
                        Thread.Sleep(500);
                        continue;
                    }
                    if (bWaitingForSensor)
                    {
                        bWaitingForSensor = false;
                        window.Dispatcher.BeginInvoke(new Action(delegate { Mui.SetString(prompt, "info-swipe-to-verify"); }));
                    }
                    bVerified = new InitialSetup().IsUserVerified(m_strUserName, m_strDomainName);
                    if (!bVerified && !bCancelled && InitialSetup.SensorConnected())
                    {
                        i++;
                        window.Dispatcher.BeginInvoke(new Action(delegate { Mui.SetString(prompt, "error-not-verified-swipe-again"); }));
                    }
                }
                window.Dispatcher.BeginInvoke(new Action(delegate
                {
                    if (window.IsVisible)
                    {
                        window.DialogResult = bVerified;
                    }
                }));
            });
            worker.IsBackground = true;
            window.Loaded += delegate { worker.Start(); };
            window.ShowDialog();
            if (worker.IsAlive && !worker.Join(500))
            {
                COAE.GetInstance().AbortAuthenticationTransaction();
            }
            m_Logger.Trace("session user verified: " + bVerified);
            return bVerified;
        }

        /// <summary>
        /// Stops an enrollment that is waiting for swipes; the presenter then reports it aborted.
        /// </summary>
        public void AbortEnrollment()
        {
            if (EnrollmentPresenter.IsInEnrollment)
            {
                CEnrollmentModule.GetInstance().AbortEnrollment();
            }
        }

        /// <summary>
        /// Shows manager page 1 ManageUsers, 3 WebSiteLogonPanel, 4 FileLockingPanel or 5 the
        /// enrollment panel, with ExploreFeatures beside it.
        /// </summary>
        public void NavigateToSyraRiaManager(int page)
        {
            if (m_Shell == null || !Enum.IsDefined(typeof(FPRPage), page))
            {
                m_Logger.Trace("no manager page " + page);
                return;
            }
            IsNavigationStatus = true;
            m_Shell.ShowManagerPage((FPRPage)page);
        }

        public void NavigateToSyraRiaManager(FPRPage page)
        {
            NavigateToSyraRiaManager((int)page);
        }

        /// <summary>
        /// Deletes one finger (an int eFingerType) of the session user; its quick-launch items go
        /// back to the unassigned icons. True when the finger is no longer enrolled.
        /// </summary>
        public bool RemoveFinger(int fingerType)
        {
            try
            {
                CEnrollmentModule.GetInstance().DeleteEnrolledFinger(m_strUserName, m_strDomainName, fingerType);
                QuickLaunchModule.GetInstance().RemoveQLData2QLIcon(m_strUserName, m_strDomainName, new List<eFingerType> { (eFingerType)fingerType });
                return !GetEnrolledFingers().Contains(fingerType);
            }
            catch (Exception ex)
            {
                m_Logger.Error(ex.Message);
                return false;
            }
        }

        /// <summary>
        /// The session user's enrolled fingers (int eFingerType); sets EnrolledUser to match.
        /// </summary>
        internal List<int> GetEnrolledFingers()
        {
            int[] fingers;
            int count;
            EnrolledUser = new InitialSetup().IsEnrolledUser(m_strUserName, m_strDomainName, out fingers, out count);
            List<int> enrolled = new List<int>();
            for (int i = 0; i < count && fingers != null && i < fingers.Length; i++)
            {
                enrolled.Add(fingers[i]);
            }
            return enrolled;
        }

        /// <summary>
        /// A small modal window with Continue and Cancel buttons under the content put above them.
        /// </summary>
        private static Window NewDialog()
        {
            Window window = new Window();
            window.SizeToContent = SizeToContent.WidthAndHeight;
            window.MaxWidth = 480;
            window.ResizeMode = ResizeMode.NoResize;
            window.WindowStartupLocation = WindowStartupLocation.CenterScreen;
            StackPanel panel = new StackPanel();
            panel.Margin = new Thickness(12);
            StackPanel buttons = new StackPanel();
            buttons.Orientation = Orientation.Horizontal;
            buttons.HorizontalAlignment = HorizontalAlignment.Right;
            Button ok = new Button();
            ok.IsDefault = true;
            ok.Margin = new Thickness(6);
            Mui.SetString(ok, (int)Mui.Str.FP_CONTINUE_1);
            ok.Click += delegate { window.DialogResult = true; };
            Button cancel = new Button();
            cancel.IsCancel = true;
            cancel.Margin = new Thickness(6);
            Mui.SetString(cancel, (int)Mui.Str.K_CABEL_1);
            buttons.Children.Add(ok);
            buttons.Children.Add(cancel);
            panel.Children.Add(buttons);
            window.Content = panel;
            return window;
        }
    }
}
