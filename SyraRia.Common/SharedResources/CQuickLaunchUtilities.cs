using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Text;
using NLog;

namespace SyraRia.SharedResources
{
    public class CQuickLaunchUtilities
    {
        private static Logger m_Logger = LogManager.GetCurrentClassLogger();

        /// <summary>
        /// Opens every site in the user's browser: the shell on Windows, elsewhere the command in
        /// the BROWSER environment variable, else xdg-open, once per site; "http://" is put before
        /// an address without a scheme.
        /// </summary>
        public void LaunchWebsite(List<string> sites)
        {
            bool windows = Environment.OSVersion.Platform == PlatformID.Win32NT;
            string opener = Environment.GetEnvironmentVariable("BROWSER");
            if (string.IsNullOrEmpty(opener))
                opener = "xdg-open";
            foreach (string address in sites)
            {
                // An address without a scheme is a web address, as the manager's own links treat it.
                string site = address.Contains("://") ? address : "http://" + address;
                try
                {
                    if (windows)
                        Process.Start(site);
                    else
                        Process.Start(new ProcessStartInfo(opener, "\"" + site.Replace("\"", "%22") + "\"") { UseShellExecute = false });
                }
                catch (Exception e)
                {
                    m_Logger.Error("LaunchWebsite(" + site + "): " + e.Message);
                }
            }
        }

        /// <summary>
        /// The program a path stands for: a .lnk's local target read from the Shell Link file (a
        /// link without one stands for itself), any other path itself. bMissing is true when that
        /// target does not exist (strTarget then names it).
        /// </summary>
        public void ResolveShortcut(string strPath, ref string strTarget, ref bool bMissing)
        {
            strTarget = strPath;
            try
            {
                if (strPath.EndsWith(".lnk", StringComparison.OrdinalIgnoreCase) && File.Exists(strPath))
                    strTarget = ReadLinkTarget(File.ReadAllBytes(strPath)) ?? strPath;
            }
            catch (Exception e)
            {
                m_Logger.Error("ResolveShortcut(" + strPath + "): " + e.Message);
            }
            bMissing = !(File.Exists(strTarget) || Directory.Exists(strTarget));
        }

        /// <summary>
        /// The local target of a Shell Link ([MS-SHLLINK]): the 76-byte header, the LinkTargetIDList
        /// skipped, then LinkInfo's LocalBasePath and CommonPathSuffix (Unicode when present).
        /// Null when the link has no local path.
        /// </summary>
        private static string ReadLinkTarget(byte[] data)
        {
            const int HasLinkTargetIDList = 0x1, HasLinkInfo = 0x2, VolumeIDAndLocalBasePath = 0x1;
            if (data.Length < 0x4C || BitConverter.ToInt32(data, 0) != 0x4C)
                return null;
            int flags = BitConverter.ToInt32(data, 0x14);
            int pos = 0x4C;
            if ((flags & HasLinkTargetIDList) != 0)
                pos += 2 + BitConverter.ToUInt16(data, pos);
            if ((flags & HasLinkInfo) == 0 || (BitConverter.ToInt32(data, pos + 8) & VolumeIDAndLocalBasePath) == 0)
                return null;
            int headerSize = BitConverter.ToInt32(data, pos + 4);
            if (headerSize >= 0x24)
                return ReadString(data, pos + BitConverter.ToInt32(data, pos + 0x1C), true) + ReadString(data, pos + BitConverter.ToInt32(data, pos + 0x20), true);
            return ReadString(data, pos + BitConverter.ToInt32(data, pos + 0x10), false) + ReadString(data, pos + BitConverter.ToInt32(data, pos + 0x18), false);
        }

        private static string ReadString(byte[] data, int start, bool unicode)
        {
            int width = unicode ? 2 : 1, end = start;
            while (end + width <= data.Length && (data[end] != 0 || (unicode && data[end + 1] != 0)))
                end += width;
            return (unicode ? Encoding.Unicode : Encoding.Default).GetString(data, start, end - start);
        }
    }
}
