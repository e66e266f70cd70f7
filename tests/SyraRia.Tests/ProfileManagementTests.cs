/*
 * Round-trips enrolled users through a passphrase-protected export file. Helpers write and read
 * users directly in the enrollment datastore. Each test can therefore delete, change or restore
 * users, then check what an import brought back and what it left alone.
 */
using System;
using System.Collections.Generic;
using System.IO;
using SyraRia.EDS;
using SyraRia.OAE.Domain;
using SyraRia.ProfileManagement;
using Xunit;

namespace SyraRia.Tests
{
    [Collection("env")]
    public class ProfileManagementTests
    {
        /// <summary>
        /// A fresh file name per test instance, because xUnit builds a new instance for each test.
        /// </summary>
        private readonly string m_strFile = Path.Combine(TestEnvironment.Root, Guid.NewGuid().ToString("N") + ".tsd");

        public ProfileManagementTests()
        {
            TestEnvironment.Init();
        }

        /// <summary>
        /// Loads the whole user collection and drops every user with a listed name. When bPresent,
        /// it adds that user back with the password "pw-" plus the name and one LeftIndex template
        /// of {4, 2, name length}; "ann" gets {4, 2, 3}. The whole collection is then saved back.
        /// </summary>
        private static void SetUsers(bool bPresent, params string[] astrNames)
        {
            EDSUserCollection users;
            CEnrollmentDatastore.GetInstance().GetAllUsersInfo(out users);
            foreach (string strName in astrNames)
            {
                users.Users.RemoveAll(u => u.Name == strName);
                if (bPresent)
                {
                    EDSUser user = new EDSUser { Name = strName, Domain = "CORP", Password = "pw-" + strName };
                    user.Fingers.Add(new FingerTemplate(eFingerType.LeftIndex, new byte[] { 4, 2, (byte)strName.Length }));
                    users.Users.Add(user);
                }
            }
            CEnrollmentDatastore.GetInstance().Save(users);
        }

        private static EDSUser User(string strName)
        {
            EDSUser user;
            // The domain is asked for in lower case, though users are stored under "CORP"; a
            // missing user comes back as null.
            CEnrollmentDatastore.GetInstance().GetUser(strName, "corp", out user);
            return user;
        }

        [Fact]
        public void ExportedUsersAreRestoredByImport()
        {
            SetUsers(true, "ann", "bert");
            Assert.True(CProfileManagement.GetInstance().ExportSelectUserProfile("secret", m_strFile, new List<EDSUser> { User("ann"), User("bert") }));
            SetUsers(false, "ann", "bert");
            Assert.Null(User("ann"));

            // Both exported users were deleted before this import, and the import is expected to
            // return 1.
            Assert.Equal(1, CProfileManagement.GetInstance().ImportAllUserProfile("secret", m_strFile));
            Assert.Equal("pw-bert", User("bert").Password);
            Assert.Equal(new byte[] { 4, 2, 3 }, User("ann").Fingers[0].Data);
            Assert.Equal(eFingerType.LeftIndex, User("ann").Fingers[0].Finger);
        }

        [Fact]
        public void ImportRefusesAWrongPassphraseAndKeepsExistingUsers()
        {
            SetUsers(true, "carla", "dan");
            Assert.True(CProfileManagement.GetInstance().ExportAllUserProfile("right", m_strFile));

            int iWrong = CProfileManagement.GetInstance().ImportAllUserProfile("wrong", m_strFile);
            // A wrong passphrase must give none of the result codes that the successful imports
            // below produce.
            Assert.DoesNotContain(iWrong, new[] { 1, 2, 6 });
            // With both users still present, the import returns 2.
            Assert.Equal(2, CProfileManagement.GetInstance().ImportAllUserProfile("right", m_strFile));

            SetUsers(false, "dan");
            EDSUserCollection users;
            CEnrollmentDatastore.GetInstance().GetAllUsersInfo(out users);
            users.Users.Find(u => u.Name == "carla").Password = "changed";
            CEnrollmentDatastore.GetInstance().Save(users);
            // With dan deleted and carla's password changed, the import returns 6, brings dan back
            // and keeps carla's changed password.
            Assert.Equal(6, CProfileManagement.GetInstance().ImportAllUserProfile("right", m_strFile));
            Assert.NotNull(User("dan"));
            Assert.Equal("changed", User("carla").Password);
        }
    }
}
