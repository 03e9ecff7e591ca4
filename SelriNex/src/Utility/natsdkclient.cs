/*
 * Wraps a native NAT-traversal tunnel library through P/Invoke: it mirrors the library's C
 * structs, enums and entry points, builds its init configuration and relays its events to the
 * application as text. The constructor fills default server lists and binds the static callback
 * delegate to NatCB. setConfig then creates the log folder, reads three registry switches and
 * parses "option;value" settings into CfgDataInit. natinit copies CfgDataInit into the marshalled
 * natnl_config and calls natnl_lib_init; registration, make-call, hang-up and deinit wrappers then
 * drive the session and mostly return "Success"/"Fail" text. Native events arrive in NatCB, which
 * formats them, raises natnalStateEvent and stores NAT-detection results in cp.
 */
using System;
using System.Runtime.InteropServices;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Windows.Forms;
using SelriNex.Data;
using SelriNex.Service;

namespace SelriNex.Utility
{
    public class natsdkclient
    {
        #region Natapi.h顯現
        /// <summary>
        /// Character length of every CharString128 and of device_id/device_pwd; the ByValTStr sizes
        /// here are part of the unmanaged struct layout, so they must equal the native header's
        /// sizes or every later field is read at the wrong offset.
        /// </summary>
        public const int MAX_STR_LEN = 128;
        public const int MAX_SIP_SERVER_COUNT = 8;
        public const int MAX_USER_PORT_COUNT = 4;
        public const int MAX_TEXT_LEN = 32;
        public const int MAX_CALLS_COUNT = 4;

        /// <summary>
        /// Wraps one fixed-length inline string so that an array of them can be marshalled as
        /// ByValArray, with each element taking its own MAX_STR_LEN-character buffer inside the
        /// parent struct rather than a pointer.
        /// </summary>
        public struct CharString128
        {
            /// <summary>
            /// With the default Ansi struct charset this is a 128-byte buffer; the marshaller keeps
            /// room for the terminator, so a 130-character address is cut to 127 characters.
            /// </summary>
            [MarshalAs(UnmanagedType.ByValTStr, SizeConst = MAX_STR_LEN)]
            public string Value;

            public static implicit operator string(CharString128 source)
            {
                return source.Value;
            }

            /// <summary>
            /// Lets natinit assign plain strings straight into sip_srv, stun_srv and turn_srv
            /// elements, for example natcfg.sip_srv[0] = CfgDataInit.SIP_SRV[0].
            /// </summary>
            public static implicit operator CharString128(string source)
            {
                CharString128 result = new CharString128();
                result.Value = source;
                return result;
            }
        } 

	    
        #region Natapi.h中natnl_event顯現
        /// <summary>
        /// The first seven members take the implicit values 0 to 6, and the later groups are pinned
        /// at 60000+ and 60100+; all must equal the native codes because event_code is read
        /// unchanged from the native struct. A value with no member still fits in the enum, and
        /// ToString then yields its digits, which is why NatCB also compares against "60005".
        /// </summary>
        public enum natnl_event
        {
            NATNL_INV_EVENT_NULL,		/**< No event	*/
            NATNL_INV_EVENT_CALLING,		/**< A new invitation is being sent by us. */
            NATNL_INV_EVENT_INCOMING,	/**< A new invitation is received. */
            NATNL_INV_EVENT_EARLY,		/**< A provisional response is received or sent. */
            NATNL_INV_EVENT_CONNECTING,	/**< The session is progressing.  */
            NATNL_INV_EVENT_CONFIRMED,	/**< The session is established. */
            NATNL_INV_EVENT_DISCONNECTED,/**< The session is terminated. Inspect \b status_code for
				    detail. */

            NATNL_SIP_EVENT_REG				= 60000,
            NATNL_SIP_EVENT_UNREG			= 60001,
            NATNL_TNL_EVENT_KA_TIMEOUT		= 60002,
            NATNL_TNL_EVENT_START			= 60003,
            NATNL_TNL_EVENT_STOP			= 60004,
            NATNL_TNL_EVENT_NAT_TYPE_DETECTED		= 60005,

            NATNL_TNL_EVENT_INIT_OK			= 60100,
            NATNL_TNL_EVENT_INIT_FAILED		= 60101,
            NATNL_TNL_EVENT_DEINIT_OK		= 60102,
            NATNL_TNL_EVENT_DEINIT_FAILED	        = 60103,
            NATNL_TNL_EVENT_MAKECALL_OK		= 60104,
            NATNL_TNL_EVENT_MAKECALL_FAILED		= 60105,
            NATNL_TNL_EVENT_HANGUP_OK		= 60106,
            NATNL_TNL_EVENT_HANGUP_FAILED	        = 60107,
            NATNL_TNL_EVENT_IP_CHANGED		= 60108,
            NATNL_TNL_EVENT_REG_OK			= 60109,
            NATNL_TNL_EVENT_REG_FAILED		= 60110,
            NATNL_TNL_EVENT_UNREG_OK		= 60111,
            NATNL_TNL_EVENT_UNREG_FAILED		= 60112,
            NATNL_TNL_EVENT_IDLE_TIMEOUT        = 60113,

        }
        #endregion

        #region Natapi.h中natnl_status_code
        /// <summary>
        /// One int carries SIP response codes, library error codes and tunnel codes from 60000000
        /// upward. NatCB compares ToString() output against both the number and the member name, so
        /// renaming a member changes what NatCB matches.
        /// </summary>
        public enum natnl_status_code
        {
            //from pjsua
            NATNL_SC_TNL_OK	= 0,		/**< Successfull	*/

            /* SIP status code */
            //from pjsua-lib/pjsue_config.h
            PJ_SC_TRYING	    =	100,

            PJ_SC_RINGING	    =	180,
            PJ_SC_CALL_BEING_FORWARDED	  =	181,
            PJ_SC_QUEUED	    =	182,
            PJ_SC_PROGRESS	    =	183,

            PJ_SC_OK	    =	200,
            PJ_SC_ACCEPTED	    =	202,

