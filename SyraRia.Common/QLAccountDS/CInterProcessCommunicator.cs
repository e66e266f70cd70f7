using System;
using System.Collections.Generic;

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

    /// <summary>The published queue the browser-side component takes the sign-ins from.</summary>
    public class CQLAccountProfileQueue : MarshalByRefObject
    {
        private readonly Queue<CQLAccountProfile> m_Queue = new Queue<CQLAccountProfile>();

        internal void Add(CQLAccountProfile objProfile)
        {
            lock (m_Queue)
                m_Queue.Enqueue(objProfile);
        }

        /// <summary>Every queued sign-in, oldest first; the queue is empty afterwards.</summary>
        public CQLAccountProfile[] TakeQLAccountProfiles()
        {
            lock (m_Queue)
            {
                CQLAccountProfile[] profiles = m_Queue.ToArray();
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
    /// Hands Quick Launch website sign-ins (WLO SSO) to the browser-side component over IPC:
    /// ipc://PortName/QLAccountProfiles publishes a CQLAccountProfileQueue.
    /// </summary>
    public class CInterProcessCommunicator
    {
        public const string ObjectUri = "QLAccountProfiles";
        private readonly CQLAccountProfileQueue m_objQueue = new CQLAccountProfileQueue();
        private readonly IpcTransceiver m_objTransceiver;

        public CInterProcessCommunicator()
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

        public void AddQLAccountProfile(CQLAccountProfile objProfile)
        {
            m_objQueue.Add(objProfile);
        }
    }
}
