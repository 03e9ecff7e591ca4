/*
 * Logs on to the storage service, keeps the session state it returns, reports quota as volume
 * size, uploads files and offers a few small helpers. requestToken is the entry point: it finds a
 * gateway, either locally for application types "1" and "2" or through requestServiceGateway, then
 * posts a logon request. It stores the token and relay URLs in static fields and seeds the root
 * entry of itemList. getAccountInfo reuses that token, calling requestToken first when the token
 * is empty, and CbFsGetVolumeSize turns its byte counts into sector counts. Because the session
 * lives in static fields, every Form1 instance shares one logon.
 */
using System;
using System.IO;
using RalvoRio.Obsaza.Utility;
using System.Security.Cryptography;
using System.Text;
using System.Windows.Forms;
using System.Collections;
using System.Collections.Generic;
using System.Net;
using System.Xml;
using System.Threading;
using System.Collections.Specialized;
using System.Reflection;
using System.Net.NetworkInformation;
using System.Text.RegularExpressions;

namespace RalvoRio
{
	public partial class Form1 : System.Windows.Forms.Form
	{
        internal static string versionString = Assembly.GetExecutingAssembly().GetName().Version.ToString();
        internal static string rootPath = "";
        /// <summary>
        /// Gateway base URL used by every service call here. An empty value makes requestToken
        /// resolve it again through requestServiceGateway, and a status 2 logon reply clears it to
        /// force that lookup.
        /// </summary>
        internal static string serviceGatewayURL = "http://aaa.ccc";
        internal static string servicePortalURL = "";
        internal static string fileRelayURL = "";
        internal static string infoRelayURL = "";
        internal static string webRelayURL = "";
        /// <summary>
        /// Default page address, replaced by the navigate element of the logon reply when that
        /// element is present.
        /// </summary>
        internal static string navigateURL = "https://www.asuswebstorage.com";
        internal static string userID = "";
        internal static string userPassword = "";
        internal static string userLanguage = "en_US";
        internal static string hashedPassword = "";
        internal static string encryptedAPI = "";
        /// <summary>
        /// Session token; empty means not logged on. requestToken contacts the server only while
        /// this is empty and resets it to empty on any exception, so a failed logon is retried on
        /// the next call.
        /// </summary>
        private static string tokenString = "";
        internal static string etagString = "";
        internal static string packageDisplay = "";
        internal static string[] fileIDList = new string[100];
        internal static string[] fileDisplayList = new string[100];
        internal static string[] toBeDeleted = new string[1000];
        internal static int fileListCount = 0;
        internal static Hashtable fileList = new Hashtable();
        private static Object locker1 = new Object();
        private static Object locker2 = new Object();
        internal static int realTrunkSize = 256;
        /// <summary>
        /// Epoch reference for the seconds-since-1970 values stored in lastAccessTime.
        /// </summary>
        internal static DateTime unix_start_time = new System.DateTime(1970, 1, 1);
        internal static int packageQuota = 0;
        internal static int usedQuota = 0;
        internal static Hashtable serverFileList = new Hashtable();
        internal static long lastActionTime = 0;
        internal static long lastActionDelta = 0;
        internal static long lastActionLength = 0;
        internal static string lastActionCommand = "";
        internal static string sequenceID = "83198610";
        internal static string stringProgKey = "";
        private static bool useArgsFlag = false;
        /// <summary>
        /// Per-user application data folder with a trailing backslash, so file names can be
        /// appended directly.
        /// </summary>
        private static string programPathPrefix = @System.Environment.GetFolderPath(System.Environment.SpecialFolder.ApplicationData) + "\\localdrive\\";
        private static DateTime default_access_time = new DateTime(2008, 05, 1);

       
        /// <summary>
        /// Volume-size callback: it refreshes quota from the server on every call, then divides the
        /// byte totals by the sector size. Integer division drops any partial sector; for example,
        /// 1073741824 free bytes with 512-byte sectors gives 2097152 free sectors. If anything
        /// throws, the ref parameters keep the values they came in with.
        /// </summary>
        private void CbFsGetVolumeSize(object sender, ref long TotalNumberOfSectors, ref long NumberOfFreeSectors)
        {
            try
            {
                if (stringDebug > 0)
                {
                    log.writeLog("GetDiskFreeSpace:" + userID);
                }
                // A network round trip on each size query; if it fails inside, freeSpace and
                // packageCapacity keep their previous values, so the sizes reported are the last
                // known ones.
                getAccountInfo();
                NumberOfFreeSectors = freeSpace / mCbFs.SectorSize;
                TotalNumberOfSectors = packageCapacity / mCbFs.SectorSize;
                if (stringDebug > 0)
                {
                    log.writeLog("GetDiskFreeSpace NumberOfFreeSectors:" + NumberOfFreeSectors + ",TotalNumberOfSectors:" + TotalNumberOfSectors);
                }
            }
            catch (Exception ex)
            {
                if (stringDebug > 0)
                {
                    log.writeLog("GetDiskFreeSpace err:" + ex.Message);
                }
            }
        }

        private static object lock1 = new object();

