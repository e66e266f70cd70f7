/*
 * Tests the quick-launch helpers: resolving shortcuts against shell link files built in memory,
 * opening websites through a recorder set as BROWSER, and the message box's return value for each
 * button choice. All files are written into the folder from TouchControlData.Folder().
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using SyraRia.SharedResources;
using Xunit;

namespace SyraRia.Tests
{
    [Collection("env")]
    public class SharedResourcesTests
    {
        private readonly string m_strDir = TouchControlData.Folder();

        /// <summary>A Shell Link: header with an (empty) LinkTargetIDList and an ANSI LinkInfo whose LocalBasePath is the target.</summary>
        private static byte[] ShellLink(string target)
        {
            byte[] basePath = Encoding.UTF8.GetBytes(target + "\0"), volume = new byte[] { 0x11, 0, 0, 0, 3, 0, 0, 0, 1, 2, 3, 4, 0x10, 0, 0, 0, 0 };
            // LinkInfo is its 0x1C-byte header, the volume block, the path with its terminator and
            // one more zero byte for an empty suffix; for target "/a" that is 28 + 17 + 3 + 1 = 49
            // bytes.
            int linkInfoSize = 0x1C + volume.Length + basePath.Length + 1;
            List<byte> link = new List<byte>();
            link.AddRange(BitConverter.GetBytes(0x4C));
            link.AddRange(new Guid("00021401-0000-0000-C000-000000000046").ToByteArray());
            link.AddRange(BitConverter.GetBytes(0x3));
            // Zero-fills the rest of the 0x4C-byte header after size, class ID and flags.
            link.AddRange(new byte[0x4C - link.Count]);
            // A LinkTargetIDList of size 2 holding only its two-byte zero terminator.
            link.AddRange(new byte[] { 2, 0, 0, 0 });
            // LinkInfo fields in order: size, header size, flags, volume offset, base path offset,
            // no network part, and a suffix offset that points at the final zero byte.
            foreach (int field in new[] { linkInfoSize, 0x1C, 1, 0x1C, 0x1C + volume.Length, 0, linkInfoSize - 1 })
                link.AddRange(BitConverter.GetBytes(field));
            link.AddRange(volume);
            link.AddRange(basePath);
            link.Add(0);
            // Four zero bytes end the file's extra data.
            link.AddRange(new byte[4]);
            return link.ToArray();
        }

        [Fact]
        public void ShortcutsResolveToTheirTargetAndMissingTargetsAreReported()
        {
            CQuickLaunchUtilities utilities = new CQuickLaunchUtilities();
            string program = Path.Combine(m_strDir, "program.exe"), gone = Path.Combine(m_strDir, "gone.exe");
            File.WriteAllText(program, "");
            File.WriteAllBytes(Path.Combine(m_strDir, "program.lnk"), ShellLink(program));
            File.WriteAllBytes(Path.Combine(m_strDir, "gone.lnk"), ShellLink(gone));
            string target = "";
            // Start values that the first call must overwrite, since the same variables carry
            // every call's result.
            bool missing = true;

            // A path that is not a shortcut comes back as itself and is not reported missing.
            utilities.ResolveShortcut(program, ref target, ref missing);
            Assert.Equal(Tuple.Create(program, false), Tuple.Create(target, missing));
            utilities.ResolveShortcut(Path.Combine(m_strDir, "program.lnk"), ref target, ref missing);
            Assert.Equal(Tuple.Create(program, false), Tuple.Create(target, missing));
            utilities.ResolveShortcut(Path.Combine(m_strDir, "gone.lnk"), ref target, ref missing);
            Assert.Equal(Tuple.Create(gone, true), Tuple.Create(target, missing));
            // A missing plain path is also reported missing.
            utilities.ResolveShortcut(gone, ref target, ref missing);
            Assert.Equal(Tuple.Create(gone, true), Tuple.Create(target, missing));
        }

        [Fact]
        public void WebsitesOpenInTheUsersBrowser()
        {
            string record = Path.Combine(m_strDir, "opened.txt");
            Environment.SetEnvironmentVariable("BROWSER", TouchControlData.Recorder(Path.Combine(m_strDir, "browser.sh"), record));
            try
            {
                new CQuickLaunchUtilities().LaunchWebsite(new List<string> { "https://www.example.com/a?b=1&c=2", "www.example.org" });
                // Launching may finish after LaunchWebsite returns, so the test waits up to 10 s
                // for both record lines.
                Sensor.WaitFor(() => TouchControlData.Lines(record).Length >= 2, 10);
                Assert.Equal(new[] { "http://www.example.org", "https://www.example.com/a?b=1&c=2" }, TouchControlData.Lines(record).Select(l => l.Split('|')[2]).OrderBy(s => s).ToArray());
            }
            finally
            {
                Environment.SetEnvironmentVariable("BROWSER", null);
            }
        }

        /// <summary>Shows a box and, once it is up, clicks its accepting (OK/Yes) or its other button.</summary>
        private static bool Answer(SyraRiaMessageBox.ButtonMode mode, bool accept)
        {
            SyraRiaMessageBox box = new SyraRiaMessageBox("title-info-text", MessageBoxType.Information);
            // Clicking once the box is shown ends its modal loop, so ShowMyDialog returns.
            box.Shown += (sender, e) => (accept ? box.AcceptButton : box.CancelButton).PerformClick();
            bool result = box.ShowMyDialog("489", (int)mode);
            box.Close();
            return result;
        }

        [Fact]
        public void MessageBoxIsTrueForOkOrYesOnly()
        {
            Assert.True(Answer(SyraRiaMessageBox.ButtonMode.MODE_OK, true));
            Assert.True(Answer(SyraRiaMessageBox.ButtonMode.MODE_YESNO, true));
            Assert.False(Answer(SyraRiaMessageBox.ButtonMode.MODE_YESNO, false));
        }
    }
}
