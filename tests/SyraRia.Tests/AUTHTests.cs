using System.Collections.Generic;
using System.Text;
using SyraRia.AUTH;
using SyraRia.EDS;
using SyraRia.OAE;
using SyraRia.OAE.Domain;
using SyraRia.TBAUtilities;
using Xunit;

namespace SyraRia.Tests
{
    [Collection("env")]
    public class AUTHTests
    {
        private static readonly byte[] AnnIndex = { 1, 2, 3 };
        private static readonly byte[] BobThumb = { 4, 5, 6 };
        private const string Key = "K3yOfSixteenChrs";
        private const string IV = "Iv8Chars";

        public AUTHTests()
        {
            Sensor.Reset();
            Sensor.Save(new EDSUser { Name = "ann", Domain = "HOME", Password = "a-pw", Fingers = { new FingerTemplate(eFingerType.RightIndex, AnnIndex) } },
                new EDSUser { Name = "bob", Domain = "HOME", Password = "b-pw", Fingers = { new FingerTemplate(eFingerType.LeftThumb, BobThumb) } });
        }

        private static List<object[]> Identify()
        {
            List<object[]> reports = new List<object[]>();
            IdentificationForTouchControlDelegate handler = (code, finger, user, domain, password) => reports.Add(new object[] { code, finger, user, domain, password });
            CAuthenticationModule.GetInstance().IdentificationUpdateForTouchControl += handler;
            int result = CAuthenticationModule.GetInstance().IdentifyUserForTouchControl(Key, IV);
            CAuthenticationModule.GetInstance().IdentificationUpdateForTouchControl -= handler;
            Assert.Single(reports);
            Assert.Equal(result, reports[0][0]);
            return reports;
        }

        private static string Decrypt(object encrypted)
        {
            byte[] plain = null;
            new CAesEncrypt().DecryptByteFromByte((byte[])encrypted, Key, IV, ref plain);
            return Encoding.Unicode.GetString(plain);
        }

        [Fact]
        public void IdentifyFindsTheUserAndFingerWithCredentialsEncryptedForTheCaller()
        {
            Sensor.Touch(BobThumb);
            object[] report = Identify()[0];
            Assert.Equal(1, report[0]);
            Assert.Equal((int)eFingerType.LeftThumb, report[1]);
            Assert.Equal("bob", Decrypt(report[2]));
            Assert.Equal("HOME", Decrypt(report[3]));
            Assert.Equal("b-pw", Decrypt(report[4]));
            Assert.ThrowsAny<System.Security.Cryptography.CryptographicException>(() =>
            {
                byte[] plain = null;
                new CAesEncrypt().DecryptByteFromByte((byte[])report[4], "AnotherSixteenCh", IV, ref plain);
            });
        }

        [Fact]
        public void IdentifyOfAnUnknownTouchGivesMinusOne()
        {
            Sensor.Touch(new byte[] { 9, 9 });
            object[] report = Identify()[0];
            Assert.Equal(-1, report[0]);
            Assert.Equal(-1, report[1]);
        }

        [Fact]
        public void AbortEndsAWaitingIdentifyWithMinusTwo()
        {
            IOAE sensor = COAE.GetInstance();
            bool inTransaction = false;
            Sensor.When(sensor.IsAuthenticationInProgress, delegate
            {
                inTransaction = sensor.IsTransactionInProgress();
                sensor.AbortAuthenticationTransaction();
            });
            Assert.Equal(-2, Identify()[0][0]);
            Assert.True(inTransaction);
            Assert.False(sensor.IsAuthenticationInProgress());
        }

        [Fact]
        public void ListeningReportsTheSensorGoingAndComing()
        {
            List<bool> reports = new List<bool>();
            CheckSensorForFPRDelegate handler = connected => { lock (reports) reports.Add(connected); };
            CAuthenticationModule.GetInstance().CheckSensorForFPR += handler;
            CAuthenticationModule.GetInstance().ListenSensorEvent(true);
            try
            {
                System.IO.Directory.Delete(TestEnvironment.SensorDir, true);
                Sensor.WaitFor(() => { lock (reports) return reports.Count == 1; }, 10);
                TestEnvironment.Init();
                Sensor.WaitFor(() => { lock (reports) return reports.Count == 2; }, 10);
            }
            finally
            {
                CAuthenticationModule.GetInstance().ListenSensorEvent(false);
                CAuthenticationModule.GetInstance().CheckSensorForFPR -= handler;
                TestEnvironment.Init();
            }
            lock (reports)
                Assert.Equal(new[] { false, true }, reports.ToArray());
        }

        [Fact]
        public void VerifyForFPRAcceptsOnlyThatUsersFinger()
        {
            List<int> codes = new List<int>();
            VerificationForFPRDelegate handler = code => codes.Add(code);
            CAuthenticationModule.GetInstance().VerificationUpdateForFPR += handler;
            Sensor.Touch(BobThumb, AnnIndex);
            CAuthenticationModule.GetInstance().VerifyUserForFPR("ANN", "home");
            CAuthenticationModule.GetInstance().VerifyUserForFPR("ANN", "home");
            CAuthenticationModule.GetInstance().VerificationUpdateForFPR -= handler;
            Assert.Equal(new[] { -1, (int)CAuthenticationModule.AuthenticationResult.VERIFIED }, codes);
        }
    }
}
