/*
 * Drives finger enrollment through the enrollment module with samples queued on the test sensor,
 * and checks the progress events, the stored templates, abort handling and the removal of fingers
 * and users. Enroll attaches a progress handler for exactly one EnrollFinger call and detaches it
 * in finally, so the list holds the progress of that call alone.
 */
using System.Collections.Generic;
using SyraRia.AUTH;
using SyraRia.EDS;
using SyraRia.ENRL;
using SyraRia.OAE.Domain;
using Xunit;

namespace SyraRia.Tests
{
    [Collection("env")]
    public class ENRLTests
    {
        /// <summary>
        /// xUnit makes a new instance for each test, so this list starts empty in every test.
        /// </summary>
        private readonly List<eEnrollmentProgress> m_lstProgress = new List<eEnrollmentProgress>();

        public ENRLTests()
        {
            Sensor.Reset();
        }

        private bool Enroll(string user, eFingerType finger)
        {
            // The handler checks that every progress event names the finger being enrolled before
            // recording it.
            EnrollmentProgressDelegate handler = (progress, f) => { Assert.Equal(finger, f); m_lstProgress.Add(progress); };
            CEnrollmentModule.GetInstance().EnrollmentProgressUpdate += handler;
            try
            {
                return CEnrollmentModule.GetInstance().EnrollFinger(user, "HOME", finger);
            }
            finally
            {
                CEnrollmentModule.GetInstance().EnrollmentProgressUpdate -= handler;
            }
        }

        [Fact]
        public void ThreeGoodSwipesStoreTheTemplateAndADifferentSwipeIsBad()
        {
            byte[] sample = { 7, 7, 1 };
            int updates = 0;
            EDSUpdatedEventDelegate counter = () => updates++;
            CEnrollmentDatastore.GetInstance().EDSUpdatedHandler += counter;
            // Four samples in order: the second differs from the first, so the expected progress
            // shows it as a BadSwipe between the first and second swipes, and the third and fourth
            // match and finish the enrollment.
            Sensor.Touch(sample, new byte[] { 7, 7, 2 }, sample, sample);
            bool enrolled = Enroll("ann", eFingerType.LeftMiddle);
            CEnrollmentDatastore.GetInstance().EDSUpdatedHandler -= counter;

            Assert.True(enrolled);
            Assert.Equal(new[] { eEnrollmentProgress.FirstSwipe, eEnrollmentProgress.BadSwipe, eEnrollmentProgress.SecondSwipe,
                eEnrollmentProgress.ThirdSwipe, eEnrollmentProgress.Success }, m_lstProgress.ToArray());
            // One successful enrollment should cause exactly one datastore update.
            Assert.Equal(1, updates);
            int[] fingers;
            // Mixed-case user and domain find the same record; the result 1 matches the one finger
            // ID returned.
            Assert.Equal(1, CEnrollmentModule.GetInstance().GetEnrolledFingerIDs("ANN", "home", out fingers));
            Assert.Equal(new[] { (int)eFingerType.LeftMiddle }, fingers);
            Assert.Equal(0, CEnrollmentDatastore.GetInstance().IsUserEnrolled("ann", "HOME"));

            // The same sample now matches the stored template, so the lock verification is
            // expected to return 1.
            Sensor.Touch(sample);
            Assert.Equal(1, CAuthenticationModule.GetInstance().VerifyUserForLock("ann", "HOME"));
        }

        [Fact]
        public void AbortEndsAWaitingEnrollmentWithoutStoringIt()
        {
            Sensor.Touch(new byte[] { 3 });
            // Only one sample is queued, so the enrollment is still waiting for a second swipe
            // when the first swipe is reported and the abort is run.
            Sensor.When(() => m_lstProgress.Contains(eEnrollmentProgress.FirstSwipe), CEnrollmentModule.GetInstance().AbortEnrollment);
            Assert.False(Enroll("ann", eFingerType.RightThumb));
            Assert.Equal(new[] { eEnrollmentProgress.FirstSwipe, eEnrollmentProgress.Aborted }, m_lstProgress.ToArray());
            // The aborted enrollment stores nothing, so the user still counts as not enrolled (1).
            Assert.Equal(1, CEnrollmentDatastore.GetInstance().IsUserEnrolled("ann", "HOME"));
        }

        [Fact]
        public void UsersWithoutFingersAreNotListedAsEnrolled()
        {
            Sensor.Save(new EDSUser { Name = "ann", Domain = "HOME", Fingers = { new FingerTemplate(eFingerType.RightIndex, new byte[] { 1 }), new FingerTemplate(eFingerType.LeftIndex, new byte[] { 2 }) } },
                new EDSUser { Name = "bob", Domain = "HOME", Fingers = { new FingerTemplate(eFingerType.RightIndex, new byte[] { 3 }) } });

            // Removing the second user's only finger leaves him with none, so the enrolled list no
            // longer includes him, and the first user keeps only LeftIndex.
            CEnrollmentModule.GetInstance().DeleteEnrolledFinger("BOB", "home", (int)eFingerType.RightIndex);
            CEnrollmentModule.GetInstance().DeleteEnrolledFinger("ann", "HOME", (int)eFingerType.RightIndex);
            List<UserInfo> enrolled;
            Assert.True(CEnrollmentModule.GetInstance().GetAllEnrolledUserInfo(out enrolled));
            Assert.Equal("ann", Assert.Single(enrolled).UserName);
            Assert.Equal(new[] { eFingerType.LeftIndex }, enrolled[0].FingerIndexList.ToArray());
            // 1 while one enrolled user remains; deleting that user should bring it to 0.
            Assert.Equal(1, CEnrollmentDatastore.GetInstance().IsEnrollmentExistsForAnyUser());

            CEnrollmentModule.GetInstance().DeleteEnrolledUser("ann", "HOME");
            Assert.Equal(0, CEnrollmentDatastore.GetInstance().IsEnrollmentExistsForAnyUser());
        }
    }
}
