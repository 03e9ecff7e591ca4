/*
 * Turns server data into drive entries and helper values. It tests whether an IPv4 address lies in
 * a range by comparing addresses as 32-bit numbers, and encrypts and decrypts byte arrays with
 * Triple DES in ECB mode with PKCS7 padding. DirectoryEnumerationContext parses one "browse" XML
 * response into a list of FileInformation entries. It also adds or refreshes itemStorage records
 * in a Hashtable keyed by lower-cased path, which is shared with the form's file callbacks. The
 * callers then walk the list with GetNextFileInfo. FileStreamContext counts the opens of one
 * FileStream, and CbFsCloseFile uses that count to close the stream on the last close.
 */
using System;
using System.Collections;
using System.IO;
using System.Net;
using System.Security.Cryptography;
using System.Xml;

namespace RalvoRio {
    public partial class Form1 : System.Windows.Forms.Form {
		public static class Utils
        {
            /// <summary>
            /// Compares the three addresses as unsigned 32-bit numbers, so both ends of the range
            /// are inclusive. Every address must print as four dot-separated decimal parts.
            /// </summary>
            public static bool IsInRange(IPAddress source, IPAddress start, IPAddress end)

            {

                // A loopback source is always accepted, whatever start and end are.
                if (IPAddress.IsLoopback(source))
                {
                    return true;
                }
                uint ip = IpInUint(source.ToString().Split('.'));
                if (ip < IpInUint(start.ToString().Split('.')))
                {
                    return false;
                }
                if (ip > IpInUint(end.ToString().Split('.')))
                {
                    return false;
                }
                return true;
            }



            private static uint IpInUint(string[] octets)

            {

                return ((Convert.ToUInt32(octets[0]) << 0x18) | (Convert.ToUInt32(octets[1]) << 0x10)) | (Convert.ToUInt32(octets[2]) << 8) | Convert.ToUInt32(octets[3]);

            }
        }
		


		public partial class Des3 

        {


            /// <summary>
            /// Returns the ciphertext, or null if a CryptographicException is thrown. With PKCS7,
            /// the output is the next multiple of 8 bytes above the input length, so 5 bytes give 8
            /// and 8 bytes give 16. ECB mode does not use iv.
            /// </summary>
            public static byte[] Des3EncodeECB(byte[] key, byte[] iv, byte[] data) 

            {


                try

                {


                    MemoryStream mStream = new MemoryStream();  

                    TripleDESCryptoServiceProvider tdsp = new TripleDESCryptoServiceProvider();


                    tdsp.Mode = CipherMode.ECB;

                    tdsp.Padding = PaddingMode.PKCS7;


                    CryptoStream cStream = new CryptoStream(mStream, tdsp.CreateEncryptor(key, iv), CryptoStreamMode.Write);


                    cStream.Write(data, 0, data.Length);

                    // FlushFinalBlock writes the last padded block. Without it, ToArray would miss
                    // the final 8 bytes.
                    cStream.FlushFinalBlock();


                    byte[] toReturn = mStream.ToArray();
                    cStream.Close();
                    mStream.Close();
                    return toReturn;
                }

                catch (CryptographicException e) 

                {

                    Console.WriteLine("A Cryptographic error occurred: {0}", e.Message);

                    return null;

                }

            }


            /// <summary>
            /// Reverses Des3EncodeECB with the same key. It returns the plaintext with the padding
            /// removed, or null on a CryptographicException, for example a wrong key or bad
            /// padding.
            /// </summary>
            public static byte[] Des3DecodeECB(byte[] key, byte[] iv, byte[] data)
            {

                try

                {


                    MemoryStream msDecrypt = new MemoryStream(data);

                    TripleDESCryptoServiceProvider tdsp = new TripleDESCryptoServiceProvider();
                    tdsp.Mode = CipherMode.ECB;

                    tdsp.Padding = PaddingMode.PKCS7;


                    ICryptoTransform decryptor = tdsp.CreateDecryptor(key, iv);
                    CryptoStream csDecrypt = new CryptoStream(msDecrypt, decryptor, CryptoStreamMode.Read);
                    // Plaintext is never longer than the ciphertext, so data.Length bytes are
                    // enough space.
                    byte[] fromEncrypt = new byte[data.Length];

                    //Read from the decryption stream, until it ends, and keep only the bytes read.

                    int count = 0, read;
                    while ((read = csDecrypt.Read(fromEncrypt, count, fromEncrypt.Length - count)) > 0) count += read;
                    // Trims to the bytes actually read. For example, 16 bytes of ciphertext from 8
                    // bytes of plaintext leave count 8.
                    Array.Resize(ref fromEncrypt, count);
                    csDecrypt.Close();
                    decryptor.Dispose();
                    tdsp.Clear();

                    return fromEncrypt;

                }

                catch (CryptographicException e) 

                {

                    Console.WriteLine("A Cryptographic error occurred: {0}", e.Message);

                    return null;

                }

            }



        }

		
		
