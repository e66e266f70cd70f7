using System;
using System.ComponentModel;
using System.Windows;
using SyraRia.TBAUtilities;

namespace SyraRia.FPR.Dialog
{
    /// <summary>
    /// Raised once when the passphrase dialog closes: status true with the passphrase, or false
    /// with an empty one when the user cancelled.
    /// </summary>
    public delegate void PasswordDelegate(bool status, String password);

    /// <summary>
    /// Asks for the passphrase that protects an exported profile file. For an export
    /// (bExport) it is typed twice and must match; for an import once.
    /// </summary>
    public partial class Passphrase : Window
    {
        private readonly bool m_bExport;
        private bool m_bAccepted;

        public event PasswordDelegate PasswordEvent;

        public Passphrase(bool bExport)
        {
            InitializeComponent();
            m_bExport = bExport;
            Mui.SetString(txtPassphrase, "passphrase");
            Mui.SetString(txtConfirm, "passphrase-confirm");
            Mui.SetString(btnOk, "ok");
            Mui.SetString(btnCancel, (int)Mui.Str.K_CABEL_1);
            if (!bExport)
            {
                txtConfirm.Visibility = Visibility.Collapsed;
                pwdConfirm.Visibility = Visibility.Collapsed;
            }
            Loaded += delegate { pwdPassphrase.Focus(); };
        }

        /// <summary>
        /// An empty passphrase, or an export passphrase whose two entries differ, keeps the
        /// dialog open with an error.
        /// </summary>
        private void btnOk_Click(object sender, RoutedEventArgs e)
        {
            if (pwdPassphrase.Password.Length == 0)
            {
                ShowError("error-passphrase-empty");
                return;
            }
            if (m_bExport && pwdPassphrase.Password != pwdConfirm.Password)
            {
                ShowError("error-passphrase-mismatch");
                return;
            }
            m_bAccepted = true;
            DialogResult = true;
        }

        private void ShowError(string strKey)
        {
            Mui.SetString(txtError, strKey);
            txtError.Visibility = Visibility.Visible;
            pwdConfirm.Clear();
        }

        /// <summary>
        /// Every way of closing raises PasswordEvent, before ShowDialog returns.
        /// </summary>
        protected override void OnClosing(CancelEventArgs e)
        {
            base.OnClosing(e);
            if (PasswordEvent != null)
            {
                PasswordEvent(m_bAccepted, m_bAccepted ? pwdPassphrase.Password : "");
            }
        }
    }
}
