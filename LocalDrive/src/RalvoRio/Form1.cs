/*
 * Mounts a remote store as a local drive letter through the CallbackFS library, driven from a
 * tray-resident form. Form1_Load binds the file-system callbacks onto mCbFs, loads settings from
 * the per-user LocalDrive registry key, empties the buffer folders and picks a free drive letter.
 * In command mode Form1_Load calls init itself; otherwise init runs when the user clicks button1
 * or presses Enter in the password box. init installs the driver package, opens the SQL connection
 * and starts driveTimer, whose tick gets a token, saves the launch arguments to the registry and
 * mounts the drive. postData is the shared HTTP helper that signs every request with an HMAC-SHA1
 * Authorization header.
 */
using System;
using System.Text;
using System.Security.Cryptography;
using System.Reflection;

using System.Net;
using System.Windows.Forms;
using System.Diagnostics;
using CallbackFS;
using System.Data.SqlClient;
using Microsoft.Win32;
using System.Web;
using System.IO;
using System.Security.Cryptography.X509Certificates;

namespace RalvoRio
{
  public partial class Form1 : System.Windows.Forms.Form
    {
        /// <summary>
        /// Takes the form from typed login details to a pending mount. It is reached from
        /// button1_Click, from Enter in the password box, and from Form1_Load in command mode. It
        /// needs driveTimer, which Form1_Load creates, so it must run after the form has loaded.
        /// Calling it again extracts the cab again and replaces conn, closing the earlier
        /// connection first.
        /// </summary>
        private void init()
        {
            // IsUserAdministrator as shown returns true, so this branch does not run.
            if (!IsUserAdministrator()) {
                Obsaza.Utility.log.writeLog("Have to use administrator!");
                Application.Exit();
            }
            // In command mode the volume label comes from the command-line value. Otherwise the
            // typed label is kept unless the server checkbox is ticked, which sets applicationType
            // to "2" and uses the machine name as the label.
            if (commandMode) {
                tbVolumnLable.Text = commandVolumnLable;
            }
            else {
                if (cbHomeCloudServer.Checked) {
                    applicationType = "2";
                    tbVolumnLable.Text = Environment.MachineName;

                    Obsaza.Utility.log.writeLog2("HomeCLoudServer mode checked, applicationType = " + applicationType);
                    Obsaza.Utility.log.writeLog2("Computer name = " + tbVolumnLable.Text);
                }
            }

            // Passed by ref to Install, which fills it in.
            uint attr = 0;

            // Copy the cab file from the resources and write it into a file

            Stream cabStream;
            BinaryReader cabReader;
            FileStream cabFileStream;
            BinaryWriter cabwriter;


            // The embedded cab resource is copied byte for byte to programPathPrefix\cbfs.cab so
            // that Install can read it from disk. FileMode.Create overwrites any copy left by an
            // earlier run, and Form1_Load has already created the folder.
            cabStream = Assembly.GetExecutingAssembly().GetManifestResourceStream("LocalDrive.cbfs.cab");
            cabReader = new BinaryReader(cabStream);
            cabFileStream = new FileStream(programPathPrefix + @"\cbfs.cab", FileMode.Create);
            cabwriter = new BinaryWriter(cabFileStream);

            // The whole resource goes into one array sized from the stream length and is then
            // written out in a single call.
            Byte[] cabDataBytes = new Byte[cabStream.Length];
            cabStream.Read(cabDataBytes, 0, cabDataBytes.Length);

            cabwriter.Write(cabDataBytes);

            // Closing the reader also closes the resource stream. Closing the writer flushes and
            // closes cabFileStream, which has to happen before Install opens the same file.
            cabReader.Close();
            cabReader = null;


            cabwriter.Close();
            cabwriter = null;

            Obsaza.Utility.log.writeLog("extract cbfs.cab ok!");

            bool installed = false;
            int major = 0, minor = 0;
            CallbackFS.SERVICE_STATUS status = new CallbackFS.SERVICE_STATUS();

            // Asks whether the driver for mGuid, selected by module value 2, is installed and what
            // version it has. The cab is installed into the system directory only when it is not
            // already there.
            CallbackFS.CallbackFileSystem.GetModuleStatus(mGuid, 2, ref installed,
                    ref major, ref minor, ref status);
            if (!installed)
            {
                Obsaza.Utility.log.writeLog("need to install cbfs.cab");
                try
                {
                        CallbackFS.CallbackFileSystem.Install(
                                programPathPrefix + @"\cbfs.cab",
                                mGuid, Environment.SystemDirectory, false, 0x30000, ref attr);
                    // Status is queried again so the log shows whether the install took effect. An
                    // install failure is only logged, and init goes on.
                    CallbackFS.CallbackFileSystem.GetModuleStatus(mGuid, 2, ref installed,
                            ref major, ref minor, ref status);
                    Obsaza.Utility.log.writeLog("installed ok, =" + installed);
                }
                catch (Exception eInstall)
                {
                    Obsaza.Utility.log.writeLog("install cbfs.cab error:" + eInstall.Message);
                }

            }

            // These fields keep the credentials for driveTimer_Tick, which stores them in the
            // registry Args value.
            userID = userIDTextBox.Text;
            userPassword = userPasswordTextBox.Text;

            // The lowercased UTF-8 password is encrypted with 3DES in ECB mode under a fixed key
            // and IV, decrypted again, and Base64-encoded. All three results are locals of this
            // block.
            if (!commandMode) {
                System.Text.Encoding encoding = System.Text.Encoding.UTF8;
                byte[] key = Convert.FromBase64String("PLACEHOLDERKEYPLACEHOLDERKEY0000");
                byte[] iv = { 1, 2, 3, 4, 5, 6, 7, 8 };
                byte[] txt = encoding.GetBytes(userPassword.ToLower());

                byte[] encrypted = Des3.Des3EncodeECB(key, iv, txt);
                byte[] decrypted = Des3.Des3DecodeECB(key, iv, encrypted);

                string base64String = Convert.ToBase64String(encrypted);
            }

            // The tick mounts at drivePrefixString. Form1_Load has filled the drive box with the
            // next free letter and a colon, for example "F:".
            drivePrefixString = drivePrefix.Text;

            // A 50 ms interval starts the mount almost at once. driveTimer_Tick disables the timer
            // on entry, so each enable gives one run.
            driveTimer.Interval = 50;
            driveTimer.Enabled = true;
            UITimer.Enabled = true;
            // In interactive mode the window goes to the tray and only notifyIcon1 stays visible.
            if (!commandMode)
            {
                Hide();
                ShowInTaskbar = false;
                FormBorderStyle = FormBorderStyle.SizableToolWindow;
            }

            // The OmniStore connection string is read from the executable's own config file, found
            // from the assembly location. An open failure throws out of init to its caller.
            string connectionString = System.Configuration.ConfigurationManager.OpenExeConfiguration(typeof(Form1).Assembly.Location).ConnectionStrings.ConnectionStrings["OmniStore"].ConnectionString;
            if (conn != null) conn.Close();
            conn = new SqlConnection(connectionString);
            conn.Open();
        }