            PJ_SC_MULTIPLE_CHOICES	    =	300,
            PJ_SC_MOVED_PERMANENTLY	    =	301,
            PJ_SC_MOVED_TEMPORARILY	    =	302,
            PJ_SC_USE_PROXY	    =	305,
            PJ_SC_ALTERNATIVE_SERVICE	    =	380,

            PJ_SC_BAD_REQUEST	    =	400,
            PJ_SC_UNAUTHORIZED	    =	401,
            PJ_SC_PAYMENT_REQUIRED	  =	402,
            PJ_SC_FORBIDDEN	    =	403,
            PJ_SC_NOT_FOUND	    =	404,
            PJ_SC_METHOD_NOT_ALLOWED	=	405,
            PJ_SC_NOT_ACCEPTABLE	    =	406,
            PJ_SC_PROXY_AUTHENTICATION_REQUIRED	    =	407,
            PJ_SC_REQUEST_TIMEOUT	    =	408,
            PJ_SC_GONE	    =	410,
            PJ_SC_REQUEST_ENTITY_TOO_LARGE	    =	413,
            PJ_SC_REQUEST_URI_TOO_LONG	=	414,
            PJ_SC_UNSUPPORTED_MEDIA_TYPE	    =	415,
            PJ_SC_UNSUPPORTED_URI_SCHEME	    =	416,
            PJ_SC_BAD_EXTENSION	    =	420,
            PJ_SC_EXTENSION_REQUIRED	    =	421,
            PJ_SC_SESSION_TIMER_TOO_SMALL	        =	422,
            PJ_SC_INTERVAL_TOO_BRIEF	            =	423,
            PJ_SC_TEMPORARILY_UNAVAILABLE	        =	480,
            PJ_SC_CALL_TSX_DOES_NOT_EXIST	        =	481,
            PJ_SC_LOOP_DETECTED	                    =	482,
            PJ_SC_TOO_MANY_HOPS                     =	483,
            PJ_SC_ADDRESS_INCOMPLETE	            =	484,
            PJ_AC_AMBIGUOUS                         =	485,
            PJ_SC_BUSY_HERE                         =	486,
            PJ_SC_REQUEST_TERMINATED                =	487,
            PJ_SC_NOT_ACCEPTABLE_HERE               =	488,
            PJ_SC_BAD_EVENT                         =	489,
            PJ_SC_REQUEST_UPDATED	                =	490,
            PJ_SC_REQUEST_PENDING	                =	491,
            PJ_SC_UNDECIPHERABLE                    =	493,
            PJ_SC_INTERNAL_SERVER_ERROR	            =	500,
            PJ_SC_NOT_IMPLEMENTED	                =	501,
            PJ_SC_BAD_GATEWAY	                    =	502,
            PJ_SC_SERVICE_UNAVAILABLE	            =	503,
            PJ_SC_SERVER_TIMEOUT	                =	504,
            PJ_SC_VERSION_NOT_SUPPORTED	            =	505,
            PJ_SC_MESSAGE_TOO_LARGE	                =	513,
            PJ_SC_PRECONDITION_FAILURE	            =	580,
            PJ_SC_BUSY_EVERYWHERE	                =	600,
            PJ_SC_DECLINE	                        =	603,
            PJ_SC_DOES_NOT_EXIST_ANYWHERE	        =	604,
            PJ_SC_NOT_ACCEPTABLE_ANYWHERE	        =	606,

            //defined out pj
            PJLIB_UTIL_ESTUNRESOLVE = 320001,
            /// <summary>
            /// NatCB treats this and PJLIB_UTIL_ESTUNRESOLVE (320001) as the condition it reports
            /// as "nat__limit".
            /// </summary>
            PJNATH_ESTUNTIMEDOUT = 370004,
            /// <summary>
            /// These two aliases share 408 and 503 with existing members; Enum.ToString on a
            /// duplicated value may return either name, so text comparisons on those codes should
            /// not rely on one particular name.
            /// </summary>
            PJ_SC_TSX_TIMEOUT=(PJ_SC_REQUEST_TIMEOUT),
            PJ_SC_TSX_TRANSPORT_ERROR=(PJ_SC_SERVICE_UNAVAILABLE),

            NATNL_SC_TNL_CREATE_LIST_FAILED		    = 60000000,	/**< Create list failed */
            NATNL_SC_TNL_CREATE_SOCK_FAILED		    = 60000001,	/**< Socket creation failed */
            NATNL_SC_TNL_ADD_OBJECT_FAILED		    = 60000002,	/**< Add object into list failed */
            NATNL_SC_TNL_ANOTHER_CALL_ALREADY_MADE      = 60000003,	/**< another call already made  */
            NATNL_SC_ALREADY_INITED			        = 60000004,
            NATNL_SC_NOT_INITED				        = 60000005,	/**<into an instance that has not been initialized   */
            NATNL_SC_MAKE_CALL_TIMEOUT		        = 60000006, /**<make call will wait until lib be registered. This code is returned after timeout  */
            NATNL_SC_IP_CHANGED				        = 60000007,	/**< ip changed  */
            NATNL_SC_TOO_MANY_INSTANCES		        = 60000008	/**< number of instances reach the limit   */

        }
        #endregion

