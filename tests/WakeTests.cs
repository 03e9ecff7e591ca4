/*
 * Drives the CWoWFuncInterface wake API and the Wake agent wrapper through environment variables
 * and files in a per-test temp folder, then checks the lines written to driver.txt and
 * agentlog.txt. The constructor sets four variables and writes an AVAILABLE agent file. Dispose
 * destroys any instance Fresh created, clears the variables and deletes the folder. Fresh resets
 * the static enabled-adapter field before InitWoW, so one test's adapter choice does not carry
 * into the next. Watched turns Wake events into strings in a blocking queue, which Next reads in
 * arrival order.
 */
using System;
using System.Collections.Concurrent;
using System.IO;
using System.Linq;
using System.Reflection;
using Intel.RemoteWake.WakeClientLib;
using LanvaBex;
using Xunit;

namespace Tests
{
    // N1, W1-W7 (LanvaBex) and I1-I2 (Wake) on the Realtek driver and Intel agent stand-ins. LanvaBex
    // and the stand-ins are process-wide, so each test points their settings at a fresh folder.
    [Collection("WoW")]
    public class WakeTests : IDisposable
    {
        /// <summary>
        /// These are the semicolon-joined hardware ids of the two adapters set in ASWOW_ADAPTERS.
        /// W1, W3 and W4 expect them after allow or disallow in the driver record.
        /// </summary>
        const string Ids = "PCI\\VEN_10EC&DEV_8168;PCI\\VEN_10EC&DEV_8136";
        const string Url = "https://wow.example/register";
        /// <summary>
        /// Every Agent call starts the file with this text. I2 expects these WakeServerURI, LAN,
        /// WLAN and OTHER values in the session event.
        /// </summary>
        const string Session = "HibernateSupported=Yes\nPlatformType=Desktop\nWakeServerURI=https://wake.example/s\nLAN=Connected\nWLAN=Off\nOTHER=None\n";
        /// <summary>
        /// The folder name is unique per instance. It ends with a slash because every path below is
        /// built by concatenation, as in dir + "agent.txt".
        /// </summary>
        readonly string dir = Path.Combine(Path.GetTempPath(), "WakeTests-" + Guid.NewGuid().ToString("N")) + "/";
        /// <summary>
        /// Wake event handlers fill this queue and may run on another thread, so Next waits on it
        /// rather than reading a plain list.
        /// </summary>
        readonly BlockingCollection<string> seen = new BlockingCollection<string>();
        /// <summary>
        /// Only Fresh sets this, and Dispose calls DestroyWoW on it only when it is set.
        /// </summary>
        CWoWFuncInterface wol;
        IntelRemoteWakeInfo info;

        public WakeTests()
        {
            Directory.CreateDirectory(dir);
            // Entries take the form name|hardware id|{n} and are separated by semicolons. N1
            // clears this variable to get NONE.
            Environment.SetEnvironmentVariable("ASWOW_ADAPTERS", "eth0|PCI\\VEN_10EC&DEV_8168|{1};eth1|PCI\\VEN_10EC&DEV_8136|{2}");
            Environment.SetEnvironmentVariable("ASWOW_RECORD", dir + "driver.txt");
            Environment.SetEnvironmentVariable("REMOTEWAKE_AGENT", dir + "agent.txt");
            Environment.SetEnvironmentVariable("REMOTEWAKE_RECORD", dir + "agentlog.txt");
            // This is the default agent state. The SessionData test overwrites it with UNAVAILABLE
            // before enabling.
            Agent("PlatformWakeState=AVAILABLE\n");
        }

        public void Dispose()
        {
            if (wol != null)
                wol.DestroyWoW();
            // The variables are cleared so that later tests in the process do not point at this
            // folder, which is deleted next.
            foreach (string name in new[] { "ASWOW_ADAPTERS", "ASWOW_RECORD", "REMOTEWAKE_AGENT", "REMOTEWAKE_RECORD" })
                Environment.SetEnvironmentVariable(name, null);
            Directory.Delete(dir, true);
        }

