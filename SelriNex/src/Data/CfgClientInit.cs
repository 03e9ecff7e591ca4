using System;

namespace SelriNex.Data
{
    /// <summary>
    /// The client tunnel's settings as natsdkclient.setConfig fills them and natinit hands them to
    /// the NAT SDK. The arrays natinit and Call_natnl_make_call index exist from the start (four
    /// user ports, as MAX_USER_PORT_COUNT); the tunnel's remote side is the host's HTTPS port.
    /// </summary>
    public class CfgClientInit
    {
        public System.String DEVICE_ID;
        public System.String DEVICE_PWD;
        public System.String call_id;
        public int LOG_LOG_LEVEL;
        public System.String LOG_FILE_PATH;
        public int LOG_FILE_FLAG;
        public int USE_TLS;
        public int VERIFY_SERVER;
        public int FORCE_TO_USE_ICE;
        public int MAX_CALLS;
        public int USE_STUN;
        public int USE_TURN;
        public System.String[] SIP_SRV;
        public System.String[] TURN_SRV;
        public System.String[] STUN_SRV;
        public int UPNP_FLAG;
        public int USER_PORT_CNT;
        public System.String[] LOCAL_PORT = new String[4];
        public System.String[] REMOTE_PORT = { "443", "", "", "" };
        public System.String[] LOCAL_DATA = new String[4];
        public System.String[] EXTERNAL_DATA = new String[4];
        public System.String[] LOCAL_CTL = new String[4];
        public System.String[] EXTERNAL_CTL = new String[4];
    }
}
