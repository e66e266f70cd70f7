/*
 * Exercises the touch-control component through the shared Sensor helper. Each test stores
 * enrolled users with Sensor.Save and presents a finger with Sensor.Touch. It then checks the
 * result in the enrollment store, in config events, in a record file that recorder scripts append
 * to, or in a separate program's log. Finger samples are only the UTF-8 bytes of a label, so the
 * tests rely on a touch identifying whichever user was saved with the same label. Tests that
 * change the sensor, registry or vendor files restore them in finally blocks, so later tests in
 * the shared "env" collection start from a known state.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text;
using System.Threading;
using System.Xml;
using SyraRia.EDS;
using SyraRia.OAE.Domain;
using SyraRia.TBAUtilities;
using SyraRia.TouchControl;
using Xunit;

namespace SyraRia.Tests
{
    /// <summary>Users, folders and recorder scripts the touch-control tests share.</summary>
    internal static class TouchControlData
    {
        /// <summary>
        /// Both values are read live on each call, so users saved under Me and MyDomain always
        /// match the account the test process runs as.
        /// </summary>
        public static string Me { get { return Environment.UserName; } }
        public static string MyDomain { get { return Environment.UserDomainName; } }

        public static byte[] Sample(string name)
        {
            // Equal labels give equal bytes, which is what lets Touch(Sample("x")) match the user
            // enrolled with FingerTemplate(..., Sample("x")).
            return Encoding.UTF8.GetBytes(name);
        }

        /// <summary>An enrolled user with one finger; touch-to-launch off so a touch starts nothing.</summary>
        public static EDSUser User(string name, eFingerType finger, string sample)
        {
            // The password is "pw-" plus the name so tests can check that it survives a
            // write-back. The Fingers initializer calls Add on the list the object already holds
            // rather than assigning a new one.
            return new EDSUser { Name = name, Domain = MyDomain, Password = "pw-" + name, TouchToLaunchStatus = 1, Fingers = { new FingerTemplate(finger, Sample(sample)) } };
        }

        public static EDSUser Get(string name)
        {
            EDSUser user;
            // This reads the stored copy, not the object given to Save, so assertions see what a
            // transaction wrote back. The status code that GetUser returns is ignored.
            CEnrollmentDatastore.GetInstance().GetUser(name, MyDomain, out user);
            return user;
        }

        /// <summary>A fresh folder for one test's programs and records.</summary>
        public static string Folder()
        {
            // The "N" format gives 32 hex digits with no dashes, so each call makes a distinct
            // folder and tests never share a record file.
            string dir = Path.Combine(TestEnvironment.Root, "tc-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(dir);
            return dir;
        }

        /// <summary>A shell script that appends "name|working folder|arguments" to the record, then runs tail.</summary>
        public static string Recorder(string path, string record, string tail = "")
        {
            // The script appends one line of the form "basename|working folder|arguments". For
            // example, SyraRiaApplication.exe started in /x with no arguments writes
            // "SyraRiaApplication.exe|/x|". Then tail runs, such as "sleep 1" to keep the process
            // alive for a moment.
            File.WriteAllText(path, "#!/bin/sh\necho \"$(basename \"$0\")|$PWD|$*\" >> '" + record + "'\n" + tail);
            // Waiting for chmod makes the script executable before any code under test tries to
            // start it.
            Process.Start("chmod", "+x '" + path + "'").WaitForExit();
            return path;
        }

        public static string[] Lines(string record)
        {
            // A missing record means nothing has run yet, so this returns an empty array instead
            // of throwing.
            return File.Exists(record) ? File.ReadAllLines(record) : new string[0];
        }
    }

    /// <summary>
    /// xUnit never runs tests in the same collection in parallel, which matters here because these
    /// tests share the sensor, the enrollment store and the registry.
    /// </summary>
    [Collection("env")]
    public class TouchControlTests
    {
        public TouchControlTests()
        {
            // xUnit builds a new instance for each test, so this reset runs before every test.
            Sensor.Reset();
        }

        private static sTouchControlTransactionEvent Identify(string sample)
        {
            Sensor.Touch(TouchControlData.Sample(sample));
            // Each call uses a new transaction, with the current account as the asking user.
            return new TouchControlTransaction().IsUserIdentified(TouchControlData.Me, TouchControlData.MyDomain);
        }

        /// <summary>An existing account of this host other than the test's own.</summary>
        private static string OtherAccount()
        {
            // The first colon-separated field of each /etc/passwd line is the account name. First
            // throws if this host has no other named account.
            return File.ReadAllLines("/etc/passwd").Select(line => line.Split(':')[0]).First(name => name != TouchControlData.Me && name.Length > 0);
        }

        [Fact]
        public void AnotherExistingUsersTouchMarksHimForAutoLogonAndUnknownTouchesFail()
        {
            string other = OtherAccount();
            // Three users are saved: this account, another real account, and a name with no
            // account on the host. Only the second one's touch is expected to succeed and to set
            // AutoLogon on that user alone.
            Sensor.Save(TouchControlData.User(TouchControlData.Me, eFingerType.RightIndex, "me-index"),
                TouchControlData.User(other, eFingerType.LeftThumb, "other-thumb"),
                TouchControlData.User("syraria-deleted-account", eFingerType.RightMiddle, "deleted-middle"));

            sTouchControlTransactionEvent result = Identify("other-thumb");
            Assert.Equal(eTouchControlTransactionIdentifiedResult.TOUCHCONTROLTRANSACTION_IDENTIFIED_FUSUSER, result.TransactionResult);
            Assert.Equal((int)eFingerType.LeftThumb, result.FingerID);
            Assert.True(TouchControlData.Get(other).AutoLogon);
            Assert.Equal("pw-" + other, TouchControlData.Get(other).Password);
            Assert.False(TouchControlData.Get(TouchControlData.Me).AutoLogon);

            // An enrolled account that no longer exists fails, but its finger is still reported.
            result = Identify("deleted-middle");
            Assert.Equal(eTouchControlTransactionIdentifiedResult.TOUCHCONTROLTRANSACTION_IDENTIFIED_FAIL, result.TransactionResult);
            Assert.Equal((int)eFingerType.RightMiddle, result.FingerID);

            // An unmatched sample reports FingerID -1, unlike the deleted account's match, which
            // still reports its finger.
            result = Identify("nobody-knows-this-finger");
            Assert.Equal(eTouchControlTransactionIdentifiedResult.TOUCHCONTROLTRANSACTION_IDENTIFIED_FAIL, result.TransactionResult);
            Assert.Equal(-1, result.FingerID);
        }

        [Fact]
        public void ChangesToEdsRaiseConfigEventsInTheDocumentedOrder()
        {
            EDSUser me = TouchControlData.User(TouchControlData.Me, eFingerType.RightIndex, "cfg-index");
            Sensor.Save(me);
            TouchControlConfig config = new TouchControlConfig();
            List<eConfigUpdatedEventType> events = new List<eConfigUpdatedEventType>();
            // The handler adds under the lock because the test thread clears and reads the same
            // list while events arrive.
            config.ConfigUpdatedEvent += e => { lock (events) events.Add(e); };
            Func<EDSUser, eConfigUpdatedEventType[]> changeOnDisk = user =>
            {
                lock (events) events.Clear();
                EDSUserCollection collection = new EDSUserCollection();
                collection.Users.Add(user);
                // Written as the manager application, another process, writes it.
                DataFolder.Save("EDS.xml", collection);
                // The test waits for the first event, then sleeps 500 ms so the rest of the same
                // batch arrives before the snapshot.
                Sensor.WaitFor(() => { lock (events) return events.Count > 0; }, 10);
                Thread.Sleep(500);
                lock (events) return events.ToArray();
            };

            me.FUSEnabled = true;
            me.QLEnabled = false;
            me.LEDEnabled = false;
            me.Fingers.Add(new FingerTemplate(eFingerType.LeftIndex, TouchControlData.Sample("cfg-left")));
            // Four changes in one write give exactly four events, in this order: FUS, QL, LED,
            // then the finger list.
            Assert.Equal(new[] { eConfigUpdatedEventType.ConfigUpdated_Event_FUSEnabled, eConfigUpdatedEventType.ConfigUpdated_Event_QLDisabled,
                eConfigUpdatedEventType.ConfigUpdated_Event_LEDDisabled, eConfigUpdatedEventType.ConfigUpdated_Event_FingerTemplateUpdated }, changeOnDisk(me));

            me.FUSEnabled = false;
            me.Fingers.Clear();
            // With every finger removed, TouchControlDisabled and NoUserEnrolled follow
            // FUSDisabled, and the config then reports touch control as off.
            Assert.Equal(new[] { eConfigUpdatedEventType.ConfigUpdated_Event_FUSDisabled, eConfigUpdatedEventType.ConfigUpdated_Event_TouchControlDisabled,
                eConfigUpdatedEventType.ConfigUpdated_Event_NoUserEnrolled }, changeOnDisk(me));
            Assert.False(config.IsTouchControlEnabled);

            me.QLEnabled = true;
            me.LEDEnabled = true;
            me.Fingers.Add(new FingerTemplate(eFingerType.RightIndex, TouchControlData.Sample("cfg-index")));
            // Restoring a finger brings back TouchControlEnabled and AnyUserEnrolled after the QL
            // and LED events.
            Assert.Equal(new[] { eConfigUpdatedEventType.ConfigUpdated_Event_QLEnabled, eConfigUpdatedEventType.ConfigUpdated_Event_LEDEnabled,
                eConfigUpdatedEventType.ConfigUpdated_Event_TouchControlEnabled, eConfigUpdatedEventType.ConfigUpdated_Event_AnyUserEnrolled }, changeOnDisk(me));

            // A touch is a finger on the sensor, not a change of the sensor.
            lock (events) events.Clear();
            Sensor.Touch(TouchControlData.Sample("cfg-touch"));
            Sensor.WaitFor(() => { lock (events) return events.Count > 0; }, 10);
            Thread.Sleep(500);
            lock (events) Assert.Equal(new[] { eConfigUpdatedEventType.ConfigUpdated_Event_SensorFingerOn }, events.ToArray());
            Assert.True(config.IsSensorConnected);
        }

        [Fact]
        public void TouchStartsTheSplashProgramFromTheInstallFolderOnlyWhenTouchToLaunchIsOn()
        {
            string install = TouchControlData.Folder(), record = Path.Combine(install, "started.txt");
            // The real splash program sits next to a recorder script named as the application, so
            // the record shows what the splash program started and from where.
            File.Copy(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "SyraRia.SplashScreen.exe"), Path.Combine(install, "SyraRia.SplashScreen.exe"));
            TouchControlData.Recorder(Path.Combine(install, "SyraRiaApplication.exe"), record, "sleep 1\n");
            CRegistryServices registry = new CRegistryServices();
            int hklm = (int)CRegistryServices.REGHIVES.HKLM;
            // The old InstallDir is kept so the finally block can restore it.
            string oldInstallDir = registry.GetValue(hklm, @"Software\SyraRia", "InstallDir");
            registry.SetValue(hklm, @"Software\SyraRia", "InstallDir", install);
            Sensor.Save(TouchControlData.User(TouchControlData.Me, eFingerType.RightIndex, "ttl-index"));
            TouchToLaunch touchToLaunch = new TouchToLaunch();
            try
            {
                Sensor.Touch(TouchControlData.Sample("ttl-index"));
                Thread.Sleep(1500);
                // With TouchToLaunchStatus 1 from TouchControlData.User, a recognised touch must
                // start nothing within 1.5 s.
                Assert.Empty(TouchControlData.Lines(record));

                Sensor.Reset();
                Sensor.Save(TouchControlData.User(TouchControlData.Me, eFingerType.RightIndex, "ttl-index"));
                // Status 0 is the value under which this test expects the touch to launch.
                CEnrollmentDatastore.GetInstance().SetTouchToLaunchStatus(TouchControlData.Me, TouchControlData.MyDomain, 0);
                Sensor.Touch(TouchControlData.Sample("ttl-index"));
                // RunFromTTLStatus is expected to rise to 1 while the launch runs and return to 0
                // within 30.
                Assert.True(Sensor.WaitFor(() => TouchControlData.Get(TouchControlData.Me).RunFromTTLStatus == 1, 10));
                Assert.True(Sensor.WaitFor(() => TouchControlData.Get(TouchControlData.Me).RunFromTTLStatus == 0, 30));
                // The splash program started the application from its own (the install) folder.
                Assert.Equal(new[] { "SyraRiaApplication.exe|" + install.TrimEnd('/') + "|" }, TouchControlData.Lines(record));
            }
            finally
            {
                // The destructor's unsubscription, so later touches in this run start nothing.
                typeof(TouchToLaunch).GetMethod("Finalize", BindingFlags.Instance | BindingFlags.NonPublic).Invoke(touchToLaunch, null);
                // The finalizer has already been run by hand, so suppressing it stops the GC from
                // running it a second time.
                GC.SuppressFinalize(touchToLaunch);
                registry.DeleteRegistryKey(hklm, @"Software\SyraRia", "InstallDir");
                // Deleting the value first and writing the old one back only if it existed returns
                // the registry to its earlier state in both cases.
                if (oldInstallDir != null)
                    registry.SetValue(hklm, @"Software\SyraRia", "InstallDir", oldInstallDir);
                Sensor.Reset();
            }
        }

        /// <summary>
        /// TriggerLED as Main and the power handlers call it. The vendor file is where the program
        /// looks for it: Program Files\Fingerprint Sensor (Program Files is "" under Mono).
        /// </summary>
        [Fact]
        public void LightShowGetsTheUsersColourOnStates1And8OnlyWhenDefaultIsOffOrOnResume()
        {
            // With an empty Program Files path this becomes "/Fingerprint Sensor" once the
            // backslashes are turned into slashes.
            string vendorDir = (Environment.GetFolderPath(Environment.SpecialFolder.ProgramFiles) + @"\Fingerprint Sensor").Replace('\\', '/');
            string output = Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData) + @"\SyraRia\DefaultLightShowForTS.xml";
            // The flag is recorded so the finally block deletes the vendor folder only if this
            // test created it.
            bool createdVendorDir = !Directory.Exists(vendorDir);
            Directory.CreateDirectory(vendorDir);
            // States 1, 2 and 8 all start with the same colours, so any changed entry shows which
            // states TriggerLED rewrote.
            File.WriteAllText(Path.Combine(vendorDir, "AFSS Default Lightshows.xml"), "<lightshowCollection>"
                + "<lightshow serviceState=\"1\" startColor1=\"0xFF0000FF\" endColor0=\"0xFF0000FF\" />"
                + "<lightshow serviceState=\"2\" startColor1=\"0xFF0000FF\" endColor0=\"0xFF0000FF\" />"
                + "<lightshow serviceState=\"8\" startColor1=\"0xFF0000FF\" endColor0=\"0xFF0000FF\" /></lightshowCollection>");
            // The test sets SupportLED=true so that TriggerLED writes a light show at all.
            File.WriteAllText(Path.Combine(TestEnvironment.SensorDir, "sensor.properties"), "SupportLED=true\n");
            MethodInfo triggerLED = typeof(SyraRia.TouchControl.TouchControl).GetMethod("TriggerLED", BindingFlags.Static | BindingFlags.NonPublic);
            EDSUser me = TouchControlData.User(TouchControlData.Me, eFingerType.RightIndex, "led-index");
            me.LEDColor = "#FF112233";
            // The user is saved again on each call so TriggerLED reads the current flags. Each
            // written element is then flattened to "state=startColor1,endColor0" for comparison.
            Func<bool, string[]> trigger = idle =>
            {
                Sensor.Save(me);
                triggerLED.Invoke(null, new object[] { idle });
                XmlDocument doc = new XmlDocument();
                doc.Load(output.Replace('\\', '/'));
                return doc.DocumentElement.ChildNodes.Cast<XmlElement>().Select(e => e.GetAttribute("serviceState") + "=" + e.GetAttribute("startColor1") + "," + e.GetAttribute("endColor0")).ToArray();
            };
            try
            {
                me.LEDDefaultEnabled = false;
                // The user's "#FF112233" is written as "0xFF112233" into states 1 and 8 only, and
                // state 2 keeps its vendor colour.
                Assert.Equal(new[] { "1=0xFF112233,0xFF112233", "2=0xFF0000FF,0xFF0000FF", "8=0xFF112233,0xFF112233" }, trigger(true));
                string state = File.ReadAllText(Path.Combine(TestEnvironment.SensorDir, "device.state"));
                Assert.Contains("LightShowEnabled=True", state);
                // The device state records the output path as built, with backslashes, while the
                // file itself is loaded through the slash form.
                Assert.Contains("LightShow=" + output, state);

                // Default mode keeps the vendor's colours; resume (false) writes the initial colour.
                me.LEDDefaultEnabled = true;
                Assert.Equal(new[] { "1=0xFF0000FF,0xFF0000FF", "2=0xFF0000FF,0xFF0000FF", "8=0xFF0000FF,0xFF0000FF" }, trigger(true));
                // On resume (false) states 1 and 8 get 0x00000000 even in default mode.
                Assert.Equal(new[] { "1=0x00000000,0x00000000", "2=0xFF0000FF,0xFF0000FF", "8=0x00000000,0x00000000" }, trigger(false));

                me.LEDEnabled = false;
                trigger(true);
                // Turning LED off is expected to disable the light show in the device state.
                Assert.Contains("LightShowEnabled=False", File.ReadAllText(Path.Combine(TestEnvironment.SensorDir, "device.state")));
            }
            finally
            {
                if (createdVendorDir)
                    Directory.Delete(vendorDir, true);
                File.Delete(output.Replace('\\', '/'));
                Sensor.Reset();
            }
        }

        [Fact]
        public void ProgramComesUpAndKeepsRunning()
        {
            string dir = TouchControlData.Folder();
            // The program runs as a separate mono process so that its own Main and its log are
            // what get checked.
            ProcessStartInfo info = new ProcessStartInfo("mono", "\"" + Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "SyraRia.TouchControl.exe") + "\"");
            info.UseShellExecute = false;
            // The data, sensor and XDG folders all point into the fresh test folder, so the
            // program reads and writes nothing outside it.
            info.EnvironmentVariables["SYRARIA_DATA_DIR"] = Path.Combine(dir, "data");
            info.EnvironmentVariables["SYRARIA_SENSOR_DIR"] = Path.Combine(dir, "sensor");
            // MONO_IOMAP=all makes Mono map backslash paths and case differences onto the file
            // system.
            info.EnvironmentVariables["MONO_IOMAP"] = "all";
            info.EnvironmentVariables["XDG_DATA_HOME"] = dir;
            using (Process program = Process.Start(info))
            {
                try
                {
                    string log = Path.Combine(dir, "data", "TouchControl.log");
                    // The program is treated as up once its log shows that the touch-control
                    // thread procedure finished. The test then waits 2 s more to check that the
                    // process is still alive.
                    Assert.True(Sensor.WaitFor(() => TouchControlData.Lines(log).Any(l => l.Contains("Exiting TouchControlThreadProc")), 30));
                    Thread.Sleep(2000);
                    Assert.False(program.HasExited);
                    Assert.DoesNotContain(TouchControlData.Lines(log), l => l.Contains("Exception Occured in Main"));
                }
                finally
                {
                    // Killing the process in finally stops it from outliving the test, whether the
                    // asserts pass or fail.
                    program.Kill();
                }
            }
        }
    }
}
