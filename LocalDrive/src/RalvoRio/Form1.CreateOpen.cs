/*
 * Serves the CallbackFS callbacks that create folders and files, resize files, test whether a
 * folder is empty and open files on a drive whose contents live behind a remote relay service.
 * Helpers look up the team folder id and find or create a folder by name. Requests are XML strings
 * sent through postData to endpoints under infoRelayURL. The scrip in each response replaces
 * etagString, which the next request sends back, and status 2 is treated as a token failure.
 * itemList caches itemStorage entries keyed by lower-cased path. When applicationType is "2",
 * files map to local paths read from a SQL table, and CreateFile handles for them reach CallbackFS
 * as FileStreamContext objects through UserContext.
 */
using System;
using System.Collections.Specialized;
using System.Text;
using System.Windows.Forms;
using System.IO;
using System.Runtime.InteropServices;
using System.Data.SqlClient;
using System.Xml;
using System.Security.Cryptography;
using Microsoft.Win32.SafeHandles;


using CallbackFS;
using System.ComponentModel;

using RalvoRio.Obsaza.Utility;

namespace RalvoRio
{
    public partial class Form1 : Form
    {
        /// <summary>
        /// Returns the team folder id, or an empty string when none can be found. A non-empty
        /// TeamFolderID is returned without any request; otherwise a listacls request goes to the
        /// relay and the first entry's entryid is taken from the reply.
        /// </summary>
        private string getTeamFolderID()
        {
            try
            {
                if (!String.IsNullOrEmpty(TeamFolderID))
                {
                    return TeamFolderID;
                }

                // The relay is sent the placeholder system.new as the scrip until some response
                // has supplied a real one; getCurrentFolderID, CbFsCreateFile and
                // CbFsIsDirectoryEmpty apply the same default.
                if (etagString == "")
                {
                    etagString = "system.new";
                }
                string mXML, responseXML;
                string teamFolderID = "";

                System.Xml.XmlDocument xDoc = new System.Xml.XmlDocument();

                // The request carries the token, the user id and the fixed clientset value circle.
                // None of the values are XML-escaped; they are joined in as they stand.
                mXML = "<listacls><token>" + tokenString + "</token><userid>" + userID + "</userid><clientset>circle</clientset></listacls>";

                // The token is masked before logging, so even at stringDebug above 0 the log shows
                // *** in its place.
                if (stringDebug > 0)
                    log.writeLog("listacls: mXML=" + mXML.Replace("<token>" + tokenString + "</token>", "<token>***</token>"));
                responseXML = postData(infoRelayURL + "/groupawareentry/listacls/", mXML);

                if (stringDebug > 0)
                    log.writeLog("listacls: responseXML=" + responseXML);
                // Success is found by a plain substring search for status 0, not by parsing, so a
                // reply without that exact text leaves teamFolderID empty.
                if (-1 != responseXML.IndexOf("<status>0</status>"))
                {
                    xDoc.LoadXml(responseXML);
                    XmlNodeList nodeList = xDoc.SelectNodes("listacls");
                    // Only the first entry element is used. Any other entries in the reply are
                    // ignored.
                    XmlNodeList xTeamList = nodeList.Item(0).SelectNodes("entry");

                    // If the reply holds no entry or no entryid, Item(0) returns null and the
                    // dereference throws; the catch below turns that into an empty result.
                    teamFolderID = xTeamList.Item(0).SelectNodes("entryid").Item(0).InnerText;
                }

                return teamFolderID;
            }
            catch
            {
                // Every failure, whether network, XML or missing node, gives the same empty
                // string, so callers cannot tell why no team folder id was found.
                return "";
            }
        }