        private void button1_Click(object sender, System.EventArgs e)
        {
            try {
                RegistryKey key = Registry.CurrentUser.CreateSubKey("Software\\OBSAZA\\OmniStore\\LocalDrive");
                string serviceURL = "";
                if (serviceURLTB.Text.StartsWith("https://")) {
                    key.SetValue("ServiceGatewayUrl", serviceURLTB.Text);
                }
                else {
                    if (serviceURLTB.Text != "") {
                        serviceURL = "https://" + serviceURLTB.Text.ToString() + "/sg";
                        key.SetValue("ServiceGatewayUrl", serviceURL);
                    }
                }
                key = null;
            }
            catch (Exception) {
            }
            init();
        }

         /// <summary>
         /// Sends dataStr to rUrl and returns the response body as text. A non-empty body is sent
         /// by POST and an empty one by GET. Any exception gives "", so a failure and an empty
         /// reply look the same to the caller. Each successful call also records timing, URL and
         /// body length in the lastAction fields.
         /// </summary>
         public static string postData(string rUrl ,string dataStr)
        {
            string strData = "";

            Obsaza.Utility.log.writeLog("postData :" + rUrl);
            
                try
                {

                    // When encryptedAPI is "1", the body is encrypted before its length picks the
                    // method, and the response is decrypted at the end.
                    if (encryptedAPI == "1") {
                        dataStr = Obsaza.Utility.SimpleEncrypt.StringEncrypt(dataStr, true);
                    }

                    WebRequest wr = HttpWebRequest.Create(rUrl);

                if (dataStr.Length > 0) {
                    wr.Method = "POST";
                }
                else
                {
                    wr.Method = "GET";
                }

                // Whole seconds since the Unix epoch in UTC. Convert.ToInt64 rounds the double to
                // the nearest integer, so 99.6 s becomes "100".
                TimeSpan t = DateTime.UtcNow - new DateTime(1970, 1, 1);

                string timestamp = Convert.ToInt64(t.TotalSeconds).ToString();

                ASCIIEncoding encoding = new ASCIIEncoding();
                // The nonce is Base64 of the ASCII digits of the local tick count, so calls made
                // at different ticks carry different nonces.
                string nonce = System.Convert.ToBase64String(encoding.GetBytes(DateTime.Now.Ticks.ToString()));

                // The signed text is the fixed-order parameter string nonce, signature_method,
                // timestamp, URL-encoded with uppercase escapes. A '=' or '+' in the Base64 nonce
                // therefore becomes %3D or %2B, and the server has to rebuild exactly this form.
                string normalizedParameterString = UpperCaseUrlEncode("nonce=" + nonce + "&signature_method=" + "HMAC-SHA1" + "&timestamp=" + timestamp);

                // The HMAC key is the ASCII bytes of the fixed signing string. The digest is
                // Base64-encoded and then URL-encoded again before it goes into the header.
                var signature = new HMACSHA1(System.Text.Encoding.ASCII.GetBytes("<hmac-signing-key>"));
                signature.Initialize();

                string encodedSignature = UpperCaseUrlEncode(System.Convert.ToBase64String(signature.ComputeHash(System.Text.Encoding.UTF8.GetBytes(normalizedParameterString))));
                signature = null;

                // The cookie carries the protocol version and sequenceID. The Authorization header
                // repeats the three signed parameters with the signature so the server can check
                // it.
                wr.Headers.Add("Cookie", "OMNISTORE_VER=1_0;sid=" + sequenceID);
                wr.Headers.Add("Authorization", "signature_method=\"" + "HMAC-SHA1" + "\",timestamp=\"" + timestamp + "\",nonce=\"" + nonce + "\",signature=\"" + encodedSignature + "\"");

                var enc = new UTF8Encoding();

                // ContentLength is the UTF-8 byte count, not the character count. For example, "é"
                // is one character but two bytes.
                byte[] byteData = enc.GetBytes(dataStr);

                if (byteData.Length > 0)
                {
                    wr.ContentLength = byteData.Length;

                    Stream requestStream = wr.GetRequestStream();
                    requestStream.Write(byteData, 0, byteData.Length);
                    requestStream.Close();
                }

                // before and after enclose both the request and the full read of the body.
                // lastActionLength counts the characters of the body as sent, encrypted if
                // encryption applied.
                DateTime before = DateTime.Now;
                WebResponse response = wr.GetResponse();
                StreamReader sr = new StreamReader(response.GetResponseStream(), enc);

                    // Read all data from the resource
                    char[] chars = new char[257];
                try
                {
                    // The body is read 256 characters at a time and appended until Read returns 0.
                    // The finally block closes the response even when a read throws.
                    int count = sr.Read(chars, 0, 256);
                    while (count > 0)
                    {
                        String str = new String(chars, 0, count);
                        strData += str;
                        count = sr.Read(chars, 0, 256);
                    }
                }
                finally
                {
                    response.Close();
                }

                DateTime after = DateTime.Now;
                lastActionDelta = (long)(after - before).TotalMilliseconds;
                lastActionCommand = rUrl;
                lastActionLength = dataStr.Length;

                if (encryptedAPI == "1") {
                    strData = Obsaza.Utility.SimpleEncrypt.StringDecrypt(strData, true);
                }
                enc = null;
                sr = null;
                chars = null;

            }
            catch (System.Net.WebException eA)
            {
                // GetResponse raises WebException for timeouts and error status codes. These are
                // logged and give an empty string.
                Obsaza.Utility.log.writeLog("postData web error:" + eA.Message);
                return "";
            }
           catch (System.Exception eB)
            {
                Obsaza.Utility.log.writeLog("postData error:" + eB.Message);
                return "";

            }
            return strData;
        }



