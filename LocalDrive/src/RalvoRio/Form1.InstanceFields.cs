/*
 * Holds Form1's state. The static fields carry the command-line session settings, and the instance
 * fields hold the drive's working state: the itemList path cache shared with the file callbacks,
 * the temp folders, the read-cache limits and the login flags. The constructor builds the form and
 * then runs SimpleFS. getBufferSize can replace readBufferSize from the registry, and CreateFile
 * opens files or directories through Mono's internal file layer.
 */
using System;
using System.Collections;
using System.Data.SqlClient;
using System.IO;
using Microsoft.Win32;
using Microsoft.Win32.SafeHandles;
using CallbackFS;

namespace RalvoRio
{
    public partial class Form1 : System.Windows.Forms.Form
    {
        // Command mode: set by Program.Main from <user> <password> <folder 1|2> <drive> <label>.
        internal static bool commandMode = false;
        internal static string commandUserID = "";
        internal static string commandUserPassword = "";
        internal static string commandInitFolderStr = "";
        internal static string drivePrefixString = "";
        internal static string commandVolumnLable = "";
        internal static string commandServiceGatewayURL = "";
        internal static string commandInfoRelayURL = "";
        internal static string commandWebRelayURL = "";
        internal static string commandToken = "";

        internal int stringDebug = 1;
        /// <summary>
        /// Maps lower-cased drive paths to itemStorage records. The directory listing fills it, and
        /// the read, write, close and info callbacks look paths up in it.
        /// </summary>
        internal Hashtable itemList = new Hashtable();
        /// <summary>
        /// When this is "2", the read, write and close callbacks use the FileStreamContext in
        /// UserContext instead of itemList and the caches.
        /// </summary>
        internal string applicationType = "";
        private SqlConnection conn;
        private CallbackFileSystem mCbFs;
        private string mGuid = "{FD013BBF-DBAE-4E3F-9282-1C32DABD624F}";
        private System.Timers.Timer driveTimer;
        private System.Timers.Timer wowTimer;
        private string root_ = "";
        private int count_ = 0;
        private string randomReadTempFolder = "";
        private string randomWriteTempFolder = "";
        private string programPath = Path.GetDirectoryName(System.Reflection.Assembly.GetExecutingAssembly().Location);
        private int threadLimit = 100;
        private string globalSession = "";
        private string locationPathPrefix = "";
        private long freeSpace = 0;
        private long packageCapacity = 0;
        private int readBufferSize = 0;
        /// <summary>
        /// The read-cache ceiling: 1024 × 1024 × 1024 = 1,073,741,824 bytes. When
        /// accumulatedBufferSize plus a new file would exceed it, CbFsReadFile empties the whole
        /// read cache folder.
        /// </summary>
        private long readCacheTotalSize = 1024L * 1024 * 1024;
        /// <summary>
        /// 10 × 1024 × 1024 = 10,485,760 bytes. Files smaller than this, and not being written, are
        /// downloaded whole into the read cache. Larger ones are read with ranged requests.
        /// </summary>
        private int startCacheFileSize = 10 * 1024 * 1024;
        private long accumulatedBufferSize = 0;
        private int folderBrowseCacheExpireSeconds = 60;
        private int initFolder = 1;
        private bool isPrivate = false;
        private bool ipRange = false;
        private bool loginStatus = false;
        private bool cancelLoginForm = false;
        private string balloonMSG = "";
        private string messageString = "";
        private string topXML = "";
        private string rootID = "";
        private string TeamFolderID = "";
        private string hostUserID = "";
        private string stringMACAddress = "";

        /// <summary>
        /// CbFsGetFileInfo reports this value as the attributes of any item that is not a FILE.
        /// </summary>
        private const uint FILE_WRITE_EA = 0x00000010;
        private const uint FILE_FLAG_BACKUP_SEMANTICS = 0x02000000;

        public Form1()
        {
            InitializeComponent();
            SimpleFS(programPathPrefix);
        }

        /// <summary>
        /// CreateSubKey creates the key if it is missing. A missing, non-numeric or non-positive
        /// ReadBufferSize leaves readBufferSize unchanged, because the exception is swallowed.
        /// </summary>
        private void getBufferSize()
        {
            try
            {
                RegistryKey key = Registry.CurrentUser.CreateSubKey("Software\\OBSAZA\\OmniStore\\LocalDrive");
                int tmpReadBufferSize = Convert.ToInt32((string)key.GetValue("ReadBufferSize"));
                if (tmpReadBufferSize > 0)
                {
                    readBufferSize = tmpReadBufferSize;
                }
                key = null;
            }
            catch
            {
            }
        }

        // Win32 CreateFile as the callers use it, served by Mono's own file layer (a handle made
        // outside it is refused by FileStream), which opens a directory as well, as Win32 does with
        // FILE_FLAG_BACKUP_SEMANTICS; the handle is invalid when the path cannot be opened.
        private static SafeFileHandle CreateFile(string fileName, uint desiredAccess, FileShare shareMode, IntPtr securityAttributes, FileMode creationDisposition, uint flagsAndAttributes, IntPtr templateFile)
        {
            // Only bit 0x2 of desiredAccess is used: 0x3 gives ReadWrite, and 0x1 gives Read.
            // securityAttributes, flagsAndAttributes and templateFile are not passed on.
            object[] args = { fileName, creationDisposition, (desiredAccess & 0x2) != 0 ? FileAccess.ReadWrite : FileAccess.Read, shareMode, FileOptions.None, null };
            // The last slot of args receives the by-ref error value. The true argument makes the
            // SafeFileHandle own the handle, so disposing it closes the handle.
            return new SafeFileHandle((IntPtr)Type.GetType("System.IO.MonoIO").GetMethod("Open", new[] { typeof(string), typeof(FileMode), typeof(FileAccess), typeof(FileShare), typeof(FileOptions), Type.GetType("System.IO.MonoIOError").MakeByRefType() }).Invoke(null, args), true);
        }
    }
}
