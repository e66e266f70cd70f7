using System;
using System.Collections;
using System.Diagnostics;
using System.Runtime.Remoting;
using System.Runtime.Remoting.Channels;
using System.Runtime.Remoting.Channels.Ipc;
using System.Runtime.Serialization.Formatters;
using NLog;

namespace SyraRia.QLAccountDS
{
    /// <summary>
    /// A .NET Remoting IPC server channel, as URLHandlerServer opens one, publishing one queue
    /// object. Each transceiver has its own channel name and port, so several run in one process
    /// and each can be stopped and started again.
    /// </summary>
    internal class IpcTransceiver
    {
        private static Logger m_Logger = LogManager.GetCurrentClassLogger();
        private readonly MarshalByRefObject m_objQueue;
        private readonly string m_strObjectUri;
        private IpcServerChannel m_Channel;

        public IpcTransceiver(MarshalByRefObject objQueue, string strObjectUri)
        {
            m_objQueue = objQueue;
            m_strObjectUri = strObjectUri;
        }

        public string PortName { get; private set; }

        public bool Start(string strName)
        {
            try
            {
                Stop();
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
                Stop();
                return false;
            }
        }

        public void Stop()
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
