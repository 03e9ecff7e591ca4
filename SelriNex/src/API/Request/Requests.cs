/*
 * Builds the XML bodies for the service calls from flat name/value lists: each concrete request
 * passes its root element name and alternating element names and values to XmlRequest, which
 * renders the body anew on each ToString or ToString2 call. Values such as time are captured when
 * the object is constructed, so repeated rendering gives identical text. Masking swaps out only
 * the values of three password-like element names and leaves every other value readable.
 */
using System;
using System.Security;
using System.Text;
using SelriNex.Data;

namespace SelriNex.API.Request
{
    /// <summary>
    /// The XML bodies ApiProxy posts: a root named after the call holding one element per value,
    /// with the element names and values LocalDrive sends where it builds the same request by
    /// hand. ToString() is the body; ToString2() the same with the password masked, for logs.
    /// </summary>
    public abstract class XmlRequest
    {
        private readonly string root;
        /// <summary>
        /// Alternating element name and value; the count must be even, because Build reads fields[i
        /// + 1] for each even i and an odd count throws IndexOutOfRangeException.
        /// </summary>
        private readonly string[] fields;

        /// <param name="fields">element name, value, element name, value, ...</param>
        protected XmlRequest(string root, params string[] fields)
        {
            this.root = root;
            this.fields = fields;
        }

        public override string ToString() { return Build(false); }

        public string ToString2() { return Build(true); }

        private string Build(bool masked)
        {
            // The root and element names go in unescaped, so they must already be valid XML names;
            // only values pass through SecurityElement.Escape.
            var sb = new StringBuilder("<?xml version=\"1.0\" encoding=\"utf-8\"?><" + root + ">");
            for (var i = 0; i < fields.Length; i += 2)
            {
                // The match is exact and case-sensitive, e.g. ToString2 of Login("u", "p", ...)
                // renders <passwd>******</passwd>, with the same six stars whatever the password
                // length.
                var secret = masked && (fields[i] == "passwd" || fields[i] == "password" || fields[i] == "hashpwd");
                // A null value becomes an empty element; escaping turns "a<b" into "a&lt;b" so
                // values cannot break the XML structure.
                sb.Append("<" + fields[i] + ">" + (secret ? "******" : SecurityElement.Escape(fields[i + 1] ?? "")) + "</" + fields[i] + ">");
            }
            return sb.Append("</" + root + ">").ToString();
        }
    }

    public class NewRegister : XmlRequest
    {
        /// <summary>
        /// The device name is read from the profile here, so a null clientProfile throws
        /// NullReferenceException during construction.
        /// </summary>
        public NewRegister(string userid, string passwd, string email, string sgroup, ClientProfile clientProfile, string ignorehardwaredata)
            : base("newregister", "userid", userid, "passwd", passwd, "email", email, "sgroup", sgroup,
                "devicename", clientProfile.devicename, "ignorehardwaredata", ignorehardwaredata) { }
    }

    public class QueryExistEnce : XmlRequest
    {
        public QueryExistEnce(string userid) : base("queryexistence", "userid", userid) { }
    }

    public class RequestServiceGatewayRequest : XmlRequest
    {
        /// <summary>
        /// Language, service and ignoredomain are fixed; time is the local clock at construction,
        /// formatted by the current culture, so its text differs between machines with different
        /// regional settings.
        /// </summary>
        public RequestServiceGatewayRequest(string userid, string hashpwd)
            : base("requestservicegateway", "userid", userid, "hashpwd", hashpwd, "language", "en_US", "service", "1",
                "time", DateTime.Now.ToString(), "ignoredomain", "1") { }
    }

    /// <summary>The token request; the program key signs the Authorization header instead
    /// (ClientProfile.authorization).</summary>
    public class AcquireTokenRequest : XmlRequest
    {
        /// <summary>
        /// The root element is literally "aaa"; the time element records when the object was built,
        /// not when its body is rendered.
        /// </summary>
        public AcquireTokenRequest(string userid, string password, string progkey)
            : base("aaa", "userid", userid, "password", password, "time", DateTime.Now.ToString()) { }
    }

    public class ObtainToken : XmlRequest
    {
        /// <summary>
        /// isverbos is always sent as the string "true".
        /// </summary>
        public ObtainToken(string userid, string accesscode)
            : base("obtaintoken", "userid", userid, "accesscode", accesscode, "isverbos", "true") { }
    }

    public class ListMerchanDise : XmlRequest
    {
        public ListMerchanDise(string userid, string token) : base("listmerchandise", "userid", userid, "token", token) { }
    }

    public class GetServiceArea : XmlRequest
    {
        public GetServiceArea(string userid, string passwd) : base("getservicearea", "userid", userid, "passwd", passwd) { }
    }

