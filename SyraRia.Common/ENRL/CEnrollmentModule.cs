/*
 * Drives finger enrollment with the sensor and exposes the enrolled users and fingers kept in
 * CEnrollmentDatastore. EnrollFinger loops on COAE captures until three matching swipes are seen,
 * reports each step through EnrollmentProgressUpdate, and then writes the template with Modify.
 * AbortEnrollment, called from another thread, sets a volatile flag that is passed to the capture
 * as a callback. Deleting a user or a finger reports a change only when something was removed, so
 * in those cases EDS.xml is rewritten and EDSUpdatedHandler raised only then.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using NLog;
using SyraRia.EDS;
using SyraRia.OAE;
using SyraRia.OAE.Domain;

namespace SyraRia.ENRL
{
    public enum eEnrollmentProgress
    {
        FirstSwipe,
        SecondSwipe,
        ThirdSwipe,
        BadSwipe,
        Success,
        Failure,
        Aborted
    }

    public delegate void EnrollmentProgressDelegate(eEnrollmentProgress progress, eFingerType finger);

    /// <summary>An enrolled user and the fingers enrolled for it.</summary>
    public class UserInfo
    {
        public string UserName { get; set; }
        public string DomainName { get; set; }
        public List<eFingerType> FingerIndexList { get; set; }
    }

    /// <summary>Enrollment of fingers into EDS through the sensor, and the enrolled users and fingers.</summary>
    public class CEnrollmentModule
    {
        /// <summary>
        /// The number of matching swipes needed before the template is stored.
        /// </summary>
        private const int SWIPES = 3;
        private static Logger m_Logger = LogManager.GetCurrentClassLogger();
        private static readonly object m_objInstanceLock = new object();
        private static CEnrollmentModule m_objInstance;
        /// <summary>
        /// Written by AbortEnrollment and read by the capture callback on the enrolling thread;
        /// volatile so the new value is seen there.
        /// </summary>
        private volatile bool m_bAborted;

        public event EnrollmentProgressDelegate EnrollmentProgressUpdate;

        private CEnrollmentModule()
        {
        }

        public static CEnrollmentModule GetInstance()
        {
            lock (m_objInstanceLock)
            {
                if (m_objInstance == null)
                    m_objInstance = new CEnrollmentModule();
                return m_objInstance;
            }
        }

        /// <summary>The number of the user's enrolled fingers; their ids ((int)eFingerType) in lstFingerIDs.</summary>
        public int GetEnrolledFingerIDs(string strUserName, string strDomainName, out int[] lstFingerIDs)
        {
            EDSUser objUser;
            CEnrollmentDatastore.GetInstance().GetUser(strUserName, strDomainName, out objUser);
            // An unknown user or an unreadable EDS gives an empty array and a count of 0.
            lstFingerIDs = objUser == null ? new int[0] : objUser.Fingers.Select(f => (int)f.Finger).ToArray();
            return lstFingerIDs.Length;
        }

        public bool IsSensorConnected()
        {
            return COAE.GetInstance().IsSensorConnected();
        }

        /// <summary>Every user with at least one enrolled finger; false when EDS cannot be read.</summary>
        public bool GetAllEnrolledUserInfo(out List<UserInfo> lstUserInfo)
        {
            EDSUserCollection objUsers;
            // Allocated first so callers get an empty list, not null, when false is returned.
            lstUserInfo = new List<UserInfo>();
            if (CEnrollmentDatastore.GetInstance().GetAllUsersInfo(out objUsers) != (int)EDSStatus.STATUS_EDS_SUCCESS)
                return false;
            lstUserInfo = objUsers.Users.Where(u => u.IsEnrolled).Select(u => new UserInfo
            {
                UserName = u.Name,
                DomainName = u.Domain,
                FingerIndexList = u.Fingers.Select(f => f.Finger).ToList()
            }).ToList();
            return true;
        }

        /// <summary>Removes the user's record with its fingers and settings.</summary>
        public void DeleteEnrolledUser(string strUserName, string strDomainName)
        {
            // RemoveAll removes every record matching the name and domain. Only a count above zero
            // causes a save.
            CEnrollmentDatastore.GetInstance().Modify(objUsers => objUsers.Users.RemoveAll(u => u.Is(strUserName, strDomainName)) > 0);
        }

        public void DeleteEnrolledFinger(string strUserName, string strDomainName, int iFingerID)
        {
            CEnrollmentDatastore.GetInstance().Modify(delegate (EDSUserCollection objUsers)
            {
                EDSUser objUser = objUsers.FindUser(strUserName, strDomainName);
                // Fingers are matched by their numeric id, and every entry with that id is
                // removed.
                return objUser != null && objUser.Fingers.RemoveAll(f => (int)f.Finger == iFingerID) > 0;
            });
        }

        public void DeleteAllEnrolledUser()
        {
            CEnrollmentDatastore.GetInstance().Modify(delegate (EDSUserCollection objUsers)
            {
                // Only the user list is cleared; the FUS credentials and the serial number stay.
                objUsers.Users.Clear();
                return true;
            });
        }

        /// <summary>
        /// Blocks while the finger is enrolled: three good swipes (the same sample) are reported as
        /// FirstSwipe, SecondSwipe, ThirdSwipe, a differing one as BadSwipe (the enrollment goes on
        /// waiting). The template then replaces the finger's in EDS (Success, true). A capture error
        /// or a removed sensor gives Failure, AbortEnrollment gives Aborted (false).
        /// </summary>
        public bool EnrollFinger(string strUserName, string strDomainName, eFingerType finger)
        {
            // Reset at the start, so an abort requested before this call has no effect.
            m_bAborted = false;
            byte[] byFirst = null;
            int iGood = 0;
            while (iGood < SWIPES)
            {
                // A removed sensor gives a null sample without capturing. This ends as Failure
                // unless an abort was requested.
                byte[] sample = IsSensorConnected() ? COAE.GetInstance().Capture(false, () => m_bAborted) : null;
                if (sample == null)
                    return Report(m_bAborted ? eEnrollmentProgress.Aborted : eEnrollmentProgress.Failure, finger, false);
                // The first non-empty sample is the reference that every later swipe is compared
                // with, and it is the template that gets stored.
                if (byFirst == null && sample.Length > 0)
                    byFirst = sample;
                // A differing swipe does not reset the count, and there is no limit on bad swipes.
                // Example: a good, a differing and then two more good swipes report FirstSwipe,
                // BadSwipe, SecondSwipe, ThirdSwipe.
                if (!FingerTemplate.IsSameSample(byFirst, sample))
                {
                    Report(eEnrollmentProgress.BadSwipe, finger, false);
                    continue;
                }
                iGood++;
                Report(iGood == 1 ? eEnrollmentProgress.FirstSwipe : iGood == 2 ? eEnrollmentProgress.SecondSwipe : eEnrollmentProgress.ThirdSwipe, finger, false);
            }
            bool bStored = CEnrollmentDatastore.GetInstance().Modify(delegate (EDSUserCollection objUsers)
            {
                EDSUser objUser = objUsers.FindUser(strUserName, strDomainName);
                // A user not yet in EDS is created with the default settings of EDSUser.
                if (objUser == null)
                {
                    objUser = new EDSUser { Name = strUserName, Domain = strDomainName };
                    objUsers.Users.Add(objUser);
                }
                // Any existing template for this finger is replaced, so after enrollment the user
                // has exactly one entry for it.
                objUser.Fingers.RemoveAll(f => f.Finger == finger);
                objUser.Fingers.Add(new FingerTemplate(finger, byFirst));
                return true;
            });
            m_Logger.Info("Enrollment of " + finger + " for " + strDomainName + "\\" + strUserName + (bStored ? " stored" : " not stored"));
            // bStored is false only when Modify hit an exception.
            return Report(bStored ? eEnrollmentProgress.Success : eEnrollmentProgress.Failure, finger, bStored);
        }

        /// <summary>Ends a running EnrollFinger with Aborted.</summary>
        public void AbortEnrollment()
        {
            m_bAborted = true;
        }

        private bool Report(eEnrollmentProgress progress, eFingerType finger, bool bResult)
        {
            // Handlers run synchronously on the enrolling thread. bResult is passed through so a
            // caller can report and return in one statement.
            EnrollmentProgressDelegate handler = EnrollmentProgressUpdate;
            if (handler != null)
                handler(progress, finger);
            return bResult;
        }
    }
}
