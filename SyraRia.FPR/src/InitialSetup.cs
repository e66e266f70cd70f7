/*
 * Answers setup questions for the fingerprint feature by delegating to the enrollment and
 * authentication singletons. It reports whether a given user has enrolled fingers, whether the
 * sensor is connected, whether any user is enrolled at all, and whether a user passes fingerprint
 * verification in the FPR or the lock context. Verification is an event round trip: the public
 * method resets its flag, subscribes a private handler to the singleton's update event, calls the
 * verify method and returns the flag. The handler unsubscribes itself and sets the flag from the
 * result code. Each instance keeps one flag per context, so calls on one instance share that
 * state.
 */
using System;
using System.Windows.Controls;
using SyraRia.AUTH;
using SyraRia.ENRL;
using SyraRia.FPL;
using SyraRia.EDS;
using SyraRia.OAE.Domain;
using System.Security;
using SyraRia.TBAUtilities;
using SyraRia.WDS;
using SyraRia.WLO;
using System.Diagnostics;
using System.Windows;
using Microsoft.Win32;

namespace SyraRia.FPR
{
    class InitialSetup
    {
        // The password is the string entered by the user in the password field

        public string m_strPassword = String.Empty;
        /// <summary>
        /// Stays null when the logger lookup throws; every trace call below checks for null first,
        /// so a logging failure never stops a check.
        /// </summary>
        private NLog.Logger m_objLogger = null;

        /// <summary>
        /// Set by the event handlers; each verify call resets its flag to false before it starts.
        /// </summary>
        bool m_UserVerified = false;
        bool m_UserLockVerified = false;

        /// <summary>
        /// Only fetches the logger; the lookup is wrapped so that constructing the object cannot
        /// throw because of logging setup.
        /// </summary>
        public InitialSetup()
        {
            // Get the Logger
            try
            {
                m_objLogger = NLog.LogManager.GetLogger("SyraRia.FPR.log");
            }
            catch (Exception)
            {
                m_objLogger = null;
            }

        }

      
        /// <summary>
        /// Both out values come straight from GetEnrolledFingerIDs: the finger ID array and the
        /// returned count. The result is true only for a count above zero, so zero or a negative
        /// count reports the user as not enrolled.
        /// </summary>
        public bool IsEnrolledUser( string strUserName, string strDomainName, out int[] lstFingerIDs, out int intEnrolledFingerCount )
        {

            if (m_objLogger != null)
            {
                m_objLogger.Trace("Inside IsEnrolledUser, before calling CEnrollmentModule.GetInstance().GetEnrolledFingerIDs ");
            }

            intEnrolledFingerCount = CEnrollmentModule.GetInstance().GetEnrolledFingerIDs( strUserName, strDomainName, out lstFingerIDs );
            if ( intEnrolledFingerCount > 0 )
            {
                if (m_objLogger != null)
                {
                    m_objLogger.Trace("Inside IsEnrolledUser, Login user is a enrolled user ");
                }

                return true;
            }
            else 
            {
                if (m_objLogger != null)
                {
                    m_objLogger.Trace("Inside IsEnrolledUser, not enrolled user ");
                }

                return false;
            }
           
            
        }

        /// <summary>
        /// Static pass-through, so it can be called without creating an instance or a logger.
        /// </summary>
        public static bool SensorConnected()
        {

            return CEnrollmentModule.GetInstance().IsSensorConnected();
        }
      
        /// <summary>
        /// The result reflects the handler only if the event fires before VerifyUserForFPR returns;
        /// otherwise false is returned.
        /// </summary>
        public bool IsUserVerified( string strUserName, string strDomainName )
        {
            if (m_objLogger != null)
            {
                m_objLogger.Trace("Inside IsUserVerified, before calling CAuthenticationModule.GetInstance().VerifyUserForFPR ");
            }

            // Without this reset, a true left over from an earlier call on the same instance would
            // be returned even if this verification raises no event.
            m_UserVerified = false;

            // The handler must be attached before the verify call, or a result raised during
            // VerifyUserForFPR would not reach it. Each call adds one subscription, and the
            // handler removes one when it runs.
            CAuthenticationModule.GetInstance().VerificationUpdateForFPR += new VerificationForFPRDelegate(VerificationForFPREventHandler);
            CAuthenticationModule.GetInstance().VerifyUserForFPR(strUserName, strDomainName);
            
            // Reads the flag right after the call returns; nothing here waits for a later event.
            return m_UserVerified;
        }
        
