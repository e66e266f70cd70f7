using System;
using System.Collections;
using System.Collections.Generic;
using System.Diagnostics;
using System.Runtime.Remoting;
using System.Runtime.Remoting.Channels;
using System.Runtime.Remoting.Channels.Ipc;
using System.Runtime.Serialization.Formatters;
using NLog;

namespace SyraRia.QLAccountDS
{
    /// <summary>The published queue another program takes the profiles from over IPC.</summary>
    public class CProfileQueue<T> : MarshalByRefObject
    {
        private readonly Queue<T> m_Queue = new Queue<T>();

        internal void Add(T objProfile)
        {
            lock (m_Queue)
                m_Queue.Enqueue(objProfile);
        }

        /// <summary>Every queued profile, oldest first; the queue is empty afterwards.</summary>
        public T[] TakeProfiles()
        {
            lock (m_Queue)
            {
                T[] profiles = m_Queue.ToArray();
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
    /// A .NET Remoting IPC server channel, as URLHandlerServer opens one, publishing one
    /// CProfileQueue at ipc://PortName/ObjectUri. Each transceiver has its own channel name and
    /// port, so several run in one process and each can be stopped and started again.
    /// </summary>
    public class IpcTransceiver<T>
    {
        private static Logger m_Logger = LogManager.GetCurrentClassLogger();
        protected readonly CProfileQueue<T> m_objQueue = new CProfileQueue<T>();
        private readonly string m_strObjectUri;
        private IpcServerChannel m_Channel;

        protected IpcTransceiver(string strObjectUri)
        {
            m_strObjectUri = strObjectUri;
        }

        /// <summary>The IPC port clients connect to, set by StartTransceiver.</summary>
        public string PortName { get; private set; }

        public bool StartTransceiver(string strName)
        {
            try
            {
                StopTransceiver();
                // The port joins the name with the user and session, as URLHandlerServer's does,
                // so each user session has its own.
                PortName = strName + Environment.UserName + Process.GetCurrentProcess().SessionId.ToString();
                IDictionary properties = new Hashtable();
                properties["name"] = strName;
                properties["portName"] = PortName;
                properties["exclusiveAddressUse"] = true;
                BinaryServerFormatterSinkProvider sinkProvider = new BinaryServerFormatterSinkProvider();
                sinkProvider.TypeFilterLevel = TypeFilterLevel.Low;
                // The channel listens from its creation. It is not registered with
                // ChannelServices: clients reach the published object by its URL, and Mono names
                // every IPC channel "unix", so a second registered one would be refused.
                m_Channel = new IpcServerChannel(properties, sinkProvider);
                RemotingServices.Marshal(m_objQueue, m_strObjectUri);
                return true;
            }
            catch (Exception e)
            {
                m_Logger.Error("StartTransceiver(" + strName + "): " + e.Message);
                StopTransceiver();
                return false;
            }
        }

        public void StopTransceiver()
        {
            try
            {
                RemotingServices.Disconnect(m_objQueue);
                if (m_Channel != null)
                    m_Channel.StopListening(null);
            }
            catch (Exception e)
            {
                m_Logger.Error("StopTransceiver: " + e.Message);
            }
            m_Channel = null;
        }
    }
}