         #region 副程式 Post to Server

        /// <summary>
        /// HttpUtility.UrlEncode writes lowercase hex escapes and '+' for space. This loop
        /// uppercases the two characters after each '%', so "a/b c" becomes "a%2fb+c" and then
        /// "a%2Fb+c". The bound Length-2 keeps i+2 inside the array.
        /// </summary>
        public static string UpperCaseUrlEncode(string s)
        {
            char[] temp = HttpUtility.UrlEncode(s).ToCharArray();

            for (int i = 0; i < temp.Length - 2; i++)
            {
                if (temp[i] == '%')
                {
                    temp[i + 1] = char.ToUpper(temp[i + 1]);
                    temp[i + 2] = char.ToUpper(temp[i + 2]);
                }
            }
            return new string(temp);

        }
        #endregion


              /// <summary>
              /// Sets up everything that exists before login. It binds the callbacks, installs the
              /// certificate check and creates the working folder and timers. It loads the registry
              /// settings and empties any buffer folders. It fills the login fields and the drive
              /// letter, then either runs init at once (command mode) or waits in the tray.
              /// </summary>
              private void Form1_Load(object sender, System.EventArgs e)
              {
            // create a CBFS object
                  mCbFs = new CallbackFileSystem();

            // assign FS event handlers
                  mCbFs.OnMount = new CbFsMountEvent(this.CbFsMount);
                  // The library calls these handlers, together with OnMount above, on its own
                  // threads once the drive is mounted. The tick allows parallel processing and
                  // unserialized callbacks, so these methods can run at the same time.
                  mCbFs.OnUnmount = new CbFsUnmountEvent(this.CbFsUnmount);
                  mCbFs.OnGetVolumeSize = new CbFsGetVolumeSizeEvent(this.CbFsGetVolumeSize);
                  mCbFs.OnGetVolumeLabel = new CbFsGetVolumeLabelEvent(this.CbFsGetVolumeLabel);
                  mCbFs.OnSetVolumeLabel = new CbFsSetVolumeLabelEvent(this.CbFsSetVolumeLabel);
                  mCbFs.OnGetVolumeId = new CbFsGetVolumeIdEvent(this.CbFsGetVolumeId);
                  mCbFs.OnCreateFile = new CbFsCreateFileEvent(this.CbFsCreateFile);
                  mCbFs.OnOpenFile = new CbFsOpenFileEvent(this.CbFsOpenFile);
                  mCbFs.OnCloseFile = new CbFsCloseFileEvent(this.CbFsCloseFile);
                  mCbFs.OnGetFileInfo = new CbFsGetFileInfoEvent(this.CbFsGetFileInfo);
                  mCbFs.OnEnumerateDirectory = new CbFsEnumerateDirectoryEvent(this.CbFsEnumerateDirectory);
                  mCbFs.OnCloseDirectoryEnumeration = new CbFsCloseDirectoryEnumerationEvent(this.CbFsCloseDirectoryEnumeration);
                  mCbFs.OnCloseNamedStreamsEnumeration = new CbFsCloseNamedStreamsEnumerationEvent(this.CbFsCloseNamedStreamsEnumeration);
                  mCbFs.OnSetAllocationSize = new CbFsSetAllocationSizeEvent(this.CbFsSetAllocationSize);
                  mCbFs.OnSetEndOfFile = new CbFsSetEndOfFileEvent(this.CbFsSetEndOfFile);
                  mCbFs.OnSetFileAttributes = new CbFsSetFileAttributesEvent(this.CbFsSetFileAttributes);
                  mCbFs.OnCanFileBeDeleted = new CbFsCanFileBeDeletedEvent(this.CbFsCanFileBeDeleted);
                  mCbFs.OnDeleteFile = new CbFsDeleteFileEvent(this.CbFsDeleteFile);
                  mCbFs.OnRenameOrMoveFile = new CbFsRenameOrMoveFileEvent(this.CbFsRenameOrMoveFile);
                  mCbFs.OnReadFile = new CbFsReadFileEvent(this.CbFsReadFile);
                  mCbFs.OnWriteFile = new CbFsWriteFileEvent(this.CbFsWriteFile);
                  mCbFs.OnIsDirectoryEmpty = new CbFsIsDirectoryEmptyEvent(this.CbFsIsDirectoryEmpty);
                  // An eject of the storage from the system is sent to CbFsOnEjectStorage.
                  mCbFs.OnStorageEjected = new CbFsStorageEjectedEvent(this.CbFsOnEjectStorage);

                  versionLabel.Text = versionString;
                  this.Text = "HomeCloud Drive " + versionString;

                  // validate remote certificate
                  System.Net.ServicePointManager.ServerCertificateValidationCallback =
                      delegate(Object source, X509Certificate certificate, X509Chain chain, System.Net.Security.SslPolicyErrors sslPolicyErrors) { return sslPolicyErrors == System.Net.Security.SslPolicyErrors.None; };

                // The certificate callback set just above accepts a server certificate only when
                // SslPolicyErrors is None. It is process-wide, so it covers the requests postData
                // makes.
                servicePortalURL="https://sp.portal.example";
                 // create termporary file folder
                Obsaza.Utility.log.writeLog2("Welcome to use Remote Drive, ver=" + versionString + "  powered by BRIVERIA Cloud");
                // init later writes cbfs.cab into this folder, so the folder must exist before
                // login.
                System.IO.Directory.CreateDirectory(programPathPrefix);
                            // driveTimer is created here but stays disabled until init sets its
                            // interval and enables it. With no SynchronizingObject,
                            // System.Timers.Timer raises Elapsed on a thread-pool thread.
                            driveTimer = new System.Timers.Timer();
                            driveTimer.Interval = 100;
                            driveTimer.Elapsed +=new System.Timers.ElapsedEventHandler(driveTimer_Tick);
                             // wowTimer fires once after about 100 ms, and its tick only disables
                             // it.
                             wowTimer= new System.Timers.Timer();
                  wowTimer.Interval = 100;
              wowTimer.Elapsed+=new System.Timers.ElapsedEventHandler(wowTimer_Tick);
              wowTimer.Enabled = true;
                  // ipRange becomes true when any local address falls inside the fixed range.
                  // Addresses that fail to parse are skipped. ipRange later makes logout delete a
                  // route.
                  string strHostName = System.Net.Dns.GetHostName();
                  // 根据主机名称得到主机对象。
                  System.Net.IPHostEntry hostEntry = System.Net.Dns.GetHostEntry(strHostName);
                  string startIP = "203.0.113.0";
                  string endIP = "203.0.113.255";

                  System.Net.IPAddress localIP;

                  foreach (var item in hostEntry.AddressList)
                  {
                      try {
                         localIP = IPAddress.Parse(item.ToString());
                      ipRange = Utils.IsInRange(localIP, IPAddress.Parse(startIP), IPAddress.Parse(endIP));
                      if (ipRange)
                      {
                        break;
                      }
                    }
                      catch (Exception) {
                      }
                  }

                  try {
                      RegistryKey key = Registry.CurrentUser.CreateSubKey("Software\\OBSAZA\\OmniStore\\LocalDrive");
                      // A missing value casts to a null string, which Convert.ToInt32 turns into
                      // 0, so the limit becomes 100. A non-numeric string throws and the catch
                      // also sets 100. "8" gives 8.
                      threadLimit = System.Convert.ToInt32((string)key.GetValue("ThreadLimit"));
                      if (threadLimit <= 0)
                      {
                          threadLimit = 100;
                      }
                      Obsaza.Utility.log.writeLog2("ThreadLimit = " + threadLimit);

                      key = null;
                  }
                  catch (Exception) {
                      threadLimit = 100;
                  }


                  try
                  {
                      RegistryKey key = Registry.CurrentUser.CreateSubKey("Software\\OBSAZA\\OmniStore\\LocalDrive");
                      // A missing GlobalSession value is stored as an empty string rather than
                      // null.
                      globalSession = (string)key.GetValue("GlobalSession");
                      if (globalSession == null) {
                          globalSession = "";
                      }
                      Obsaza.Utility.log.writeLog2("globalSession = " + globalSession);

                      key = null;
                  }
                  catch (Exception)
                  {
                      threadLimit = 100;
                  }

                              try
                  {
                      RegistryKey key = Registry.CurrentUser.CreateSubKey("Software\\OBSAZA\\OmniStore\\LocalDrive");
                      // A missing LocationPathPrefix becomes "" in the same way.
                      locationPathPrefix = (string)key.GetValue("LocationPathPrefix");
                      if (locationPathPrefix == null) {
                          locationPathPrefix = "";
                      }

                      Obsaza.Utility.log.writeLog2("LocationPathPrefix = " + locationPathPrefix);

                      key = null;
                  }
                  catch (Exception)
                  {
                      threadLimit = 100;
                  }

                              try
                              {
                                  RegistryKey key = Registry.CurrentUser.CreateSubKey("Software\\OBSAZA\\OmniStore\\LocalDrive");
                                  string s = (string)key.GetValue("ServiceGatewayUrl");
                                  if (s == null) {
                                      s = "";
                                  }
                                  // start  set the serviceURL textbox

                                      key = null;
                                      if (s != "") {
                                          label7.Visible = false;
                                          serviceURLTB.Visible = false;
                                      }

                                      serviceURLTB.Text = s;

                              }
                              catch (Exception)
                              {
                                  serviceURLTB.Text = "";
                              }
                
                
                

                // The MAC address is read once at load and kept in stringMACAddress.
                stringMACAddress= this.GetMACAddress();
                Obsaza.Utility.log.writeLog2("MAC=" + stringMACAddress);

                  Obsaza.Utility.log.writeLog("Form Load clear TempFolder");
                  try
                            {

                              // Each buffer folder is emptied by deleting it recursively and
                              // recreating it, but only when it already exists. Directory.Exists
                              // returns false for a null path, so unset folders are skipped. A
                              // locked file makes Delete throw; the error is logged and the folder
                              // may be left deleted.
                              if (Directory.Exists(randomWriteTempFolder))
                              {
   
                                     Directory.Delete(randomWriteTempFolder, true);
                                     Directory.CreateDirectory(randomWriteTempFolder);
                                  }

                                  
                              }
                              catch (Exception eg)
                              {
                                  Obsaza.Utility.log.writeLog("Form Load FS Delete randomWriteTempFolder Error:" + eg.Message);
                              }
                                       try
                              {
                                  if (Directory.Exists(randomReadTempFolder))
                                  {
                                  Directory.Delete(randomReadTempFolder, true);
                                  Directory.CreateDirectory(randomReadTempFolder);
                                  }
                              }
                              catch (Exception eg)
                              {
                                  Obsaza.Utility.log.writeLog("Form Load Delete randomReadTempFolder Error:" + eg.Message);
                              }

                  // The command-line fields fill the login boxes, URLs and token in both modes.
                  userIDTextBox.Text = commandUserID;
                  userPasswordTextBox.Text = commandUserPassword;
                  serviceGatewayURL = commandServiceGatewayURL;
                  infoRelayURL = commandInfoRelayURL;
                  webRelayURL = commandWebRelayURL;
                  tokenString = commandToken;

                  // The stored prefix is shown first and then replaced by the next free drive
                  // letter, uppercased with a colon, so "f" becomes "F:". init copies this back
                  // into drivePrefixString.
                  drivePrefix.Text = drivePrefixString;

                  userID = userIDTextBox.Text;
                  userPassword = userPasswordTextBox.Text;
                  drivePrefix.Text = FindNextAvailableDriveLetter().ToUpper() + ":";

                  // In command mode login starts at once. The form is shrunk, moved off screen and
                  // hidden so only the tray icon remains. Otherwise useArgsFlag hides the window,
                  // but login still waits for button1 or Enter.
                  if (commandMode)
                  {
                      init();
                      notifyIcon1.Visible = true;
                      Height = 1;
                      Width = 1;
                      Left = -500;
                      Visible = false;
                      Hide();
                      ShowInTaskbar = false;
                      FormBorderStyle = FormBorderStyle.SizableToolWindow;

                  }
                  else
                  {
                      if (useArgsFlag)
                      {
                          ShowInTaskbar = false;
                          Hide();
                      }
                          notifyIcon1.Visible = true;
                  }
              }
        #region private method
        /// <summary>
        /// Runs route.exe with arg through the shell. On Windows major version 6 and up, the
        /// "runas" verb asks for elevation, which needs UseShellExecute. The process is not waited
        /// on; Dispose only releases the handle. Start failures, including a declined elevation
        /// prompt, are swallowed.
        /// </summary>
        private void runRoute(String arg)
        {

            Process p = null;


            ProcessStartInfo startInfo = new ProcessStartInfo();
            startInfo.FileName = "route.exe";
            if (System.Environment.OSVersion.Version.Major >= 6)
            {
                startInfo.Verb = "runas";
            }
            startInfo.Arguments = arg;
            startInfo.WindowStyle = ProcessWindowStyle.Normal;
            startInfo.UseShellExecute = true;
            startInfo.CreateNoWindow = false;

            try
            {
                try
                {
                    p = Process.Start(startInfo);
                }
                catch (Exception)
                {
                }
            }
            finally
            {
                if (p != null) p.Dispose();

            }
        }
        #endregion