        #region Natapi.h中natnl_tnl_event顯現
        //note:para_info的para& 需要copy memory method
        public struct natnl_tnl_event
        {
            //! Call identification ( see also \ref CALL_ID_INVALID )
            public int call_id;	
	        /// <summary>
	        /// Fields of natnl_tnl_event must stay in the native order with the same sizes, because
	        /// NatCB receives the struct by ref straight from native memory; inserting or resizing
	        /// a field shifts all fields after it.
	        /// </summary>
	        public natnl_event event_code;		    /**< Descriptive text about the event */
            /// <summary>
            /// The text fields in this struct are 32-character inline buffers, so the managed
            /// strings hold at most 31 characters of the native text.
            /// </summary>
            [MarshalAs(UnmanagedType.ByValTStr, SizeConst = MAX_TEXT_LEN)]
	        public string event_text;				/**< for call sefinition 表示natnl_event event_code */
	        //natnl_status_code from sip if is sip_status_code
	        public natnl_status_code status_code;	/**< status_code */
            [MarshalAs(UnmanagedType.ByValTStr, SizeConst = MAX_TEXT_LEN)]
	        public string status_text;				/**< status text for call */
            public int ua_type;
            [MarshalAs(UnmanagedType.ByValTStr, SizeConst = MAX_TEXT_LEN)]
            public string session_id;			/**<session_id   */
            public int nat_type;	//PJ_STUN_NAT_TYPE_ERR_UNKNOWN = 0,
            /// <summary>
            /// NatCB's switch reads this value, 1 TCP, 2 TURN, 3 UDP and anything else unknown, and
            /// copies it into cp.nattype when the NAT type is detected.
            /// </summary>
            public int tnl_type;	/*< NATNL_CONNECT_TYPE_TCP=1,NATNL_CONNECT_TYPE_TURN=2,NATNL_CONNECT_TYPE_UDP=3,NATNL_CONNECT_TYPE_UNKNOWN=0*/
            /// <summary>
            /// Nested inline struct, not a pointer, so remote_info and local_info are copied
            /// together with the event.
            /// </summary>
            public para para_info;	/*<para :contain remote info and mac_address,local_ip,local version*/
            [MarshalAs(UnmanagedType.ByValTStr, SizeConst = MAX_TEXT_LEN)]
            public string local_ip;				/**< local ip address of physical interface  */
            [MarshalAs(UnmanagedType.ByValTStr, SizeConst = MAX_TEXT_LEN)]
            public string public_ip;				/**<The connection NAT outside IP address*/
            /// <summary>
            /// Always four ints inline, matching MAX_USER_PORT_COUNT in the native struct.
            /// </summary>
            [MarshalAs(UnmanagedType.ByValArray, SizeConst = MAX_USER_PORT_COUNT,ArraySubType=UnmanagedType.I4)]
            public int[] upnp_port;   //	#define MAX_USER_PORT_COUNT 4;
            [MarshalAs(UnmanagedType.ByValTStr, SizeConst = MAX_TEXT_LEN)]
            public string mac_address;			/**< mac address   */
            public int inst_id;					/**< inst_id   */
        }
        #endregion

        #region Natapi.h中para
        /// <summary>
        /// Groups the remote peer's details and the local version that arrive inside each tunnel
        /// event.
        /// </summary>
        public struct para
        {
            public remote_info ri; //< for \ref NATNL_TNL_EVENT_START event
            public local_info li;		/**< local paramenter  */
        } 
        #endregion

        #region Natapi.h中natnl_config natnl_callback
        //refer to natnl-sdk.pdf p.11
        //typedef natnl_status (*natnl_e_cb)(natnl_tnl_event *tnl_event);
        public delegate void PCALLBACK(ref natnl_tnl_event tnl_event);
        #endregion

        #region Natapi.h中remote_info
        /// <summary>
        /// user_id is a 64-character buffer rather than MAX_TEXT_LEN; keep this size in step with
        /// the native definition.
        /// </summary>
        public struct remote_info
        {
            [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 64)]
            public string user_id;		/**< remote user id */
            [MarshalAs(UnmanagedType.ByValTStr, SizeConst = MAX_TEXT_LEN)]
            public string device_id;	/**< remote device id	*/
            [MarshalAs(UnmanagedType.ByValTStr, SizeConst = MAX_TEXT_LEN)]
            public string version;	/**< peer version*/
        }
        #endregion

        #region Natapi.h中local_info
        public struct local_info
        {
            [MarshalAs(UnmanagedType.ByValTStr, SizeConst = MAX_TEXT_LEN)]
            public string version;	/**<  local version*/
        }
        #endregion