        /// <summary>
        /// Per-path record kept in itemList. In this file only the root entry is built, with id
        /// "top", type "FOLDER", the root parent ID and a seconds-since-epoch access time.
        /// </summary>
        public class itemStorage
        {
            public string type = "";
            public long size;
            public string id = "";
            public string parentFolderid = "";
            public long lastAccessTime;
            public string path = "";
            public bool isLock;
            public bool isUploading;
            public bool isWrite;
            public bool isCreate;
            public bool isDeleteOnClose;
            public bool isReadOnly;
            /// <summary>
            /// Each record owns its own write, read and crypt buffers, so data staged for one path
            /// never mixes with another.
            /// </summary>
            public System.IO.MemoryStream writeBuffer = new System.IO.MemoryStream();
            public long lastFileOpenTime;
            public long lastFolderBrowseTime;
            public string isEncrypted = "";
            public string isSharing = "";
            public bool isOpen;
            public ulong infoid;
            public string folderBrowseCache = "";
            public System.IO.MemoryStream readBuffer = new System.IO.MemoryStream();
            public System.IO.MemoryStream cryptBuffer = new System.IO.MemoryStream();
            public string transactionID = "";
            public long readBufferOffset;
            public string latestChecksum = "";
            public ulong readBufferInfoID;
            public bool isgroupaware;
            public string hashedFileName ="";
        }

        public class itemBuffer
        {
            public string id = "";
            public bool inWriting;
            public int size;
            public string path;
            public int trunkSize;
            public string transID;
            public int trunkIndex;
        }
        public partial class Des3
        {
            /// <summary>
            /// Triple DES in CBC mode with PKCS7 padding. The key must be 16 or 24 bytes and the IV
            /// 8 bytes. Output is the input rounded up to the next multiple of 8, always adding at
            /// least one byte: 5 bytes become 8, and 8 bytes become 16. Returns null when a
            /// CryptographicException is raised.
            /// </summary>
            public static byte[] Des3EncodeCBC(byte[] key, byte[] iv, byte[] data)
            {
                try
                {
                    MemoryStream ms = new MemoryStream();
                    TripleDESCryptoServiceProvider des = new TripleDESCryptoServiceProvider();
                    des.Mode = CipherMode.CBC;
                    des.Padding = PaddingMode.PKCS7;
                    CryptoStream encStream = new CryptoStream(ms, des.CreateEncryptor(key, iv), CryptoStreamMode.Write);
                    encStream.Write(data, 0, data.Length);
                    // FlushFinalBlock writes the padded last block into ms. Reading ms before this
                    // call would lose that block.
                    encStream.FlushFinalBlock();
                    byte[] encryptedData = ms.ToArray(); //get encrypted data out of stream
                    encStream.Close();
                    ms.Close();
                    return encryptedData;
                }
                catch (CryptographicException e)
                {
                    Console.WriteLine("A Cryptographic error occurred: {0}", e.Message);
                    return null;
                }
            }


            /// <summary>
            /// Reverses Des3EncodeCBC with the same key and IV. A wrong key or damaged padding
            /// raises CryptographicException, and the method returns null.
            /// </summary>
            public static byte[] Des3DecodeCBC(byte[] key, byte[] iv, byte[] data)
            {
                try
                {
                    MemoryStream ms = new MemoryStream(data);
                    TripleDESCryptoServiceProvider des = new TripleDESCryptoServiceProvider();
                    des.Mode = CipherMode.CBC;
                    des.Padding = PaddingMode.PKCS7;
                    CryptoStream encStream = new CryptoStream(ms, des.CreateDecryptor(key, iv), CryptoStreamMode.Read);

                    // Plaintext is never longer than the ciphertext, so a buffer of the ciphertext
                    // length is enough; the padding bytes are stripped by the stream.
                    byte[] restoredData = new byte[data.Length];
                    int count = 0, read;
                    while ((read = encStream.Read(restoredData, count, restoredData.Length - count)) > 0) count += read;
                    // Trims the buffer to the real plaintext length; for example, 16 bytes of
                    // ciphertext holding 8 bytes of text leave count at 8.
                    Array.Resize(ref restoredData, count);
                    return restoredData;
                }
                catch (CryptographicException e)
                {
                    Console.WriteLine("A Cryptographic error occurred: {0}", e.Message);
                    return null;
                }
            }
        }

