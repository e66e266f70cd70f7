using System;
using SyraRia.QLAccountDS;

namespace SyraRia.FPLSSODS
{
    /// <summary>A locked (.fpl) item opened by Quick Launch, handed to the file-lock opener.</summary>
    [Serializable]
    public class CFPLSSOProfile
    {
        public string ItemName { get; set; }
    }

    /// <summary>Hands Quick Launch's locked items (FPL SSO) to the file-lock opener over IPC.</summary>
    public class CFPLSSOInterProcessCommunicator : IpcTransceiver<CFPLSSOProfile>
    {
        public const string ObjectUri = "FPLSSOProfiles";

        public CFPLSSOInterProcessCommunicator()
            : base(ObjectUri)
        {
        }

        public void AddFPLSSOProfile(CFPLSSOProfile objProfile)
        {
            m_objQueue.Add(objProfile);
        }
    }
}