        /// <summary>
        /// This rewrites the whole file, so any key not in Session or values disappears. I2 relies
        /// on this to drop SecondsNextNoWakeDuration.
        /// </summary>
        void Agent(string values) { File.WriteAllText(dir + "agent.txt", Session + values); }

        /// <summary>
        /// A file that was never written gives an empty array, so the assertion compares against no
        /// lines instead of throwing.
        /// </summary>
        string[] Told(string file) { return File.Exists(dir + file) ? File.ReadAllLines(dir + file) : new string[0]; }

        string Next()
        {
            string s;
            // TryTake waits up to 5000 milliseconds, so an event that never arrives fails the test
            // instead of hanging it.
            Assert.True(seen.TryTake(out s, 5000));
            return s;
        }

        void Fresh()
        {
            // The enabled adapter is a static of CWoWFuncInterface: back to nothing enabled.
            typeof(CWoWFuncInterface).GetField("m_CurEnableNIC", BindingFlags.NonPublic | BindingFlags.Static).SetValue(null, WoWSupportedNICType.NONE);
            wol = new CWoWFuncInterface();
            wol.InitWoW();
        }

        Wake Watched()
        {
            var wake = new Wake();
            // SessionId is reduced to True or False so the random id never appears in the compared
            // string.
            wake.WakeSessionChanged += w => seen.Add("session " + w.WakeState + " " + (w.SessionId != Guid.Empty) + " " + w.WakeURI + " " + w.LanStatus + " " + w.WlanStatus + " " + w.SubStatus);
            wake.WakeEvent += (w, targeted, packet) => seen.Add("wake " + targeted + " " + packet + " " + w.LastWakePacket);
            wake.WakeContextChanged += w => seen.Add("context " + w.MaxSecondsInS0 + " " + w.SecondsNextNoWakeDuration);
            return wake;
        }

        [Fact]
        public void N1_CheckSupportWoW_IntelFirst_ThenRealtek_ThenNone()
        {
            // This uses the shared instance, not Fresh. The expected order is INTEL while
            // agent.txt exists, REALTEK once it is deleted, and NONE once the adapter list is
            // cleared too.
            CWoWFuncInterface nic = CWoWFuncInterface.getInstance();
            Assert.Equal(WoWSupportedNICType.INTEL, nic.CheckSupportWoW());
            File.Delete(dir + "agent.txt");
            Assert.Equal(WoWSupportedNICType.REALTEK, nic.CheckSupportWoW());
            Environment.SetEnvironmentVariable("ASWOW_ADAPTERS", null);
            Assert.Equal(WoWSupportedNICType.NONE, nic.CheckSupportWoW());
        }

        [Fact]
        public void W1_InitAndDestroy_StartAndStopDriverAndAgent()
        {
            Fresh();
            Assert.Equal(BriveriaWoWReturnCode.WoW_OK, wol.EnableWoW(WoWSupportedNICType.INTEL, out info));
            wol.DestroyWoW();
            Assert.Equal(new[] { "init", "destroy" }, Told("driver.txt"));
            Assert.Equal(new[] { "Enable 1.0", "Busy=No", "Disable" }, Told("agentlog.txt"));
            // After DestroyWoW, enabling fails until InitWoW runs again.
            Assert.Equal(BriveriaWoWReturnCode.WoW_FAIL, wol.EnableWoW(WoWSupportedNICType.INTEL, out info));
            // The same instance starts again and lists its adapters anew.
            wol.InitWoW();
            wol.EnableWoW(WoWSupportedNICType.REALTEK, out info);
            Assert.Equal(BriveriaWoWReturnCode.WoW_OK, wol.SetWoWInfoToNiC());
            // Index 4 follows init, destroy, init and enable, because enabling INTEL in the first
            // round added nothing to driver.txt.
            Assert.Equal("allow " + Ids, Told("driver.txt")[4]);
        }

