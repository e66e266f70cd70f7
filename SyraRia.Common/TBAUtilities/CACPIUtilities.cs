/*
 * Performs power and session actions for an eACPIType through Windows API calls. StartACPI checks
 * the platform and picks one native call per action. For shutdown, restart and suspend it first
 * runs EnableShutdownPrivilege, which enables the shutdown privilege on the process token. A
 * failed native call is logged with the last Win32 error rather than thrown. On any platform other
 * than Win32NT nothing is attempted and only a warning is logged.
 */
using System;
using System.Runtime.InteropServices;
using NLog;

namespace SyraRia.TBAUtilities
{
    /// <summary>Power and session actions a quick-launch Desktop item can carry.</summary>
    public enum eACPIType
    {
        _Undefined = 0,
        _Lock,
        _LogOff,
        _ShutDown,
        _Restart,
        _Sleep,
        _Hibernate
    }

    public class CACPIUtilities
    {
        private static Logger m_Logger = LogManager.GetCurrentClassLogger();

        private const uint EWX_LOGOFF = 0x0, EWX_SHUTDOWN = 0x1, EWX_REBOOT = 0x2, EWX_POWEROFF = 0x8;
        private const uint TOKEN_ADJUST_PRIVILEGES = 0x20, TOKEN_QUERY = 0x8, SE_PRIVILEGE_ENABLED = 0x2;

        /// <summary>
        /// Pack = 1 places the count, the 64-bit LUID and the attributes back to back (4 + 8 + 4 =
        /// 16 bytes), as the single-privilege structure AdjustTokenPrivileges reads by reference.
        /// </summary>
        [StructLayout(LayoutKind.Sequential, Pack = 1)]
        private struct TokenPrivilege
        {
            public int Count;
            public long Luid;
            public uint Attributes;
        }

        /// <summary>
        /// SetLastError = true keeps the native error code, so Marshal.GetLastWin32Error at the end
        /// of StartACPI can report why the call failed.
        /// </summary>
        [DllImport("user32.dll", SetLastError = true)]
        private static extern bool LockWorkStation();

        [DllImport("user32.dll", SetLastError = true)]
        private static extern bool ExitWindowsEx(uint flags, uint reason);

        [DllImport("powrprof.dll", SetLastError = true)]
        private static extern bool SetSuspendState(bool hibernate, bool forceCritical, bool disableWakeEvent);

        [DllImport("kernel32.dll")]
        private static extern IntPtr GetCurrentProcess();

        [DllImport("advapi32.dll", SetLastError = true)]
        private static extern bool OpenProcessToken(IntPtr process, uint access, out IntPtr token);

        [DllImport("advapi32.dll", SetLastError = true)]
        private static extern bool LookupPrivilegeValue(string system, string name, out long luid);

        [DllImport("advapi32.dll", SetLastError = true)]
        private static extern bool AdjustTokenPrivileges(IntPtr token, bool disableAll, ref TokenPrivilege state, int length, IntPtr previous, IntPtr returnLength);

        [DllImport("kernel32.dll")]
        private static extern bool CloseHandle(IntPtr handle);

        /// <summary>Locks, logs off, shuts down, restarts, suspends or hibernates Windows; elsewhere only logs.</summary>
        public void StartACPI(eACPIType type)
        {
            if (Environment.OSVersion.Platform != PlatformID.Win32NT)
            {
                m_Logger.Warn("StartACPI(" + type + "): not supported on " + Environment.OSVersion);
                return;
            }
            // Starts true so that a value with no case, such as _Undefined, does nothing and is
            // not logged as a failure.
            bool done = true;
            switch (type)
            {
                case eACPIType._Lock:
                    done = LockWorkStation();
                    break;
                case eACPIType._LogOff:
                    done = ExitWindowsEx(EWX_LOGOFF, 0);
                    break;
                case eACPIType._ShutDown:
                    EnableShutdownPrivilege();
                    // 0x1 | 0x8 = 0x9 asks to shut down and also switch the power off.
                    done = ExitWindowsEx(EWX_SHUTDOWN | EWX_POWEROFF, 0);
                    break;
                case eACPIType._Restart:
                    EnableShutdownPrivilege();
                    done = ExitWindowsEx(EWX_REBOOT, 0);
                    break;
                case eACPIType._Sleep:
                case eACPIType._Hibernate:
                    EnableShutdownPrivilege();
                    // One call serves both actions: the first argument is true only for
                    // _Hibernate, and forceCritical and disableWakeEvent are passed as false.
                    done = SetSuspendState(type == eACPIType._Hibernate, false, false);
                    break;
            }
            // The error is read after the action call, so it belongs to that call; failures inside
            // EnableShutdownPrivilege are not logged on their own.
            if (!done)
                m_Logger.Error("StartACPI(" + type + ") failed, error " + Marshal.GetLastWin32Error());
        }

        /// <summary>Shutting down, restarting and suspending need SeShutdownPrivilege enabled on the process token.</summary>
        private static void EnableShutdownPrivilege()
        {
            IntPtr token;
            // If the token cannot be opened, the privilege is left as it was and the action call
            // that follows runs anyway.
            if (!OpenProcessToken(GetCurrentProcess(), TOKEN_ADJUST_PRIVILEGES | TOKEN_QUERY, out token))
                return;
            TokenPrivilege state = new TokenPrivilege { Count = 1, Attributes = SE_PRIVILEGE_ENABLED };
            // The LUID is written straight into the struct; a length of 0 with null pointers asks
            // for no copy of the previous privilege state.
            if (LookupPrivilegeValue(null, "SeShutdownPrivilege", out state.Luid))
                AdjustTokenPrivileges(token, false, ref state, 0, IntPtr.Zero, IntPtr.Zero);
            // Reached whenever the token was opened, whether or not the lookup or the adjustment
            // succeeded.
            CloseHandle(token);
        }
    }
}
