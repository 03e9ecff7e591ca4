/*
 * Serves the read, write, close and file-information callbacks of a CallbackFS virtual drive in
 * one of two modes. When applicationType is "2", each file's UserContext holds a GCHandle to a
 * FileStreamContext, and every call goes straight to its FileStream. Otherwise, files are items in
 * itemList, keyed by lowercased path, whose content lives on a remote relay. A file's first write
 * downloads it into a local write cache and sets transactionID to "1". Reads use that cache while
 * it exists, and CloseFile uploads it, then clears the transaction. Other reads come from a
 * whole-file read cache for small files, or from ranged HTTP requests, with downloadFile and
 * downloadFileFromWeb doing whole-file downloads.
 */
using System;
using System.IO;
using System.Threading;
using System.Net;
using System.Xml;
using System.ComponentModel;
using System.Collections.Specialized;
using System.Runtime.InteropServices;
using System.Windows.Forms;
using Microsoft.Win32;
using RalvoRio.Obsaza.Utility;

namespace RalvoRio
{
    public partial class Form1 : Form
    {
        /// <summary>
        ///  Closes the specified virtual file(s). 
        /// </summary>
        /// <param name="sender">
        ///  The CallbackFileSystem object that fired the event.
        /// </param>
        private void CbFsCloseFile(
            Object sender,
            CallbackFS.CbFsFileInfo FileInfo,
            CallbackFS.CbFsHandleInfo HandleInfo)
        {
            // In pass-through mode, close only releases the FileStreamContext. No itemList entry
            // or remote state is touched, and the method returns before the remote branch.
            if (applicationType == "2")
            {
                // A zero UserContext means no stream context is attached to this file, so there is
                // nothing to release.
                if (FileInfo.UserContext != IntPtr.Zero)
                {
                    GCHandle gch = GCHandle.FromIntPtr(FileInfo.UserContext);
                    FileStreamContext fsc = (FileStreamContext)gch.Target;
                    FileStream FS = fsc.hStream;
                    if (FS.SafeFileHandle.IsInvalid)
                    {
                        throw new IOException("Could not open file stream.", new Win32Exception());
                    }

                    // Several opens can share one context, and OpenCount tracks them. Only a close
                    // that finds OpenCount equal to 1 closes the stream, frees the GCHandle and
                    // zeroes UserContext. Every other close only calls DecrementCounter, so the
                    // stream stays usable for the remaining handles.
                    if (fsc.OpenCount == 1)
                    {
                        FS.Close();
                        // The handle is freed after the stream is closed. UserContext is zeroed
                        // straight afterwards, so a later close stops at the zero check above
                        // instead of reaching the freed handle.
                        GCHandle.FromIntPtr(FileInfo.UserContext).Free();
                        FileInfo.UserContext = IntPtr.Zero;
                        return;
                    }
                    else
                    {
                        fsc.DecrementCounter();
                    }
                }
                return;
            }

            String path = FileInfo.FileName;
            try
            {
                log.writeLog("CloseFile: " + path);
                String filename = path;

                String newPartialPath = "";

                try
                {
                    // Every itemList lookup in this file lowercases the path, so keys must be
                    // lowercase paths. An unknown path leaves nothing to upload or reset, and the
                    // close returns at once.
                    itemStorage item = (itemStorage)itemList[filename.ToLower()];
                    if (item == null) return;
                    // transactionID "1" marks a write transaction begun by CbFsWriteFile, whose
                    // edits sit in the local write cache and still have to be uploaded.
                    if (item.transactionID == "1")
                    {
                        XmlDocument xdoc = new XmlDocument();

                        System.Security.Cryptography.SHA1 sha1 = new System.Security.Cryptography.SHA1CryptoServiceProvider();
                        // The write cache name is the SHA1 of userID followed by the lowercased
                        // path, as 40 uppercase hex digits once BitConverter's dashes are removed.
                        // CbFsReadFile and CbFsWriteFile derive it the same way, so all three
                        // reach one cache file per user and path, whatever the path's case.
                        string randomWriteTempFile = BitConverter.ToString(sha1.ComputeHash(System.Text.Encoding.UTF8.GetBytes(Form1.userID + filename.ToLower()))).Replace("-", "");
                        sha1 = null;
                        // temp folder
                        string uploadRemoteFilePath = "";

                        long secondTime = 0;
                        long firstTime = 0;

                            // If no write cache file exists, this block does nothing and control
                            // falls through to the shared close further down. That close clears
                            // isOpen and isWrite but leaves transactionID at "1".
                            try
                            {
                                if (File.Exists(randomWriteTempFolder + randomWriteTempFile))
                                {

                                    // Waits until the cache stops changing: the last write time is
                                    // sampled, sampled again one second later, and the loop
                                    // repeats until both samples match. A close therefore costs at
                                    // least one second, and it stays here for as long as another
                                    // writer keeps changing the file.
                                    do
                                    {
                                        FileInfo fi = new FileInfo(randomWriteTempFolder + randomWriteTempFile);
                                        DateTime currentTime = fi.LastWriteTime;
                                        firstTime = currentTime.Ticks;
                                        Thread.Sleep(1000);
                                        fi = new FileInfo(randomWriteTempFolder + randomWriteTempFile);
                                        currentTime = fi.LastWriteTime;
                                        secondTime = currentTime.Ticks;
                                    }
                                    while (firstTime != secondTime);

                                    // isUploading stays true during the upload. It is cleared
                                    // again when the copy fails, after a successful upload and
                                    // after a refused one.
                                    item.isUploading = true;
                                    string parentFolder = Path.GetDirectoryName(filename).Replace('/', '\\');
                                    // The parent folder's item supplies the folder id for the
                                    // upload. Forward slashes become backslashes first, so the
                                    // lookup matches the itemList key form.
                                    itemStorage parentItem = (itemStorage)itemList[parentFolder.ToLower()];

                                    String parentFolderID = parentItem.id;
                                    // The upload sends a snapshot named "temp_", then the current
                                    // tick count, then the cache name. Writes that reach the cache
                                    // during the upload therefore do not change what is sent. If
                                    // that name already exists, one more name is built after a 50
                                    // ms pause.
                                    uploadRemoteFilePath = randomWriteTempFolder + "temp_" + System.Convert.ToString(DateTime.Now.Ticks) + randomWriteTempFile;
                                    if (File.Exists(uploadRemoteFilePath))
                                    {
                                        Thread.Sleep(50);
                                        uploadRemoteFilePath = randomWriteTempFolder + "temp_" + System.Convert.ToString(DateTime.Now.Ticks) + randomWriteTempFile;
                                    }
                                    try
                                    {
                                        // If the copy fails, the close is abandoned with
                                        // transactionID still "1" and the write cache kept. A
                                        // later close with the transaction still open tries the
                                        // upload again.
                                        File.Copy(randomWriteTempFolder + randomWriteTempFile, uploadRemoteFilePath);
                                    }
                                    catch
                                    {
                                        item.isUploading = false;
                                        return;
                                    }

                                    FileInfo fi2 = new FileInfo(randomWriteTempFolder + randomWriteTempFile);

                                    string attributeString = "";
                                    try
                                    {
                                        // The cache's last write time is sent as whole seconds
                                        // since unix_start_time: a file last written 1,000 seconds
                                        // after that instant gives "1000". If the time is earlier
                                        // than unix_start_time, ToUInt64 throws on the negative
                                        // value. The string then stays empty and the upload still
                                        // goes ahead with empty time tags.
                                        TimeSpan span = fi2.LastWriteTimeUtc - Form1.unix_start_time;
                                        attributeString = System.Convert.ToString(System.Convert.ToUInt64(span.TotalSeconds));
                                    }
                                    catch { }

                                    fi2 = null;

                                    Obsaza.Utility.webUpload upload = new Obsaza.Utility.webUpload();
                                    // One time value fills the creation, last access and last
                                    // write tags, and the machine name is sent in SimpleBase64
                                    // form.
                                    upload.attributeString = "<creationtime>" + attributeString + "</creationtime>" + "<lastaccesstime>" + attributeString + "</lastaccesstime>" + "<lastwritetime>" + attributeString + "</lastwritetime>" + "<x-machinename>" + Obsaza.Utility.SimpleBase64.Encode(Environment.MachineName) + "</x-machinename>";
                                    upload.userID = Form1.userID;
                                    upload.tokenString = Form1.tokenString;
                                    // Both paths point at the snapshot, never at the live write
                                    // cache.
                                    upload.filePath =
                                    uploadRemoteFilePath;
                                    upload.originalFilePath = uploadRemoteFilePath;
                                    upload.fileName = Path.GetFileName(filename);
                                    upload.base64FileName = Obsaza.Utility.SimpleBase64.Encode(Path.GetFileName(filename));
                                    upload.parentFolderID = parentFolderID;

                                    upload.progressValue = 0;
                                    // fileID carries the item's current id, which may still be a
                                    // placeholder for a file that was created but not yet
                                    // uploaded.
                                    upload.fileID = item.id;
                                    upload.sid = sequenceID;

                                    String returnResponseXML = "";

                                    upload.isBackup = false;
                                    upload.versionString = Form1.versionString;
                                    upload.webRelayURL = Form1.webRelayURL;
                                    upload.infoRelayURL = Form1.infoRelayURL;

                                    bool uploadSuccess = false;
                                    int retryTime = 0;

                                    // uploadAFile is called again, one second apart, until it
                                    // leaves a non-empty returnResponseXML. After 180 empty
                                    // results, about three minutes, the loop stops with an empty
                                    // response, which the status check below treats as a failure.
                                    while (!uploadSuccess)
                                    {

                                        upload.uploadAFile();

                                        returnResponseXML = upload.returnResponseXML;
                                        if (returnResponseXML != "")
                                        {
                                            break;
                                        }
                                        retryTime = retryTime + 1;
                                        Thread.Sleep(1000);
                                        if (retryTime >= 180)
                                        {
                                            break;
                                        }
                                    }

                                    // Only a response containing status 0 or status 250 counts as
                                    // accepted. The check is a plain text search done before the
                                    // XML is parsed, so any other text takes the failure path.
                                    if (returnResponseXML.IndexOf("<status>0</status>") != -1
                                        || returnResponseXML.IndexOf("<status>250</status>") != -1)
                                    {
                                        xdoc = new XmlDocument();
                                        xdoc.LoadXml(returnResponseXML);

                                        XmlNodeList xnl1 = xdoc.SelectNodes("finishbinaryupload");

                                        string realFileID = "";
                                        try
                                        {
                                            // The fileid returned in finishbinaryupload replaces
                                            // item.id. If that node is missing, the catch keeps
                                            // the old id and the close still completes.
                                            realFileID = xnl1.Item(0).SelectNodes("fileid").Item(0).InnerText;
                                            item.id = realFileID;
                                        }
                                        catch { }

                                        // newPartialPath becomes the parent folder of filename.
                                        // For example, "\docs\a.txt" gives "\docs", "\a.txt" gives
                                        // "\", and a path ending in a backslash, such as "\docs\",
                                        // gives "\docs".
                                        string oPath = filename;

                                        int found;

                                        found = oPath.LastIndexOf("\\");
                                        if (found == (oPath.Length - 1))
                                        {
                                            if (found == 0)
                                            {
                                                newPartialPath = "\\";
                                            }
                                            else
                                            {
                                                newPartialPath = oPath.Substring(0, oPath.Length - 1);
                                            }
                                        }
                                        else
                                        {
                                            if (found == 0)
                                            {
                                                newPartialPath = "\\";
                                                oPath.Substring(1, oPath.Length - 1);
                                            }
                                            else
                                            {
                                                newPartialPath = oPath.Substring(0, found);
                                                oPath.Substring(found + 1, oPath.Length - found - 1);
                                            }
                                        }

                                        // Clearing transactionID ends the write transaction: the
                                        // next write downloads the file afresh, and waiting reads
                                        // go on. lastAccessTime becomes the current seconds since
                                        // unix_start_time. That also changes the read cache name
                                        // CbFsReadFile derives, so a copy cached before this
                                        // upload is not matched again.
                                        item.isOpen = false;
                                        item.isWrite = false;
                                        item.transactionID = "";
                                        item.lastAccessTime = System.Convert.ToUInt32((DateTime.Now.ToUniversalTime() - Form1.unix_start_time).TotalSeconds);

                                        // The snapshot and the write cache are removed only after
                                        // the server accepted the upload. From then on, reads go
                                        // to the read cache or the server.
                                        File.Delete(uploadRemoteFilePath);
                                        File.Delete(randomWriteTempFolder + randomWriteTempFile);
                                        item.isUploading = false;

                                        // The parent folder's item is looked up under
                                        // newPartialPath. If that misses and the path ends with a
                                        // backslash, it is tried again without it. That item's
                                        // lastFolderBrowseTime is then reset to 0.
                                        item = (itemStorage)itemList[newPartialPath.ToLower()];

                                        if (item == null)
                                        {
                                            if (newPartialPath.EndsWith("\\"))
                                            {
                                                item = (itemStorage)itemList[newPartialPath.ToLower().Substring(0, newPartialPath.Length - 1)];
                                            }
                                        }

                                        item.lastFolderBrowseTime = 0;

                                        return;

                                    }

                                    // The upload failed or was refused. Only the snapshot is
                                    // deleted: the write cache and its transaction stay, so reads
                                    // still see the edits and the next close uploads them again.
                                    item.isOpen = false;
                                    item.isWrite = false;
                                    item.isUploading = false;

                                    item.lastAccessTime = System.Convert.ToUInt32((DateTime.Now.ToUniversalTime() - Form1.unix_start_time).TotalSeconds);
                                    File.Delete(uploadRemoteFilePath);
                                    return;
                                }
                            }
                            catch (Exception excp)
                            {
                                // An exception during the upload deletes both the snapshot and the
                                // write cache. Unlike a refused upload, this path keeps no edits
                                // for a later close, and it leaves transactionID as it was.
                                log.writeLog("CloseFile Exception 1: " + excp.Message + "\n" + excp.StackTrace);

                                try
                                {
                                    if (File.Exists(uploadRemoteFilePath)) File.Delete(uploadRemoteFilePath);
                                }
                                catch { }

                                try
                                {
                                    if (File.Exists(randomWriteTempFolder + randomWriteTempFile)) File.Delete(randomWriteTempFolder + randomWriteTempFile);
                                }
                                catch { }

                                return;
                            }

                    }
                    else if (item.type == "FILE")
                    {
                        // A FILE item with size 0 and no open write transaction is registered on
                        // the server at close. The file programPath\0.txt is uploaded under the
                        // item's name into its parent folder.
                        if (item.size == 0)
                        {
                            if (stringDebug > 0)
                            {
                                log.writeLog("CreateFile create new 0 byte file :" + path);
                            }

                            CookieContainer cookies = new CookieContainer();
                            NameValueCollection formParameter = new NameValueCollection();

                            string parentPath = Path.GetDirectoryName(path).Replace('/', '\\');
                            itemStorage parentItem = (itemStorage)itemList[parentPath.ToLower()];
                            // Without a parent item there is no folder id to send, so the close
                            // returns before isOpen and isWrite are cleared.
                            if (parentItem == null) return;
                            string parentFolderID = parentItem.id;
                            item.parentFolderid = parentItem.id;

                            // Form fields as sent: pa gets the parent folder id, d the file name,
                            // u an empty string, pr a new GUID on every call and fi the string
                            // system.new.
                            formParameter["pa"] = parentFolderID;
                            formParameter["d"] = Path.GetFileName(path);
                            formParameter["u"] = "";
                            formParameter["pr"] = Guid.NewGuid().ToString();
                            formParameter["fi"] = "system.new";

                            String zeroByteFile = "0.txt";
                            if (stringDebug > 0)
                            {
                                log.writeLog("CreateFile create new 0 byte file, prepare to upload:" + Form1.webRelayURL + "/webrelay/directupload/" + Form1.tokenString + "/");
                            }
                            String responseData = UploadFileEx(programPath + "\\" + zeroByteFile, Form1.webRelayURL + "/webrelay/directupload/" + Form1.tokenString + "/", "", Path.GetFileName(path), "", formParameter, cookies, true);

                            // A null response is retried once, after a one-second pause and a call
                            // to requestToken. The URL is rebuilt for the retry, so it uses
                            // Form1.tokenString as it stands after that call.
                            if (responseData == null)
                            {
                                Thread.Sleep(1000);
                                requestToken();
                                responseData = UploadFileEx(programPath + "\\" + zeroByteFile, Form1.webRelayURL + "/webrelay/directupload/" + Form1.tokenString + "/", "", Path.GetFileName(path), "", formParameter, cookies, true);
                            }
                            item.size = 0;
                            item.type = "FILE";

                            XmlDocument xdoc = new XmlDocument();
                            if (stringDebug > 0)
                            {
                                log.writeLog("CreateFile create new 0 byte file, upload ok, response =" + responseData);
                            }
                            // The response must be XML whose directupload element holds a fileid.
                            // Otherwise the exception goes to the handler below, which logs it,
                            // and the close returns with isOpen still set.
                            xdoc.LoadXml(responseData);

                            XmlNodeList xnl1 = xdoc.SelectNodes("directupload");

                            string realFileID = xnl1.Item(0).SelectNodes("fileid").Item(0).InnerText;
                            item.id = realFileID;

                            // The item is stored again under the lowercased path, replacing any
                            // entry already there, so later lookups return the item with its new
                            // id.
                            if (!itemList.Contains(path.ToLower()))
                            {
                                itemList.Add(path.ToLower(), item);
                            }
                            else
                            {
                                itemList.Remove(path.ToLower());
                                itemList.Add(path.ToLower(), item);
                            }
                            parentItem.lastFolderBrowseTime = 0;
                        }
                    }
                    // Every close that reaches this point, with or without an upload, clears
                    // isOpen and isWrite.
                    item.isOpen = false;
                    item.isWrite = false;

                    return;
                }
                catch (Exception e)
                {
                    log.writeLog("CloseFile Exception: " + e.Message + "\n" + e.StackTrace);
                }

                return;
            }
            catch (Exception e)
            {
                log.writeLog("CloseFile Exception2: " + e.Message + "\n" + e.StackTrace);
            }
        }

