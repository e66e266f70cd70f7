/*
 * Checks how the website datastore picks a quick-launch profile. A user is saved with one site and
 * its account profiles through the log-on module's SaveLogInfromDatagrid. The profile is then
 * looked up through the datastore singleton by user, domain and address. The test expects the
 * site's default account to be returned, no match for another host, and nothing after the user is
 * cleaned up. A site without a default account returns NotFound.
 */
using System;
using SyraRia.WDS;
using SyraRia.WLO;
using Xunit;

namespace SyraRia.Tests
{
    [Collection("env")]
    public class WDSTests
    {
        public WDSTests()
        {
            // Each test reinitialises the environment so stored sites from earlier tests do not
            // affect lookups.
            TestEnvironment.Init();
        }

        internal static WDSUser UserWithSite(string address, string defaultAccount, params string[] accounts)
        {
            WDSUser user = new WDSUser { Name = Environment.UserName, Domain = Environment.UserDomainName };
            WDSWebsite site = new WDSWebsite { Name = address, QLAccountName = defaultAccount };
            foreach (string account in accounts)
                site.AddProfile(new WDSProfile { UserID = account, Password = "pw-" + account, FormId = "login", FullAddress = "https://" + address + "/login" });
            user.AddWebsite(site);
            return user;
        }

        [Fact]
        public void QuickLaunchProfileIsTheSitesDefaultAccountWhenItHasOne()
        {
            CWebsiteLogOnModule.GetInstance().SaveLogInfromDatagrid(UserWithSite("www.example.com", "bob", "amy", "bob"));
            CWebsiteLogOnDatastore wds = CWebsiteLogOnDatastore.GetInstance();

            WDSProfile profile;
            Assert.Equal((int)CWebsiteLogOnDatastore.eUpdateStatus.WDSUpdate_OK,
                wds.GetQLProfile(Environment.UserName, Environment.UserDomainName, "http://www.example.com/start", out profile));
            Assert.Equal("bob", profile.UserID);
            Assert.Equal("pw-bob", profile.Password);
            Assert.NotEqual((int)CWebsiteLogOnDatastore.eUpdateStatus.WDSUpdate_OK,
                wds.GetQLProfile(Environment.UserName, Environment.UserDomainName, "http://other.example/", out profile));

            // An upper-case name is passed here, and the next assertion expects the user's data to
            // be gone anyway.
            wds.CleanUpUser(Environment.UserName.ToUpper(), Environment.UserDomainName);
            Assert.NotEqual((int)CWebsiteLogOnDatastore.eUpdateStatus.WDSUpdate_OK,
                wds.GetQLProfile(Environment.UserName, Environment.UserDomainName, "www.example.com", out profile));

            // A site without a default account has no quick-launch profile.
            CWebsiteLogOnModule.GetInstance().SaveLogInfromDatagrid(UserWithSite("nodefault.example", null, "amy"));
            // Without a default account, the expected status is NotFound in particular, not just a
            // status other than OK.
            Assert.Equal((int)CWebsiteLogOnDatastore.eUpdateStatus.WDSUpdate_NotFound,
                wds.GetQLProfile(Environment.UserName, Environment.UserDomainName, "nodefault.example", out profile));
        }
    }
}