        /// <summary>
        /// Finds the id of the folder named currentFolderName under parentFolderID, creating it
        /// when the relay reports no folder by that name. It returns an empty string on a token
        /// failure. Exceptions from bad replies are not caught here and reach the caller.
        /// </summary>
        private string getCurrentFolderID(string currentFolderName, string parentFolderID, bool inProcess, bool isgroupaware)
        {
            // Callers that pass inProcess true must already hold a usable token, because no
            // requestToken is done for them.
            if (!inProcess)
            {
                requestToken();
            }
            if (etagString == "")
            {
                etagString = "system.new";
            }
            string mXML, responseXML;
            string currentFolderID;

            System.Xml.XmlDocument xDoc = new System.Xml.XmlDocument();

            // The folder name is Base64-encoded through SimpleBase64 before it is sent, and the
            // search is limited to the type system.folder.
            mXML = "<propfind><token>" + tokenString + "</token><scrip>" + etagString + "</scrip><userid>" + userID + "</userid><parent>" + parentFolderID + "</parent><find>" + SimpleBase64.Encode(currentFolderName) + "</find><type>system.folder</type></propfind>";
            log.writeLog("compose xml ok " + mXML.Replace("<token>" + tokenString + "</token>", "<token>***</token>"));
            responseXML = postData(infoRelayURL + "/find/propfind/", mXML);
            log.writeLog("http Post ok " + responseXML);
            // On status 2 both tokenString and etagString are cleared. The next request then
            // starts again from system.new, and the caller gets an empty id.
            if (-1 != responseXML.IndexOf("<status>2</status>"))
            {
                tokenString = "";
                etagString = "";
                xDoc = null;
                return "";
            }
            xDoc.LoadXml(responseXML);
            XmlNodeList nodeList = xDoc.SelectNodes("propfind");
            // The scrip from this reply must be stored before the create request below is built,
            // because that request sends it back.
            etagString = nodeList.Item(0).SelectNodes("scrip").Item(0).InnerText;
            string currentFolderType = nodeList.Item(0).SelectNodes("type").Item(0).InnerText;

            // Seconds since unix_start_time, as text. For example, 90.4 seconds converts to the
            // UInt32 90 and gives "90". The same value is used for all three attribute times of a
            // new folder.
            string tmpStr = System.Convert.ToString(System.Convert.ToUInt32((DateTime.Now.ToUniversalTime() - unix_start_time).TotalSeconds));

            // Any reply type other than system.folder is taken to mean the folder does not exist
            // yet, and it is created under parentFolderID.
            if (currentFolderType == "system.folder")
            {
                currentFolderID = nodeList.Item(0).SelectNodes("id").Item(0).InnerText;
            }
            else
            {
                // Create new folder
                if (isgroupaware)
                {
                    // 團隊共享資料夾，isgroupaware tag 要帶「1」
                    mXML = "<create><token>" + tokenString + "</token><scrip>" + etagString + "</scrip><userid>" + userID + "</userid><parent>" + parentFolderID + "</parent><display>" + SimpleBase64.Encode(currentFolderName) + "</display><isencrypted>0</isencrypted><issharing>0</issharing><attribute><creationtime>" +
                                    tmpStr + "</creationtime><lastaccesstime>" + tmpStr + "</lastaccesstime><lastwritetime>" + tmpStr + "</lastwritetime></attribute><isgroupaware>1</isgroupaware></create>";
                }
                else
                {
                    // The new folder is sent as not encrypted and not shared. Only the group-aware
                    // variant above adds the isgroupaware element.
                    mXML = "<create><token>" + tokenString + "</token><scrip>" + etagString + "</scrip><userid>" + userID + "</userid><parent>" + parentFolderID + "</parent><display>" + SimpleBase64.Encode(currentFolderName) + "</display><isencrypted>0</isencrypted><issharing>0</issharing><attribute><creationtime>" +
                                    tmpStr + "</creationtime><lastaccesstime>" + tmpStr + "</lastaccesstime><lastwritetime>" + tmpStr + "</lastwritetime></attribute></create>";
                }

                // The create reply is handled like the propfind reply: status 2 clears the token
                // and scrip and gives an empty id.
                responseXML = postData(infoRelayURL + "/folder/create/", mXML);
                if (-1 != responseXML.IndexOf("<status>2</status>"))
                {
                    tokenString = "";
                    etagString = "";
                    xDoc = null;
                    return "";
                }
                // The create reply supplies both the next scrip and the id of the new folder,
                // which is returned to the caller.
                xDoc.LoadXml(responseXML);
                nodeList = xDoc.SelectNodes("create");
                etagString = nodeList.Item(0).SelectNodes("scrip").Item(0).InnerText;

                currentFolderID = nodeList.Item(0).SelectNodes("id").Item(0).InnerText;
            }
            return currentFolderID;
        }

        // Helper function to return the path to a file from its name.
        // In this sample the path to the file is obtained as a simple concatenation of the operation directory ('root') and the filename.
        private string GetPath(string filename)
        {
            // No separator is added, so filename must bring its own leading backslash. For
            // example, a root_ of D:\data plus \a.txt gives D:\data\a.txt.
            string path = root_ + filename;
            // Every call is also echoed to standard error.
            Console.Error.WriteLine("GetPath : {0}", path);
            return path;
        }