        private void CbFsReadFile(
            CallbackFS.CallbackFileSystem sender,
            CallbackFS.CbFsFileInfo FileInfo,
            long offset,
            Byte[] buffer,
            int BytesToRead,
            ref int readBytes)
        {
            // Pass-through read: the context comes from UserContext with no zero check. The stream
            // seeks to offset and reads up to BytesToRead bytes. readBytes is what Read returned,
            // which can be less than asked near the end of the file.
            if (applicationType == "2")
            {
                FileStreamContext fsc = (FileStreamContext)(GCHandle.FromIntPtr(FileInfo.UserContext).Target);
                FileStream FS = fsc.hStream;

                if (FS.SafeFileHandle.IsInvalid)
                {
                    throw new IOException("Could not open file stream.", new Win32Exception());
                }
                FS.Seek(offset, System.IO.SeekOrigin.Begin);
                readBytes = FS.Read(buffer, 0, BytesToRead);
                FS.Flush();
                return;
            }

            String filename = FileInfo.FileName;
            try
            {
                long sum = 0;

                log.writeLog("ReadFile :" + filename + " offset=" + offset + " length=" + buffer.Length);
                try
                {
                    // An unknown path reads as empty: 0 bytes and no request.
                    itemStorage item = (itemStorage)itemList[filename.ToLower()];
                    if (item == null)
                    {
                        log.writeLog("ReadFile : get Key null, return");
                        readBytes = 0;
                        return;
                    }

                    log.writeLog("ReadFile : read write cache");

                    log.writeLog("ReadFile : read write cache 1");
                    System.Security.Cryptography.SHA1 sha1 = new System.Security.Cryptography.SHA1CryptoServiceProvider();
                    string randomWriteTempFile = BitConverter.ToString(sha1.ComputeHash(System.Text.Encoding.UTF8.GetBytes(Form1.userID + filename.ToLower()))).Replace("-", "");
                    sha1 = null;

                    // While a write cache exists, it holds the newest content, so a program reads
                    // back its own edits before CloseFile has uploaded them. This read asks for
                    // buffer.Length bytes, not BytesToRead, starting at offset.
                    if (File.Exists(randomWriteTempFolder + randomWriteTempFile))
                    {
                        log.writeLog("ReadFile : read write cache 2");
                        FileStream fileStream = new FileStream(randomWriteTempFolder + randomWriteTempFile, FileMode.Open, FileAccess.Read, FileShare.Read);

                        fileStream.Position = offset;

                        readBytes = fileStream.Read(buffer, 0, buffer.Length);

                        fileStream.Close();
                        fileStream = null;

                        log.writeLog("Read ok:2");

                        return;
                    }

                    int checkTransactionID = 0;

                    log.writeLog("Read 3");
                    try
                    {

                        // Without a write cache, a file whose transaction is still open makes the
                        // read wait in 100 ms steps, fetching the item afresh on each pass.
                        // checkTransactionID rises twice per pass and is compared between the two
                        // increases. The wait therefore ends after 1,501 passes, about 150
                        // seconds, and the read then goes on regardless. If the item leaves
                        // itemList during the wait, the next check throws, and the catch returns 0
                        // bytes.
                        while (item.transactionID == "1")
                        {
                            checkTransactionID++;
                            Thread.Sleep(100);
                            item = (itemStorage)itemList[filename.ToLower()];
                            if (checkTransactionID++ > 3000)
                            {
                                break;
                            }
                        }
                    }
                    catch
                    {
                        readBytes = 0;
                        return;
                    }

                    log.writeLog("Read 4");
                    // Folders, and items that vanished during the wait, read as 0 bytes.
                    if (item == null || item.type == "FOLDER")
                    {
                        log.writeLog("ReadFile : type = folder");
                        readBytes = 0;
                        return;
                    }

                    System.Security.Cryptography.SHA1 cacheNameSha1 = new System.Security.Cryptography.SHA1CryptoServiceProvider();
                    // The read cache name hashes userID, the lowercased path and lastAccessTime
                    // together. It is stored on the item as hashedFileName and changes each time
                    // CloseFile records a new lastAccessTime.
                    item.hashedFileName = BitConverter.ToString(cacheNameSha1.ComputeHash(System.Text.Encoding.UTF8.GetBytes(Form1.userID + filename.ToLower() + System.Convert.ToString(item.lastAccessTime)))).Replace("-", "");
                    cacheNameSha1 = null;
                    try
                    {
                        // The read cache is used only for files smaller than startCacheFileSize
                        // that are not marked isWrite. Such a file is downloaded whole on its
                        // first read, and later reads at any offset come from local disk.
                        if (item.size < startCacheFileSize && !item.isWrite)
                        {
                            if (!File.Exists(randomReadTempFolder + item.hashedFileName))
                            {
                                Directory.CreateDirectory(randomReadTempFolder);
                                // When adding this file would push the running total past
                                // readCacheTotalSize, every file in the read cache folder is
                                // deleted, not just enough to fit, and the total starts again.
                                if ((accumulatedBufferSize + item.size) > readCacheTotalSize)
                                {
                                    // buffer reaches limit, clear the cache
                                    string[] filePaths = Directory.GetFiles(randomReadTempFolder);
                                    for (int i = 0; i < filePaths.Length; i++)
                                    {
                                        try
                                        {
                                            File.Delete(filePaths[i]);
                                        }
                                        catch
                                        {
                                        }

                                    }
                                    // For example, with readCacheTotalSize 1,000, a running total
                                    // of 900 and a 200-byte file, 1,100 exceeds the limit. The
                                    // folder is emptied, the total restarts at 0, and it becomes
                                    // 200 after this download. accumulatedBufferSize is a field,
                                    // so the total carries over between reads.
                                    accumulatedBufferSize = 0;
                                }
                                downloadFile(randomReadTempFolder + item.hashedFileName, item.id);
                                accumulatedBufferSize = accumulatedBufferSize + item.size;

                                log.writeLog("aes ready");
                            }

                            // Checked again because the download may have produced no file. If the
                            // cached copy is shorter than item.size, nothing is read and readBytes
                            // keeps its incoming value. Either way, the method returns here
                            // without asking the server.
                            if (File.Exists(randomReadTempFolder + (item.hashedFileName)))
                            {
                                FileStream fileStream = new FileStream(randomReadTempFolder + (item.hashedFileName), FileMode.Open, FileAccess.ReadWrite, FileShare.Read);
                                if (fileStream.Length >= item.size)
                                {
                                    fileStream.Position = offset;

                                    readBytes = fileStream.Read(buffer, 0, buffer.Length);
                                }
                                fileStream.Close();
                                fileStream = null;
                                return;
                            }
                        }
                    }
                    catch (Exception e)
                    {
                        // Any failure in the read cache path is logged, and the read continues
                        // with a ranged request to the server.
                        log.writeLog("ReadFile : error 5:" + e.Message + "\n" + e.StackTrace);
                    }

                    // etagString is shared on Form1, and an empty value is replaced by system.new
                    // here as in downloadFile.
                    if (Form1.etagString == "")
                    {
                        Form1.etagString = "system.new";
                    }

                    Stream stream = null;
                    FileStream fStream = null;
                    WebResponse response = null;

                    // The direct download URL carries the trimmed token and passes the item id as
                    // fi.
                    string remoteFilename = Form1.webRelayURL + "/webrelay/directdownload/" + Form1.tokenString.Trim() + "/?fi=" + item.id;
                    log.writeLog("ReadFile : remoteFilename = " + remoteFilename);
                    try
                    {

                        HttpWebRequest request = (HttpWebRequest)HttpWebRequest.Create(remoteFilename);

                        // The Cookie header reports Form1's last action command, time, delta and
                        // length. It also carries the version string, the OS major and minor
                        // version, and sequenceID.
                        request.Headers.Add("Cookie", "Cookie=OMNISTORE_VER=1_0;a=" + Form1.lastActionCommand + ";t=" + Form1.lastActionTime + ";d=" + Form1.lastActionDelta + ";l=" + Form1.lastActionLength + ";c=0;v=" + Form1.versionString + ";BRIVETIX_MANU=;BRIVETIX_PROD=;OS_VER=" + Environment.OSVersion.Version.Major + " " + Environment.OSVersion.Version.Minor + ";sid=" + Form1.sequenceID);

                        // A timeout of -1 waits without limit. A null Proxy sends the request
                        // straight to the relay, without the proxy settings downloadFileFromWeb
                        // applies.
                        request.Timeout = -1;
                        request.Proxy = null;
                        request.UserAgent = "Mozilla 5.0";

                        long requestedLength = 0;
                        // readBufferSize is a field, so it holds the buffer length of the latest
                        // read. The range and the requested length below are both based on
                        // buffer.Length, not BytesToRead.
                        readBufferSize = buffer.Length;

                        // A read at or past the end, such as offset 1,000 on a 1,000-byte file,
                        // returns 0 bytes before any request is made.
                        if (offset >= item.size)
                        {
                            log.writeLog("ReadFile : offset >= size");
                            readBytes = 0;
                            return;
                        }

                        // Clamp the request to the end of the file. For example, with size 1,000,
                        // offset 900 and a 4,096-byte buffer, requestedLength becomes 100, not
                        // 4,096.
                        if (offset + readBufferSize >= item.size)
                        {
                            //just reach the end of file
                            System.Reflection.MethodInfo addWithoutValidate = typeof(WebHeaderCollection).GetMethod("AddWithoutValidate", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance);
                            // Range is a restricted header for HttpWebRequest.Headers, and
                            // Headers.Add refuses it, so the non-public AddWithoutValidate is
                            // called through reflection. HTTP range ends are inclusive: size 1,000
                            // at offset 900 names bytes 900 to 1,000, while requestedLength stays
                            // 100, which caps what the loop takes.
                            object[] rangeHeaderArgs = new object[] { "Range", string.Format("bytes={0}-{1}", offset, (item.size)) };
                            addWithoutValidate.Invoke(request.Headers, rangeHeaderArgs);
                            requestedLength = (item.size) - (offset);
                        }
                        else
                        {
                            //not reaching the end of file
                            System.Reflection.MethodInfo addWithoutValidate = typeof(WebHeaderCollection).GetMethod("AddWithoutValidate", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance);
                            // Away from the end, offset 0 with a 4,096-byte buffer sends
                            // "bytes=0-4096", and requestedLength is 4,096.
                            object[] rangeHeaderArgs = new object[] { "Range", string.Format("bytes={0}-{1}", offset, (offset + readBufferSize)) };
                            addWithoutValidate.Invoke(request.Headers, rangeHeaderArgs);
                            requestedLength = readBufferSize;
                        }

                        log.writeLog("ReadFile : range setting ok");

                        if (request != null)
                        {
                            response = request.GetResponse();

                            if (response != null)
                            {
                                stream = response.GetResponseStream();

                                // item.readBuffer is emptied and its offset reset, while the
                                // downloaded bytes go straight into the caller's buffer.
                                item.readBufferOffset = 0;
                                item.readBuffer.SetLength(0);
                                item.readBuffer.Position = 0;

                                int bytesSize;
                                // Fill the caller's buffer until requestedLength bytes have arrived
                                // or the stream ends. Once sum reaches requestedLength, the
                                // requested count is 0, Read returns 0 and the loop stops.
                                do
                                {
                                    // Each Read continues at sum, so chunks land one after another
                                    // in the buffer. The count asked for shrinks as sum grows, so
                                    // the buffer is never overrun.
                                    bytesSize = stream.Read(buffer, (int)sum, (int)(requestedLength - sum));

                                    sum += bytesSize;
                                } while (bytesSize > 0);
                            }
                        }
                        // The response and stream are closed here on success and in both handlers
                        // below.
                        if (response != null) response.Close();
                        if (stream != null) stream.Close();
                        if (fStream != null) fStream.Close();

                    }
                    catch (WebException e)
                    {
                        // On a web error, and on any other error below, the method returns without
                        // setting readBytes.
                        log.writeLog("ReadFile : exception 2:" + e.Message + "\n" + e.StackTrace);
                        if (response != null) response.Close();
                        if (stream != null) stream.Close();
                        if (fStream != null) fStream.Close();
                        return;
                    }
                    catch (Exception e)
                    {

                        log.writeLog("ReadFile : exception :" + e.Message + "\n" + e.StackTrace);
                        if (response != null) response.Close();
                        if (stream != null) stream.Close();
                        if (fStream != null) fStream.Close();
                        return;
                    }

                    // readBytes is the number of bytes actually copied, which is less than
                    // requestedLength if the stream ended early.
                    readBytes = (int)sum;
                }
                catch (Exception e)
                {
                    log.writeLog("ReadFile : error :" + e.Message + "\n" + e.StackTrace);
                    readBytes = 0;
                    return;
                }
                log.writeLog("ReadFile complete");
            }
            catch (Exception e)
            {
                log.writeLog("ReadFile : error 5:" + e.Message + "\n" + e.StackTrace);
            }
        }