        /// <summary>
        /// Enter in the password box starts the same login as button1, but without saving the
        /// gateway URL.
        /// </summary>
        private void userPasswordTextBox_KeyPress(object sender, KeyPressEventArgs e)
        {
            if (e.KeyChar == '\r')
                init();
        }

        /// <summary>
        /// Logs out and exits. If ipRange was set at load, the route is deleted. The short sleep
        /// runs before the registry write. The saved Args value is cleared, and mount point 0 is
        /// removed with its errors ignored before the form closes.
        /// </summary>
        private void menuItem1_Click(object sender, System.EventArgs e)
        {
            if (System.Windows.Forms.MessageBox.Show("Are you sure to logout and exit?", "HomeCloud Server", MessageBoxButtons.YesNo) == DialogResult.Yes)
            {
                if (ipRange)
                {
                    runRoute("delete 203.0.113.64");
                }
                System.Threading.Thread.Sleep(200);
                RegistryKey key = Registry.CurrentUser.CreateSubKey("Software\\OBSAZA\\OmniStore\\LocalDrive");
                key.SetValue("Args", "");
                key = null;
                try
                {
                    mCbFs.DeleteMountingPoint(0);
                }
                catch
                {
                }
                Close();

            }
        }

        /// <summary>
        /// The URL is opened through the shell, so it goes to the default handler. An empty
        /// navigateURL falls back to the fixed site and is kept for later clicks.
        /// </summary>
        private void menuItem2_Click(object sender, System.EventArgs e)
        {
            if (navigateURL == "")
            {
                navigateURL = "https://www.webstorage.example";
            }
            Process myProcess = new Process();
            myProcess.StartInfo.FileName = navigateURL;
            myProcess.StartInfo.UseShellExecute = true;
            myProcess.StartInfo.RedirectStandardOutput = false;
            myProcess.Start();
        }

