using System;
using System.Collections.Generic;
using System.Linq;
using SyraRia.OAE.Domain;
using SyraRia.TBAUtilities;

namespace SyraRia.EDS
{
    public enum EDSStatus
    {
        STATUS_EDS_FAILURE = 0,
        STATUS_EDS_SUCCESS = 1
    }

    public delegate void EDSUpdatedEventDelegate();

    /// <summary>One enrolled account: its fingers' templates, its stored logon password and its settings.</summary>
    public class EDSUser
    {
        public EDSUser()
        {
            Fingers = new List<FingerTemplate>();
            QLEnabled = true;
            LEDEnabled = true;
            LEDDefaultEnabled = true;
            LEDColor = "#00000000";
        }

        public string Name { get; set; }
        public string Domain { get; set; }
        /// <summary>Kept as given, for auto-logon and fast user switching.</summary>
        public string Password { get; set; }
        public List<FingerTemplate> Fingers { get; set; }
        public bool FUSEnabled { get; set; }
        public bool QLEnabled { get; set; }
        public bool LEDEnabled { get; set; }
        public bool LEDDefaultEnabled { get; set; }
        /// <summary>#AARRGGBB</summary>
        public string LEDColor { get; set; }
        /// <summary>0 = on.</summary>
        public int TouchToLaunchStatus { get; set; }
        /// <summary>0 = on.</summary>
        public int ShowStartWindowAgainStatus { get; set; }
        public int RunFromTTLStatus { get; set; }
        public bool AutoLogon { get; set; }

        /// <summary>A user is enrolled while they have a finger.</summary>
        internal bool IsEnrolled
        {
            get { return Fingers.Count > 0; }
        }

        internal bool Is(string strUserName, string strDomainName)
        {
            return CLoginUserUtilities.IsSameUser(Name, Domain, strUserName, strDomainName);
        }
    }

    /// <summary>The whole of EDS.xml: the users, the fast-user-switch credentials and the serial number.</summary>
    public class EDSUserCollection
    {
        public EDSUserCollection()
        {
            Users = new List<EDSUser>();
        }

        public List<EDSUser> Users { get; set; }
        public string FUSUserName { get; set; }
        public string FUSDomain { get; set; }
        public string FUSPassword { get; set; }
        public string SerialNumber { get; set; }

        public void GetAllUsersFingerTemplates(out List<FingerTemplate> lstTemplates)
        {
            lstTemplates = Users.SelectMany(u => u.Fingers).ToList();
        }

        /// <summary>The user keyed by name and domain, ignoring case; null when unknown.</summary>
        internal EDSUser FindUser(string strUserName, string strDomainName)
        {
            return Users.FirstOrDefault(u => u.Is(strUserName, strDomainName));
        }
    }
}