        /// <summary>
        /// One listing entry as the directory enumeration hands it out. A folder has Length 0 and
        /// the Directory attribute.
        /// </summary>
        public class FileInformation
        {
            public FileAttributes Attributes;
            public DateTime CreationTime;
            public DateTime LastAccessTime;
            public DateTime LastWriteTime;
            public long Length;
            public String FileName;
        }

        /// <summary>
        /// Built once per browse response. The constructor fills files and itemList, and
        /// GetNextFileInfo then returns the entries one at a time, in the order they were added:
        /// folders first, then files.
        /// </summary>
        public class DirectoryEnumerationContext
        {
            DateTime unix_start_time = new System.DateTime(1970, 1, 1);
            /// <summary>
            /// The fallback access time used when an entry has no usable lastaccesstime. It is
            /// stored as whole seconds since unix_start_time.
            /// </summary>
            private static DateTime default_access_time = new DateTime(2008, 5, 1);
            public Hashtable itemList;

            public ArrayList files;
            int mIndex;

            /// <summary>
            /// Private, so an instance can only come from the parsing constructor below.
            /// </summary>
            private DirectoryEnumerationContext() { }


            /// <summary>
            /// Returns false with info null once every entry has been returned. Nothing resets
            /// mIndex after the constructor, so a context can be walked only once.
            /// </summary>
            public bool GetNextFileInfo(out FileInformation info)
            {

                bool ret = false;

                info = null;

                if (mIndex < files.Count)
                {
                    info = (FileInformation)files[mIndex];

                    mIndex++;

                    ret = true;
                }
                return ret;
            }