    public class Login : XmlRequest
    {
        public Login(string userid, string passwd, string deviceid, string devicename)
            : base("login", "userid", userid, "passwd", passwd, "deviceid", deviceid, "devicename", devicename) { }
    }

    public class KeepAlive : XmlRequest
    {
        /// <summary>
        /// Device-session calls identify themselves by cusid, deviceid and deviceticket; none of
        /// these names is masked by ToString2, so tickets appear in full in logged bodies.
        /// </summary>
        public KeepAlive(string cusid, string deviceid, string deviceticket)
            : base("keepalive", "cusid", cusid, "deviceid", deviceid, "deviceticket", deviceticket) { }
    }

    public class UpdateProfile : XmlRequest
    {
        public UpdateProfile(string cusid, string deviceid, string deviceticket, string devicename, string devicedesc, string devicenat)
            : base("updateprofile", "cusid", cusid, "deviceid", deviceid, "deviceticket", deviceticket,
                "devicename", devicename, "devicedesc", devicedesc, "devicenat", devicenat) { }
    }

    public class UpdateIceInfo : XmlRequest
    {
        public UpdateIceInfo(string cusid, string deviceid, string deviceticket, string iceinfo)
            : base("updateiceinfo", "cusid", cusid, "deviceid", deviceid, "deviceticket", deviceticket, "iceinfo", iceinfo) { }
    }

    public class Userbindtodevice_update : XmlRequest
    {
        public Userbindtodevice_update(string cusid, string deviceid, string deviceticket, string nUser)
            : base("userbindtodevice_update", "cusid", cusid, "deviceid", deviceid, "deviceticket", deviceticket, "nuser", nUser) { }
    }

    public class ListProfile : XmlRequest
    {
        /// <summary>
        /// Sends userticket together with deviceticket and, unlike the other device-session calls,
        /// no deviceid.
        /// </summary>
        public ListProfile(string cusid, string userticket, string deviceticket)
            : base("listprofile", "cusid", cusid, "userticket", userticket, "deviceticket", deviceticket) { }
    }

    public class WakeUpDevice : XmlRequest
    {
        public WakeUpDevice(string cusid, string deviceid, string deviceticket, string targetdeviceid)
            : base("wakeupdevice", "cusid", cusid, "deviceid", deviceid, "deviceticket", deviceticket, "targetdeviceid", targetdeviceid) { }
    }

    public class InitattAchableArea : XmlRequest
    {
        /// <summary>
        /// The name parameter goes out under the element attachableareaname.
        /// </summary>
        public InitattAchableArea(string userid, string passwd, string devicemanagerhost, string deviceid, string name)
            : base("initattachablearea", "userid", userid, "passwd", passwd, "devicemanagerhost", devicemanagerhost,
                "deviceid", deviceid, "attachableareaname", name) { }
    }

    public class ListattAchableArea : XmlRequest
    {
        /// <summary>
        /// The attachable-area calls authenticate with passwd, which ToString2 replaces with stars.
        /// </summary>
        public ListattAchableArea(string userid, string passwd) : base("listattachablearea", "userid", userid, "passwd", passwd) { }
    }

    public class ResetattAchableArea : XmlRequest
    {
        public ResetattAchableArea(string userid, string passwd, string attachableareaid)
            : base("resetattachablearea", "userid", userid, "passwd", passwd, "attachableareaid", attachableareaid) { }
    }

    public class AttachableAreaheartBeat : XmlRequest
    {
        public AttachableAreaheartBeat(string userid, string passwd, string deviceid)
            : base("attachableareaheartbeat", "userid", userid, "passwd", passwd, "deviceid", deviceid) { }
    }

    public class ListattachableMember : XmlRequest
    {
        /// <summary>
        /// Authenticates with accesscode instead of a password; accesscode is not among the masked
        /// names, so it appears in full in ToString2.
        /// </summary>
        public ListattachableMember(string userid, string accesscode)
            : base("listattachablemember", "userid", userid, "accesscode", accesscode) { }
    }

    public class InviteToAttachableArea : XmlRequest
    {
        public InviteToAttachableArea(string userid, string passwd, string attachableareaid, string inviteeuserid)
            : base("invitetoattachablearea", "userid", userid, "passwd", passwd, "attachableareaid", attachableareaid,
                "inviteeuserid", inviteeuserid) { }
    }

    public class DeleteattachableareaMembe : XmlRequest
    {
        public DeleteattachableareaMembe(string userid, string passwd, string attachableareaid, string memberuserid)
            : base("deleteattachableareamember", "userid", userid, "passwd", passwd, "attachableareaid", attachableareaid,
                "memberuserid", memberuserid) { }
    }

    public class AutoUpdate : XmlRequest
    {
        /// <summary>
        /// The version string is sent as given; no format check happens here.
        /// </summary>
        public AutoUpdate(string userid, string version) : base("autoupdate", "userid", userid, "version", version) { }
    }
}
