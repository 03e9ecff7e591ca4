/*
 * Serves the virtual drive's directory listing, delete, rename or move, end-of-file and volume
 * callbacks. Each request is mapped onto itemList, a table of item entries keyed by lowercase
 * path, and onto XML requests posted to infoRelayURL. Listing takes a folder's browse XML, either
 * fetched or cached on its entry, and hands it to a DirectoryEnumerationContext that a GCHandle
 * keeps alive from call to call until its entries run out or the enumeration is closed. Delete and
 * rename remove or re-key itemList entries only after a status 0 reply, except where a read-only
 * entry is dropped. Listing answers a status 2 reply by requesting a new token and retrying once,
 * while delete and rename clear tokenString and etagString. Changes that touch a folder set its
 * lastFolderBrowseTime to 0 so that its next listing fetches again instead of using the cache.
 */
using System;
using System.IO;
using System.Collections;
using System.Collections.Specialized;
using System.Text;
using System.Xml;
using System.Security.Cryptography;
using System.Runtime.InteropServices;

using System.Data.SqlClient;

using RalvoRio.Obsaza.Utility;

namespace RalvoRio
{
	public partial class Form1 : System.Windows.Forms.Form
	{
	    /// <summary>
	    /// Runs once per directory entry: each call copies at most one entry into the ref
	    /// parameters and sets FileFound false when none is left. When UserContext is zero on
	    /// entry, the call builds a DirectoryEnumerationContext from the folder's browse XML and
	    /// stores a GCHandle to it in UserContext. Later calls of the same enumeration resume from
	    /// that context.
	    /// </summary>
	    private void CbFsEnumerateDirectory(object sender, CallbackFS.CbFsFileInfo DirectoryInfo,
	        CallbackFS.CbFsHandleInfo HandleInfo, CallbackFS.CbFsDirectoryEnumerationInfo EnumerationInfo,
	        string Mask, int Index, bool Restart, ref bool FileFound, ref string FileName, ref string ShortFileName,
	        ref DateTime CreationTime, ref DateTime LastAccessTime, ref DateTime LastWriteTime, ref long EndOfFile,
	        ref long AllocationSize, ref CallbackFS.CBFS_LARGE_INTEGER FileId, ref uint FileAttributes)
	    {
            string directoryName = DirectoryInfo.FileName;

	        log.writeLog("EnumerateDirectory: " + directoryName + " mask:" + Mask);

	        DirectoryEnumerationContext context = null;
            string responseXML = "";
            string mFolderId = "";
            itemStorage folderItem;

	        GCHandle contextHandle;
            GCHandle previousHandle;
	        GCHandle staleHandle;


	        // A restart asks for the listing from the top, so a context left from an earlier pass
	        // is freed and UserContext cleared. The block below then builds a new context from
	        // fresh or cached browse data.
	        if (Restart && EnumerationInfo.UserContext != IntPtr.Zero)
	        {
	            previousHandle = GCHandle.FromIntPtr(EnumerationInfo.UserContext);
	            if (previousHandle.IsAllocated)
	            {
	                staleHandle = GCHandle.FromIntPtr(EnumerationInfo.UserContext);
	                staleHandle.Free();
	            }
	            EnumerationInfo.UserContext = System.IntPtr.Zero;
	        }


	        // UserContext is zero when no context exists yet for this enumeration, either on its
	        // first call or after a restart.
	        if (EnumerationInfo.UserContext.Equals(System.IntPtr.Zero))
	        {
	            // An empty etagString is replaced with "system.new" before it goes into the scrip
	            // element of the browse request.
	            if (etagString == "")
	            {
	                etagString = "system.new";
	            }

	            long lastFolderBrowseTime = 0;

                XmlDocument tempDoc = new XmlDocument();
	            // itemList is keyed by lowercase path, so the directory name is lowercased for the
	            // lookup. The folder needs an entry, because its fields are read right after the
	            // cast and a null entry would throw there.
	            folderItem = (itemStorage)itemList[directoryName.ToLower()];

	            lastFolderBrowseTime = folderItem.lastFolderBrowseTime;

	            mFolderId = folderItem.id;

	            // The folder whose id is "top" is listed from topXML, with no server request and
	            // no cache timing.
	            if (mFolderId == "top")
	            {
	                responseXML = topXML;
	            }
	            else
	            {
	                // The browse XML is fetched again when the cache is empty or older than
	                // folderBrowseCacheExpireSeconds. The age is the current count of seconds
	                // since unix_start_time minus lastFolderBrowseTime. With lastFolderBrowseTime
	                // 1000, a current count of 1100 and an expiry of 60, the age is 100, which
	                // exceeds 60, so the server is asked again. A lastFolderBrowseTime of 0, as
	                // delete and rename set on a parent folder, makes the age the whole count of
	                // seconds.
	                if ((System.Convert.ToUInt32((DateTime.Now - unix_start_time).TotalSeconds - lastFolderBrowseTime) >
	                     this.folderBrowseCacheExpireSeconds) || folderItem.folderBrowseCache == null ||
	                    folderItem.folderBrowseCache == "")
	                {
	                    /* get file list */
                        log.writeLog(System.DateTime.Now + " folderBrowse start :" + directoryName);
                        string mXML;
	                    // Group-aware folders add an isgroupaware element set to 1; otherwise the
	                    // two browse requests are the same.
	                    if (folderItem.isgroupaware)
	                    {
	                        mXML = "<browse><token>" + tokenString + "</token><scrip>" + etagString +
	                               "</scrip><userid>" + userID + "</userid><folderid>" +
	                               mFolderId + "</folderid><language>" + userLanguage +
	                               "</language><isgroupaware>1</isgroupaware></browse>";
	                    }
	                    else
	                    {
	                        mXML = "<browse><token>" + tokenString + "</token><scrip>" + etagString +
	                               "</scrip><userid>" + userID + "</userid><folderid>" +
	                               mFolderId + "</folderid><language>" + userLanguage + "</language></browse>";
	                    }
	                    // postData returns the reply text. The reply is judged by searching it for
	                    // status elements, not by parsing it.
	                    responseXML = postData(Form1.infoRelayURL + "/folder/browse/", mXML);

	                    // A status 2 reply leads to requestToken and one more request, rebuilt so
	                    // that it carries the new tokenString. The second reply is used whatever
	                    // its status.
	                    if (responseXML.IndexOf("<status>2</status>") != -1)
	                    {
	                        this.requestToken();

	                        if (folderItem.isgroupaware)
	                        {
	                            mXML = "<browse><token>" + tokenString + "</token><scrip>" + etagString +
	                                   "</scrip><userid>" + userID + "</userid><folderid>" +
	                                   mFolderId + "</folderid><language>" + userLanguage +
	                                   "</language><isgroupaware>1</isgroupaware></browse>";
	                        }
	                        else
	                        {
	                            mXML = "<browse><token>" + tokenString + "</token><scrip>" + etagString +
	                                   "</scrip><userid>" + userID + "</userid><folderid>" +
	                                   mFolderId + "</folderid><language>" + userLanguage + "</language></browse>";
	                        }
	                        responseXML = postData(Form1.infoRelayURL + "/folder/browse/", mXML);
	                    }

	                    // A reply without status 0, including a second failure after the token
	                    // refresh, clears the folder's cache, stamps the time and returns before
	                    // any context exists, so no entry fields are set by this call.
	                    if (responseXML.IndexOf("<status>0</status>") == -1)
	                    {
                            //error-ed
	                        folderItem.folderBrowseCache = "";
                            // The cache is now empty, so by the condition above the next listing
                            // fetches again even within the expiry time.
                            folderItem.lastFolderBrowseTime = System.Convert.ToUInt32((DateTime.Now - unix_start_time).TotalSeconds);
	                        return;
	                    }
	                    else
	                    {
	                        if (responseXML == "")
	                        {
	                            responseXML = folderItem.folderBrowseCache;
	                        }
	                        else
	                        {
	                            // A good reply replaces the cache, so listings within
	                            // folderBrowseCacheExpireSeconds reuse it without a request.
	                            folderItem.folderBrowseCache = responseXML;
	                        }

	                        folderItem.lastFolderBrowseTime = System.Convert.ToUInt32((DateTime.Now - unix_start_time).TotalSeconds);
	                    }
	                }
	                else
	                {
	                    log.writeLog(System.DateTime.Now + " folderBrowse start using cache:" + directoryName);
	                    // The cache is fresh and non-empty, so it is used as the browse XML
	                    // without any request.
	                    responseXML = folderItem.folderBrowseCache;
	                }
	            }

                // The context gets the browse XML, the mask, itemList, the folder path and id, the
                // team folder id and the group-aware flag. It hands entries back one at a time
                // through GetNextFileInfo.
                context = new DirectoryEnumerationContext(responseXML, Mask, this.itemList,
                    directoryName, mFolderId,this.getTeamFolderID(), folderItem.isgroupaware);

	            // GCHandle.Alloc keeps the context reachable while only its pointer is stored in
	            // UserContext, which comes back on each later call of this enumeration. The handle
	            // is freed below when the entries run out, on a restart, or in
	            // CbFsCloseDirectoryEnumeration.
	            contextHandle = GCHandle.Alloc(context);
	            EnumerationInfo.UserContext = GCHandle.ToIntPtr(contextHandle);
	        }
	        else
	        {
	            // Later calls rebuild the handle from the stored pointer and read the same
	            // context, so GetNextFileInfo continues where the previous call stopped.
	            contextHandle = GCHandle.FromIntPtr(EnumerationInfo.UserContext);
	            context = (DirectoryEnumerationContext) contextHandle.Target;
	        }

	        FileInformation info;
	        // The loop pulls entries until it finds one that is neither "." nor "..", so those two
	        // are never reported. If the context runs dry first, FileFound ends false.
	        FileFound = false;
	        while ((FileFound = context.GetNextFileInfo(out info)) != false)
	        {
	            if (info.FileName != "." && info.FileName != "..")
	                break;
	        }

	        // Only the first usable entry is copied out; ShortFileName is left as the caller
	        // passed it.
	        if (FileFound)
	        {
	            FileName = info.FileName;
	            CreationTime = info.CreationTime;
	            LastAccessTime = info.LastAccessTime;
	            LastWriteTime = info.LastWriteTime;
	            // Directories report a size of 0 and files their Length. AllocationSize is the
	            // same value, so a 5000-byte file reports 5000 for both.
	            if ((info.Attributes & System.IO.FileAttributes.Directory) != 0)
	            {
	                EndOfFile = 0;
	            }
	            else
	            {
	                EndOfFile = info.Length;
	            }
	            AllocationSize = EndOfFile;
	            // FileId is reported as 0 for every entry.
	            FileId.QuadPart = 0;
	            // The System.IO.FileAttributes flags pass through as their numeric value.
	            FileAttributes = System.Convert.ToUInt32(info.Attributes);
	            return;
	        }

	        // With no entry left, the handle is freed and UserContext cleared. A later call then
	        // starts a new context, and CbFsCloseDirectoryEnumeration finds nothing to free.
	        GCHandle finishedHandle = GCHandle.FromIntPtr(EnumerationInfo.UserContext);
	        if (finishedHandle.IsAllocated)
	        {
	            finishedHandle.Free();
	        }
	        EnumerationInfo.UserContext = System.IntPtr.Zero;

	        return;
	    }

