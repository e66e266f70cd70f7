/*
 * Runs the authentication module against the test sensor: an identification aborted while it
 * waits, and the reports raised when the sensor goes away and comes back. Each test starts from
 * Sensor.Reset, and sharing the env collection keeps these tests from running at the same time as
 * the other classes in it.
 */
using System.Collections.Generic;
using SyraRia.AUTH;
using SyraRia.OAE;
using Xunit;

namespace SyraRia.Tests
{
    [Collection("env")]
    public class AUTHTests
    {
        private const string Key = "K3yOfSixteenChrs";
        private const string IV = "Iv8Chars";

        public AUTHTests()
        {
            Sensor.Reset();
        }

        [Fact]
        public void AbortEndsAWaitingIdentifyWithMinusTwo()
        {
            IOAE sensor = COAE.GetInstance();
            bool inTransaction = false;
            // The callback aborts from inside the open identification, and it records
            // IsTransactionInProgress at that moment so the test can check that the abort came
            // while a transaction was open.
            Sensor.When(sensor.IsAuthenticationInProgress, delegate
            {
                inTransaction = sensor.IsTransactionInProgress();
                sensor.AbortAuthenticationTransaction();
            });
            List<int> codes = new List<int>();
            IdentificationForTouchControlDelegate handler = (code, finger, user, domain, password) => codes.Add(code);
            CAuthenticationModule.GetInstance().IdentificationUpdateForTouchControl += handler;
            int result = CAuthenticationModule.GetInstance().IdentifyUserForTouchControl(Key, IV);
            CAuthenticationModule.GetInstance().IdentificationUpdateForTouchControl -= handler;
            Assert.Equal(-2, result);
            Assert.Equal(new[] { result }, codes);
            Assert.True(inTransaction);
            Assert.False(sensor.IsAuthenticationInProgress());
        }

        [Fact]
        public void ListeningReportsTheSensorGoingAndComing()
        {
            List<bool> reports = new List<bool>();
            // The list is locked because the handler adds to it while the WaitFor conditions read
            // it.
            CheckSensorForFPRDelegate handler = connected => { lock (reports) reports.Add(connected); };
            CAuthenticationModule.GetInstance().CheckSensorForFPR += handler;
            CAuthenticationModule.GetInstance().ListenSensorEvent(true);
            try
            {
                // Deleting the sensor directory takes the sensor away, which should give one false
                // report; Init brings it back, which should give a second, true, report.
                System.IO.Directory.Delete(TestEnvironment.SensorDir, true);
                Sensor.WaitFor(() => { lock (reports) return reports.Count == 1; }, 10);
                TestEnvironment.Init();
                Sensor.WaitFor(() => { lock (reports) return reports.Count == 2; }, 10);
            }
            finally
            {
                // Listening stops and the environment is restored in finally, so a failed wait
                // leaves no listener and no missing sensor behind.
                CAuthenticationModule.GetInstance().ListenSensorEvent(false);
                CAuthenticationModule.GetInstance().CheckSensorForFPR -= handler;
                TestEnvironment.Init();
            }
            lock (reports)
                Assert.Equal(new[] { false, true }, reports.ToArray());
        }
    }
}