        // Returns "" once the file is downloaded, and null when it could not be.
        public string downloadFile(String downloadPath, String stringID)
        {
            // Without a token, no request can be built, so the download fails at once with null.
            if (Form1.tokenString == "") return null;
            if (Form1.etagString == "")
            {
                Form1.etagString = "system.new";
            }

            // transferOffset stays 0, so every attempt passes offset 0. downloadFileFromWeb then
            // recreates the local file from the start instead of appending to a partial copy.
            long transferOffset = 0;

            XmlDocument xdoc = new XmlDocument();
            try
            {
                bool success = false;
                int retries = 0;

                long length = transferOffset;

                while (!success)
                {
                    long sizeRead = 0;
                    // On success, downloadFileFromWeb returns the offset it was given, here 0,
                    // which is not -999 and so ends the loop.
                    sizeRead = downloadFileFromWeb(Form1.webRelayURL + "/webrelay/directdownload/" + Form1.tokenString + "/?fi=" + stringID, downloadPath, downloadPath, length);
                    // Only -999, from a non-web exception, is retried. -888 from a WebException
                    // fails the download, and any other return value ends the loop.
                    if (sizeRead == -888) return null;
                    if (sizeRead != -999)
                    {
                        success = true;
                    }
                    else
                    {
                        retries = retries + 1;
                        // The first 20 retries wait 3 s each. After them the download fails, so
                        // a lasting error, such as a locked cache file, does not hold the call.
                        if (retries <= 20)
                        {
                            Thread.Sleep(3000);
                        }
                        else
                        {
                            return null;
                        }
                    }
                }
                retries = 0;

                return "";

            }
            catch (Exception)
            {
                return null;
            }
        }