	    /// <summary>
	    /// Only logs the request; the times and attributes passed in are not stored anywhere.
	    /// </summary>
	    private void CbFsSetFileAttributes(object sender, CallbackFS.CbFsFileInfo FileInfo, CallbackFS.CbFsHandleInfo HandleInfo, DateTime CreationTime, DateTime LastAccessTime, DateTime LastWriteTime, uint Attributes)
		{
			string fileName = FileInfo.FileName;
			RalvoRio.Obsaza.Utility.log.writeLog("CbFsSetFileAttributes: " + fileName);
		}

	    /// <summary>
	    /// Deletes a file or folder on the server and, after a status 0 reply, drops it from
	    /// itemList. Folders go to the folder remove endpoint and also lose every key under them.
	    /// Files go to the file remove endpoint and are refused when their entry is missing or
	    /// read-only. Failures are only logged, because the method has no result or ref parameter
	    /// to report them through.
	    /// </summary>
	    private void CbFsDeleteFile(object sender, CallbackFS.CbFsFileInfo FileInfo)
        {

            string fileName = FileInfo.FileName;

            // The entry may be null. A null entry takes the file branch, which logs that the file
            // was not found and returns.
            itemStorage tempItem = (itemStorage)itemList[fileName.ToLower()];

            RalvoRio.Obsaza.Utility.log.writeLog(System.DateTime.Now + " CbFsDeleteFile :" + fileName);
            if (tempItem != null && tempItem.type == "FOLDER")
            {
                // The parent path is split off at the last backslash. "\docs\old" gives "\docs",
                // and a path whose only backslash is its first character gives "\". When the last
                // backslash ends the path, the result is the path without it, so "\docs\old\"
                // gives "\docs\old".
                string mFolderPath = fileName;
                int mSlashIndex = mFolderPath.LastIndexOf("\\");
                string mParentFolderPath ;

                if (mSlashIndex == (mFolderPath.Length - 1))
                {
                    if (mSlashIndex == 0)
                    {
                        mParentFolderPath = "\\";
                    }
                    else
                    {
                        mParentFolderPath = mFolderPath.Substring(0, mFolderPath.Length - 1);
                    }

                }
                else
                {
                    if (mSlashIndex == 0)
                    {
                        mParentFolderPath = "\\";
                    }
                    else
                    {
                        mParentFolderPath = mFolderPath.Substring(0, mSlashIndex);
                    }
                }

               
                itemStorage parentItem;
                // The parent is looked up as written and, if missing and ending in a backslash,
                // once more without that backslash.
                parentItem = (itemStorage)itemList[mParentFolderPath.ToLower()];
                if ((parentItem == null) && (mParentFolderPath.EndsWith("\\") == true))
                {
                    parentItem = (itemStorage)itemList[mParentFolderPath.ToLower().Substring(0,mParentFolderPath.Length-1)];
                }

                // Without a parent entry the folder is neither sent to the server nor removed from
                // itemList.
                if (parentItem == null)
                {
                    log.writeLog(System.DateTime.Now +" DeleteDirectory not start tempItem null:" + fileName);
                    return;
                }

                // Setting lastFolderBrowseTime to 0 makes the parent's next listing fetch from the
                // server. Here it happens before the remove request, so it holds even if the
                // removal fails.
                parentItem.lastFolderBrowseTime = 0;

                RalvoRio.Obsaza.Utility.log.writeLog(System.DateTime.Now +" DeleteDirectory start :" + fileName);

                try
                {
                    tempItem = (itemStorage)itemList[fileName.ToLower()];
                    /* delete folder */
                    string mXML;
                    String responseXML;
                    if (Form1.etagString == "")
                    {
                        Form1.etagString = "system.new";
                    }
                    XmlDocument xmlDoc = new XmlDocument();

                    // tempItem.id names the folder in the remove request, and group-aware entries
                    // add the isgroupaware element.
                    if (tempItem.isgroupaware)
                    {
                        mXML = "<remove><token>" + tokenString + "</token><scrip>" + etagString + "</scrip><userid>" + userID + "</userid><id>" + tempItem.id + "</id><isgroupaware>1</isgroupaware></remove>";
                    }
                    else
                    {
                        mXML = "<remove><token>" + tokenString + "</token><scrip>" + etagString + "</scrip><userid>" + userID + "</userid><id>" + tempItem.id + "</id></remove>";
                    }
                    responseXML = postData(Form1.infoRelayURL + "/folder/remove/", mXML);

                    // A status 2 reply clears both tokenString and etagString. Unlike listing, no
                    // new token is requested here.
                    if (responseXML.IndexOf("<status>2</status>") != -1)
                    {
                        //token Error
                        tokenString = "";
                        etagString = "";

                    }
                  
                    try
                    {
                        // The text of the reply's remove/scrip element becomes the new etagString.
                        // A reply that does not parse, or lacks that element, leaves etagString as
                        // it is at this point and only logs.
                        xmlDoc.LoadXml(responseXML);
                        XmlNodeList nodes = xmlDoc.SelectNodes("remove");
                        etagString = nodes.Item(0).SelectNodes("scrip").Item(0).InnerText;
                    }
                    catch
                    {
                        log.writeLog("DeleteFile error re-xml errror");
                    }

                    // Success is judged by the status text alone, whether or not the reply parsed.
                    if (responseXML.IndexOf("<status>0</status>") >= 0)
                    {
                        //success
                        string mkey;
                        ArrayList tempList = new ArrayList();
                        // The keys are copied to an array first, so removing entries inside the
                        // loop does not disturb the iteration.
                        object[] keys = new object[itemList.Keys.Count];
                        itemList.Keys.CopyTo(keys, 0);
                        foreach (object obj in keys)
                        {
                            // The backslash in the prefix keeps a sibling such as "\docs\old2"
                            // from matching when "\docs\old" is deleted, while "\docs\old\a.txt"
                            // matches.
                            mkey = (string)obj;
                            try
                            {
                                // The folder's key and every key under it are removed, and each
                                // removed size is added back to freeSpace.
                                if (mkey == fileName.ToLower() || mkey.StartsWith(fileName.ToLower() + "\\"))
                                {
                                    // A failure on one key is swallowed by the empty catch, so the
                                    // remaining keys are still processed.
                                    tempItem = (itemStorage)itemList[mkey.ToLower()];
                                    freeSpace = freeSpace + tempItem.size;
                                    this.itemList.Remove(mkey.ToLower());
                                }
                            }
                            catch
                            {

                            }
                        
                        }

                        // The parent's listing cache was already reset before the request, so no
                        // reset is needed here.
                        log.writeLog("DeleteFolder ok:" + fileName);


                    }


                }
                catch (Exception e)
                {
                    log.writeLog("OnRemoveDirectory error:" + e.Message + "\n" + e.StackTrace);
                }


                /* end of delete folder */
            }
            else
            {

                try
                {

                    log.writeLog(System.DateTime.Now + " DeleteFile start :" + fileName);

                    // The entry is read again under the lowercase key. A missing or read-only
                    // entry returns with only a log line, and nothing is sent to the server.
                    tempItem = (itemStorage)itemList[fileName.ToLower()];

                    if (tempItem == null)
                    {
                        /* file not exist */
                        log.writeLog(System.DateTime.Now + " DeleteFile ERROR_FILE_NOT_FOUND :" + fileName);

                        return;
                    }

                    if (tempItem.isReadOnly == true)
                    {
                        /* error */
                        log.writeLog(System.DateTime.Now + " DeleteFile ERROR_ACCESS_DENIED :" + fileName);

                        return;
                    }

                    log.writeLog("DeleteFile 0:" + fileName);

                    /* delete file */
                    string mXML;
                    string responseXML;
                    if (Form1.etagString == "")
                    {
                        Form1.etagString = "system.new";
                    }
                    XmlDocument xmlDoc = new XmlDocument();


                    // Same remove request form as for folders, but posted to the file endpoint.
                    if (tempItem.isgroupaware)
                    {
                        mXML = "<remove><token>" + tokenString + "</token><scrip>" + etagString + "</scrip><userid>" + userID + "</userid><id>" + tempItem.id + "</id><isgroupaware>1</isgroupaware></remove>";
                    }
                    else
                    {
                        mXML = "<remove><token>" + tokenString + "</token><scrip>" + etagString + "</scrip><userid>" + userID + "</userid><id>" + tempItem.id + "</id></remove>";
                    }
                    log.writeLog("DeleteFile 1:" + tempItem.id);

                    responseXML = postData(Form1.infoRelayURL + "/file/remove/", mXML);
                    
                    log.writeLog("DeleteFile 2:" + responseXML);

                    // Same token handling as the folder branch: status 2 clears tokenString and
                    // etagString.
                    if (responseXML.IndexOf("<status>2</status>") != -1)
                    {
                        //token Error
                        tokenString = "";
                        etagString = "";

                    }
                    

                    try
                    {
                        // Same scrip handling as the folder branch; a reply that fails to parse is
                        // only logged.
                        xmlDoc.LoadXml(responseXML);
                        XmlNodeList nodes = xmlDoc.SelectNodes("remove");
                        etagString = nodes.Item(0).SelectNodes("scrip").Item(0).InnerText;
                    }
                    catch
                    {
                        RalvoRio.Obsaza.Utility.log.writeLog("DeleteFile error re-xml errror");
                    }
                    if (responseXML.IndexOf("<status>0</status>") >= 0)
                    {
                        //success
                        if (stringDebug > 3)
                        {
                            RalvoRio.Obsaza.Utility.log.writeLog("DeleteFile 1");
                        }
                        // The lines printed when stringDebug is over 3 only trace progress. The
                        // state changes are the freeSpace update, the key removal and the parent
                        // reset.
                        freeSpace = freeSpace + tempItem.size;
                        if (stringDebug > 3)
                        {
                            RalvoRio.Obsaza.Utility.log.writeLog("DeleteFile 2");
                        }
                        itemList.Remove(fileName.ToLower());
                        if (stringDebug > 3)
                        {
                            RalvoRio.Obsaza.Utility.log.writeLog("DeleteFile 3");
                        }
                        // Rebuilds the parent key, this time with a trailing backslash.
                        // "\docs\a.txt" gives mKey "\docs\" and mFileName "a.txt", and "\a.txt"
                        // gives "\" and "a.txt". A path that ends in a backslash gives that same
                        // path as mKey and an empty mFileName.
                        string mFileName;
                        string mKey;
                        string mFolderPath = fileName;
                        int mSlashIndex = mFolderPath.LastIndexOf("\\");
                        if (mSlashIndex == (mFolderPath.Length - 1))
                        {
                            if (stringDebug > 3)
                            {
                                RalvoRio.Obsaza.Utility.log.writeLog("DeleteFile 3 :1");
                            }
                            if (mSlashIndex == 0)
                            {
                                mKey = "\\";
                            }
                            else
                            {
                                mKey = mFolderPath.Substring(0, mFolderPath.Length - 1) + "\\";
                            }
                            mFileName = "";
                            if (stringDebug > 3)
                            {
                                RalvoRio.Obsaza.Utility.log.writeLog("DeleteFile 3 key:" + mKey);
                            }

                        }
                        else
                        {
                            if (mSlashIndex == 0)
                            {
                                if (stringDebug > 3)
                                {
                                    RalvoRio.Obsaza.Utility.log.writeLog("DeleteFile 3 :2");
                                }
                                mKey = "\\";
                                mFileName = mFolderPath.Substring(1, mFolderPath.Length - 1);
                                if (stringDebug > 3)
                                {
                                    RalvoRio.Obsaza.Utility.log.writeLog("DeleteFile 3 key:" + mKey);
                                }
                                if (stringDebug > 3)
                                {
                                    RalvoRio.Obsaza.Utility.log.writeLog("DeleteFile 3 fileName:" + mFileName);
                                }
                            }
                            else
                            {
                                if (stringDebug > 3)
                                {
                                    RalvoRio.Obsaza.Utility.log.writeLog("DeleteFile 3 :3");
                                }
                                mKey = mFolderPath.Substring(0, mSlashIndex) + "\\";
                                mFileName = mFolderPath.Substring(mSlashIndex + 1, mFolderPath.Length - mSlashIndex - 1);
                                if (stringDebug > 3)
                                {
                                    RalvoRio.Obsaza.Utility.log.writeLog("DeleteFile 3 key:" + mKey);
                                }
                                if (stringDebug > 3)
                                {
                                    RalvoRio.Obsaza.Utility.log.writeLog("DeleteFile 3 fileName:" + mFileName);
                                }
                            }
                        }
                        if (stringDebug > 3)
                        {
                            RalvoRio.Obsaza.Utility.log.writeLog("DeleteFile 4");
                        }
                        itemStorage parentItem;
                        // The lookup tries the key with its trailing backslash first and, if that
                        // is missing, without it, so "\docs\" falls back to "\docs".
                        parentItem = (itemStorage)itemList[mKey.ToLower()];
                        if ((parentItem == null) && (mKey.EndsWith("\\") == true))
                        {
                            parentItem = (itemStorage)itemList[mKey.ToLower().Substring(0, mKey.Length - 1)];
                        }
                        if (stringDebug > 3)
                        {
                            RalvoRio.Obsaza.Utility.log.writeLog("DeleteFile 5");
                        }
                        // A missing parent is tolerated here, unlike in the folder branch. Only a
                        // parent that is found has its listing cache reset.
                        if (parentItem != null)
                        {
                            parentItem.lastFolderBrowseTime = 0;
                        }

                        if (stringDebug > 3)
                        {
                            RalvoRio.Obsaza.Utility.log.writeLog("DeleteFile 6");
                        }
                        
                        RalvoRio.Obsaza.Utility.log.writeLog("DeleteFile ok:" + fileName);
                    }
                 
                }
                catch (Exception e)
                {
                    RalvoRio.Obsaza.Utility.log.writeLog("DeleteFile error: " + e.Message + "\n" + e.StackTrace);
                }
            }
        }