        private void button2_Click_1(object sender, System.EventArgs e)
        {
        }

        /// <summary>
        /// One-shot: the timer turns itself off on its first tick.
        /// </summary>
        private void wowTimer_Tick(object sender, System.Timers.ElapsedEventArgs e)
        {
            wowTimer.Enabled = false;
        }
          /// <summary>
          /// Runs the login-to-mount sequence once per enable, because the timer is disabled first
          /// so a slow token request can't start a second run. locker1 serializes this work with
          /// any other code that locks the same object. Both branches set initFolder and the tray
          /// text, get a token, save Args, and then reach the shared mount step. Any exception that
          /// escapes is logged as "4:".
          /// </summary>
          private void driveTimer_Tick(object sender, System.Timers.ElapsedEventArgs e)
        {
            try
            {
            driveTimer.Enabled = false;

            lock (locker1)
            {
                // The registration key string given to SetRegistrationKey before Initialize.
                String pu = "<cbfs-registration-key>";
                int puLength = pu.Length;

                getBufferSize();
                #region for command mode
                if (!commandMode)
                {
                    Obsaza.Utility.log.writeLog("Command mode = false");
                    Obsaza.Utility.log.writeLog("Clear userid and token ok!");

                    if (radioButton1.Checked) {
                                initFolder = 1;
                                commandInitFolderStr = "1";
                                string s = "Connect to MySyncFolder (" + userID + ")";

                                // NotifyIcon text of 64 characters or more throws, so the text is
                                // cut to 60. The prefix and ")" take 26 characters, so user IDs of
                                // 34 or more characters are trimmed.
                                if (s.Length >= 60) {
                                    notifyIcon1.Text = s.Substring(0, 60);
                                }
                                else {
                                    notifyIcon1.Text = s;
                                }
                                Obsaza.Utility.log.writeLog("Use MySyncFolder");
                    }

                    // If neither radio button is checked, initFolder and commandInitFolderStr keep
                    // their earlier values.
                    if (radioButton2.Checked) {
                        initFolder = 2;
                        commandInitFolderStr = "2";
                        string s = "Connect to MyCollection (" + userID + ")";

                        if (s.Length >= 60) {
                            notifyIcon1.Text = s.Substring(0, 60);
                        }
                        else {
                            notifyIcon1.Text = s;
                        }
                        Obsaza.Utility.log.writeLog("Use MyCollection");
                    }

                    // requestToken fills tokenString. An empty token is treated as a bad login or
                    // a network failure, and the program exits before any mount.
                    requestToken();
                            if (tokenString == "")
                            {
                                MessageBox.Show("ID/PWD error or Internet error, please restart this program!");
                                Application.Exit();
                                return;
                            }
                            Obsaza.Utility.log.writeLog2("Acquiretoken ok 3");

                    try
                    {
                        // Args is saved as userID|encryptedPassword|folder|drive|"label", for
                        // example u1|<cipher>|1|F:|"Backup". The password is encrypted with
                        // StringEncrypt, and the label is quoted.
                        RegistryKey key = Registry.CurrentUser.CreateSubKey("Software\\OBSAZA\\OmniStore\\LocalDrive");
                            if (!commandMode) {                        
                            key.SetValue("Args", userID+"|"+Obsaza.Utility.SimpleEncrypt.StringEncrypt(userPassword, true)+"|"+commandInitFolderStr+"|"+drivePrefixString+"|\""+tbVolumnLable.Text+"\"");
                            }
                            else {
                                key.SetValue("Args", userID + "|" + Obsaza.Utility.SimpleEncrypt.StringEncrypt(userPassword, true) + "|" + commandInitFolderStr + "|" + drivePrefixString + "|\"" + commandVolumnLable + "\"");
                            }
                        key = null;
                    }
                    catch (Exception exApp)
                    {
                        Obsaza.Utility.log.writeLog2("Run registry exception:" + exApp.Message + " " + exApp.StackTrace);
                    }
                }
                #endregion
                #region for command mode=true
                else
                {
                    Obsaza.Utility.log.writeLog("Command mode = true");


                    // Folder 1 means MySyncFolder and any other number means MyCollection. A
                    // non-numeric string throws here, and the outer catch logs it.
                    initFolder = Convert.ToInt32(commandInitFolderStr);
                    if (initFolder == 1)
                    {
                        string s = "Connect to MySyncFolder (" + userID + ")";
                        if (s.Length >= 60)
                        {
                            notifyIcon1.Text = s.Substring(0, 60);
                        }
                        else
                        {
                            notifyIcon1.Text = s;
                        }
                    }
                    else
                    {
                        string s = "Connect to MyCollection (" + userID + ")";
                        if (s.Length >= 60)
                        {
                            notifyIcon1.Text = s.Substring(0, 60);
                        }
                        else
                        {
                            notifyIcon1.Text = s;
                        }
                    }


                    Obsaza.Utility.log.writeLog(notifyIcon1.Text);

                    // In command mode there is no window, so a token failure is only logged before
                    // the exit.
                    requestToken();
                            if (tokenString == "")
                            {
                                Obsaza.Utility.log.writeLog("ID/PWD error or Internet error, please restart this program!");
                                Application.Exit();
                                return;
                            }
                Obsaza.Utility.log.writeLog("Acquiretoken ok 1");

                    // set Args in Registry, in order to make drive can be remove silently
                    try
                    {
                        RegistryKey key = Registry.CurrentUser.CreateSubKey("Software\\OBSAZA\\OmniStore\\LocalDrive");
                        if (!commandMode) {
                            key.SetValue("Args", userID + "|" + Obsaza.Utility.SimpleEncrypt.StringEncrypt(userPassword, true) + "|" + commandInitFolderStr + "|" + drivePrefixString + "|\"" + tbVolumnLable.Text + "\"");
                        }
                        else {
                            key.SetValue("Args", userID + "|" + Obsaza.Utility.SimpleEncrypt.StringEncrypt(userPassword, true) + "|" + commandInitFolderStr + "|" + drivePrefixString + "|\"" + commandVolumnLable + "\"");
                        }
                        key = null;
                    }
                    catch (Exception exApp)
                    {
                        Obsaza.Utility.log.writeLog2("Run registry exception:" + exApp.Message + " " + exApp.StackTrace);
                    }

                }

                try {
                    menuItem1.Visible = true;
                    // The order matters: register the key, initialize the library for mGuid,
                    // create storage, mount media, then add the drive letter.
                    CallbackFileSystem.SetRegistrationKey(pu);

                    // initialization of the library
                    CallbackFileSystem.Initialize(mGuid);

                    // Callbacks may run at the same time, so the handlers bound in Form1_Load are
                    // called concurrently.
                    mCbFs.ParallelProcessingAllowed = true;
                    mCbFs.SerializeCallbacks = false;

                    // create FS storage
                    mCbFs.CreateStorage();

                    mCbFs.MountMedia(90000);

                    // mount the FS, setting up drive letter where FS will be visible in My Computer
                    mCbFs.AddMountingPoint(drivePrefixString);
                }
                catch (System.Exception e1)
                {
                    // A mount failure is only logged, so the program keeps running with no drive
                    // letter.
                    Obsaza.Utility.log.writeLog("Drive 1 error:" + e1.Message +"\n"+e1.StackTrace);
                }
                #endregion
            }
            }
            catch (System.Exception eTick)
            {
                Obsaza.Utility.log.writeLog("4:" + eTick.Message + "\n" + eTick.StackTrace);
            }
        }
        private void menuItem3_Click(object sender, System.EventArgs e)
        {
            // Brings the hidden window back to normal size.
            Show();
            this.WindowState = FormWindowState.Normal;
        }

       
        private void Form1_Closing(object sender, System.ComponentModel.CancelEventArgs e)
        {
        }

