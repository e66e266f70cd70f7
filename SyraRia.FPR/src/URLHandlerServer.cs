/*
 * Hosts a .NET Remoting IPC server on a background thread, so that another process can invoke
 * URLHandlerObject and have the call routed to a delegate that shows a purchase panel. StartServer
 * stores that delegate and starts the thread. The thread registers the channel and the service
 * type, then blocks on an AutoResetEvent. StopServer signals the event, clears both delegates and
 * aborts the thread. The static URLHandlerObject.ShowPurchasePanel links remote calls to this
 * instance.
 */
using System.Threading;
using System.Collections;
using System.Runtime.Serialization.Formatters;
using System.Security.Principal;
using System.Runtime.Remoting.Channels;
using System.Runtime.Remoting.Channels.Ipc;
using System.Runtime.Remoting;
using SyraRia.TBAUtilities;
using System.Diagnostics;
using System;

namespace SyraRia.FPR
{

    public class URLHandlerServer
    {
       public delegate void ShowPurchasePanelWithParamsDelegate(string productname);
       


        private Thread thread;
        private AutoResetEvent autoEvent = new AutoResetEvent(false);
        private ShowPurchasePanelWithParamsDelegate ShowPurchasePanelWithParams;


        public URLHandlerServer()
        {
        }

        /// <summary>
        /// Routing through this method means that once StopServer clears the delegate, a remote
        /// call that arrives late does nothing instead of invoking a stale handler.
        /// </summary>
        private void ShowPurchasePanel(string productname)
        {
            if (ShowPurchasePanelWithParams != null)
                ShowPurchasePanelWithParams(productname);
        }

        private void ServerThread()
        {
            try
            {
                Process objCurrentProcess = Process.GetCurrentProcess();

                // Create the server channel named after the user and the current session id.
                // Only the current user may connect, and remoting types stay at the Low filter level.
                IDictionary properties = new Hashtable();
                // The port name is the user name followed by the session id, so session 2 gives
                // the name plus "2". Each user session gets its own channel name.
                properties["portName"] = System.Environment.UserName + objCurrentProcess.SessionId.ToString();
                // With exclusive use, a second server on the same name fails to register. The
                // catch below swallows that failure and the thread ends.
                properties["exclusiveAddressUse"] = true;
                using (WindowsIdentity identity = WindowsIdentity.GetCurrent())
                {
                    properties["authorizedGroup"] = identity.Name;
                }

                BinaryServerFormatterSinkProvider sinkProvider = new BinaryServerFormatterSinkProvider();
                sinkProvider.TypeFilterLevel = TypeFilterLevel.Low;

                IpcServerChannel channel = new IpcServerChannel(properties, sinkProvider);
                ChannelServices.RegisterChannel(channel, false);

                URLHandlerObject.ShowPurchasePanel = ShowPurchasePanel;
                // SingleCall creates a new URLHandlerObject for each call, so the handler has to
                // reach this instance through the static delegate.
                RemotingConfiguration.RegisterWellKnownServiceType(typeof(URLHandlerObject), "URLHandlerObject", WellKnownObjectMode.SingleCall);

                // Keeps the thread alive until StopServer sets the event. An exception anywhere
                // above means the thread exits before reaching this wait.
                autoEvent.WaitOne();
            }
            catch (System.Exception)
            {

            }
        }

        public void StartServer(ShowPurchasePanelWithParamsDelegate withParamsDelegate)
        {
            ShowPurchasePanelWithParams = withParamsDelegate;

            thread = new Thread(new ThreadStart(ServerThread));
            // An AutoResetEvent that was set with no waiter stays signaled. Resetting it here
            // stops a leftover Set from an earlier StopServer from releasing the new thread at
            // once.
            autoEvent.Reset();
            thread.Start();
        }

        public void StopServer()
        {
            // Setting the event first lets the thread leave its wait normally. The Abort below
            // only ends a thread that is still running.
            autoEvent.Set();
            URLHandlerObject.ShowPurchasePanel = null;
            ShowPurchasePanelWithParams = null;
            if( thread != null )
            {
                thread.Abort();
                thread = null ;
            }
        }

    }
}
