/*
 * Moves files between local disk and a web relay service over HTTP, keeping progress, proxy
 * settings and resumable-upload state in the current user's registry. uploadAFile hashes the file
 * and looks up a transaction ID saved under its path and hash. It then calls initbinaryupload,
 * streams the remaining bytes through UploadBinaryFile and calls finishbinaryupload. When init
 * answers status 214 it re-resolves the file ID through getCurrentFileID and postData.
 * downloadFile hands a direct-download URL to downloadFileFromWeb, which writes the response body
 * to disk. Each request method builds its proxy from the registry, and postData, UploadBinaryFile
 * and downloadFileFromWeb rewrite the lastAction fields after a successful request, so the next
 * request's cookie reports on the one before.
 */
using System;
using System.Text;
using System.IO;
using System.Net;
using System.Xml;
using System.Web;
using Microsoft.Win32;
using System.Security.Cryptography;
using System.Collections.Specialized;

namespace RalvoRio.Obsaza.Utility
{
    /// <summary>
    /// Callers fill the public fields (token, relay URLs, paths, IDs, flags) before calling a
    /// method, and read results such as returnResponseXML and fileID from them afterwards. The
    /// lastAction fields carry state from one request on this instance to the next.
    /// </summary>
    class webUpload
    {
        /// <summary>
        /// Session token, sent as tk on relay URLs and as a path segment on direct downloads.
        /// getCurrentFileID clears it on status 2, and getCurrentFileID and downloadFile return at
        /// once when it is empty.
        /// </summary>
        public string tokenString;
        /// <summary>
        /// Local target for downloadFile; deleted when downloadFileFromWeb returns a negative code.
        /// </summary>
        public string downloadPath = "";
        /// <summary>
        /// Sent as the fi parameter of the direct-download URL.
        /// </summary>
        public string downloadFileID = "";
        /// <summary>
        /// Output of uploadAFile: the finish reply, a built finish reply for a dedup hit, the
        /// failing init reply, "&lt;status&gt;999&lt;/status&gt;" for a rejected resume, or ""
        /// otherwise.
        /// </summary>
        public string returnResponseXML = "";
        /// <summary>
        /// Used as the propfind search name after status 214, in the multipart filename of
        /// UploadFileEx, and copied in updateIndexingStatus.
        /// </summary>
        public string fileName = "";
        /// <summary>
        /// Sent as pa on init and as the propfind parent.
        /// </summary>
        public string parentFolderID = "";
        /// <summary>
        /// URL-encoded and sent as at on init.
        /// </summary>
        public string attributeString = "";
        /// <summary>
        /// Remote ID of an existing file; "" and "system.new" both mean a new file, in which case
        /// neither fi nor lsg is sent. uploadAFile can replace it after a status 214 reply.
        /// </summary>
        public string fileID = "";
        /// <summary>
        /// The file actually read for the hash, the size and the bytes sent; originalFilePath may
        /// point elsewhere.
        /// </summary>
        public string filePath = "";
        /// <summary>
        /// Keys the saved upload transaction together with the hash, and is polled for existence
        /// during uploads so that deleting it aborts the transfer.
        /// </summary>
        public string originalFilePath = "";
        public int progressValue = 0;
        /// <summary>
        /// Part of the per-user registry paths for transactions and processing status, and sent
        /// inside the propfind request.
        /// </summary>
        public string userID = "";
        /// <summary>
        /// Base of every /webrelay/ endpoint used here.
        /// </summary>
        public string webRelayURL;
        /// <summary>
        /// Base of the /find/propfind/ endpoint.
        /// </summary>
        public string infoRelayURL;
        /// <summary>
        /// Already-encoded name, URL-encoded again and sent as na.
        /// </summary>
        public string base64FileName = "";
        /// <summary>
        /// Adds bk=1 to init and routes the indexing status to the backup registry key.
        /// </summary>
        public bool isBackup = false;
        /// <summary>
        /// Last field of every request cookie.
        /// </summary>
        public string sid = "";
        /// <summary>
        /// With stringManufacturer and stringProductName, fills the v and product fields of the
        /// request cookie.
        /// </summary>
        public string versionString = "";
        public string stringManufacturer = "";
        public string stringProductName = "";
        /// <summary>
        /// URL of the last completed request, sent as a in the next cookie. downloadFileFromWeb
        /// only sends the full cookie when this already holds a direct-download URL.
        /// </summary>
        public string lastActionCommand = "";
        /// <summary>
        /// Whole seconds from unix_start_time to the end of the last request, sent as t.
        /// </summary>
        public long lastActionTime = 0;
        /// <summary>
        /// Duration of the last request in milliseconds, sent as d.
        /// </summary>
        public long lastActionDelta = 0;
        /// <summary>
        /// Length of the last request, sent as l: characters posted, bytes uploaded this call, or
        /// total bytes downloaded.
        /// </summary>
        public long lastActionLength = 0;
        private string etagString = "";
        /// <summary>
        /// Compared as a case-insensitive prefix of originalFilePath to pick the sync-folder status
        /// key; an empty value matches every path.
        /// </summary>
        public string mainSyncFolderPath = "";
        public bool isFileDedup = false;
        public int specialFolderListCount = 0;
        public string[] specialFolderLastChangeSeq = new string[100];
        public string[] specialFolderIDList = new string[100];
        public string[] specialFolderDisplayList = new string[100];
        public string[] specialFolderLocalPathList = new string[100];
        /// <summary>
        /// Subtracted from DateTime.Now, so lastActionTime counts local wall-clock seconds from
        /// this point.
        /// </summary>
        private DateTime unix_start_time = new DateTime(1970, 1, 1);
        /// <summary>
        /// Adds ir=1 to init and writes an extra log line with the file ID.
        /// </summary>
        public bool isLostFile = false;

