/*
 * Wraps a native NAT-traversal tunnel library for a Windows Forms host. setConfig fills the shared
 * CfgDataInit object from "command;value" strings. natinit then copies that object into a
 * marshalable natnl_config and calls the library's init export together with a callback record.
 * The other wrappers call registration, hangup and deinit and turn each int result into short
 * text. The native side reports progress through NatCB, which formats each event as text, copies
 * NAT-type, address and call details into cp, and raises natnalStateEvent. The structs mirror
 * native layouts field by field with fixed-size ANSI buffers, so their order and sizes must not
 * drift from what the library expects.
 */
using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;
using System.Windows.Forms;
using System.Diagnostics;
using System.IO;
using System.Reflection;
using SelriNex.Data;

namespace HomeBox_Server
{
    public class natform : Form
    {
        /// <summary>
        /// Holds settings before they are packed into natnl_config. Its fields start as null or 0
        /// until the constructor and setConfig assign them. The four port arrays have
        /// MAX_USER_PORT_COUNT (4) slots, and no code in this file assigns their entries, so
        /// natinit copies nulls from them.
        /// </summary>
        public class CfgDataInits
        {
            public   System.String DEVICE_ID ;
            public System.String DEVICE_PWD;
            public int LOG_LOG_LEVEL; 
            public System.String LOG_FILE_PATH;
            public int LOG_FILE_FLAG;
            public int USE_TLS ;
            public int VERIFY_SERVER ;
            public int FORCE_TO_USE_ICE ;
            public int MAX_CALLS ;
            public int USE_STUN;
            public int USE_TURN;
            public System.String[] SIP_SRV;
            public System.String[] TURN_SRV;
            public System.String[] STUN_SRV;
            public int UPNP_FLAG;
            public int USER_PORT_CNT;
            public System.String[] LOCAL_DATA = new System.String[MAX_USER_PORT_COUNT];
            public System.String[] EXTERNAL_DATA = new System.String[MAX_USER_PORT_COUNT];
            public System.String[] LOCAL_CTL = new System.String[MAX_USER_PORT_COUNT];
            public System.String[] EXTERNAL_CTL = new System.String[MAX_USER_PORT_COUNT];

        }
        /// <summary>
        /// Single instance shared by the constructor and setConfig, which write it, and natinit,
        /// which reads it.
        /// </summary>
        public CfgDataInits CfgDataInit = new CfgDataInits();
        /// <summary>
        /// Carries one string as an inline 128-byte ANSI buffer, so an array of these marshals as
        /// contiguous fixed slots. ByValTStr keeps at most 127 characters plus the terminating
        /// null. The implicit conversions let natinit assign plain strings straight into sip_srv,
        /// stun_srv and turn_srv elements.
        /// </summary>
        [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Ansi)]
        public struct CharString128
        {
            [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 128)]
            public string Value;
            public static implicit operator string(CharString128 source)
            {
                return source.Value;
            }
            public static implicit operator CharString128(string source)
            {
                return new CharString128 { Value = source };
            }
        }
        /// <summary>
        /// MarshalAs SizeConst needs compile-time constants, hence const. MAX_SIP_SERVER_COUNT also
        /// sizes the STUN and TURN arrays, both here and in the constructor. MAX_USER_PORT_COUNT
        /// sizes both upnp_cfg.usrport and the CfgDataInits port arrays.
        /// </summary>
        public const int MAX_STR_LEN = 128;
        public const int MAX_SIP_SERVER_COUNT = 8;
        public const int MAX_USER_PORT_COUNT = 4;
        public const int MAX_TEXT_LEN = 64;
        public const int MAX_CALLS_COUNT = 4;
        /// <summary>
        /// log_filename is a 256-byte inline buffer, so a path longer than 255 characters is cut
        /// short when marshaled.
        /// </summary>
        [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Ansi)]
        public struct log_cfg
        {
            public int log_level;
            [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 256)]
            public String log_filename;
            public int log_file_flags;
        };
        /// <summary>
        /// Each port is an inline 6-byte ANSI string: up to 5 characters plus the null, so "65535"
        /// fits exactly.
        /// </summary>
        [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Ansi)]
        public struct user_ports
        {
            [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 6)]
            public String local_data;
            [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 6)]
            public String external_data;
            [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 6)]
            public String local_ctl;
            [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 6)]
            public String external_ctl;
        };
        /// <summary>
        /// usrport always marshals as 4 inline entries whatever user_port_count says. ByValArray
        /// needs the managed array to hold at least SizeConst elements, which is why natinit
        /// allocates all 4 even when the count is 2.
        /// </summary>
        [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Ansi)]
        public struct upnp_cfg
        {
            public int flag;
            public int user_port_count;
            [MarshalAs(UnmanagedType.ByValArray, SizeConst = MAX_USER_PORT_COUNT)]
            public user_ports[] usrport;
        };
        /// <summary>
        /// Peer identity carried inside an event; NatCB reads device_id from it when it builds
        /// iceinfo.
        /// </summary>
        [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Ansi)]
        public struct remote_info
        {
            [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 64)]
            public String user_id;
            [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 64)]
            public String device_id;
            [MarshalAs(UnmanagedType.ByValTStr, SizeConst =64)]
            public String version;

        };
        [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Ansi)]
        public struct local_info
        {
            [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 64)]
            public String version;

        };
        /// <summary>
        /// Nested by value in natnl_tnl_event, so the two parts take 3 × 64 + 64 = 256 bytes
        /// inline.
        /// </summary>
        [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Ansi)]
        public struct para
        {
            public remote_info ri;
            public local_info  li;
        };
        /// <summary>
        /// Values 0 to 6 track call state, while 60000 and above report SIP registration and tunnel
        /// lifecycle results. NatCB tests KA_TIMEOUT, NAT_TYPE_DETECTED (60005) and MAKECALL_OK
        /// (60104).
        /// </summary>
        public enum natnl_event
        {
            NATNL_INV_EVENT_NULL = 0,
            NATNL_INV_EVENT_CALLING = 1,
            NATNL_INV_EVENT_INCOMING = 2,
            NATNL_INV_EVENT_EARLY = 3,
            NATNL_INV_EVENT_CONNECTING = 4,
            NATNL_INV_EVENT_CONFIRMED = 5,
            NATNL_INV_EVENT_DISCONNECTED = 6,
            NATNL_SIP_EVENT_REG = 60000,
            NATNL_SIP_EVENT_UNREG = 60001,
            NATNL_TNL_EVENT_KA_TIMEOUT = 60002,
            NATNL_TNL_EVENT_START = 60003,
            NATNL_TNL_EVENT_STOP = 60004,
            NATNL_TNL_EVENT_NAT_TYPE_DETECTED = 60005,
            NATNL_TNL_EVENT_INIT_OK = 60100,
            NATNL_TNL_EVENT_INIT_FAILED = 60101,
            NATNL_TNL_EVENT_DEINIT_OK = 60102,
            NATNL_TNL_EVENT_DEINIT_FAILED = 60103,
            NATNL_TNL_EVENT_MAKECALL_OK = 60104,
            NATNL_TNL_EVENT_MAKECALL_FAILED = 60105,
            NATNL_TNL_EVENT_HANGUP_OK = 60106,
            NATNL_TNL_EVENT_HANGUP_FAILED = 60107,
            NATNL_TNL_EVENT_IP_CHANGED = 60108,
            NATNL_TNL_EVENT_REG_OK = 60109,
            NATNL_TNL_EVENT_REG_FAILED = 60110,
            NATNL_TNL_EVENT_UNREG_OK = 60111,
            NATNL_TNL_EVENT_UNREG_FAILED = 60112,
            NATNL_TNL_EVENT_IDLE_TIMEOUT = 60113
        }
        /// <summary>
        /// natinit casts a nonzero init result to this type for its message, and a value with no
        /// member prints as its number. PJ_SC_TSX_TIMEOUT and PJ_SC_TSX_TRANSPORT_ERROR share 408
        /// and 503 with other members, and Enum.ToString does not guarantee which of two
        /// same-valued names it returns.
        /// </summary>
        public enum natnl_status_code
         {
             NATNL_SC_TNL_OK = 0,
     
     /* Provisional responses: */
     PJ_SC_TRYING=100,
     PJ_SC_RINGING=180,
     PJ_SC_CALL_BEING_FORWARDED=181,
     PJ_SC_QUEUED=182,
     PJ_SC_PROGRESS=183,
     
     /* Successful responses: */
     PJ_SC_OK=200,
     PJ_SC_ACCEPTED=202,
     
     /* Redirection responses: */
     PJ_SC_MULTIPLE_CHOICES=300,
     PJ_SC_MOVED_PERMANENTLY=301,
     PJ_SC_MOVED_TEMPORARILY=302,
     PJ_SC_USE_PROXY=305,
     PJ_SC_ALTERNATIVE_SERVICE=380,
     
     /* Request failure responses: */
     PJ_SC_BAD_REQUEST=400,
     PJ_SC_UNAUTHORIZED=401,
     PJ_SC_PAYMENT_REQUIRED=402,
     PJ_SC_FORBIDDEN=403,
     PJ_SC_NOT_FOUND=404,
     PJ_SC_METHOD_NOT_ALLOWED=405,
     PJ_SC_NOT_ACCEPTABLE=406,
     PJ_SC_PROXY_AUTHENTICATION_REQUIRED=407,
     PJ_SC_REQUEST_TIMEOUT=408,
     PJ_SC_GONE=410,
     PJ_SC_REQUEST_ENTITY_TOO_LARGE=413,
     PJ_SC_REQUEST_URI_TOO_LONG=414,
     PJ_SC_UNSUPPORTED_MEDIA_TYPE=415,
     PJ_SC_UNSUPPORTED_URI_SCHEME=416,
     PJ_SC_BAD_EXTENSION=420,
     PJ_SC_EXTENSION_REQUIRED=421,
     PJ_SC_SESSION_TIMER_TOO_SMALL=422,
     PJ_SC_INTERVAL_TOO_BRIEF=423,
     PJ_SC_TEMPORARILY_UNAVAILABLE=480,
     PJ_SC_CALL_TSX_DOES_NOT_EXIST=481,
     PJ_SC_LOOP_DETECTED=482,
     PJ_SC_TOO_MANY_HOPS=483,
     PJ_SC_ADDRESS_INCOMPLETE=484,
     PJ_AC_AMBIGUOUS=485,
     PJ_SC_BUSY_HERE=486,
     PJ_SC_REQUEST_TERMINATED=487,
     PJ_SC_NOT_ACCEPTABLE_HERE=488,
     PJ_SC_BAD_EVENT=489,
     PJ_SC_REQUEST_UPDATED=490,
     PJ_SC_REQUEST_PENDING=491,
     PJ_SC_UNDECIPHERABLE=493,
     
     /* Server failure responses: */
     PJ_SC_INTERNAL_SERVER_ERROR=500,
     PJ_SC_NOT_IMPLEMENTED=501,
     PJ_SC_BAD_GATEWAY=502,
     PJ_SC_SERVICE_UNAVAILABLE=503,
     PJ_SC_SERVER_TIMEOUT=504,
     PJ_SC_VERSION_NOT_SUPPORTED=505,
     PJ_SC_MESSAGE_TOO_LARGE=513,
     PJ_SC_PRECONDITION_FAILURE=580,
     
     /* Global failure responses: */
     PJ_SC_BUSY_EVERYWHERE=600,
     PJ_SC_DECLINE=603,
     PJ_SC_DOES_NOT_EXIST_ANYWHERE=604,
     PJ_SC_NOT_ACCEPTABLE_ANYWHERE=606,
     
     /* PJSIP specific status codes: */
     PJ_SC_TSX_TIMEOUT=408,
     PJ_SC_TSX_TRANSPORT_ERROR=503,

     NATNL_SC_TNL_CREATE_LIST_FAILED = 60000000,
     NATNL_SC_TNL_CREATE_SOCK_FAILED = 60000001,
     NATNL_SC_TNL_ADD_OBJECT_FAILED = 60000002,
     NATNL_SC_TNL_ANOTHER_CALL_ALREADY_MADE = 60000003,
     NATNL_SC_ALREADY_INITED = 60000004,
     NATNL_SC_NOT_INITED = 60000005,
     NATNL_SC_MAKE_CALL_TIMEOUT = 60000006,
     NATNL_SC_IP_CHANGED = 60000007,
     NATNL_SC_TOO_MANY_INSTANCES = 60000008
         }
        /// <summary>
        /// Received by reference in NatCB and built by the marshaler from the native struct. Every
        /// field, its order and each inline size must match the library's layout, or later fields
        /// such as public_ip and mac_address are read from the wrong offsets.
        /// </summary>
        [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Ansi)]
        public struct natnl_tnl_event
        {
            public Int32 call_id;
            public natnl_event event_code;
            [MarshalAsAttribute(UnmanagedType.ByValTStr, SizeConst = 64)]
            public String event_text;
            public natnl_status_code status_code;
            [MarshalAsAttribute(UnmanagedType.ByValTStr, SizeConst = 64)]
            public String status_text;
            public Int32 ua_type;
            [MarshalAsAttribute(UnmanagedType.ByValTStr, SizeConst = 64)]
            public String session_id;
            public Int32 nat_type;
            public Int32 tnl_type;
            public para para_info;
            [MarshalAsAttribute(UnmanagedType.ByValTStr, SizeConst = 64)]
            public String local_ip;
            [MarshalAsAttribute(UnmanagedType.ByValTStr, SizeConst = 64)]
            public String public_ip;
            [MarshalAs(UnmanagedType.ByValArray, SizeConst = 4, ArraySubType = UnmanagedType.I4)]
            public Int32[] upnp_port;
            [MarshalAsAttribute(UnmanagedType.ByValTStr, SizeConst = 64)]
            public String mac_address;
            public Int32 inst_id;
            public IntPtr app_data;
            
        }
        /// <summary>
        /// Filled in natinit and passed by reference to natnl_lib_init. Each server array is 8 ×
        /// 128 bytes inline, and the matching *_cnt field says how many leading slots count;
        /// natinit sets them to 3, 1 and 2.
        /// </summary>
        [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Ansi)]
        public struct natnl_config
        {
            [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 128)]
            public String device_id;
            [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 128)]
            public String device_pwd;
            public Int32 sip_srv_cnt;
            [MarshalAs(UnmanagedType.ByValArray, SizeConst = MAX_SIP_SERVER_COUNT)]
            public CharString128[] sip_srv;
            public Int32 stun_srv_cnt;
            [MarshalAs(UnmanagedType.ByValArray, SizeConst = MAX_SIP_SERVER_COUNT)]
            public CharString128[] stun_srv;
            public Int32 force_to_use_ice;
            public Int32 use_turn;
            public Int32 turn_srv_cnt;
            [MarshalAs(UnmanagedType.ByValArray, SizeConst = MAX_SIP_SERVER_COUNT)]
            public CharString128[] turn_srv;
            public log_cfg lc;
            public upnp_cfg uc;
            public int use_stun;
            public int max_calls;
            public int use_tls;
            public int verify_server;
            public int tnl_timeout_sec;
            public int disable_sdp_compress;
            public int bandwidth_KBs_limit;
            public int is_server_side_app;
            public int idle_timeout_sec;
        }
        
        /// <summary>
        /// Signature the native library calls for each event; the constructor creates the one
        /// instance, bound to NatCB.
        /// </summary>
        public delegate void PCALLBACK
               (ref natnl_tnl_event tnl_event);

        /// <summary>
        /// Receives the multi-line text NatCB builds per event. It is invoked on whatever thread
        /// the native library calls back on, so a subscriber that touches controls must marshal to
        /// the UI thread itself.
        /// </summary>
        public delegate void natnalStateHender(String natstateResume);
        public event natnalStateHender natnalStateEvent;
        /// <summary>
        /// NatCB writes nattype, publicip, macaddr and iceinfo on this object. If it is still null
        /// when those events arrive, the resulting exception is caught and logged in NatCB, and
        /// that event's text is not raised.
        /// </summary>
        public ClientProfile cp;
        /// <summary>
        /// Record passed to init; its delegate field marshals as an unmanaged function pointer.
        /// </summary>
        [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Ansi)]
        public struct natnl_callback
        {
            public PCALLBACK natnl_e_cb;
        }

        /// <summary>
        /// All four exports use StdCall and ANSI strings, and the wrappers below treat a return of
        /// 0 as success.
        /// </summary>
        [DllImport("asusnatnln.dll", EntryPoint = "natnl_lib_init", CharSet = CharSet.Ansi, CallingConvention = CallingConvention.StdCall)]
        public static extern int natnl_lib_init(ref natnl_config cfg, ref natnl_callback natnl_cb);
        [DllImport("asusnatnln.dll", EntryPoint = "natnl_reg_device", CharSet = CharSet.Ansi, CallingConvention = CallingConvention.StdCall)]
        public static extern int natnl_reg_device();
        
        [DllImport("asusnatnln.dll", EntryPoint = "natnl_lib_deinit", CharSet = CharSet.Ansi, CallingConvention = CallingConvention.StdCall)]
        public static extern int natnl_lib_deinit();
        [DllImport("asusnatnln.dll", EntryPoint = "natnl_hangup_call", CharSet = CharSet.Ansi, CallingConvention = CallingConvention.StdCall)]
        public static extern int natnl_hangup_call(int call_id);

        /// <summary>
        /// Static, so the delegate stays reachable after natnl_lib_init returns; a collected
        /// delegate cannot be called back through a pointer the library kept. Constructing another
        /// natform replaces both fields with a delegate bound to the new instance.
        /// </summary>
        public static PCALLBACK fp;
        public static natnl_callback natcb;
        /// <summary>
        /// Filled by natinit; doinit receives a copy of it as its parameter.
        /// </summary>
        public natnl_config natcfg;

        /// <summary>
        /// 必要的設計工具變數。
        /// </summary>
        private System.ComponentModel.IContainer components = null;
        private IntPtr hModule = System.IntPtr.Zero;
        private IntPtr farProc = System.IntPtr.Zero;
        /// <summary>
        /// Seeds default SIP slots 0–2, TURN slots 0–1 and STUN slot 0, leaving the other slots
        /// null. setConfig may overwrite these from index 0 upward. The constructor also wires
        /// NatCB into the static callback record before any init call can use it.
        /// </summary>
        public natform()
        {
            InitializeComponent();
            CfgDataInit.SIP_SRV = new String[MAX_SIP_SERVER_COUNT];
            CfgDataInit.SIP_SRV[0] = "203.0.113.10:5061";
            CfgDataInit.SIP_SRV[1] = "203.0.113.11:5061";
            CfgDataInit.SIP_SRV[2] = "203.0.113.12:5061";
            CfgDataInit.TURN_SRV = new String[MAX_SIP_SERVER_COUNT];
            CfgDataInit.TURN_SRV[0] = "203.0.113.20:80";
            CfgDataInit.TURN_SRV[1] = "203.0.113.20:80";
            CfgDataInit.STUN_SRV = new String[MAX_SIP_SERVER_COUNT];
            CfgDataInit.STUN_SRV[0] = "nat-helper01.example";
            fp = new PCALLBACK(NatCB);
            natcb = new natnl_callback();
            natcb.natnl_e_cb = fp;
        }
        /// <summary>
        /// Ensures the log folders exist, resets fixed tunnel options, then applies each
        /// "command;value" entry. It always returns true and does not call the library. Run it
        /// before natinit, which reads DEVICE_ID, DEVICE_PWD, the log path and the option fields
        /// set here.
        /// </summary>
        public bool setConfig(List<String> settings)
        {
            // The parent is created first and then the natnl subfolder, because the log path built
            // below points inside it.
            if (!Directory.Exists(System.Environment.GetFolderPath(System.Environment.SpecialFolder.LocalApplicationData) + "\\asushomecloud\\"))
            {
                Directory.CreateDirectory(System.Environment.GetFolderPath(System.Environment.SpecialFolder.LocalApplicationData) + "\\asushomecloud\\");
            }
            if (!Directory.Exists(System.Environment.GetFolderPath(System.Environment.SpecialFolder.LocalApplicationData) + "\\asushomecloud\\natnl\\"))
            {
                Directory.CreateDirectory(System.Environment.GetFolderPath(System.Environment.SpecialFolder.LocalApplicationData) + "\\asushomecloud\\natnl\\");
            }
            
            // These defaults are applied on every call and overwrite any earlier values; the empty
            // LOG_FILE_PATH is replaced a few lines further down.
            CfgDataInit.LOG_LOG_LEVEL = 4;
            CfgDataInit.LOG_FILE_PATH = "";
            CfgDataInit.LOG_FILE_FLAG = 4360;
            CfgDataInit.USE_TLS = 0;
            CfgDataInit.VERIFY_SERVER = 0;
            CfgDataInit.FORCE_TO_USE_ICE = 1;
            CfgDataInit.MAX_CALLS = 12;
            CfgDataInit.USE_STUN = 1;
            CfgDataInit.USE_TURN = 2;
            CfgDataInit.UPNP_FLAG = 1;
            CfgDataInit.USER_PORT_CNT = 2;


            // Builds a fresh log name per call: natnlServer, then a 14-digit local timestamp in
            // yyyyMMddHHmmss order, then .log. Two calls within the same second therefore get the
            // same name.
            CfgDataInit.LOG_FILE_PATH =System.Environment.GetFolderPath(System.Environment.SpecialFolder.LocalApplicationData) + "\\asushomecloud\\natnl\\natnlServer" + DateTime.Now.ToString("yyyyMMddHHmmss") + ".log";
            int sipCnt = 0;
            int stunCnt = 0;
            int turnCnt = 0;
            
            // Each entry is split on ';' and only the first two parts are used, so "a;b;c" applies
            // value "b". Unknown commands are ignored. Server options fill their arrays in the
            // order given from slot 0, replacing constructor defaults; two --sip-srv entries
            // overwrite slots 0 and 1 and keep slot 2's default.
            foreach(string arg in  settings)
            {
                string command = arg.Split(';')[0];
                string value = arg.Split(';')[1];
                if (command == "--device-id")
                {
                    CfgDataInit.DEVICE_ID=value;
                }
                if (command == "--device-pwd")
                {
                    CfgDataInit.DEVICE_PWD=value;
                }
                if (command == "--sip-srv")
                {
                    CfgDataInit.SIP_SRV[sipCnt] = value;
                    sipCnt++;
                }
                if (command == "--stun-srv")
                {
                    CfgDataInit.STUN_SRV[stunCnt] = value;
                    stunCnt++;
                }
                if (command == "--turn-srv")
                {
                    CfgDataInit.TURN_SRV[turnCnt] = value;
                    turnCnt++;
                }
                
            }
            sipCnt = 0;
            stunCnt = 0;
            turnCnt = 0;
            return true;
        }

        /// <summary>
        /// Copies CfgDataInit into natcfg and fixes the server counts at 3 SIP, 1 STUN and 2 TURN
        /// whatever setConfig received. It then builds a text report of the values, with the
        /// password masked, and reads the library file's version. Finally it initialises the
        /// library and returns the report with the result appended.
        /// </summary>
        public string natinit()
        {
            string strMsg = "";
            natcfg.device_id = CfgDataInit.DEVICE_ID;
            natcfg.device_pwd = CfgDataInit.DEVICE_PWD;
            natcfg.uc.flag = CfgDataInit.UPNP_FLAG;
            natcfg.force_to_use_ice = CfgDataInit.FORCE_TO_USE_ICE;
            natcfg.lc.log_file_flags = CfgDataInit.LOG_FILE_FLAG;
            natcfg.lc.log_filename = CfgDataInit.LOG_FILE_PATH;
            natcfg.lc.log_level = CfgDataInit.LOG_LOG_LEVEL;
            natcfg.max_calls = CfgDataInit.MAX_CALLS;
            
            // Each server array is allocated at full length because ByValArray marshaling needs
            // SizeConst elements. Slots past the count keep their default value.
            natcfg.sip_srv = new CharString128[MAX_SIP_SERVER_COUNT];
            natcfg.sip_srv_cnt = 3;
            
            natcfg.sip_srv[0] = CfgDataInit.SIP_SRV[0];

            natcfg.sip_srv[1] =  CfgDataInit.SIP_SRV[1];
            natcfg.sip_srv[2] =  CfgDataInit.SIP_SRV[2];
            natcfg.stun_srv_cnt = 1;
            natcfg.stun_srv = new CharString128[MAX_SIP_SERVER_COUNT];
            natcfg.stun_srv[0] = CfgDataInit.STUN_SRV[0];
            natcfg.turn_srv_cnt = 2;
            natcfg.turn_srv = new CharString128[MAX_SIP_SERVER_COUNT];
            natcfg.turn_srv[0]=CfgDataInit.TURN_SRV[0];
            natcfg.turn_srv[1]=CfgDataInit.TURN_SRV[1];
            natcfg.use_stun = CfgDataInit.USE_STUN;
            natcfg.use_tls = CfgDataInit.USE_TLS;
            natcfg.verify_server = CfgDataInit.VERIFY_SERVER;
            natcfg.use_turn = CfgDataInit.USE_TURN;
            natcfg.uc.user_port_count = CfgDataInit.USER_PORT_CNT;
            // These are fixed here rather than taken from CfgDataInit, so changing them changes
            // what every init call sends.
            natcfg.tnl_timeout_sec = 200;
            natcfg.disable_sdp_compress = 0;
            natcfg.bandwidth_KBs_limit = 0;
            natcfg.is_server_side_app = 1;
          

            natcfg.idle_timeout_sec = 0;
            natcfg.uc.usrport = new user_ports[MAX_USER_PORT_COUNT];
            // Copies the first user_port_count mappings, which is 2 after setConfig. Entries left
            // unset in CfgDataInit are copied as null.
            for (int j = 0; j < natcfg.uc.user_port_count;j++ )
            {
                natcfg.uc.usrport[j].local_data = CfgDataInit.LOCAL_DATA[j];
                natcfg.uc.usrport[j].external_data = CfgDataInit.EXTERNAL_DATA[j];
                natcfg.uc.usrport[j].local_ctl = CfgDataInit.LOCAL_CTL[j];
                natcfg.uc.usrport[j].external_ctl = CfgDataInit.EXTERNAL_CTL[j];
            }
            
            // The report mirrors the assignments above, so keep the two in step when either
            // changes.
            strMsg += "natcfg.device_id " + CfgDataInit.DEVICE_ID + System.Environment.NewLine;
            strMsg += "natcfg.device_pwd " + (string.IsNullOrEmpty(CfgDataInit.DEVICE_PWD) ? "" : "********") + System.Environment.NewLine;
            strMsg += " natcfg.uc.flag " + CfgDataInit.UPNP_FLAG.ToString() + System.Environment.NewLine;
            strMsg += " natcfg.force_to_use_ice " + CfgDataInit.FORCE_TO_USE_ICE.ToString() + System.Environment.NewLine;
            strMsg += " natcfg.lc.log_file_flags " + CfgDataInit.LOG_FILE_FLAG.ToString() + System.Environment.NewLine;
            strMsg += " natcfg.lc.log_filename " + CfgDataInit.LOG_FILE_PATH + System.Environment.NewLine;
            strMsg += "  natcfg.lc.log_level " + CfgDataInit.LOG_LOG_LEVEL.ToString() + System.Environment.NewLine;
            strMsg += " natcfg.max_calls " + CfgDataInit.MAX_CALLS.ToString() + System.Environment.NewLine;
            strMsg += " natcfg.sip_srv_cnt 3" + System.Environment.NewLine;
            strMsg += " natcfg.sip_srv[0] " + CfgDataInit.SIP_SRV[0] + System.Environment.NewLine;
            strMsg += " natcfg.sip_srv[1] " + CfgDataInit.SIP_SRV[1] + System.Environment.NewLine;
            strMsg += " natcfg.sip_srv[2] " + CfgDataInit.SIP_SRV[2] + System.Environment.NewLine;
            strMsg += " natcfg.stun_srv_cnt 1" + System.Environment.NewLine;
            strMsg += "natcfg.stun_srv[0] " + CfgDataInit.STUN_SRV[0] + System.Environment.NewLine;
            strMsg += "natcfg.turn_srv_cnt 2" + CfgDataInit.STUN_SRV[0] + System.Environment.NewLine;
            strMsg += "natcfg.turn_srv[0] " + CfgDataInit.TURN_SRV[0] + System.Environment.NewLine;
            strMsg += "natcfg.turn_srv[1] " + CfgDataInit.TURN_SRV[1] + System.Environment.NewLine;
            strMsg += " natcfg.use_stun " + CfgDataInit.USE_STUN.ToString() + System.Environment.NewLine;
            strMsg += "natcfg.use_tls " + CfgDataInit.USE_TLS.ToString() + System.Environment.NewLine;
            strMsg += " natcfg.verify_server " + CfgDataInit.VERIFY_SERVER.ToString() + System.Environment.NewLine;
            strMsg += "natcfg.use_turn " + CfgDataInit.USE_TURN.ToString() + System.Environment.NewLine;
            strMsg += "natcfg.uc.user_port_count "+CfgDataInit.USER_PORT_CNT.ToString() + System.Environment.NewLine;
            strMsg += "natcfg.tnl_timeout_sec " + natcfg.tnl_timeout_sec.ToString() + System.Environment.NewLine;
            strMsg += "natcfg.disable_sdp_compress 0" + System.Environment.NewLine;
            strMsg += "natcfg.bandwidth_KBs_limit 0" + System.Environment.NewLine;
            // The library file is looked up beside the executing assembly. GetVersionInfo throws
            // FileNotFoundException if the file is absent, and natinit does not catch it, so init
            // is not attempted in that case.
            FileVersionInfo dllVersion = FileVersionInfo.GetVersionInfo(Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location) + "\\asusnatnln.dll");
            strMsg += "asusnatnln.dll version = " + dllVersion.FileVersion.ToString() + System.Environment.NewLine;
            // doinit works on a copy of natcfg, so nothing the library writes back through cfg
            // reaches the field.
            int rc = doinit(natcfg);
            // A failure code is printed through the enum, so 60000004 appears as
            // NATNL_SC_ALREADY_INITED.
            strMsg += "natnl_lib_init " + (rc == 0 ? "Success" : "Fail " + (natnl_status_code)rc) + System.Environment.NewLine;
            return strMsg;
        }
            /// <summary>
            /// Passes through the static wrapper together with the shared natcb. Init therefore
            /// registers the callback bound to the most recently constructed natform.
            /// </summary>
            public int doinit(natnl_config natcfg)
            {
                return natform.Call_natnl_lib_init(ref natcfg, ref natform.natcb);
            }
            /// <summary>
            /// Looks up the already-loaded library by name and hands its handle to FreeLibrary,
            /// which lowers its load count. The Boolean result is discarded, so an empty return
            /// means no exception was thrown, not that the library was released.
            /// </summary>
            public string UnLoadDll()
        {
            string strMsg = "";
            try
            {
                FreeLibrary(GetModuleHandle("asusnatnln.dll"));
            }
            catch (Exception ex)
            {
                strMsg = "UnLoadDll : " + ex.ToString() + System.Environment.NewLine;
            }
            return strMsg;
        }
                   [DllImport("kernel32.dll", CharSet = CharSet.Auto, SetLastError = true)]
        private static extern bool FreeLibrary(IntPtr hModule);
        
            [DllImport("kernel32.dll", CharSet= CharSet.Auto,SetLastError=true)]
        private static extern IntPtr GetModuleHandle(String libname);
        /// <summary>
        /// Ends the given call id and reports Success or Fail. It then blocks the calling thread
        /// for 2 seconds before returning, which on the UI thread freezes the form for that time.
        /// </summary>
        public string Call_natnl_hangup_call(int callid)
         {
             string strMsg = "";
             try
             {
                 if (natnl_hangup_call(callid) == 0)
                 {
                     strMsg = "Success" + System.Environment.NewLine;
                 }
                 else
                 {
                     strMsg = "Fail" + System.Environment.NewLine;
                 }
                 System.Threading.Thread.Sleep(2000);
             }
             catch (Exception ex)
             {
                 strMsg += ex.ToString() + System.Environment.NewLine;
             }
            return strMsg;
        }
        /// <summary>
        /// Same pattern as the hangup wrapper, with a 200 ms pause after the native call.
        /// </summary>
        public string Call_natnl_lib_deinit()
        {
            string strMsg = "";
            try
            {
                if (natnl_lib_deinit() == 0)
                {
                    strMsg = "Success" + System.Environment.NewLine;
                }
                else
                {
                    strMsg = "Fail" + System.Environment.NewLine;
                }
                System.Threading.Thread.Sleep(200);
                
            }
            catch (Exception ex)
            {
                strMsg += ex.ToString() + System.Environment.NewLine;
            }
            return strMsg;
        }
        /// <summary>
        /// Runs once per native event. It starts the text with the event name and call id. For
        /// events other than KA_TIMEOUT it adds session, text, status and a tunnel-type line, and
        /// for NAT_TYPE_DETECTED and MAKECALL_OK it also stores values into cp. Exceptions are
        /// logged here instead of propagating back into native code.
        /// </summary>
        public void NatCB(ref natnl_tnl_event tnl_event)
        {
            try
            {
                if(tnl_event.ToString() != null)
                {
                    string strMsg = "";
                    strMsg = strMsg + tnl_event.event_code + System.Environment.NewLine;
                    if (!string.IsNullOrEmpty(tnl_event.call_id.ToString()))
                    {
                        strMsg = strMsg + "call id : " + tnl_event.call_id.ToString() + System.Environment.NewLine;
                    }
                    if (tnl_event.event_code != natnl_event.NATNL_TNL_EVENT_KA_TIMEOUT)
                    {
                        strMsg = strMsg + "session_id " + tnl_event.session_id + System.Environment.NewLine;
                        strMsg = strMsg + "event_code " + tnl_event.event_code.ToString() + System.Environment.NewLine;
                        strMsg = strMsg + "event_text " + tnl_event.event_text + System.Environment.NewLine;
                        strMsg = strMsg + "state_code " + tnl_event.status_code.ToString() + System.Environment.NewLine;
                        // tnl_type 1, 2 and 3 map to tcp, turn and udp; any other value, not just
                        // 0, produces the "unknown" line.
                        if (tnl_event.tnl_type == 1)
                            strMsg = strMsg + "nat_type 1 is tcp " + System.Environment.NewLine;
                        else if(tnl_event.tnl_type ==2)
                            strMsg=strMsg +"nat_type 2 is turn " +System.Environment.NewLine;
                        else if(tnl_event.tnl_type == 3)
                            strMsg=strMsg +"nat_type 3 is udp "+System.Environment.NewLine;
                        else
                            strMsg=strMsg+"nat_type 0 is unknown "+System.Environment.NewLine;
                        // For a defined enum value, ToString returns the member name, so the name
                        // comparison is what matches event 60005.
                        if ((tnl_event.event_code.ToString() == "60005") || tnl_event.event_code.ToString() == "NATNL_TNL_EVENT_NAT_TYPE_DETECTED")
                        {
                            // nattype takes tnl_type, not the nat_type field.
                            cp.nattype = tnl_event.tnl_type;
                            strMsg = strMsg + "publicip=" + tnl_event.public_ip + System.Environment.NewLine;
                            cp.publicip = tnl_event.public_ip;
                            cp.macaddr = tnl_event.mac_address;
                            strMsg = strMsg + "macaddr=" + tnl_event.mac_address + System.Environment.NewLine;
                            
                        
                        }
                        if ((tnl_event.event_code.ToString() == "60104") || tnl_event.event_code.ToString() == "NATNL_TNL_EVENT_MAKECALL_OK")
                        {
                            // Format is nat_type:tnl_type:session_id:remote device_id, so nat_type
                            // 2, tnl_type 3, session "s1" and device "d1" give "2:3:s1:d1".
                            cp.iceinfo = tnl_event.nat_type.ToString() + ":"+ tnl_event.tnl_type.ToString() + ":" +tnl_event.session_id + ":"+tnl_event.para_info.ri.device_id;
                        }
                    }
                    if (!string.IsNullOrEmpty(strMsg))
                    {
                        // Raised on the callback thread. With no subscriber the event is null, the
                        // invocation throws, and the catch below logs it.
                        natnalStateEvent(strMsg);
                    }
                    
                }
            }
            catch (Exception ex)
            {
                Program.log.WriteLog(ex.ToString());
            }
            
             
            
        }
        /// <summary>
        /// Static pass-through that lets doinit reach the extern with the shared callback record.
        /// </summary>
        public static int Call_natnl_lib_init(ref natnl_config cfg, ref natnl_callback natnl_cb)
        {
            return natnl_lib_init(ref cfg, ref natnl_cb);
        }
        /// <summary>
        /// Unlike the other wrappers, it returns the word without a newline and does not catch
        /// exceptions.
        /// </summary>
        public string Call_natnl_reg_device()
        {
            string strTemp = "";
            if(natnl_reg_device() == 0)
            {
                    strTemp = "Success";
            }
            else
            {
                strTemp = "Fail";
            }
            return strTemp;
        }

        private void natform_Load(object sender, EventArgs e)
        {

        }

        /// <summary>
        /// Designer disposal only. It neither deinitialises nor releases the library, so callers
        /// must use Call_natnl_lib_deinit and UnLoadDll themselves.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        private void InitializeComponent()
        {
            this.SuspendLayout();
            // 
            // natform
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 12F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(284, 261);
            this.Name = "natform";
            this.Text = "Form1";
            this.Load += new System.EventHandler(this.natform_Load);
            this.ResumeLayout(false);

        }
    }
}
