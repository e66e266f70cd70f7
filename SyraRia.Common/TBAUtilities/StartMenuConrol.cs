/*
 * Creates or deletes a Start-menu entry that launches the running program's assembly file. The one
 * method works out the entry folder and file name from the platform, then either deletes the entry
 * or writes it. On Windows it writes a .lnk through the WScript.Shell COM object, and elsewhere it
 * writes a plain .desktop text file. Both paths end with a trace log line.
 */
using System;
using System.IO;
using System.Reflection;
using NLog;

namespace SyraRia.TBAUtilities
{
    /// <summary>
    /// The running program's Start-menu entry: a shortcut in the user's Start Menu\Programs on
    /// Windows, a desktop entry in $XDG_DATA_HOME/applications (default ~/.local/share) elsewhere.
    /// </summary>
    public class StartMenuConrol
    {
        private static Logger m_Logger = LogManager.GetCurrentClassLogger();

        /// <summary>Adds (true) or removes (false) the entry.</summary>
        public void UpdatedateStartMenu(bool bAdd)
        {
            // GetEntryAssembly can return null when called from unmanaged code, so the executing
            // assembly is the fallback.
            string program = (Assembly.GetEntryAssembly() ?? Assembly.GetExecutingAssembly()).Location;
            // For example, "C:\App\SyraRia.exe" gives "SyraRia", so the entry becomes SyraRia.lnk.
            string name = Path.GetFileNameWithoutExtension(program);
            // Only Win32NT counts as Windows; every other platform uses the XDG applications
            // folder.
            bool windows = Environment.OSVersion.Platform == PlatformID.Win32NT;
            string folder;
            if (windows)
                folder = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.StartMenu), "Programs");
            else
                folder = Path.Combine(Environment.GetEnvironmentVariable("XDG_DATA_HOME")
                    ?? Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.UserProfile), ".local/share"), "applications");
            string entry = Path.Combine(folder, name + (windows ? ".lnk" : ".desktop"));
            if (!bAdd)
            {
                // A missing entry is no error, and the removal is logged either way.
                if (File.Exists(entry))
                    File.Delete(entry);
                m_Logger.Trace("Start-menu entry removed: " + entry);
                return;
            }
            // CreateDirectory does nothing when the folder already exists.
            Directory.CreateDirectory(folder);
            if (windows)
            {
                // The Windows Script Host's shell object writes .lnk files.
                Type shellType = Type.GetTypeFromProgID("WScript.Shell");
                object shell = Activator.CreateInstance(shellType);
                // The COM calls use late binding through InvokeMember, so no interop types are
                // needed; the properties must be set before Save.
                object link = shellType.InvokeMember("CreateShortcut", BindingFlags.InvokeMethod, null, shell, new object[] { entry });
                link.GetType().InvokeMember("TargetPath", BindingFlags.SetProperty, null, link, new object[] { program });
                link.GetType().InvokeMember("WorkingDirectory", BindingFlags.SetProperty, null, link, new object[] { Path.GetDirectoryName(program) });
                link.GetType().InvokeMember("Save", BindingFlags.InvokeMethod, null, link, null);
            }
            else
            {
                // Under Mono the assembly is started through the mono runtime, and the path is
                // quoted in case it contains spaces.
                string exec = (Type.GetType("Mono.Runtime") != null ? "mono " : "") + "\"" + program + "\"";
                File.WriteAllText(entry, "[Desktop Entry]\nType=Application\nName=" + name + "\nExec=" + exec + "\nPath=" + Path.GetDirectoryName(program) + "\n");
            }
            m_Logger.Trace("Start-menu entry written: " + entry);
        }
    }
}
