/*
 * Builds lists of enrolled users for display in two shapes: one entry per user with a finger
 * count, and one entry per enrolled finger with a localized finger name. Both builders ask
 * CLoginUserUtilities for the current user's group. Members of the "Administrator" group get every
 * enrolled user from the enrollment module, and everyone else gets only the process's own Windows
 * user. Each call replaces the matching static ObservableCollection with a fresh one and adds the
 * same item objects to it and to the returned list, so the static field mirrors the last result.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using SyraRia.OAE;
using SyraRia.ENRL;
using SyraRia.OAE.Domain;
using System.Collections.ObjectModel;
using System.Security.Principal;
using SyraRia.TBAUtilities;
using System.Collections;
using System.Windows;
using NLog;

namespace SyraRia.FPR
{
    class ManageUser
    {
        /// <summary>
        /// Null when the logger lookup throws; each trace call checks it first.
        /// </summary>
        private Logger m_objLogger = null;

        /// <summary>
        /// Static, so shared by all ManageUser instances. GetAllEnrolledUser assigns a new
        /// collection rather than clearing this one, so code holding the earlier reference keeps
        /// the earlier contents.
        /// </summary>
        public static ObservableCollection<ManageUserData> m_lstManageUserData = new ObservableCollection<ManageUserData>();
        /// <summary>
        /// Per-finger counterpart of the field above, replaced in the same way by
        /// GetAllEnrolledUserInfo.
        /// </summary>
        public static ObservableCollection<UserData> m_lstUserData = new ObservableCollection<UserData>();
        public ManageUser()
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
        /// Returns Environment.UserName, the account name the process runs under.
        /// </summary>
        public string GetLoginUserName()
        {
            return System.Environment.UserName;
        }

        public ICollection<ManageUserData> GetAllEnrolledUser()
        {
            if (m_objLogger != null)
            {
                m_objLogger.Trace("enter  GetAllEnrolledUser()");
            }

            CLoginUserUtilities objCLoginUserUtilities = new CLoginUserUtilities();
            // Compared with == against GetCurrentUserGroup, so the match is exact and
            // case-sensitive; any other value, including null, takes the current-user branch.
            string strAdminGroup = "Administrator";
            ObservableCollection<ManageUserData> lstAllEnrolledUser = new ObservableCollection<ManageUserData>();

            // Replaced before any lookup, so a call that finds nobody leaves an empty collection
            // here rather than the previous result.
            m_lstManageUserData = new ObservableCollection<ManageUserData>();

            // The empty list is only a starting value; the out parameter of GetAllEnrolledUserInfo
            // overwrites it.
            List<UserInfo> listUserInfo = new List<UserInfo>();
            //Retrieved all the Enrolled user information 
            if (objCLoginUserUtilities.GetCurrentUserGroup() == strAdminGroup)
            {
                // When this returns false, the admin branch adds nothing and the method returns an
                // empty list.
                if (CEnrollmentModule.GetInstance().GetAllEnrolledUserInfo(out listUserInfo))
                {
                    if (m_objLogger != null)
                    {
                        m_objLogger.Trace("listUserInfo.Count = " + listUserInfo.Count);
                    }
                    if (listUserInfo.Count > 0)
                    {
                        foreach (UserInfo objUser in listUserInfo)
                        {
                            // Example: a user whose FingerIndexList holds leftThumb, none and
                            // rightIndex gets FingerCount 2, since only the none entry is
                            // excluded.
                            ManageUserData objUserData = new ManageUserData();
                            objUserData.UserName = objUser.UserName;
                            objUserData.DomainName = objUser.DomainName;
                            // FingerCount counts the fingers; eFingerType.none entries are
                            // empty slots, as in GetAllEnrolledUserInfo.
                            objUserData.FingerCount = objUser.FingerIndexList.Count(index => index != eFingerType.none);

                            lstAllEnrolledUser.Add(objUserData);
                            m_lstManageUserData.Add(objUserData);
                        }
                    }
                }
            }
            else
            {
                int[] lstFingerIDs;
                // Non-admin path: queries only the process user and domain from Environment,
                // ignoring other enrolled users.
                int intEnrolledFingerCount = CEnrollmentModule.GetInstance().GetEnrolledFingerIDs(System.Environment.UserName, System.Environment.UserDomainName, out lstFingerIDs);

                // Any nonzero count adds the single row; only zero leaves the list empty.
                if (intEnrolledFingerCount != 0)
                {
                    ManageUserData objUserData = new ManageUserData();
                    objUserData.UserName = System.Environment.UserName;
                    objUserData.DomainName = System.Environment.UserDomainName;
                    // Here FingerCount is the count returned by the module, not a count of the IDs
                    // in lstFingerIDs.
                    objUserData.FingerCount = intEnrolledFingerCount;

                    lstAllEnrolledUser.Add(objUserData);
                    m_lstManageUserData.Add(objUserData);
                }         
            }


            if (m_objLogger != null)
            {
                m_objLogger.Trace("leave  GetAllEnrolledUser() and  lstAllEnrolledUser.Count = " + lstAllEnrolledUser.Count);
            }
            
            return lstAllEnrolledUser;
        }

        /// <summary>
        /// Produces one UserData per enrolled finger rather than per user, with the same admin
        /// split and static-collection replacement as GetAllEnrolledUser. Example: an admin sees
        /// user A with leftThumb and rightIndex as two rows, both carrying A's user and domain
        /// names.
        /// </summary>
        public ICollection<UserData> GetAllEnrolledUserInfo()
        {
            if (m_objLogger != null)
            {
                m_objLogger.Trace("enter  GetAllEnrolledUserInfo()");
            }
            ObservableCollection<UserData> lstAllEnrolledUser = new ObservableCollection<UserData>();
            List<UserInfo> listUserInfo = new List<UserInfo>();

            m_lstUserData = new ObservableCollection<UserData>();

            CLoginUserUtilities objCLoginUserUtilities = new CLoginUserUtilities();
            string strAdminGroup = "Administrator";

            //Retrieved all the Enrolled user information 
            if (objCLoginUserUtilities.GetCurrentUserGroup() == strAdminGroup)
            {

                // A false return and an empty list both leave the result empty; the && stops
                // before Count is read when the call fails.
                if (CEnrollmentModule.GetInstance().GetAllEnrolledUserInfo(out listUserInfo) && listUserInfo.Count > 0)
                {
                    foreach (UserInfo objUser in listUserInfo)
                    {
                        // A user with no fingers is skipped; later users are still listed.
                        if (objUser.FingerIndexList.Count < 1)
                        {
                            continue;
                        }
                        foreach (eFingerType index in objUser.FingerIndexList)
                        {
                            UserData objUserData = new UserData();

                            // eFingerType.none marks an empty slot and produces no row; the
                            // UserData created above is discarded.
                            if (index == eFingerType.none)
                            {
                                continue;
                            }

                            objUserData.UserName = objUser.UserName;
                            objUserData.DomainName = objUser.DomainName;
                            objUserData.FingerIndex = index;
                            // The name comes from the localized resource table; unmapped values
                            // give an empty string.
                            objUserData.FingerName = GetFingName(objUserData.FingerIndex);

                            lstAllEnrolledUser.Add(objUserData);
                            m_lstUserData.Add(objUserData);
                        }
                    }

                }
            }
            else
            {
                int[] lstFingerIDs;
                int enrolledFingerCount = CEnrollmentModule.GetInstance().GetEnrolledFingerIDs(System.Environment.UserName, System.Environment.UserDomainName, out lstFingerIDs);

                if (enrolledFingerCount != 0)
                {
                    // The IDs are plain ints cast to eFingerType; a value that matches none of
                    // GetFingName's cases still produces a row, with an empty FingerName.
                    foreach (int i in lstFingerIDs)
                    {
                        eFingerType index = (eFingerType)i;

                        if (index == eFingerType.none)
                        {
                            continue;
                        }

                        UserData objUserData = new UserData();
                        objUserData.UserName = System.Environment.UserName;
                        objUserData.DomainName = System.Environment.UserDomainName;
                        objUserData.FingerIndex = index;
                        objUserData.FingerName = GetFingName(objUserData.FingerIndex);

                        lstAllEnrolledUser.Add(objUserData);
                        m_lstUserData.Add(objUserData);
                    }
                }
            }

            if (m_objLogger != null)
            {
                m_objLogger.Trace("leave  GetAllEnrolledUserInfo() and  lstAllEnrolledUser.Count = " + lstAllEnrolledUser.Count);
            }

            return lstAllEnrolledUser;
        }

        /// <summary>
        /// Maps each of the ten fingers to a localized string through Mui.GetString; none and any
        /// value outside these cases return the empty string.
        /// </summary>
        private string GetFingName(eFingerType objeFingerType)
        {
            string finName = "";
            switch (objeFingerType)
            {
                case eFingerType.leftThumb: finName = Mui.GetString(258); break;
                case eFingerType.leftIndex: finName = Mui.GetString(254); break;
                case eFingerType.leftMiddle: finName = Mui.GetString(255); break;
                case eFingerType.leftRing: finName = Mui.GetString(257); break;
                case eFingerType.leftPinky: finName = Mui.GetString(256); break;
                case eFingerType.rightThumb: finName = Mui.GetString(347); break;
                case eFingerType.rightIndex: finName = Mui.GetString(343); break;
                case eFingerType.rightMiddle: finName = Mui.GetString(344); break;
                case eFingerType.rightRing: finName = Mui.GetString(346); break;
                case eFingerType.rightPinky: finName = Mui.GetString(345); break;
            }
            return finName;

        }

        /// <summary>
        /// Uses fixed English labels rather than localized ones. none maps to "Select All Fingers"
        /// instead of an empty string, and values outside the switch return empty.
        /// </summary>
        private string FingerTypeToName(eFingerType objeFingerType)
        {
            string name = "";
            switch (objeFingerType)
            {
                case eFingerType.none:
                    name = "Select All Fingers";
                    break;
                case eFingerType.leftThumb:
                    name = "Left Thumb";
                    break;
                case eFingerType.leftIndex:
                    name = "Left Index";
                    break;
                case eFingerType.leftMiddle:
                    name = "Left Middle";
                    break;
                case eFingerType.leftRing:
                    name = "Left Ring";
                    break;
                case eFingerType.leftPinky:
                    name = "Left Pinkie";
                    break;
                case eFingerType.rightThumb:
                    name = "Right Thumb";
                    break;
                case eFingerType.rightIndex:
                    name = "Right Index";
                    break;
                case eFingerType.rightMiddle:
                    name = "Right Middle";
                    break;
                case eFingerType.rightRing:
                    name = "Right Ring";
                    break;
                case eFingerType.rightPinky:
                    name = "Right Pinkie";
                    break;
            }
            return name;
        }

        public event RefreshDataDelegate eventManageUserUpdate;
    }


}