        [Fact]
        public void W2_EnableWoW_DriverCode_IntelSessionInfo_NoneFails()
        {
            Fresh();
            Assert.Equal(BriveriaWoWReturnCode.WoW_OK, wol.EnableWoW(WoWSupportedNICType.REALTEK, out info));
            Assert.Equal(new[] { "init", "enable" }, Told("driver.txt"));
            Assert.Equal(BriveriaWoWReturnCode.WoW_OK, wol.EnableWoW(WoWSupportedNICType.INTEL, out info));
            Assert.NotEqual(Guid.Empty, Guid.Parse(info.sessionId));
            Assert.Equal("https://wake.example/s", info.wakeUri);
            // All four credential fields are expected to be null, and new string[4] holds four
            // nulls.
            Assert.Equal(new string[4], new[] { info.appId, info.deviceName, info.apiKeyId, info.secretKey });
            Assert.Equal(BriveriaWoWReturnCode.WoW_FAIL, wol.EnableWoW(WoWSupportedNICType.NONE, out info));
        }

        [Fact]
        public void W3_SetWoWInfoToNiC_AllowsListedHardwareIdsThenOffloads()
        {
            Fresh();
            // No adapter is enabled yet, so the call is expected to fail.
            Assert.Equal(BriveriaWoWReturnCode.WoW_FAIL, wol.SetWoWInfoToNiC());
            wol.EnableWoW(WoWSupportedNICType.REALTEK, out info);
            Assert.Equal(BriveriaWoWReturnCode.WoW_OK, wol.SetWoWInfoToNiC());
            Assert.Equal(new[] { "init", "enable", "allow " + Ids, "offload" }, Told("driver.txt"));
            wol.EnableWoW(WoWSupportedNICType.INTEL, out info);
            Assert.Equal(BriveriaWoWReturnCode.WoW_OK, wol.SetWoWInfoToNiC());
        }

        [Fact]
        public void W4_DisableWoW_DisallowsThenDisables_IntelAgentDisabled()
        {
            Fresh();
            // With nothing enabled, DisableWoW still returns WoW_OK. The next assertion shows it
            // writes nothing to the driver record.
            Assert.Equal(BriveriaWoWReturnCode.WoW_OK, wol.DisableWoW());
            wol.EnableWoW(WoWSupportedNICType.REALTEK, out info);
            Assert.Equal(BriveriaWoWReturnCode.WoW_OK, wol.DisableWoW());
            Assert.Equal(new[] { "init", "enable", "disallow " + Ids, "disable" }, Told("driver.txt"));
            wol.EnableWoW(WoWSupportedNICType.INTEL, out info);
            Assert.Equal(BriveriaWoWReturnCode.WoW_OK, wol.DisableWoW());
            Assert.Equal("Disable", Told("agentlog.txt").Last());
        }

        [Fact]
        public void W5_RegisterWoWServer_EmptyNoneRealtekIntel()
        {
            Fresh();
            // With nothing enabled, an empty URL yields CONET_SERVER_FIAL, while Url yields
            // UNEXPECT_ERROR.
            Assert.Equal(WoWServerReturnCode.CONET_SERVER_FIAL, wol.RegisterWoWServer(""));
            Assert.Equal(WoWServerReturnCode.UNEXPECT_ERROR, wol.RegisterWoWServer(Url));
            wol.EnableWoW(WoWSupportedNICType.REALTEK, out info);
            Assert.Equal(WoWServerReturnCode.Return_OK, wol.RegisterWoWServer(Url));
            Assert.Equal("register " + Url, Told("driver.txt").Last());
            wol.EnableWoW(WoWSupportedNICType.INTEL, out info);
            Assert.Equal(WoWServerReturnCode.Return_OK, wol.RegisterWoWServer(Url));
        }

        [Fact]
        public void W6_SetToSleep_ReturnsWakeupCode_GetManufacturer()
        {
            Fresh();
            wol.EnableWoW(WoWSupportedNICType.REALTEK, out info);
            wol.SetWoWInfoToNiC();
            wol.RegisterWoWServer(Url);
            // Passing true requests hibernation, which is recorded as sleep hibernate.
            Assert.Equal(WoWWakeupCode.WoW_WAKEUP, wol.SetToSleep(true));
            Assert.Equal("sleep hibernate", Told("driver.txt").Last());
            Assert.True(wol.GetManufacturer());
        }

