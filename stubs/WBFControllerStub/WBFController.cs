// Stand-in for the native WBF (Windows Biometric Framework) controller, the COM server behind
// InteropWBFLibrary's IWBFController2 and its _IWBFControllerEvents source interface. There is no
// COM and no sensor here: the state is in memory (sensor list, one transaction at a time, enrolled
// fingers per identity) and events go to sinks advised through the usual connection point.
// An enroll takes SamplesPerEnroll simulated samples; a verify matches when the identity has an
// enrolled finger.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.InteropServices;
using System.Runtime.InteropServices.ComTypes;
using System.Threading;
using InteropWBFLibrary;

namespace WBFControllerStub
{
    public class WBFController : IWBFController2, IConnectionPointContainer, IConnectionPoint
    {
        /// <summary>tCode values of TransactionUpdate.</summary>
        public const int TransactionProgress = 1;
        public const int TransactionCompleted = 2;
        public const int TransactionFailed = 3;
        public const int TransactionAborted = 4;
        /// <summary>
        /// This count is fixed at four here; under the Windows Biometric Framework the sensor's
        /// engine decides how many captures an enrollment needs and keeps answering
        /// WINBIO_I_MORE_DATA until it has enough.
        /// </summary>
        public const int SamplesPerEnroll = 4;
        private const int SampleDelayMs = 150;

        private readonly object m_Lock = new object();
        private readonly Dictionary<uint, string> m_Sensors = new Dictionary<uint, string> { { 1, "Stand-in fingerprint sensor" } };
        private readonly List<(string Identity, uint Unit, int Finger)> m_Templates = new List<(string, uint, int)>();
        private readonly Dictionary<string, string> m_Passwords = new Dictionary<string, string>();
        private readonly Dictionary<int, _IWBFControllerEvents> m_Sinks = new Dictionary<int, _IWBFControllerEvents>();
        private readonly ManualResetEvent m_Abort = new ManualResetEvent(false);
        private Thread m_Transaction;
        private bool m_Initialized;
        private bool m_Busy;
        private int m_NextCookie;
        private int m_FUSStatus;
        private object m_MonitoredIdentity;

        /// <summary>The identity an enroll is for: the calling account, as WinBio enrolls the caller.</summary>
        public static string CurrentIdentity
        {
            get { return Environment.UserDomainName + "\\" + Environment.UserName; }
        }

        public bool InitializeSystem()
        {
            m_Initialized = true;
            return true;
        }

        public void Test()
        {
            foreach (_IWBFControllerEvents sink in Sinks())
            {
                sink.TestEvent();
            }
        }

        public bool CloseSystem()
        {
            AbortTransaction();
            m_Initialized = false;
            return true;
        }

        public void StartEnrollTransaction(uint fingerindex, uint lBioUnitID)
        {
            string identity = CurrentIdentity;
            if (!m_Sensors.ContainsKey(lBioUnitID) || !Start(() => Enroll(identity, (int)fingerindex, lBioUnitID)))
            {
                Raise(TransactionFailed, (int)fingerindex, "enroll not started");
            }
        }

        public bool StartVerifyTransaction(object UserIdentity)
        {
            string identity = Convert.ToString(UserIdentity);
            return Start(() => Verify(identity));
        }

        public bool AbortTransaction()
        {
            Thread transaction;
            lock (m_Lock)
            {
                if (!m_Busy)
                {
                    return false;
                }
                m_Abort.Set();
                transaction = m_Transaction;
            }
            transaction.Join();
            return true;
        }

        public void WinBioSetCredentialPasswordGeneric(string sPassword)
        {
            lock (m_Lock)
            {
                m_Passwords[CurrentIdentity] = sPassword;
            }
        }

        /// <summary>Gives the count and the list "unitId:description;..." of the sensors.</summary>
        public bool GetSupportedSensors(ref uint bioUnitCount_InOut, ref string sSupportedSensors_InOut)
        {
            if (!m_Initialized)
            {
                return false;
            }
            bioUnitCount_InOut = (uint)m_Sensors.Count;
            sSupportedSensors_InOut = string.Join(";", m_Sensors.Select(s => s.Key + ":" + s.Value));
            return true;
        }

        public bool RegisterEventMonitor(object UserIdentity)
        {
            m_MonitoredIdentity = UserIdentity;
            return m_Initialized;
        }

        public bool UnregisterEventMonitor()
        {
            bool registered = m_MonitoredIdentity != null;
            m_MonitoredIdentity = null;
            return registered;
        }

        public bool SetFUSStatus(int iStatus)
        {
            m_FUSStatus = iStatus;
            return true;
        }

        public bool GetSessionHandle(ref uint bioSessionHandle_InOut)
        {
            bioSessionHandle_InOut = m_Initialized ? 1u : 0u;
            return m_Initialized;
        }

        /// <summary>Here an identity is the SID data itself.</summary>
        public bool ConvertSID2Identity(uint SIDSize, object SIDData, ref object IdentityData)
        {
            IdentityData = SIDData;
            return SIDData != null;
        }

        public bool ConvertIdentity2SID(object IdentityData, ref uint SIDSize, ref object SIDData)
        {
            SIDData = IdentityData;
            SIDSize = (uint)Convert.ToString(IdentityData).Length;
            return IdentityData != null;
        }

