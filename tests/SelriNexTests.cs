using System;
using System.IO;
using System.Linq;
using System.Threading;
using System.Windows.Forms;
using SelriNex.API;
using SelriNex.Data;
using SelriNex.Service;
using Xunit;

namespace Tests
{
    /// <summary>SelriNex's ApiProxy (A1-A7) against the cloud stand-in that stubs/start.sh runs.</summary>
    public class SelriNexTests
    {
        /// <summary>
        /// xUnit builds a new instance per test, so each test has its own proxy.
        /// </summary>
        readonly ApiProxy api = new ApiProxy();

        ClientProfile Account(string password)
        {
            // 'u' plus ten hex digits keeps each account new, so "Success" is expected rather than
            // the duplicate status 250 seen in A1.
            var cp = new ClientProfile { registUserID = "u" + Guid.NewGuid().ToString("N").Substring(0, 10), registUserPW = password, registUserEmail = "u@example.com" };
            Assert.Contains("Success", api.newregister(cp));
            // Later calls read asusid and password, so they are copied from the register fields.
            cp.asusid = cp.registUserID;
            cp.password = password;
            return cp;
        }

        // an owner signed in as the server device, its area made and listed
        ClientProfile Host(string devicedesc)
        {
            var host = Account("Secret1");
            host.devicedesc = devicedesc;
            // Service area, server login, area init, area listing, then profile update. Tests rely
            // on the ids and access code this sequence leaves in host.
            api.getservicearea(host);
            api.Serverlogin(host);
            api.initattachablearea(host);
            api.listattachablearea(host);
            api.updateprofile(host);
            return host;
        }

        // a member invited to the host's area, signed in as a client device
        ClientProfile Client(ClientProfile host)
        {
            var client = Account("Other1");
            // inviteeuserid on the inviting profile names who invitetoattachablearea invites.
            host.inviteeuserid = client.asusid;
            Assert.Contains("Success", api.invitetoattachablearea(host));
            api.listattachablearea(client);
            api.getservicearea(client);
            // A successful client login reports a cusid.
            Assert.Contains("cusid", api.login(client));
            return client;
        }

        // clicks `button` on the next message box the library shows
        static void Answer(string button)
        {
            // On a background thread, polls up to 100 times at 200 ms (20 seconds) for a form of
            // type MessageBoxForm. It clicks the button with the given text through Invoke on that
            // form's thread, then stops. If no box appears, it gives up silently. It is started
            // before the call that shows the box.
            new Thread(() =>
            {
                for (var i = 0; i < 100; i++, Thread.Sleep(200))
                    foreach (var f in Application.OpenForms.Cast<Form>().ToArray())
                        if (f.GetType().Name == "MessageBoxForm")
                        {
                            f.Invoke((Action)(() => f.Controls.OfType<Button>().First(b => b.Text == button).PerformClick()));
                            return;
                        }
            }) { IsBackground = true }.Start();
        }

        [Fact]
        public void A1_RegisterTwiceAndQueryExistence()
        {
            var cp = Account("Secret1");
            // Registering the same id a second time is refused with status 250.
            Assert.Contains("NewRegister Fail , status =250", api.newregister(cp));
            cp.inviteeuserid = cp.asusid;
            // queryexistence looks up inviteeuserid and records the result in errStateCode: "0"
            // for an existing account, "3" for an unknown one.
            api.queryexistence(cp);
            Assert.Equal("0", cp.errStateCode);
            cp.inviteeuserid = "nobody" + Guid.NewGuid().ToString("N");
            Assert.Contains("不存在帳號", api.queryexistence(cp));
            Assert.Equal("3", cp.errStateCode);
        }

        [Fact]
        public void A1_Newregister2_AesBodyAndAnswer()
        {
            var cp = new ClientProfile { registUserID = "aes" + Guid.NewGuid().ToString("N").Substring(0, 10), registUserPW = "Secret1", registUserEmail = "a@example.com" };
            Assert.Contains("Success", api.newregister2(cp, "1"));
            // newregister2 with "1" also refuses a repeated id with status 250, and the first
            // call's account is then found by queryexistence.
            Assert.Contains("status =250", api.newregister2(cp, "1"));
            cp.inviteeuserid = cp.registUserID;
            api.queryexistence(cp);
            Assert.Equal("0", cp.errStateCode);
        }

