/*
 * Identifies and verifies a touch against the users enrolled in CEnrollmentDatastore, and forwards
 * sensor connection changes. Each check captures a sample through the COAE singleton, loads the
 * enrolled users and tests their FingerTemplate entries with Matches. The outcome is a code from
 * AuthenticationResult, which is raised on the matching event and also returned. The module is a
 * lazily created singleton. Its static lock also guards the listen state, so OnSensorStatus is
 * subscribed at most once even when several threads call ListenSensorEvent.
 */
using System;
using System.Linq;
using System.Text;
using System.Threading;
using NLog;
using SyraRia.EDS;
using SyraRia.OAE;
using SyraRia.OAE.Domain;
using SyraRia.TBAUtilities;

namespace SyraRia.AUTH
{
    /// <summary>Code 1: identified; name, domain and password are encrypted with the caller's key and IV (UTF-16 text).</summary>
    public delegate void IdentificationForTouchControlDelegate(int intAuthenticationCode, int intFingerID, byte[] byUserName, byte[] byDomain, byte[] byPassword);

    /// <summary>
    /// Receives the code returned by VerifyUserForFPR: 1 when verified, -1 when no finger matches
    /// or the user is unknown, -2 when there is no sensor, no sample or an exception.
    /// </summary>
    public delegate void VerificationForFPRDelegate(int intAuthenticationCode);

    /// <summary>
    /// Takes the same codes as VerificationForFPRDelegate, raised by VerifyUserForLock.
    /// </summary>
    public delegate void VerificationForLockDelegate(int intAuthenticationCode);

    public delegate void CheckSensorForFPRDelegate(bool IsSensorConnected);

    /// <summary>Identification and verification of a touch against the templates enrolled in EDS.</summary>
    public class CAuthenticationModule
    {
        /// <summary>
        /// The values are the integer codes the public methods return and pass to the events. Every
        /// listener compares against these numbers.
        /// </summary>
        public enum AuthenticationResult
        {
            VERIFIED = 1,
            NOT_VERIFIED = -1,
            CAPTURE_ERROR = -2
        }

        private static Logger m_Logger = LogManager.GetCurrentClassLogger();
        private static readonly object m_objInstanceLock = new object();
        private static CAuthenticationModule m_objInstance;
        /// <summary>
        /// Tells whether OnSensorStatus is currently subscribed. It is read and written only under
        /// m_objInstanceLock, so repeated start or stop calls are ignored.
        /// </summary>
        private bool m_bListening;
        /// <summary>
        /// The context captured when listening starts. It is null when the starting thread had
        /// none, and then sensor events are raised on the thread that reports them.
        /// </summary>
        private SynchronizationContext m_objListenContext;

        public event IdentificationForTouchControlDelegate IdentificationUpdateForTouchControl;
        public event VerificationForFPRDelegate VerificationUpdateForFPR;
        public event VerificationForLockDelegate VerificationUpdateForLock;
        /// <summary>Sensor plugged in (true) or out (false), while ListenSensorEvent(true) is on.</summary>
        public event CheckSensorForFPRDelegate CheckSensorForFPR;

        private CAuthenticationModule()
        {
        }

        public static CAuthenticationModule GetInstance()
        {
            // The same static lock also serialises ListenSensorEvent.
            lock (m_objInstanceLock)
            {
                if (m_objInstance == null)
                    m_objInstance = new CAuthenticationModule();
                return m_objInstance;
            }
        }

        /// <summary>
        /// Blocks on an authentication capture and looks the touch up among all enrolled fingers.
        /// IdentificationUpdateForTouchControl is raised before returning with the code: 1 with the
        /// finger id and the user's name, domain and password encrypted by CAesEncrypt with strKey and
        /// strIV, -1 when no finger matches, -2 when the capture was aborted or failed.
        /// </summary>
        public int IdentifyUserForTouchControl(string strKey, string strIV)
        {
            // Starts at -2, so a null sample or an exception leaves -2.
            int iCode = (int)AuthenticationResult.CAPTURE_ERROR;
            int iFingerID = -1;
            byte[] byUserName = null, byDomain = null, byPassword = null;
            try
            {
                byte[] sample = COAE.GetInstance().Capture(true);
                if (sample != null)
                {
                    // Once a sample exists, the result can only be -1 or 1. A failed EDS read also
                    // ends as -1, not -2.
                    iCode = (int)AuthenticationResult.NOT_VERIFIED;
                    EDSUserCollection objUsers;
                    if (CEnrollmentDatastore.GetInstance().GetAllUsersInfo(out objUsers) == (int)EDSStatus.STATUS_EDS_SUCCESS)
                    {
                        // Users are searched in stored order, and the first user with a matching
                        // finger wins; later users are not tried. Example: if users A and B both
                        // have a finger matching the sample, A's finger id and credentials are
                        // reported.
                        foreach (EDSUser objUser in objUsers.Users)
                        {
                            FingerTemplate objMatch = objUser.Fingers.FirstOrDefault(f => f.Matches(sample));
                            if (objMatch == null)
                                continue;
                            CAesEncrypt objAes = new CAesEncrypt();
                            // A null field is encrypted as the empty string, so on success all
                            // three arrays are filled from UTF-16 text.
                            objAes.EncryptByteFromByte(Encoding.Unicode.GetBytes(objUser.Name ?? ""), strKey, strIV, ref byUserName);
                            objAes.EncryptByteFromByte(Encoding.Unicode.GetBytes(objUser.Domain ?? ""), strKey, strIV, ref byDomain);
                            objAes.EncryptByteFromByte(Encoding.Unicode.GetBytes(objUser.Password ?? ""), strKey, strIV, ref byPassword);
                            iFingerID = (int)objMatch.Finger;
                            iCode = (int)AuthenticationResult.VERIFIED;
                            break;
                        }
                    }
                }
            }
            catch (Exception exp)
            {
                // The outputs are reset so a handler never sees credentials from a partly finished
                // encryption together with an error code.
                m_Logger.Error("Exception in IdentifyUserForTouchControl(): " + exp.Message);
                iCode = (int)AuthenticationResult.CAPTURE_ERROR;
                iFingerID = -1;
                byUserName = byDomain = byPassword = null;
            }
            // Copying the event to a local keeps the null check and the call on the same delegate
            // if a listener unsubscribes meanwhile. The call is outside the try, so a handler's
            // exception reaches the caller.
            IdentificationForTouchControlDelegate handler = IdentificationUpdateForTouchControl;
            if (handler != null)
                handler(iCode, iFingerID, byUserName, byDomain, byPassword);
            return iCode;
        }