        /// <summary>
        /// Copies the whole response for remoteFilename into localFilename. It returns the offset
        /// passed in on success, -888 after a WebException and -999 after any other exception,
        /// closing every open stream on each path.
        /// </summary>
        public long downloadFileFromWeb(String remoteFilename, String localFilename, String originalFilename, long offset)
        {
            long length = offset;

            // Assign values to these objects here so that they can
            // be referenced in the catch blocks
            Stream strmRemote = null;
            FileStream strmLocal = null;
            WebResponse response = null;

            try
            {

                HttpWebRequest req = (HttpWebRequest)HttpWebRequest.Create(remoteFilename);

                // The long Cookie form, with the last action fields, is sent only when
                // lastActionCommand contains /webrelay/directdownload. Otherwise only the version,
                // OS version and sequenceID are sent.
                if (Form1.lastActionCommand.Contains("/webrelay/directdownload"))
                {
                    req.Headers.Add("Cookie", "Cookie=OMNISTORE_VER=1_0;a=" + Form1.lastActionCommand + ";t=" + Form1.lastActionTime + ";d=" + Form1.lastActionDelta + ";l=" + Form1.lastActionLength + ";c=0;v=" + Form1.versionString + ";BRIVETIX_MANU=;BRIVETIX_PROD=;OS_VER=" + Environment.OSVersion.Version.Major + " " + Environment.OSVersion.Version.Minor + ";sid=" + Form1.sequenceID);
                }
                else
                {
                    req.Headers.Add("Cookie", "Cookie=OMNISTORE_VER=1_0;c=0;v=" + Form1.versionString + ";BRIVETIX_MANU=;BRIVETIX_PROD=;OS_VER=" + Environment.OSVersion.Version.Major + " " + Environment.OSVersion.Version.Minor + ";sid=" + Form1.sequenceID);
                }

                req.Timeout = -1;

                WebProxy proxy;
                Microsoft.Win32.RegistryKey settingsKey;

                String useProxy = "";
                String proxyUID = "";
                String proxyPassword = "";
                String proxyUrl = "";
                String proxyPort = "";
                String proxyDomain = "";


                // CreateSubKey opens the settings key under the current user, creating it if it is
                // missing, so the reads below do not need a null check on the key.
                settingsKey = Registry.CurrentUser.CreateSubKey("Software\\OBSAZA\\OmniStore\\LorraVel");
                try
                {
                    // The upload speed value is converted and not kept, but a value that is not a
                    // numeric string throws here. Any throw in this block sets useProxy to "N" and
                    // the other settings to empty strings. A missing value reads as null, which
                    // the string casts pass through and Convert.ToInt32 turns into 0.
                    Convert.ToInt32((string)settingsKey.GetValue("UploadSpeedInKbps"));
                    useProxy = (string)settingsKey.GetValue("UseProxy");
                    proxyUID = (string)settingsKey.GetValue("ProxyUID");
                    proxyPassword = (string)settingsKey.GetValue("ProxyPassword");
                    proxyUrl = (string)settingsKey.GetValue("ProxyUrl");
                    proxyPort = (string)settingsKey.GetValue("ProxyPort");
                }
                catch (Exception)
                {
                    useProxy = "N";
                    proxyUID = "";
                    proxyPassword = "";
                    proxyUrl = "";
                    proxyPort = "";
                }
                settingsKey.Close();
                settingsKey = null;

                if (useProxy == "Y")
                {
                    ServicePointManager.Expect100Continue = false;
                    string proxyString = "http://" + proxyUrl + ":" + proxyPort + "/";
                    proxy = new WebProxy(proxyString);

                    if (proxyUID.Length > 0)
                    {
                        System.Net.NetworkCredential credential = new System.Net.NetworkCredential(proxyUID, proxyPassword);
                        if (proxyDomain.Length > 0)
                        {
                            credential.Domain = proxyDomain;
                        }

                        proxy.Credentials = credential;
                    }
                    req.Proxy = proxy;
                }
                else if (useProxy == "A")
                {
                    Microsoft.Win32.RegistryKey internetSettingsKey;
                    Int32 enableProxy = 0;
                    String serverProxy = "";
                    internetSettingsKey = Registry.CurrentUser.CreateSubKey("Software\\Microsoft\\Windows\\CurrentVersion\\Internet Settings\\");
                    try
                    {
                        // A missing ProxyEnable reads as null, and unboxing it to Int32 throws,
                        // which the catch turns into no proxy.
                        enableProxy = (Int32)internetSettingsKey.GetValue("ProxyEnable");
                        serverProxy = (string)internetSettingsKey.GetValue("ProxyServer");

                        string[] proxyTmp = serverProxy.Split(';');
                        for (int i = 0; i < proxyTmp.Length; i++)
                        {
                            if (proxyTmp[i].IndexOf("http=") >= 0)
                            {
                                serverProxy = proxyTmp[i].Substring(proxyTmp[i].IndexOf("http=") + 5);
                            }
                        }
                    }
                    catch (Exception)
                    {
                        enableProxy = 0;
                        serverProxy = "";
                    }
                    internetSettingsKey.Close();
                    // The system proxy is used only when ProxyEnable is 1, and it is sent the
                    // default network credentials of the running user.
                    if (enableProxy == 1)
                    {
                        ServicePointManager.Expect100Continue = false;
                        proxy = new WebProxy(serverProxy);
                        proxy.Credentials = CredentialCache.DefaultNetworkCredentials;
                        req.Proxy = proxy;
                    }
                    else
                    {
                        req.Proxy = null;
                    }
                }
                else
                {
                    // Any other useProxy value, including "N" from a failed settings read,
                    // connects with no proxy.
                    req.Proxy = null;
                }

                req.UserAgent = "Mozilla 5.0";

                DateTime downloadStartTimeTick = DateTime.Now;

                // Set values for the remote and local streams to the contents
                // of the response and the opening of the local file stream.
                if (req != null)
                {
                    response = req.GetResponse();
                    long fileLength;
                    fileLength = response.ContentLength;
                    if (response != null)
                    {
                        strmRemote = response.GetResponseStream();
                        // Offset 0 creates or truncates the local file. Any other offset opens it
                        // in Append mode, and the new bytes go after whatever the file already
                        // holds.
                        if (offset == 0)
                        {
                            strmLocal = File.Create(localFilename);
                        }
                        else
                        {
                            strmLocal = new FileStream(localFilename, FileMode.Append);
                        }

                        // Loop through the download stream, reading segments of the file
                        // into the buffer, then writing the buffered contents into the
                        // local file stream.

                        byte[] buffer = new byte[1024];
                        int bytesRead;
                        do
                        {
                            // Data is copied in 1 KB chunks until Read returns 0. That final pass
                            // writes 0 bytes.
                            bytesRead = strmRemote.Read(buffer, 0, buffer.Length);
                            strmLocal.Write(buffer, 0, bytesRead);
                        }
                        while (bytesRead > 0);
                    }
                }

                if (response != null) response.Close();
                if (strmRemote != null) strmRemote.Close();
                if (strmLocal != null) strmLocal.Close();
            }
            catch (System.Net.WebException)
            {
                // The handlers close what was opened but do not delete the local file, so a failed
                // download can leave a partial file for the caller to remove.
                if (response != null) response.Close();
                if (strmRemote != null) strmRemote.Close();
                if (strmLocal != null) strmLocal.Close();
                return -888;
            }
            catch (Exception)
            {
                if (response != null) response.Close();
                if (strmRemote != null) strmRemote.Close();
                if (strmLocal != null) strmLocal.Close();
                return -999;
            }
            // The return value is the offset passed in, not the byte count, so a fresh download
            // reports 0.
            return length;
        }