        /// <summary>
        /// Handles both renames and moves. A file with a local cached copy that is not locked is
        /// uploaded first, and the rest goes ahead only if that upload returns status 0. An
        /// unchanged leaf name sends a move request. A changed one sends a rename, followed by a
        /// move when the parent differs. After status 0 the itemList keys move from the old path to
        /// the new one. Apart from the read-only cases, itemList keeps the old keys whenever the
        /// server did not confirm the change.
        /// </summary>
        private void CbFsRenameOrMoveFile(object sender, CallbackFS.CbFsFileInfo FileInfo, string NewFileName)
        {
           
            bool isFolder = false;
            itemStorage srcItem = (itemStorage)itemList[FileInfo.FileName.ToLower()];
            // Only a type of "FOLDER" marks the item as a folder, which skips the upload step
            // below.
            if (srcItem.type == "FOLDER")
            {
                isFolder = true;
            }

            string srcFileName = FileInfo.FileName;
            string dstFileName = NewFileName;

            log.writeLog("OnRenamePath start :" + srcFileName + "->" + dstFileName);
            try
            {
                itemStorage tempItem;
                itemStorage newItem;
                itemStorage dstParentFolderItem;
                itemStorage targetFolderItem;

                string dstParentFolder;
                string newFolderDisplay;
                string oldFolderDisplay;
                string srcParentFolder;
                string srcFolderId;

                /* decode path */

                string mFolderPath = dstFileName;
                // The destination path is split at its last backslash. "\work\new.txt" gives
                // dstParentFolder "\work" and newFolderDisplay "new.txt", and "\new.txt" gives "\"
                // and "new.txt". A path ending in a backslash gives the path without it and an
                // empty leaf name.
                int mSlashIndex = mFolderPath.LastIndexOf("\\");
                if (mSlashIndex == (mFolderPath.Length - 1))
                {
                    if (mSlashIndex == 0)
                    {
                        dstParentFolder = "\\";
                    }
                    else
                    {
                        dstParentFolder = mFolderPath.Substring(0, mFolderPath.Length - 1);
                    }
                    newFolderDisplay = "";
                }
                else
                {
                    if (mSlashIndex == 0)
                    {
                        dstParentFolder = "\\";
                        newFolderDisplay = mFolderPath.Substring(1, mFolderPath.Length - 1);
                    }
                    else
                    {
                        dstParentFolder = mFolderPath.Substring(0, mSlashIndex);
                        newFolderDisplay = mFolderPath.Substring(mSlashIndex + 1, mFolderPath.Length - mSlashIndex - 1);
                    }
                }

                dstParentFolderItem = (itemStorage)itemList[dstParentFolder.ToLower()];
                if ((dstParentFolderItem == null) && (dstParentFolder.EndsWith("\\") == true))
                {
                    dstParentFolderItem = (itemStorage)itemList[dstParentFolder.ToLower().Substring(0, dstParentFolder.Length - 1)];
                }
                // The destination folder's listing cache is reset before any request is sent, so
                // it is refetched even if the rename later fails.
                dstParentFolderItem.lastFolderBrowseTime = 0;


                // The source path is split the same way. If the source and destination leaf names
                // are equal, only a move is sent further down.
                mFolderPath = srcFileName;
                mSlashIndex = mFolderPath.LastIndexOf("\\");
                if (mSlashIndex == (mFolderPath.Length - 1))
                {
                    if (mSlashIndex == 0)
                    {
                        srcParentFolder = "\\";
                    }
                    else
                    {
                        srcParentFolder = mFolderPath.Substring(0, mFolderPath.Length - 1);
                    }
                    oldFolderDisplay = "";
                }
                else
                {
                    if (mSlashIndex == 0)
                    {
                        srcParentFolder = "\\";
                        oldFolderDisplay = mFolderPath.Substring(1, mFolderPath.Length - 1);
                    }
                    else
                    {
                        srcParentFolder = mFolderPath.Substring(0, mSlashIndex);
                        oldFolderDisplay = mFolderPath.Substring(mSlashIndex + 1, mFolderPath.Length - mSlashIndex - 1);
                    }
                }

                if (stringDebug > 0)
                {
                    RalvoRio.Obsaza.Utility.log.writeLog("get key :" + srcParentFolder);
                    RalvoRio.Obsaza.Utility.log.writeLog("get folderDisplay :" + newFolderDisplay);
                    RalvoRio.Obsaza.Utility.log.writeLog("get oldfolderDisplay :" + oldFolderDisplay);
                }
                // An entry whose id is still null is read once more after a 3-second wait.
                tempItem = (itemStorage)itemList[srcFileName.ToLower()];
                if ((tempItem != null) && (tempItem.id == null))
                {
                    System.Threading.Thread.Sleep(3000);
                    tempItem = (itemStorage)itemList[srcFileName.ToLower()];
                }

                //get old folder out of this folder, should check readonly

                if (tempItem.isReadOnly == true)
                {
                    /* error */
                    if (this.itemList.Contains(srcFileName.ToLower()) == true)
                    {
                        // A read-only source is not renamed on the server. Its entry is dropped
                        // from itemList and the method returns.
                        this.itemList.Remove(srcFileName.ToLower());
                    }
                    return;
                }

                if (stringDebug > 0)
                {
                    RalvoRio.Obsaza.Utility.log.writeLog("get old folder ID :" + tempItem.id);
                }
                string mXML;
                XmlDocument responseDoc;
                XmlNodeList list;


                var sha1Hasher = new SHA1CryptoServiceProvider();
                string mHashString;

                // For files only: if the drive holds a local cached copy, it is uploaded under the
                // old id before the name changes.
                if (isFolder == false)
                {
                    /* try to write the file back to server if it's still open */
                    string localFile = srcFileName;
                    RalvoRio.Obsaza.Utility.webUpload uploader;

                    try
                    {
                        // The entry is read again, and a missing one ends the method without any
                        // request.
                        tempItem = (itemStorage)itemList[localFile.ToLower()];
                        if (tempItem == null)
                        {
                            return;
                        }
                        responseDoc = new XmlDocument();
                    
                        // The cache file is named by the SHA-1 of userID plus the lowercase path,
                        // in the uppercase hex that BitConverter.ToString gives with its dashes
                        // removed, and it sits under randomWriteTempFolder.
                        mHashString = BitConverter.ToString(sha1Hasher.ComputeHash(Encoding.UTF8.GetBytes(userID + localFile.ToLower()))).Replace("-", "");
                        sha1Hasher = null;
                        // The upload happens only when that cache file exists and the entry is not
                        // locked. Otherwise the rename goes ahead without uploading.
                        if ((System.IO.File.Exists(randomWriteTempFolder + mHashString) == true) && (tempItem.isLock == false))
                        {
                            // isUploading is set for the length of the upload and cleared again at
                            // the failure return and after a successful upload.
                            tempItem.isUploading = true;
                            string parentDirectoryName = Path.GetDirectoryName(localFile).Replace('/', '\\');
                            // The parent's id comes from the entry for the directory part of the
                            // path, with forward slashes turned into backslashes. The uploader
                            // needs it as parentFolderID.
                            itemStorage tempDirItem = (itemStorage) itemList[parentDirectoryName.ToLower()];
                            string parentFolderID = tempDirItem.id;
                            string sendFilePath;
                            // The cache file is copied to a name prefixed with "temp_" and the
                            // current tick count. The upload reads that copy, which is deleted
                            // afterwards without touching the cache.
                            sendFilePath = randomWriteTempFolder + "temp_" + System.Convert.ToString(DateTime.Now.Ticks) + mHashString;
                            /* Copy the file */

                            string uploadResponse = "";
                            try
                            {
                                /* try to copy the file */
                                File.Copy(randomWriteTempFolder + mHashString, sendFilePath);

                                System.IO.FileInfo cacheFileInfo = new System.IO.FileInfo(randomWriteTempFolder + mHashString);
                                // The cache file's last write time, as seconds since
                                // unix_start_time rounded to a whole number, fills the creation,
                                // last access and last write fields of the upload attributes.
                                string mAttributes = System.Convert.ToString(System.Convert.ToUInt64((cacheFileInfo.LastWriteTimeUtc - Form1.unix_start_time).TotalSeconds));
                                cacheFileInfo = null;

                                uploader = new webUpload();
                                // Besides the three times, the attributes carry the machine name
                                // encoded with SimpleBase64.
                                uploader.attributeString = "<creationtime>" + mAttributes + "</creationtime><lastaccesstime>" + mAttributes + "</lastaccesstime><lastwritetime>" + mAttributes + "</lastwritetime><x-machinename>" + SimpleBase64.Encode(Environment.MachineName) + "</x-machinename>";
                                uploader.userID = Form1.userID;
                                uploader.tokenString = Form1.tokenString;
                                uploader.filePath = sendFilePath;
                                
                                uploader.originalFilePath = sendFilePath;
                                
                                // The name sent is the leaf of the source path, so the file is
                                // uploaded under its old name and renamed only afterwards.
                                uploader.fileName = Path.GetFileName(localFile);
                                uploader.base64FileName = SimpleBase64.Encode(Path.GetFileName(localFile));
                                uploader.parentFolderID = parentFolderID;

                                uploader.progressValue = 0;
                                // fileID is the existing id, so the upload targets the same server
                                // file. Its reply supplies the id used from then on.
                                uploader.fileID = tempItem.id;
                                uploader.sid = Form1.sequenceID;

                                uploader.isBackup = false;

                                uploader.versionString = Form1.versionString;
                                uploader.webRelayURL = Form1.webRelayURL;
                                uploader.infoRelayURL = Form1.infoRelayURL;

                                // uploadAFile is called until it returns a non-empty reply,
                                // pausing one second after each empty one. The loop gives up after
                                // 180 empty replies, about three minutes plus the time of the
                                // attempts. Any non-empty reply stops the loop, even an error.
                                bool uploadDone = false;
                                int retryCount = 0;

                                while (uploadDone == false)
                                {
                                    uploader.uploadAFile();
                                    uploadResponse = uploader.returnResponseXML;
                                    if (uploadResponse != "")
                                    {
                                        break;
                                    }

                                    retryCount++;
                                    System.Threading.Thread.Sleep(1000);

                                    if (retryCount >= 180)
                                    {
                                        break;
                                    }
                                }
                            }
                            catch (Exception e)
                            {
                                try
                                {
                                    if (stringDebug > 0)
                                    {
                                        RalvoRio.Obsaza.Utility.log.writeLog("RenameOrMoveFile File" + Path.GetFileName(localFile) + " Err:" + e.Message);
                                    }
                                }
                                catch
                                {
                                }
                            }

                            try
                            {
                                // The temporary copy is removed whatever the outcome, and a failed
                                // delete is ignored.
                                File.Delete(sendFilePath);
                            }
                            catch
                            {

                            }

                            // A failed upload keeps the cached copy and its transaction, and the
                            // rename is not sent, so the next close still uploads the edits.
                            if (uploadResponse.IndexOf("<status>0</status>") == -1)
                            {
                                tempItem.isUploading = false;
                                return;
                            }

                            // After a good upload, lastAccessTime is stamped in UTC seconds since
                            // unix_start_time, transactionID is cleared and the cache file is
                            // deleted.
                            tempItem.lastAccessTime = System.Convert.ToUInt32((System.DateTime.Now.ToUniversalTime() - Form1.unix_start_time).TotalSeconds);
                            tempItem.transactionID = "";


                            try
                            {
                                File.Delete(randomWriteTempFolder + mHashString);
                            }
                            catch
                            {

                            }


                            // The new id is read from finishbinaryupload/fileid and stored on the
                            // entry, so the rename or move below refers to the uploaded file. The
                            // destination folder's cache is reset again.
                            if (uploadResponse.IndexOf("<status>0</status>") != -1)
                            {
                                responseDoc = new XmlDocument();
                                responseDoc.LoadXml(uploadResponse);
                                list = responseDoc.SelectNodes("finishbinaryupload");
                                string newFileId = list.Item(0).SelectNodes("fileid").Item(0).InnerText;

                                tempItem.id = newFileId;
                                dstParentFolderItem = (itemStorage)itemList[dstParentFolder.ToLower()];
                                if ((dstParentFolderItem == null) && (dstParentFolder.EndsWith("\\") == true))
                                {
                                    dstParentFolderItem = (itemStorage)itemList[dstParentFolder.ToLower().Substring(0, dstParentFolder.Length - 1)];
                                }
                                dstParentFolderItem.lastFolderBrowseTime = 0;
                            }

                            tempItem.isUploading = false;
                        }
                    }
                    catch (Exception)
                    {
                        // Any exception in the upload block, such as a missing parent entry, ends
                        // the whole method without a rename or move request.
                        return;
                    }
                }

                // As in the other handlers, an empty etagString goes out as "system.new".
                if (Form1.etagString == "")
                {
                    Form1.etagString = "system.new";
                }
                responseDoc = new XmlDocument();

                /* compare source and dest parentfolder */
                if (newFolderDisplay == oldFolderDisplay)
                {
                    // The same leaf name on both sides means a move. The item is re-parented under
                    // the destination folder. A different name takes the rename request further
                    // down, which carries no parent and is followed by a move into another folder.
                    targetFolderItem = (itemStorage)itemList[dstParentFolder.ToLower()];
                    if ((targetFolderItem == null) && (dstParentFolder.EndsWith("\\") == true))
                    {
                        targetFolderItem = (itemStorage)itemList[dstParentFolder.ToLower().Substring(0, dstParentFolder.Length - 1)];
                    }

                    // A read-only destination folder stops the move. An entry already keyed at the
                    // destination path is dropped, and nothing is sent.
                    if (targetFolderItem.isReadOnly == true)
                    {
                        /* error */
                        if (this.itemList.Contains(dstFileName.ToLower()) == true)
                        {
                            this.itemList.Remove(dstFileName.ToLower());
                        }
                        return;
                    }

                    if (stringDebug > 0)
                    {
                        RalvoRio.Obsaza.Utility.log.writeLog("folder ID" + targetFolderItem.id);
                    }
                    // The move request carries the item id, the destination folder id and the
                    // isEncrypted and isSharing values. Folders and files go to different move
                    // endpoints.
                    if (tempItem.isgroupaware)
                    {
                        mXML = "<move><token>" + tokenString + "</token><scrip>" + Form1.etagString + "</scrip><userid>" + userID + "</userid><id>" + tempItem.id + "</id><parent>" + targetFolderItem.id + "</parent><isencrypted>" + tempItem.isEncrypted + "</isencrypted><issharing>" + tempItem.isSharing + "</issharing><isgroupaware>1</isgroupaware></move>";
                    }
                    else
                    {
                        mXML = "<move><token>" + tokenString + "</token><scrip>" + Form1.etagString + "</scrip><userid>" + userID + "</userid><id>" + tempItem.id + "</id><parent>" + targetFolderItem.id + "</parent><isencrypted>" + tempItem.isEncrypted + "</isencrypted><issharing>" + tempItem.isSharing + "</issharing></move>";
                    }
                    string moveResponse;

                    if (tempItem.type == "FOLDER")
                    {
                        moveResponse = postData(Form1.infoRelayURL +"/folder/move/", mXML);
                    }
                    else
                    {
                        moveResponse = postData(Form1.infoRelayURL +"/file/move/", mXML);
                    }

                    // Status 2 clears the token and etag as in delete. The move reply is not
                    // parsed, so etagString is not updated from it.
                    if (moveResponse.IndexOf("<status>2</status>") != -1)
                    {
                        //token Error
                        tokenString = "";
                        etagString = "";

                    }

                    // A move the server did not take leaves every entry under its old key.
                    if (moveResponse.IndexOf("<status>0</status>") == -1)
                    {
                        return;
                    }
                    
                    // itemList is changed inside the loop, so its keys are copied to an array
                    // first. The source key and every key under it are re-added, each with its own
                    // entry, under the destination path. A key that already exists at the
                    // destination is replaced.
                    object[] keys = new object[itemList.Keys.Count];
                    itemList.Keys.CopyTo(keys, 0);
                    foreach (object obj in keys)
                    {
                        string mKey = (string)obj;
                        if (mKey == srcFileName.ToLower() || mKey.StartsWith(srcFileName.ToLower() + "\\"))
                        {
                            string newKey = mKey.Replace(srcFileName.ToLower(), dstFileName.ToLower());
                            if (itemList.Contains(newKey.ToLower()) == true)
                            {
                                itemList.Remove(newKey.ToLower());
                            }
                            // The entry is added under the new key before the old key is removed,
                            // so the same entry object carries over unchanged.
                            itemList.Add(newKey.ToLower(), itemList[mKey]);
                            itemList.Remove(mKey.ToLower());
                        }

                    }

                    tempItem = null;
                    targetFolderItem = null;

                    // The move-only case ends here. The rename request below is sent only when the
                    // leaf name changed.
                    return;
                }


                if (stringDebug > 0)
                {
                    RalvoRio.Obsaza.Utility.log.writeLog("tempItem.isEncrypted :" + tempItem.isEncrypted);
                }
                // Encrypted items, marked by an isEncrypted of "1" or "True", send the new name
                // through SimpleEncrypt with a "/\" prefix before SimpleBase64. Other items send
                // SimpleBase64 of the plain name.
                if ((tempItem.isEncrypted == "1") || (tempItem.isEncrypted == "True"))
                {
                    mXML = "<rename><token>" + Form1.tokenString + "</token><scrip>" + Form1.etagString + "</scrip><userid>" + userID + "</userid><id>" + tempItem.id + "</id><display>" + SimpleBase64.Encode(SimpleEncrypt.StringEncrypt("/\\" + newFolderDisplay, false)) + "</display><isencrypted>" + tempItem.isEncrypted + "</isencrypted><issharing>" + tempItem.isSharing + "</issharing></rename>";
                }
                else
                {
                    mXML = "<rename><token>" + Form1.tokenString + "</token><scrip>" + Form1.etagString + "</scrip><userid>" + userID + "</userid><id>" + tempItem.id + "</id><display>" + SimpleBase64.Encode(newFolderDisplay) + "</display><isencrypted>" + tempItem.isEncrypted + "</isencrypted><issharing>" + tempItem.isSharing + "</issharing></rename>";
                }

                if (stringDebug > 0)
                {
                    RalvoRio.Obsaza.Utility.log.writeLog("mXML :" + tempItem.id);
                }
                string responseXML;
                // Folders and files post to separate rename endpoints.
                if (tempItem.type == "FOLDER")
                {
                    responseXML = postData(Form1.infoRelayURL +"/folder/rename/", mXML);
                }
                else
                {
                    responseXML = postData(Form1.infoRelayURL +"/file/rename/", mXML);
                }


                // Status 2 clears the token and etag; the parse below then takes the reply's scrip
                // if the reply has one.
                if (responseXML.IndexOf("<status>2</status>") != -1)
                {
                    //token Error
                    tokenString = "";
                    etagString = "";
                }
                if (stringDebug > 0)
                {
                    RalvoRio.Obsaza.Utility.log.writeLog("responseXML :" + responseXML);
                }


                // The rename response is parsed before itemList is touched. If the response is not
                // the expected XML, this throws to the outer catch, and a status other than 0
                // returns; either way every entry stays under its old key.
                responseDoc.LoadXml(responseXML);
                list = responseDoc.SelectNodes("rename");
                etagString = list.Item(0).SelectNodes("scrip").Item(0).InnerText;
                if (responseXML.IndexOf("<status>0</status>") == -1)
                {
                    return;
                }
                // newItem will take the old entry's place under the destination key. It is filled
                // in only after the rename, and any follow-up move, succeed.
                newItem = new itemStorage();


                // The same lookup as before, with and without the trailing backslash. The folder's
                // id is the parent sent in the move and stored on newItem.
                dstParentFolderItem = (itemStorage)itemList[dstParentFolder.ToLower()];
                if ((dstParentFolderItem == null) && (dstParentFolder.EndsWith("\\") == true))
                {
                    dstParentFolderItem = (itemStorage)itemList[dstParentFolder.ToLower().Substring(0, dstParentFolder.Length - 1)];
                }

                // The rename request carries no parent, so a new name in another folder is
                // followed by the move request into that folder.
                if (srcParentFolder.ToLower() != dstParentFolder.ToLower())
                {
                    // Same move request form as the move-only case, with isgroupaware added for
                    // group-aware items. A status other than 0 returns with itemList still holding
                    // the old key, even though the rename itself was accepted.
                    mXML = "<move><token>" + tokenString + "</token><scrip>" + Form1.etagString + "</scrip><userid>" + userID + "</userid><id>" + tempItem.id + "</id><parent>" + dstParentFolderItem.id + "</parent><isencrypted>" + tempItem.isEncrypted + "</isencrypted><issharing>" + tempItem.isSharing + "</issharing>" + (tempItem.isgroupaware ? "<isgroupaware>1</isgroupaware>" : "") + "</move>";
                    responseXML = postData(Form1.infoRelayURL + (tempItem.type == "FOLDER" ? "/folder/move/" : "/file/move/"), mXML);
                    if (responseXML.IndexOf("<status>0</status>") == -1)
                    {
                        return;
                    }
                }

                // The new entry gets these fields from the old one, flags included.
                newItem.parentFolderid = dstParentFolderItem.id;
                newItem.id = tempItem.id;
                newItem.type = tempItem.type;
                newItem.size = tempItem.size;
                newItem.isReadOnly = tempItem.isReadOnly;
                newItem.isEncrypted = tempItem.isEncrypted;
                newItem.isSharing = tempItem.isSharing;
                newItem.isgroupaware = tempItem.isgroupaware;
                // isOpen is set true on the new entry. Fields not copied here, such as isLock,
                // isUploading, transactionID and lastFolderBrowseTime, keep whatever a new
                // itemStorage holds.
                newItem.isOpen = true;

                newItem.lastAccessTime = tempItem.lastAccessTime;

                try
                {
                    // An existing destination key is replaced: renaming "\work\a.txt" onto an
                    // existing "\work\b.txt" leaves only the new entry under "\work\b.txt". A
                    // failure here is logged when stringDebug is above 0, and the method carries
                    // on.
                    if (this.itemList.Contains(dstFileName.ToLower()) == false)
                    {
                        this.itemList.Add(dstFileName.ToLower(), newItem);
                    }
                    else
                    {
                        this.itemList.Remove(dstFileName.ToLower());
                        this.itemList.Add(dstFileName.ToLower(), newItem);
                    }
                }
                catch(Exception e)
                {
                    if (stringDebug > 0)
                    {
                        RalvoRio.Obsaza.Utility.log.writeLog("Add hastable item error:" + e.Message);
                    }
                }
                if (stringDebug > 0)
                {
                    RalvoRio.Obsaza.Utility.log.writeLog("Add hastable item ok");
                }

                tempItem = null;
                // The source key is removed only after the destination entry is in place.
                this.itemList.Remove(srcFileName.ToLower());
                // Entries under a renamed folder move to its new path with it.
                foreach (string mKey in new ArrayList(itemList.Keys))
                {
                    // For a folder renamed from "\old" to "\new", the key "\old\a.txt" becomes
                    // "\new\a.txt" by joining the new path with the rest of the key. The key list
                    // is copied first so that entries can change inside the loop.
                    if (mKey.StartsWith(srcFileName.ToLower() + "\\"))
                    {
                        itemList[dstFileName.ToLower() + mKey.Substring(srcFileName.Length)] = itemList[mKey];
                        itemList.Remove(mKey);
                    }
                }
                dstParentFolderItem = (itemStorage)itemList[dstParentFolder.ToLower()];
                if ((dstParentFolderItem == null) && (dstParentFolder.EndsWith("\\") == true))
                {
                    dstParentFolderItem = (itemStorage)itemList[dstParentFolder.ToLower().Substring(0, dstParentFolder.Length - 1)];
                }
                if (stringDebug > 0)
                {
                    RalvoRio.Obsaza.Utility.log.writeLog("done");
                }

            }
            catch (Exception e)
            {
                RalvoRio.Obsaza.Utility.log.writeLog("Move file/folder error: " + e.Message + "\n" + e.StackTrace);
            }

        }

