/*
 * Finds the user logged on in this program's session and checks OS accounts. GetSessionUser asks
 * Terminal Services for the current session's user and domain through QuerySession, which frees
 * each native buffer. It falls back to the process's own user when no name comes back or the
 * platform is not Windows. CheckUserExist resolves a name to a security identifier on Windows and
 * scans /etc/passwd elsewhere. IsSameUser compares accounts ignoring case, and GetCurrentUserGroup
 * reports administrator membership.
 */
using System;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;
using System.Security.Principal;
using NLog;

namespace SyraRia.TBAUtilities
{
    /// <summary>The logged-on user of this program's session and the OS accounts.</summary>
    public class CLoginUserUtilities
    {
        private static Logger m_Logger = LogManager.GetCurrentClassLogger();

        /// <summary>
        /// -1 together with a null server handle (IntPtr.Zero) selects the session of the calling
        /// process on the local machine.
        /// </summary>
        private const int WTS_CURRENT_SESSION = -1;
        private const int WTSUserName = 5;
        private const int WTSDomainName = 7;

        [DllImport("wtsapi32.dll", SetLastError = true)]
        private static extern bool WTSQuerySessionInformation(IntPtr hServer, int sessionId, int infoClass, out IntPtr buffer, out int bytes);

        [DllImport("wtsapi32.dll")]
        private static extern void WTSFreeMemory(IntPtr memory);

        private static bool IsWindows
        {
            get { return Environment.OSVersion.Platform == PlatformID.Win32NT; }
        }

        /// <summary>Whether two (name, domain) pairs name one account: the stores key users so, ignoring case.</summary>
        internal static bool IsSameUser(string strUserName, string strDomainName, string strOtherUserName, string strOtherDomainName)
        {
            // Both parts must match. A null equals only null, so a null domain never matches a
            // named one.
            return string.Equals(strUserName, strOtherUserName, StringComparison.OrdinalIgnoreCase)
                && string.Equals(strDomainName, strOtherDomainName, StringComparison.OrdinalIgnoreCase);
        }

        /// <summary>The user and domain of this session; the process user where the OS cannot say.</summary>
        public void GetSessionUser(ref string strUserName, ref string strDomainName)
        {
            string user = null, domain = null;
            if (IsWindows)
            {
                try
                {
                    user = QuerySession(WTSUserName);
                    domain = QuerySession(WTSDomainName);
                }
                catch (Exception e)
                {
                    m_Logger.Error("GetSessionUser(): " + e.Message);
                }
            }
            // Empty covers both a failed query (null) and an empty name. The domain is replaced
            // together with the user, so the pair always comes from one source.
            if (string.IsNullOrEmpty(user))
            {
                user = Environment.UserName;
                domain = Environment.UserDomainName;
            }
            strUserName = user;
            strDomainName = domain;
        }

        private static string QuerySession(int infoClass)
        {
            IntPtr buffer;
            int bytes;
            if (!WTSQuerySessionInformation(IntPtr.Zero, WTS_CURRENT_SESSION, infoClass, out buffer, out bytes))
                return null;
            try
            {
                return Marshal.PtrToStringAuto(buffer);
            }
            finally
            {
                // The finally block frees the buffer allocated by WTSQuerySessionInformation even
                // if reading it throws.
                WTSFreeMemory(buffer);
            }
        }

        /// <summary>Whether the OS account exists (elsewhere than Windows: the host's user list, by name).</summary>
        public bool CheckUserExist(string strUserName, string strDomainName)
        {
            if (string.IsNullOrEmpty(strUserName))
                return false;
            if (!IsWindows)
                return File.ReadAllLines("/etc/passwd").Any(line => line.Split(':')[0] == strUserName);
            try
            {
                // Translate throws IdentityNotMappedException when the account cannot be resolved.
                // Only that exception turns into false; any other exception reaches the caller.
                new NTAccount(strDomainName, strUserName).Translate(typeof(SecurityIdentifier));
                return true;
            }
            catch (IdentityNotMappedException)
            {
                return false;
            }
        }

        /// <summary>"Administrator" when this process runs as an administrator, else "User".</summary>
        public string GetCurrentUserGroup()
        {
            // The role is checked on the current process's identity, which is disposed once the
            // answer is known.
            using (WindowsIdentity identity = WindowsIdentity.GetCurrent())
                return new WindowsPrincipal(identity).IsInRole(WindowsBuiltInRole.Administrator) ? "Administrator" : "User";
        }
    }
}