        /// <summary>
        /// Logs on when no token is held, then makes sure itemList has a root entry. Any failure
        /// along the way, such as a missing XML element, a parse error or a null reply node, lands
        /// in the final catch, which clears tokenString so the next caller tries again.
        /// </summary>
        public void requestToken()
        {
            string mXML = "";
            string responseXML;
            itemStorage item;
            XmlDocument XD = new System.Xml.XmlDocument();
            log.writeLog("Request token start");
            string accessCode = "";
            string rRoot = "";
            try
            {
                // With a token already held, the whole logon is skipped and only the root-entry
                // check below runs.
                if (tokenString == "")	//logon to get sessionid (a.k.a. token)
                {
                    //Request Service Gateway

                    if (applicationType == "1" || applicationType == "2")
                    {
                        log.writeLog("HomeCloud mode");
                        // Application types "1" and "2" first ask the portal for attachable areas,
                        // sending the lowercase hex MD5 of the lowercased password. The access
                        // code from that reply is reused later in obtaintoken.
                        mXML = "<?xml version=\"1.0\" encoding=\"utf-8\"?><listattachablearea>" +
                                    "<userid>" + userID + "</userid>" +
                                    "<passwd>" + convertMD5(userPassword.ToLower()) + "</passwd>" +
                                "</listattachablearea>";
                        log.writeLog(servicePortalURL + "/member/listattachablearea/");
                        responseXML = postData(servicePortalURL + "/member/listattachablearea/", mXML);
                        log.writeLog("listattachablearea response:" + responseXML);
                        XD.LoadXml(responseXML);
                        XmlNodeList rXNL = XD.SelectNodes("listattachablearea");
                        // Only the first attachablearea is used; if the reply has none, Item(0) is
                        // null and the resulting exception aborts the logon through the outer
                        // catch.
                        rXNL = rXNL.Item(0).SelectNodes("attachablearea");

                        string dmGUIDString = rXNL.Item(0).SelectNodes("areaguid").Item(0).InnerText;
                        string dmNameString = rXNL.Item(0).SelectNodes("attachableareaname").Item(0).InnerText;
                        string dmHost = "https://" + rXNL.Item(0).SelectNodes("devicemanagerhost").Item(0).InnerText;
                        accessCode = rXNL.Item(0).SelectNodes("accesscode").Item(0).InnerText;
                        
                        // Expected as semicolon-separated "local,remote" port pairs; empty entries
                        // are skipped.
                        string mappings = "";

                        if (applicationType == "1")
                        {
                            List<string> urls = new List<string>();

                            
                            
                            if (!String.IsNullOrEmpty(mappings))
                            {
                                foreach (string PortMap in mappings.Split(';'))
                                {
                                    if (!String.IsNullOrEmpty(PortMap))
                                    {
                                        if (PortMap.Split(',')[1] == "8080" || PortMap.Split(',')[1] == "80")
                                        {
                                            urls.Add("http://127.0.0.1:" + PortMap.Split(',')[0] + "/sg/");
                                        }
                                        if (PortMap.Split(',')[1] == "443")
                                        {
                                            urls.Add("https://127.0.0.1:" + PortMap.Split(',')[0] + "/sg/");
                                            serviceGatewayURL = "https://127.0.0.1:" + PortMap.Split(',')[0] + "/sg/";
                                            rRoot = "https://127.0.0.1:" + PortMap.Split(',')[0];
                                        }

                                    }
                                }
                            }
                        }
                        else if (applicationType == "2")
                        {
                            // Type "2" uses a fixed local gateway on port 50443; rRoot stays
                            // empty, and the relay rewrite below uses the same port.
                            serviceGatewayURL = "https://127.0.0.1:50443/sg/";
                        }



                        // Without a gateway there is nothing to log on to, so the method returns
                        // with tokenString still empty.
                        if (serviceGatewayURL == "")
                        {
                            return; 
                        }
                    }
                    else
                    {
                        log.writeLog("token string is null");
                        // Other application types resolve the gateway through
                        // requestServiceGateway, which also sets isPrivate, and give up if it
                        // still has none.
                        if (serviceGatewayURL == "")
                        {
                            requestServiceGateway();
                            if (serviceGatewayURL == "")
                            {
                                return;
                            }

                        }
                    }

                    log.writeLog("serviceGatewayUrl = " + serviceGatewayURL);


                    // Waits for the gateway to answer anything at all: up to 300 tries 2 seconds
                    // apart, about 10 minutes. The loop only delays; logon goes ahead even if
                    // every try came back empty.
                    for (int x = 0; x < 300; x++)
                    {
                        responseXML = postData(serviceGatewayURL, "test");
                        if (responseXML != "") break;
                        Thread.Sleep(2000);
                    }
                    

                    Encoding nEnc = Encoding.UTF8;
                    // The key bytes come from a Base64 constant and are used with a fixed 8-byte
                    // IV; the Base64 of the encrypted password is what private gateways receive as
                    // symmetrypwd.
                    byte[] k1 = Convert.FromBase64String("OTFEQjdBQzdFRUUzNEQ2MDgyOEE5MjNE");
                    byte[] dIV = new byte[] { 1, 2, 3, 4, 5, 6, 7, 8 };
                    byte[] ctext1 = nEnc.GetBytes(userPassword);
                    byte[] sendbytes1 = Form1.Des3.Des3EncodeECB(k1, dIV, ctext1);
                    byte[] recv1 = Form1.Des3.Des3DecodeECB(k1, dIV, sendbytes1);
                    string encryptedPassword = Convert.ToBase64String(sendbytes1);
                    string uu = System.Text.Encoding.UTF8.GetString(recv1);
                    
                    log.writeLog("Request token isPrivate:"+isPrivate.ToString());

                   
                    // Public gateways get hostUserID with an uppercase hex MD5 of the lowercased
                    // password, unlike convertMD5, which yields lowercase. Private gateways get
                    // userID with the encrypted password. Both add the local time as text.
                    if (!isPrivate)
                    {
                        try
                        {
                            XmlDocument doc = new XmlDocument();
                            XmlElement element1 = doc.CreateElement("aaa");
                            doc.AppendChild(element1);

                            XmlElement id = doc.CreateElement(string.Empty, "userid", string.Empty);
                            id.InnerText = hostUserID;
                            element1.AppendChild(id);

                            SimpleEncrypt s = new SimpleEncrypt();
                            MD5 md5 = new MD5CryptoServiceProvider();
                            string hashpwd = BitConverter.ToString(md5.ComputeHash(Encoding.UTF8.GetBytes(userPassword.ToLower()))).Replace("-", "");
                            md5 = null;

                            id = doc.CreateElement(string.Empty, "password", string.Empty);
                            id.InnerText = hashpwd;
                            element1.AppendChild(id);

                            id = doc.CreateElement(string.Empty, "time", string.Empty);
                            id.InnerText = DateTime.Now.ToString();
                            element1.AppendChild(id);

                            mXML = doc.OuterXml;
                        }
                        catch (Exception err)
                        {
                        }
                    }
                    else
                    {
                        try
                        {
                            XmlDocument doc = new XmlDocument();
                            XmlElement element1 = doc.CreateElement("aaa");
                            doc.AppendChild(element1);

                            XmlElement id = doc.CreateElement(string.Empty, "userid", string.Empty);
                            id.InnerText = userID;
                            element1.AppendChild(id);

                            id = doc.CreateElement(string.Empty, "symmetrypwd", string.Empty);
                            id.InnerText = encryptedPassword;
                            element1.AppendChild(id);

                            id = doc.CreateElement(string.Empty, "time", string.Empty);
                            id.InnerText = DateTime.Now.ToString();
                            element1.AppendChild(id);

                            mXML = doc.OuterXml;
                        }
                        catch (Exception err)
                        {
                        }
                    }


                    if (stringDebug > 0)
                    {
                        log.writeLog("XML composing ok");
                    }
                    // Types "1" and "2" replace mXML with an obtaintoken request built from the
                    // access code, so the XML composed above is sent only in the other modes, to
                    // requesttoken.
                    if (applicationType == "1" || applicationType == "2") 
                    {
                        mXML = "<?xml version=\"1.0\" encoding=\"utf-8\"?><obtaintoken>" +
                            "<userid>" + userID + "</userid>" +
                            "<accesscode>" + accessCode + "</accesscode>" +
                             "<isverbos>true</isverbos>" +
                            "</obtaintoken>";
                        responseXML = postData(serviceGatewayURL + "/member/obtaintoken/", mXML);
                        
                        if (stringDebug > 3)
                        {
                            log.writeLog("obtaintoken mXML:" + userID);
                        }
                        if (stringDebug > 3)
                        {
                            log.writeLog("obtaintoken responseXML" + responseXML);
                        }
                    }
                    else
                    {
                        responseXML = postData(serviceGatewayURL + "/member/requesttoken/", mXML);
                    }
                    if (stringDebug > 0)
                    {
                        log.writeLog("post HTTP ok " + responseXML);
                    }

                    // A status 2 reply clears the gateway and returns, so the next call resolves a
                    // gateway afresh. IndexOf > 0 matches only when the tag is not at the very
                    // start of the reply.
                    if (responseXML.IndexOf("<status>2</status>") > 0)
                    {
                        if (stringDebug > 0)
                        {
                            log.writeLog("s check" + responseXML.IndexOf("<status>2</status>"));
                        }
                        serviceGatewayURL = "";
                        return;
                    }
                    XD.LoadXml(responseXML);
                    if (stringDebug > 0)
                    {
                        log.writeLog("load XML ok");
                    }
                    // The reply's root element is obtaintoken for types "1" and "2" and aaa
                    // otherwise; the same child names are read from either.
                    XmlNodeList XNL;
                    if (applicationType == "1" || applicationType == "2")
                    {
                        XNL = XD.SelectNodes("obtaintoken");
                    }
                    else
                    {
                        XNL = XD.SelectNodes("aaa");
                    }
                    // The token, inforelay, filerelay and webrelay elements are required. If any
                    // is missing, the exception reaches the catch, which clears the token that may
                    // already be stored here.
                    tokenString = XNL.Item(0).SelectNodes("token").Item(0).InnerText;
                    if (stringDebug > 0)
                    {
                        log.writeLog("get tokenString ok");
                    }
                    infoRelayURL = "https://" + XNL.Item(0).SelectNodes("inforelay").Item(0).InnerText;
                    if (stringDebug > 0)
                    {
                        log.writeLog("get infoRelayURL ok " + infoRelayURL);
                    }
                    fileRelayURL = "https://" + XNL.Item(0).SelectNodes("filerelay").Item(0).InnerText;

                    webRelayURL = "https://" + XNL.Item(0).SelectNodes("webrelay").Item(0).InnerText;

                    if (stringDebug > 0)
                    {
                        log.writeLog("get webRelayURL ok " + webRelayURL);
                    }
                    // navigate is optional; when it is absent, navigateURL keeps its earlier
                    // value.
                    try
                    {
                        navigateURL = "https://" + XNL.Item(0).SelectNodes("navigate").Item(0).InnerText;
                        if (stringDebug > 0)
                        {
                            log.writeLog("get navigateURL ok " + navigateURL);
                        }
                    }
                    catch
                    {
                    }
                    if(applicationType == "1"){
                        infoRelayURL = infoRelayURL.Replace("https://127.0.0.1", rRoot);
                        webRelayURL = webRelayURL.Replace("https://127.0.0.1", rRoot);
                        fileRelayURL = fileRelayURL.Replace("https://127.0.0.1", rRoot);
                    }
                    else if (applicationType == "2")
                    {
                        infoRelayURL = infoRelayURL.Replace("https://127.0.0.1", "https://127.0.0.1:50443");
                        webRelayURL = webRelayURL.Replace("https://127.0.0.1", "https://127.0.0.1:50443");
                        fileRelayURL = fileRelayURL.Replace("https://127.0.0.1", "https://127.0.0.1:50443");
                    }

                    // The first package element's display text is required; its absence aborts the
                    // logon like the relay elements above.
                    XmlNodeList packageNodes = XNL.Item(0).SelectNodes("package");

                    packageDisplay = packageNodes.Item(0).SelectNodes("display").Item(0).InnerText;
                    if (stringDebug > 0)
                    {
                        log.writeLog("get packageDisplay ok " + packageDisplay);
                    }
                }
                // Runs on every call, whether or not a logon just happened, and creates the root
                // entry only once per itemList.
                if (itemList["\\"] == null)
                {
                    if (stringDebug > 0)
                    {
                        log.writeLog("item list root is null");
                    }
                    item = new itemStorage();

                    item.id = "top";
                    item.type = "FOLDER";
                    item.parentFolderid = rootID;
                    // Whole seconds since 1970 in UTC; for example, 1700000000 for a moment in
                    // late 2023.
                    item.lastAccessTime = Convert.ToUInt32((DateTime.Now.ToUniversalTime() - unix_start_time).TotalSeconds);
                    itemList.Add("\\", item);

                    // A canned folder listing for the root with two folders; their IDs come from
                    // getCurrentFolderID and getTeamFolderID, so those lookups run once, when the
                    // root entry is first created.
                    topXML = "<?xml version='1.0' encoding='utf-8'?><browse><status>0</status><scrip>1390429920174</scrip><parentfolder><name></name><id></id></parentfolder>"
                    + "<folder><id>" + getCurrentFolderID("MySyncFolder", "-5", true,false) + "</id><treesize>4648614</treesize>" +
                 "<display>TXlTeW5jRm9sZGVy</display><attribute><creationtime>0</creationtime><lastaccesstime>0</lastaccesstime><lastwritetime>0</lastwritetime></attribute>" +
                 "<isencrypted>0</isencrypted><issharing>0</issharing><isowner>1</isowner><isbackup>0</isbackup><isorigdeleted>0</isorigdeleted><ispublic>0</ispublic>" +
                 "<createdtime>2014-01-23 06:27:23.6</createdtime><markid></markid><metadata/>" +
                 "<isgroupaware>0</isgroupaware></folder>" +
                 "<folder><id>" + getTeamFolderID() + "</id><treesize>0</treesize><display>RmFtaWx5IEZvbGRlcg==</display>" +
                    "<attribute><creationtime>0</creationtime><lastaccesstime>0</lastaccesstime><lastwritetime>0</lastwritetime></attribute><isencrypted>0</isencrypted><issharing>0</issharing><isowner>1</isowner><isbackup>0</isbackup>" +
                    "<isorigdeleted>0</isorigdeleted><ispublic>0</ispublic><createdtime>2014-01-23 06:27:23.607</createdtime><markid></markid><metadata/>" +
                    "<isgroupaware>0</isgroupaware></folder>" +
                    "<page><pageno>1</pageno><pagesize>4</pagesize><totalcount>4</totalcount><hasnextpage>0</hasnextpage></page></browse>";

                    // Sets the first-logon balloon text and, outside command mode, asks the shell
                    // to open the namespace item named by that CLSID path.
                    balloonMSG = "Welcome to LocalDrive!";
                    if (!commandMode)
                        System.Diagnostics.Process.Start(@"::{20d04fe0-3aea-1069-a2d8-08002b30309d}");
                    
                    if (stringDebug > 0)
                    {
                        log.writeLog("Acquiretoken ok 2");
                    }
                }
                XD = null;
            }
            catch (Exception ex)
            {
                if (stringDebug > 0)
                {
                    log.writeLog("Acquiretoken error :" + ex.Message);
                }
                tokenString = "";
            }
        }
        /// <summary>
        /// Returns the MD5 of the UTF-8 bytes as 32 lowercase hex characters with the dashes
        /// removed.
        /// </summary>
        private string convertMD5(string src)
        {
            MD5 md5 = new MD5CryptoServiceProvider();
            string hashpwd = BitConverter.ToString(md5.ComputeHash(Encoding.UTF8.GetBytes(src))).Replace("-", "").ToLower();
            md5 = null;
            return hashpwd;
        }