        /// <summary>
        /// Only when applicationType is "2" is the new size written to UserFileTable for the
        /// entry's id, through a parameterized command on conn. Other application types and missing
        /// entries only get the optional log line.
        /// </summary>
        private void CbFsSetEndOfFile(object sender, CallbackFS.CbFsFileInfo FileInfo, long EndOfFile)
        {
            if (stringDebug > 0)
            {
                RalvoRio.Obsaza.Utility.log.writeLog("SetEndOfFile :" + FileInfo.FileName + ", EndOfFile=" + EndOfFile);
            }

            if (applicationType == "2")
            {
                string fileName = FileInfo.FileName;
                itemStorage tempItem = (itemStorage)itemList[fileName.ToLower()];
                if (tempItem != null)
                {
                    string cmdText = "UPDATE UserFileTable Set FileSize = @FileSize WHERE FileId = @FileId";
                    SqlCommand cmd = new SqlCommand(cmdText, conn);
                    // The size is passed as its decimal string, and a null id is sent as an empty
                    // string.
                    cmd.Parameters.AddWithValue("@FileSize", System.Convert.ToString(EndOfFile));
                    cmd.Parameters.AddWithValue("@FileId", tempItem.id ?? "");
                    cmd.ExecuteNonQuery();
                    cmd = null;
                }
            }
        }


