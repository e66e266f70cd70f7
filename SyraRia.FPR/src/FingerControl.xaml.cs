/*
 * A WPF control for one finger slot. It wraps a Finger model and mirrors its enrolled state into
 * the visibility of the context-menu label and the enroll-status attached property on
 * lstEnrolledFinger. Context-menu handlers are attached on Loaded and detached on Unloaded. On an
 * enrolled finger, opening the menu aborts any running enrollment, shows the reenroll status and
 * raises the static MenuEvent with true. Closing raises it with false and restores the security
 * status, unless DeleteFinger succeeded while the menu was open. The two steps share that result
 * through bIsDeleteSucc.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Threading;
using NLog;
using SyraRia.URLupdater;

namespace SyraRia.FPR
{
    /// <summary>
    /// Interaction logic for FingerControl xaml
    /// </summary>

    public partial class FingerControl : UserControl
    {
        /// <summary>
        /// Open or close the context menu
        /// </summary>
        /// <param name="bIsOpen">true:open, false:close.</param>
        /// <param name="nFingerType">The finger type will be enrolled.</param>
        public delegate void MenuEventHandle(bool bIsOpen, OAE.Domain.eFingerType nFingerType);

        /// <summary>
        /// This event will be raised if the status of context menu has changed.
        /// </summary>
        public static event MenuEventHandle MenuEvent
        {
            // On a static accessor, Synchronized locks on the type, so concurrent add and remove
            // calls cannot lose a subscription.
            [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Synchronized)]
            add { m_MenuEventHandler += value; }
            [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Synchronized)]
            remove { m_MenuEventHandler -= value; }
        }

        /// <summary>
        /// Static, so one delegate list serves every FingerControl instance, and subscribers are
        /// told about menus on all finger slots.
        /// </summary>
        private static MenuEventHandle m_MenuEventHandler = null;
        private Finger finger = new Finger();
        /// <summary>
        /// Written by DeleteFinger and read by the closing handler. The opening handler resets it
        /// so an earlier delete cannot suppress the status restore.
        /// </summary>
        private bool bIsDeleteSucc = false;

        public FingerControl()
        {
            InitializeComponent();
            // Because handlers are added on each load and removed on each unload, a control that
            // is unloaded and reloaded still has exactly one subscription per menu event.
            Loaded += (e, i) => { FingerControlLoaded(); };
            Unloaded += (e, i) => { FingerControlUnloaded(); };
        }

        /// <summary>
        /// Stored as an int in the model and cast to eFingerType only when MenuEvent is raised.
        /// </summary>
        public int FingerType
        {
            get { return finger.FingerID; }
            set { finger.FingerID = value; }
        }

        public bool FingerEnroll
        {
            get { return finger.FingerEnroll; }
            // Model and UI change together: true shows the label with security status, false hides
            // it with noFingerDetected.
            set
            {
                finger.FingerEnroll = value;

                if (value)
                {
                    lbContextMenu.Visibility = System.Windows.Visibility.Visible;
                    FingerProperty.SetEnrollStatus(lstEnrolledFinger, FingerEnrollStatusType.security);
                }
                else
                {
                    lbContextMenu.Visibility = System.Windows.Visibility.Collapsed;
                    FingerProperty.SetEnrollStatus(lstEnrolledFinger, FingerEnrollStatusType.noFingerDetected);
                }
            }
        }

        public int ShowStyle
        {
            get { return FingerProperty.GetShowStyle(lstEnrolledFinger); }
            set { FingerProperty.SetShowStyle(lstEnrolledFinger, value); }
        }

        private void DeleteFinger(object sender, EventArgs e)
        {
            // On failure nothing changes and the flag stays false, so the closing handler puts the
            // security status back.
            bIsDeleteSucc = ApplicationController.Current.RemoveFinger(this.FingerType);
            if (bIsDeleteSucc)
            {
                this.Focusable = false;
                this.FingerEnroll = false;
                FingerProperty.SetEnrollStatus(lstEnrolledFinger, FingerEnrollStatusType.noFingerDetected);
            }
        }

        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            // Localized strings are loaded for the whole layout first; the delete menu item then
            // gets its own string.
            TBAUtilities.ProjectGlobal.LoadStrings(LayoutRoot);
            TBAUtilities.Mui.SetString(m_Delete, (int)TBAUtilities.Mui.Str.Delete_FP);
        }

        private void FingerControlLoaded()
        {
            try
            {
                lstEnrolledFinger.ContextMenuOpening += lstEnrolledFinger_ContextMenuOpening;
                lstEnrolledFinger.ContextMenuClosing += lstEnrolledFinger_ContextMenuClosing;
            }
            catch (Exception) { /*Ignore*/ }
        }

        private void lstEnrolledFinger_ContextMenuOpening(object sender, ContextMenuEventArgs e)
        {
            bIsDeleteSucc = false;

            // Unenrolled fingers neither abort enrollment nor raise MenuEvent.
            if (this.FingerEnroll == true)
            {
                ApplicationController.Current.AbortEnrollment();
                // The enrollment is aborted and the flag is cleared before the status changes, so
                // no enrollment in progress overwrites the reenroll status.
                EnrollmentPresenter.IsInEnrollment = false;

                FingerProperty.SetEnrollStatus(lstEnrolledFinger, FingerEnrollStatusType.reenroll);

                if (m_MenuEventHandler != null)
                {
                    m_MenuEventHandler(true, (OAE.Domain.eFingerType)this.FingerType);
                }
            }
        }

        private void lstEnrolledFinger_ContextMenuClosing(object sender, ContextMenuEventArgs e)
        {
            if (this.FingerEnroll == true)
            {
                // After a successful delete, the setter has already set noFingerDetected;
                // restoring security here would show a removed finger as enrolled.
                if (!bIsDeleteSucc)
                {
                    FingerProperty.SetEnrollStatus(lstEnrolledFinger, FingerEnrollStatusType.security);
                }

                if (m_MenuEventHandler != null)
                {
                    m_MenuEventHandler(false, (OAE.Domain.eFingerType)this.FingerType);
                }
            }
        }

        private void FingerControlUnloaded()
        {
            try
            {
                lstEnrolledFinger.ContextMenuOpening -= lstEnrolledFinger_ContextMenuOpening;
                lstEnrolledFinger.ContextMenuClosing -= lstEnrolledFinger_ContextMenuClosing;
            }
            catch (Exception) { /*Ignore*/ }
        }
    }
}
