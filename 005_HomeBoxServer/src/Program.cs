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

        /// <summary>
        /// HomeBox_Server.exe [user password] (else the saved UID / UPD): signs the server device
        /// in and starts its tunnel and LocalDrive, turns remote wake on when iswowon is set,
        /// offers a newer version from the update feed, then keeps running.
        /// </summary>
        [STAThread]
        static void Main(string[] args)
        {
            string uid = args.Length > 1 ? args[0] : Properties.Settings.Default.UID;
            string upd = args.Length > 1 ? args[1] : Properties.Settings.Default.UPD;
            ClientProfile cp = Start(uid, upd);
            if (Properties.Settings.Default.iswowon)
            {
                WakeOn();
            }
            Update(cp);
            Application.Run();
        }

        static ClientProfile Start(string uid, string upd)
        {
            ClientProfile cp = new ClientProfile();
            cp.asusid = uid;
            cp.password = upd;
            ApiProxy api = new ApiProxy();
            log.WriteLog(api.listattachablearea(cp));
            log.WriteLog(api.Serverlogin(cp));
            bool signedIn = cp.errStateCode == "0";
            if (signedIn && string.IsNullOrEmpty(cp.attachableareaid))
            {
                log.WriteLog(api.initattachablearea(cp));
            }

            natform nat = new natform();
            nat.cp = cp;
            nat.natnalStateEvent += log.WriteLog;
            nat.setConfig(cp.asusnatnlConfig);
            // the user port offered through the tunnel: the host's service port (asusnatnlPorts: local,host)
            string service = cp.asusnatnlPorts.Split(',')[1];
            nat.CfgDataInit.LOCAL_DATA = new string[] { service, "", "", "" };
            nat.CfgDataInit.EXTERNAL_DATA = new string[] { service, "", "", "" };
            nat.CfgDataInit.LOCAL_CTL = new string[natform.MAX_USER_PORT_COUNT];
            nat.CfgDataInit.EXTERNAL_CTL = new string[natform.MAX_USER_PORT_COUNT];
            log.WriteLog(nat.natinit());
            log.WriteLog("natnl_reg_device " + nat.Call_natnl_reg_device());

            if (signedIn)
            {
                cp.CanRunLocalDrive = true;
                new CallLocalDrive().run(uid, upd, cp, log);
            }
            return cp;
        }

        /// <summary>Remote wake through LanvaBex; the Intel agent's wake info goes to IntelWakeInfo.ini.</summary>
        public static void WakeOn()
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
                df.sdf = Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData) + "\\asushomecloud\\tempfilepath.exe";
                df.Show();
            }
        }
    }
}