        [Fact]
        public void A2_ServiceGatewayTokensAndMerchandise()
        {
            var host = Host("");
            Assert.Contains("servicearea : sp.portal.example", api.getservicearea(host));
            Assert.Contains("servicegateway : https://sp.portal.example", api.requestservicegateway(host));
            Assert.Contains("token : ", api.requestToken(host));
            Assert.Contains("endtime : ", api.listmerchandise(host));
            // The end time that listmerchandise stores must lie more than 300 days ahead.
            Assert.True(DateTime.Parse(host.endtime) > DateTime.Now.AddDays(300));
            var first = host.token;
            Assert.Contains("token : ", api.obtaintoken(host));
            // Each obtaintoken call replaces host.token with a new value. A wrong access code
            // gives status 2.
            Assert.NotEqual(first, host.token);
            host.accesscode = "wrong";
            Assert.Contains("ObtainToken Fail , status =2", api.obtaintoken(host));
        }

        [Fact]
        public void A3_SignInKeepsIdsAndReadsRelays()
        {
            var host = Host("");
            // Sign-in stores the server's device ids in the registry under gdid and nci. The
            // client's id goes under cgdid.
            Assert.Equal(host.NewGetdeviceid, RegistryKeys.GetRegistryKey("gdid"));
            Assert.Equal(host.HCMAC, RegistryKeys.GetRegistryKey("nci"));
            Assert.Equal(new[] { "127.0.0.1:5061", "127.0.0.1:3478", "127.0.0.1:3478" },
                host.AAE_relayinfo.Concat(host.AAE_stuninfo).Concat(host.AAE_turninfo));
            Assert.Contains("Success", api.keepalive(host));
            var client = Client(host);
            Assert.Equal(client.NewGetdeviceidClient, RegistryKeys.GetRegistryKey("cgdid"));
            // The client's NAT config names the host's device id as the callee.
            Assert.Contains("--callee-id;" + host.NewGetdeviceid, client.asusnatnlConfig);
            Assert.Contains("KeepAlive Fail , status =3", api.keepalive(client));   // names the host's id
        }

        [Fact]
        public void A4_ProfileIceInfoAndListProfile()
        {
            var host = Host("realtek wake-on-LAN");
            host.iceinfo = "1:3:s1:dev";
            host.nUser = "2";
            Assert.Contains("Success", api.Updateiceinfo(host));
            Assert.Contains("Success", api.userbindtodevice_update(host));
            var client = Client(host);
            client.devicenat = "{\"publicip\":\"192.0.2.7\",\"nattype\":\"3\",\"macaddr\":\"02AA\"}";
            Assert.Contains("Success", api.updateprofileClient(client));
            var text = api.listprofile(client);
            Assert.Contains("-- Home Cloud Host --" + Environment.NewLine + "devicename : " + host.devicename, text);
            Assert.Contains("deviceip : 192.0.2.7", text);
            Assert.Contains("Client Total : 1", text);
            Assert.True(client.isHostExist);
            // "2" is the status of a running host. A6 waits for "4" once the host stops calling.
            Assert.Equal("2", client.devicestatus);
            Assert.Equal("realtek", client.devicedesctype);
            // A changed deviceticket fails authentication.
            client.deviceticket = "stale";
            Assert.Contains("Authentication Fail", api.updateprofileClient(client));
        }