	    /// <summary>
	    /// Frees the enumeration context that an enumeration closed before its last entry still
	    /// holds. CbFsEnumerateDirectory frees it when no entry is left.
	    /// </summary>
	    private void CbFsCloseDirectoryEnumeration(object sender, CallbackFS.CbFsFileInfo DirectoryInfo,
	        CallbackFS.CbFsDirectoryEnumerationInfo EnumerationInfo)
        {
            if (EnumerationInfo.UserContext != IntPtr.Zero)
            {
                GCHandle.FromIntPtr(EnumerationInfo.UserContext).Free();
                // Clearing UserContext after Free keeps a later call from freeing the same handle
                // again.
                EnumerationInfo.UserContext = IntPtr.Zero;
            }
        }

	    /// <summary>
	    /// The mount, unmount and eject notifications are accepted without any action.
	    /// </summary>
	    private void CbFsMount(object sender)
        {
        }

        private void CbFsUnmount(object sender)
        {
        }

	    private void CbFsOnEjectStorage(object Sender)
        {
        }

	    private void CbFsGetVolumeLabel(object sender, ref string VolumeLabel)
        {
            // The label is a fixed string and does not depend on the account or the mount.
            VolumeLabel = "HomeCloud Drive";
        }

	    /// <summary>
	    /// A new label is accepted and ignored, so CbFsGetVolumeLabel keeps returning the fixed
	    /// one.
	    /// </summary>
	    private void CbFsSetVolumeLabel(object sender, string VolumeLabel)
        {
           
        }