        // Whenever CallbackFS needs to create a new file this event is fired with the proper name of the new file/directory to create.
        // we need to create the file/directory with that name and then provide CallbackFS a handle to it.
        // In our case we are using the Win32 CreateFile to do so.
        public void CbFsCreateFile(System.Object sender, string directory,
            uint DesiredAccess,
            uint FileAttributes,
            uint ShareMode,
            CbFsFileInfo FileInfo,
            CbFsHandleInfo HandleInfo)
        {
            // The Start line is logged only at stringDebug 4 or higher, while the folder steps
            // below log at stringDebug 1 or higher.
            if (stringDebug > 3)
            {
                log.writeLog("CbFsCreateFile Start:" + directory);
            }
            // A set FILE_WRITE_EA bit in FileAttributes routes the request to the folder branch.
            // Every other request is handled as a file.
            if ((FILE_WRITE_EA & FileAttributes) != 0)
            {
                if (stringDebug > 3)
                {
                    log.writeLog("CbFsCreateFile is directory");
                }
                try
                {

                    if (stringDebug > 0) log.writeLog("CreateDirectory :" + directory);
                    string key;
                    string folderDisplay;
                    string currname;
                    int lastIndex = 0;
                    // The path is split at its last backslash into the parent key and the new
                    // folder's display name.
                    lastIndex = directory.LastIndexOf("\\");

                    // get parent folder
                    currname = directory;
                    // Examples: \A\B gives key \A and name B; \A gives key \ and name A; \A\ gives
                    // key \A\ and an empty name; \ gives key \ and an empty name.
                    if (lastIndex == (currname.Length - 1))
                    {
                        if (lastIndex == 0)
                        {
                            key = "\\";
                        }
                        else
                        {
                            key = currname.Substring(0, currname.Length - 1) + "\\";
                        }
                        folderDisplay = "";
                    }
                    else if (lastIndex == 0)
                    {
                        key = "\\";
                        folderDisplay = currname.Substring(1, currname.Length - 1);
                    }
                    else
                    {

                        key = currname.Substring(0, lastIndex);
                        folderDisplay = currname.Substring(lastIndex + 1, currname.Length - lastIndex - 1);
                    }

                    if (stringDebug > 0) log.writeLog("get key :" + key);
                    if (stringDebug > 0) log.writeLog("get folderDisplay :" + folderDisplay);


                    // A folder already cached under this path is treated as existing, and no
                    // request is sent. A repeated create of the same path therefore does nothing.
                    itemStorage foldItem = (itemStorage)itemList[directory.ToLower()];
                    if (foldItem != null)
                    {
                        return;
                    }


                    // The parent is looked up first as written and then, if not found, without its
                    // trailing backslash, so both forms of a folder key are accepted.
                    foldItem = (itemStorage)itemList[key.ToLower()];
                    if (foldItem == null)
                    {
                        if (key.EndsWith("\\"))
                        {
                            foldItem = (itemStorage)itemList[key.ToLower().Substring(0, key.Length - 1)];
                        }
                    }
                    if (stringDebug > 0) log.writeLog("get parent folder ID :" + foldItem.id);

                    // The three times are read one after another, so they can differ by a second
                    // when a second boundary falls between the reads.
                    string tmpStr = System.Convert.ToString(System.Convert.ToUInt32((System.DateTime.Now.ToUniversalTime() - unix_start_time).TotalSeconds));
                    string tmpStr2 = System.Convert.ToString(System.Convert.ToUInt32((System.DateTime.Now.ToUniversalTime() - unix_start_time).TotalSeconds));
                    string tmpStr3 = System.Convert.ToString(System.Convert.ToUInt32((System.DateTime.Now.ToUniversalTime() - unix_start_time).TotalSeconds));
                    string attribStr = "<creationtime>" +
                                                tmpStr + "</creationtime><lastaccesstime>" + tmpStr2 + "</lastaccesstime><lastwritetime>" + tmpStr3 + "</lastwritetime>";
                    if (etagString == "")
                    {
                        etagString = "system.new";
                    }
                    string mXML, responseXML;

                    System.Xml.XmlDocument xDoc = new System.Xml.XmlDocument();

                    // Create new folder
                    if (foldItem.isgroupaware)
                    {
                        // 團隊共享資料夾，isgroupaware tag 要帶「1」
                        mXML = "<create><token>" + tokenString + "</token><scrip>" + etagString + "</scrip><userid>" + userID + "</userid><parent>" + foldItem.id + "</parent><display>" + SimpleBase64.Encode(folderDisplay) + "</display><isencrypted>" + foldItem.isEncrypted + "</isencrypted><attribute>" +
                                        attribStr + "</attribute><isgroupaware>1</isgroupaware></create>";
                    }
                    else
                    {
                        // The new folder takes its isencrypted value from the parent entry. The
                        // group-aware variant above differs only by its extra isgroupaware
                        // element.
                        mXML = "<create><token>" + tokenString + "</token><scrip>" + etagString + "</scrip><userid>" + userID + "</userid><parent>" + foldItem.id + "</parent><display>" + SimpleBase64.Encode(folderDisplay) + "</display><isencrypted>" + foldItem.isEncrypted + "</isencrypted><attribute>" +
                                        attribStr + "</attribute></create>";
                    }
                    // Only status 2 and status 999 are checked before the reply is parsed. Any
                    // other reply shape surfaces as an exception from LoadXml or from a missing
                    // node.
                    responseXML = postData(infoRelayURL + "/folder/create/", mXML);
                    // Status 2 clears the token and scrip, and the next request from these methods
                    // falls back to system.new.
                    if (-1 != responseXML.IndexOf("<status>2</status>"))
                    {
                        tokenString = "";
                        etagString = "";
                    }
                    // Status 999 fails the create without caching anything.
                    if (-1 != responseXML.IndexOf("<status>999</status>"))
                    {
                        if (stringDebug > 0) log.writeLog("OnCreateDirectory http return error :" + responseXML);
                        throw new IOException("Could not create folder.");
                    }
                    // The scrip in the create reply becomes the new etagString, and the id is the
                    // id of the folder just created.
                    xDoc.LoadXml(responseXML);
                    XmlNodeList nodeList = xDoc.SelectNodes("create");
                    etagString = nodeList.Item(0).SelectNodes("scrip").Item(0).InnerText;
                    string currentFolderID;
                    currentFolderID = nodeList.Item(0).SelectNodes("id").Item(0).InnerText;
                    // The cached entry records the new id, the parent's id and encryption flag,
                    // the type FOLDER and the current time in seconds since unix_start_time.
                    itemStorage tempItem = new itemStorage();
                    tempItem.id = currentFolderID;
                    tempItem.isEncrypted = foldItem.isEncrypted;
                    tempItem.type = "FOLDER";
                    tempItem.parentFolderid = foldItem.id;
                    tempItem.lastAccessTime = System.Convert.ToUInt32((DateTime.Now.ToUniversalTime() - unix_start_time).TotalSeconds);
                    if (stringDebug > 0) log.writeLog("new folder id :" + tempItem.id);
                    if (stringDebug > 0) log.writeLog("new folder key :" + directory);
                    // The lookup near the top already returned for a cached path, so this
                    // lower-cased key has no entry yet at this point.
                    itemList.Add(directory.ToLower(), tempItem);


                    if (stringDebug > 0) log.writeLog("on create end");

                    string parentKey;
                    // Path.GetDirectoryName is used again to find the parent, with forward slashes
                    // turned into backslashes. For example, \A\B gives \A and \A gives \.
                    parentKey = Path.GetDirectoryName(directory).Replace('/', '\\');
                    foldItem = (itemStorage)itemList[parentKey.ToLower()];
                    if (foldItem == null)
                    {
                        if (parentKey.EndsWith("\\"))
                        {
                            foldItem = (itemStorage)itemList[parentKey.ToLower().Substring(0, parentKey.Length - 1)];
                        }
                    }
                    // A zero lastFolderBrowseTime makes the parent's cached browse look expired,
                    // so the next CbFsIsDirectoryEmpty on it asks the relay again and sees the new
                    // folder.
                    foldItem.lastFolderBrowseTime = 0;
                }
                catch (Exception ex)
                {
                    // Errors are logged and passed on, so CallbackFS sees the create fail.
                    if (stringDebug > 0) log.writeLog("CreateFolder error: " + ex.Message + "\n" + ex.StackTrace);
                    throw;
                }

            }
            else
            {
                if (stringDebug > 3)
                {
                    log.writeLog("CbFsCreateFile is file");
                }
                try
                {
                    // A file that is already cached skips the whole create branch, so opening an
                    // existing path through create changes nothing.
                    itemStorage foldItem = (itemStorage)itemList[directory.ToLower()];
                    if (stringDebug > 3)
                    {
                        log.writeLog("CbFsCreateFile tempItem:" + foldItem);
                    }
                    if (foldItem == null)
                    {
                        if (stringDebug > 3)
                        {
                            log.writeLog("CbFsCreateFile file 1");
                        }
                        // The cookie container and form collection are built even when no upload
                        // follows. They are only used when applicationType is "2".
                        itemStorage tempItem = new itemStorage();
                        System.Net.CookieContainer cookies = new System.Net.CookieContainer();
                        NameValueCollection nvc = new NameValueCollection();

                        string parentKey;
                        // The parent key is the lower-cased directory part of the path. Without a
                        // cached parent the callback returns quietly and nothing is created.
                        parentKey = Path.GetDirectoryName(directory).Replace('/', '\\');
                        itemStorage parentItem = (itemStorage)itemList[parentKey.ToLower()];
                        if (parentItem == null) return;

                        string parentFolderID = parentItem.id;
                        tempItem.parentFolderid = parentItem.id;

                        // The form fields for the upload carry the parent folder id, the bare file
                        // name, an empty value, a fresh GUID and the placeholder system.new.
                        nvc.Add("pa", parentFolderID);
                        nvc.Add("d", Path.GetFileName(directory));
                        nvc.Add("u", "");
                        nvc.Add("pr", Guid.NewGuid().ToString());
                        nvc.Add("fi", "system.new");

                        string localFile;
                        // The new remote file is created by uploading programPath\0.txt under the
                        // requested file name.
                        localFile = "0.txt";

                        if (stringDebug > 3)
                        {
                            log.writeLog("CbFsCreateFile file 2");
                        }
                        tempItem.size = 0;
                        tempItem.type = "FILE";
                        System.Xml.XmlDocument resultXML = new System.Xml.XmlDocument();
                        // The entry is cached first with the placeholder id system.new, size 0 and
                        // type FILE. CbFsSetAllocationSize treats that id as a file with nothing
                        // to download.
                        tempItem.id = "system.new";

                        // Insert or replace: an existing entry under the same lower-cased key is
                        // removed before the new one is added.
                        if (!itemList.Contains(directory.ToLower()))
                        {
                            itemList.Add(directory.ToLower(), tempItem);
                        }
                        else
                        {
                            itemList.Remove(directory.ToLower());
                            itemList.Add(directory.ToLower(), tempItem);
                        }

                        // The parent's browse cache is marked stale, so the next emptiness check
                        // asks the relay again.
                        parentItem.lastFolderBrowseTime = 0;

                        if (stringDebug > 3)
                        {
                            log.writeLog("CbFsCreateFile file 3");
                        }
                        // Only applicationType "2" uploads the file and opens a local stream for
                        // it. For other types the cached placeholder entry is the whole result.
                        if ("2" == applicationType)
                        {
                            if (stringDebug > 3)
                            {
                                log.writeLog("CbFsCreateFile file 4");
                            }
                            // The token is part of the upload URL, which is why a retry after
                            // requestToken rebuilds the URL from the new tokenString.
                            string resultString = UploadFileEx(programPath + "\\" + localFile, webRelayURL + "/webrelay/directupload/" + tokenString + "/",
                                                                    "", Path.GetFileName(directory), "", nvc, cookies, true);
                            // A null result counts as a failed upload. It is retried once after a
                            // one-second pause and a token refresh. If it is null again, LoadXml
                            // throws, the catch below logs it and passes it on, and the entry
                            // keeps the id system.new.
                            if (resultString == null)
                            {
                                System.Threading.Thread.Sleep(1000);
                                requestToken();
                                resultString = UploadFileEx(programPath + "\\" + localFile, webRelayURL + "/webrelay/directupload/" + tokenString + "/",
                                                                    "", Path.GetFileName(directory), "", nvc, cookies, true);
                            }
                            tempItem.size = 0;
                            tempItem.type = "FILE";

                            if (stringDebug > 3)
                            {
                                log.writeLog("CbFsCreateFile file 5");
                            }
                            resultXML = new System.Xml.XmlDocument();
                            // The upload reply is read as XML, and the fileid under directupload
                            // replaces the system.new placeholder in the same cached entry object.
                            resultXML.LoadXml(resultString);
                            XmlNodeList nodeList = resultXML.SelectNodes("directupload");

                            string fileid = nodeList.Item(0).SelectNodes("fileid").Item(0).InnerText;
                            tempItem.id = fileid;

                            // The same object is added again under the same key, so the cached
                            // entry ends up holding the real file id.
                            if (!itemList.Contains(directory.ToLower()))
                            {
                                itemList.Add(directory.ToLower(), tempItem);
                            }
                            else
                            {
                                itemList.Remove(directory.ToLower());
                                itemList.Add(directory.ToLower(), tempItem);
                            }

                            parentItem.lastFolderBrowseTime = 0;

                            if (stringDebug > 3)
                            {
                                log.writeLog("CbFsCreateFile file 6");
                            }
                            // The file id is passed as a parameter, not joined into the SQL text.
                            string sqlStr = "select Location1 from UserFileTable WHERE FileId = @FileId";
                            log.writeLog("sqlstr : " + sqlStr);
                            SqlCommand sqlquery;
                            SqlDataReader queryResult;
                            try
                            {
                                // Any failure of the first query, such as a dropped connection,
                                // closes conn and replaces it with a new connection built from the
                                // OmniStoreReopen connection string in the executable's
                                // configuration. The query is then run once more, and a second
                                // failure is not caught here.
                                sqlquery = new System.Data.SqlClient.SqlCommand(sqlStr, conn);
                                sqlquery.Parameters.AddWithValue("@FileId", fileid);
                                queryResult = sqlquery.ExecuteReader();
                            }
                            catch
                            {
                                conn.Close();
                                conn = new System.Data.SqlClient.SqlConnection(System.Configuration.ConfigurationManager.OpenExeConfiguration(typeof(Form1).Assembly.Location).ConnectionStrings.ConnectionStrings["OmniStoreReopen"].ConnectionString);
                                conn.Open();
                                log.writeLog("reopen db");
                                sqlquery = new System.Data.SqlClient.SqlCommand(sqlStr, conn);
                                sqlquery.Parameters.AddWithValue("@FileId", fileid);
                                queryResult = sqlquery.ExecuteReader();
                            }
                            if (stringDebug > 3)
                            {
                                log.writeLog("CbFsCreateFile file 7");
                            }
                            string locationPath = "";
                            // When several rows match, the last one's Location1 wins. With no row,
                            // locationPath stays empty and ends up as locationPathPrefix alone.
                            while (queryResult.Read())
                            {
                                locationPath = queryResult["Location1"].ToString();
                            }
                            // The loopback UNC prefix is stripped and an administrative share
                            // marker becomes a drive colon. For example, D$\files\a.bin after that
                            // prefix turns into D:\files\a.bin, and locationPathPrefix is then put
                            // in front.
                            locationPath = locationPath.Replace("\\\\127.0.0.1\\", "");
                            locationPath = locationPath.Replace("$\\", ":\\");
                            locationPath = locationPathPrefix + locationPath;
                            log.writeLog("locationPath = " + locationPath);
                            // The reader is closed before the local file is opened, so conn is
                            // free for the next query.
                            queryResult.Close();
                            queryResult = null;
                            sqlquery = null;

                            if (stringDebug > 3)
                            {
                                log.writeLog("CbFsCreateFile file 8");
                            }
                            SafeFileHandle shFileHandle;
                            shFileHandle = null;

                            // The FileStreamContext wraps the local stream that later CallbackFS
                            // calls reach through FileInfo.UserContext.
                            var fsc = new FileStreamContext();
                            if ((FILE_WRITE_EA & FileAttributes) != 0)
                            {
                                System.IO.Directory.CreateDirectory(locationPath);
                                shFileHandle = CreateFile(locationPath, 
                                    0x00120189,
                                    FileShare.Read | FileShare.Write | FileShare.Delete,
                                    IntPtr.Zero,
                                    FileMode.Open,
                                    FILE_FLAG_BACKUP_SEMANTICS,
                                    IntPtr.Zero);
                            }
                            else
                            {
                                // The local file is opened or created with the caller's
                                // FileAttributes and full sharing. If that handle is invalid, a
                                // second CreateFile with the other access mask is tried.
                                shFileHandle = CreateFile(locationPath,
                                    0x0012019F,
                                    FileShare.Read | FileShare.Write | FileShare.Delete,
                                    IntPtr.Zero,
                                    FileMode.OpenOrCreate,
                                    FileAttributes,
                                    IntPtr.Zero);
                                if (shFileHandle.IsInvalid)
                                {
                                    shFileHandle = CreateFile(locationPath,
                                    0x00120189,
                                    FileShare.Read | FileShare.Write | FileShare.Delete,
                                    IntPtr.Zero,
                                    FileMode.OpenOrCreate,
                                    FileAttributes,
                                    IntPtr.Zero);
                                }
                            }
                            if (stringDebug > 3)
                            {
                                log.writeLog("CbFsCreateFile file 9");
                            }

                            // The IOException carries the last Win32 error. The outer catch logs
                            // it and passes it on.
                            if (shFileHandle.IsInvalid)
                                throw new IOException("Could not open file stream.", new Win32Exception());

                            // The FileStream takes over the Win32 handle, so closing the stream
                            // also closes the handle.
                            fsc.hStream = new FileStream(shFileHandle, FileAccess.ReadWrite);
                            // The counter starts at one for this create, and CbFsOpenFile raises
                            // it when it finds this context already attached.
                            fsc.IncrementCounter();
                            // The GCHandle keeps fsc reachable while CallbackFS holds only the
                            // IntPtr, and CbFsOpenFile turns that IntPtr back into the same object
                            // with GCHandle.FromIntPtr.
                            FileInfo.UserContext = GCHandle.ToIntPtr(GCHandle.Alloc(fsc));


                        }

                        if (stringDebug > 3)
                        {
                            log.writeLog("CbFsCreateFile file 10");
                        }

                        // Reached both when an upload and open succeed and when applicationType is
                        // not "2". In the latter case only the cached placeholder entry exists.
                        return;

                    }

                }
                catch (Exception ex)
                {
                    // Errors are logged and passed on, so CallbackFS sees the create fail.
                    if (stringDebug > 0) log.writeLog("CreateFile error: " + ex.Message + "\n" + ex.StackTrace);
                    throw;
                }
            }
        }


