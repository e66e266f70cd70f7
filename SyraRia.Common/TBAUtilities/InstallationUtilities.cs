/*
 * Reads installation settings from CRegistryServices.ProductKey under HKLM. GetCustomID turns the
 * CustomID value into an edition number, and the CDBUtilities singleton's GetInstallDirPath gives
 * the install folder. Both read through CRegistryServices, log any exception it throws and fall
 * back to a default.
 */
using System;
using System.IO;
using NLog;

namespace SyraRia.TBAUtilities
{
    /// <summary>Custom editions of the product (the registry value CustomID).</summary>
    public enum customEdition
    {
        CUSTOM_DEFAULT = 0,
        CUSTOM_TORRITIX = 1
    }

    public static class CustomId
    {
        public const int TORRITIX_INC = 1;
    }

    public static class InstallationUtilities
    {
        private static Logger m_Logger = LogManager.GetCurrentClassLogger();

        /// <summary>The edition this installation is for: CustomID under HKLM\Software\SyraRia, 0 when absent.</summary>
        public static int GetCustomID()
        {
            try
            {
                int id;
                string value = new CRegistryServices().GetValue((int)CRegistryServices.REGHIVES.HKLM, CRegistryServices.ProductKey, "CustomID");
                // A missing value comes back as null, which TryParse rejects, so absent, empty or
                // non-numeric text all give 0; "1" gives 1, CUSTOM_TORRITIX.
                return int.TryParse(value, out id) ? id : (int)customEdition.CUSTOM_DEFAULT;
            }
            catch (Exception e)
            {
                m_Logger.Error("GetCustomID(): " + e.Message);
                return (int)customEdition.CUSTOM_DEFAULT;
            }
        }
    }

    public class CDBUtilities
    {
        private static Logger m_Logger = LogManager.GetCurrentClassLogger();
        /// <summary>
        /// Created once when the class is initialized; GetInstance returns this same object every
        /// time.
        /// </summary>
        private static readonly CDBUtilities m_Instance = new CDBUtilities();

        public static CDBUtilities GetInstance()
        {
            return m_Instance;
        }

        /// <summary>
        /// The install folder, always ending with a separator: InstallDir under
        /// HKLM\Software\SyraRia, else the running program's folder.
        /// </summary>
        public void GetInstallDirPath(ref string strPath)
        {
            string dir = null;
            try
            {
                dir = new CRegistryServices().GetValue((int)CRegistryServices.REGHIVES.HKLM, CRegistryServices.ProductKey, "InstallDir");
            }
            catch (Exception e)
            {
                m_Logger.Error("GetInstallDirPath(): " + e.Message);
            }
            if (string.IsNullOrEmpty(dir))
                dir = AppDomain.CurrentDomain.BaseDirectory;
            // Either separator counts, so a path that already ends in a backslash or a slash gets
            // no second one. For example, C:\App becomes C:\App\ on Windows.
            if (!dir.EndsWith("\\") && !dir.EndsWith("/"))
                dir += Path.DirectorySeparatorChar;
            strPath = dir;
        }
    }
}
