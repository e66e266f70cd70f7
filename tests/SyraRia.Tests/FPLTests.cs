/*
 * Tests file and folder locking: a locked file is replaced by a .fpl file whose body differs from
 * the content and is listed, and a touch by a finger enrolled to the current user unlocks it. The
 * constructor enrolls the current user through WLOTests.EnrollCurrentUser and takes a working
 * folder from TouchControlData.Folder. IsListed asks a new FileProgramLock each time, so its
 * answer does not come from the instance a test used to lock or unlock.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using SyraRia.EDS;
using SyraRia.ENRL;
using SyraRia.FPL;
using SyraRia.OAE.Domain;
using Xunit;

namespace SyraRia.Tests
{
    [Collection("env")]
    public class FPLTests
    {
        private readonly string m_strFolder;

        public FPLTests()
        {
            WLOTests.EnrollCurrentUser();
            m_strFolder = TouchControlData.Folder();
        }

        private static bool IsListed(string strPath)
        {
            return new FileProgramLock().GetLockedFilesAndPrograms().Any(item => item.FilePath == strPath);
        }

        [Fact]
        public void LockedFileIsEncryptedAndOnlyTheOwnersFingerRestoresIt()
        {
            string strFile = Path.Combine(m_strFolder, "secret.txt");
            // Each byte is i*7 cut to a byte (i = 37 gives 259, stored as 3), so the content is
            // not one repeated value and its tail can be compared with the locked file's tail.
            byte[] abContent = Enumerable.Range(0, 5000).Select(i => (byte)(i * 7)).ToArray();
            File.WriteAllBytes(strFile, abContent);
            FileProgramLock fpl = new FileProgramLock();
            byte[] abLeftIndex = { 6, 6, 6 };
            EDSUser me = new EDSUser { Name = Environment.UserName, Domain = Environment.UserDomainName };
            me.Fingers.Add(new FingerTemplate(eFingerType.RightIndex, WLOTests.CurrentUsersFinger));
            me.Fingers.Add(new FingerTemplate(eFingerType.LeftIndex, abLeftIndex));
            EDSUser other = new EDSUser { Name = "other", Domain = Environment.UserDomainName };
            other.Fingers.Add(new FingerTemplate(eFingerType.RightIndex, new byte[] { 9, 9, 9 }));
            Sensor.Save(me, other);

            fpl.LockFiles(new[] { strFile }, null);
            // The finger deleted after locking is the one from WLOTests; the later unlock must
            // succeed with the owner's remaining left index finger.
            CEnrollmentModule.GetInstance().DeleteEnrolledFinger(Environment.UserName, Environment.UserDomainName, (int)eFingerType.RightIndex);
            Assert.False(File.Exists(strFile));
            byte[] abLocked = File.ReadAllBytes(strFile + ".fpl");
            // Skip(1000) of 5000 bytes leaves the last 4000, which must not equal the last 4000
            // bytes of the .fpl file, so the body is not stored as written.
            Assert.False(abLocked.Skip(abLocked.Length - 4000).SequenceEqual(abContent.Skip(1000)));
            Assert.True(IsListed(strFile));

            // A finger enrolled to another user leaves the file locked and the .fpl file in place.
            Sensor.Touch(new byte[] { 9, 9, 9 });
            fpl.Unlock(new List<string> { strFile }, null);
            Assert.False(File.Exists(strFile));
            Assert.True(File.Exists(strFile + ".fpl"));

            // The owner's remaining finger should restore the exact bytes, remove the .fpl file
            // and drop the entry from the list.
            Sensor.Touch(abLeftIndex);
            fpl.Unlock(new List<string> { strFile }, null);
            Assert.Equal(abContent, File.ReadAllBytes(strFile));
            Assert.False(File.Exists(strFile + ".fpl"));
            Assert.False(IsListed(strFile));
        }

        [Fact]
        public void FolderLockLocksEveryFileBelowIt()
        {
            Directory.CreateDirectory(Path.Combine(m_strFolder, "sub"));
            // One file sits in a sub-folder, so the test shows the lock reaching below the top
            // folder.
            string[] astrFiles = { Path.Combine(m_strFolder, "a.doc"), Path.Combine(m_strFolder, "sub", "b.exe") };
            foreach (string strFile in astrFiles)
                File.WriteAllText(strFile, strFile);

            new FileProgramLock().LockFolder(m_strFolder, null);
            foreach (string strFile in astrFiles)
            {
                Assert.False(File.Exists(strFile));
                Assert.True(File.Exists(strFile + ".fpl"));
                Assert.True(IsListed(strFile));
            }
        }

        [Fact]
        public void LockedFileGoneFromDiskIsReportedAndForgotten()
        {
            string strFile = Path.Combine(m_strFolder, "gone.txt");
            File.WriteAllText(strFile, "x");
            FileProgramLock fpl = new FileProgramLock();
            fpl.LockFiles(new[] { strFile }, null);
            ManualResetEvent updated = new ManualResetEvent(false);
            fpl.eventFPLdataUpdate += () => updated.Set();
            // ApplyWatcher is called after the handler is attached, so the update raised by
            // deleting the .fpl file below is not missed; the wait gives up after 10000 ms.
            fpl.ApplyWatcher();

            File.Delete(strFile + ".fpl");
            Assert.True(updated.WaitOne(10000));
            // The entry stays listed after the update; only RemoveLockedFilesAndPrograms, given
            // the .fpl path, removes it.
            Assert.True(IsListed(strFile));

            fpl.RemoveLockedFilesAndPrograms(new List<string> { strFile + ".fpl" });
            Assert.False(IsListed(strFile));
        }
    }
}