            /// <summary>
            /// Requires a root "browse" element with a "scrip" child; otherwise it throws.
            /// itemListAll is kept by reference, so its changes are seen by every other holder of
            /// that Hashtable. Entries whose decoded display name fails Mask are left out of both
            /// files and itemList.
            /// </summary>
            public DirectoryEnumerationContext(String responseXML, String Mask, Hashtable itemListAll, String directory, String folderBrowseID, String inTeamfolderID,bool isgroupaware)
            {

                itemList = itemListAll;
                XmlDocument doc = new XmlDocument();

                files = new ArrayList();
                doc.LoadXml(responseXML);
                XmlNodeList otherNodes = doc.SelectNodes("browse");
                XmlNodeList fileNodes, folderNodes;
                int i;
                String strid;
                String strName = "";
                var scripid = otherNodes.Item(0).SelectNodes("scrip").Item(0).InnerText;

                fileNodes = otherNodes.Item(0).SelectNodes("file");
                folderNodes = otherNodes.Item(0).SelectNodes("folder");

                // Folders are handled first. Any exception before the listing step skips the
                // folder through the outer catch.
                for (i = 0; i <= folderNodes.Count - 1; i++)
                {
                    strid = folderNodes.Item(i).SelectNodes("id").Item(0).InnerText;
                    var newItem = new itemStorage();

                    try
                    {


                        // Display names arrive SimpleBase64-encoded and are decoded before the
                        // mask check and before they are used in keys.
                        strName = Obsaza.Utility.SimpleBase64.Decode(folderNodes.Item(i).SelectNodes("display").Item(0).InnerText);
                        if (!Form1.FitsMask(strName, Mask))
                        {
                            continue;
                        }

                        try
                        {
                            newItem.id = strid;
                            newItem.parentFolderid = folderBrowseID;

                            // The folder whose id equals inTeamfolderID is always group-aware.
                            // Every other folder inherits the isgroupaware argument.
                            if (inTeamfolderID == strid)
                            {
                                newItem.isgroupaware = true;
                            }
                            else
                            {
                                newItem.isgroupaware = isgroupaware;
                            }

                            newItem.type = "FOLDER";
                            newItem.lastFolderBrowseTime = 0L;
                            newItem.isEncrypted = folderNodes.Item(i).SelectNodes("isencrypted").Item(0).InnerText;

                            // A missing "isharing" node leaves isSharing as an empty string, not
                            // null.
                            try{
                                newItem.isSharing = folderNodes.Item(i).SelectNodes("isharing").Item(0).InnerText;


                            }catch(Exception se){
                                newItem.isSharing = "";
                            }

                            try
                            {
                                // An empty attribute node, a missing one, or a value that does not
                                // convert all fall back to default_access_time.
                                if (folderNodes.Item(i).SelectNodes("attribute").Item(0).InnerText != "")
                                {
                                    XmlNodeList attributeFolderNodes = folderNodes.Item(i).SelectNodes("attribute");
                                    newItem.lastAccessTime = Convert.ToUInt32(attributeFolderNodes.Item(0).SelectNodes("lastaccesstime").Item(0).InnerText);
                                
                                }
                                else
                                {
                                    newItem.lastAccessTime = Convert.ToUInt32((default_access_time - unix_start_time).TotalSeconds);
                                
                                }

                            }catch(Exception ee){

                                newItem.lastAccessTime = Convert.ToUInt32((default_access_time - unix_start_time).TotalSeconds);
                            }

                    

                            String key;
                            // Keys join the directory and the name with one backslash. For
                            // example, "\" and "a" give "\a", and "\docs" and "a" give "\docs\a".
                            // Keys are lower-cased, so lookups ignore case.
                            if (directory == "\\")
                            {
                                key = directory + strName;
                            }else
                            {
                                key = directory + "\\" + strName;

                            }

                            if (!itemList.Contains(key.ToLower()))
                            {
                                itemList.Add(key.ToLower(), newItem);

                            }else
                            {

                                // An existing record is kept, not replaced. Only lastAccessTime,
                                // id and size are refreshed, so its other flags, such as those
                                // from open files, survive a re-browse.
                                var item = (itemStorage)itemList[key.ToLower()];
                                item.lastAccessTime = newItem.lastAccessTime;
                                item.id = newItem.id;
                                item.size = newItem.size;
                            }
                        }catch(Exception e)
                        {

                        }
                    }
                    catch (Exception e)
                    {
                        // A folder that failed before this point gets no FileInformation entry.
                        continue;
                    }



                    // A folder with id "one.my.share" goes into itemList but is not shown in the
                    // listing.
                    if (folderNodes.Item(i).SelectNodes("id").Item(0).InnerText != "one.my.share")
                    {
                        FileInformation info = new FileInformation();

                        info.Attributes = FileAttributes.Directory;

                        Int64 ticks = 0;
                        TimeSpan offset = DateTime.Now - System.DateTime.UtcNow;
                        int offsetSeconds = (int)offset.TotalSeconds;
                        // Seconds are shifted by the machine's UTC offset and then scaled to 100
                        // ns ticks from unix_start_time. For example, at UTC+8, lastAccessTime 0
                        // gives 28,800 s, so 8 hours after unix_start_time.
                        ticks = (newItem.lastAccessTime + offsetSeconds) * 10000000 + unix_start_time.Ticks;
                        DateTime localTime = new DateTime(ticks);
                        info.CreationTime = localTime;

                        info.LastAccessTime = localTime;

                        info.LastWriteTime = localTime;

                        info.Length = 0;

                        info.FileName = strName;

                        // Folders with the same display name are listed only once. Files get no
                        // such check.
                        bool isExist = false;
                        for (int j = 0; j < files.Count; j++)
                        {
                            var listed = (FileInformation)files[j];
                            if (listed.FileName == info.FileName)
                            {
                                isExist = true;
                            }
                        }

                        if (!isExist)
                        {
                            files.Add(info);

                        }
                    }
                }

                // Unlike in the folder loop, an exception while reading the id or decoding the
                // name is not caught here.
                for (i = 0; i <= fileNodes.Count - 1; i++)
                {
                    var newItem = new itemStorage();
                    Int64 fileSize;
                    strid = fileNodes.Item(i).SelectNodes("id").Item(0).InnerText;
                    strName = Obsaza.Utility.SimpleBase64.Decode(fileNodes.Item(i).SelectNodes("display").Item(0).InnerText);

                    if (!Form1.FitsMask(strName, Mask))
                    {
                        continue;
                    }
                    try
                    {
                        // A size node that is missing or not numeric counts as 0 bytes.
                        fileSize = Convert.ToInt64(fileNodes.Item(i).SelectNodes("size").Item(0).InnerText);
                    }
                    catch (Exception e)
                    {
                        fileSize = 0;
                    }
                    newItem = new itemStorage();
                    newItem.parentFolderid = folderBrowseID;
                    newItem.id = strid;
                    if (inTeamfolderID == strid)
                    {
                        newItem.isgroupaware = true;
                    }
                    else
                    {
                        newItem.isgroupaware = isgroupaware;
                    }

                    // A file whose id is not a plain integer is marked read-only.
                    try
                    {
                        int.Parse(strid);
                    }catch(Exception pare)
                    {
                        newItem.isReadOnly = true;
                    }

                    newItem.type = "FILE";

                    newItem.size = fileSize;
                    newItem.isEncrypted = fileNodes.Item(i).SelectNodes("isencrypted").Item(0).InnerText;
                     


                    newItem.lastFileOpenTime = 0L;
                    try
                    {
                        if (fileNodes.Item(i).SelectNodes("attribute").Item(0).InnerText != "")
                        {
                            XmlNodeList attributeFolderNodes = fileNodes.Item(i).SelectNodes("attribute");
                            newItem.lastAccessTime = Convert.ToUInt32(attributeFolderNodes.Item(0).SelectNodes("lastaccesstime").Item(0).InnerText);
                        
                        }
                        else
                        {
                            newItem.lastAccessTime = Convert.ToUInt32((default_access_time - unix_start_time).TotalSeconds);

                        }
                    }
                    catch (Exception ee)
                    {
                        newItem.lastAccessTime = Convert.ToUInt32((default_access_time - unix_start_time).TotalSeconds);
                    }


                    // Same key rule as for folders, and an existing record again keeps its object
                    // and gets only lastAccessTime, id and size updated.
                    String key;
                    if (directory == "\\")
                    {
                        key = directory + strName;
                    }else
                    {
                        key = directory + "\\" + strName;
                    }

                    try
                    {
                        if (!itemList.Contains(key.ToLower()))
                        {
                            itemList.Add(key.ToLower(), newItem);

                        }else
                        {
                            var item = (itemStorage)itemList[key.ToLower()];
                            item.lastAccessTime = newItem.lastAccessTime;
                            item.id = newItem.id;
                            item.size = newItem.size;
                        }
                    }catch(Exception p)
                    {

                    }

                    // A file whose name decodes to empty is still recorded in itemList but is not
                    // listed.
                    if (strName != "")
                    {

                        FileInformation info = new FileInformation();

                        info.Attributes = FileAttributes.Normal;
                        // The exact, case-sensitive name "Desktop.ini" is listed as hidden and
                        // system.
                        if (strName == "Desktop.ini")
                        {
                            info.Attributes = FileAttributes.Hidden | FileAttributes.System | FileAttributes.Normal;
                        }
                        Int64 ticks = 0;
                        TimeSpan offset = DateTime.Now - System.DateTime.UtcNow;
                        int offsetSeconds = (int)offset.TotalSeconds;

                        ticks = (newItem.lastAccessTime + offsetSeconds)  * 10000000 + unix_start_time.Ticks;
                        DateTime localTime = new DateTime(ticks);

                        info.CreationTime = localTime;

                        info.LastAccessTime = localTime;

                        info.LastWriteTime = localTime;


                        info.Length = fileSize;

                        info.FileName = strName;
                        files.Add(info);
                    }
                }

                // Starts the enumeration at the first entry.
                mIndex = 0;
            }
        }
	}


    /// <summary>
    /// Shared by every open of one file when applicationType is "2". It is pinned through a
    /// GCHandle and stored in the file's UserContext.
    /// </summary>
    public class FileStreamContext
    {
        /// <summary>
        /// CbFsCloseFile decrements this on each close until it reads 1. At that point it closes
        /// hStream and frees the handle instead.
        /// </summary>
        public Int32 OpenCount;

        public FileStream hStream;
        public FileStreamContext()
        {
            OpenCount = 0;

            hStream = null;
        }

        public void IncrementCounter()

        {

            OpenCount++;

        }



        public void DecrementCounter()

        {

            OpenCount--;

        }
    }
}