        [Fact]
        public void A5_AreaInitHeartbeatMembersAndReset()
        {
            var host = Host("");
            Assert.Equal(host.NewGetdeviceid, host.NewGetdeviceidHost);
            // Host already ran initattachablearea, so a second init gets status 501.
            Assert.Contains("status = 501", api.initattachablearea(host));
            Assert.Contains("attachableareastate : 2", api.attachableareaheartbeat(host));
            var client = Client(host);
            api.listattachablemember(host);
            // Members lists the host first, then the invited client.
            Assert.Equal(new[] { host.asusid, client.asusid }, host.Members);
            Assert.Equal("0", host.isexpire);
            host.inviteeuserid = "nobody" + Guid.NewGuid().ToString("N");
            Assert.Contains("The account is not existed", api.invitetoattachablearea(host));
            client.inviteeuserid = host.asusid;
            // A member may not invite others, so the client's invite is refused.
            Assert.Contains("Authorization Fail", api.invitetoattachablearea(client));
            host.delmember = client.asusid;
            // Deleting a member shows a message box, so Answer is started first to press OK.
            Answer("OK");
            Assert.Contains("Success , status =0", api.deleteattachableareamember(host));
            api.listattachablemember(host);
            Assert.Equal(new[] { host.asusid }, host.Members);
            var code = host.accesscode;
            Assert.Contains("Success , status =0", api.resetattachablearea(host));
            api.listattachablearea(host);
            // Reset gives the area a new access code, seen after listing the area again.
            Assert.NotEqual(code, host.accesscode);
        }

        [Fact]
        public void A6_WakeBringsAnAsleepHostUp()
        {
            var host = Host("realtek wake-on-LAN");
            var client = Client(host);
            // Polls listprofile once a second, up to 30 times, until the status reads "4".
            for (var i = 0; i < 30 && client.devicestatus != "4"; i++, Thread.Sleep(1000))
                api.listprofile(client);   // the host stops calling, so it falls asleep
            Assert.Equal("4", client.devicestatus);
            Assert.Contains("WakeUpDevice Success", api.wakeupdevice(client));
            api.listprofile(client);
            Assert.Equal("2", client.devicestatus);
            Assert.Contains("WakeUpDevice Success", api.wakeupdevice2(client, client.cusid, client.MD5MAC2, client.deviceticket, client.deviceidMD5));
            // An unknown device id gives status 3.
            Assert.Contains("status =3", api.wakeupdevice2(client, client.cusid, client.MD5MAC2, client.deviceticket, "nosuchdevice"));
        }

        [Fact]
        public void A7_UpdateFeedLinkVersionAndDownload()
        {
            var cp = new ClientProfile { asusid = "feed" };
            var version = "";
            // Returns the installer link and, through ref, the version taken from it.
            Assert.Equal("http://update.homecloud.example/gus/download/HomeCloudServer_1.0.1.0.exe", api.autoUpdateURL(cp, ref version));
            Assert.Equal("1.0.1.0", version);
            var folder = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "asushomecloud");
            Directory.CreateDirectory(folder);
            string setup = Path.Combine(folder, "tempfilepath.exe");
            // The old log is removed, so its presence below proves this run started the installer.
            File.Delete(setup + ".log");
            // Started before autoUpdate, which asks before running the download, so the prompt
            // gets Yes.
            Answer("Yes");
            Assert.DoesNotContain("Fail", api.autoUpdate(cp));   // downloads the installer stand-in, then starts it
            for (int i = 0; i < 100 && !File.Exists(setup + ".log"); i++) Thread.Sleep(200);
            Assert.Contains("setup ran", File.ReadAllText(setup + ".log"));
        }

        [Fact]
        public void Errors_WrongPasswordAndNoAnswer()
        {
            var cp = Account("Secret1");
            cp.password = "wrong";
            // A wrong password gives status 2 from listing the area, also stored in errStateCode,
            // and status 1 from login.
            Assert.Contains("ListattAchableArea Fail , status =2", api.listattachablearea(cp));
            Assert.Equal("2", cp.errStateCode);
            Assert.Contains("login Fail , status =1", api.login(cp));
            // Loopback port 9 gives no answer, so the call reports a null response instead of a
            // status.
            cp.serviceportal = "https://127.0.0.1:9";
            Assert.Contains("responseXML is NULL", api.listattachablearea(cp));
            // An empty gateway makes requestToken fail the same way.
            cp.servicegw = "";
            Assert.Contains("responseXML is NULL", api.requestToken(cp));
        }
    }
}
