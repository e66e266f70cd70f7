/*
 * Runs quick launch end to end for the current user. Users are enrolled in EDS, items are assigned
 * to fingers, and a touch is written to the sensor folder. Each launched program, the browser and
 * the locked file then append a line to one record file, while transceivers catch the queued
 * sign-in and locked-file profiles. Other tests check that a vanished target is reported and moved
 * off its finger. They also check that nothing runs while quick launch is off or the user has no
 * fingers.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using SyraRia.EDS;
using SyraRia.FPLSSODS;
using SyraRia.Icons;
using SyraRia.OAE.Domain;
using SyraRia.QLAccountDS;
using SyraRia.SharedResources;
using SyraRia.TBAUtilities;
using SyraRia.TouchControl;
using SyraRia.WDS;
using SyraRia.WLO;
using Xunit;

namespace SyraRia.Tests
{
    [Collection("env")]
    public class TouchControlQuickLaunchTests : IDisposable
    {
        private readonly string m_strDir = TouchControlData.Folder();
        private readonly string m_strRecord;

        /// <summary>
        /// Runs before each test. It empties the sensor folder and EDS, and points BROWSER at a
        /// recorder that writes to this test's record file. It also clears the quick-launch and
        /// website stores, so no item from an earlier test launches.
        /// </summary>
        public TouchControlQuickLaunchTests()
        {
            Sensor.Reset();
            m_strRecord = Path.Combine(m_strDir, "launched.txt");
            Environment.SetEnvironmentVariable("BROWSER", TouchControlData.Recorder(Path.Combine(m_strDir, "browser"), m_strRecord));
            DataFolder.Save(QuickLaunchModule.StoreName, new QLStore());
            DataFolder.Save(CWebsiteLogOnDatastore.StoreName, new WDSStore());
        }

        /// <summary>
        /// Clears BROWSER after each test, so other classes do not run this test's recorder.
        /// </summary>
        public void Dispose()
        {
            Environment.SetEnvironmentVariable("BROWSER", null);
        }

        private static void Assign(eFingerType finger, eQLIconDataBaseType type, string path)
        {
            QuickLaunchModule.GetInstance().AddQLDataForUser(TouchControlData.Me, TouchControlData.MyDomain,
                new QLData { QLFinger = finger, QLDataBaseType = type, QLIconLaunchPath = path, QLIconType = eQLIconType.LocalType });
        }

        /// <summary>
        /// Every program created here writes to the same record file, one name|folder|arguments
        /// line per run, as the expected lines show.
        /// </summary>
        private string Program(string name)
        {
            string folder = Path.Combine(m_strDir, "apps");
            Directory.CreateDirectory(folder);
            return TouchControlData.Recorder(Path.Combine(folder, name), m_strRecord);
        }

        private static void StartQuickLaunch(int finger)
        {
            new QuickLaunch().StartQuickLaunch(TouchControlData.Me, TouchControlData.MyDomain, finger, new TouchControlHiddenForm());
        }

        [Fact]
        public void CurrentUsersTouchLaunchesHisProgramSitesWithSignInAndLockedFile()
        {
            Sensor.Save(TouchControlData.User(TouchControlData.Me, eFingerType.RightIndex, "ql-index"));
            // A stored sign-in for the mail site. Its FullAddress, not the assigned address, is
            // what the browser is expected to open.
            WDSUser sites = new WDSUser { Name = TouchControlData.Me, Domain = TouchControlData.MyDomain };
            WDSWebsite mail = new WDSWebsite { Name = "https://mail.example.com/login", QLAccountName = "bob" };
            mail.AddProfile(new WDSProfile { UserID = "bob", Password = "b-pw", FormId = "f1", FullAddress = "https://mail.example.com/login?u=bob" });
            sites.AddWebsite(mail);
            CWebsiteLogOnModule.GetInstance().SaveLogInfromDatagrid(sites);
            // Mono here opens no document by association (no xdg-open fallback), so the locked file is itself runnable.
            string program = Program("prog.sh"), locked = TouchControlData.Recorder(Path.Combine(m_strDir, "notes.txt.fpl"), m_strRecord);
            Assign(eFingerType.RightIndex, eQLIconDataBaseType.WebSite, "https://mail.example.com/login");
            Assign(eFingerType.RightIndex, eQLIconDataBaseType.WebSite, "https://news.example.org/");
            Assign(eFingerType.RightIndex, eQLIconDataBaseType.LocalItem, program);
            Assign(eFingerType.RightIndex, eQLIconDataBaseType.LocalItem, locked);
            // Four items sit on RightIndex, and this LeftIndex program must not run, so exactly
            // four lines are expected.
            Assign(eFingerType.LeftIndex, eQLIconDataBaseType.LocalItem, Program("other-finger.sh"));
            string run = Guid.NewGuid().ToString("N");
            // The queued profiles are read back from these static communicators, so the test
            // installs its own under per-run names.
            SyraRia.TouchControl.TouchControl.m_objInterProcessCommunicatorForWLOSSO = new CInterProcessCommunicator();
            SyraRia.TouchControl.TouchControl.m_objInterProcessCommunicatorForFPLSSO = new CFPLSSOInterProcessCommunicator();
            Assert.True(SyraRia.TouchControl.TouchControl.m_objInterProcessCommunicatorForWLOSSO.StartTransceiver("SyraRiaWLOSSO" + run));
            Assert.True(SyraRia.TouchControl.TouchControl.m_objInterProcessCommunicatorForFPLSSO.StartTransceiver("SyraRiaFPLSSO" + run));
            try
            {
                Sensor.Touch(TouchControlData.Sample("ql-index"));
                // The touch must match the enrolled sample and report RightIndex, which is then
                // passed on as the finger to launch.
                sTouchControlTransactionEvent touch = new TouchControlTransaction().IsUserIdentified(TouchControlData.Me, TouchControlData.MyDomain);
                Assert.Equal(eTouchControlTransactionIdentifiedResult.TOUCHCONTROLTRANSACTION_IDENTIFIED_CURRENTUSER, touch.TransactionResult);
                Assert.Equal((int)eFingerType.RightIndex, touch.FingerID);

                StartQuickLaunch(touch.FingerID);

                // Launches are awaited for up to the default 15 s, since they may finish after
                // StartQuickLaunch returns.
                Assert.True(Sensor.WaitFor(() => TouchControlData.Lines(m_strRecord).Length >= 4));
                // Ordinal sorting fixes the order. The browser runs in the current directory with
                // the address as its argument, while the programs and the locked file get no
                // arguments and run in their own folders.
                Assert.Equal(new[]
                {
                    "browser|" + Environment.CurrentDirectory + "|https://mail.example.com/login?u=bob",
                    "browser|" + Environment.CurrentDirectory + "|https://news.example.org/",
                    "notes.txt.fpl|" + m_strDir + "|",
                    "prog.sh|" + Path.GetDirectoryName(program) + "|"
                }, TouchControlData.Lines(m_strRecord).OrderBy(l => l, StringComparer.Ordinal));

                CQLAccountProfile[] signIns = ((CProfileQueue<CQLAccountProfile>)Activator.GetObject(typeof(CProfileQueue<CQLAccountProfile>), "ipc://"
                    + SyraRia.TouchControl.TouchControl.m_objInterProcessCommunicatorForWLOSSO.PortName + "/" + CInterProcessCommunicator.ObjectUri)).TakeProfiles();
                // The queued website name is cut to scheme and host, while user, password and form
                // come from the stored profile.
                Assert.Equal(new[] { "https://mail.example.com|bob|b-pw|f1" }, signIns.Select(p => p.WebsiteName + "|" + p.UserID + "|" + p.Password + "|" + p.FormId));
                CFPLSSOProfile[] lockedItems = ((CProfileQueue<CFPLSSOProfile>)Activator.GetObject(typeof(CProfileQueue<CFPLSSOProfile>), "ipc://"
                    + SyraRia.TouchControl.TouchControl.m_objInterProcessCommunicatorForFPLSSO.PortName + "/" + CFPLSSOInterProcessCommunicator.ObjectUri)).TakeProfiles();
                // The locked file is queued by its full path as well as being run.
                Assert.Equal(new[] { locked }, lockedItems.Select(p => p.ItemName));
            }
            finally
            {
                // Stops both transceivers even when an assertion failed.
                SyraRia.TouchControl.TouchControl.m_objInterProcessCommunicatorForWLOSSO.StopTransceiver();
                SyraRia.TouchControl.TouchControl.m_objInterProcessCommunicatorForFPLSSO.StopTransceiver();
            }
        }

        [Fact]
        public void ItemWhoseTargetIsGoneGoesBackToTheIconsAndIsNamedInTheMessage()
        {
            Sensor.Save(TouchControlData.User(TouchControlData.Me, eFingerType.RightThumb, "gone-thumb"));
            string program = Program("still-there.sh"), gone = Path.Combine(m_strDir, "apps", "removed.sh");
            Assign(eFingerType.RightThumb, eQLIconDataBaseType.LocalItem, gone);
            Assign(eFingerType.RightThumb, eQLIconDataBaseType.LocalItem, program);
            List<string> messages = new List<string>();
            // A Windows Forms timer ticks on this thread's message loop, which runs while the
            // modal box inside StartQuickLaunch is open.
            Timer closer = new Timer { Interval = 100 };
            closer.Tick += (sender, e) =>
            {
                // Only this test's box: other tests may show theirs at the same time.
                foreach (SyraRiaMessageBox box in Application.OpenForms.OfType<SyraRiaMessageBox>().ToList())
                {
                    string text = string.Join("\n", Descendants(box).OfType<Label>().Select(l => l.Text));
                    // Skips boxes that do not name this test's folder and boxes already answered,
                    // so no box is clicked twice.
                    if (!text.Contains(m_strDir) || box.DialogResult != DialogResult.None)
                        continue;
                    messages.Add(text);
                    // Accepting closes the box, so StartQuickLaunch can go on and return.
                    box.AcceptButton.PerformClick();
                }
            };
            closer.Start();
            try
            {
                StartQuickLaunch((int)eFingerType.RightThumb);
            }
            finally
            {
                closer.Dispose();
            }

            // The box's labels joined by newlines: the message id 663 as text, an empty label, the
            // missing path and another empty label.
            Assert.Equal(new[] { "663\n\n" + gone + "\n" }, messages);
            Assert.True(Sensor.WaitFor(() => TouchControlData.Lines(m_strRecord).Length >= 1));
            Assert.Equal(new[] { "still-there.sh|" + Path.GetDirectoryName(program) + "|" }, TouchControlData.Lines(m_strRecord));
            List<QLData> items;
            QuickLaunchModule.GetInstance().GetQLDataForUser(TouchControlData.Me, TouchControlData.MyDomain, eFingerType.RightThumb, out items);
            // Only the program that still exists stays on the finger.
            Assert.Equal(new[] { program }, items.Select(i => i.QLIconLaunchPath));
            QLUserData stored = DataFolder.Load<QLStore>(QuickLaunchModule.StoreName).Users.Single();
            // The missing target is kept in the stored icon list as a LocalItem rather than
            // deleted.
            Assert.Equal(new[] { gone + "|LocalItem" }, stored.Icons.Select(i => i.QLIconLaunchPath + "|" + i.QLDataBaseType));
        }

        [Fact]
        public void NothingIsLaunchedWhileQuickLaunchIsOffOrTheUserIsNotEnrolled()
        {
            EDSUser me = TouchControlData.User(TouchControlData.Me, eFingerType.RightIndex, "off-index");
            me.QLEnabled = false;
            Sensor.Save(me);
            Assign(eFingerType.RightIndex, eQLIconDataBaseType.LocalItem, Program("prog.sh"));
            StartQuickLaunch((int)eFingerType.RightIndex);
            me.QLEnabled = true;
            // Re-enabled but with no enrolled fingers, the second call must launch nothing either.
            me.Fingers.Clear();
            Sensor.Save(me);
            StartQuickLaunch((int)eFingerType.RightIndex);
            // An absence cannot be waited for, so the test sleeps a second to give any late launch
            // time to write its line.
            System.Threading.Thread.Sleep(1000);
            Assert.Empty(TouchControlData.Lines(m_strRecord));
        }

        /// <summary>
        /// Yields every control under parent depth first, each child before its own children.
        /// </summary>
        private static IEnumerable<Control> Descendants(Control parent)
        {
            foreach (Control child in parent.Controls)
            {
                yield return child;
                foreach (Control grandChild in Descendants(child))
                    yield return grandChild;
            }
        }
    }
}
