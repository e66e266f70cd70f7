using System;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;
using System.Runtime.InteropServices;
using System.Threading;

namespace SyraRia.TouchControl
{
    /// <summary>
    /// Structure for Touch Control Transaction Event.
    /// </summary>
    public struct sTouchControlTransactionEvent
    {
        /// <summary>
        /// touchcontrol transaction result.
        /// </summary>
        public eTouchControlTransactionIdentifiedResult TransactionResult;
        /// <summary>
        /// Finger ID.
        /// </summary>
        public int FingerID;

        /// <summary>
        /// return eTouchControlTransactionIdentifiedResult.
        /// </summary>
        /// <returns>TouchControlTransactionIdentifiedResult</returns>
        public override string ToString()
        {
            // An enum converts to its member name, so this prints, for example,
            // "TOUCHCONTROLTRANSACTION_IDENTIFIED_CURRENTUSER : 2".
            return TransactionResult + " : " + FingerID;
        }
    }

    /// <summary>
    /// Form class for IdentifyUser notification of WM_HOTKEY events.
    /// </summary>
    public class TouchControlHiddenForm : Form
    {
        /// <summary>
        /// WM_HOTKEY is sent when a key combination registered with RegHotkey is pressed. WPARAM contains the HotKey 
        /// ID. LPARAM is a constant built from the VKCode and MODTAGS through the macro MAKELPARAM.
        /// </summary>
        public const int WM_HOTKEY = 0x0312;
        /// <summary>
        /// WM_CREATE is sent when a window is created.
        /// </summary>
        public const int WM_CREATE = 0x0001;
        /// <summary>
        /// WM_DESTROY is sent when a window is destroyed.
        /// </summary>
        public const int WM_DESTROY = 0x0002;

        /// <summary>
        /// Signalled when a WM_HOTKEY message has been received.
        /// </summary>
        private static ManualResetEvent m_EventHotkeyReceived;

        /// <summary>
        /// Windows API call to return last error.
        /// </summary>
        /// <returns>Last error</returns>
        [DllImport("kernel32.dll")]
        public static extern UInt32 GetLastError();

        /// <summary>
        /// Windows API call to set last error.
        /// </summary>
        /// <param name="errcode">Error count</param>
        /// <returns>Last error</returns>
        [DllImport("kernel32.dll")]
        public static extern UInt32 SetLastError(UInt32 errcode);

        /// <summary>
        /// Register for WM_HOTKEY events.
        /// </summary>
        /// <param name="hwnd">Handle to window requesting notification</param>
        /// <returns>Returns TRUE if successful</returns>
        [DllImport("SyraRia.EnumWindowsUsers.dll")]
        public static extern UInt32 RegHotkey(IntPtr hwnd);

        /// <summary>
        /// Trigger WM_HOTKEY event.
        /// </summary>
        /// <returns>Returns TRUE if successful</returns>
        [DllImport("SyraRia.EnumWindowsUsers.dll")]
        public static extern UInt32 TriggerHotKey();

        /// <summary>
        /// Unregister for WM_HOTKEY events.
        /// </summary>
        /// <param name="hwnd">Handle to window requesting notification</param>
        /// <returns>Returns TRUE if successful</returns>
        [DllImport("SyraRia.EnumWindowsUsers.dll")]
        public static extern UInt32 UnregHotkey(IntPtr hwnd);

        /// <summary>
        /// Windows API to bring window to foreground.
        /// </summary>
        /// <param name="hwnd">Handle to window to make foreground</param>
        /// <returns>TRUE if successful</returns>
        [DllImport("user32.dll")]
        public static extern int SetForegroundWindow(IntPtr hwnd);

        /// <summary>
        /// Constructor
        /// </summary>
        public TouchControlHiddenForm()
        {
            m_hWndMain = System.IntPtr.Zero;
            InitializeComponent();
            // The event is created signalled, so a wait before any MakeForeground call returns at
            // once. The event and the main window handle are static, so every instance of this
            // form shares them.
            m_EventHotkeyReceived = new ManualResetEvent(true);
        }

        /// <summary>
        /// Intercept Alt+F4 keydown events.
        /// </summary>
        /// <param name="sender">Object that sent the event</param>
        /// <param name="e">Keyboard event arguments</param>
        private void Form_KeyDown(object sender, KeyEventArgs e)
        {
            if (e.Alt && e.KeyCode == Keys.F4)
            {
                e.Handled = true;
                KeyPreview = true;
            }
        }

        /// <summary>
        /// Request TouchControl WM_HOTKEY event to get UI to come to foreground.
        /// </summary>
        public void MakeForeground()
        {
            // The event is reset before triggering, so the wait ends only on a WM_HOTKEY that
            // arrives after this call, not on an earlier one.
            m_EventHotkeyReceived.Reset();
            TriggerHotKey();
            // The wait's result is ignored. After 10 seconds the method returns whether or not the
            // window came forward.
            m_EventHotkeyReceived.WaitOne(10000, false);    //Will wait a maximum of 10 seconds for the event
        }

        /// <summary>
        /// Override the WndProc interface to intercept WM_HOTKEY messages.
        /// </summary>
        /// <param name="m">Window message</param>
        protected override void WndProc(ref Message m)
        {
            //Listen for operating system messages.
            switch (m.Msg)
            {
                //Initial creation
                case WM_CREATE:
                    // Only the first handle is kept. WM_DESTROY clears it, so a handle created
                    // later is stored and registered again.
                    if (m_hWndMain == System.IntPtr.Zero)
                    {
                        m_hWndMain = m.HWnd;
                    }
                    //Register for WM_HOTKEY messages
                    RegHotkey(m_hWndMain);
                    break;

                //WM_HOTKEY message?
                case WM_HOTKEY:
                    //Bring main UI to foreground

                    if (SetForegroundWindow(m_hWndMain) == 0)
                    {
                        GetLastError();
                    }
                    // The event is signalled even when SetForegroundWindow fails, so
                    // MakeForeground does not sit out its whole timeout.
                    m_EventHotkeyReceived.Set();

                    break;

                //Destroy window
                case WM_DESTROY:
                    UnregHotkey(m_hWndMain);
                    m_hWndMain = System.IntPtr.Zero;
                    break;

                default:
                    break;
            }
            //Continue processing message in the parent class
            base.WndProc(ref m);
        }


        /// <summary>
        /// Handle parent release of resources.
        /// </summary>
        /// <param name="disposing">Indicates whether resources have been released yet</param>
        protected override void Dispose(bool disposing)
        {
            if (disposing && null != components)
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        /// <summary>
        /// Required for Windows Form Designer support
        /// </summary>
        private void InitializeComponent()
        {
            this.SuspendLayout();

            this.StartPosition = System.Windows.Forms.FormStartPosition.Manual;
            this.Location = new System.Drawing.Point(-100, 10);
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 12F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(10, 1);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedToolWindow;
            this.TopMost = true;
            this.Name = "TouchControlHiddenForm";
            this.Opacity = 0;
            this.Visible = false;
            this.ShowIcon = false;
            this.ShowInTaskbar = false;
            this.ResumeLayout(false);
            this.PerformLayout();
            this.KeyDown += new KeyEventHandler(Form_KeyDown);        
        }

        /// <summary>
        /// IDisposable variables.
        /// </summary>
        private System.ComponentModel.IContainer components;
        /// <summary>
        /// Handle to main window.
        /// </summary>
        static private IntPtr m_hWndMain = System.IntPtr.Zero;
    }
}
