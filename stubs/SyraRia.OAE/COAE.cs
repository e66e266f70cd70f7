// Stand-in for the fingerprint sensor and its SDK (the OAE device layer). The sensor is a folder
// (SYRARIA_SENSOR_DIR, else <data folder>\Sensor): connected while it exists; a touch is a file
// "*.finger" put into it, whose bytes are the captured sample.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;

namespace SyraRia.OAE
{
    /// <summary>SDK family of the connected sensor (sensor.properties key SDKType).</summary>
    public enum eSDKType
    {
        None = 0,
        Fp3k = 1,
        TCS1 = 2
    }

    public enum eOAEEventType
    {
        OAEEventType_SensorDetected,
        OAEEventType_SensorRemoved,
        OAEEventType_LiveCaptureStarted
    }

    public class OAEEvent
    {
        public OAEEvent(eOAEEventType eventType)
        {
            EventType = eventType;
        }

        public eOAEEventType EventType { get; private set; }
    }

    public delegate void SensorStatusHandler(OAEEvent objSensorEvent);

    public interface IOAE
    {
        /// <summary>Starts watching the sensor (idempotent).</summary>
        void Initialize();
        bool IsSensorConnected();
        event SensorStatusHandler SensorStatusUpdates;
        bool IsTransactionInProgress();
        bool IsAuthenticationInProgress();
        void AbortAuthenticationTransaction();
        eSDKType GetSDKType();
        /// <summary>
        /// Blocks until a touch is there and returns its sample; null when aborted or when the
        /// sensor is removed during the wait or fnCancel (checked while waiting) says so. A sensor
        /// absent at the start is waited for.
        /// </summary>
        byte[] Capture(bool bAuthentication, Func<bool> fnCancel = null);
    }

    public class COAE : IOAE
    {
        private static readonly object m_objInstanceLock = new object();
        private static COAE m_objInstance;

        private readonly object m_objScanLock = new object();
        private readonly object m_objCaptureLock = new object();
        private readonly AutoResetEvent m_evWake = new AutoResetEvent(false);
        private readonly HashSet<string> m_setSeenTouches = new HashSet<string>(StringComparer.OrdinalIgnoreCase);
        private Thread m_objPollThread;
        private bool m_bConnected;
        private volatile bool m_bInTransaction;
        private volatile bool m_bAuthentication;
        private volatile bool m_bAbort;

        public event SensorStatusHandler SensorStatusUpdates;

        private COAE()
        {
            m_bConnected = IsSensorConnected();
        }

        public static COAE GetInstance()
        {
            lock (m_objInstanceLock)
            {
                if (m_objInstance == null)
                    m_objInstance = new COAE();
                return m_objInstance;
            }
        }

        public void Initialize()
        {
            lock (m_objInstanceLock)
            {
                if (m_objPollThread != null)
                    return;
                m_objPollThread = new Thread(delegate ()
                {
                    while (true)
                    {
                        Scan();
                        Thread.Sleep(100);
                    }
                });
                m_objPollThread.IsBackground = true;
                m_objPollThread.Name = "OAE sensor poll";
                m_objPollThread.Start();
            }
        }

        public bool IsSensorConnected()
        {
            return Directory.Exists(SensorFolder.Path);
        }

        public bool IsTransactionInProgress()
        {
            return m_bInTransaction;
        }

        public bool IsAuthenticationInProgress()
        {
            return m_bInTransaction && m_bAuthentication;
        }

        public void AbortAuthenticationTransaction()
        {
            if (IsAuthenticationInProgress())
            {
                m_bAbort = true;
                m_evWake.Set();
            }
        }

        public eSDKType GetSDKType()
        {
            eSDKType type;
            string value;
            SensorFolder.ReadProperties().TryGetValue("SDKType", out value);
            return Enum.TryParse(value, true, out type) ? type : eSDKType.None;
        }

        public byte[] Capture(bool bAuthentication, Func<bool> fnCancel = null)
        {
            lock (m_objCaptureLock)
            {
                m_bAbort = false;
                m_bAuthentication = bAuthentication;
                m_bInTransaction = true;
                try
                {
                    bool bWasConnected = IsSensorConnected();
                    while (!m_bAbort && (fnCancel == null || !fnCancel()))
                    {
                        Scan();
                        bool bConnected = IsSensorConnected();
                        if (bWasConnected && !bConnected)
                            return null;
                        bWasConnected = bConnected;
                        byte[] sample = bConnected ? TakeOldestTouch() : null;
                        if (sample != null)
                            return sample;
                        m_evWake.WaitOne(50);
                    }
                    return null;
                }
                finally
                {
                    m_bInTransaction = false;
                    m_bAuthentication = false;
                }
            }
        }