        /// <summary>
        /// Same round trip as IsUserVerified, using the lock event, the lock verify method and
        /// m_UserLockVerified. A true result requires the lock handler to receive the VERIFIED code
        /// before VerifyUserForLock returns.
        /// </summary>
        public bool IsUserVerifiedForLock(string strUserName, string strDomainName)
        {
            if (m_objLogger != null)
            {
                m_objLogger.Trace("Inside IsUserVerified, before calling CAuthenticationModule.GetInstance().VerifyUserForLock ");
            }

            m_UserLockVerified = false;

            CAuthenticationModule.GetInstance().VerificationUpdateForLock += new VerificationForLockDelegate(VerificationForLockEventHandler);
            CAuthenticationModule.GetInstance().VerifyUserForLock(strUserName, strDomainName);

            return m_UserLockVerified;
        }
        
     
        /// <summary>
        /// Unsubscribes itself first so each verify call gets exactly one result. Code -2 and any
        /// other code leave the flag false, as the verify call reset it.
        /// </summary>
        private void VerificationForFPREventHandler( int intAuthenticationCode )
         {
            // Removing with a new delegate instance works because delegates compare equal when
            // they wrap the same method on the same target object.
            CAuthenticationModule.GetInstance().VerificationUpdateForFPR -= new VerificationForFPRDelegate(VerificationForFPREventHandler);
            // Code 1: verification succeeded
            if ( intAuthenticationCode == (int)CAuthenticationModule.AuthenticationResult.VERIFIED )
            {
                m_UserVerified = true;
                if (m_objLogger != null)
                {
                    m_objLogger.Trace("Inside VerificationForFPREventHandler, intAuthenticationCode == 1 ");
                }
            }
            // Code -1: the user was not verified
            else if ( intAuthenticationCode == (int)CAuthenticationModule.AuthenticationResult.NOT_VERIFIED )
            {
                m_UserVerified = false;
                if (m_objLogger != null)
                {
                    m_objLogger.Trace("Inside VerificationForFPREventHandler, intAuthenticationCode == -1 ");
                }
            }
            // Code -2: an error occurred while capturing
            else if (intAuthenticationCode == (int)CAuthenticationModule.AuthenticationResult.CAPTURE_ERROR)
            {
                if (m_objLogger != null)
                {
                    m_objLogger.Trace("Inside VerificationForFPREventHandler, intAuthenticationCode == -2 ");
                }
            }
           
        }

        private void VerificationForLockEventHandler(int intAuthenticationCode)
        {
            // Lock counterpart of the FPR handler: VERIFIED sets m_UserLockVerified, NOT_VERIFIED
            // clears it, and CAPTURE_ERROR or any unlisted code leaves the false set by
            // IsUserVerifiedForLock.
            CAuthenticationModule.GetInstance().VerificationUpdateForLock -= new VerificationForLockDelegate(VerificationForLockEventHandler);
            // Code 1: verification succeeded
            if (intAuthenticationCode == (int)CAuthenticationModule.AuthenticationResult.VERIFIED)
            {
                m_UserLockVerified = true;
                if (m_objLogger != null)
                {
                    m_objLogger.Trace("Inside VerificationForLockEventHandler, intAuthenticationCode == 1 ");
                }
            }
            // Code -1: the user was not verified
            else if (intAuthenticationCode == (int)CAuthenticationModule.AuthenticationResult.NOT_VERIFIED)
            {
                m_UserLockVerified = false;
                if (m_objLogger != null)
                {
                    m_objLogger.Trace("Inside VerificationForLockEventHandler, intAuthenticationCode == -1 ");
                }
            }
            // Code -2: an error occurred while capturing
            else if (intAuthenticationCode == (int)CAuthenticationModule.AuthenticationResult.CAPTURE_ERROR)
            {
                if (m_objLogger != null)
                {
                    m_objLogger.Trace("Inside VerificationForLockEventHandler, intAuthenticationCode == -2 ");
                }
            }

        }

        public bool IsAnyUserEnrolledInSyraRia()
        {
            // Only a return value of exactly 1 counts as true; 0, a negative value or any other
            // value gives false.
            return CEnrollmentDatastore.GetInstance().IsEnrollmentExistsForAnyUser() == 1;
        }

    }
}
