/*
 * Covers a set of utilities: string lookups and how they are applied to objects, registry-backed
 * product settings and their defaults, random strings, website address trimming, and session user
 * lookup. It also covers the handling of session and power window messages and start-menu entries.
 * Tests that change the environment or registry restore it in finally blocks.
 */
using System;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using SyraRia.TBAUtilities;
using Xunit;

namespace SyraRia.Tests
{
    /// <summary>In "env": the settings test changes HKLM\Software\SyraRia, which other classes' code reads.</summary>
    [Collection("env")]
    public class TBAUtilitiesTests
    {
        /// <summary>
        /// Plain types without a UI. Mui.SetString is expected to put the string on Text or Header
        /// when present, and on Content only when neither is.
        /// </summary>
        private class TextElement { public string Text { get; set; } public object Content { get; set; } }
        private class HeaderedElement { public object Header { get; set; } public object Content { get; set; } }
        private class ContentElement { public object Content { get; set; } }

        [Fact]
        public void MuiStringsAreTheirIdsAndGoOnTextHeaderOrContent()
        {
            // Lookups return the id itself as text, for numbers and for string keys alike.
            Assert.Equal("663", Mui.GetString(663));
            Assert.Equal("info-select-sensor", Mui.GetString("info-select-sensor"));
            // Every value of both string enums must give a different string, so two members
            // sharing a value fail here.
            string[] named = Enum.GetValues(typeof(Mui.Str)).Cast<int>().Concat(Enum.GetValues(typeof(UString)).Cast<int>()).Select(Mui.GetString).ToArray();
            Assert.Equal(named.Length, named.Distinct().Count());

            TextElement text = new TextElement();
            HeaderedElement headered = new HeaderedElement();
            ContentElement content = new ContentElement();
            Mui.SetString(text, 361);
            Mui.SetString(headered, (int)Mui.Str.Delete_FP);
            Mui.SetString(content, "ok");
            Assert.Equal("361", text.Text);
            Assert.Null(text.Content);
            Assert.Equal(Mui.GetString((int)Mui.Str.Delete_FP), headered.Header);
            Assert.Null(headered.Content);
            Assert.Equal("ok", content.Content);
        }

        [Fact]
        public void ProductSettingsHaveTheirDefaults()
        {
            CRegistryServices registry = new CRegistryServices();
            int hklm = (int)CRegistryServices.REGHIVES.HKLM;
            string key = @"Software\SyraRia";
            // Saves the current values, which come back as strings or as null when absent, so the
            // finally block can restore them.
            string oldId = registry.GetValue(hklm, key, "CustomID"), oldDir = registry.GetValue(hklm, key, "InstallDir");
            try
            {
                string dir = null;
                registry.DeleteRegistryKey(hklm, key, "CustomID");
                registry.DeleteRegistryKey(hklm, key, "InstallDir");
                // With both values deleted, the custom ID falls back to CUSTOM_DEFAULT and the
                // install folder to the application's base folder.
                Assert.Equal((int)customEdition.CUSTOM_DEFAULT, InstallationUtilities.GetCustomID());
                CDBUtilities.GetInstance().GetInstallDirPath(ref dir);
                // TrimEnd plus one separator gives exactly one trailing separator, whether or not
                // BaseDirectory ends with one.
                Assert.Equal(AppDomain.CurrentDomain.BaseDirectory.TrimEnd(Path.DirectorySeparatorChar) + Path.DirectorySeparatorChar, dir);

                registry.SetValue(hklm, key, "CustomID", CustomId.TORRITIX_INC);
                registry.SetValue(hklm, key, "InstallDir", "/opt/syraria");
                Assert.Equal(CustomId.TORRITIX_INC, InstallationUtilities.GetCustomID());
                CDBUtilities.GetInstance().GetInstallDirPath(ref dir);
                // A stored folder without a trailing separator is returned with one added.
                Assert.Equal("/opt/syraria" + Path.DirectorySeparatorChar, dir);
            }
            finally
            {
                registry.DeleteRegistryKey(hklm, key, "CustomID");
                registry.DeleteRegistryKey(hklm, key, "InstallDir");
                // Only values that existed before are written back; the CustomID text is parsed so
                // it is stored as a number again.
                if (oldId != null)
                    registry.SetValue(hklm, key, "CustomID", int.Parse(oldId));
                if (oldDir != null)
                    registry.SetValue(hklm, key, "InstallDir", oldDir);
            }
        }