        private void CbFsWriteFile(
            object sender,
            CallbackFS.CbFsFileInfo FileInfo,
            long offset,
            Byte[] buffer,
            int BytesToWrite,
            ref int writtenBytes)
        {
            // Pass-through write: seek to offset and write BytesToWrite bytes. The count reported
            // is how far the position moved, and Flush pushes the data into the backing file at
            // once.
            if (applicationType == "2")
            {
                long pos = 0;
                writtenBytes = 0;
                GCHandle gch = GCHandle.FromIntPtr(FileInfo.UserContext);
                FileStreamContext fsc = (FileStreamContext)gch.Target;
                FileStream FS = fsc.hStream;
                if (FS.SafeFileHandle.IsInvalid)
                {
                    throw new IOException("Could not open file stream.", new Win32Exception());
                }

                FS.Seek(offset, System.IO.SeekOrigin.Begin);
                pos = FS.Position;
                FS.Write(buffer, 0, BytesToWrite);
                writtenBytes = (Int32)(FS.Position - pos);
                FS.Flush();
                return;
            }

            String path = FileInfo.FileName;

            log.writeLog("WriteFile start: " + path + " " + offset + " " + (Single)buffer.Length);

            try
            {
                itemStorage item = (itemStorage)itemList[path.ToLower()];
                // An unknown path writes nothing and leaves writtenBytes as passed in.
                if (item == null)
                {
                    return;
                }

                System.Security.Cryptography.SHA1 sha1 = new System.Security.Cryptography.SHA1CryptoServiceProvider();
                // The same cache name as in CbFsCloseFile and CbFsReadFile, so the bytes written
                // here are what those methods later read and upload.
                String randomWriteTempFile = BitConverter.ToString(sha1.ComputeHash(System.Text.Encoding.UTF8.GetBytes(Form1.userID + path.ToLower()))).Replace("-", "");
                sha1 = null;
                // The first write of a transaction loads the whole existing file into the write
                // cache. Writes at any offset then land on the current content, and CloseFile
                // uploads a complete file. A newly created file, still under the placeholder id
                // system.new, skips the download. If the download fails, its partial copy is
                // deleted and nothing is written.
                if (item.transactionID != "1")
                {
                    if (!item.isCreate && item.id != "system.new")
                    {
                        // we have to download the entire file
                        File.Delete(randomWriteTempFolder + randomWriteTempFile);
                        if (downloadFile(randomWriteTempFolder + randomWriteTempFile, item.id) == null)
                        {
                            File.Delete(randomWriteTempFolder + randomWriteTempFile);
                            return;
                        }
                    }
                    // From here on, transactionID "1" makes CbFsReadFile serve this file from the
                    // write cache and CbFsCloseFile upload it. item.writeBuffer is emptied, while
                    // the written bytes go to the cache file.
                    item.isOpen = true;
                    item.transactionID = "1";
                    item.writeBuffer.Position = 0; item.writeBuffer.SetLength(0);
                }

                // OpenOrCreate covers a new file that had no download. FileShare.ReadWrite lets
                // other handles keep the cache open while this write runs.
                FileStream fStream = new FileStream(randomWriteTempFolder + randomWriteTempFile, FileMode.OpenOrCreate, FileAccess.Write, FileShare.ReadWrite);
                // A write past the current end grows the cache first. For example, a 1,000-byte
                // cache written at offset 900 with a 4,096-byte buffer becomes 4,996 bytes, while
                // a write inside the file keeps its length.
                if (offset + buffer.Length > fStream.Length)
                {
                    fStream.SetLength(offset + buffer.Length);
                }
                // The whole buffer, buffer.Length bytes, is written and reported, not
                // BytesToWrite.
                fStream.Position = offset; fStream.Write(buffer, 0, buffer.Length);
                writtenBytes = buffer.Length;

                // item.size follows the cache length, so file information and reads report the
                // edited size before any upload.
                item.size = fStream.Length;

                fStream.Close(); fStream = null;

                return;
            }
            catch (Exception e)
            {
                // On an error, the write is logged, and writtenBytes keeps whatever value it had.
                log.writeLog("WriteFile error: " + e.Message + " " + e.StackTrace);
            }
        }