        // In CallbackFS, whenever a file is changed in size (either via SetEndOfFile, SetAllocationSize or write)
        // this event is fired to allow the user modify the real (operating system) file to match the new size.
        private void CbFsSetAllocationSize(System.Object sender, CbFsFileInfo FileInfo, Int64 AllocationSize)
        {

            // For applicationType "2" the size is not applied to any file. Only the random-write
            // temporary folder is cleared out and recreated.
            if (applicationType == "2")
            {
                // random write
                try
                {
                    // The whole folder is deleted, recursively, only when it contains at least one
                    // subfolder. A folder holding only files is kept.
                    if (System.IO.Directory.Exists(randomWriteTempFolder))
                    {
                        string[] fileFolders = System.IO.Directory.GetDirectories(randomWriteTempFolder);
                        if (fileFolders.Length > 0)
                        {
                            Directory.Delete(randomWriteTempFolder, true);
                        }
                    }
                }
                catch
                {
                    //万一刪失敗也沒關係不需要做什麼
                }
                try
                {
                    // The folder is created again if the delete removed it or it never existed, so
                    // later writes can place temporary files in it.
                    if (!System.IO.Directory.Exists(randomWriteTempFolder))
                    {
                        System.IO.Directory.CreateDirectory(randomWriteTempFolder);
                    }
                }
                catch
                {
                    //如果創建失敗就沒招了
                }
                return;
            }

            // Other application types keep a local working copy of the file and set its length to
            // AllocationSize.
            string FileName = FileInfo.FileName;

            if (stringDebug > 0) log.writeLog("SetAllocationSize :" + FileName + ", size=" + AllocationSize);
            itemStorage fileItem = (itemStorage)itemList[FileName.ToLower()];
            SHA1 sha1 = new SHA1CryptoServiceProvider();
            // The temporary file name is the SHA-1 of the user id plus the lower-cased path, as 40
            // hex digits with the dashes from BitConverter removed. The same user and path always
            // map to the same copy.
            string randomWriteTempFile = BitConverter.ToString(sha1.ComputeHash(Encoding.UTF8.GetBytes(userID + FileName.ToLower()))).Replace("-", "");
            sha1 = null;
            // randomWriteTempFolder is joined to the file name without a separator, so the folder
            // value must end with one.
            Directory.CreateDirectory(randomWriteTempFolder);
            // Only the first resize downloads the remote copy before setting its length. Later
            // resizes reuse the local copy and only change its length. SetLength truncates or pads
            // with zero bytes. As in the write path, a new file (system.new) downloads nothing, and a
            // failed download leaves no copy and sets nothing.
            if (!System.IO.File.Exists(randomWriteTempFolder + randomWriteTempFile))
            {
                // Because the && stops early, downloadFile is never called for a system.new entry.
                // Otherwise a null return from downloadFile counts as a failed download.
                if (fileItem.id != "system.new" && downloadFile(randomWriteTempFolder + randomWriteTempFile, fileItem.id) == null)
                {
                    File.Delete(randomWriteTempFolder + randomWriteTempFile);
                    return;
                }
                FileStream writeFS;
                // OpenOrCreate is needed because a system.new entry reaches this point with no
                // copy on disk yet.
                writeFS = new FileStream(randomWriteTempFolder + randomWriteTempFile, FileMode.OpenOrCreate, FileAccess.Write, FileShare.ReadWrite);
                writeFS.SetLength(AllocationSize);
                // The transactionID of "1" is set only when the copy is first made. Later resizes
                // leave it as it is.
                fileItem.transactionID = "1"; // releaseflag
                fileItem.size = AllocationSize;
                fileItem.lastAccessTime = System.Convert.ToUInt32((DateTime.Now.ToUniversalTime() - unix_start_time).TotalSeconds);
                writeFS.Close();
                writeFS = null;
            }
            else
            {
                FileStream writeFS;
                // FileMode.Open is enough here because the copy is known to exist.
                // FileShare.ReadWrite lets other streams on the same copy stay open.
                writeFS = new FileStream(randomWriteTempFolder + randomWriteTempFile, FileMode.Open, FileAccess.Write, FileShare.ReadWrite);
                writeFS.SetLength(AllocationSize);
                fileItem.size = AllocationSize;
                fileItem.lastAccessTime = System.Convert.ToUInt32((DateTime.Now.ToUniversalTime() - unix_start_time).TotalSeconds);
                writeFS.Close();
                writeFS = null;
            }
        }