        /// <summary>
        /// Refreshes freeSpace and packageCapacity from the gateway. If the token is empty, it
        /// first calls requestToken and then posts with whatever token results. On status 999 or
        /// any error, both values stay as they were.
        /// </summary>
        public void getAccountInfo()
        {
            if (tokenString == "")
            {
                requestToken();
            }

            try
            {
                string mXML, responseXML;

                XmlDocument XD = new System.Xml.XmlDocument();
                // The time element is a fixed value here, not the current time.
                mXML = "<getinfo><token>" + tokenString + "</token><userid>" + userID + "</userid><time>2008/1/1</time></getinfo>";
                if (stringDebug > 0)
                {
                    log.writeLog("XML :" + mXML);
                }
                responseXML = postData(serviceGatewayURL + "/member/getinfo/", mXML);
                if (stringDebug > 0)
                {
                    log.writeLog("responseXML :" + responseXML);
                }
                // Status 999 returns early, before parsing, so neither quota value changes.
                if (responseXML.IndexOf("<status>999</status>") != -1)
                {
                    return;
                }
                XD.LoadXml(responseXML);
                XmlNodeList XNL = XD.SelectNodes("getinfo");
                XmlNodeList packageNodes = XNL.Item(0).SelectNodes("package");
                
                // The server reports megabytes, converted here to bytes. For example,
                // diskfreespace 2048 and usedcapacity 1024 give freeSpace 2147483648 and
                // packageCapacity 3221225472. Capacity is always used plus free.
                freeSpace = Convert.ToInt64(XNL.Item(0).SelectNodes("diskfreespace").Item(0).InnerText) * 1024 * 1024;
                packageCapacity = Convert.ToInt64(XNL.Item(0).SelectNodes("usedcapacity").Item(0).InnerText) * 1024 * 1024 +
                        Convert.ToInt64(XNL.Item(0).SelectNodes("diskfreespace").Item(0).InnerText) * 1024 * 1024;

            }
            catch (Exception ex)
            {
                if (stringDebug > 0)
                {
                    log.writeLog("getAccountInfo err:" + ex.Message);
                }
            }
        }

