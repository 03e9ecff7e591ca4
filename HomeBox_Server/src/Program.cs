using System;
using System.Reflection;
using System.Windows.Forms;
using LanvaBex;
using SelriNex.API;
using SelriNex.Data;
using SelriNex.Utility;

namespace HomeBox_Server
{
    public static class Program
    {
        public static Log log = new Log("server" + DateTime.Now.ToString("yyyyMMddHHmmss") + ".log");
        public static bool IsDownloading = false;
        static readonly ApiProxy api = new ApiProxy();
        static System.Threading.Timer keepAlive;

        /// <summary>
        /// HomeBox_Server.exe [user password] (else the saved UID / UPD): turns remote wake on when
        /// iswowon is set, signs the server device in, starts its tunnel and LocalDrive and keeps
        /// the device up, offers a newer version from the update feed, then keeps running.
        /// </summary>
        [STAThread]
        static void Main(string[] args)
        {
            ClientProfile cp = new ClientProfile();
            cp.asusid = args.Length > 1 ? args[0] : Properties.Settings.Default.UID;
            cp.password = args.Length > 1 ? args[1] : Properties.Settings.Default.UPD;
            if (Properties.Settings.Default.iswowon)
            {
                cp.devicedesc = WakeOn();
            }
            Start(cp);
            Update(cp);
            Application.Run();
        }

        /// <summary>Logs a sign-in step's text; the step failed when it contains "Fail".</summary>
        static bool Step(string text)
        {
            log.WriteLog(text);
            return !text.Contains("Fail");
        }

        static void Start(ClientProfile cp)
        {
            if (!Step(api.listattachablearea(cp)) || !Step(api.getservicearea(cp)) || !Step(api.Serverlogin(cp)))
            {
                return;
            }
            if (string.IsNullOrEmpty(cp.attachableareaid))
            {
                // the new area's guid and device manager come with the list
                log.WriteLog(api.initattachablearea(cp));
                log.WriteLog(api.listattachablearea(cp));
            }
            StartTunnel(cp);
            // the device and the area stay up for the clients while this runs
            keepAlive = new System.Threading.Timer(state =>
            {
                log.WriteLog(api.keepalive(cp) + api.attachableareaheartbeat(cp));
            }, null, 5000, 5000);

            cp.CanRunLocalDrive = true;
            new CallLocalDrive().run(cp.asusid, cp.password, cp, log);
        }

        /// <summary>The server side of the tunnel, registered so that the clients' calls reach this
        /// device; its NAT info and incoming calls go on to the device manager.</summary>
        public static natform StartTunnel(ClientProfile cp)
        {
            natform nat = new natform();
            nat.cp = cp;
            nat.natnalStateEvent += log.WriteLog;
            nat.natnalStateEvent += state => NatState(state, cp);
            nat.setConfig(cp.asusnatnlConfig);
            // the user port offered through the tunnel: the host's service port (asusnatnlPorts: local,host)
            string service = cp.asusnatnlPorts.Split(',')[1];
            nat.CfgDataInit.LOCAL_DATA = new string[] { service, "", "", "" };
            nat.CfgDataInit.EXTERNAL_DATA = new string[] { service, "", "", "" };
            nat.CfgDataInit.LOCAL_CTL = new string[natform.MAX_USER_PORT_COUNT];
            nat.CfgDataInit.EXTERNAL_CTL = new string[natform.MAX_USER_PORT_COUNT];
            log.WriteLog(nat.natinit());
            log.WriteLog("natnl_reg_device " + nat.Call_natnl_reg_device());
            return nat;
        }

        static void NatState(string state, ClientProfile cp)
        {
            if (state.Contains("NATNL_TNL_EVENT_NAT_TYPE_DETECTED"))
            {
                cp.devicenat = "{\"publicip\":\"" + cp.publicip + "\",\"nattype\":\"" + cp.nattype + "\",\"macaddr\":\"" + cp.macaddr + "\"}";
                log.WriteLog(api.updateprofile(cp));
            }
            if (state.Contains("NATNL_TNL_EVENT_MAKECALL_OK"))
            {
                log.WriteLog(api.Updateiceinfo(cp));
            }
        }

        /// <summary>Remote wake through LanvaBex; the Intel agent's wake info goes to IntelWakeInfo.ini.
        /// Returns the adapter type enabled ("realtek", "intel"), the device's description, or "".</summary>
        public static string WakeOn()
        {
            CWoWFuncInterface wow = CWoWFuncInterface.getInstance();
            WoWSupportedNICType nic = wow.CheckSupportWoW();
            wow.InitWoW();
            IntelRemoteWakeInfo info;
            BriveriaWoWReturnCode rc = wow.EnableWoW(nic, out info);
            log.WriteLog("EnableWoW " + nic + " " + rc + ", SetWoWInfoToNiC " + wow.SetWoWInfoToNiC());
            if (rc == BriveriaWoWReturnCode.WoW_OK && nic == WoWSupportedNICType.INTEL)
            {
                IniHelper.writeWakeInfo("appId", info.appId);
                IniHelper.writeWakeInfo("deviceName", info.deviceName);
                IniHelper.writeWakeInfo("apiKeyId", info.apiKeyId);
                IniHelper.writeWakeInfo("secretKey", info.secretKey);
                IniHelper.writeWakeInfo("sessionId", info.sessionId);
                IniHelper.writeWakeInfo("wakeUri", info.wakeUri);
            }
            return rc == BriveriaWoWReturnCode.WoW_OK ? nic.ToString().ToLower() : "";
        }

        /// <summary>Shows the download of the feed's version when it is newer than this one.</summary>
        static void Update(ClientProfile cp)
        {
            string version = "";
            string url = new ApiProxy().autoUpdateURL(cp, ref version);
            Version v;
            if (url != "" && Version.TryParse(version, out v) && v > Assembly.GetExecutingAssembly().GetName().Version)
            {
                DownloadFile df = new DownloadFile();
                df.surl = url;
                df.sfile = Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData) + "\\asushomecloud\\tempfilepath.exe";
                df.Show();
            }
        }
    }
}
