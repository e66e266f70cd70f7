using System;
using System.Runtime.InteropServices;
using System.Windows.Forms;
using NLog;

namespace SyraRia.TBAUtilities
{
    /// <summary>Session changes (the WTS_* codes of WM_WTSSESSION_CHANGE) and the power events the program follows.</summary>
    public enum WindowsSessionChangeMessages
    {
        WTS_CONSOLE_CONNECT = 0x1,
        WTS_CONSOLE_DISCONNECT = 0x2,
        WTS_REMOTE_CONNECT = 0x3,
        WTS_REMOTE_DISCONNECT = 0x4,
        WTS_SESSION_LOGON = 0x5,
        WTS_SESSION_LOGOFF = 0x6,
        WTS_SESSION_LOCK = 0x7,
        WTS_SESSION_UNLOCK = 0x8,
        MY_WM_PBT_RESUMEAUTOMATIC = 0x112,
        MY_WM_POWERBROADCAST_POWERSTATUSCHANGE = 0x10A
    }

    public delegate void WindowsSessionMessageDelegate(WindowsSessionChangeMessages msg, long data);

    /// <summary>
    /// A hidden window receiving session-change and power notifications; they are raised on the
    /// thread that created it (the UI thread). Where the OS has no session notifications (e.g.
    /// Mono on Linux) nothing is raised.
    /// </summary>
    public class WindowsSessionMessageHandler : NativeWindow
    {
        private static Logger m_Logger = LogManager.GetCurrentClassLogger();

        private const int WM_WTSSESSION_CHANGE = 0x02B1;
        private const int WM_POWERBROADCAST = 0x0218;
        private const int PBT_APMPOWERSTATUSCHANGE = 0x000A;
        private const int PBT_APMRESUMEAUTOMATIC = 0x0012;
        private const int NOTIFY_FOR_THIS_SESSION = 0;

        [DllImport("wtsapi32.dll", SetLastError = true)]
        private static extern bool WTSRegisterSessionNotification(IntPtr hWnd, int flags);

        public event WindowsSessionMessageDelegate WindowsSessionMessageRecieved;

        public WindowsSessionMessageHandler()
        {
            // A top-level window (not message-only), since WM_POWERBROADCAST is broadcast to
            // top-level windows only; without WS_VISIBLE it stays hidden. (Mono needs a caption.)
            CreateHandle(new CreateParams { Caption = GetType().Name });
            try
            {
                if (!WTSRegisterSessionNotification(Handle, NOTIFY_FOR_THIS_SESSION))
                    m_Logger.Error("WTSRegisterSessionNotification failed, error " + Marshal.GetLastWin32Error());
            }
            catch (Exception e)
            {
                if (!(e is DllNotFoundException || e is EntryPointNotFoundException))
                    throw;
                m_Logger.Warn("No session notifications on this OS: " + e.Message);
            }
        }

        protected override void WndProc(ref Message m)
        {
            if (m.Msg == WM_WTSSESSION_CHANGE)
                Raise((WindowsSessionChangeMessages)m.WParam.ToInt32(), m.LParam.ToInt64());
            else if (m.Msg == WM_POWERBROADCAST && m.WParam.ToInt32() == PBT_APMRESUMEAUTOMATIC)
                Raise(WindowsSessionChangeMessages.MY_WM_PBT_RESUMEAUTOMATIC, m.LParam.ToInt64());
            else if (m.Msg == WM_POWERBROADCAST && m.WParam.ToInt32() == PBT_APMPOWERSTATUSCHANGE)
                Raise(WindowsSessionChangeMessages.MY_WM_POWERBROADCAST_POWERSTATUSCHANGE, m.LParam.ToInt64());
            base.WndProc(ref m);
        }

        private void Raise(WindowsSessionChangeMessages msg, long data)
        {
            WindowsSessionMessageDelegate handler = WindowsSessionMessageRecieved;
            if (handler != null)
                handler(msg, data);
        }
    }
}
