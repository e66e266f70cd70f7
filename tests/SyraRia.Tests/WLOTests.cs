/*
 * Tests the singleton website log-on module against shared sensor and environment state. One test
 * saves logons for two sites, reads them back per site, removes them one at a time and then all at
 * once, and counts update events along the way. The other test enrolls fingers and checks that
 * password details open only for the process user's finger.
 */
using System;
using System.Collections;
using SyraRia.EDS;
using SyraRia.OAE.Domain;
using SyraRia.WDS;
using SyraRia.WLO;
using Xunit;

namespace SyraRia.Tests
{
    /// <summary>
    /// xUnit runs classes in the same named collection one after another, so tests sharing the
    /// singleton and sensor do not overlap.
    /// </summary>
    [Collection("env")]
    public class WLOTests
    {
        /// <summary>
        /// The process user's enrolled template, and the touch that should unlock password details.
        /// </summary>
        public static readonly byte[] CurrentUsersFinger = { 1, 2, 3, 4, 5 };

        /// <summary>
        /// xUnit creates a new instance for each test, so the environment is initialized before
        /// every test.
        /// </summary>
        public WLOTests()
        {
            TestEnvironment.Init();
        }

        /// <summary>Enrolls only CurrentUsersFinger for the process user and another user's finger.</summary>
        internal static void EnrollCurrentUser()
        {
            Sensor.Reset();
            EDSUser me = new EDSUser { Name = Environment.UserName, Domain = Environment.UserDomainName };
            me.Fingers.Add(new FingerTemplate(eFingerType.RightIndex, CurrentUsersFinger));
            EDSUser other = new EDSUser { Name = "other", Domain = Environment.UserDomainName };
            // This template differs from the process user's, so touching it should be refused.
            other.Fingers.Add(new FingerTemplate(eFingerType.RightIndex, new byte[] { 9, 9, 9 }));
            Sensor.Save(me, other);
        }

        [Fact]
        public void SavedLogonsAreListedPerSiteAndRemoved()
        {
            CWebsiteLogOnModule wlo = CWebsiteLogOnModule.GetInstance();
            int updates = 0;
            CWebsiteLogOnModule.WDSUpdateDelegate counter = () => updates++;
            wlo.OnWDSUpdated += counter;
            try
            {
                WDSUser user = WDSTests.UserWithSite("www.example.com", "bob", "amy", "bob");
                // Only the second site's entries are appended to the same user, so one save covers
                // both sites.
                user.Websites.AddRange(WDSTests.UserWithSite("mail.example.org", null, "carl").Websites);
                wlo.SaveLogInfromDatagrid(user);

                Hashtable sites;
                wlo.GetLogInPolicyForSites(out sites);
                Assert.Equal(2, sites.Count);
                // The table maps each site to an ArrayList of WebNamesAndStatus entries.
                ArrayList signIns = (ArrayList)sites["www.example.com"];
                Assert.Equal(2, signIns.Count);
                WebNamesAndStatus bob = (WebNamesAndStatus)signIns[1];
                Assert.Equal("bob", bob.m_strUserID);
                Assert.Equal("pw-bob", bob.m_strPassword);
                Assert.True(bob.b_IsDefaultInQL);
                Assert.False(((WebNamesAndStatus)signIns[0]).b_IsDefaultInQL);
                Assert.Equal("https://www.example.com/login", bob.m_strFullAddress);

                wlo.RemoveProfile("www.example.com", "bob");
                wlo.RemoveProfile("mail.example.org", "carl");
                wlo.GetLogInPolicyForSites(out sites);
                Assert.Single(sites);
                Assert.Single((ArrayList)sites["www.example.com"]);

                wlo.RemoveAllWebsite();
                wlo.GetLogInPolicyForSites(out sites);
                Assert.Empty(sites);
                // Four updates: one for the save, one for each of the two removals, and one for
                // removing all sites.
                Assert.Equal(4, updates);
            }
            finally
            {
                // The module is a singleton that outlives this test, so the handler is detached to
                // stop it counting events from other tests.
                wlo.OnWDSUpdated -= counter;
            }
        }

        [Fact]
        public void PasswordsAreShownOnlyForTheCurrentUsersFinger()
        {
            EnrollCurrentUser();
            CWebsiteLogOnModule wlo = CWebsiteLogOnModule.GetInstance();
            Sensor.Touch(new byte[] { 9, 9, 9 });
            Assert.False(wlo.ShowPasswordDetails("www.example.com", 1));
            Sensor.Touch(CurrentUsersFinger);
            Assert.True(wlo.ShowPasswordDetails("www.example.com", 2));
        }
    }
}
