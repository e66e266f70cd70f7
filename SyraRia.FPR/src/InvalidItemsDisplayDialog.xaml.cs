using System.Collections.Generic;
using System.Windows;
using SyraRia.TBAUtilities;

namespace SyraRia.FPR
{
    /// <summary>
    /// Lists locked files or folders that are no longer where they were locked; shown modally
    /// before the file-lock panel drops them from its list.
    /// </summary>
    public partial class InvalidItemsDisplayDialog : Window
    {
        public InvalidItemsDisplayDialog(List<string> lstItems)
        {
            InitializeComponent();
            Mui.SetString(txtMessage, "info-locked-items-missing");
            Mui.SetString(btnOk, "ok");
            this.lstItems.ItemsSource = lstItems;
        }
    }
}