        /// <summary>
        /// Resolves serviceGatewayURL: first from a per-user registry value, which also marks the
        /// session private, then from the portal. On total failure, serviceGatewayURL is empty, and
        /// for a portal lookup the stored host ID and password are cleared as well.
        /// </summary>
        private void requestServiceGateway()
        {
            string mXML = "";
            string responseXML = "";
            try
            {
                // CreateSubKey opens the key, creating it if needed. A missing value reads as null
                // and is turned into "".
                Microsoft.Win32.RegistryKey rk = Microsoft.Win32.Registry.CurrentUser.CreateSubKey("Software\\OBSAZA\\OmniStore\\LocalDrive");
                serviceGatewayURL = (string)rk.GetValue("ServiceGatewayUrl");
                if (serviceGatewayURL == null)
                {
                    serviceGatewayURL = "";
                }
                rk = null;
                // isPrivate is true only when the registry supplied a gateway. A portal lookup may
                // set it again below.
                isPrivate = serviceGatewayURL != "";

            }
            catch (Exception err)
            {
                serviceGatewayURL = "";
            }

            if (serviceGatewayURL != "") 
            {
                return;
            }

            try
            {
                XmlDocument XD = new System.Xml.XmlDocument();

                try
                {
                    XmlDocument doc = new XmlDocument();
                    XmlElement element1 = doc.CreateElement("requestservicegateway");
                    doc.AppendChild(element1);

                    XmlElement id = doc.CreateElement(string.Empty, "userid", string.Empty);
                    id.InnerText = userID;
                    element1.AppendChild(id);

                    // The hashpwd element carries userPassword exactly as stored, with no hashing
                    // at this point.
                    id = doc.CreateElement(string.Empty, "hashpwd", string.Empty);
                    id.InnerText = userPassword;
                    element1.AppendChild(id);

                    id = doc.CreateElement(string.Empty, "language", string.Empty);
                    id.InnerText = userLanguage;
                    element1.AppendChild(id);

                    id = doc.CreateElement(string.Empty, "service", string.Empty);
                    id.InnerText = "1";
                    element1.AppendChild(id);

                    id = doc.CreateElement(string.Empty, "time", string.Empty);
                    id.InnerText = DateTime.Now.ToString();
                    element1.AppendChild(id);

                    id = doc.CreateElement(string.Empty, "ignoredomain", string.Empty);
                    id.InnerText = "1";
                    element1.AppendChild(id);

                    mXML = doc.OuterXml;
                }
                catch (Exception err)
                {
                }
                
                // If building the request failed, mXML is still "" and is posted as is; an
                // unparsable reply then throws into the outer catch.
                responseXML = postData(servicePortalURL + "/member/requestservicegateway/", mXML);
                XD.LoadXml(responseXML);
                XmlNodeList XNL = XD.SelectNodes("requestservicegateway");
                try
                {
                    //先試WES Address , 如果沒拿到，試試OS(shared)
                    try
                    {
                        // A wesservicegateway element marks the session private. Any failure to
                        // read it falls back to servicegateway.
                        serviceGatewayURL = XNL.Item(0).SelectNodes("wesservicegateway").Item(0).InnerText;
                        isPrivate = true;
                    }
                    catch
                    {
                        serviceGatewayURL = "";
                    }
                    if (serviceGatewayURL == "")
                    {
                        try
                        {
                            serviceGatewayURL = XNL.Item(0).SelectNodes("servicegateway").Item(0).InnerText;
                        }
                        catch
                        {
                            serviceGatewayURL = "";
                        }
                    }
                }
                catch (Exception err)
                {
                    serviceGatewayURL = "";
                }
                // No gateway from either element: clears the stored host ID and password, sets the
                // error message unless the login form was cancelled, and leaves serviceGatewayURL
                // empty.
                if (serviceGatewayURL == "")
                {
                    hostUserID = "";
                    userPassword = "";
                    if(!cancelLoginForm)
                    messageString = "ID or Password error!";
                    return;
                }
                serviceGatewayURL = "https://" + serviceGatewayURL;
                

                XD = null;
            }
            catch (Exception ex)
            {
                if (stringDebug > 0)
                {
                    log.writeLog("requestServiceGateway error:" + ex.Message);
                }
                serviceGatewayURL = "";
            }
        }
        /// <summary>
        /// Posts a file as multipart/form-data and returns the response body, or null on any error.
        /// The body is one part per querystring entry, the file part header, the file bytes, then
        /// the boundary line. ContentLength is computed before writing, so these pieces must add up
        /// exactly. With zeroByte set, the file is never opened and the file part is empty.
        /// </summary>
        public string UploadFileEx(string uploadfile, string url, string fileFormName, string fileName, string contenttype, NameValueCollection querystring, CookieContainer cookies, bool zeroByte)
        {
            if ((fileFormName == null) ||
                 (fileFormName.Length == 0))
            {
                fileFormName = "file";
            }

            if ((contenttype == null) ||
                 (contenttype.Length == 0))
            {
                contenttype = "application/octet-stream";
            }

            FileStream fileStream = null;
            Microsoft.Win32.RegistryKey rk = null;
            try
            {
                string postdata = "?";

                if (querystring != null)
                {
                    foreach (string key in querystring.Keys)
                    {
                        postdata += key + "=" + querystring.Get(key) + "&";
                    }
                }
                Uri uri = new Uri(url);
                // The boundary is built from the current tick count in hex, which keeps it
                // unlikely to occur inside the file data.
                string boundary = "----------" + DateTime.Now.Ticks.ToString("x");
                HttpWebRequest webrequest = (HttpWebRequest)WebRequest.Create(uri);
                webrequest.CookieContainer = cookies;
                webrequest.ContentType = "multipart/form-data; boundary=" + boundary;
                webrequest.Method = "POST";
                // A timeout of -1 means no timeout, so large uploads are not cut off.
                webrequest.Timeout = -1;

                string useProxy = "", proxyUID = "", proxyPassword = "", proxyUrl = "", proxyPort = "", proxyDomain = "";
                // Proxy settings come from the registry. Missing values read as null, so useProxy
                // is null and no proxy is used, while Convert.ToInt32 of a null string is 0. Only
                // an exception while reading switches to "A", the system proxy.
                rk = Microsoft.Win32.Registry.CurrentUser.CreateSubKey("Software\\OBSAZA\\OmniStore\\BigPacker");
                try
                {
                    int uploadSpeedLimit = Convert.ToInt32((string)rk.GetValue("UploadSpeedInKbps"));
                    useProxy = (string)rk.GetValue("UseProxy");
                    proxyUID = (string)rk.GetValue("ProxyUID");
                    proxyPassword = (string)rk.GetValue("ProxyPassword");
                    proxyUrl = (string)rk.GetValue("ProxyUrl");
                    proxyPort = (string)rk.GetValue("ProxyPort");
                }
                catch (Exception err)
                {
                    useProxy = "A";
                    proxyUID = ""; proxyPassword = ""; proxyUrl = ""; proxyPort = "";
                }

                if (useProxy == "Y")
                {
                    System.Net.ServicePointManager.Expect100Continue = false;
                    string complete_proxy_url = "http://" + proxyUrl + ":" + proxyPort + "/";
                    System.Net.WebProxy proxy = new System.Net.WebProxy(complete_proxy_url);
         
                    if(proxyUID.Length > 0)
                    {
                    System.Net.NetworkCredential credential = new System.Net.NetworkCredential(proxyUID, proxyPassword);
                       
                        if(proxyDomain.Length > 0)
                        {
                            credential.Domain = proxyDomain;
                        }

                        proxy.Credentials = credential;
                        
                    }
                    webrequest.Proxy = proxy;
                }
                else if (useProxy == "A")
                {
                    // "A" follows the system Internet Settings. A ProxyServer such as
                    // "http=p:8080;https=p:8443" yields "p:8080", because "https=" does not
                    // contain "http=". A plain single address is used whole. If several entries
                    // match, the last one wins.
                    int status = 0;
                    string address = "";
                    Microsoft.Win32.RegistryKey regkey = Microsoft.Win32.Registry.CurrentUser.CreateSubKey("Software\\Microsoft\\Windows\\CurrentVersion\\Internet Settings\\");
                    try
                    {

                         status = (int)regkey.GetValue("ProxyEnable");
                         address = (string)regkey.GetValue("ProxyServer");
                         string[] urlList;
                         urlList = address.Split(';');
                         for (int i = 0; i < urlList.Length; i++)
                         {
                             if (urlList[i].IndexOf("http=") >= 0)
                             {
                                 address = urlList[i].Substring(urlList[i].IndexOf("http=") + 5);

                             }
                         }

                    }
                    catch (Exception err)
                    {
                        status = 0;
                        address = "";
                    }
                    regkey.Close();
                    // The system proxy is used only when ProxyEnable is exactly 1; otherwise the
                    // request goes direct with Proxy set to null.
                    if (status == 1)
                    {
                        System.Net.ServicePointManager.Expect100Continue = false;
                        System.Net.WebProxy proxy = new System.Net.WebProxy(address);
                        proxy.Credentials = System.Net.CredentialCache.DefaultNetworkCredentials;
                        webrequest.Proxy = proxy;
                    }
                    else
                    {
                        webrequest.Proxy = null;
                    }
                }
                else
                {
                    webrequest.Proxy = null;
                }

                StringBuilder formdataBuilder = new StringBuilder();
                // Add the form data to the request's body
                if (querystring != null)
                {
                    foreach (string key in querystring.Keys)
                    {
                        formdataBuilder.Append("--");
                        formdataBuilder.Append(boundary);
                        formdataBuilder.Append("\r\n");
                        formdataBuilder.Append("Content-Disposition: form-data; name=\"");
                        formdataBuilder.Append(key);
                        formdataBuilder.Append("\"");
                        formdataBuilder.Append("\r\n\r\n");
                        formdataBuilder.Append(querystring.Get(key));
                        formdataBuilder.Append("\r\n");
                    }
                }
                formdataBuilder.Append("--");
                formdataBuilder.Append(boundary);
                formdataBuilder.Append("\r\n");
                formdataBuilder.Append("Content-Disposition: form-data; name=\"");
                formdataBuilder.Append(fileFormName);
                formdataBuilder.Append("\"; filename=\"");
                formdataBuilder.Append(fileName);
                formdataBuilder.Append("\"");
                formdataBuilder.Append("\r\n");
                formdataBuilder.Append("Content-Type: ");
                formdataBuilder.Append(contenttype);
                formdataBuilder.Append("\r\n");
                formdataBuilder.Append("\r\n");
                // Add the file data to the request's body
                string formdataString = formdataBuilder.ToString();

                byte[] formdataBytes = System.Text.Encoding.UTF8.GetBytes(formdataString);

                // Written after the file bytes. Its length is part of ContentLength, so it must be
                // the exact bytes written at the end.
                byte[] boundaryBytes = System.Text.Encoding.ASCII.GetBytes("\r\n--" + boundary + "\r\n");
                long contentLength;
                if (!zeroByte)
                {
                    fileStream = new FileStream(uploadfile, FileMode.Open, FileAccess.Read);
                    // Example: 200 header bytes, a 10000-byte file and a 25-character boundary
                    // give 200 + 10000 + 31 = 10231, since the boundary line adds 4 bytes before
                    // and 2 after.
                    contentLength = formdataBytes.Length + fileStream.Length + boundaryBytes.Length;
                }
                else
                {
                    contentLength = formdataBytes.Length + boundaryBytes.Length;
                }

                webrequest.ContentLength = contentLength;

                Stream requestStream = webrequest.GetRequestStream();
                requestStream.Write(formdataBytes, 0, formdataBytes.Length);
                if (!zeroByte)
                {
                    // The buffer is capped at 4096 bytes and shrinks for smaller files; for an
                    // empty file it has length 0, and the first Read ends the loop.
                    byte[] buffer = new byte[Math.Min(4096, (int)fileStream.Length)];
                    int bytesRead = 0;
                    int alreadyUpload = 0;
                    int lastRead = 0;
                    while ((bytesRead = fileStream.Read(buffer, 0, buffer.Length)) != 0)
                    {
                        alreadyUpload += bytesRead;
                        if (alreadyUpload - lastRead > 102400)
                        {
                            lastRead = alreadyUpload;
                        }
                        
                        //Send it to the server
                        requestStream.Write(buffer, 0, bytesRead);
                    }
                }
                
                requestStream.Write(boundaryBytes, 0, boundaryBytes.Length);//add terminate string
                // GetResponse sends the request and waits for the reply; the file and registry key
                // are closed before the body is read.
                WebResponse response = webrequest.GetResponse();
                Stream responseStream = response.GetResponseStream();
                StreamReader sr = new StreamReader(responseStream);
                if (!zeroByte)
                {
                    fileStream.Close();
                }
                rk.Close();
                rk = null;
                string result = sr.ReadToEnd();
                sr.Close();
                response.Close();
                return result;
            }
            catch (Exception err)
            {
                if (stringDebug > 0)
                {
                    log.writeLog("uploadfileex web error:" + err.Message + "\n" + err.StackTrace);
                }
                if (fileStream != null)
                    fileStream.Close();
                if (rk != null)
                    rk.Close();
                return null;
            }

        }
        /// <summary>
        /// Returns the first interface's physical address that has at least 12 hex digits,
        /// formatted in colon pairs; for example, 001A2B3C4D5E becomes 00:1A:2B:3C:4D:5E. It
        /// returns an empty string when no interface qualifies and all zeros if enumeration throws.
        /// </summary>
        public string GetMACAddress()
        {
            string str;
            try
            {
                NetworkInterface[] interfaces = NetworkInterface.GetAllNetworkInterfaces();
                str = string.Empty;
                foreach (NetworkInterface nic in interfaces)
                {
                    if (str == string.Empty)
                    {
                        
                        IPInterfaceProperties properties = nic.GetIPProperties();
                        str = nic.GetPhysicalAddress().ToString();
                        if (str.Length < 12)
                            str = string.Empty;
                        else
                            str = str.Substring(0, 2) + ":" + str.Substring(2, 2) + ":" + str.Substring(4, 2) + ":" + str.Substring(6, 2) + ":" + str.Substring(8, 2) + ":" + str.Substring(10, 2);

                    }
                }
            }
            catch
            {
                str = "00:00:00:00:00:00";
            }
            return str;
        
        }
        /// <summary>
        /// Turns a wildcard mask into an anchored, case-insensitive regex: "." is literal, "*"
        /// matches any run and "?" matches one character. For example, "*.txt" matches "Notes.TXT"
        /// but not "a.txt.bak".
        /// </summary>
        static private Boolean FitsMask(string fileName, string fileMask)
        {
            Regex mask = new Regex('^' + fileMask.Replace(".", "[.]").Replace("*", ".*").Replace("?", ".") + '$', RegexOptions.IgnoreCase);
            return mask.IsMatch(fileName);
        }
        /// <summary>
        /// A tray click brings the form back only while menuItem1 is hidden.
        /// </summary>
        private void notifyIcon1_MouseClick(object sender, MouseEventArgs e)
        {
            if (!menuItem1.Visible)
            {
                Show();
            }
        }
        

    }
}
