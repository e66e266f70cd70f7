using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics;
using System.Net;
using System.Reflection;
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using Microsoft.Win32;
using NLog;
using SyraRia.SharedResources;
using SyraRia.TBAUtilities;

namespace SyraRia.FPR
{
    /// <summary>
    /// The main window. A user with nothing enrolled goes through the first-run pages (find the
    /// sensor, the enrollment video, the enrollment panel); an enrolled user gets the manager:
    /// ExploreFeatures beside the pages ManageUsers, WebSiteLogonPanel, FileLockingPanel and the
    /// enrollment panel. The purchase panel can be put over either.
    /// </summary>
    public partial class ApplicationShell : Window
    {
        private static Logger m_Logger = LogManager.GetCurrentClassLogger();

        /// <summary>
        /// Set by App when started with "purchase": the purchase panel comes first.
        /// </summary>
        public bool bNeedShowPurchase;
        public string strPurchaseProductName;
        /// <summary>
        /// Raised by the website page while it prints; the window does not close meanwhile.
        /// </summary>
        public bool bIsInPrinting;

        private System.Windows.Forms.Form m_FormOwner;
        private readonly Dictionary<FPRPage, UserControl> m_Pages = new Dictionary<FPRPage, UserControl>();
        private EnrollmentPanel m_EnrollmentPanel;
        /// <summary>
        /// Shows again the page that the purchase panel covers.
        /// </summary>
        private Action m_ShowCurrentPage;

        public ApplicationShell()
        {
            InitializeComponent();
            ProjectGlobal.LoadStrings(LayoutRoot);
            Mui.SetString(btnNext, (int)Mui.Str.FP_CONTINUE_1);
            Mui.SetString(btnFingers, "fingerprint");
            FindSensorControl.shell = this;
            ApplicationController.Current.Shell = this;
        }

        /// <summary>
        /// The hidden owner form of a Windows Forms dialog a page has open. While it is set the
        /// window takes no input and does not close; the form is disposed when it is cleared or
        /// replaced.
        /// </summary>
        public System.Windows.Forms.Form m_ParentWindow
        {
            get { return m_FormOwner; }
            set
            {
                if (m_FormOwner != null && m_FormOwner != value)
                    m_FormOwner.Dispose();
                m_FormOwner = value;
                LayoutRoot.IsEnabled = value == null;
            }
        }

        /// <summary>
        /// Shows the first page: the manager's enrollment page for an enrolled user, else the
        /// sensor search of the first run; then the purchase panel when started for a purchase.
        /// </summary>
        public void LaunchFPR()
        {
            if (ApplicationController.Current.EnrolledUser)
            {
                ApplicationController.Current.NavigateToSyraRiaManager(FPRPage.SetupFp);
            }
            else
            {
                FindSensorControl findSensor = new FindSensorControl();
                // The control's own handler deals with an enrolled user; one with nothing enrolled
                // goes on to the enrollment video.
                findSensor.button_Yes.Click += delegate
                {
                    if (!ApplicationController.Current.EnrolledUser)
                    {
                        ShowFirstRunPage(new VideoPlayerControl(), true);
                    }
                };
                ShowFirstRunPage(findSensor, false);
            }
            if (bNeedShowPurchase)
            {
                ShowPurchasePanel(strPurchaseProductName);
            }
        }

        /// <summary>
        /// Called by the URL handler server from its own thread.
        /// </summary>
        public void ShowPurchasePanelWithParams(string productname)
        {
            Dispatcher.BeginInvoke(new Action(delegate { ShowPurchasePanel(productname); }));
        }

        /// <summary>
        /// Asks the update location (registry value UpdateLocation under HKLM\Software\SyraRia: a
        /// text whose first line is the newest version and second line where to get it) and
        /// offers the update when it is newer than this build. With no location there is nothing
        /// to check.
        /// </summary>
        public void CheckAndUpdateTS()
        {
            string strLocation = null;
            try
            {
                using (RegistryKey key = Registry.LocalMachine.OpenSubKey("Software\\SyraRia"))
                {
                    if (key != null)
                    {
                        strLocation = key.GetValue("UpdateLocation") as string;
                    }
                }
            }
            catch (Exception ex)
            {
                m_Logger.Error(ex.Message);
            }
            if (string.IsNullOrEmpty(strLocation))
            {
                return;
            }
            Thread worker = new Thread(delegate ()
            {
                try
                {
                    string[] lines;
                    using (WebClient client = new WebClient())
                    {
                        lines = client.DownloadString(strLocation).Split(new char[] { '\r', '\n' }, StringSplitOptions.RemoveEmptyEntries);
                    }
                    Version newest = new Version(lines[0].Trim());
                    Version current = Assembly.GetExecutingAssembly().GetName().Version;
                    m_Logger.Trace("newest version " + newest + ", this build " + current);
                    if (newest > current)
                    {
                        string strDownload = lines.Length > 1 ? lines[1].Trim() : strLocation;
                        Dispatcher.BeginInvoke(new Action(delegate { OfferUpdate(strDownload); }));
                    }
                }
                catch (Exception ex)
                {
                    m_Logger.Error("update check: " + ex.Message);
                }
            });
            worker.IsBackground = true;
            worker.Start();
        }

