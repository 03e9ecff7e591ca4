/*
 * Runs LocalDrive's Form1 in server mode against a freshly registered account, and checks that
 * files written through its file system land on local disk and in UserFileTable. ServerForm is an
 * xUnit class fixture. Its constructor saves Form1's writable statics, prepares the account
 * through ApiProxy, writes the registry settings, then drives the login window and waits for
 * sign-in. Dispose puts the saved statics back. Tests reach the form's private fields for its file
 * system, item list and SQL connection, and each uses its own random path.
 */
using System;
using System.Collections;
using System.Data;
using System.Data.SqlClient;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text;
using System.Threading;
using System.Windows.Forms;
using CallbackFS;
using Microsoft.Win32;
using RalvoRio;
using SelriNex.API;
using SelriNex.Data;
using Xunit;

namespace Tests
{
    // A server account with its home cloud area (made as the server program makes it), signed in
    // from LocalDrive's login window with the HomeCloud server box checked: the token comes from
    // the local gateway on 50443, which keeps uploads on local disk and in UserFileTable.
    public class ServerForm : IDisposable
    {
        public static readonly string Out = AppDomain.CurrentDomain.BaseDirectory;
        // drive.py's OMNISTORE_ROOT, which LocationPathPrefix must equal.
        public static readonly string Root = Environment.GetEnvironmentVariable("OMNISTORE_ROOT") ?? Path.Combine(Out, "omnistore") + "/";
        // Form1's sign-in state is static: this form starts from none and gives the old one back.
        readonly FieldInfo[] statics = typeof(Form1).GetFields(BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic).Where(f => !f.IsLiteral && !f.IsInitOnly).ToArray();
        readonly object[] saved;
        /// <summary>
        /// 's' plus ten hex digits gives each fixture an 11-character account name that newregister
        /// has not seen before.
        /// </summary>
        public readonly string User = "s" + Guid.NewGuid().ToString("N").Substring(0, 10);
        public readonly Form1 Form;
        public readonly Drive Drive;

        public ServerForm()
        {
            // Taken before any sign-in step below touches the statics, so the snapshot holds the
            // state from before this fixture.
            saved = statics.Select(f => f.GetValue(null)).ToArray();
            // The code opens the Computer folder through the shell after signing in: stubs/shell.
            Environment.SetEnvironmentVariable("PATH", Path.GetFullPath(Path.Combine(Out, "..", "stubs", "shell")) + ":" + Environment.GetEnvironmentVariable("PATH"));
            // Starting from an empty token means any token present later came from this fixture's
            // login.
            typeof(Form1).GetField("tokenString", BindingFlags.Static | BindingFlags.NonPublic).SetValue(null, "");
            var api = new ApiProxy();
            var cp = new ClientProfile { registUserID = User, registUserPW = "Secret1", registUserEmail = "s@example.com" };
            // Order matters: register, copy the sign-in fields, fetch the service area, sign in as
            // the server, and only then init the area, whose report must carry status 0.
            api.newregister(cp);
            cp.asusid = User;
            cp.password = "Secret1";
            api.getservicearea(cp);
            api.Serverlogin(cp);
            Assert.Contains("<status>0</status>", api.initattachablearea(cp));
            RegistryKey key = Registry.CurrentUser.CreateSubKey("Software\\OBSAZA\\OmniStore\\LocalDrive");
            key.SetValue("Args", "");
            key.SetValue("LocationPathPrefix", Root);
            Form = new Form1();
            Form.Show();
            LocalDriveDriveTests.Get<TextBox>(Form, "userIDTextBox").Text = User;
            LocalDriveDriveTests.Get<TextBox>(Form, "userPasswordTextBox").Text = "Secret1";
            LocalDriveDriveTests.Get<CheckBox>(Form, "cbHomeCloudServer").Checked = true;
            LocalDriveDriveTests.Get<Button>(Form, "button1").PerformClick();
            // Polls up to 600 times at 100 ms (about a minute) for the tray item that appears
            // after sign-in. If it never appears, the loop simply ends.
            for (int i = 0; i < 600 && !LocalDriveDriveTests.Get<MenuItem>(Form, "menuItem1").Visible; i++) Thread.Sleep(100);
            Drive = new Drive(Form);
            Drive.List("\\");
        }

        public void Dispose()
        {
            Form.Dispose();
            // Restores each static in the order it was read, so later users of the LocalDrive
            // collection get the old sign-in state.
            for (int i = 0; i < statics.Length; i++) statics[i].SetValue(null, saved[i]);
        }
    }