        [Fact]
        public void RandomStringsUseOnlyTheChosenCharacters()
        {
            RandomStr random = new RandomStr();
            string both = random.GetRndStrOnlyFor(200, true, true);
            Assert.Equal(200, both.Length);
            // At 200 characters, a string of letters and digits with no letter at all or no digit
            // at all is all but impossible.
            Assert.True(both.All(char.IsLetterOrDigit) && both.Any(char.IsLetter) && both.Any(char.IsDigit));
            Assert.True(random.GetRndStrOnlyFor(50, true, false).All(char.IsLetter));
            Assert.True(random.GetRndStrOnlyFor(50, false, true).All(char.IsDigit));
            Assert.NotEqual(random.GetRndStrOnlyFor(16, true, true), random.GetRndStrOnlyFor(16, true, true));
            Assert.Throws<ArgumentException>(() => random.GetRndStrOnlyFor(8, false, false));
        }

        /// <summary>
        /// Scheme and host are kept, and path and query are dropped; without a scheme, only the
        /// host is kept.
        /// </summary>
        [Theory]
        [InlineData("https://www.example.com/login/index.html?x=1", "https://www.example.com")]
        [InlineData("www.example.com/login", "www.example.com")]
        [InlineData("http://example.com", "http://example.com")]
        public void FirstPartOfWebsiteIsSchemeAndHost(string address, string expected)
        {
            Assert.Equal(expected, new CWebsiteUtilities().GetFirstPartOfWebsite(address));
        }

        [Fact]
        public void SessionUserIsTheProcessUserAndAccountsAreChecked()
        {
            string user = null, domain = null;
            CLoginUserUtilities login = new CLoginUserUtilities();
            login.GetSessionUser(ref user, ref domain);
            Assert.Equal(Environment.UserName, user);
            Assert.True(login.CheckUserExist(user, domain));
            // A random eight-hex-digit name gives an account that cannot be expected to exist.
            Assert.False(login.CheckUserExist("nouser" + Guid.NewGuid().ToString("N").Substring(0, 8), domain));
        }

        /// <summary>
        /// Exposes the protected WndProc, so raw messages can be fed straight to the handler
        /// without going through a message queue.
        /// </summary>
        private class SessionWindow : WindowsSessionMessageHandler
        {
            public void Send(int msg, int wParam, int lParam)
            {
                Message m = Message.Create(Handle, msg, (IntPtr)wParam, (IntPtr)lParam);
                WndProc(ref m);
            }
        }

        /// <summary>
        /// A static field keeps the window reachable for the rest of the process.
        /// </summary>
        private static SessionWindow s_SessionWindow;

        [Fact]
        public void SessionAndPowerMessagesAreRaisedAndMissingOSAPIsDoNotThrow()
        {
            SessionWindow window = new SessionWindow();
            var raised = new System.Collections.Generic.List<Tuple<WindowsSessionChangeMessages, long>>();
            window.WindowsSessionMessageRecieved += (msg, data) => raised.Add(Tuple.Create(msg, data));
            // Four messages go in and three events come out. The last power message raises none,
            // and only the session message passes its lParam (3) as data.
            window.Send(0x02B1, 7, 3);
            window.Send(0x0218, 0x12, 0);
            window.Send(0x0218, 0x0A, 0);
            window.Send(0x0218, 0x04, 0);
            Assert.Equal(new[] { Tuple.Create(WindowsSessionChangeMessages.WTS_SESSION_LOCK, 3L),
                Tuple.Create(WindowsSessionChangeMessages.MY_WM_PBT_RESUMEAUTOMATIC, 0L),
                Tuple.Create(WindowsSessionChangeMessages.MY_WM_POWERBROADCAST_POWERSTATUSCHANGE, 0L) }, raised);
            // Kept, as the program keeps its handler: Mono's DestroyHandle fails for a bare NativeWindow.
            s_SessionWindow = window;

            // Off Windows the call is only expected to return without throwing; no assertion
            // follows.
            if (Environment.OSVersion.Platform != PlatformID.Win32NT)
                new CACPIUtilities().StartACPI(eACPIType._ShutDown);
        }

        [Fact]
        public void StartMenuEntryIsAddedAndRemoved()
        {
            string home = Path.Combine(Path.GetTempPath(), "syraria-xdg-" + Guid.NewGuid().ToString("N"));
            // A per-test XDG_DATA_HOME keeps the entry out of the real user's data folder.
            Environment.SetEnvironmentVariable("XDG_DATA_HOME", home);
            try
            {
                new StartMenuConrol().UpdatedateStartMenu(true);
                // Single fails unless adding produced exactly one .desktop file.
                string entry = Directory.GetFiles(Path.Combine(home, "applications"), "*.desktop").Single();
                Assert.Contains("Exec=", File.ReadAllText(entry));
                new StartMenuConrol().UpdatedateStartMenu(false);
                Assert.False(File.Exists(entry));
            }
            finally
            {
                // Clears the variable and deletes the folder even when an assertion failed.
                Environment.SetEnvironmentVariable("XDG_DATA_HOME", null);
                Directory.Delete(home, true);
            }
        }
    }
}
