using System;
using System.IO;
using System.Threading;
using HomeBox_Server;
using SelriNex;
using SelriNex.API;
using SelriNex.Data;
using Xunit;

namespace Tests
{
    /// <summary>HomeCloudAPI (H1, H2): the client's sign-in against the cloud stand-in, and reConnect
    /// over the tunnel stand-in (libasusnatnlnc.so), whose setting file asks it for the events of H2,
    /// to a host whose server tunnel HomeBox_Server's own StartTunnel registered.</summary>
    public class HomeCloudTests : IDisposable
    {
        readonly ApiProxy api = new ApiProxy();
        natform tunnel;
        static readonly string events = Path.Combine(Environment.GetEnvironmentVariable("NATNL_STUB_DIR") ?? "/tmp", "asusnatnlnc.events");

        ClientProfile Account(string password)
        {
            var cp = new ClientProfile { registUserID = "h" + Guid.NewGuid().ToString("N").Substring(0, 10), registUserPW = password, registUserEmail = "h@example.com" };
            api.newregister(cp);
            cp.asusid = cp.registUserID;
            cp.password = password;
            return cp;
        }

        // a member (password Other1) of an area whose realtek host signed in just now and started its
        // server tunnel, or never did
        string Member(bool hostSignedIn)
        {
            var host = Account("Secret1");
            host.devicedesc = "realtek wake-on-WAN";
            api.getservicearea(host);
            if (hostSignedIn) api.Serverlogin(host);
            else host.NewGetdeviceid = "gone" + Guid.NewGuid().ToString("N");
            api.initattachablearea(host);
            api.updateprofile(host);
            if (hostSignedIn) tunnel = Program.StartTunnel(host);
            host.inviteeuserid = Account("Other1").asusid;
            Assert.Contains("Success", api.invitetoattachablearea(host));
            return host.inviteeuserid;
        }

        public void Dispose()
        {
            if (tunnel != null) tunnel.Call_natnl_lib_deinit();
        }

        static int Poll(HomeCloudAPI hc, int want)
        {
            var r = hc.reConnect();
            for (var i = 0; i < 75 && r != want; i++, Thread.Sleep(200))
                r = hc.reConnect();
            return r;
        }

        static bool Wait(Func<bool> done)
        {
            for (var i = 0; i < 50 && !done(); i++) Thread.Sleep(100);
            return done();
        }

        [Fact]
        public void H1_SignInEndsInTheHostsState()
        {
            var member = Member(true);
            Assert.Equal("wow OK", new HomeCloudAPI(member, "Other1", "", "").natState);
            Assert.Equal("ac or pw error", new HomeCloudAPI(member, "wrong", "", "").natState);
            Assert.Equal("not HostExist", new HomeCloudAPI(Member(false), "Other1", "", "").natState);
            var empty = new HomeCloudAPI("", "", "", "");
            Assert.Equal("", empty.natState);
            Assert.Contains("asusid or password IsNullOrEmpty", empty.responseMessage);
        }

        [Fact]
        public void H1_WakeOffLeavesAnAsleepHostOffline()
        {
            var member = Member(true);
            var cp = new HomeCloudAPI(member, "Other1", "", "").clientProfile;
            for (var i = 0; i < 30 && cp.devicestatus != "4"; i++, Thread.Sleep(1000))
                api.listprofile(cp);   // the host stops calling, so it falls asleep
            var hc = new HomeCloudAPI(member, "Other1", true, false, "", "");
            Assert.Equal("offline", hc.natState);
            Assert.Equal(2, hc.reConnect());
            hc.redowakeupdevice(false, 1);   // wake off: polls the profile, sends no wake
            Assert.Equal("4", hc.clientProfile.devicestatus);
        }

        [Fact]
        public void H2_ReConnectInitsTheTunnelAndMakesTheCall()
        {
            var hc = new HomeCloudAPI(Member(true), "Other1", "", "");
            var types = "";
            hc.natnaltypeCnangeEvent += t => types += t;
            Assert.Equal(1, Poll(hc, 1));
            Assert.Equal("make call OK", hc.natState);
            Assert.Contains("3", types);
            // NAT_TYPE_DETECTED: the public ip, NAT type and MAC went to the device's profile
            Assert.False(string.IsNullOrEmpty(hc.clientProfile.publicip));
            Assert.Contains("devicenat : {\"publicip\":\"" + hc.clientProfile.publicip + "\",\"nattype\":\"3\",\"macaddr\":\"" + hc.clientProfile.macaddr + "\"}",
                api.listprofile(hc.clientProfile));
            // reset: signs in again, then the tunnel goes through deinit and init again
            hc.reset();
            Assert.Equal(0, hc.reConnect());
            Assert.Equal("wow OK", hc.natState);
            Assert.Equal(1, Poll(hc, 1));
            Assert.Contains("Success", hc.doDeinit());
        }

        [Fact]
        public void H2_KeepAliveTimeoutHangsUpIpChangeReinitsNatLimitIs4()
        {
            var hc = new HomeCloudAPI(Member(true), "Other1", "", "");
            Assert.Equal(1, Poll(hc, 1));
            try
            {
                // "NATNL_TNL_EVENT_KA_TIMEOUT / call id : 1" hangs that call up: a second time-out finds no call
                File.WriteAllText(events, "katimeout");
                Assert.True(Wait(() => File.ReadAllText(events) == ""));
                File.WriteAllText(events, "katimeout");
                Thread.Sleep(1500);
                Assert.Equal("katimeout", File.ReadAllText(events));
                // IP_CHANGED: deinit, then DEINIT_OK inits again and the call is made anew
                File.WriteAllText(events, "ipchanged");
                Assert.True(Wait(() => hc.natState == "init OK"));
                Assert.Equal(1, Poll(hc, 1));
                // a nat-limit status code (STUN timed out) in the callback
                File.WriteAllText(events, "natlimit");
                hc.reset();
                Assert.Equal(4, Poll(hc, 4));
                Assert.Equal("nat limit", hc.natState);
            }
            finally
            {
                File.Delete(events);
            }
        }
    }
}