        /// <summary>
        /// Reports whether a folder has any items, using the folder's browse reply from the relay
        /// or its cached copy. The reply is parsed by DirectoryEnumerationContext, and IsEmpty is
        /// set from the number of files it finds.
        /// </summary>
        private void CbFsIsDirectoryEmpty(System.Object Sender,
            CbFsFileInfo DirectoryInfo,
            string FileName,
            ref bool IsEmpty)
        {
            string key = DirectoryInfo.FileName;
            if (stringDebug > 0) log.writeLog("IsDirectoryEmpty :" + key);



            if (etagString == "") etagString = "system.new";
            string mXML, responseXML;
            long lastFolderBrowseTime = 0;

            System.Xml.XmlDocument xDoc = new System.Xml.XmlDocument();


            // The folder must already be cached under its lower-cased path. Its id and group-aware
            // flag decide which browse request is sent.
            itemStorage parentFolder = (itemStorage)itemList[key.ToLower()];
            lastFolderBrowseTime = parentFolder.lastFolderBrowseTime;
            string currentFolderID = parentFolder.id;
            // The cached browse is reused only while it is fresh and non-empty. For example, with
            // a 30-second expiry and a browse at second 1000, a check at 1020 uses the cache and
            // one at 1031 browses again. A lastFolderBrowseTime of 0 always counts as expired.
            if (System.Convert.ToUInt32((DateTime.Now - unix_start_time).TotalSeconds - lastFolderBrowseTime) > folderBrowseCacheExpireSeconds || parentFolder.folderBrowseCache == null || parentFolder.folderBrowseCache == "")
            {
                log.writeLog(DateTime.Now + " folderBrowse start :" + key);

                if (parentFolder.isgroupaware)
                {
                    // 團隊共享資料夾，isgroupaware tag 要帶「1」
                    mXML = "<browse><token>" + tokenString + "</token><scrip>" + etagString + "</scrip><userid>" + userID + "</userid><folderid>" + currentFolderID + "</folderid><language>" + userLanguage + "</language><isgroupaware>1</isgroupaware></browse>";
                }
                else
                {
                    mXML = "<browse><token>" + tokenString + "</token><scrip>" + etagString + "</scrip><userid>" + userID + "</userid><folderid>" + currentFolderID + "</folderid><language>" + userLanguage + "</language></browse>";
                }

                responseXML = postData(infoRelayURL + "/folder/browse/", mXML);
                // On status 2 a new token is requested and the request is rebuilt, because the
                // token is inside the XML, and then sent once more.
                if (-1 != responseXML.IndexOf("<status>2</status>"))
                {
                    requestToken();
                    if (parentFolder.isgroupaware)
                    {
                        // 團隊共享資料夾，isgroupaware tag 要帶「1」
                        mXML = "<browse><token>" + tokenString + "</token><scrip>" + etagString + "</scrip><userid>" + userID + "</userid><folderid>" + currentFolderID + "</folderid><language>" + userLanguage + "</language><isgroupaware>1</isgroupaware></browse>";
                    }
                    else
                    {
                        mXML = "<browse><token>" + tokenString + "</token><scrip>" + etagString + "</scrip><userid>" + userID + "</userid><folderid>" + currentFolderID + "</folderid><language>" + userLanguage + "</language></browse>";
                    }
                    responseXML = postData(infoRelayURL + "/folder/browse/", mXML);
                }
                // Any reply without status 0 empties the cache and stamps the time. The method
                // then returns without setting IsEmpty, so the caller's value stands.
                if (-1 == responseXML.IndexOf("<status>0</status>"))
                {
                    parentFolder.folderBrowseCache = "";
                    parentFolder.lastFolderBrowseTime = System.Convert.ToUInt32((DateTime.Now - unix_start_time).TotalSeconds);
                    return;
                }
                if (responseXML == "")
                {
                    responseXML = parentFolder.folderBrowseCache;
                }
                else
                {
                    parentFolder.folderBrowseCache = responseXML;
                }
                // The stamp uses the same seconds-since-unix_start_time scale as the freshness
                // test above.
                parentFolder.lastFolderBrowseTime = System.Convert.ToUInt32((DateTime.Now - unix_start_time).TotalSeconds);
            }
            else
            {
                log.writeLog(DateTime.Now + " folderBrowse start using cache:" + key);
                // The cached reply is reused as it stands, without any request to the relay.
                responseXML = parentFolder.folderBrowseCache;
            }
            // Every item in the reply is enumerated with the pattern *. getTeamFolderID is called
            // here on every check, and it sends a request only when TeamFolderID is empty.
            DirectoryEnumerationContext ctx = new DirectoryEnumerationContext(
                responseXML,
                "*",
                itemList,
                key,
                currentFolderID,
                getTeamFolderID(),
                parentFolder.isgroupaware);

            // Only the count of the parsed files list decides the result.
            if (ctx.files.Count > 0)
            {
                IsEmpty = false;
            }
            else
            {
                IsEmpty = true;
            }
        }