	    private void CbFsGetVolumeId(object sender, ref uint VolumeID)
        {
            // The volume id is a fixed constant that is the same on every mount.
            VolumeID = 0x12345678;
        }

        /// <summary>
        /// Every delete is allowed at this stage. Missing or read-only entries are caught only when
        /// CbFsDeleteFile runs, and there they are logged and skipped without an error being
        /// reported.
        /// </summary>
        private void CbFsCanFileBeDeleted(object sender, CallbackFS.CbFsFileInfo FileInfo, CallbackFS.CbFsHandleInfo HandleInfo, ref bool CanBeDeleted)
        {
            CanBeDeleted = true;
        }

        // Summary:
        //     Finds the next available unused drive letter in the alphabet.
        //
        // Returns:
        //     A System.String containing the next available drive letter.
        public string FindNextAvailableDriveLetter()
        {
            // sc starts as the 26 letters a through z, from code 97 to 122, and each existing
            // drive's first letter, lowercased, is then removed from it.
            StringCollection sc = new StringCollection();

            int startDriveIndex = System.Convert.ToInt16('a');
            int endDriveIndex = System.Convert.ToInt16('z');
            for (int i = startDriveIndex; i <= endDriveIndex; ++i)
                sc.Add(((char)i).ToString());

            DriveInfo[] drives = DriveInfo.GetDrives();
            foreach (DriveInfo d in drives)
                sc.Remove(d.Name.Substring(0, 1).ToLower());

            // The last letter left is returned, which is the highest free one: with z taken and y
            // free, the result is "y". If no letter is left, ApplicationException is thrown.
            if (sc.Count > 0)
                return sc[sc.Count - 1];

            throw new System.ApplicationException("No drives available.");
        }

	}
}
