/*
 * Runs the server program end to end and calls its parts directly. Full starts run
 * HomeBox_Server.exe under mono with a private HOME and are checked only through the log files
 * that appear there. Direct calls cover WakeOn, DownloadFile, natform, the two list box classes
 * and CallLocalDrive. Tests that need the LocalDrive executable first run install-localdrive.sh,
 * and each test that starts it kills every LocalDrive process afterwards, so the next test begins
 * without one. All waits are polls through Until, so a slow start only lengthens a run up to each
 * limit. The class is in the "WoW" collection, so xUnit does not run its tests alongside the other
 * classes of that collection.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Diagnostics;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Threading;
using System.Windows.Forms;
using HomeBox_Server;
using SelriNex.API;
using SelriNex.Data;
using SelriNex.Utility;
using Xunit;

namespace Tests
{
    // S1-S6 (HomeBox_Server) on the cloud, tunnel, wake and Windows-call stand-ins. LocalDrive is
    // laid out where CallLocalDrive looks for it by the output folder's install-localdrive.sh.
    [Collection("WoW")]
    public class HomeBoxTests
    {
        /// <summary>
        /// Runs the script through bash from the working folder and waits for it, so the executable
        /// is in place before the caller continues. After the chmod test it is also runnable again.
        /// </summary>
        static void InstallLocalDrive()
        {
            Process.Start(new ProcessStartInfo("bash", "install-localdrive.sh") { UseShellExecute = false }).WaitForExit();
        }

        /// <summary>
        /// Checks done up to seconds * 10 times with a 100 ms sleep after each failed check, then
        /// once more for the result. With the default 20 that is at most 200 sleeps, about 20
        /// seconds. done is called repeatedly, so any side effect it has, such as a reConnect call,
        /// happens each time.
        /// </summary>
        static bool Until(Func<bool> done, int seconds = 20)
        {
            for (int i = 0; i < seconds * 10 && !done(); i++) Thread.Sleep(100);
            return done();
        }

        /// <summary>
        /// Matches by process name, so it also ends LocalDrive instances this test did not start.
        /// </summary>
        static void KillLocalDrive()
        {
            foreach (Process p in Process.GetProcessesByName("LocalDrive")) p.Kill();
        }

        [Fact]
        public void StartSignsInStartsTunnelAndLocalDrive()
        {
            InstallLocalDrive();
            // its own home: the program's log and LocalDrive's registry and log start empty
            string home = Path.Combine(Path.GetTempPath(), "hb-" + Guid.NewGuid().ToString("N"));
            // The account and password are passed as arguments. HOME is replaced for the child
            // process only, so the server's logs and LocalDrive's configuration land under the
            // fresh temp folder.
            var start = new ProcessStartInfo("mono", "HomeBox_Server.exe demo demo1234") { UseShellExecute = false };
            start.EnvironmentVariables["HOME"] = home;
            Process server = Process.Start(start);
            // Concatenates every *.log file in one subfolder of home. It returns an empty string
            // until that folder exists, so the polls below don't throw while the server is still
            // starting.
            Func<string, string> read = dir => Directory.Exists(home + dir) ? string.Concat(Directory.GetFiles(home + dir, "*.log").Select(File.ReadAllText)) : "";
            Func<string> log = () => read("/.local/share/asushomecloud");
            var api = new ApiProxy();
            // Declared outside the try so the checks after the finally block can use the same
            // member.
            SelriNex.HomeCloudAPI member = null;
            try
            {
                // The first wait needs both LocalDrive's launch line and the tunnel registration.
                // The log is the failure message, so a timeout shows how far the server got.
                Assert.True(Until(() => log().Contains("run localdrive 1 id = ") && log().Contains("NATNL_TNL_EVENT_REG_OK")), log());
                Assert.Contains("deviceticket : ", log());
                Assert.Contains("NATNL_TNL_EVENT_INIT_OK", log());
                Assert.Contains("natnl_reg_device Success", log());
                // LocalDrive's own log must show the connect line for the demo account, so the
                // server passed it the credentials it was started with.
                Assert.True(Until(() => read("/.config/localdrive").Contains("Connect to MySyncFolder (demo)")));
                Assert.True(Process.GetProcessesByName("LocalDrive").Length > 0, read("/.config/localdrive"));
                Assert.False(server.HasExited);
                // it keeps its device up, and a member of demo's area reaches it through its tunnel
                Assert.True(Until(() => log().Contains("[ KeepAlive ]" + Environment.NewLine + "Success")), log());
                // The member name comes from a new GUID, so repeated runs do not collide with
                // accounts already registered. asusid and password sign in as demo, while
                // registUserID and registUserPW describe the account to create and invite.
                var demo = new ClientProfile { asusid = "demo", password = "demo1234", registUserID = "m" + Guid.NewGuid().ToString("N").Substring(0, 10), registUserPW = "Other1" };
                api.newregister(demo);
                api.listattachablearea(demo);
                demo.inviteeuserid = demo.registUserID;
                // The invitation goes out on the same profile object that the area listing just
                // ran on.
                Assert.Contains("Success", api.invitetoattachablearea(demo));
                member = new SelriNex.HomeCloudAPI(demo.registUserID, "Other1", "", "");
                // The poll waits for reConnect to return 1. If that never happens, the member's
                // natState becomes the failure message.
                Assert.True(Until(() => member.reConnect() == 1), member.natState);
                // Passes only once the device profile's iceinfo ends in ':' plus this member's
                // client device id.
                Assert.True(Until(() => api.listprofile(member.clientProfile).Contains(":" + member.clientProfile.NewGetdeviceidClient + "</iceinfo>")));
            }
            finally
            {
                // Runs even after a failed assertion. Killing the server does not end the
                // LocalDrive it launched, so that process is killed separately, and then the temp
                // home is removed recursively.
                server.Kill();
                KillLocalDrive();
                Directory.Delete(home, true);
            }
            // once the server has stopped, the member's calls no longer reach it
            member.reset();
            // After reset, each poll calls reConnect again until natState reads the failed call or
            // a reconnect returns 1. The next assertion requires the failure, so a connection that
            // survives the kill fails the test.
            Assert.True(Until(() => member.natState == "makecall fail" || member.reConnect() == 1));
            Assert.Equal("makecall fail", member.natState);
        }

        [Fact]
        public void StartKeepsRunningWhenLocalDriveCannotStart()
        {
            InstallLocalDrive();
            string exe = "/Program Files (x86)/BRIVERIA/LocalDrive/LocalDrive.exe", home = Path.Combine(Path.GetTempPath(), "hb-" + Guid.NewGuid().ToString("N"));
            // Removing the execute bit leaves the file present but impossible to start. This is
            // the case the server must log and survive.
            Process.Start("chmod", "-x '" + exe + "'").WaitForExit(); // there, but not to be run
            var start = new ProcessStartInfo("mono", "HomeBox_Server.exe demo demo1234") { UseShellExecute = false };
            start.EnvironmentVariables["HOME"] = home;
            Process server = Process.Start(start);
            Func<string> log = () => Directory.Exists(home + "/.local/share/asushomecloud") ? string.Concat(Directory.GetFiles(home + "/.local/share/asushomecloud", "*.log").Select(File.ReadAllText)) : "";
            try
            {
                // Waits for the log line about the LocalDrive check, then gives the server two
                // more seconds to exit before checking that it is still running.
                Assert.True(Until(() => log().Contains("Can run localdrive 1")), log());
                Thread.Sleep(2000);
                Assert.False(server.HasExited);
            }
            finally
            {
                if (!server.HasExited) server.Kill();
                // Reinstalling restores the execute bit removed above, so later tests can start
                // LocalDrive.
                InstallLocalDrive();
                Directory.Delete(home, true);
            }
        }

        [Fact]
        public void WakeOnWritesIntelWakeInfo()
        {
            // GetTempFileName creates an empty file, and the next line fills it with the key=value
            // report WakeOn reads through REMOTEWAKE_AGENT. The ini file is expected in the
            // current directory and is deleted first, so a leftover cannot satisfy the checks.
            string agent = Path.GetTempFileName(), ini = Path.Combine(Directory.GetCurrentDirectory(), "IntelWakeInfo.ini");
            File.WriteAllText(agent, "HibernateSupported=Yes\nPlatformType=Desktop\nWakeServerURI=https://wake.example/hb\nPlatformWakeState=AVAILABLE\nLAN=Connected\nWLAN=Off\nOTHER=None\n");
            Environment.SetEnvironmentVariable("REMOTEWAKE_AGENT", agent);
            File.Delete(ini);
            try
            {
                Assert.Equal("intel", Program.WakeOn());
                string[] lines = File.ReadAllLines(ini);
                Assert.Equal("[IntelWakeInfo]", lines[0]);
                Assert.Contains("wakeUri=https://wake.example/hb", lines);
                // The sessionId line must hold a parsable GUID after its 10-character prefix.
                // Single also fails if the line is missing or repeated.
                Assert.True(Guid.TryParse(lines.Single(l => l.StartsWith("sessionId=")).Substring(10), out Guid session));
            }
            finally
            {
                // Tears down the singleton's wake state in finally, so the next test starts
                // without it even when an assertion failed.
                LanvaBex.CWoWFuncInterface.getInstance().DestroyWoW();
                File.Delete(agent);
            }
        }

        // Runs vDownloadFile as the dialog's timer does, answering each message box; returns their captions.
        static List<string> Download(string file, string url)
        {
            var captions = new List<string>();
            // vDownloadFile runs on a background thread so this thread stays free to find and
            // close the message boxes it shows.
            var t = new Thread(() => new DownloadFile().vDownloadFile(file, url)) { IsBackground = true };
            t.Start();
            // Every 100 ms until the thread ends, each open message box is recorded by caption and
            // closed through Invoke on the thread that owns it. ToList takes a snapshot because
            // closing a form changes OpenForms.
            while (!t.Join(100))
                foreach (Form box in Application.OpenForms.Cast<Form>().Where(f => f.GetType().Name == "MessageBoxForm").ToList())
                {
                    captions.Add(box.Text);
                    box.Invoke(new Action(box.Close));
                }
            return captions;
        }

        [Fact]
        public void DownloadFileDownloadsTheUpdateOrReportsFailure()
        {
            string version = "", file = Path.GetTempFileName();
            // autoUpdateURL also fills version by ref, but only the URL is used. The same bytes
            // are fetched directly so they can be compared with what vDownloadFile saves.
            string url = new ApiProxy().autoUpdateURL(new ClientProfile(), ref version);
            byte[] served = new System.Net.WebClient().DownloadData(url);

            Assert.Equal(new[] { "Failed to update to service." }, Download(file, url)); // msg_download_success, msg_update
            Assert.Equal(served, File.ReadAllBytes(file));
            // The downloaded setup appends to a .log file next to its own location, so the
            // appearance of that file shows it ran.
            Assert.True(Until(() => File.Exists(file + ".log"), 20)); // the downloaded setup ran

            // An unknown URL must show exactly one box with an empty caption and leave the target
            // file at zero bytes.
            Assert.Equal(new[] { "" }, Download(file, url + ".missing")); // msg_download_fail
            Assert.Equal(0, new FileInfo(file).Length);
            File.Delete(file);
            File.Delete(file + ".log");
        }

        [Fact]
        public void NatformHangsUpDeinitsAndUnloads()
        {
            // Each run uses a unique device id, because incoming calls for a device are read from
            // a file named after that id.
            string device = "S4" + Guid.NewGuid().ToString("N");
            var events = new BlockingCollection<string>();
            var nat = new natform { cp = new ClientProfile() };
            nat.natnalStateEvent += events.Add;
            nat.setConfig(new List<string> { "--device-id;" + device, "--device-pwd;ticket" });
            // The LOCAL and EXTERNAL fields share one array each: "443" with an empty second entry
            // for DATA, and two empty entries for CTL.
            nat.CfgDataInit.LOCAL_DATA = nat.CfgDataInit.EXTERNAL_DATA = new[] { "443", "" };
            nat.CfgDataInit.LOCAL_CTL = nat.CfgDataInit.EXTERNAL_CTL = new[] { "", "" };
            nat.natinit();
            Assert.Equal("Success", nat.Call_natnl_reg_device());
            // a client calls this device (the tunnel stand-in hands it the call)
            File.AppendAllText(Path.Combine(Environment.GetEnvironmentVariable("NATNL_STUB_DIR") ?? "/tmp", "natnl-" + device + ".calls"), "client7 user7\n");
            string made;
            // Takes state events until one reports MAKECALL_OK, skipping earlier ones such as init
            // and registration. Any single wait longer than 5 seconds fails the test.
            do Assert.True(events.TryTake(out made, 5000)); while (!made.Contains("NATNL_TNL_EVENT_MAKECALL_OK"));
            // The call id is read from the event's "call id : " line after its 10-character
            // prefix, so "call id : 3" gives 3.
            int call = int.Parse(made.Split('\n').First(l => l.StartsWith("call id : ")).Substring(10));
            Assert.EndsWith(":client7", nat.cp.iceinfo);

            // Each of these calls succeeds only once: a second hangup of the same call and a
            // second deinit both return Fail. Both results carry a trailing newline, unlike the
            // result of reg_device.
            Assert.Equal("Success" + Environment.NewLine, nat.Call_natnl_hangup_call(call));
            Assert.Equal("Fail" + Environment.NewLine, nat.Call_natnl_hangup_call(call));
            Assert.Equal("Success" + Environment.NewLine, nat.Call_natnl_lib_deinit());
            Assert.Equal("Fail" + Environment.NewLine, nat.Call_natnl_lib_deinit());
            // An empty string is UnLoadDll's success result.
            Assert.Equal("", nat.UnLoadDll());
        }

        [Fact]
        public void NatformInitsWithTheConfigAlone()
        {
            var nat = new natform { cp = new ClientProfile() };
            nat.natnalStateEvent += state => { };
            nat.setConfig(new List<string> { "--device-id;S4" + Guid.NewGuid().ToString("N"), "--device-pwd;ticket" });
            nat.natinit(); // two user ports, none given
            Assert.Equal("Success", nat.Call_natnl_reg_device());
            Assert.Equal("Success" + Environment.NewLine, nat.Call_natnl_lib_deinit());
        }

        [Fact]
        public void ListBoxesPaintTheSelectedRowOnBlue()
        {
            // Both list box classes go through the same checks. Each is placed on a new form so it
            // has a parent before drawing.
            foreach (ListBox box in new ListBox[] { new TransParentListBox(), new TransParentListBox2() })
            {
                box.Size = new Size(120, 60);
                box.Items.AddRange(new object[] { "one", "two", "three" });
                new Form().Controls.Add(box);
                box.SelectedIndex = 1;
                var bmp = new Bitmap(120, 60);
                box.DrawToBitmap(bmp, new Rectangle(0, 0, 120, 60));
                // Pixels are sampled 2 left of the right edge and 1 below the top of each row,
                // away from the text. The selected row must be exactly this blue and row 0 must
                // not be.
                Rectangle selected = box.GetItemRectangle(1), other = box.GetItemRectangle(0);
                Assert.Equal(Color.FromArgb(49, 143, 211).ToArgb(), bmp.GetPixel(selected.Right - 2, selected.Top + 1).ToArgb());
                Assert.NotEqual(Color.FromArgb(49, 143, 211).ToArgb(), bmp.GetPixel(other.Right - 2, other.Top + 1).ToArgb());
            }
        }

        [Fact]
        public void CallLocalDriveRunsWithoutKillAndKills()
        {
            InstallLocalDrive();
            var log = new Log("HomeBoxTests.log");
            var cp = new ClientProfile { CanRunLocalDrive = true };
            // HOME is swapped for the whole test process, not just a child, and restored in
            // finally.
            string home = Environment.GetEnvironmentVariable("HOME"), fresh = Path.Combine(Path.GetTempPath(), "hb-" + Guid.NewGuid().ToString("N"));
            Environment.SetEnvironmentVariable("HOME", fresh); // LocalDrive starts on an empty registry
            try
            {
                // runNOKill must report a start and a LocalDrive process must appear.
                // KillLocalDriver must then end all of them within 5 seconds.
                Assert.True(new CallLocalDrive().runNOKill("demo", "demo1234", cp, log));
                Assert.True(Until(() => Process.GetProcessesByName("LocalDrive").Length > 0));
                new CallLocalDrive().KillLocalDriver(log);
                Assert.True(Until(() => Process.GetProcessesByName("LocalDrive").Length == 0, 5));
            }
            finally
            {
                Environment.SetEnvironmentVariable("HOME", home);
                // Ends any LocalDrive left behind by a failed assertion.
                KillLocalDrive();
            }
        }
    }
}
