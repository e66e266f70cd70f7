/*
 * A menu-like control whose buttons each send the application to a page of the manager through the
 * shared ApplicationController.Current. Window_Loaded fills the layout's localized strings and
 * then sets three named elements from numeric string IDs. The handlers attached to Loaded and
 * Unloaded call methods with empty bodies, so this control keeps no state of its own between
 * loads.
 */
using System.Windows;
using System.Windows.Controls;
using SyraRia.TBAUtilities;
namespace SyraRia.FPR
{
    public partial class ExploreFeatures : UserControl
    {
        public ExploreFeatures()
        {
            // Required to initialize variables
            InitializeComponent();
            this.Loaded += new RoutedEventHandler(delegate(object e, RoutedEventArgs i)
            {
                ExploreFeaturesLoaded();
            });

            this.Unloaded += new RoutedEventHandler(delegate(object e, RoutedEventArgs i)
            {
                ExploreFeaturesUnloaded();
            });
        }

        private void Window_Loaded(object sender, RoutedEventArgs e)
        {

            // Fills the whole layout tree first. The three SetString calls that follow then set
            // the text of those specific elements, so they run after it.
            ProjectGlobal.LoadStrings(this.LayoutRoot);
            
            Mui.SetString(lblAdministration, 291);
            Mui.SetString(m_SetupFPLogOnDlg_popuphdrText, 493);
            Mui.SetString(m_AdministrationPanelFileAndProgramLock, 198);
           
        }
        private void ExploreFeaturesLoaded()
        {

        }
        private void ExploreFeaturesUnloaded()
        {
        } 

        /// <summary>
        /// Each button handler is a single navigation call with no check of the current page, so
        /// clicking the same button twice navigates twice.
        /// </summary>
        private void OnBtn_EF_MySettings(object sender, RoutedEventArgs e)
        {
            ApplicationController.Current.NavigateToSyraRiaManager(FPRPage.ManageUsers);
        }

        private void OnBtn_EF_ScrollWheelMode(object sender, RoutedEventArgs e)
        {
            ApplicationController.Current.NavigateToSyraRiaManager(2);
        }


        private void OnBtn_EF_WebsiteLogon(object sender, RoutedEventArgs e)
        {
            ApplicationController.Current.NavigateToSyraRiaManager(FPRPage.WebsiteLogon);
        }

        private void OnBtn_EF_FileLock(object sender, RoutedEventArgs e)
        {
            ApplicationController.Current.NavigateToSyraRiaManager(FPRPage.FileLock);
        }

        
    }
}
