/*
 * Code-behind for a user control. Window_Loaded passes LayoutRoot to ProjectGlobal.LoadStrings and
 * then sets the text of m_RevealPasswordSwipeNowToReveal through Mui.SetString. The constructor
 * wires Loaded and Unloaded to methods whose bodies are empty.
 */
using System.Windows;
using System.Windows.Controls;
using SyraRia.TBAUtilities;

namespace SyraRia.FPR
{
    /// <summary>
    /// Interaction logic for RevealPassword.xaml
    /// </summary>
    public partial class RevealPassword : UserControl
    {
        #region Constructor
        public RevealPassword()
        {
            InitializeComponent();
            // The lambdas drop the sender and event args so that the two handlers below can take
            // no parameters.
            this.Loaded += (e, i) => RevealPasswordLoaded();
            this.Unloaded += (e, i) => RevealPasswordUnloaded();
        }
        #endregion

        #region Window Events

        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            SyraRia.TBAUtilities.ProjectGlobal.LoadStrings(LayoutRoot);
            // This runs after the LoadStrings call above, and the UString member is cast to the
            // int identifier that Mui.SetString takes.
            Mui.SetString(m_RevealPasswordSwipeNowToReveal, (int)UString.RevealPasswordSwipeNowToReveal);
        }


        private void RevealPasswordLoaded()
        {
        }

        private void RevealPasswordUnloaded()
        {

        }
        #endregion
    }
}
