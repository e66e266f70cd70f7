/*
 * Checks the two inter-process queues end to end. Each communicator starts a transceiver under a
 * per-run name. Profiles added on the server side are then fetched through a remoting proxy built
 * from the port name and object URI, and TakeProfiles drains the queue. The account transceiver is
 * then stopped and restarted under the same name, and the proxy made before the restart must still
 * reach it.
 */
using System;
using SyraRia.FPLSSODS;
using SyraRia.QLAccountDS;
using Xunit;

namespace SyraRia.Tests
{
    public class IPCTests
    {
        [Fact]
        public void TransceiversHandQueuedProfilesToAnIpcClientAndRestart()
        {
            // A 32-digit hex GUID suffix keeps the port names of concurrent runs apart.
            string strRun = Guid.NewGuid().ToString("N");
            CInterProcessCommunicator wlo = new CInterProcessCommunicator();
            CFPLSSOInterProcessCommunicator fpl = new CFPLSSOInterProcessCommunicator();
            Assert.True(wlo.StartTransceiver("SyraRiaWLOSSO" + strRun));
            Assert.True(fpl.StartTransceiver("SyraRiaFPLSSO" + strRun));
            try
            {
                wlo.AddQLAccountProfile(new CQLAccountProfile { WebsiteName = "example.com", UserID = "bob", Password = "pw", FormId = "f1" });
                fpl.AddFPLSSOProfile(new CFPLSSOProfile { ItemName = "/tmp/doc.txt.fpl" });

                CProfileQueue<CQLAccountProfile> wloQueue = (CProfileQueue<CQLAccountProfile>)Activator.GetObject(typeof(CProfileQueue<CQLAccountProfile>),
                    "ipc://" + wlo.PortName + "/" + CInterProcessCommunicator.ObjectUri);
                CQLAccountProfile[] profiles = wloQueue.TakeProfiles();
                Assert.Single(profiles);
                Assert.Equal("bob", profiles[0].UserID);
                Assert.Equal("f1", profiles[0].FormId);
                // The first TakeProfiles emptied the queue, so a second call returns an empty
                // array rather than the same profile again.
                Assert.Empty(wloQueue.TakeProfiles());

                CProfileQueue<CFPLSSOProfile> fplQueue = (CProfileQueue<CFPLSSOProfile>)Activator.GetObject(typeof(CProfileQueue<CFPLSSOProfile>),
                    "ipc://" + fpl.PortName + "/" + CFPLSSOInterProcessCommunicator.ObjectUri);
                Assert.Equal("/tmp/doc.txt.fpl", fplQueue.TakeProfiles()[0].ItemName);

                wlo.StopTransceiver();
                // The proxy made before the stop is reused below, so the restarted transceiver
                // must serve the same URL again.
                Assert.True(wlo.StartTransceiver("SyraRiaWLOSSO" + strRun));
                wlo.AddQLAccountProfile(new CQLAccountProfile { WebsiteName = "example.org", UserID = "amy" });
                CQLAccountProfile[] afterRestart;
                try
                {
                    afterRestart = wloQueue.TakeProfiles();
                }
                catch (System.Runtime.Remoting.RemotingException)
                {
                    // Mono's client may first try its pooled connection to the stopped channel.
                    afterRestart = wloQueue.TakeProfiles();
                }
                Assert.Equal("amy", afterRestart[0].UserID);
            }
            finally
            {
                // Frees both ports even when an assertion fails; on success this stops the
                // restarted account transceiver.
                wlo.StopTransceiver();
                fpl.StopTransceiver();
            }
        }
    }
}