        /// <summary>
        /// Returns true without checking the account, so init's administrator test always passes.
        /// </summary>
        public bool IsUserAdministrator()
        {

            return true;
        }
        #region tmp
        /// <summary>
        /// Shows any queued balloonMSG once and then clears it. The timer is paused while it works.
        /// In command mode the message is neither shown nor cleared.
        /// </summary>
        private void UITimer_Tick(object sender, EventArgs e)
        {
            UITimer.Enabled = false;
            if (!commandMode && balloonMSG != "") {
                notifyIcon1.ShowBalloonTip(10, "HomeCloud Server", balloonMSG, ToolTipIcon.Info);
                balloonMSG = "";
            }

            UITimer.Enabled = true;
        }

        /// <summary>
        /// Once loginStatus is set, button1 is disabled so init cannot run a second time from this
        /// window.
        /// </summary>
        private void menuItem3_Click_1(object sender, System.EventArgs e)
        {
            Show();
			
			
            if (loginStatus)
            {
                button1.Enabled = false;
            }
        }

        private void menuItem4_Click_1(object sender, System.EventArgs e)
        {
            int exitCode;
            // Opens Explorer with the drive text, such as "F:", as its argument, which shows the
            // mounted drive.
            RalvoRio.WinApi.Shell.Exec("explorer.exe", "", drivePrefix.Text, out exitCode);
        }

