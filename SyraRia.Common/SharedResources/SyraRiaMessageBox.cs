using System.Drawing;
using System.Windows.Forms;
using SyraRia.TBAUtilities;

namespace SyraRia.SharedResources
{
    /// <summary>The icon a SyraRiaMessageBox shows beside its text.</summary>
    public enum MessageBoxType
    {
        None = 0,
        Information
    }

    /// <summary>
    /// The product's modal message box (Windows Forms, so both the WPF application and the
    /// touch-control program can show it). ShowMyDialog blocks until it is dismissed and is true
    /// for OK or Yes.
    /// </summary>
    public class SyraRiaMessageBox : Form
    {
        public enum ButtonMode
        {
            MODE_OK = 0,
            MODE_YESNO = 1
        }

        private Label m_lblMessage;
        private FlowLayoutPanel m_pnlButtons;

        public SyraRiaMessageBox() : this("SyraRia", MessageBoxType.None)
        {
        }

        public SyraRiaMessageBox(string strTitle, MessageBoxType type)
        {
            Text = strTitle;
            FormBorderStyle = FormBorderStyle.FixedDialog;
            MinimizeBox = false;
            MaximizeBox = false;
            ShowInTaskbar = false;
            TopMost = true;
            StartPosition = FormStartPosition.CenterScreen;
            AutoSize = true;
            AutoSizeMode = AutoSizeMode.GrowAndShrink;

            TableLayoutPanel layout = new TableLayoutPanel { AutoSize = true, ColumnCount = 2, RowCount = 2, Padding = new Padding(12) };
            if (type == MessageBoxType.Information)
                layout.Controls.Add(new PictureBox { Image = SystemIcons.Information.ToBitmap(), SizeMode = PictureBoxSizeMode.AutoSize }, 0, 0);
            m_lblMessage = new Label { AutoSize = true, MaximumSize = new Size(400, 0), Margin = new Padding(8) };
            layout.Controls.Add(m_lblMessage, 1, 0);
            m_pnlButtons = new FlowLayoutPanel { AutoSize = true, FlowDirection = FlowDirection.RightToLeft, Anchor = AnchorStyles.Right };
            layout.Controls.Add(m_pnlButtons, 1, 1);
            Controls.Add(layout);
        }

        /// <summary>Shows the text with OK (MODE_OK) or Yes and No (MODE_YESNO).</summary>
        public bool ShowMyDialog(string strMessage, int iMode)
        {
            return Show(strMessage, iMode == (int)ButtonMode.MODE_YESNO ? MessageBoxButtons.YesNo : MessageBoxButtons.OK);
        }

        /// <summary>Shows the text with the WPF button set (OK, OKCancel, YesNo, YesNoCancel).</summary>
        public bool ShowMyDialog(string strMessage, System.Windows.MessageBoxButton buttons)
        {
            // The WPF and Windows Forms button sets share their numbering.
            return Show(strMessage, (MessageBoxButtons)(int)buttons);
        }

        private bool Show(string strMessage, MessageBoxButtons buttons)
        {
            m_lblMessage.Text = strMessage;
            m_pnlButtons.Controls.Clear();
            bool yes = buttons == MessageBoxButtons.YesNo || buttons == MessageBoxButtons.YesNoCancel;
            bool cancel = buttons == MessageBoxButtons.OKCancel || buttons == MessageBoxButtons.YesNoCancel;
            // Added right to left: the accepting button ends up first.
            CancelButton = cancel ? AddButton("cancel", DialogResult.Cancel) : null;
            if (yes)
            {
                Button no = AddButton("no", DialogResult.No);
                CancelButton = CancelButton ?? no;
            }
            AcceptButton = yes ? AddButton("yes", DialogResult.Yes) : AddButton("ok", DialogResult.OK);
            CancelButton = CancelButton ?? AcceptButton;
            DialogResult result = ShowDialog();
            return result == DialogResult.OK || result == DialogResult.Yes;
        }

        private Button AddButton(string strKey, DialogResult result)
        {
            Button button = new Button { Text = Mui.GetString(strKey), DialogResult = result, AutoSize = true };
            m_pnlButtons.Controls.Add(button);
            return button;
        }
    }
}
