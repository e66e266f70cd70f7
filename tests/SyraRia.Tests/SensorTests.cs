using System;
using System.IO;
using System.Threading;
using SyraRia.EDS;

namespace SyraRia.Tests
{
    /// <summary>
    /// Drives the sensor stand-in (touches are .finger files in the sensor folder, oldest first),
    /// stores EDS users and waits for conditions, for every test class.
    /// </summary>
    internal static class Sensor
    {
        private static int m_iCount;

        /// <summary>Empties the sensor folder and EDS.xml (through EDS, so no change from disk is reported later).</summary>
        public static void Reset()
        {
            TestEnvironment.Init();
            foreach (string file in Directory.GetFiles(TestEnvironment.SensorDir))
                File.Delete(file);
            CEnrollmentDatastore.GetInstance().Save(new EDSUserCollection());
        }

        public static void Save(params EDSUser[] users)
        {
            EDSUserCollection collection = new EDSUserCollection();
            collection.Users.AddRange(users);
            CEnrollmentDatastore.GetInstance().Save(collection);
        }

        public static void Touch(params byte[][] samples)
        {
            foreach (byte[] sample in samples)
            {
                int i = Interlocked.Increment(ref m_iCount);
                string file = Path.Combine(TestEnvironment.SensorDir, "touch" + i.ToString("D6") + ".finger");
                File.WriteAllBytes(file, sample);
                File.SetLastWriteTimeUtc(file, new DateTime(2000, 1, 1, 0, 0, 0, DateTimeKind.Utc).AddSeconds(i));
            }
        }

        /// <summary>Runs the action on another thread once the condition holds (checked for up to 10 s).</summary>
        public static Thread When(Func<bool> condition, Action action)
        {
            Thread thread = new Thread(delegate ()
            {
                WaitFor(condition, 10);
                action();
            });
            thread.IsBackground = true;
            thread.Start();
            return thread;
        }

        /// <summary>Checks the condition every 20 ms, at most the given seconds; true once it holds.</summary>
        public static bool WaitFor(Func<bool> condition, int seconds = 15)
        {
            DateTime until = DateTime.UtcNow.AddSeconds(seconds);
            while (!condition())
            {
                if (DateTime.UtcNow >= until)
                    return false;
                Thread.Sleep(20);
            }
            return true;
        }
    }
}