        /// <summary>
        /// Shows a manager page with ExploreFeatures beside it.
        /// </summary>
        internal void ShowManagerPage(FPRPage page)
        {
            UserControl control;
            if (!m_Pages.TryGetValue(page, out control))
            {
                control = CreatePage(page);
                m_Pages[page] = control;
            }
            m_ShowCurrentPage = delegate { ShowManagerPage(page); };
            m_ExploreFeatures.Visibility = Visibility.Visible;
            btnFingers.Visibility = page == FPRPage.SetupFp ? Visibility.Collapsed : Visibility.Visible;
            if (page == FPRPage.SetupFp)
            {
                // ExploreFeatures has no item for this page; with none selected each of its
                // items navigates again when clicked.
                ((ListBox)m_ExploreFeatures.btnAdministration.Parent).UnselectAll();
            }
            btnNext.Visibility = Visibility.Collapsed;
            m_Page.Content = control;
        }

        private UserControl CreatePage(FPRPage page)
        {
            switch (page)
            {
                case FPRPage.ManageUsers:
                    ManageUsers manageUsers = new ManageUsers();
                    manageUsers.shell = this;
                    return manageUsers;
                case FPRPage.WebsiteLogon:
                    WebSiteLogonPanel websites = new WebSiteLogonPanel();
                    websites.shell = this;
                    return websites;
                case FPRPage.FileLock:
                    FileLockingPanel fileLock = new FileLockingPanel();
                    fileLock.shell = this;
                    fileLock.ParentWindow = this;
                    return fileLock;
                default:
                    return GetEnrollmentPanel();
            }
        }

        /// <summary>
        /// The one enrollment panel of the first run and of the manager; its Cancel gives up
        /// the running enrollment.
        /// </summary>
        private EnrollmentPanel GetEnrollmentPanel()
        {
            if (m_EnrollmentPanel == null)
            {
                m_EnrollmentPanel = new EnrollmentPanel();
                m_EnrollmentPanel.shell = this;
                m_EnrollmentPanel.ParentWindow = this;
                m_EnrollmentPanel.m_guiStatus += delegate (COGUIStatus status)
                {
                    if (status == COGUIStatus.COGUIStatus_Main)
                    {
                        ApplicationController.Current.AbortEnrollment();
                    }
                };
            }
            return m_EnrollmentPanel;
        }

        /// <summary>
        /// A first-run page; the video page has the Next button to the enrollment panel.
        /// </summary>
        private void ShowFirstRunPage(UIElement page, bool bNext)
        {
            m_ShowCurrentPage = delegate { ShowFirstRunPage(page, bNext); };
            m_ExploreFeatures.Visibility = Visibility.Collapsed;
            btnFingers.Visibility = Visibility.Collapsed;
            btnNext.Visibility = bNext ? Visibility.Visible : Visibility.Collapsed;
            m_Page.Content = page;
        }

        private void btnNext_Click(object sender, RoutedEventArgs e)
        {
            ShowFirstRunPage(GetEnrollmentPanel(), false);
        }

        private void btnFingers_Click(object sender, RoutedEventArgs e)
        {
            ApplicationController.Current.NavigateToSyraRiaManager(FPRPage.SetupFp);
        }

        /// <summary>
        /// Puts the purchase panel over the current page. Continue (shown once the purchase is
        /// done) goes back to that page; Cancel does too, or closes the window when it was started
        /// only for the purchase.
        /// </summary>
        private void ShowPurchasePanel(string productname)
        {
            PurchasePanel panel = new PurchasePanel(this, productname);
            panel.btnContinue.Click += delegate { ClosePurchasePanel(); };
            panel.btnCancel.Click += delegate
            {
                if (bNeedShowPurchase)
                {
                    Close();
                }
                else
                {
                    ClosePurchasePanel();
                }
            };
            m_ExploreFeatures.Visibility = Visibility.Collapsed;
            btnFingers.Visibility = Visibility.Collapsed;
            btnNext.Visibility = Visibility.Collapsed;
            m_Page.Content = panel;
            if (WindowState == WindowState.Minimized)
            {
                WindowState = WindowState.Normal;
            }
            Activate();
        }

        private void ClosePurchasePanel()
        {
            bNeedShowPurchase = false;
            m_ShowCurrentPage();
        }

        private void OfferUpdate(string strDownload)
        {
            SyraRiaMessageBox box = new SyraRiaMessageBox();
            if (box.ShowMyDialog(Mui.GetString("info-update-available"), (int)SyraRiaMessageBox.ButtonMode.MODE_YESNO))
            {
                Process.Start(strDownload);
            }
            box.Close();
        }

        /// <summary>
        /// Not while a page's dialog is open or it prints; a running enrollment is given up.
        /// </summary>
        protected override void OnClosing(CancelEventArgs e)
        {
            if (m_FormOwner != null || bIsInPrinting)
            {
                e.Cancel = true;
                return;
            }
            ApplicationController.Current.AbortEnrollment();
            base.OnClosing(e);
        }
    }
}