        #region Natapi.h中lrport_cfg
        /// <summary>
        /// One local/remote port pair passed to natnl_make_call. Each port is a 6-character buffer,
        /// enough for five digits plus the terminator, so "50101" fits.
        /// </summary>
        public struct lrport_cfg
        {
            [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 6)]
            public string Lport;	/**<  local port*/
            [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 6)]
            public string Rport;	/**<  remote port*/
            /// <summary>
            /// Per the field's own note, the valid range is 0 to 7; Call_natnl_make_call always
            /// sends 0.
            /// </summary>
            public int qos_priority;	/**<  The priority for every local/remote UDP port pairs, value is from enum NATNL_QOS_PRIO 0- 7 */
        } 
        #endregion

        #region Natapi.h中log_cfg
        /// <summary>
        /// log_filename holds up to 255 characters, so the path that setConfig builds under
        /// LocalApplicationData must stay within that length.
        /// </summary>
        public struct log_cfg
        {
            public int log_level;				/**< Logging level, valid values are 1(highest) -- 5(detailed) and 0(turn off)*/
            [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 256)]
            public string log_filename;	/**< the name of log file.  */
            public int log_file_flags;	/**< \ref NATNL_FILE_MODE_VALUE_DEF */
        } 
        #endregion

        #region Natapi.h中upnp_cfg
        /// <summary>
        /// user_port_count says how many of the four usrport entries are meaningful; natinit fills
        /// only that many, and the rest keep default null strings.
        /// </summary>
        public struct upnp_cfg
        {
            public int flag;		/**<  upnp enable or not. 0 is disable, 1 is enable*/
            public int user_port_count;
            [MarshalAs(UnmanagedType.ByValArray, SizeConst = MAX_USER_PORT_COUNT)]
            public user_ports[] usrport;
        }  
        #endregion

        #region Natapi.h中user_ports
        /// <summary>
        /// Four port strings per entry, each limited like lrport_cfg ports to five characters.
        /// </summary>
        public struct user_ports
        {
            [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 6)]
            public string local_data;	/**< the local udp port value asigned to the SDK */
            [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 6)]
            public string external_data;	/**< the external udp port value int SDK */
            [MarshalAs(UnmanagedType.ByValTStr,SizeConst=6)]
            public string local_ctl;
            [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 6)]
            public string external_ctl;
        }  
        #endregion

        #region Natapi.h中natnl_callback
        //for callback
        public struct natnl_callback
        {
            /// <summary>
            /// The delegate in this field is marshalled as a native function pointer when
            /// natnl_lib_init is called; the delegate instance has to stay reachable for as long as
            /// native code may call it.
            /// </summary>
            public PCALLBACK natnl_e_cb;
        }
        #endregion

        #region Natapi.h中natnl_config
        //for init
        public struct natnl_config
        {
            
            /// <summary>
            /// device_id and device_pwd come from the "--device-id" and "--device-pwd" settings
            /// parsed by setConfig.
            /// </summary>
            [MarshalAs(UnmanagedType.ByValTStr, SizeConst = MAX_STR_LEN)]
            public string device_id;			/**< The identification of a server id or a client. id */
            [MarshalAs(UnmanagedType.ByValTStr, SizeConst = MAX_STR_LEN)]
            public string device_pwd;			/**< Put device_id's password here*/
            /* For SDP use */
            public int sip_srv_cnt;				/**<  */
            // NATNL_NUM_SIP_SERVERS 8
            [MarshalAs(UnmanagedType.ByValArray, SizeConst = MAX_SIP_SERVER_COUNT)]
	        public CharString128[] sip_srv;	        /**< Server list for using SIP */
	        /// <summary>
	        /// natinit always sets the STUN count to 1 and the TURN count to 2, whatever setConfig
	        /// parsed.
	        /// </summary>
	        public int stun_srv_cnt;
            [MarshalAs(UnmanagedType.ByValArray, SizeConst = MAX_SIP_SERVER_COUNT)]
	        public CharString128[] stun_srv;
	        /// <summary>
	        /// setConfig always sets this to 1.
	        /// </summary>
	        public int force_to_use_ice;
            #region Early Data Relay
            /// <summary>
            /// setConfig stores 0 when the USE_TURN registry value is "false", otherwise 2, and
            /// natinit forwards it unchanged.
            /// </summary>
            public int use_turn;				    /**< Whether using TURN relay in ICE, ICE must be enabled */
	        public int turn_srv_cnt;
            [MarshalAs(UnmanagedType.ByValArray, SizeConst = MAX_SIP_SERVER_COUNT)]
            public CharString128[] turn_srv;		    /**< TURN server lists  */
            #endregion
	        public log_cfg lc;		    /**< Log config*/
            public upnp_cfg uc;	            /**< UPnP config */
            public int use_stun;			/**< Whether use STUN(Simple Traversal of UDP through NAT, RFC5389) service 0 for disable*/
            /// <summary>
            /// Set from MAX_CALLS_COUNT, so 4 in this class.
            /// </summary>
            public int max_calls;	            /**< Max concurrent calls, default is 16 */
            public int use_tls;		            /**< 0:TCP, 1: TLS, TLS Not Yet Supported */
            public int verify_server;		    /**< Is TLS server certification checking enabled, 0 means not enabled */
            /// <summary>
            /// natinit passes 100 here.
            /// </summary>
            public int tnl_timeout_sec;		    /**< The maximmum period the Nat API try to press through Nat tunnel.
                                                        -1 for indefinitely, if you are not sure what value to input, input 0, 
                                                        the default value 30 seconds will be used. */
            public int disable_sdp_compress;
            public int bandwidth_KBs_limit;         /**< bandwidth limit 0 disable*/
            public int is_server_side_app;          /**< The app is server side or not. 1 is server and 0 is client */
            /// <summary>
            /// natinit passes 0 here, which its own comment describes as no idle timeout.
            /// </summary>
            public int idle_timeout_sec;                       /**< for pjsip_tcp_cfg.idle_timeout  */
        }  
        #endregion
        #endregion
        #region 宣告有外部dll的function
        /// <summary>
        /// Every import uses StdCall and Ansi strings; each wrapper below treats a return value of
        /// 0 as success and anything else as failure.
        /// </summary>
        [DllImport("asusnatnlnc.dll", CharSet = CharSet.Ansi, CallingConvention = CallingConvention.StdCall, EntryPoint = "natnl_hangup_call")]
        public static extern int natnl_hangup_call(int call_id);

        /// <summary>
        /// Both structs are passed by ref, so the native side receives pointers to the marshalled
        /// copies of natcfg and natcb.
        /// </summary>
        [DllImport("asusnatnlnc.dll", CharSet = CharSet.Ansi, CallingConvention = CallingConvention.StdCall, EntryPoint = "natnl_lib_init")]
        public static extern int natnl_lib_init(ref natnl_config cfg, ref natnl_callback natnl_cb);

        [DllImport("asusnatnlnc.dll", CharSet = CharSet.Ansi, CallingConvention = CallingConvention.StdCall, EntryPoint = "natnl_reg_device")]
        public static extern int natnl_reg_device();

        /// <summary>
        /// lr_port is marshalled as a pointer to a contiguous array of lrport_cfg, and call_id is
        /// written back through ref.
        /// </summary>
        [DllImport("asusnatnlnc.dll", CharSet = CharSet.Ansi, CallingConvention = CallingConvention.StdCall, EntryPoint = "natnl_make_call")]
        public static extern int natnl_make_call(string  device_id, int srv_port_count, lrport_cfg[] lr_port, ref int call_id, string  user_id,int timeout_sec);


        [DllImport("asusnatnlnc.dll", CharSet = CharSet.Ansi, CallingConvention = CallingConvention.StdCall, EntryPoint = "natnl_lib_deinit")]
        public static extern int natnl_lib_deinit();
        #endregion
        /// <summary>
        /// Receives the multi-line text that NatCB builds for each native event.
        /// </summary>
        public delegate void natnalStateHender(string natstateResume);//外部call back
        /// <summary>
        /// NatCB invokes this with no null check; with no subscriber the call throws, and NatCB's
        /// catch shows the exception in a message box.
        /// </summary>
        public event natnalStateHender natnalStateEvent;
        #region //設定local設備開port與發現port在init時iup的config,即註冊natsip admin serverr

        //用來做設定資料分類
        public CfgClientInit CfgDataInit = new CfgClientInit();
        /// <summary>
        /// Not created by this class; NatCB writes nattype, publicip and macaddr into it on NAT
        /// detection, so it must be assigned before that event arrives.
        /// </summary>
        public ClientProfile cp;
        /// <summary>
        /// Instance copy of the native config, filled field by field in natinit and passed by ref
        /// to natnl_lib_init.
        /// </summary>
        private natnl_config natcfg;
        /// <summary>
        /// Sets three SIP, two TURN and one STUN default, which match the fixed counts that natinit
        /// sends, and binds the static callback to this instance's NatCB. Each new instance
        /// replaces fp and natcb, so callbacks registered after that go to the newest instance.
        /// </summary>
        public natsdkclient()
        {
            //預設natnl的sdk初始設定
            CfgDataInit.SIP_SRV = new string[MAX_SIP_SERVER_COUNT];
            CfgDataInit.SIP_SRV[0] = "203.0.113.10:5061";		//default SIP server
            CfgDataInit.SIP_SRV[1] = "203.0.113.11:5061";		//default SIP server
            CfgDataInit.SIP_SRV[2]= "203.0.113.12:5061";		//default SIP server
            CfgDataInit.TURN_SRV = new string[MAX_SIP_SERVER_COUNT];
            CfgDataInit.TURN_SRV[0] = "203.0.113.20:80";		//default TURN server
            CfgDataInit.TURN_SRV[1] = "203.0.113.20:80";		//default TURN server
            CfgDataInit.STUN_SRV = new string[MAX_SIP_SERVER_COUNT];
            CfgDataInit.STUN_SRV[0] = "stun.example";		//default STUN server
            // The "--tunnel-port" setting can overwrite this value; Call_natnl_make_call sends it
            // as the local port of its single port pair.
            CfgDataInit.LOCAL_PORT[0] = "50101";//local port  0 local port 1
            // fp is static, so the delegate stays rooted after the constructor returns and native
            // code can still call it.
            fp = new PCALLBACK(NatCB);
            natcb = new natnl_callback();
            natcb.natnl_e_cb = fp;

                

        }

        /// <summary>
        /// Returns "Success" or "Fail" plus a newline, depending on whether the native call
        /// returned 0, then blocks the caller for 200 ms in either case. An exception thrown by the
        /// call, such as a missing DLL, is appended as text rather than rethrown.
        /// </summary>
        public string Call_natnl_hangup_call(int callid)
        {
            string returnStr = "";
            try
            {
                if (natnl_hangup_call(callid) == 0)
                {
                    returnStr = "Success" + Environment.NewLine;
                }
                else
                {
                    returnStr = "Fail" + Environment.NewLine;
                }
                System.Threading.Thread.Sleep(200);
            }
            catch (Exception e)
            {
                returnStr += e.ToString() + Environment.NewLine;
            }
            return returnStr;
        }

        /// <summary>
        /// Creates the log folder, fixes the constant options, reads the USE_STUN, USE_TURN and
        /// UPNP_FLAG registry switches, then parses each "option;value" line into CfgDataInit. It
        /// returns true in every case, even when parsing stops early.
        /// </summary>
        public bool setConfig(List<String> settings)//init 設定值 //CfgDataInit init，sdk init
        {
            // The log folder must exist before the native library opens the log file at the path
            // set further down.
            if(!Directory.Exists(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData) + "\\asushomecloud\\"))
            {
                Directory.CreateDirectory(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData) + "\\asushomecloud\\");
            }
            if (!Directory.Exists(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData) + "\\asushomecloud\\natnl\\"))
            {
                Directory.CreateDirectory(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData) + "\\asushomecloud\\natnl\\");
            }
            //CfgDataInit初始值
            CfgDataInit.LOG_LOG_LEVEL=4;//log level
            CfgDataInit.LOG_FILE_PATH = "";//Log path
            CfgDataInit.LOG_FILE_FLAG = 0X1108;//LOG_console_off
            CfgDataInit.USE_TLS = 0;		//TCP or TLS 0 :TCP,1:TLS
            CfgDataInit.VERIFY_SERVER = 0;//0
            CfgDataInit.FORCE_TO_USE_ICE = 1;//sip for ICE
            CfgDataInit.MAX_CALLS = MAX_CALLS_COUNT;//
            // Only the exact, case-sensitive string "false" turns the service off; any other
            // returned value turns it on.
            if (RegistryKeys.GetRegistryKey("USE_STUN") == "false")
            {
                CfgDataInit.USE_STUN = 0;		//whether using STUN service
            }
            else {
                CfgDataInit.USE_STUN = 1;		//whether using STUN service 1為非0
            }
            if (RegistryKeys.GetRegistryKey("USE_TURN") == "false")
            {
                CfgDataInit.USE_TURN = 0;		//whether use TRUN or not
            }
            else
            {
                // When TURN is enabled the value is 2 rather than 1.
                CfgDataInit.USE_TURN = 2;		//whether use TRUN or not
            }
            if (RegistryKeys.GetRegistryKey("UPNP_FLAG") == "false")
            {
                CfgDataInit.UPNP_FLAG = 0;		//whether use uPnP or not
            }
            else
            {
                CfgDataInit.UPNP_FLAG = 1;		//whether use uPnP or not 1為非0
            }
            // natinit loops over this many usrport entries and reads LOCAL_DATA, EXTERNAL_DATA,
            // LOCAL_CTL and EXTERNAL_CTL at indexes 0 and 1, so those arrays need at least two
            // elements.
            CfgDataInit.USER_PORT_CNT = 2;//p2p貓兩隻port portocol 連線測試結果:認證過程．貓兩port測試連線
            CfgDataInit.LOG_FILE_PATH = Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData) + "\\asushomecloud\\natnl\\natnlClient.log";//Log path


            //portocol 連線測試結果:認證過程．傳進來的參數set
            int sipsrv_count = 0;
            int stunsrv_count = 0;
            int turnsrv_count = 0;

            string sysout = "";
            string option;
            foreach (String line in settings)
            {
                sysout += line + Environment.NewLine;
            }
            try
            {
                // Each accepted line has the form "option;value".
                if (settings != null)
                {
                    foreach (String line in settings)
                    {
                        // Lines with no ';' or ending in ';' are skipped. For "a;b;c" the value is
                        // "b", and anything after the second segment is ignored.
                        if (line.Contains(";") && !line.EndsWith(";"))
                        {
                            option = line.Split(';')[0];
                            string value=line.Split(';')[1];
                                                        
                            
                                    if (option == "--device-id")
                                    {
                                        CfgDataInit.DEVICE_ID = value;
                                    }
                                    if (option == "--callee-id")
                                    {
                                        CfgDataInit.call_id = value;
                                    }
                                    if (option == "--device-pwd")
                                    {
                                        CfgDataInit.DEVICE_PWD = value;
                                    }
                                    if (option == "--sip-srv")
                                    {
                                        // Each repeated "--sip-srv" fills the next slot, starting
                                        // at 0, so given values replace the constructor defaults
                                        // in order; natinit forwards only the first three. A ninth
                                        // entry indexes past the eight slots, and the exception is
                                        // swallowed below, which stops parsing of all remaining
                                        // lines.
                                        CfgDataInit.SIP_SRV[sipsrv_count] = value;
                                        sipsrv_count = sipsrv_count + 1;
                                    }
                                    if (option == "--stun-srv")
                                    {
                                        // Only STUN_SRV[0] reaches the native config, because
                                        // natinit sends a STUN count of 1.
                                        CfgDataInit.STUN_SRV[stunsrv_count] = value;
                                        stunsrv_count = stunsrv_count + 1;
                                    }
                                    if (option == "--turn-srv")
                                    {
                                        // Only the first two TURN entries are forwarded by
                                        // natinit.
                                        CfgDataInit.TURN_SRV[turnsrv_count] = value;
                                        turnsrv_count = turnsrv_count + 1;
                                    }
                                    if (option == "--tunnel-port")
                                    {
                                        // Only the text before the first comma is kept:
                                        // "50101,50102" stores "50101".
                                        CfgDataInit.LOCAL_PORT[0] = value.Split(',')[0];
                                    }
                        }
                    }
                }
                sipsrv_count = 0; stunsrv_count = 0; turnsrv_count = 0;
            }
            catch (Exception)
                {
            }
            // Always reports success; any exception during parsing has already been absorbed by
            // the empty catch.
            return true;
        }
        /// <summary>
        /// Copies CfgDataInit into natcfg, builds a report of the values being sent with the
        /// password masked, then calls natnl_lib_init through the static natcb. setConfig should
        /// run first, otherwise device credentials and flags hold whatever CfgDataInit started
        /// with. The result ends with "natnl_lib_init Success" or "Fail , status =N".
        /// </summary>
        public string natinit()//設定natnl的init,設定核心的SDK值．．初始化．
        {
            string  returnStr = "";         
            //將config init的設定值，設定到sdk內natnl的config設定
            natcfg.device_id = CfgDataInit.DEVICE_ID;//set device id
            natcfg.device_pwd = CfgDataInit.DEVICE_PWD;//set device password
            natcfg.uc.flag = CfgDataInit.UPNP_FLAG;//set upnp on(1) or off(o)
            natcfg.force_to_use_ice=CfgDataInit.FORCE_TO_USE_ICE;//use ICE
            natcfg.lc.log_file_flags = CfgDataInit.LOG_FILE_FLAG;//log flags
            natcfg.lc.log_filename = CfgDataInit.LOG_FILE_PATH;//Log path
            natcfg.lc.log_level  = CfgDataInit.LOG_LOG_LEVEL;//log level
            natcfg.max_calls = CfgDataInit.MAX_CALLS;//max_calls
            // ByValArray fields must hold exactly SizeConst elements when marshalled, so each
            // server array is allocated at the full eight slots even though only the first few are
            // filled.
            natcfg.sip_srv = new CharString128[MAX_SIP_SERVER_COUNT];
            // The SIP, STUN and TURN counts are fixed at 3, 1 and 2 and do not depend on how many
            // servers setConfig parsed.
            natcfg.sip_srv_cnt = 3;
            natcfg.sip_srv[0] = CfgDataInit.SIP_SRV[0];		//default SIP server
            natcfg.sip_srv[1] = CfgDataInit.SIP_SRV[1];		//default SIP server
            natcfg.sip_srv[2] = CfgDataInit.SIP_SRV[2];		//default SIP server
            natcfg.stun_srv_cnt = 1;		        //[IN] Number of items in \b stun_srv
            natcfg.stun_srv = new CharString128[MAX_SIP_SERVER_COUNT];
            natcfg.stun_srv[0] = CfgDataInit.STUN_SRV[0];		//default STUN server
            natcfg.turn_srv_cnt = 2;			    //[IN] Number of items in \b turn_srv
            natcfg.turn_srv = new CharString128[MAX_SIP_SERVER_COUNT];
            natcfg.turn_srv[0] = CfgDataInit.TURN_SRV[0];		//default TURN server
            natcfg.turn_srv[1] = CfgDataInit.TURN_SRV[1];		//default TURN server
            natcfg.use_stun = CfgDataInit.USE_STUN;//whether using STUN service
            natcfg.use_tls = CfgDataInit.USE_TLS;		//TCP or TLS 0 :TCP,1:TLS
            natcfg.verify_server = CfgDataInit.VERIFY_SERVER;//0
            natcfg.use_turn = CfgDataInit.USE_TURN;//whether use TRUN or not
            natcfg.uc.user_port_count = CfgDataInit.USER_PORT_CNT;//p2p貓兩隻port
            natcfg.tnl_timeout_sec = 100;	    //tunnel timeout seconds
            natcfg.disable_sdp_compress = 0;		// 1 for disable sdp compress
            natcfg.bandwidth_KBs_limit = 0;			//disable
            natcfg.is_server_side_app = 0;
            natcfg.idle_timeout_sec = 0;		//0 Idle timeout seconds and 0 for no timeout.
            //Natapi.h中user_ports
            natcfg.uc.usrport = new user_ports[MAX_USER_PORT_COUNT];
            for (int i = 0; i < natcfg.uc.user_port_count; i++)
            {
                natcfg.uc.usrport[i].local_data = CfgDataInit.LOCAL_DATA[i];
                natcfg.uc.usrport[i].external_data = CfgDataInit.EXTERNAL_DATA[i];
                natcfg.uc.usrport[i].local_ctl = CfgDataInit.LOCAL_CTL[i];
                natcfg.uc.usrport[i].external_ctl = CfgDataInit.EXTERNAL_CTL[i];
            }
            // Reads the DLL's file version from the folder of the running assembly; if the file is
            // missing this throws before natnl_lib_init is attempted, because natinit has no
            // catch.
            returnStr = returnStr + "asusnatnlnc.dll version = " + FileVersionInfo.GetVersionInfo(Path.GetDirectoryName(System.Reflection.Assembly.GetExecutingAssembly().Location) + "\\asusnatnlnc.dll").FileVersion.ToString() + Environment.NewLine;
            returnStr = returnStr + "natcfg.device_id " + CfgDataInit.DEVICE_ID + Environment.NewLine;
            returnStr = returnStr + "natcfg.device_pwd ******" + Environment.NewLine;
            returnStr = returnStr + " natcfg.uc.flag " + CfgDataInit.UPNP_FLAG.ToString() + Environment.NewLine;
            returnStr = returnStr + " natcfg.force_to_use_ice " + CfgDataInit.FORCE_TO_USE_ICE.ToString() + Environment.NewLine;
            returnStr = returnStr + " natcfg.lc.log_file_flags " + CfgDataInit.LOG_FILE_FLAG.ToString() + Environment.NewLine;
            returnStr = returnStr + " natcfg.lc.log_filename " + CfgDataInit.LOG_FILE_PATH + Environment.NewLine;
            returnStr = returnStr + "  natcfg.lc.log_level " + CfgDataInit.LOG_LOG_LEVEL.ToString() + Environment.NewLine;
            returnStr = returnStr + " natcfg.max_calls " + CfgDataInit.MAX_CALLS.ToString() + Environment.NewLine;
            // The counts printed here are literals mirroring the fixed values above; changing a
            // count means changing both places.
            returnStr = returnStr + " natcfg.sip_srv_cnt 3" + Environment.NewLine;
            returnStr = returnStr + " natcfg.sip_srv[0] " + CfgDataInit.SIP_SRV[0] + Environment.NewLine;
            returnStr = returnStr + " natcfg.sip_srv[1] " + CfgDataInit.SIP_SRV[1] + Environment.NewLine;
            returnStr = returnStr + " natcfg.sip_srv[2] " + CfgDataInit.SIP_SRV[2] + Environment.NewLine;
            returnStr = returnStr + " natcfg.stun_srv_cnt 1" + Environment.NewLine;
            returnStr = returnStr + "natcfg.stun_srv[0] " + CfgDataInit.STUN_SRV[0] + Environment.NewLine;
            returnStr = returnStr + "natcfg.turn_srv_cnt 2" + Environment.NewLine;
            returnStr = returnStr + "natcfg.turn_srv[0] " + CfgDataInit.TURN_SRV[0] + Environment.NewLine;
            returnStr = returnStr + "natcfg.turn_srv[1] " + CfgDataInit.TURN_SRV[1] + Environment.NewLine;
            returnStr = returnStr + " natcfg.use_stun " + CfgDataInit.USE_STUN.ToString() + Environment.NewLine;
            returnStr = returnStr + "natcfg.use_tls " + CfgDataInit.USE_TLS.ToString() + Environment.NewLine;
            returnStr = returnStr + " natcfg.verify_server " + CfgDataInit.VERIFY_SERVER.ToString() + Environment.NewLine;
            returnStr = returnStr + "natcfg.use_turn " + CfgDataInit.USE_TURN.ToString() + Environment.NewLine;
            returnStr = returnStr + "natcfg.uc.user_port_count " + CfgDataInit.USER_PORT_CNT.ToString() + Environment.NewLine;
            returnStr = returnStr + "natcfg.tnl_timeout_sec " + natcfg.tnl_timeout_sec.ToString() + Environment.NewLine;
            returnStr = returnStr + "natcfg.disable_sdp_compress 0" + Environment.NewLine;
            returnStr = returnStr + "natcfg.bandwidth_KBs_limit 0" + Environment.NewLine;
            // Reported as 1 to match the single port pair built by Call_natnl_make_call.
            returnStr = returnStr + "natcfg.lrcfg.lrport_cfg_count 1" + Environment.NewLine;
            // natcb holds the delegate bound in the constructor, so events from the library are
            // delivered to NatCB from this point on.
            int status = Call_natnl_lib_init(ref natcfg, ref natcb);//init natnl的sdk內natnl的config設定
            returnStr = returnStr + "natnl_lib_init " + (status == 0 ? "Success" : "Fail , status =" + status) + Environment.NewLine;
            return returnStr;
        }
        #endregion

        #region NatCB callback ．NAT註冊是否成功，若要callback natnl_e_cb,callback call
        /// <summary>
        /// Builds a text report for each native event. It always includes the event name and call
        /// id, and adds "nat__limit" for status 320001 or 370004. Except for keep-alive timeouts it
        /// adds session, event and status details and the connection type, and on NAT type
        /// detection it also records the public IP and MAC in cp. Any exception is shown in a
        /// message box instead of going back to native code.
        /// </summary>
        public void NatCB(ref natnl_tnl_event tnl_event)
        {
            try
            {
                if (tnl_event.ToString() != null)
                {              
                    string returnstr = "";
                    returnstr = returnstr + tnl_event.event_code + Environment.NewLine + "call id : " + tnl_event.call_id.ToString() + Environment.NewLine;
                    // Both the numeric and the member-name forms are compared, because ToString
                    // gives the name when the value is defined and the digits when it is not.
                    if (tnl_event.status_code.ToString() == "320001" || tnl_event.status_code.ToString() == "PJLIB_UTIL_ESTUNRESOLVE" || tnl_event.status_code.ToString() == "370004" || tnl_event.status_code.ToString() == "PJNATH_ESTUNTIMEDOUT")//nat over limit
                      {  returnstr = returnstr + "nat__limit" + Environment.NewLine; }
                     // Keep-alive timeout events skip the detailed block and send only the event
                     // name, call id and any limit flag.
                     if (tnl_event.event_code != natnl_event.NATNL_TNL_EVENT_KA_TIMEOUT)//如果不是KA timeout 那就顯示結果送回第一層
                        {
                        returnstr = returnstr + "session_id " + tnl_event.session_id + Environment.NewLine;
                        returnstr = returnstr + "event_code " + tnl_event.event_code.ToString() + Environment.NewLine;
                        returnstr = returnstr + "event_text " + tnl_event.event_text + Environment.NewLine;
                        returnstr = returnstr + "state_code " + tnl_event.status_code.ToString() + Environment.NewLine;

                        // The printed label says nat_type, but the value switched on is tnl_type;
                        // 1, 2 and 3 follow the connection-type values listed on the struct field,
                        // and any other value prints as unknown.
                        switch (tnl_event.tnl_type)
                        {
                            case (int)NatnlConnectType.NATNL_CONNECT_TYPE_TCP:
                                returnstr = returnstr + "nat_type 1 is tcp " + Environment.NewLine;
                                break;
                            case (int)NatnlConnectType.NATNL_CONNECT_TYPE_TURN:
                                returnstr = returnstr + "nat_type 2 is turn " + Environment.NewLine;
                                break;
                            case (int)NatnlConnectType.NATNL_CONNECT_TYPE_UDP:
                                returnstr = returnstr + "nat_type 3 is udp " + Environment.NewLine;
                                break;
                            default:
                                returnstr = returnstr + "nat_type 0 is unknown " + Environment.NewLine;
                                break;
                        }
                        // Because 60005 is a defined member, ToString normally yields the name;
                        // the numeric form is checked as well.
                        if ((tnl_event.event_code.ToString() == "60005") || (tnl_event.event_code.ToString() == "NATNL_TNL_EVENT_NAT_TYPE_DETECTED"))
                        {
                            // Writing to cp throws if it was never assigned; the catch below then
                            // shows a message box, and this event's text is not raised.
                            cp.nattype=tnl_event.tnl_type;
                            returnstr = returnstr + "publicip=" + tnl_event.public_ip + Environment.NewLine;
                            cp.publicip = tnl_event.public_ip;
                            cp.macaddr = tnl_event.mac_address;
                            returnstr = returnstr + "macaddr=" + tnl_event.mac_address + Environment.NewLine;
                        }
                    }
                    // Raised once for each event that gets this far, including keep-alive
                    // timeouts.
                    natnalStateEvent(returnstr);
                }
            }
            catch (Exception e)
            {
                MessageBox.Show(e.ToString());
            }
        }
        #endregion
        #region 宣告有外部dll的function
        /// <summary>
        /// Static fields keep the callback delegate reachable independently of any instance while
        /// native code holds its pointer.
        /// </summary>
        public static PCALLBACK fp;
        public static natnl_callback natcb;

        #region natnl.h中natnl_make_call
        //NATSDKAPI int STDCALL natnl_make_call(const char *device_id,int srv_port_count, lrport_cfg *lr_port, int *call_id, char *user_id,int timeout_sec);
        public static int  Call_natnl_make_call(string device_id, int srv_port_count, lrport_cfg[] lr_port, ref int call_id, string user_id, int timeout_sec)
        {
            // Passes the call straight through and returns the raw native status, 0 meaning
            // success.
            return natnl_make_call(device_id, srv_port_count, lr_port, ref call_id, user_id, timeout_sec);
        }
        /// <summary>
        /// Dials the device named by CfgDataInit.call_id, which is set from the "--callee-id"
        /// setting, over one port pair LOCAL_PORT[0]/REMOTE_PORT[0] at QoS 0. It uses a fixed user
        /// id and a 30-second timeout, and reports "Success" or "Fail" plus the call id the library
        /// wrote back.
        /// </summary>
        public string Call_natnl_make_call()
        {
            //規範前置字串
            string returnStr = "";
            // Starts at -1, so "callid = -1" in the result means the native call never wrote a
            // call id.
            int callid = -1;
            string user_id = "1234";
            string device_id = CfgDataInit.call_id;             //請求device_id
            //預設lrport案計數
            int count = 1;
            lrport_cfg[] lrport_cfg = new lrport_cfg[count];
            int i;
            for (i = 0; i < count; i++)
            {
                lrport_cfg[i].Lport = CfgDataInit.LOCAL_PORT[i];
                lrport_cfg[i].Rport = CfgDataInit.REMOTE_PORT[i];
                lrport_cfg[i].qos_priority = 0;  
            }
            // Passed to natnl_make_call as its timeout_sec argument.
            int timeoutSec = 30;

            //call sdk,natdk make call－做連線，帶上設定值
            if (Call_natnl_make_call(device_id, 1, lrport_cfg, ref callid, user_id, timeoutSec) == 0)
            { returnStr = "Success" + Environment.NewLine; }
            else
            { returnStr = "Fail" + Environment.NewLine; }
            // The returned call id is the value Call_natnl_hangup_call expects later.
            returnStr = returnStr + "callid = " + callid + Environment.NewLine;
            return returnStr;

        }
        #endregion
        #region natnl.h中natnl_lib_init
        /// <summary>
        /// Static pass-through returning the native status; natinit turns it into text.
        /// </summary>
        public static int Call_natnl_lib_init(ref natnl_config cfg, ref natnl_callback natnl_cb)
        { return natnl_lib_init(ref cfg, ref natnl_cb); }
        #endregion
        #region natnl.h中natnl_lib_deinit
        /// <summary>
        /// Same pattern as Call_natnl_hangup_call: "Success" or "Fail" from the native return, a
        /// 200 ms pause in either case, and exceptions returned as text.
        /// </summary>
        public string Call_natnl_lib_deinit()
        {
            string returnStr = "";
            try
            {
                if (natnl_lib_deinit() == 0)
                { returnStr = "Success" + Environment.NewLine; }
                else
                { returnStr = "Fail" + Environment.NewLine; }
                System.Threading.Thread.Sleep(200);
            }
            catch (Exception e)
            {
                returnStr += e.ToString() + Environment.NewLine;
            }
            return returnStr;
        }
        #endregion
        #region natnl.h中natnl_reg_device
        /// <summary>
        /// Unlike the other wrappers it has no catch and adds no newline, so interop exceptions
        /// reach the caller. It registers the device configured by natinit, so it belongs after a
        /// successful init.
        /// </summary>
        public string Call_natnl_reg_device()
        {
            string returnStr = "";
            if (natnl_reg_device() == 0)
            { returnStr = "Success"; }
            else
            { returnStr = "Fail"; }
            return returnStr;
        }
        #endregion
        #endregion

    }
}
