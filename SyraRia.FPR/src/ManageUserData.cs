/*
 * Holds a user name, a domain name and a finger count as a plain mutable record. Values pass
 * through the constructor and the read-write properties with no checks, so null strings or a
 * negative count are kept exactly as given.
 */
namespace SyraRia.FPR
{
    class ManageUserData
    {
        #region Private Variables
        private string m_strUserName;
        private string m_strDomainName;
        private int m_FingerCount;       
        #endregion

        #region constructors

        public ManageUserData(string strUserName, string strDomainName, int fingerCount)
        {
            m_strUserName = strUserName;
            m_strDomainName = strDomainName;
            m_FingerCount = fingerCount; 
        }

        /// <summary>
        /// The parameterless form starts both strings as empty rather than null and the count at
        /// zero, so code reading a default instance can use the strings without null checks.
        /// </summary>
        public ManageUserData()
        {
            m_strDomainName = "";
            m_strUserName = "";
            m_FingerCount = 0;
        }

        #endregion
        #region properties

        public string UserName
        {
            get { return m_strUserName; }
            set { m_strUserName = value; }
        }

        public string DomainName
        {
            get { return m_strDomainName; }
            set { m_strDomainName = value; }
        }

        public int FingerCount
        {
            get { return m_FingerCount; }
            set { m_FingerCount = value; }
        }

        #endregion
    }
}