    // L9: LocalDrive in server mode, files backed by the OmniStore database and local disk.
    [Collection("LocalDrive")]
    public class LocalDriveServerTests : IClassFixture<ServerForm>
    {
        readonly ServerForm server;
        readonly CallbackFileSystem fs;
        /// <summary>
        /// xUnit builds the class anew per test, so each test gets its own 8-hex-digit file under
        /// MySyncFolder.
        /// </summary>
        readonly string path = "\\MySyncFolder\\" + Guid.NewGuid().ToString("N").Substring(0, 8) + ".txt";
        readonly byte[] data = Encoding.ASCII.GetBytes("kept on the server's own disk");

        /// <summary>
        /// Fails every test here unless the fixture reached server mode: applicationType "2" and
        /// the local gateway on 50443.
        /// </summary>
        public LocalDriveServerTests(ServerForm server)
        {
            this.server = server;
            fs = LocalDriveDriveTests.Get<CallbackFileSystem>(server.Form, "mCbFs");
            Assert.Equal("2", LocalDriveDriveTests.Get<string>(server.Form, "applicationType"));
            Assert.Equal("https://127.0.0.1:50443/sg/", typeof(Form1).GetField("serviceGatewayURL", BindingFlags.Static | BindingFlags.NonPublic).GetValue(null));
        }

        /// <summary>
        /// Looks the path up lower-cased in the form's item list. It throws if the file has no
        /// entry yet.
        /// </summary>
        string FileId { get { return ((Form1.itemStorage)LocalDriveDriveTests.Get<Hashtable>(server.Form, "itemList")[path.ToLower()]).id; } }

        // UserFileTable's FileSize, read from the sqlite file the TDS stand-in serves.
        static string FileSize(string fileId)
        {
            // Falls back to omnistore.sqlite beside the test binaries when OMNISTORE_DB is unset.
            string db = Environment.GetEnvironmentVariable("OMNISTORE_DB") ?? Path.Combine(ServerForm.Out, "omnistore.sqlite");
            // A one-line python3 script takes the database path and file id as arguments, binds
            // the id into the query, and prints FileSize of the first row.
            var python = Process.Start(new ProcessStartInfo("python3", "-c \"import sqlite3,sys; print(sqlite3.connect(sys.argv[1]).execute('SELECT FileSize FROM UserFileTable WHERE FileId = ?', (sys.argv[2],)).fetchone()[0])\" " + db + " " + fileId) { UseShellExecute = false, RedirectStandardOutput = true });
            // Trim drops print's newline, so a 29-byte file comes back as "29".
            return python.StandardOutput.ReadToEnd().Trim();
        }

        [Fact]
        public void L9_CreateWriteSetEndOfFileOnLocalDiskAndReadBack()
        {
            CbFsFileInfo file = server.Drive.Create(path, false);
            // A newly created file must already have its row, with size 0.
            Assert.Equal("0", FileSize(FileId));
            Assert.Equal(data.Length, server.Drive.Write(file, 0, data));
            // The end-of-file handler is called directly with data.Length (29) before Close.
            fs.OnSetEndOfFile(fs, file, data.Length);
            server.Drive.Close(file);
            // The stored copy sits under Root, in the D: folder for this user, named by file id
            // rather than by file name.
            Assert.Equal(data, File.ReadAllBytes(ServerForm.Root + "D:/OmniStore/" + server.User + "/" + FileId));
            Assert.Equal(data.Length.ToString(), FileSize(FileId));
            // The read asks for up to 100 bytes, but only 29 exist, so the whole array must come
            // back.
            Assert.Equal(data, server.Drive.ReadAll(path, 0, 100));
        }

        [Fact]
        public void L9_CreateFailsWhenTheUploadIsRefused()
        {
            FieldInfo token = typeof(Form1).GetField("tokenString", BindingFlags.Static | BindingFlags.NonPublic);
            object kept = token.GetValue(null);
            // With a stale token the upload is refused, so Create must throw. The finally restores
            // the shared static for later tests.
            token.SetValue(null, "stale");
            try
            {
                Assert.ThrowsAny<Exception>(() => server.Drive.Create(path, false));
            }
            finally
            {
                token.SetValue(null, kept);
            }
        }

        [Fact]
        public void L9_OpenAfterAFailedFirstQueryReopensTheDatabaseAtLocalhost()
        {
            // WriteNew makes the file first, so the read below has an item to open.
            server.Drive.WriteNew(path, data);
            // The first query fails on a connection that is no longer open.
            LocalDriveDriveTests.Get<SqlConnection>(server.Form, "conn").Close();
            // Reading from offset 5 returns the last 24 bytes. It only succeeds if the form opened
            // a working connection after the failed query.
            Assert.Equal(data.Skip(5), server.Drive.ReadAll(path, 5, 100));
            // The field is read again because the form may hold a new connection object now.
            SqlConnection conn = LocalDriveDriveTests.Get<SqlConnection>(server.Form, "conn");
            Assert.Equal("localhost", conn.DataSource);
            Assert.Equal(ConnectionState.Open, conn.State);
        }
    }
}