        /// <summary>Verifies a touch against the user's own fingers; raises VerificationUpdateForFPR (1, -1, -2) before returning.</summary>
        public int VerifyUserForFPR(string strUserName, string strDomainName)
        {
            int iCode = Verify(strUserName, strDomainName);
            VerificationForFPRDelegate handler = VerificationUpdateForFPR;
            if (handler != null)
                handler(iCode);
            return iCode;
        }

        /// <summary>As VerifyUserForFPR, raising VerificationUpdateForLock.</summary>
        public int VerifyUserForLock(string strUserName, string strDomainName)
        {
            int iCode = Verify(strUserName, strDomainName);
            VerificationForLockDelegate handler = VerificationUpdateForLock;
            if (handler != null)
                handler(iCode);
            return iCode;
        }

        /// <summary>
        /// Starts (true) or stops (false) forwarding sensor plug-in and removal as CheckSensorForFPR,
        /// raised on the synchronization context of the caller that started it (the UI thread).
        /// </summary>
        public void ListenSensorEvent(bool bListen)
        {
            lock (m_objInstanceLock)
            {
                // Starting twice, or stopping while stopped, does nothing. This keeps
                // OnSensorStatus subscribed at most once.
                if (bListen == m_bListening)
                    return;
                m_bListening = bListen;
                IOAE objSensor = COAE.GetInstance();
                if (bListen)
                {
                    // The context is captured before subscribing, so the first forwarded event
                    // already has its target. Initialize is called on every start.
                    m_objListenContext = SynchronizationContext.Current;
                    objSensor.Initialize();
                    objSensor.SensorStatusUpdates += OnSensorStatus;
                }
                else
                {
                    // The captured context is left in place; it is replaced on the next start.
                    objSensor.SensorStatusUpdates -= OnSensorStatus;
                }
            }
        }

        private void OnSensorStatus(OAEEvent objEvent)
        {
            // Live-capture notices are not connection changes. Any other event type counts as a
            // removal unless it is SensorDetected.
            if (objEvent.EventType == eOAEEventType.OAEEventType_LiveCaptureStarted)
                return;
            // Evaluated here so the posted callback carries the value of this event, not of a
            // later one.
            bool bConnected = objEvent.EventType == eOAEEventType.OAEEventType_SensorDetected;
            SendOrPostCallback raise = delegate (object state)
            {
                CheckSensorForFPRDelegate handler = CheckSensorForFPR;
                if (handler != null)
                    handler(bConnected);
            };
            // Post is asynchronous, so with a context the handler runs later on that context's
            // thread; without one it runs synchronously here.
            SynchronizationContext objContext = m_objListenContext;
            if (objContext != null)
                objContext.Post(raise, null);
            else
                raise(null);
        }

        private int Verify(string strUserName, string strDomainName)
        {
            try
            {
                IOAE objSensor = COAE.GetInstance();
                // Unlike IdentifyUserForTouchControl, a missing sensor is reported as -2 before
                // any capture is tried.
                if (!objSensor.IsSensorConnected())
                    return (int)AuthenticationResult.CAPTURE_ERROR;
                byte[] sample = objSensor.Capture(true);
                if (sample == null)
                    return (int)AuthenticationResult.CAPTURE_ERROR;
                EDSUser objUser;
                // The boolean result is not needed. An unknown user leaves objUser null, so the
                // touch is reported as -1 after it has been captured.
                CEnrollmentDatastore.GetInstance().GetUser(strUserName, strDomainName, out objUser);
                return objUser != null && objUser.Fingers.Any(f => f.Matches(sample))
                    ? (int)AuthenticationResult.VERIFIED : (int)AuthenticationResult.NOT_VERIFIED;
            }
            catch (Exception exp)
            {
                // Any exception, including one from EDS or from a template match, is reported as a
                // capture error.
                m_Logger.Error("Exception in verification: " + exp.Message);
                return (int)AuthenticationResult.CAPTURE_ERROR;
            }
        }
    }
}
