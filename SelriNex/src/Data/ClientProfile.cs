using System;
using System.Collections.Generic;
using System.Security.Cryptography;
using System.Text;
using System.Web;

namespace SelriNex.Data
{
    /// <summary>
    /// One account and its device as ApiProxy, HomeCloudAPI and the tunnel read and write it.
    /// The members nothing assigns are derived from the others: the password and NIC hashes, the
    /// headers LocalDrive sends by hand, and the tunnel's "--name;value" settings.
    /// </summary>
    public class ClientProfile
    {
        public string errStateCode = "";

        // account, and the one being registered
        public string asusid;
        public string password;
        public string registUserID;
        public string registUserPW;
        public string registUserEmail;
        public bool registUserissEmail;
        public string sid = "83198610";
        public string progkey = "";

        // service addresses: the portal Form1_Load names, the device manager (replaced by the
        // area's devicemanagerhost), the service gateway the portal names, the local gateway
        // LocalDrive uses in server mode
        public string serviceportal = "https://sp.portal.example";
        public string serviceportalnotssl = "http://sp.portal.example";
        public string aaespweb = "https://sp.portal.example";
        public string servicegw = "";
        public string localgetway = "https://127.0.0.1:50443/sg";
        public string devicemanagerhost;
        public string token;

        // this device, as the device manager knows it
        public string cusid;
        public string userticket;
        public string deviceticket;
        public string devicename = Environment.MachineName;
        public string devicedesc;
        public string devicedesctype;
        public string devicestatus;
        public string devicenat;
        public string HCMAC;
        public string NewGetdeviceid;
        public string NewGetdeviceidClient;
        public string NewGetdeviceidHost;
        public string nUser;
        public string iceinfo;
        public string publicip;
        public int nattype;
        public string macaddr;
        public bool isHostExist;
        public bool issdkinit;
        public bool CanRunLocalDrive;
        public List<string> AAE_relayinfo = new List<string>();
        public List<string> AAE_stuninfo = new List<string>();
        public List<string> AAE_turninfo = new List<string>();

        // the home cloud area
        public string HomeServerName = Environment.MachineName;
        public string deviceid;
        public string deviceidMD5;
        public string accesscode;
        public string attachableareaid;
        public string attachableareastate;
        public Dictionary<string, string> laas = new Dictionary<string, string>();
        public List<string> Members = new List<string>();
        public List<string> usedspace = new List<string>();
        public string inviteeuserid;
        public string delmember;
        public string isexpire;
        public string endtime;

        /// <summary>MD5 of the text as upper-case hex; callers lower-case it where they need.</summary>
        public string hashstring(string text)
        {
            using (var md5 = MD5.Create())
                return BitConverter.ToString(md5.ComputeHash(Encoding.UTF8.GetBytes(text ?? ""))).Replace("-", "");
        }

        /// <summary>As LocalDrive sends it: MD5 of the lower-cased password, lower-case hex.</summary>
        public string MD5Pwd { get { return hashstring((password ?? "").ToLower()).ToLower(); } }
        /// <summary>The device's own id: the MD5 of its NIC address with the account, so one
        /// machine is a separate device in each account that signs in on it.</summary>
        public string MD5MAC { get { return hashstring(HCMAC + asusid).ToLower(); } }
        /// <summary>That id hashed once more, the form wakeupdevice2 names devices by.</summary>
        public string MD5MAC2 { get { return hashstring(MD5MAC).ToLower(); } }
        public string NewSetdeviceid { get { return MD5MAC; } }

        public string cookie { get { return "OMNISTORE_VER=1_0;sid=" + sid; } }
        public string AAEcookie { get { return cookie; } }

        /// <summary>The signed header LocalDrive's postData sends, keyed by the program key.</summary>
        public string authorization
        {
            get
            {
                var timestamp = Convert.ToInt64((DateTime.UtcNow - new DateTime(1970, 1, 1)).TotalSeconds).ToString();
                var nonce = Convert.ToBase64String(Encoding.ASCII.GetBytes(DateTime.Now.Ticks.ToString()));
                var normalized = HttpUtility.UrlEncode("nonce=" + nonce + "&signature_method=HMAC-SHA1&timestamp=" + timestamp);
                using (var hmac = new HMACSHA1(Encoding.ASCII.GetBytes(progkey ?? "")))
                {
                    var signature = HttpUtility.UrlEncode(Convert.ToBase64String(hmac.ComputeHash(Encoding.UTF8.GetBytes(normalized))));
                    return "signature_method=\"HMAC-SHA1\",timestamp=\"" + timestamp + "\",nonce=\"" + nonce + "\",signature=\"" + signature + "\"";
                }
            }
        }

        /// <summary>The tunnel's local and remote port: the local port natsdkclient starts with,
        /// to the host's HTTPS service gateway.</summary>
        public string asusnatnlPorts { get { return "50101,443"; } }

        /// <summary>The "--name;value" lines natsdkclient.setConfig parses: this device (the client
        /// id, or the server's own), the host it calls, its ticket as the device password, the
        /// relay, STUN and TURN servers login gave, and the tunnel port.</summary>
        public List<string> asusnatnlConfig
        {
            get
            {
                var lines = new List<string>();
                lines.Add("--device-id;" + (string.IsNullOrEmpty(NewGetdeviceidClient) ? NewGetdeviceid : NewGetdeviceidClient));
                lines.Add("--callee-id;" + NewGetdeviceidHost);
                lines.Add("--device-pwd;" + deviceticket);
                foreach (var s in AAE_relayinfo) lines.Add("--sip-srv;" + s);
                foreach (var s in AAE_stuninfo) lines.Add("--stun-srv;" + s);
                foreach (var s in AAE_turninfo) lines.Add("--turn-srv;" + s);
                lines.Add("--tunnel-port;" + asusnatnlPorts);
                return lines;
            }
        }
    }
}