        /// <summary>
        /// Resumable upload in four steps: hash the file, init the transaction, send the remaining
        /// bytes, then finish. Every exit sets returnResponseXML. An empty string means the byte
        /// transfer was aborted or an exception ended the upload, and
        /// "&lt;status&gt;999&lt;/status&gt;" means the server rejected the resume step.
        /// </summary>
        public void uploadAFile()
        {
            // Declared outside the try so every exit path, including the catch, can drop the
            // reference.
            WebClient wc = null;
            try
            {
                debugLog("INFO", "upload a file start:" + originalFilePath);
                string strResponse;
                // A non-empty fileid in the init reply means the server already has this content,
                // and the byte transfer and finish step are skipped.
                string dedupFileID = "";
                string latestEtag = "";
                // Bytes the server already holds for the transaction; 0 when the init reply has no
                // offset node or it does not parse.
                Int64 offset = 0;
                string transID = "";
                XmlDocument xmlDoc = new XmlDocument();
                // Marks the file as being indexed while the SHA-512 runs. The flag is cleared
                // right after ComputeHash, or when the file cannot be hashed.
                updateIndexingStatus("1");
                XmlNodeList xmlList;
                // Stays "" when the file cannot be opened or hashed; the upload then goes on with
                // an empty sg and a transaction key built from the path alone.
                string checkSum = "";
                try
                {
                    // The whole file is hashed and turned into 128 lowercase hex characters
                    // without dashes; for instance the bytes 0A FF become "0aff".
                    SHA512 mySHA512 = new SHA512Managed();
                    byte[] hashValue = null;
                    // FileShare.ReadWrite lets the hash run while another process still has the
                    // file open for writing.
                    using (FileStream stream = new FileStream(filePath, FileMode.Open, FileAccess.Read, FileShare.ReadWrite))
                        hashValue = mySHA512.ComputeHash(stream);
                    updateIndexingStatus("0");
                    checkSum = System.BitConverter.ToString(hashValue).Replace("-", "").ToLower();
                }
                catch
                {
                    updateIndexingStatus("0");
                }

                // Reuses the ID saved by an earlier interrupted attempt for the same path and hash
                // so the server can report how far it got; "" when nothing is saved.
                transID = getTransID(originalFilePath, checkSum);
                debugLog("INFO", "got transaction ID:" + transID);
                wc = new WebClient();
                //設定Proxy
                string useProxy = "";
                string proxyUID = "";
                string proxyPassword = "";
                string proxyUrl = "";
                string proxyPort = "";
                string proxyDomain = "";
                string proxyValueName = "";

                // CreateSubKey opens or creates the key, so rkApp is not null here.
                RegistryKey rkApp = Registry.CurrentUser.CreateSubKey("Software\\OBSAZA\\OmniStore\\LocalDrive");
                try
                {
                    // The parsed speed is not used in this method; a non-numeric or non-string
                    // value throws here and resets all proxy fields to the "A" defaults.
                    int uploadSpeed = Convert.ToInt32((string)rkApp.GetValue("UploadSpeedInKbps"));
                    useProxy = (string)rkApp.GetValue("UseProxy");
                    proxyUID = (string)rkApp.GetValue("ProxyUID");
                    proxyPassword = (string)rkApp.GetValue("ProxyPassword");
                    proxyUrl = (string)rkApp.GetValue("ProxyUrl");
                    proxyPort = (string)rkApp.GetValue("ProxyPort");
                }
                catch
                {
                    // "A" means follow the system Internet Settings proxy.
                    useProxy = "A";
                    proxyUID = "";
                    proxyPassword = "";
                    proxyUrl = "";
                    proxyPort = "";
                }
                rkApp.Close();

                // "Y" uses the configured ProxyUrl and ProxyPort, "A" the system proxy, and any
                // other value, a missing one included, no proxy.
                if (useProxy == "Y")
                {
                    // ServicePointManager settings are process-wide, so this turns off the Expect:
                    // 100-continue handshake for every later request too.
                    ServicePointManager.Expect100Continue = false;
                    proxyValueName = "http://" + proxyUrl + ":" + proxyPort + "/";
                    WebProxy wp = new WebProxy(proxyValueName);
                    // Credentials are attached only when a proxy user name is configured.
                    if (proxyUID.Length > 0)
                    {
                        NetworkCredential nc1 = new NetworkCredential(proxyUID, proxyPassword);
                        if (proxyDomain.Length > 0) { nc1.Domain = proxyDomain; }
                        wp.Credentials = nc1;
                    }
                    wc.Proxy = wp;
                }
                else if (useProxy == "A")
                {
                    int setting = 0;
                    string value = "";
                    // CreateSubKey makes the key if it is absent, so the reads below fail only on
                    // missing or mistyped values.
                    RegistryKey rkIntSetting = Registry.CurrentUser.CreateSubKey("Software\\Microsoft\\Windows\\CurrentVersion\\Internet Settings\\");
                    try
                    {
                        // ProxyEnable is a DWORD; a missing value makes the int cast throw and the
                        // catch turns the proxy off.
                        setting = (int)rkIntSetting.GetValue("ProxyEnable");
                        value = (string)rkIntSetting.GetValue("ProxyServer");
                        // ProxyServer is either a single host:port or per-protocol entries; for
                        // "http=h:80;https=h:443" the loop keeps "h:80", and a value with no
                        // "http=" entry is used as it stands.
                        string[] tmp = value.Split(';');
                        for (int i = 0; i < tmp.Length; i++)
                        {
                            if (tmp[i].IndexOf("http=") >= 0)
                                value = tmp[i].Substring(tmp[i].IndexOf("http=") + 5);
                        }
                    }
                    catch
                    {
                        setting = 0;
                        value = "";
                    }
                    rkIntSetting.Close();

                    // Only ProxyEnable 1 uses the system proxy, with the logged-on user's default
                    // credentials.
                    if (setting == 1)
                    {
                        ServicePointManager.Expect100Continue = false;
                        WebProxy wp = new WebProxy(value);
                        wp.Credentials = CredentialCache.DefaultNetworkCredentials;
                        wc.Proxy = wp;
                    }
                    else
                        wc.Proxy = null;
                }
                else
                    wc.Proxy = null;

                // fi is sent only for an existing remote file.
                string tmpFileID = "";
                if (fileID != "" && fileID != "system.new")
                    tmpFileID = "&fi=" + fileID;

                string tmpTransID = "";
                // tx asks the server to continue the saved transaction instead of starting a new
                // one.
                if (transID != "")
                    tmpTransID = "&tx=" + transID;

                string tmpIsBackup = "";
                // bk=1 marks the upload as a backup.
                if (isBackup == true)
                {
                    tmpIsBackup = "&bk=1";
                }
                string tmpIsLostFile = "";
                if (isLostFile == true)
                {
                    debugLog("INFO", "L files:" + fileID);
                    tmpIsLostFile = "&ir=1";
                }

                // The cookie reports on the previous request: a its URL, t its end time, d its
                // duration and l its length; after a 2-second post of 300 characters it carries
                // d=2000 and l=300.
                wc.Headers.Add("Cookie", "Cookie=OMNISTORE_VER=1_0;a=" + lastActionCommand + ";t=" + lastActionTime + ";d=" + lastActionDelta + ";l=" + lastActionLength + ";c=0;v=" + versionString + ";BRIVETIX_MANU=" + stringManufacturer + ";BRIVETIX_PROD=" + stringProductName + ";OS_VER=" + Convert.ToString(Environment.OSVersion.Version.Major) + " " + Convert.ToString(Environment.OSVersion.Version.Minor) + ";sid=" + sid);
                // Query fields: tk token, na name, at attributes, fs byte size, pa parent, sg
                // hash, then the optional fi, bk, tx and ir. getFileSize throws for a missing
                // file, and the outer catch then returns "".
                strResponse = wc.DownloadString(webRelayURL + "/webrelay/initbinaryupload/?tk=" + tokenString + "&na=" + HttpUtility.UrlEncode(base64FileName) + "&at=" + HttpUtility.UrlEncode(attributeString) + "&fs=" + Convert.ToString(getFileSize(filePath)) + "&pa=" + parentFolderID + "&sg=" + checkSum + tmpFileID + tmpIsBackup + tmpTransID + tmpIsLostFile);

                // The reply must be XML; anything else throws into the outer catch.
                xmlDoc.LoadXml(strResponse);
                // Status 214 gets exactly one retry after looking up the current file ID by parent
                // and name; a second 214 falls through to the status check below.
                if (strResponse.IndexOf("<status>214</status>") != -1)
                {
                    fileID = getCurrentFileID(parentFolderID, fileName);
                    // A network failure in the lookup counts as no ID. tmpFileID is only
                    // overwritten when a new ID is found, so the retry keeps whatever fi it had
                    // before.
                    if (fileID == "NETWORK_ERROR")
                        fileID = "";
                    if (fileID != "" && fileID != "system.new")
                        tmpFileID = "&fi=" + fileID;
                    strResponse = wc.DownloadString(webRelayURL + "/webrelay/initbinaryupload/?tk=" + tokenString + "&na=" + HttpUtility.UrlEncode(base64FileName) + "&at=" + HttpUtility.UrlEncode(attributeString) + "&fs=" + Convert.ToString(getFileSize(filePath)) + "&pa=" + parentFolderID + "&sg=" + checkSum + tmpFileID + tmpIsBackup + tmpTransID + tmpIsLostFile);
                    xmlDoc.LoadXml(strResponse);
                }
                
                // Any other init reply ends the upload: the saved transaction is dropped so the
                // next attempt starts fresh, and the reply text is handed back to the caller.
                if (strResponse.IndexOf("<status>0</status>") == -1)
                {
                    debugLog("ERROR", "init error:" + strResponse);
                    setTransID(originalFilePath, checkSum, "");
                    wc = null;
                    setPercentage("");
                    returnResponseXML = strResponse;
                    return;
                }
                debugLog("INFO", "init ok");
                // Init replies are rooted at <initbinaryupload>; the children read are fileid,
                // offset, transid and latestchecksum.
                xmlList = xmlDoc.SelectNodes("initbinaryupload");
                try
                {
                    dedupFileID = xmlList.Item(0).SelectNodes("fileid").Item(0).InnerText;
                }
                catch { dedupFileID = ""; }

                // Returns a reply shaped like a finish reply so callers read the file ID the same
                // way as after a full upload; any earlier saved transaction stays in place.
                if (dedupFileID != "")
                {
                    debugLog("INFO", "file dedup");
                    strResponse = "<finishbinaryupload><status>0</status><fileid>" + dedupFileID + "</fileid></finishbinaryupload>";
                    wc = null;
                    setPercentage("");
                    returnResponseXML = strResponse;
                    return;
                }

                try
                {
                    offset = Convert.ToInt64(xmlList.Item(0).SelectNodes("offset").Item(0).InnerText);
                }
                catch { offset = 0; }

                // transid is required: a missing node throws and the outer catch returns "".
                transID = xmlList.Item(0).SelectNodes("transid").Item(0).InnerText;
                // latestchecksum is only read for an existing file, and is echoed back as lsg on
                // finish.
                if (fileID != "" && fileID != "system.new")
                {
                    try
                    {
                        latestEtag = xmlList.Item(0).SelectNodes("latestchecksum").Item(0).InnerText;
                    }
                    catch { latestEtag = ""; }
                }

                // Saved before any bytes are sent, so an interrupted transfer can resume on the
                // next call with the same path and hash.
                setTransID(originalFilePath, checkSum, transID);
                debugLog("INFO", "set transaction ok");
                Int64 size = getFileSize(filePath);
                // Bytes are sent when the server has nothing yet or some remain; with size 1000
                // and offset 400 bytes 400 to 999 go out, while offset 1000 skips to finish. An
                // empty file with offset 0 still makes a zero-length POST.
                if (offset == 0 || (size > offset))
                {
                    debugLog("INFO", "resume upload:" + webRelayURL + "/webrelay/resumebinaryupload/?tx=" + transID);
                    debugLog("INFO", "offset :" + offset);
                    strResponse = UploadBinaryFile(filePath, webRelayURL + "/webrelay/resumebinaryupload/?tk=" + tokenString + "&tx=" + transID, offset, size);
                    // "" means UploadBinaryFile aborted or failed; the transaction stays saved so
                    // a later call can resume it.
                    if (strResponse == "")
                    {
                        wc = null;
                        setPercentage("");
                        returnResponseXML = "";
                        return;
                    }

                    // A resume reply without status 0 is reported as 999, not as the server's own
                    // text.
                    if (strResponse.IndexOf("<status>0</status>") == -1)
                    {
                        debugLog("ERROR", "resumebinaryupload error:" + strResponse);
                        wc = null;
                        setPercentage("");
                        returnResponseXML = "<status>999</status>";
                        return;
                    }
                }
                debugLog("INFO", "resume ok");

                string tmpLatestEtag = "";
                if (fileID != "" && fileID != "system.new")
                    tmpLatestEtag = "&lsg=" + latestEtag;

                // Headers are rebuilt so the cookie reflects the lastAction fields
                // UploadBinaryFile just set.
                wc.Headers.Clear();
                wc.Headers.Add("Cookie", "Cookie=OMNISTORE_VER=1_0;a=" + lastActionCommand + ";t=" + lastActionTime + ";d=" + lastActionDelta + ";l=" + lastActionLength + ";c=0;v=" + versionString + ";BRIVETIX_MANU=" + stringManufacturer + ";BRIVETIX_PROD=" + stringProductName + ";OS_VER=" + Convert.ToString(Environment.OSVersion.Version.Major) + " " + Convert.ToString(Environment.OSVersion.Version.Minor) + ";sid=" + sid);
                strResponse = wc.DownloadString(webRelayURL + "/webrelay/finishbinaryupload/?tk=" + tokenString + "&tx=" + transID + tmpLatestEtag);
                // Status 0 or 250 counts as done and drops the saved transaction; any other finish
                // reply keeps it for a retry and is still returned.
                if (strResponse.IndexOf("<status>0</status>") != -1 || strResponse.IndexOf("<status>250</status>") != -1)
                {
                    debugLog("INFO", "finish ok");
                    setTransID(originalFilePath, checkSum, "");
                }
                else
                    debugLog("ERROR", "finish error:" + strResponse);
                
                wc = null;
                returnResponseXML = strResponse;
                return;
            }
            catch (Exception ex)
            {
                // Any exception ends here with an empty result; the saved transaction, if any, is
                // kept.
                debugLog("ERROR", "UploadAFile Error!" + ex.Message + "\n" + ex.StackTrace);
                setPercentage("");
                wc = null;
                returnResponseXML = "";
            }
        }
        /// <summary>
        /// Asks the find service for a system.file named currentFileName under currentFolderID and
        /// returns its id. It returns "" on an empty token, status 2 (which also clears
        /// tokenString), any other non-zero status or unreadable XML, and "NETWORK_ERROR" when
        /// postData reports 999.
        /// </summary>
        public string getCurrentFileID(string currentFolderID, string currentFileName)
        {
            string strRequest;
            string strResponse;
            string strScrip = "";

            if (tokenString == "")
                return "";

            if (strScrip == "")
                strScrip = "system.new";

            XmlDocument xmlDoc = new XmlDocument();

            // The name travels through SimpleBase64.Encode; the other values are concatenated into
            // the XML as they are.
            strRequest = "<propfind><token>" + tokenString + "</token><scrip>" + strScrip + "</scrip><userid>" + userID + "</userid><parent>" + currentFolderID + "</parent><find>" + SimpleBase64.Encode(currentFileName) + "</find><type>system.file</type></propfind>";

            strResponse = postData(infoRelayURL + "/find/propfind/", strRequest);

            // Status checks are substring tests on the raw reply, done before it is parsed.
            if (strResponse.IndexOf("<status>2</status>") != -1)
            {
                tokenString = "";
                xmlDoc = null;
                return "";
            }
            else if (strResponse.IndexOf("<status>999</status>") != -1)
            {
                xmlDoc = null;
                return "NETWORK_ERROR";
            }
            else if (strResponse.IndexOf("<status>0</status>") == -1)
            {
                xmlDoc = null;
                return "";
            }

            try
            {
                // The reply is rooted at <propfind>; a missing scrip, type or id node throws and
                // yields "".
                xmlDoc.LoadXml(strResponse);
                XmlNodeList xmlList = xmlDoc.SelectNodes("propfind");
                strScrip = xmlList.Item(0).SelectNodes("scrip").Item(0).InnerText;
                string currentFileType = xmlList.Item(0).SelectNodes("type").Item(0).InnerText;
                return xmlList.Item(0).SelectNodes("id").Item(0).InnerText;
            }
            catch
            {
                debugLog("ERROR", "getCurrentFileID: Invalid XML.");
                return "";
            }
        }
        /// <summary>
        /// Writes status ("1" while hashing, "0" after) to the Indexing value under the upload key.
        /// It also writes it under the backup key for backups, or under the sync-folder key when
        /// originalFilePath starts with mainSyncFolderPath, ignoring case.
        /// </summary>
        private void updateIndexingStatus(string status)
        {
            updateOnProcessingFileValue("OnProcessingUploadFile", "Indexing", status);
            string tmpFileName = fileName;
            if (tmpFileName.Length > 30)
                tmpFileName = tmpFileName.Substring(0, 30) + "...";

            if (isBackup)
                updateOnProcessingFileValue("OnProcessingBackupFile", "Indexing", status);
            else if (originalFilePath.ToLower().StartsWith(mainSyncFolderPath.ToLower()))
                updateOnProcessingFileValue("OnProcessingMySyncFolderFile", "Indexing", status);

        }
        /// <summary>
        /// Sends dataStr as a UTF-8 body to rUrl and returns the reply text. Any exception turns
        /// into "&lt;status&gt;999&lt;/status&gt;", which getCurrentFileID reads as a network
        /// error. The lastAction fields change only when a reply is read.
        /// </summary>
        public string postData(string rUrl, string dataStr)
        {
            string returnData = "";

            DateTime start_time;
            DateTime end_time;
            try
            {
                WebRequest request = WebRequest.Create(rUrl);
                // A non-empty body makes the request a POST, an empty one a GET.
                if (dataStr.Length > 0)
                    request.Method = "POST";
                else
                    request.Method = "GET";

                int uploadSpeed = 0;
                string useProxy = "";
                string proxyUID = "";
                string proxyPassword = "";
                string proxyUrl = "";
                string proxyPort = "";
                string proxyDomain = "";
                string proxyValueName = "";

                RegistryKey rkApp = Registry.CurrentUser.CreateSubKey("Software\\OBSAZA\\OmniStore\\LocalDrive");

                // Every URL except browse, getallchangeseq and propfind stamps SystemTrayStatus
                // with local time as y/M/d H:m:s without zero padding, so 9:05:00 becomes "9:5:0".
                if (rUrl.IndexOf("/browse") < 0 && rUrl.IndexOf("/getallchangeseq") < 0 && rUrl.IndexOf("/propfind") < 0)
                    rkApp.SetValue("SystemTrayStatus", DateTime.Now.Year + "/" + DateTime.Now.Month + "/" + DateTime.Now.Day + " " + DateTime.Now.Hour + ":" + DateTime.Now.Minute + ":" + DateTime.Now.Second);

                try
                {
                    // Unlike in uploadAFile, the speed read here is used below to throttle the
                    // body.
                    uploadSpeed = Convert.ToInt32((string)rkApp.GetValue("UploadSpeedInKbps"));
                    useProxy = (string)rkApp.GetValue("UseProxy");
                    proxyUID = (string)rkApp.GetValue("ProxyUID");
                    proxyPassword = (string)rkApp.GetValue("ProxyPassword");
                    proxyUrl = (string)rkApp.GetValue("ProxyUrl");
                    proxyPort = (string)rkApp.GetValue("ProxyPort");
                }
                catch
                {
                    uploadSpeed = 0;
                    useProxy = "A";
                    proxyUID = "";
                    proxyPassword = "";
                    proxyUrl = "";
                    proxyPort = "";
                    debugLog("Error", "postData: Read proxy setting failed.");
                }
                rkApp.Close();
                rkApp = null;

                if (useProxy == "Y")
                {
                    ServicePointManager.Expect100Continue = false;
                    proxyValueName = "http://" + proxyUrl + ":" + proxyPort + "/";
                    WebProxy wp = new WebProxy(proxyValueName);
                    if (proxyUID.Length > 0)
                    {
                        NetworkCredential nc1 = new NetworkCredential(proxyUID, proxyPassword);
                        if (proxyDomain.Length > 0) { nc1.Domain = proxyDomain; }
                        wp.Credentials = nc1;
                    }
                    request.Proxy = wp;
                }
                else if (useProxy == "A")
                {
                    int setting = 0;
                    string value = "";
                    RegistryKey rkIntSetting = Registry.CurrentUser.CreateSubKey("Software\\Microsoft\\Windows\\CurrentVersion\\Internet Settings\\");
                    try
                    {
                        setting = (int)rkIntSetting.GetValue("ProxyEnable");
                        value = (string)rkIntSetting.GetValue("ProxyServer");
                        string[] tmp = value.Split(';');
                        for (int i = 0; i < tmp.Length; i++)
                        {
                            if (tmp[i].IndexOf("http=") >= 0)
                                value = tmp[i].Substring(tmp[i].IndexOf("http=") + 5);
                        }
                    }
                    catch
                    {
                        setting = 0;
                        value = "";
                    }
                    rkIntSetting.Close();

                    if (setting == 1)
                    {
                        ServicePointManager.Expect100Continue = false;
                        WebProxy wp = new WebProxy(value);
                        wp.Credentials = CredentialCache.DefaultNetworkCredentials;
                        request.Proxy = wp;
                    }
                    else
                        request.Proxy = null;
                }
                else
                    request.Proxy = null;
                request.Headers.Add("Cookie", "Cookie=OMNISTORE_VER=1_0;a=" + lastActionCommand + ";t=" + lastActionTime + ";d=" + lastActionDelta + ";l=" + lastActionLength + ";c=0;v=" + versionString + ";BRIVETIX_MANU=" + stringManufacturer + ";BRIVETIX_PROD=" + stringProductName + ";OS_VER=" + Convert.ToString(Environment.OSVersion.Version.Major) + " " + Convert.ToString(Environment.OSVersion.Version.Minor) + ";sid=" + sid);

                // ContentLength is the UTF-8 byte count, which exceeds dataStr.Length when the
                // text has non-ASCII characters.
                UTF8Encoding encoding = new UTF8Encoding();
                byte[] bodyBytes = encoding.GetBytes(dataStr);
                request.ContentLength = bodyBytes.Length;

                start_time = DateTime.Now;

                Stream requestStream = request.GetRequestStream();
                // Throttled writes use 1 KB chunks with a pause of 1000/speed ms after each. Speed
                // 50 gives 20 ms per KB, about 50 KB per second, and any speed above 1000 gives no
                // pause.
                if (uploadSpeed > 0)
                {
                    int speed = uploadSpeed;
                    for (int i = 0; i < bodyBytes.Length; i = i + 1024)
                    {
                        // The last chunk carries whatever is left when fewer than 1024 bytes
                        // remain.
                        if ((bodyBytes.Length - i) < 1024)
                            requestStream.Write(bodyBytes, i, (bodyBytes.Length - i));
                        else
                            requestStream.Write(bodyBytes, i, 1024);

                        System.Threading.Thread.Sleep(1000 / speed);
                    }
                }
                else
                    requestStream.Write(bodyBytes, 0, bodyBytes.Length);

                requestStream.Close();

                WebResponse response = request.GetResponse();
                StreamReader stream = new StreamReader(response.GetResponseStream(), encoding);

                // The reply is read in blocks of up to 256 characters and appended to returnData.
                char[] buff = new char[257];
                int count = stream.Read(buff, 0, 256);
                while (count > 0)
                {
                    String s = new String(buff, 0, count);
                    returnData += s;
                    count = stream.Read(buff, 0, 256);
                    s = null;
                }
                response.Close();

                end_time = DateTime.Now;
                // Convert.ToInt64 rounds the fractional seconds to the nearest whole second.
                lastActionTime = Convert.ToInt64((end_time - unix_start_time).TotalSeconds);
                // The cast drops any fraction of a millisecond.
                lastActionDelta = (Int64)(end_time - start_time).TotalMilliseconds;
                lastActionCommand = rUrl;
                // Records the character count of dataStr, not the number of bytes sent.
                lastActionLength = dataStr.Length;

                encoding = null;
                stream.Close();
                stream = null;
                buff = null;
            }
            catch (WebException webEx)
            {
                debugLog("ERROR", "postData WebException error, url = " + rUrl + ", error message = " + webEx.Message + ", stack trace = " + webEx.StackTrace);
                // Both catch blocks return the same marker, so callers cannot tell a web error
                // from any other failure.
                returnData = "<status>999</status>";
            }
            catch (Exception ex)
            {
                debugLog("ERROR", "postData Exception error, url = " + rUrl + ", error message = " + ex.Message + ", stack trace = " + ex.StackTrace);
                returnData = "<status>999</status>";
            }
            return returnData;
        }
        /// <summary>
        /// Throws when the file is missing; uploadAFile lets this reach its outer catch.
        /// </summary>
        Int64 getFileSize(string path)
        {
            return new FileInfo(path).Length;
        }
        /// <summary>
        /// Writes name=value under the user's File\key registry key, creating the key if it is
        /// absent.
        /// </summary>
        private void updateOnProcessingFileValue(string key, string name, string value)
        {
            RegistryKey rkApp = Registry.CurrentUser.CreateSubKey("Software\\OBSAZA\\OmniStore\\LocalDrive\\" + userID + "\\File\\" + key);
            if (value == "")
                rkApp.SetValue(name, "");
            else
                rkApp.SetValue(name, value);
            rkApp.Close();
            rkApp = null;
        }
        /// <summary>
        /// Returns the saved transaction ID for a path and hash, or "" when the parent key, the
        /// subkey or the TransID value is missing. Separators become underscores and the path is
        /// cut to 100 characters before the hash is appended, so C:\a\b.txt becomes the subkey
        /// C:_a_b.txt plus the 128-character hash.
        /// </summary>
        private string getTransID(string filePath, string hashValue)
        {
            string transactionID = "";
            filePath = filePath.Replace("\\", "_").Replace("/", "_");
            if (filePath.Length > 100)
                filePath = filePath.Substring(0, 100);

            RegistryKey rkApp = null;
            RegistryKey rkTrans = null;

            // OpenSubKey only reads and never creates, so a user with no saved transactions gets a
            // null key and "".
            rkApp = Registry.CurrentUser.OpenSubKey("Software\\OBSAZA\\OmniStore\\LocalDrive\\" + userID + "\\UploadTransaction\\");
            if (rkApp == null)
                return "";
            rkTrans = rkApp.OpenSubKey(filePath + hashValue);
            if (rkTrans == null)
            {
                rkApp.Close();
                return "";
            }
            transactionID = (string)rkTrans.GetValue("TransID");
            if (transactionID == null)
                transactionID = "";

            rkApp.Close();
            rkTrans.Close();
            rkApp = null;
            rkTrans = null;
            return transactionID;
        }
        /// <summary>
        /// An empty transactionID deletes the subkey for path plus hash; any other value stores
        /// TransID and, only the first time, a Time value. Every exception is swallowed, including
        /// deleting a subkey that does not exist.
        /// </summary>
        private void setTransID(string filePath, string hashValue, string transactionID)
        {
            try
            {
                // Same normalization as getTransID, so both reach the same subkey for the same
                // inputs.
                filePath = filePath.Replace("\\", "_").Replace("/", "_");
                if (filePath.Length > 100)
                    filePath = filePath.Substring(0, 100);
                RegistryKey rkApp = null;
                RegistryKey rkTrans = null;
                if (transactionID == "")
                {
                    rkApp = Registry.CurrentUser.CreateSubKey("Software\\OBSAZA\\OmniStore\\LocalDrive\\" + userID + "\\UploadTransaction");
                    rkApp.DeleteSubKeyTree(filePath + hashValue);
                }
                else
                {
                    rkApp = Registry.CurrentUser.CreateSubKey("Software\\OBSAZA\\OmniStore\\LocalDrive\\" + userID + "\\UploadTransaction\\");
                    rkTrans = rkApp.CreateSubKey(filePath + hashValue);
                    rkTrans.SetValue("TransID", transactionID);
                    // Time is written only when absent, so it keeps the moment the transaction was
                    // first saved across later updates.
                    if ((string)rkTrans.GetValue("Time") == null)
                        rkTrans.SetValue("Time", DateTime.Now);
                    rkTrans.Close();
                    rkApp.Close();
                    rkTrans = null;
                    rkApp = null;
                }
            }
            catch
            {

            }
        }
        /// <summary>
        /// Streams the file from offset to the end as the body of one POST. Returns the server
        /// reply, or "" on a write error, size mismatch, exception, or if originalFilePath
        /// disappears during a progress check.
        /// </summary>
        public string UploadBinaryFile(string uploadfile, string url, Int64 offset, Int64 fileSize)
        {
            // Declared outside the try so the catch blocks can close the file and the finally
            // block can close the key.
            FileStream fs = null;
            RegistryKey rkApp = null;
            try
            {
                DateTime start_time;
                DateTime end_time;
                Uri uri = new Uri(url);
                HttpWebRequest webRequest = (HttpWebRequest)WebRequest.Create(uri);
                webRequest.Headers.Add("Cookie", "Cookie=OMNISTORE_VER=1_0;a=" + lastActionCommand + ";t=" + lastActionTime + ";d=" + lastActionDelta + ";l=" + lastActionLength + ";c=0;v=" + versionString + ";BRIVETIX_MANU=" + stringManufacturer + ";BRIVETIX_PROD=" + stringProductName + ";OS_VER=" + Convert.ToString(Environment.OSVersion.Version.Major) + " " + Convert.ToString(Environment.OSVersion.Version.Minor) + ";sid=" + sid);

                webRequest.Method = "POST";
                // -1 is an infinite timeout, so a stalled connection waits without limit.
                webRequest.Timeout = -1;
                //Proxy Setting
                int uploadSpeed = 0;
                string useProxy = "";
                string proxyUID = "";
                string proxyPassword = "";
                string proxyUrl = "";
                string proxyPort = "";
                string proxyDomain = "";
                string proxyValueName = "";

                // The key stays open through the transfer loop, which re-reads the speed, and is
                // closed in finally on every path.
                rkApp = Registry.CurrentUser.CreateSubKey("Software\\OBSAZA\\OmniStore\\LocalDrive");
                try
                {
                    uploadSpeed = Convert.ToInt32((string)rkApp.GetValue("UploadSpeedInKbps"));
                    useProxy = (string)rkApp.GetValue("UseProxy");
                    proxyUID = (string)rkApp.GetValue("ProxyUID");
                    proxyPassword = (string)rkApp.GetValue("ProxyPassword");
                    proxyUrl = (string)rkApp.GetValue("ProxyUrl");
                    proxyPort = (string)rkApp.GetValue("ProxyPort");
                }
                catch
                {
                    uploadSpeed = 0;
                    useProxy = "A";
                    proxyUID = "";
                    proxyPassword = "";
                    proxyUrl = "";
                    proxyPort = "";
                }

                if (useProxy == "Y")
                {
                    ServicePointManager.Expect100Continue = false;
                    proxyValueName = "http://" + proxyUrl + ":" + proxyPort + "/";
                    WebProxy wp = new WebProxy(proxyValueName);
                    if (proxyUID.Length > 0)
                    {
                        NetworkCredential nc1 = new NetworkCredential(proxyUID, proxyPassword);
                        if (proxyDomain.Length > 0) { nc1.Domain = proxyDomain; }
                        wp.Credentials = nc1;
                    }
                    webRequest.Proxy = wp;
                }
                else if (useProxy == "A")
                {
                    int setting = 0;
                    string value = "";
                    RegistryKey rkIntSetting = Registry.CurrentUser.CreateSubKey("Software\\Microsoft\\Windows\\CurrentVersion\\Internet Settings\\");
                    try
                    {
                        setting = (int)rkIntSetting.GetValue("ProxyEnable");
                        value = (string)rkIntSetting.GetValue("ProxyServer");
                        string[] tmp = value.Split(';');
                        for (int i = 0; i < tmp.Length; i++)
                        {
                            if (tmp[i].IndexOf("http=") >= 0)
                                value = tmp[i].Substring(tmp[i].IndexOf("http=") + 5);
                        }
                    }
                    catch
                    {
                        setting = 0;
                        value = "";
                    }
                    rkIntSetting.Close();

                    if (setting == 1)
                    {
                        ServicePointManager.Expect100Continue = false;
                        WebProxy wp = new WebProxy(value);
                        wp.Credentials = CredentialCache.DefaultNetworkCredentials;
                        webRequest.Proxy = wp;
                    }
                    else
                        webRequest.Proxy = null;
                }
                else
                    webRequest.Proxy = null;
                // The file's length is taken once here, and another process may keep writing to it
                // while it is read.
                fs = new FileStream(uploadfile, FileMode.Open, FileAccess.Read, FileShare.ReadWrite);
                Int64 streamLength = fs.Length;

                // ContentLength is only the remaining bytes, so length 1000 and offset 400 gives
                // 600. With write buffering off, exactly that many bytes must be written.
                webRequest.ContentLength = streamLength - offset;
                webRequest.AllowWriteStreamBuffering = false;

                Stream requestStream = webRequest.GetRequestStream();

                // The buffer is 4096 bytes, or the file length if that is smaller; a zero-length
                // file gives an empty buffer, and the loop ends at once.
                byte[] buffer = new byte[Math.Min(4096L, fs.Length)];
                int bytesRead = 0;
                int percentageValue = 0;

                // bytesUpload counts absolute file position, starting at offset, so it can be
                // compared with fileSize at the end.
                Int64 bytesUpload = offset;
                Int64 updatedBytes = bytesUpload;
                fs.Position = offset;
                int ckBytes = 0;

                start_time = DateTime.Now;
                DateTime lastDT = DateTime.Now;
                while ((bytesRead = fs.Read(buffer, 0, buffer.Length)) != 0)
                {
                    bytesUpload += bytesRead;
                    // After each 100 KB or more sent since the last check, it makes sure
                    // originalFilePath still exists and re-reads the speed, so a changed
                    // UploadSpeedInKbps takes effect mid-transfer.
                    if (bytesUpload - updatedBytes > 102400)
                    {
                        updatedBytes = bytesUpload;
                        if (!System.IO.File.Exists(originalFilePath))
                        {
                            fs.Close();
                            return "";
                        }
                        try
                        {
                            uploadSpeed = Convert.ToInt32((string)rkApp.GetValue("UploadSpeedInKbps"));
                        }
                        catch
                        {
                            uploadSpeed = 0;
                        }
                    }
                    // Pause is 4096/speed ms per chunk; speed 64 gives 64 ms per 4 KB chunk, about
                    // 64 KB per second, and speeds above 4096 give no pause.
                    if (uploadSpeed > 0)
                    {
                        System.Threading.Thread.Sleep(4096 / uploadSpeed);
                    }
                    try
                    {
                        // A failed write returns "" straight away, leaving the server transaction
                        // where it stopped.
                        requestStream.Write(buffer, 0, bytesRead);
                    }
                    catch (Exception)
                    {
                        fs.Close();
                        return "";
                    }
                    ckBytes = ckBytes + bytesRead;
                    // Every 20 reads of the current size, about 80 KB with a 4 KB buffer, it
                    // checks that the file still exists and publishes the percentage.
                    if (ckBytes >= bytesRead * 20)
                    {
                        DateTime now = DateTime.Now;
                        float curBandwidth = bytesRead * 20 * 8 / 1024 / ((float)(now - lastDT).TotalMilliseconds / 1000);
                        if (curBandwidth > 1024)
                            curBandwidth = 1024;
                        else if (curBandwidth < 256)
                            curBandwidth = 256;
                        else
                            curBandwidth = 512;

                        lastDT = DateTime.Now;
                        ckBytes = 0;
                        if (!System.IO.File.Exists(originalFilePath))
                        {
                            fs.Close();
                            return "";
                        }
                        // The percentage is of the whole file, including the part sent earlier:
                        // offset 400 plus 200 sent of 1000 shows 60.
                        percentageValue = Convert.ToInt32(bytesUpload * 100 / fs.Length);

                        setPercentage(Convert.ToString(percentageValue));
                    }
                }
                // Progress is cleared before the size check, so the status never stays at a stale
                // percentage.
                setPercentage("");
                // The final position must match the fileSize the caller measured; a file that grew
                // or shrank since then returns "" without reading a reply.
                if (bytesUpload != fileSize)
                {
                    fs.Close();
                    return "";
                }
                System.Net.WebResponse webResponse = webRequest.GetResponse();

                Stream responseStream = webResponse.GetResponseStream();
                StreamReader streamReader = new StreamReader(responseStream);

                end_time = DateTime.Now;
                lastActionTime = Convert.ToInt64((end_time - unix_start_time).TotalSeconds);
                lastActionDelta = (Int64)(end_time - start_time).TotalMilliseconds;
                lastActionCommand = url;
                // Records only the bytes sent in this call, not the resumed part.
                lastActionLength = bytesUpload - offset;
                percentageValue = 100;
                fs.Close();
                rkApp.Close();
                rkApp = null;
                string reply = streamReader.ReadToEnd();
                streamReader.Close();
                webResponse.Close();
                return reply;
            }
            catch (WebException webEx)
            {
                debugLog("ERROR", "UploadBinaryFile Error!" + webEx.Message);
                if (fs != null)
                    fs.Close();
                return "";
            }
            catch (Exception ex)
            {
                debugLog("ERROR", "UploadBinaryFile Error!" + ex.Message);
                if (fs != null)
                    fs.Close();
                // The catch for non-web exceptions also sets progressValue to 100; the
                // WebException path above does not.
                progressValue = 100;
                return "";
            }
            finally
            {
                if (rkApp != null)
                    rkApp.Close();
            }
        }
        /// <summary>
        /// Publishes progress in the Percentage value of the settings key, and "" clears it.
        /// Transfers call this per chunk group, so each update opens and closes the key.
        /// </summary>
        private void setPercentage(string msg)
        {
            RegistryKey rkApp = Registry.CurrentUser.CreateSubKey("Software\\OBSAZA\\OmniStore\\LocalDrive");
            rkApp.SetValue("Percentage", msg);
            rkApp.Close();
            rkApp = null;
        }
        /// <summary>
        /// Posts the file as multipart/form-data: one part per querystring entry, then a file part
        /// named fileFormName with this instance's fileName as filename, then a trailing boundary.
        /// Returns the reply, or null on any exception or when originalFilePath disappears during
        /// the upload.
        /// </summary>
        public string UploadFileEx(string uploadfile, string url, string fileFormName, string contenttype, NameValueCollection querystring,CookieContainer cookies)
        {
            try
            {
                // Null or empty form names fall back to "file".
                if ((fileFormName == null) ||
                        (fileFormName.Length == 0))
                {
                    fileFormName = "file";
                }

                // Null or empty content types fall back to application/octet-stream.
                if ((contenttype == null) ||
                        (contenttype.Length == 0))
                {
                    contenttype = "application/octet-stream";
                }
                string postdata;
                postdata = "?";
                if (querystring != null)
                {
                    foreach (string key in querystring.Keys)
                    {
                        postdata += key + "=" + querystring.Get(key) + "&";
                    }
                }
                Uri uri = new Uri(url);
                // Ticks in hex give a boundary that differs from call to call.
                string boundary = "----------" + DateTime.Now.Ticks.ToString("x");
                // Create the web request  
                HttpWebRequest webRequest = (HttpWebRequest)WebRequest.Create(uri);
                // Uses the caller's cookie container instead of the hand-built cookie header of
                // the other request methods.
                webRequest.CookieContainer = cookies;
                webRequest.ContentType = "multipart/form-data; boundary=" + boundary;
                webRequest.Method = "POST";
                webRequest.Timeout = -1;

                //Proxy Setting
                string useProxy = "";
                string proxyUID = "";
                string proxyPassword = "";
                string proxyUrl = "";
                string proxyPort = "";
                string proxyDomain = "";
                string proxyValueName = "";

                RegistryKey rkApp = Registry.CurrentUser.CreateSubKey("Software\\OBSAZA\\OmniStore\\LocalDrive");
                try
                {
                    // The speed is parsed but this method does not throttle; a bad value only
                    // triggers the proxy fallback.
                    int uploadSpeed = Convert.ToInt32((string)rkApp.GetValue("UploadSpeedInKbps"));
                    useProxy = (string)rkApp.GetValue("UseProxy");
                    proxyUID = (string)rkApp.GetValue("ProxyUID");
                    proxyPassword = (string)rkApp.GetValue("ProxyPassword");
                    proxyUrl = (string)rkApp.GetValue("ProxyUrl");
                    proxyPort = (string)rkApp.GetValue("ProxyPort");
                }
                catch
                {
                    useProxy = "A";
                    proxyUID = "";
                    proxyPassword = "";
                    proxyUrl = "";
                    proxyPort = "";
                }

                if (useProxy == "Y")
                {
                    ServicePointManager.Expect100Continue = false;
                    proxyValueName = "http://" + proxyUrl + ":" + proxyPort + "/";
                    WebProxy wp = new WebProxy(proxyValueName);
                    if (proxyUID.Length > 0)
                    {
                        NetworkCredential nc1 = new NetworkCredential(proxyUID, proxyPassword);
                        if (proxyDomain.Length > 0) { nc1.Domain = proxyDomain; }
                        wp.Credentials = nc1;
                    }
                    webRequest.Proxy = wp;
                }
                else if (useProxy == "A")
                {
                    int setting = 0;
                    string value = "";
                    RegistryKey rkIntSetting = Registry.CurrentUser.CreateSubKey("Software\\Microsoft\\Windows\\CurrentVersion\\Internet Settings\\");
                    try
                    {
                        setting = (int)rkIntSetting.GetValue("ProxyEnable");
                        value = (string)rkIntSetting.GetValue("ProxyServer");
                        string[] tmp = value.Split(';');
                        for (int i = 0; i < tmp.Length; i++)
                        {
                            if (tmp[i].IndexOf("http=") >= 0)
                                value = tmp[i].Substring(tmp[i].IndexOf("http=") + 5);
                        }
                    }
                    catch
                    {
                        setting = 0;
                        value = "";
                    }
                    rkIntSetting.Close();

                    if (setting == 1)
                    {
                        ServicePointManager.Expect100Continue = false;
                        WebProxy wp = new WebProxy(value);
                        wp.Credentials = CredentialCache.DefaultNetworkCredentials;
                        webRequest.Proxy = wp;
                    }
                    else
                        webRequest.Proxy = null;
                }
                else
                    webRequest.Proxy = null;

                // Build up the post message header
                StringBuilder sb = new StringBuilder();
                // Each query entry becomes its own form part ahead of the file part.
                if (querystring != null)
                {
                    foreach (string key in querystring.Keys)
                    {
                        sb.Append("--");
                        sb.Append(boundary);
                        sb.Append("\r\n");
                        sb.Append("Content-Disposition: form-data; name=\"");
                        sb.Append(key);
                        sb.Append("\"");
                        sb.Append("\r\n\r\n");
                        sb.Append(querystring.Get(key));
                        sb.Append("\r\n");
                    }
                }
                sb.Append("--");
                sb.Append(boundary);
                sb.Append("\r\n");
                sb.Append("Content-Disposition: form-data; name=\"");
                sb.Append(fileFormName);
                sb.Append("\"; filename=\"");
                sb.Append(fileName);
                sb.Append("\"");
                sb.Append("\r\n");
                sb.Append("Content-Type: ");
                sb.Append(contenttype);
                sb.Append("\r\n");
                sb.Append("\r\n");

                string postHeader = sb.ToString();
                // The header is encoded as UTF-8, so a non-ASCII fileName adds more bytes than
                // characters.
                byte[] postHeaderBytes = Encoding.UTF8.GetBytes(postHeader);

                // Build the trailing boundary string as a byte array
                byte[] boundaryBytes = Encoding.ASCII.GetBytes("\r\n--" + boundary + "\r\n");
                FileStream fileStream = new FileStream(uploadfile, FileMode.Open, FileAccess.Read);

                // Set the content length property
                long length = postHeaderBytes.Length + fileStream.Length + boundaryBytes.Length;
                webRequest.ContentLength = length;

                long updatedBytes = 0;

                Stream requestStream = webRequest.GetRequestStream();

                // Write the post header
                requestStream.Write(postHeaderBytes, 0, postHeaderBytes.Length);

                // Write the file
                byte[] buffer = new byte[Math.Min(4096, (int)fileStream.Length)];

                int bytesRead = 0;
                long bytesUpload = 0;
                while ((bytesRead = fileStream.Read(buffer, 0, buffer.Length)) != 0)
                {
                    bytesUpload += bytesRead;
                    // The existence check runs after each 100 KB or more, as in UploadBinaryFile.
                    if (bytesUpload - updatedBytes > 102400)
                    {
                        updatedBytes = bytesUpload;
                        if (!System.IO.File.Exists(originalFilePath))
                        {
                            fileStream.Close();
                            rkApp.Close();
                            return null;
                        }
                    }
                    requestStream.Write(buffer, 0, bytesRead);
                }

                // Write the trailing boundary
                requestStream.Write(boundaryBytes, 0, boundaryBytes.Length);

                // The reply is read only after the trailing boundary is written.
                System.Net.WebResponse webResponse = webRequest.GetResponse();

                Stream responseStream = webResponse.GetResponseStream();
                StreamReader streamReader = new StreamReader(responseStream);

                fileStream.Close();
                rkApp.Close();
                rkApp = null;
                string reply = streamReader.ReadToEnd();
                streamReader.Close();
                webResponse.Close();
                return reply;
            }
            catch
            {
                progressValue = 100;
                return null;
            }
        }
        /// <summary>
        /// Joins type and message with a colon, giving for example "INFO:init ok".
        /// </summary>
        private void debugLog(string type, string strLog)
        {
            log.writeLog(type + ":" + strLog);

        }
        /// <summary>
        /// Full download of downloadFileID into downloadPath. The offset is always 0 and the etag
        /// suffix is empty, so an existing file at that path is replaced. A failed download
        /// leaves no file at that path.
        /// </summary>
        public void downloadFile()
        {
            // Without a token it only clears the progress value and returns.
            if (tokenString == "")
            {
                setPercentage("");
                return;
            }

            if (etagString == "")
                etagString = "system.new";

            string remoteFilename;

            string tmpEtag = "";
            Int64 offset = 0;
            XmlDocument xmlDoc = new XmlDocument();
            try
            {
                // The token sits in the URL path here, not in a tk parameter.
                remoteFilename = webRelayURL + "/webrelay/directdownload/" + tokenString + "/?fi=" + downloadFileID + tmpEtag;
                // A negative result is an error code (-888 for web errors, -999 for others), and
                // the partial file is deleted.
                if (downloadFileFromWeb(remoteFilename, downloadPath, downloadPath, offset) < 0)
                    File.Delete(downloadPath);
                else
                    debugLog("INFO", "download file ok!:" + downloadPath);
                setPercentage("");
            }
            catch (Exception)
            {
                debugLog("ERROR", "downloadFile: Unexpected Error.");
                setPercentage("");
            }
        }
        /// <summary>
        /// Streams remoteFilename into localFilename and returns offset plus the bytes read, or
        /// -888 on a WebException and -999 on any other exception. Offset 0 creates or truncates
        /// the file. Any other offset appends, and no range is requested from the server.
        /// </summary>
        public Int64 downloadFileFromWeb(string remoteFilename, string localFilename, string originalFilename, Int64 offset)
        {
            const int bufferSize = 1024;
            DateTime start_time;
            DateTime end_time;
            Int64 downloadLength = offset;
            Stream remoteStream = null;
            Stream localStream = null;
            WebResponse response = null;

            try
            {
                HttpWebRequest request = (HttpWebRequest)WebRequest.Create(remoteFilename);

                // The full cookie with the a, t, d and l fields goes out only when the previous
                // request was also a direct download; otherwise those fields are left out.
                if (lastActionCommand.Contains("/webrelay/directdownload"))
                    request.Headers.Add("Cookie", "Cookie=OMNISTORE_VER=1_0;a=" + lastActionCommand + ";t=" + lastActionTime + ";d=" + lastActionDelta + ";l=" + lastActionLength + ";c=0;v=" + versionString + ";BRIVETIX_MANU=" + stringManufacturer + ";BRIVETIX_PROD=" + stringProductName + ";OS_VER=" + Convert.ToString(Environment.OSVersion.Version.Major) + " " + Convert.ToString(Environment.OSVersion.Version.Minor) + ";sid=" + sid);
                else
                    request.Headers.Add("Cookie", "Cookie=OMNISTORE_VER=1_0;c=0;v=" + versionString + ";BRIVETIX_MANU=" + stringManufacturer + ";BRIVETIX_PROD=" + stringProductName + ";OS_VER=" + Convert.ToString(Environment.OSVersion.Version.Major) + " " + Convert.ToString(Environment.OSVersion.Version.Minor) + ";sid=" + sid);

                // Proxy setting

                string useProxy = "";
                string proxyUID = "";
                string proxyPassword = "";
                string proxyUrl = "";
                string proxyPort = "";
                string proxyDomain = "";
                string proxyValueName = "";

                RegistryKey rkApp = Registry.CurrentUser.CreateSubKey("Software\\OBSAZA\\OmniStore\\LocalDrive");
                try
                {
                    // The speed is parsed but not used for downloads.
                    int uploadSpeed = Convert.ToInt32((string)rkApp.GetValue("UploadSpeedInKbps"));
                    useProxy = (string)rkApp.GetValue("UseProxy");
                    proxyUID = (string)rkApp.GetValue("ProxyUID");
                    proxyPassword = (string)rkApp.GetValue("ProxyPassword");
                    proxyUrl = (string)rkApp.GetValue("ProxyUrl");
                    proxyPort = (string)rkApp.GetValue("ProxyPort");
                }
                catch (Exception)
                {
                    // The fallback here is "N", no proxy, unlike the "A" fallback of the upload
                    // methods.
                    useProxy = "N";
                    proxyUID = "";
                    proxyPassword = "";
                    proxyUrl = "";
                    proxyPort = "";
                }

                if (useProxy == "Y")
                {
                    ServicePointManager.Expect100Continue = false;
                    proxyValueName = "http://" + proxyUrl + ":" + proxyPort + "/";
                    WebProxy wp = new WebProxy(proxyValueName);
                    if (proxyUID.Length > 0)
                    {
                        NetworkCredential nc1 = new NetworkCredential(proxyUID, proxyPassword);
                        if (proxyDomain.Length > 0) { nc1.Domain = proxyDomain; }
                        wp.Credentials = nc1;
                    }
                    request.Proxy = wp;
                }
                else if (useProxy == "A")
                {
                    int setting = 0;
                    string value = "";
                    RegistryKey rkIntSetting = Registry.CurrentUser.CreateSubKey("Software\\Microsoft\\Windows\\CurrentVersion\\Internet Settings\\");
                    try
                    {
                        setting = (int)rkIntSetting.GetValue("ProxyEnable");
                        value = (string)rkIntSetting.GetValue("ProxyServer");
                        string[] tmp = value.Split(';');
                        for (int i = 0; i < tmp.Length; i++)
                        {
                            if (tmp[i].IndexOf("http=") >= 0)
                                value = tmp[i].Substring(tmp[i].IndexOf("http=") + 5);
                        }
                    }
                    catch (Exception)
                    {
                        setting = 0;
                        value = "";
                    }
                    rkIntSetting.Close();

                    if (setting == 1)
                    {
                        ServicePointManager.Expect100Continue = false;
                        WebProxy wp = new WebProxy(value);
                        wp.Credentials = CredentialCache.DefaultNetworkCredentials;
                        request.Proxy = wp;
                    }
                    else
                        request.Proxy = null;
                }
                else
                    request.Proxy = null;

                // Sends a fixed User-Agent string with every download.
                request.UserAgent = "Mozilla 5.0";

                start_time = DateTime.Now;

                if (request != null)
                {
                    response = request.GetResponse();
                    // ContentLength is -1 when the server sends none, and the percentage then
                    // stays 0.
                    Int64 fileSize = response.ContentLength;
                    if (response != null)
                    {
                        remoteStream = response.GetResponseStream();
                        // File.Create truncates an existing file; FileMode.Append adds to its end.
                        if (offset == 0)
                            localStream = File.Create(localFilename);
                        else
                            localStream = new FileStream(localFilename, FileMode.Append);

                        byte[] byteBuffer = new byte[bufferSize];

                        int readBytes;
                        do
                        {
                            // The loop stops after a read returns 0, so progress is published once
                            // per 1 KB block and once more at the end.
                            readBytes = remoteStream.Read(byteBuffer, 0, byteBuffer.Length);
                            localStream.Write(byteBuffer, 0, readBytes);

                            downloadLength += readBytes;

                            int percentageValue = 0;

                            if (fileSize > 0)
                                percentageValue = Convert.ToInt32(downloadLength * 100 / fileSize);

                            setPercentage(Convert.ToString(percentageValue));
                        } while (readBytes > 0);
                    }

                    end_time = DateTime.Now;
                    lastActionTime = Convert.ToInt64((end_time - unix_start_time).TotalSeconds);
                    lastActionDelta = (Int64)(end_time - start_time).TotalMilliseconds;
                    lastActionCommand = remoteFilename;
                    // Records the total length, offset included, unlike the per-call count of
                    // UploadBinaryFile.
                    lastActionLength = downloadLength;
                }

                if (response != null)
                    response.Close();
                if (remoteStream != null)
                    remoteStream.Close();
                if (localStream != null)
                    localStream.Close();
                rkApp.Close();
                rkApp = null;
                return downloadLength;
            }
            catch (WebException webEx)
            {
                debugLog("ERROR", "downloadFileFromWeb web error, message = " + webEx.Message + ", stack trace = " + webEx.StackTrace);
                if (response != null)
                    response.Close();
                if (remoteStream != null)
                    remoteStream.Close();
                if (localStream != null)
                    localStream.Close();
                // Streams are closed before returning the code, so downloadFile can delete the
                // partial file.
                return -888;
            }
            catch (Exception ex)
            {
                debugLog("ERROR", "downloadFileFromWeb error, message = " + ex.Message + ", stack trace = " + ex.StackTrace);
                if (response != null)
                    response.Close();
                if (remoteStream != null)
                    remoteStream.Close();
                if (localStream != null)
                    localStream.Close();
                return -999;
            }
        }
        /// <summary>
        /// Certificate policy that accepts a server certificate only when the framework reports no
        /// problem.
        /// </summary>
        internal class TrustAllCertificatePolicy : System.Net.ICertificatePolicy
        {
            public TrustAllCertificatePolicy() { }
            public bool CheckValidationResult(ServicePoint sp,
               System.Security.Cryptography.X509Certificates.X509Certificate cert,
                WebRequest req, int problem)
            {
                // problem 0 means no validation error; any other code rejects the certificate.
                return problem == 0;
            }
        }
    }
}
