using System;

namespace SyraRia.QLAccountDS
{
    /// <summary>A website sign-in handed to the browser-side sign-in component.</summary>
    [Serializable]
    public class CQLAccountProfile
    {
        public string WebsiteName { get; set; }
        public string UserID { get; set; }
        public string Password { get; set; }
        public string FormId { get; set; }
    }

    /// <summary>Hands Quick Launch website sign-ins (WLO SSO) to the browser-side component over IPC.</summary>
    public class CInterProcessCommunicator : IpcTransceiver<CQLAccountProfile>
    {
        public const string ObjectUri = "QLAccountProfiles";

        public CInterProcessCommunicator()
            : base(ObjectUri)
        {
        }

        public void AddQLAccountProfile(CQLAccountProfile objProfile)
        {
            m_objQueue.Add(objProfile);
        }
    }
}
