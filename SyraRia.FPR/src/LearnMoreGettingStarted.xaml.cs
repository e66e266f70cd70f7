/*
 * Fills a getting-started help panel with localized text, using Mui.SetString with numeric string
 * ids. It swaps the expander heading text on expand and collapse, and empties resource
 * dictionaries when unloaded.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using SyraRia.TBAUtilities;

namespace SyraRia.FPR
{
    public partial class LearnMoreGettingStarted : UserControl
    {
        public LearnMoreGettingStarted()
        {
            InitializeComponent();
            // Any failure while setting texts is swallowed, leaving the remaining labels with
            // whatever text they already had.
            try
            {
                Mui.SetString(m_GetStartedManageDoYouWantToLearnMore, 179);
                Mui.SetString(m_NewPopUpDlg_GetStarted, 229);
                Mui.SetString(m_TS_ENROLL_TUTOR, 563);
                Mui.SetString(m_NavigationControlEnrollment, 185);
                Mui.SetString(m_TS_SELECT_FINGER, 564);
                Mui.SetString(m_NewPopUpDlg_Personlize, 311);
                Mui.SetString(m_TS_SETTING_LIFESTYLE, 565);
            }
            catch (Exception)
            {
            }
            // Loaded and Unloaded can fire more than once if the control is re-parented, so the
            // cleanup may run repeatedly.
            this.Loaded += (sender, e) => LearnMoreLoaded();
            this.Unloaded += (sender, e) => LearnMoreUnloaded();
        }

        private void LearnMoreLoaded()
        {
        }

        /// <summary>
        /// Clears each labelled element's Resources, then the control's own dictionary. Errors are
        /// swallowed.
        /// </summary>
        private void LearnMoreUnloaded()
        {
            try
            {
                m_GetStartedManageDoYouWantToLearnMore.Resources.Clear();
                m_NewPopUpDlg_GetStarted.Resources.Clear();
                m_TS_ENROLL_TUTOR.Resources.Clear();
                m_NavigationControlEnrollment.Resources.Clear();
                m_TS_SELECT_FINGER.Resources.Clear();
                m_NewPopUpDlg_Personlize.Resources.Clear();
                m_TS_SETTING_LIFESTYLE.Resources.Clear();
                this.Resources.Clear();
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// The expanded and collapsed headings use different string ids; 179 here matches the id
        /// set in the constructor.
        /// </summary>
        private void m_Expander_Expanded(object sender, RoutedEventArgs e)
        {
            Mui.SetString(m_GetStartedManageDoYouWantToLearnMore, 163);
        }

        private void m_Expander_Collapsed(object sender, RoutedEventArgs e)
        {
            Mui.SetString(m_GetStartedManageDoYouWantToLearnMore, 179);
        }
    }
}
