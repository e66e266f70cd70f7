using System;
using System.Collections.Generic;
using SyraRia.QLAccountDS;

namespace SyraRia.FPLSSODS
{
    /// <summary>A locked (.fpl) item opened by Quick Launch, handed to the file-lock opener.</summary>
    [Serializable]
    public class CFPLSSOProfile
    {
        public string ItemName { get; set; }
    }

    /// <summary>The published queue the file-lock opener takes the items from.</summary>
    public class CFPLSSOProfileQueue : MarshalByRefObject
    {
        private readonly Queue<CFPLSSOProfile> m_Queue = new Queue<CFPLSSOProfile>();

        internal void Add(CFPLSSOProfile objProfile)
        {
            lock (m_Queue)
                m_Queue.Enqueue(objProfile);
        }

        /// <summary>Every queued item, oldest first; the queue is empty afterwards.</summary>
        public CFPLSSOProfile[] TakeFPLSSOProfiles()
        {
            lock (m_Queue)
            {
                CFPLSSOProfile[] profiles = m_Queue.ToArray();
                m_Queue.Clear();
                return profiles;
            }
        }

        public override object InitializeLifetimeService()
        {
            return null;
        }
    }

    /// <summary>
    /// Hands Quick Launch's locked items (FPL SSO) to the file-lock opener over IPC:
    /// ipc://PortName/FPLSSOProfiles publishes a CFPLSSOProfileQueue.
    /// </summary>
    public class CFPLSSOInterProcessCommunicator
    {
        public const string ObjectUri = "FPLSSOProfiles";
        private readonly CFPLSSOProfileQueue m_objQueue = new CFPLSSOProfileQueue();
        private readonly IpcTransceiver m_objTransceiver;

        public CFPLSSOInterProcessCommunicator()
        {
            m_objTransceiver = new IpcTransceiver(m_objQueue, ObjectUri);
        }

        /// <summary>The IPC port clients connect to, set by StartTransceiver.</summary>
        public string PortName
        {
            get { return m_objTransceiver.PortName; }
        }

        public bool StartTransceiver(string strName)
        {
            return m_objTransceiver.Start(strName);
        }

        public void StopTransceiver()
        {
            m_objTransceiver.Stop();
        }

        public void AddFPLSSOProfile(CFPLSSOProfile objProfile)
        {
            m_objQueue.Add(objProfile);
        }
    }
}
