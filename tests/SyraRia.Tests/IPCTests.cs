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
            CInterProcessCommunicator wlo = new CInterProcessCommunicator();
            CFPLSSOInterProcessCommunicator fpl = new CFPLSSOInterProcessCommunicator();
            Assert.True(wlo.StartTransceiver("SyraRiaWLOSSOTest"));
            Assert.True(fpl.StartTransceiver("SyraRiaFPLSSOTest"));
            try
            {
                wlo.AddQLAccountProfile(new CQLAccountProfile { WebsiteName = "example.com", UserID = "bob", Password = "pw", FormId = "f1" });
                fpl.AddFPLSSOProfile(new CFPLSSOProfile { ItemName = "/tmp/doc.txt.fpl" });

                CQLAccountProfileQueue wloQueue = (CQLAccountProfileQueue)Activator.GetObject(typeof(CQLAccountProfileQueue),
                    "ipc://" + wlo.PortName + "/" + CInterProcessCommunicator.ObjectUri);
                CQLAccountProfile[] profiles = wloQueue.TakeQLAccountProfiles();
                Assert.Single(profiles);
                Assert.Equal("bob", profiles[0].UserID);
                Assert.Equal("f1", profiles[0].FormId);
                Assert.Empty(wloQueue.TakeQLAccountProfiles());

                CFPLSSOProfileQueue fplQueue = (CFPLSSOProfileQueue)Activator.GetObject(typeof(CFPLSSOProfileQueue),
                    "ipc://" + fpl.PortName + "/" + CFPLSSOInterProcessCommunicator.ObjectUri);
                Assert.Equal("/tmp/doc.txt.fpl", fplQueue.TakeFPLSSOProfiles()[0].ItemName);

                wlo.StopTransceiver();
                Assert.True(wlo.StartTransceiver("SyraRiaWLOSSOTest"));
                wlo.AddQLAccountProfile(new CQLAccountProfile { WebsiteName = "example.org", UserID = "amy" });
                Assert.Equal("amy", wloQueue.TakeQLAccountProfiles()[0].UserID);
            }
            finally
            {
                wlo.StopTransceiver();
                fpl.StopTransceiver();
            }
        }
    }
}