        /// <summary>Counts the identity's fingers on the unit and lists their indexes, comma separated.</summary>
        public uint GetSubFactorCount(object Identity, uint bioUnitID, ref string sFingerindex_InOut)
        {
            string identity = Convert.ToString(Identity);
            lock (m_Lock)
            {
                int[] fingers = m_Templates.Where(t => t.Identity == identity && t.Unit == bioUnitID).Select(t => t.Finger).OrderBy(f => f).ToArray();
                sFingerindex_InOut = string.Join(",", fingers);
                return (uint)fingers.Length;
            }
        }

        public bool DeleteFingerTemplate(object Identity, int fingerindex, uint bioUnitID)
        {
            lock (m_Lock)
            {
                return m_Templates.Remove((Convert.ToString(Identity), bioUnitID, fingerindex));
            }
        }

        public bool GetWinBioEnabled(ref bool bStatus, ref uint sourceType)
        {
            bStatus = true;
            sourceType = 0;
            return true;
        }

        public bool GetLoginEnabled(ref bool bStatus, ref uint sourceType)
        {
            bStatus = true;
            sourceType = 0;
            return true;
        }

        public bool GetDomainLoginEnabled(ref bool bStatus, ref uint sourceType)
        {
            bStatus = false;
            sourceType = 0;
            return true;
        }

        public bool WinBioGetCredentialPasswordGeneric(object Identity, ref bool bStatus)
        {
            lock (m_Lock)
            {
                bStatus = m_Passwords.ContainsKey(Convert.ToString(Identity));
            }
            return true;
        }

        private bool Start(ThreadStart work)
        {
            lock (m_Lock)
            {
                if (!m_Initialized || m_Busy)
                {
                    return false;
                }
                m_Busy = true;
                m_Abort.Reset();
                m_Transaction = new Thread(work) { IsBackground = true };
                m_Transaction.Start();
                return true;
            }
        }

        private void Enroll(string identity, int finger, uint unit)
        {
            for (int i = 1; i <= SamplesPerEnroll; i++)
            {
                if (m_Abort.WaitOne(SampleDelayMs))
                {
                    End(TransactionAborted, finger, "enroll aborted");
                    return;
                }
                Raise(TransactionProgress, i, "enroll sample " + i + " of " + SamplesPerEnroll);
            }
            lock (m_Lock)
            {
                m_Templates.Remove((identity, unit, finger));
                m_Templates.Add((identity, unit, finger));
            }
            End(TransactionCompleted, finger, "finger enrolled");
        }

        private void Verify(string identity)
        {
            if (m_Abort.WaitOne(SampleDelayMs))
            {
                End(TransactionAborted, 0, "verify aborted");
                return;
            }
            int finger;
            lock (m_Lock)
            {
                // No sample is captured: the first finger found for the identity, on any unit,
                // counts as the match, whereas WinBio verification captures a sample and compares
                // it with the identity's templates.
                finger = m_Templates.Where(t => t.Identity == identity).Select(t => t.Finger).DefaultIfEmpty(-1).First();
            }
            if (finger < 0)
            {
                End(TransactionFailed, 0, "no match");
            }
            else
            {
                End(TransactionCompleted, finger, "identity verified");
            }
        }

        /// <summary>The transaction is over before its last event goes out, so a sink can start the next.</summary>
        private void End(int tCode, int tDetail, string description)
        {
            lock (m_Lock)
            {
                m_Busy = false;
            }
            Raise(tCode, tDetail, description);
        }

        private _IWBFControllerEvents[] Sinks()
        {
            lock (m_Lock)
            {
                return m_Sinks.Values.ToArray();
            }
        }

        private void Raise(int tCode, int tDetail, string description)
        {
            foreach (_IWBFControllerEvents sink in Sinks())
            {
                sink.TransactionUpdate(tCode, tDetail, description);
            }
        }

        // The controller is its own single connection point, for _IWBFControllerEvents.
        public void FindConnectionPoint(ref Guid riid, out IConnectionPoint ppCP)
        {
            if (riid != typeof(_IWBFControllerEvents).GUID)
            {
                // CONNECT_E_NOCONNECTION
                throw new COMException("No connection point for " + riid, unchecked((int)0x80040200));
            }
            ppCP = this;
        }

        public void EnumConnectionPoints(out IEnumConnectionPoints ppEnum)
        {
            throw new NotImplementedException();
        }

        public void GetConnectionInterface(out Guid pIID)
        {
            pIID = typeof(_IWBFControllerEvents).GUID;
        }

        public void GetConnectionPointContainer(out IConnectionPointContainer ppCPC)
        {
            ppCPC = this;
        }

        public void Advise(object pUnkSink, out int pdwCookie)
        {
            _IWBFControllerEvents sink = pUnkSink as _IWBFControllerEvents;
            if (sink == null)
            {
                // CONNECT_E_CANNOTCONNECT
                throw new COMException("The sink does not implement _IWBFControllerEvents", unchecked((int)0x80040202));
            }
            lock (m_Lock)
            {
                pdwCookie = ++m_NextCookie;
                m_Sinks.Add(pdwCookie, sink);
            }
        }

        public void Unadvise(int dwCookie)
        {
            lock (m_Lock)
            {
                m_Sinks.Remove(dwCookie);
            }
        }

        public void EnumConnections(out IEnumConnections ppEnum)
        {
            throw new NotImplementedException();
        }
    }
}
