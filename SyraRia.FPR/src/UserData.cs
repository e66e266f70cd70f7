/*
 * Holds one user's name, domain, finger type and finger name as a mutable record. The finger type
 * comes from SyraRia.OAE.Domain, which is aliased so that it reads Domain.eFingerType. Values pass
 * through the constructors and properties with no checks.
 */
using SyraRia.OAE;
using Domain = SyraRia.OAE.Domain;

namespace SyraRia.FPR
{
    class UserData
    {
        #region Private Variables
        private string m_strUserName;
        private string m_strDomainName;
        private Domain.eFingerType m_FingerIndex;
        private string m_strFingerName;
        #endregion

        #region constructors

        /// <summary>
        /// The finger type and the finger name are stored separately, and nothing checks that they
        /// agree with each other.
        /// </summary>
        public UserData(string strUserName, string strDomainName, Domain.eFingerType fingerIndex, string strFingerName)
        {
            m_strUserName = strUserName;
            m_strDomainName = strDomainName;
            m_FingerIndex = fingerIndex;
            m_strFingerName = strFingerName;
        }

        /// <summary>
        /// The defaults are empty strings and the none finger type, so a record built this way
        /// holds no null strings.
        /// </summary>
        public UserData()
        {
            m_strDomainName = "";
            m_strUserName = "";
            m_FingerIndex = Domain.eFingerType.none;
            m_strFingerName = "";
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

        public Domain.eFingerType FingerIndex
        {
            get { return m_FingerIndex; }
            set { m_FingerIndex = value; }
        }

        public string FingerName
        {
            get { return m_strFingerName; }
            set { m_strFingerName = value; }
        }

        #endregion
    }
}