        [Fact]
        public void W7_DbgLogFile_AppendsTimeStampedLinesUntilDisabled()
        {
            CWoWFuncInterface nic = CWoWFuncInterface.getInstance();
            // The one CheckSupportWoW made while logging is on is expected to write two lines,
            // REALTEK then INTEL. The call after DisableDbgLogFile adds none.
            nic.EnableDbgLogFile(dir);
            nic.CheckSupportWoW();
            nic.DisableDbgLogFile();
            nic.CheckSupportWoW();
            // Splitting on CRLF and dropping empty entries keeps a trailing line break from adding
            // to the count.
            string[] lines = File.ReadAllText(dir + "BriveriaWoWLogFile.log").Split(new[] { "\r\n" }, StringSplitOptions.RemoveEmptyEntries);
            Assert.Equal(2, lines.Length);
            Assert.Matches(@"^\[\d{4}-\d{1,2}-\d{2} \d{2}:\d{2}:\d{2}\] \[CheckSupportWoW\] Realtek True$", lines[0]);
            Assert.EndsWith("] [CheckSupportWoW] Intel True", lines[1]);
        }

        [Fact]
        public void I1_Wake_ReachesAgentOnlyOnceEnabled()
        {
            Wake wake = new Wake();
            // Calls made before enable are expected to leave no trace in agentlog.txt. Disable is
            // expected to log Busy=No before Disable.
            wake.setBusy(true);
            wake.setRemoteWakeMode();
            wake.enable();
            Assert.True(wake.HibernateSupported);
            Assert.Equal("Desktop", wake.PlatformType);
            wake.setBusy(true);
            wake.setNormalMode();
            wake.setRemoteWakeMode();
            wake.disable();
            Assert.Equal(new[] { "Enable 1.0", "Busy=Yes", "ChangeMode=NormalWakeMode", "ChangeMode=RemoteWakeMode", "Busy=No", "Disable" }, Told("agentlog.txt"));
        }

        [Fact]
        public void I2_AgentEvents_RefreshValuesThenRaise()
        {
            Wake wake = Watched();
            wake.enable();
            Assert.Equal("session AVAILABLE True https://wake.example/s Connected Off None", Next());
            // Each rewrite of agent.txt is expected to raise one event. WakeType Targeted gives
            // true and Generic gives false.
            Agent("WakePacketContents=FFFF01\nWakeType=Targeted\n");
            Assert.Equal("wake True FFFF01 FFFF01", Next());
            Agent("WakePacketContents=FFFF02\nWakeType=Generic\n");
            Assert.Equal("wake False FFFF02 FFFF02", Next());
            Agent("WakePacketContents=FFFF02\nMaxSecondsInS0=900\nSecondsNextNoWakeDuration=60\n");
            Assert.Equal("context 900 60", Next());
            // SecondsNextNoWakeDuration is now missing, and both context values come out empty
            // even though MaxSecondsInS0 is still present.
            Agent("WakePacketContents=FFFF02\nMaxSecondsInS0=900\n");
            Assert.Equal("context  ", Next());
            wake.disable();
        }

        [Fact]
        public void SessionData_OnlyAvailableExposesSession_MissingElementBlanksIt()
        {
            Agent("PlatformWakeState=UNAVAILABLE\n");
            Wake wake = Watched();
            wake.enable();
            // UNAVAILABLE gives no session id and an empty WakeURI, although Session supplies one.
            Assert.Equal("session UNAVAILABLE False  Connected Off None", Next());
            // This file lacks HibernateSupported, PlatformType and WakeServerURI. The re-enable
            // below is expected to report the same UNAVAILABLE event as before, not WLAN=On.
            File.WriteAllText(dir + "agent.txt", "PlatformWakeState=AVAILABLE\nLAN=Connected\nWLAN=On\nOTHER=None\n");
            wake.disable();
            wake.enable();
            Assert.Equal("session UNAVAILABLE False  Connected Off None", Next());
            wake.disable();
        }
    }
}