        private void contextMenu1_Popup(object sender, System.EventArgs e)
        {

        }

        /// <summary>
        /// Drops the form's reference to the tray icon as it closes.
        /// </summary>
        private void Form1_FormClosing(object sender, FormClosingEventArgs e)
        {
                if (notifyIcon1 != null) notifyIcon1 = null;

        }

        private void notifyIcon1_MouseDoubleClick(object sender, MouseEventArgs e)
        {
        }

        private void menuItem3_Click_2(object sender, System.EventArgs e)
        {

        }

        private void label4_Click(object sender, System.EventArgs e)
        {
        }

        private void menuItem3_Click_3(object sender, System.EventArgs e)
        {
			int exitCode;
            // Starts the browser from a fixed install path on the service page.
            RalvoRio.WinApi.Shell.Exec(@"""c:\program files\internet explorer\iexplore.exe""", "", "http://service.webstorage.example", out exitCode);
        }

        private void userPasswordTextBox_Enter(object sender, EventArgs e)
        {
            // Entering the box masks the text and clears it, so any prefilled password has to be
            // typed again.
            userPasswordTextBox.UseSystemPasswordChar = true;
            userPasswordTextBox.Text = "";
        }

        private void userIDTextBox_TextChanged(object sender, EventArgs e)
        {

        }

        private void pictureBox1_Click(object sender, EventArgs e)
        {

        }

        private void panel2_Paint(object sender, PaintEventArgs e)
        {

        }

