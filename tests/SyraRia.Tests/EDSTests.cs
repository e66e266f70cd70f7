/*
 * Checks the enrollment datastore's per-user settings and its auto-logon and fast-user-switch
 * records against two users saved in the constructor: one with a finger and set flags, one with
 * neither. The assertions expect user and domain to match without regard to case, and a getter for
 * an unknown user to leave a ref value as the caller passed it.
 */
using SyraRia.EDS;
using SyraRia.OAE.Domain;
using Xunit;

namespace SyraRia.Tests
{
    [Collection("env")]
    public class EDSTests
    {
        private readonly CEnrollmentDatastore m_objEDS;

        public EDSTests()
        {
            Sensor.Reset();
            m_objEDS = CEnrollmentDatastore.GetInstance();
            // The first user has one finger and the second none, which is why IsUserEnrolled is
            // expected to give 0 for the first and 1 for the second.
            Sensor.Save(new EDSUser { Name = "ann", Domain = "HOME", FUSEnabled = true, QLEnabled = false, LEDColor = "#FF102030", Fingers = { new FingerTemplate(eFingerType.RightIndex, new byte[] { 1 }) } },
                new EDSUser { Name = "bob", Domain = "HOME" });
        }

        [Fact]
        public void SettingsRoundTripAndUnknownUsersKeepTheCallersValue()
        {
            int updates = 0;
            EDSUpdatedEventDelegate counter = () => updates++;
            m_objEDS.EDSUpdatedHandler += counter;
            // Each setter should raise EDSUpdatedHandler once, giving the count of 2; mixed-case
            // user and domain still reach the stored user.
            m_objEDS.SetTouchToLaunchStatus("ANN", "home", 1);
            m_objEDS.SetRunFromTTLStatus("ann", "HOME", 1);
            m_objEDS.EDSUpdatedHandler -= counter;
            Assert.Equal(2, updates);

            // Each starting value differs from its expected result, so every getter is seen to
            // write: fus goes from false to true, ql from true to false, led from false to true
            // and color from empty to the stored colour.
            bool fus = false, ql = true, led = false;
            string color = "";
            int ttl, start;
            m_objEDS.GetFusFlag("Ann", "Home", ref fus);
            m_objEDS.GetQLFlag("Ann", "Home", ref ql);
            m_objEDS.GetLEDEnabled("Ann", "Home", ref led);
            m_objEDS.GetLEDColor("Ann", "Home", ref color);
            m_objEDS.GetTouchToLaunchStatus("ann", "HOME", out ttl);
            m_objEDS.GetShowStartWindowAgainStatus("ann", "HOME", out start);
            Assert.Equal(new object[] { true, false, true, "#FF102030", 1, 0 }, new object[] { fus, ql, led, color, ttl, start });
            EDSUser ann;
            Assert.True(m_objEDS.GetUser("ann", "HOME", out ann));
            Assert.Equal(1, ann.RunFromTTLStatus);

            // Starts true so that the lookup with the wrong domain can be seen to leave it
            // untouched.
            bool unknown = true;
            m_objEDS.GetFusFlag("ann", "OTHER", ref unknown);
            m_objEDS.GetTouchToLaunchStatus("carl", "HOME", out ttl);
            Assert.True(unknown);
            Assert.Equal(1, ttl);
            // Here 0 means enrolled: the first user has a finger, the second has none.
            Assert.Equal(0, m_objEDS.IsUserEnrolled("ann", "HOME"));
            Assert.Equal(1, m_objEDS.IsUserEnrolled("bob", "HOME"));
        }

        [Fact]
        public void AutoLogonAndFastUserSwitchInfoAreStored()
        {
            Assert.False(m_objEDS.GetFusUser("ann", "HOME", false, false));
            Assert.True(m_objEDS.GetFusUser("bob", "HOME", true, true));

            EDSUserCollection users;
            Assert.Equal((int)EDSStatus.STATUS_EDS_SUCCESS, m_objEDS.GetAllUsersInfo(out users));
            // No user matches this name, so false is returned; the second call matches regardless
            // of case and edits the collection passed by ref.
            Assert.False(m_objEDS.SetAutoLogonUsers(ref users, "carl", "HOME", "x"));
            Assert.True(m_objEDS.SetAutoLogonUsers(ref users, "ANN", "home", "secret"));
            // The edited collection is written back here, before GetAllUsersInfo reads it again.
            m_objEDS.Save(users);
            Assert.True(m_objEDS.SaveFUSInfo("ann", "HOME", "secret"));

            m_objEDS.GetAllUsersInfo(out users);
            Assert.True(users.Users[0].AutoLogon);
            Assert.Equal("secret", users.Users[0].Password);
            Assert.Equal(new[] { "ann", "HOME", "secret" }, new[] { users.FUSUserName, users.FUSDomain, users.FUSPassword });

            // Clearing is checked by reading the collection again and expecting the flag set above
            // to be false.
            m_objEDS.ClearAutoLogonUser();
            m_objEDS.GetAllUsersInfo(out users);
            Assert.False(users.Users[0].AutoLogon);
        }
    }
}