        /// <summary>Raises the events for a change of the folder or a new touch file since the last scan.</summary>
        private void Scan()
        {
            List<eOAEEventType> lstEvents = new List<eOAEEventType>();
            lock (m_objScanLock)
            {
                bool bConnected = IsSensorConnected();
                if (bConnected != m_bConnected)
                {
                    m_bConnected = bConnected;
                    lstEvents.Add(bConnected ? eOAEEventType.OAEEventType_SensorDetected : eOAEEventType.OAEEventType_SensorRemoved);
                }
                string[] touches = bConnected ? Touches().Select(f => f.Name).ToArray() : new string[0];
                if (touches.Any(name => !m_setSeenTouches.Contains(name)))
                    lstEvents.Add(eOAEEventType.OAEEventType_LiveCaptureStarted);
                m_setSeenTouches.Clear();
                m_setSeenTouches.UnionWith(touches);
            }
            foreach (eOAEEventType type in lstEvents)
            {
                SensorStatusHandler handler = SensorStatusUpdates;
                if (handler != null)
                    handler(new OAEEvent(type));
            }
        }

        private static IEnumerable<FileInfo> Touches()
        {
            try
            {
                return new DirectoryInfo(SensorFolder.Path).GetFiles("*.finger")
                    .OrderBy(f => f.LastWriteTimeUtc).ThenBy(f => f.Name, StringComparer.Ordinal).ToList();
            }
            catch (IOException)
            {
                return new FileInfo[0];
            }
        }

        /// <summary>
        /// Claims the oldest touch file that is no longer being written (by renaming it, so only one
        /// reader gets it), reads and deletes it.
        /// </summary>
        private static byte[] TakeOldestTouch()
        {
            foreach (FileInfo touch in Touches())
            {
                string strClaimed = touch.FullName + "." + Guid.NewGuid().ToString("N") + ".taken";
                try
                {
                    using (new FileStream(touch.FullName, FileMode.Open, FileAccess.Read, FileShare.None))
                    {
                    }
                    File.Move(touch.FullName, strClaimed);
                }
                catch (Exception exp) when (exp is IOException || exp is UnauthorizedAccessException)
                {
                    continue;
                }
                try
                {
                    return File.ReadAllBytes(strClaimed);
                }
                finally
                {
                    File.Delete(strClaimed);
                }
            }
            return null;
        }
    }

    /// <summary>The sensor folder, its optional sensor.properties and the device.state file.</summary>
    internal static class SensorFolder
    {
        private static readonly object m_objStateLock = new object();

        public static string Path
        {
            get
            {
                string dir = Environment.GetEnvironmentVariable("SYRARIA_SENSOR_DIR");
                if (!string.IsNullOrEmpty(dir))
                    return dir;
                string data = Environment.GetEnvironmentVariable("SYRARIA_DATA_DIR");
                if (string.IsNullOrEmpty(data))
                    data = System.IO.Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData), "SyraRia");
                return System.IO.Path.Combine(data, "Sensor");
            }
        }

        /// <summary>The keys of sensor.properties (ignoring case); none when the file is missing.</summary>
        public static Dictionary<string, string> ReadProperties()
        {
            return ReadKeyValues("sensor.properties");
        }

        /// <summary>Sets one key of device.state; nothing happens while no sensor is connected.</summary>
        public static void WriteState(string key, string value)
        {
            lock (m_objStateLock)
            {
                if (!Directory.Exists(Path))
                    return;
                Dictionary<string, string> state = ReadKeyValues("device.state");
                state[key] = value;
                File.WriteAllLines(System.IO.Path.Combine(Path, "device.state"), state.Select(kv => kv.Key + "=" + kv.Value));
            }
        }

        private static Dictionary<string, string> ReadKeyValues(string name)
        {
            Dictionary<string, string> values = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
            string file = System.IO.Path.Combine(Path, name);
            if (!File.Exists(file))
                return values;
            foreach (string line in File.ReadAllLines(file))
            {
                int pos = line.IndexOf('=');
                if (pos > 0 && !line.TrimStart().StartsWith("#"))
                    values[line.Substring(0, pos).Trim()] = line.Substring(pos + 1).Trim();
            }
            return values;
        }
    }
}