        private void menuItem3_Click_4(object sender, EventArgs e)
        {
            // Exits without logging out. Unlike menuItem1, it does not delete the route, clear
            // Args or remove the mount point.
            if (System.Windows.Forms.MessageBox.Show("Are to sure to exit?", "HomeCloud Server", MessageBoxButtons.YesNo) == DialogResult.Yes)
            {

                System.Threading.Thread.Sleep(200);
                Close();
            }
        }

        private void userPasswordTextBox_TextChanged(object sender, EventArgs e)
        {
        }
        private void panel1_Paint(object sender, PaintEventArgs e)
        {
        }

        #endregion


        /// <summary>
        /// Prepares the local side of the file system. It sets root_ and count_ to 1, chooses the
        /// read and write buffer folders, loads the cache limits, adds up the read buffer size, and
        /// then empties both folders. The size total is taken before the read folder is emptied.
        /// </summary>
        public void SimpleFS(string root)
        {

            root_ = root;

            count_ = 1;

            try
            {
             RegistryKey  key = Registry.CurrentUser.CreateSubKey(@"Software\OBSAZA\OmniStore\LocalDrive");

             // GetValue returns null for a missing value. Null or empty paths fall back to the
             // defaults below, and the catch covers registry failures. With programPathPrefix
             // C:\X, the read default is C:\X\Buffer\Read\.
             randomReadTempFolder = (string)key.GetValue("LocalReadBufferPath");
             randomWriteTempFolder = (string)key.GetValue("LocalWriteBufferPath");
             key = null;
            }
            catch (Exception)
            {
                randomWriteTempFolder = programPathPrefix + @"\Buffer" + Path.DirectorySeparatorChar + @"Write" + Path.DirectorySeparatorChar;
                randomReadTempFolder = programPathPrefix + @"\Buffer" + Path.DirectorySeparatorChar + @"Read" + Path.DirectorySeparatorChar;
            }

            if (randomReadTempFolder == "" || randomReadTempFolder == null) {
                randomReadTempFolder = programPathPrefix + @"\Buffer" + Path.DirectorySeparatorChar + @"Read" + Path.DirectorySeparatorChar;
            }

            if (randomWriteTempFolder == "" || randomWriteTempFolder == null)
            {
                randomWriteTempFolder = programPathPrefix + @"\Buffer" + Path.DirectorySeparatorChar + @"Write" + Path.DirectorySeparatorChar;
            }

            // create temporary files folder
            System.IO.Directory.CreateDirectory(randomWriteTempFolder);
            // CreateDirectory does nothing for a folder that already exists, so both folders exist
            // before the size scan.
            System.IO.Directory.CreateDirectory(randomReadTempFolder);


            try
            {
                getCacheSize();
                if (Directory.Exists(randomReadTempFolder))
                {
                    String[] files = Directory.GetFiles(randomReadTempFolder);

                    for (int i = 0; i < files.Length; i++)
                    {
                        try
                        {
                            FileInfo file = new FileInfo(files[i]);
                            // Each file length is added to the existing accumulatedBufferSize.
                            // Files that can't be read are skipped.
                            accumulatedBufferSize += file.Length;
                        }
                        catch
                        {
                        }
                    }

                }
            }
            catch (Exception eg)
            {
                Obsaza.Utility.log.writeLog("Simple FS error:" + eg.Message);
            }

            try
            {

                if (Directory.Exists(randomWriteTempFolder))
                {
                Directory.Delete(randomWriteTempFolder, true);
                Directory.CreateDirectory(randomWriteTempFolder);
                }
            }
            catch (Exception eg)
            {
                Obsaza.Utility.log.writeLog("Simple FS Delete randomWriteTempFolder Error:" + eg.Message);
            }

            try
            {
                if (Directory.Exists(randomReadTempFolder))
                {
            Directory.Delete(randomReadTempFolder, true);
            Directory.CreateDirectory(randomReadTempFolder);
                }
            }
            catch (Exception eg)
            {
                Obsaza.Utility.log.writeLog("Simple FS Delete randomReadTempFolder Error:" + eg.Message);
            }

        }

        /// <summary>
        /// Loads cache limits from the registry. A value replaces the current field only when it
        /// parses to a positive number. A missing value reads as 0 and a bad string throws into an
        /// empty catch, so both leave the field unchanged. "0" keeps the current value, and
        /// "1048576" sets it to 1048576.
        /// </summary>
        private void getCacheSize()
        {
            long tmpReadCacheTotalSize = 0;
            int tmpstartCacheFileSize = 0;

            try
            {
                RegistryKey key = Registry.CurrentUser.CreateSubKey("Software\\OBSAZA\\OmniStore\\LocalDrive");
                tmpReadCacheTotalSize = Convert.ToInt64((string)key.GetValue("ReadCacheTotalSize"));

                key = null;
            }
            catch (Exception)
            {
            }

            try
            {
                RegistryKey key = Registry.CurrentUser.CreateSubKey("Software\\OBSAZA\\OmniStore\\LocalDrive");
                tmpstartCacheFileSize = Convert.ToInt32((string)key.GetValue("StartCacheFileSize"));

                key = null;
            }
            catch
            {
            }

            // A positive read-cache total replaces readCacheTotalSize; otherwise the current value
            // stays.
            if (tmpReadCacheTotalSize > 0)
            {
                readCacheTotalSize = tmpReadCacheTotalSize;
            }

            // A positive start size replaces startCacheFileSize; otherwise the current value
            // stays.
            if (tmpstartCacheFileSize > 0) {
                startCacheFileSize = tmpstartCacheFileSize;
            }
        }
    }
}
