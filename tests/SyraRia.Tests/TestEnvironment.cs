/*
 * Gives the whole test run one temporary root, with the data and sensor folders exported through
 * environment variables. Root is computed once when the type initialises. Init can run repeatedly,
 * since CreateDirectory leaves existing folders alone.
 */
using System;
using System.IO;
namespace SyraRia.Tests
{
    /// <summary>Points the data and sensor folders at one fresh temporary folder per test run.</summary>
    public static class TestEnvironment
    {
        public static readonly string Root = Path.Combine(Path.GetTempPath(), "syraria-tests-" + Guid.NewGuid().ToString("N"));
        public static string DataDir { get { return Path.Combine(Root, "data"); } }
        public static string SensorDir { get { return Path.Combine(Root, "sensor"); } }
        public static void Init()
        {
            Environment.SetEnvironmentVariable("SYRARIA_DATA_DIR", DataDir);
            Environment.SetEnvironmentVariable("SYRARIA_SENSOR_DIR", SensorDir);
            Directory.CreateDirectory(DataDir);
            Directory.CreateDirectory(SensorDir);
        }
    }
}