        /// <summary>
        /// Left empty: closing a named-stream enumeration does no work here.
        /// </summary>
        private void CbFsCloseNamedStreamsEnumeration(System.Object sender,
            CbFsFileInfo DirectoryInfo,
            CbFsNamedStreamsEnumerationInfo EnumerationInfo)
        {
        }


        // The central piece of our integration with CallbackFS.
        // With the OpenFile callback we delegate opening a file stream for each requested file.
        // We then asociate that stream to the file context (FileInfo.UserContext = ...).
        // This way we can access the file stream at any time, throughout the lifetime of the file, by accesssing the file context via FileInfo.UserContext.
        // For convenience we use a FileStreamContext helper class as our file context.
        private void CbFsOpenFile(System.Object sender,
            string FileName,
            uint DesiredAccess,
            uint FileAttributes,
            uint ShareMode,
            CbFsFileInfo FileInfo,
            CbFsHandleInfo HandleInfo)
        {
            // For applicationType "2", each open attaches a stream on the local file to
            // FileInfo.UserContext, or reuses the one already attached.
            if (applicationType == "2")
            {

                string key = FileName;
                string locationPath = "";
                if (stringDebug > 0) log.writeLog("OpenFile :" + key);
                // Paths missing from itemList and entries typed FOLDER return without any stream
                // context.
                itemStorage currFile = (itemStorage)itemList[key.ToLower()];
                if (currFile == null)
                {
                    return;
                }
                if (currFile.type == "FOLDER")
                {
                    return;
                }

                // The same lookup as in CbFsCreateFile: the file id is mapped to Location1, with
                // one retry over a new OmniStoreReopen connection.
                string sqlStr = "select Location1 from UserFileTable WHERE FileId = @FileId";
                SqlCommand sqlquery;
                SqlDataReader queryResult;
                try
                {
                    sqlquery = new System.Data.SqlClient.SqlCommand(sqlStr, conn);
                    sqlquery.Parameters.AddWithValue("@FileId", currFile.id);
                    queryResult = sqlquery.ExecuteReader();
                }
                catch
                {
                    conn.Close();
                    conn = new System.Data.SqlClient.SqlConnection(System.Configuration.ConfigurationManager.OpenExeConfiguration(typeof(Form1).Assembly.Location).ConnectionStrings.ConnectionStrings["OmniStoreReopen"].ConnectionString);
                    conn.Open();
                    log.writeLog("reopen db");
                    sqlquery = new System.Data.SqlClient.SqlCommand(sqlStr, conn);
                    sqlquery.Parameters.AddWithValue("@FileId", currFile.id);
                    queryResult = sqlquery.ExecuteReader();
                }

                // As in create, the last matching row wins and the Location1 value is rewritten
                // into a local path.
                while (queryResult.Read())
                {
                    locationPath = queryResult["Location1"].ToString();
                }
                locationPath = locationPath.Replace("\\\\127.0.0.1\\", "");
                locationPath = locationPath.Replace("$\\", ":\\");
                locationPath = locationPathPrefix + locationPath;
                log.writeLog("locationPath = " + locationPath);
                queryResult.Close();
                queryResult = null;
                sqlquery = null;

                SafeFileHandle shFileHandle;
                shFileHandle = null;

                FileStreamContext fsc = null;

                // A context already attached is shared. Its counter is raised and no new handle is
                // opened. The database lookup above has still run.
                if (FileInfo.UserContext != IntPtr.Zero)
                {
                    fsc = (FileStreamContext)(GCHandle.FromIntPtr(FileInfo.UserContext).Target);
                    fsc.IncrementCounter();
                    return;
                }

                fsc = new FileStreamContext();
                // A set FILE_WRITE_EA bit selects the directory branch, which opens the folder
                // with FILE_FLAG_BACKUP_SEMANTICS, since Win32 needs that flag to hand out a
                // directory handle.
                if ((FILE_WRITE_EA & FileAttributes) != 0)
                {
                    System.IO.DirectoryInfo folderPath = new System.IO.DirectoryInfo(locationPath);
                    // A missing local folder, other than the root \, leaves UserContext at zero
                    // instead of failing the open.
                    if ((!FileName.Equals(@"\")) && (!folderPath.Exists))
                    {
                        FileInfo.UserContext = IntPtr.Zero;
                    }
                    else if (folderPath.Exists)
                    {

                        shFileHandle = CreateFile(locationPath,
                            0x00120189,
                            FileShare.Read | FileShare.Write | FileShare.Delete,
                            IntPtr.Zero,
                            FileMode.Open,
                            FILE_FLAG_BACKUP_SEMANTICS,
                            IntPtr.Zero);
                        if (shFileHandle.IsInvalid)
                            throw new IOException("Could not open file stream.", new Win32Exception());

                        fsc.hStream = new FileStream(shFileHandle, FileAccess.ReadWrite);

                        FileInfo.UserContext = GCHandle.ToIntPtr(GCHandle.Alloc(fsc));
                    }
                }
                else
                {
                    // Files are opened as existing only, never created. The first try uses one
                    // access mask and ReadWrite sharing.
                    shFileHandle = CreateFile(locationPath,
                            0x0012019F,
                            FileShare.ReadWrite,
                            IntPtr.Zero,
                            FileMode.Open,
                            0x00000080,
                            IntPtr.Zero);
                    if (shFileHandle.IsInvalid)
                    {
                        // The fallback uses the other access mask and adds Delete sharing.
                        shFileHandle = CreateFile(locationPath,
                            0x00120189,
                            FileShare.Read | FileShare.Write | FileShare.Delete,
                            IntPtr.Zero,
                            FileMode.Open,
                            0x00000080,
                            IntPtr.Zero);
                    }
                    // If both tries fail, a missing local file ends the open quietly with no
                    // context. Any other failure throws with the last Win32 error.
                    if (shFileHandle.IsInvalid)
                    {
                        if (!System.IO.File.Exists(locationPath))
                        {
                            return;
                        }
                        throw new IOException("Could not open file stream.", new Win32Exception());
                    }

                    // The stream owns the handle, and the GCHandle keeps the context alive for
                    // later callbacks that read UserContext.
                    fsc.hStream = new FileStream(shFileHandle, FileAccess.ReadWrite);
                    FileInfo.UserContext = GCHandle.ToIntPtr(GCHandle.Alloc(fsc));
                }

                // The counter is raised once for a context made by this open, matching the start
                // value set in CbFsCreateFile.
                fsc.IncrementCounter();

                return;
            }

            // Other application types only check the cache here and attach no stream context.
            string key2 = FileName;
            if (stringDebug > 0) log.writeLog("OpenFile :" + key2);
            itemStorage currFile2 = (itemStorage)itemList[key2.ToLower()];
            if (currFile2 == null)
            {
                return;
            }
            if (currFile2.type == "FOLDER")
            {
                return;
            }
        }
    }
}
