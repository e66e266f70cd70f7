/*
 * Covers the manager application's fingerprint verification, user listings, IPC URL handler and
 * GINA registry switch. FPRTests share the env collection, while ManageUserTests use the alone
 * collection, which disables parallelization, because they change the process's effective user ID.
 * The User helper gives each finger a one-byte template equal to the finger type's value, so a
 * test picks which enrolled finger a touch matches by queuing that byte. ServerHost is created in
 * a separate application domain and reached through remoting, so products the server shows are
 * recorded there and read back through its Products property.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Runtime.InteropServices;
using System.Runtime.Remoting;
using SyraRia.EDS;
using SyraRia.FPR;
using SyraRia.OAE;
using SyraRia.OAE.Domain;
using SyraRia.TBAUtilities;
using Xunit;

namespace SyraRia.Tests
{
    /// <summary>The manager application's classes that need no WPF: InitialSetup, ManageUser, URLHandlerServer, GINA.</summary>
    [Collection("env")]
    public class FPRTests
    {
        public FPRTests()
        {
            Sensor.Reset();
        }

        /// <summary>A user whose every finger's template is the one-byte sample (byte)finger.</summary>
        internal static EDSUser User(string name, string domain, params eFingerType[] fingers)
        {
            EDSUser user = new EDSUser { Name = name, Domain = domain };
            user.Fingers.AddRange(fingers.Select(f => new FingerTemplate(f, new byte[] { (byte)f })));
            return user;
        }

        [Fact]
        public void EnrolledSessionUserIsVerifiedByHisFinger()
        {
            Sensor.Save(User("ann", "HOME", eFingerType.RightRing, eFingerType.LeftIndex));
            InitialSetup setup = new InitialSetup();
            int[] ids;
            int count;
            // Only the first count entries of ids are valid; they come back in the order the
            // fingers were saved.
            Assert.True(setup.IsEnrolledUser("ann", "HOME", out ids, out count));
            Assert.Equal(new[] { (int)eFingerType.RightRing, (int)eFingerType.LeftIndex }, ids.Take(count));

            // Two samples for two calls: the left index answers IsUserVerified and the right ring
            // IsUserVerifiedForLock.
            Sensor.Touch(new byte[] { (byte)eFingerType.LeftIndex }, new byte[] { (byte)eFingerType.RightRing });
            Assert.True(setup.IsUserVerified("ann", "HOME"));
            Assert.True(setup.IsUserVerifiedForLock("ann", "HOME"));

            // A later verification that ends in a capture error is no match.
            IOAE sensor = COAE.GetInstance();
            // Each verification is aborted from the callback while it runs, and both calls must
            // then report no match.
            Sensor.When(sensor.IsAuthenticationInProgress, delegate { sensor.AbortAuthenticationTransaction(); });
            Assert.False(setup.IsUserVerified("ann", "HOME"));
            Sensor.When(sensor.IsAuthenticationInProgress, delegate { sensor.AbortAuthenticationTransaction(); });
            Assert.False(setup.IsUserVerifiedForLock("ann", "HOME"));
        }

        [Fact]
        public void AnotherUsersFingerVerifiesNeitherForTheManagerNorForTheLock()
        {
            Sensor.Save(User("ann", "HOME", eFingerType.RightRing), User("bob", "HOME", eFingerType.LeftThumb));
            // Three samples for three calls: the other user's finger fails the manager check and
            // the first lock check, and the user's own right ring passes the second lock check.
            Sensor.Touch(new byte[] { (byte)eFingerType.LeftThumb }, new byte[] { (byte)eFingerType.LeftThumb }, new byte[] { (byte)eFingerType.RightRing });
            Assert.False(new InitialSetup().IsUserVerified("ann", "HOME"));
            Assert.False(new InitialSetup().IsUserVerifiedForLock("ann", "HOME"));
            Assert.True(new InitialSetup().IsUserVerifiedForLock("ann", "HOME"));
        }

        [Fact]
        public void UserWithoutFingersIsNotEnrolledAndAnEmptyStoreHasNoEnrolledUser()
        {
            InitialSetup setup = new InitialSetup();
            int[] ids;
            int count;
            Assert.False(setup.IsAnyUserEnrolledInSyraRia());
            // With an empty store the count comes back as 0; after another user is saved the store
            // has an enrollment, yet this user still has none.
            Assert.False(setup.IsEnrolledUser("ann", "HOME", out ids, out count));
            Assert.Equal(0, count);

            Sensor.Save(User("bob", "HOME", eFingerType.RightIndex));
            Assert.True(setup.IsAnyUserEnrolledInSyraRia());
            Assert.False(setup.IsEnrolledUser("ann", "HOME", out ids, out count));
        }

        /// <summary>
        /// The server runs in its own application domain, as in its own program: under Mono every
        /// IPC channel of a domain is named "unix", so a client channel beside it is refused.
        /// </summary>
        [Fact]
        public void IpcClientOpensThePurchasePanelForAProductWhileTheServerRuns()
        {
            // The new domain reuses this domain's setup information, so the test assembly holding
            // ServerHost can be loaded there.
            AppDomain domain = AppDomain.CreateDomain("URLHandlerServer", null, AppDomain.CurrentDomain.SetupInformation);
            try
            {
                ServerHost host = (ServerHost)domain.CreateInstanceAndUnwrap(typeof(ServerHost).Assembly.FullName, typeof(ServerHost).FullName);
                host.Start();
                URLHandlerObject handler = (URLHandlerObject)Activator.GetObject(typeof(URLHandlerObject),
                    "ipc://" + Environment.UserName + Process.GetCurrentProcess().SessionId + "/URLHandlerObject");
                bool bShown = false;
                // The server registers its channel on its own thread.
                Sensor.WaitFor(delegate
                {
                    // A RemotingException counts as the channel not being registered yet, so
                    // WaitFor keeps trying until the limit of 5; any other exception escapes.
                    try
                    {
                        bShown = handler.ShowPurchasePanelWithParams("SyraRiaPremium");
                        return true;
                    }
                    catch (RemotingException)
                    {
                        return false;
                    }
                }, 5);
                Assert.True(bShown);
                Assert.Equal(new[] { "SyraRiaPremium" }, host.Products);

                host.Stop();
                // After StopServer the call returns false without throwing, and no product is
                // added.
                Assert.False(handler.ShowPurchasePanelWithParams("Other"));
                Assert.Single(host.Products);
            }
            finally
            {
                // The server's domain is unloaded even when an assertion fails.
                AppDomain.Unload(domain);
            }
        }

        public class ServerHost : MarshalByRefObject
        {
            /// <summary>
            /// Created with ServerHost inside the server domain, so the server runs there and not
            /// in the test domain.
            /// </summary>
            private readonly URLHandlerServer m_Server = new URLHandlerServer();
            private readonly List<string> m_Products = new List<string>();

            public string[] Products
            {
                // The array is a copy taken under the lock, so the caller in the other domain gets
                // the products as they were at that moment.
                get { lock (m_Products) return m_Products.ToArray(); }
            }

            public void Start()
            {
                m_Server.StartServer(delegate (string product) { lock (m_Products) m_Products.Add(product); });
            }

            public void Stop()
            {
                m_Server.StopServer();
            }
        }

        [Fact]
        public void GinaRegistrationIsSwitchedOnAndOffInTheRegistry()
        {
            const string winlogon = @"SOFTWARE\Microsoft\Windows NT\CurrentVersion\Winlogon";
            GINA gina = new GINA();
            // Creating the key should also set LogonType to "0" under Winlogon in HKLM, and
            // deleting it should remove the GINADLL value.
            gina.CreateGinaDLLKey();
            Assert.True(gina.IsGINAKeyExist());
            Assert.Equal("0", new CRegistryServices().GetValue((int)CRegistryServices.REGHIVES.HKLM, winlogon, "LogonType"));

            gina.DeleteGinaDLLKey();
            Assert.False(gina.IsGINAKeyExist());
            Assert.Null(new CRegistryServices().GetValue((int)CRegistryServices.REGHIVES.HKLM, winlogon, "GINADLL"));
        }
    }

    /// <summary>Runs with no other test at the same time: ManageUserTests makes the whole process a plain user for a moment.</summary>
    [CollectionDefinition("alone", DisableParallelization = true)]
    public class AloneCollection
    {
    }

    [Collection("alone")]
    public class ManageUserTests
    {
        public ManageUserTests()
        {
            Sensor.Reset();
        }

        [DllImport("libc")]
        private static extern int seteuid(uint uid);

        /// <summary>
        /// Run as root (an administrator under Mono); the plain user is the same process with the
        /// effective user nobody.
        /// </summary>
        [Fact]
        public void AdministratorListsEveryUserAndAPlainUserOnlyHimself()
        {
            string me = Environment.UserName;
            // The second user is the current account, so it stays visible after the switch to the
            // plain user.
            Sensor.Save(FPRTests.User("ann", "HOME", eFingerType.RightIndex, eFingerType.LeftIndex), FPRTests.User(me, Environment.UserDomainName, eFingerType.RightThumb));
            ManageUser manageUser = new ManageUser();

            Assert.Equal("Administrator", new CLoginUserUtilities().GetCurrentUserGroup());
            // As administrator every enrolled user is listed with a finger count, and the detailed
            // listing has one entry per finger with its index and name.
            Assert.Equal(new[] { "ann 2", me + " 1" }, manageUser.GetAllEnrolledUser().Select(u => u.UserName + " " + u.FingerCount));
            Assert.Equal(new[] { "ann 1 343", "ann 6 254", me + " 5 347" },
                manageUser.GetAllEnrolledUserInfo().Select(u => u.UserName + " " + (int)u.FingerIndex + " " + u.FingerName));
            // After these listings the static list holds two entries, one per enrolled user.
            Assert.Equal(2, ManageUser.m_lstManageUserData.Count);

            // seteuid returns 0 on success; 65534 is the plain user named in the summary, under
            // whom the group becomes User and the listings keep only the current account.
            Assert.Equal(0, seteuid(65534));
            try
            {
                Assert.Equal("User", new CLoginUserUtilities().GetCurrentUserGroup());
                Assert.Equal(new[] { me + " 1" }, manageUser.GetAllEnrolledUser().Select(u => u.UserName + " " + u.FingerCount));
                Assert.Equal(new[] { me + " 5 347" }, manageUser.GetAllEnrolledUserInfo().Select(u => u.UserName + " " + (int)u.FingerIndex + " " + u.FingerName));
            }
            finally
            {
                // Effective user ID 0 is root; restoring it in finally returns the process to
                // administrator even when an assertion fails.
                seteuid(0);
            }
        }
    }
}