        ///	<param name="sender">The CallbackFileSystem object that fired the event.</param>
        ///	<param name="path">The path of the file for which information is requested.</param>
        ///	<param name="FileExists">Indicates whether the file exists.</param>
        ///	<param name="CreationTime">The file's creation date and time.</param>
        ///	<param name="LastAccessTime">The file's last access date and time.</param>
        ///	<param name="LastWriteTime">The file's last modification date and time.</param>
        ///	<param name="EndOfFile">The file's size in bytes.</param>
        ///	<param name="AllocationSize">The file's allocated size in bytes.</param>
        ///	<param name="FileId">The file's unique identifier. This value is unique in the current volume, and does not change for the lifetime of the file.</param>
        ///	<param name="Attributes">The file's attributes.</param>
        ///	<param name="ShortFileName">The file's short (eight plus three) name.</param>
        ///	<param name="RealFileName">The file's real name.</param>
        ///	<remarks>
        ///	The CallbackFileSystem component calls this method when an application or a component needs information about a particular file, such as its size or creation date. Information is supplied in the CreationTime, EndOfFile and Attributes parameters, in addition to other miscellaneous information.
        ///	</remarks>
        private void CbFsGetFileInfo(
            object sender,
            String path,
            ref bool FileExists,
            ref DateTime CreationTime,
            ref DateTime LastAccessTime,
            ref DateTime LastWriteTime,
            ref long EndOfFile,
            ref long AllocationSize,
            ref CallbackFS.CBFS_LARGE_INTEGER FileId,
            ref uint Attributes,
            ref string ShortFileName,
            ref string RealFileName)
        {
            // Any exception is swallowed, leaving the ref parameters as they were set before the
            // failure.
            try
            {
                if (stringDebug > 0)
                {
                    log.writeLog("GetFileInformation :" + path);
                }
                // Metadata comes only from itemList, so no request is made to the server here.
                itemStorage item = (itemStorage)itemList[path.ToLower()];
                if (item != null)
                {
                    FileExists = true;
                    long ticks = 0;
                    // lastAccessTime is in UTC seconds, and a tick is 100 ns, so the seconds are
                    // scaled by 10,000,000. The machine's UTC offset gives local time, as in the
                    // directory listing. For example, lastAccessTime 100 at UTC+8 gives
                    // unix_start_time plus 28,900 seconds.
                    ticks = (item.lastAccessTime + (int)(DateTime.Now - DateTime.UtcNow).TotalSeconds) * 10000000 + unix_start_time.Ticks;
                    DateTime localTime = new DateTime(ticks);
                    // FILE items are reported with Normal attributes, and every other type gets
                    // FILE_WRITE_EA.
                    if (item.type == "FILE")
                    {
                        Attributes = (uint)FileAttributes.Normal;
                    }
                    else
                    {
                        Attributes = FILE_WRITE_EA;
                    }

                    // All three times come from lastAccessTime. EndOfFile and AllocationSize both
                    // equal item.size, while FileId, ShortFileName and RealFileName are left as
                    // passed in.
                    CreationTime = localTime;
                    LastAccessTime = localTime;
                    LastWriteTime = localTime;
                    EndOfFile = item.size;
                    AllocationSize = EndOfFile;
                    if (stringDebug > 0)
                    {
                        log.writeLog("GetFileInformation :" + path + ", FileExists = true");
                    }
                }
                else
                {
                    // A path missing from itemList is reported as not existing, with the other ref
                    // values left untouched.
                    FileExists = false;
                    if (stringDebug > 0)
                    {
                        log.writeLog("GetFileInformation :" + path + ", FileExists = false");
                    }
                }
            }
            catch
            { }
        }
    }
}
