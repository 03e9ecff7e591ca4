using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net;
using System.Reflection;
using System.Text;
using System.Threading;
using System.Windows.Forms;
using System.Xml.Linq;
using Microsoft.Win32;
using RalvoRio;
using RalvoRio.Obsaza.Utility;
using SelriNex.API;
using SelriNex.Data;
using Xunit;

namespace Tests
{
    // L1 and L8 (LocalDrive start, sign-in and tray menu) on the cloud stand-in's account
    // demo / demo1234; the mount stops at CallbackFS's licence check.
    public class LocalDriveStartTests
    {
        static readonly string Out = AppDomain.CurrentDomain.BaseDirectory;
        const string Key = "Software\\OBSAZA\\OmniStore\\LocalDrive";

        /// <summary>
        /// done() is checked once more after the loop, so a condition that turned true during the
        /// last sleep still counts. The default of 60 seconds allows up to 600 polls.
        /// </summary>
        static bool Until(Func<bool> done, int seconds = 60)
        {
            for (int i = 0; i < seconds * 10 && !done(); i++) Thread.Sleep(100);
            return done();
        }

        /// <summary>
        /// Reads a non-public instance field by name. A misspelled name gives a null FieldInfo and
        /// a NullReferenceException.
        /// </summary>
        static T Get<T>(Form1 form, string name)
        {
            return (T)typeof(Form1).GetField(name, BindingFlags.NonPublic | BindingFlags.Instance).GetValue(form);
        }

        // Command mode as the server launches it, in its own home (registry and log).
        static Process Launch(string home, string password, string user = "demo")
        {
            // Five arguments: user, password, "1", "z" and "Label". The saved Args later holds
            // them as 1, Z: and a quoted label.
            var start = new ProcessStartInfo("mono", "LocalDrive.exe " + user + " " + password + " 1 z Label") { UseShellExecute = false, WorkingDirectory = Out };
            start.EnvironmentVariables["HOME"] = home;
            // MONO_IOMAP=all lets mono accept backslash paths and match file names without regard
            // to case.
            start.EnvironmentVariables["MONO_IOMAP"] = "all";
            return Process.Start(start);
        }

        [Fact]
        public void CommandModeSignsInSavesArgsAndLogsLicenceRefusal()
        {
            string home = Path.Combine(Path.GetTempPath(), "ld-" + Guid.NewGuid().ToString("N"));
            string log = Path.Combine(home, ".config", "localdrive", "LocalDrive.log");
            // Mono keeps the CurrentUser registry as values.xml files under HOME/.mono/registry
            // with lower-cased key names, so this is where Args lands.
            string values = Path.Combine(home, ".mono", "registry", "CurrentUser", "software", "obsaza", "omnistore", "localdrive", "values.xml");
            Func<string> text = () => File.Exists(log) ? File.ReadAllText(log) : "";
            Process p = Launch(home, "demo1234");
            try
            {
                // Waits for both the licence line and a saved Args. The log text becomes the
                // failure message.
                Assert.True(Until(() => text().Contains("Drive 1 error:") && File.Exists(values) && File.ReadAllText(values).Contains("Args")), text());
                Assert.Contains("get tokenString ok", text());
                Assert.Contains("get infoRelayURL ok https://", text());
                Assert.Contains("Drive 1 error:The license key is not valid", text());
                // Args is one string split on '|': user, encrypted password, drive number, letter
                // with colon, quoted label.
                string[] args = XDocument.Load(values).Root.Elements("value").Single(v => (string)v.Attribute("name") == "Args").Value.Split('|');
                Assert.Equal(new[] { "demo", "1", "Z:", "\"Label\"" }, new[] { args[0], args[2], args[3], args[4] });
                // Element 1 is not the password as typed, but StringDecrypt with true turns it
                // back into "demo1234".
                Assert.NotEqual("demo1234", args[1]);
                Assert.Equal("demo1234", SimpleEncrypt.StringDecrypt(args[1], true));
            }
            finally
            {
                if (!p.HasExited) p.Kill();
            }

            // A wrong password ends in the code's "ID/PWD error" and the program exits.
            Process bad = Launch(home + "-bad", "wrong");
            // WaitForExit returns false if the process is still running after 60 seconds, failing
            // the test.
            Assert.True(bad.WaitForExit(60000));
            Assert.Contains("ID/PWD error", File.ReadAllText(log.Replace(home, home + "-bad")));
            Directory.Delete(home, true);
            Directory.Delete(home + "-bad", true);
        }

        [Fact]
        public void CommandModeSignsInAUserWhoseTrayTextIs59Long()
        {
            // "Connect to MySyncFolder (" + user + ")" is 59 characters for a 33-character user.
            string user = "u" + Guid.NewGuid().ToString("N"), home = Path.Combine(Path.GetTempPath(), "ld-" + user);
            new ApiProxy().newregister(new ClientProfile { registUserID = user, registUserPW = "Secret1", registUserEmail = "u@example.com" });
            string log = Path.Combine(home, ".config", "localdrive", "LocalDrive.log");
            Process p = Launch(home, "Secret1", user);
            try
            {
                // Reaching the licence line shows that sign-in and the 59-character tray text did
                // not stop the program.
                Assert.True(Until(() => File.Exists(log) && File.ReadAllText(log).Contains("Drive 1 error:")), File.Exists(log) ? File.ReadAllText(log) : "");
            }
            finally
            {
                if (!p.HasExited) p.Kill();
            }
            Directory.Delete(home, true);
        }

        [Fact]
        public void LoginWindowConnectSignsIn()
        {
            // The code opens the Computer folder through the shell after signing in: stubs/shell.
            Environment.SetEnvironmentVariable("PATH", Path.GetFullPath(Path.Combine(Out, "..", "stubs", "shell")) + ":" + Environment.GetEnvironmentVariable("PATH"));
            // Remembers the log's current length, so text() returns only what this test adds to
            // log.logFile.
            long seen = File.Exists(log.logFile) ? new FileInfo(log.logFile).Length : 0;
            // FileShare.ReadWrite keeps the read from being refused while the file is still open
            // for writing elsewhere.
            Func<string> text = () => { using (var s = new FileStream(log.logFile, FileMode.Open, FileAccess.Read, FileShare.ReadWrite)) { s.Position = seen; return new StreamReader(s).ReadToEnd(); } };
            // Clearing Args first means the "demo|" value checked below must have been written by
            // this sign-in.
            Registry.CurrentUser.CreateSubKey(Key).SetValue("Args", "");
            using (var form = new Form1())
            {
                form.Show();
                Get<TextBox>(form, "userIDTextBox").Text = "demo";
                Get<TextBox>(form, "userPasswordTextBox").Text = "demo1234";
                Get<TextBox>(form, "serviceURLTB").Text = "sp.portal.example";
                Get<Button>(form, "button1").PerformClick();
                Assert.True(Until(() => text().Contains("Drive 1 error:")), text());
                Assert.Contains("get tokenString ok", text());
                Assert.Equal("https://sp.portal.example/sg", Registry.CurrentUser.CreateSubKey(Key).GetValue("ServiceGatewayUrl"));
                Assert.StartsWith("demo|", (string)Registry.CurrentUser.CreateSubKey(Key).GetValue("Args"));
                // menuItem1, the logout item, must be visible once sign-in is done.
                Assert.True(Get<MenuItem>(form, "menuItem1").Visible);
            }
        }

        [Fact]
        public void TrayMenuShowsOpensAndLogsOut()
        {
            string shellLog = Path.Combine(Out, "shell.log");
            Environment.SetEnvironmentVariable("PATH", Path.GetFullPath(Path.Combine(Out, "..", "stubs", "shell")) + ":" + Environment.GetEnvironmentVariable("PATH"));
            Registry.CurrentUser.CreateSubKey(Key).SetValue("Args", "demo|x|1|Z:|\"Label\"");
            var form = new Form1();
            form.Show();
            // Hiding the form first lets the menuItem3 click prove that it shows the window again.
            form.Hide();
            Get<MenuItem>(form, "menuItem3").PerformClick();
            Assert.True(form.Visible);
            Get<MenuItem>(form, "menuItem4").PerformClick();
            // shell.log is read for the explorer.exe command that menuItem4 ran, with the drive
            // prefix shown in the form.
            Assert.True(Until(() => File.Exists(shellLog) && File.ReadAllText(shellLog).Contains("explorer.exe " + Get<TextBox>(form, "drivePrefix").Text), 10));
            // navigateURL is static and set by hand here, so menuItem2 opens a known address.
            typeof(Form1).GetField("navigateURL", BindingFlags.NonPublic | BindingFlags.Static).SetValue(null, "https://sp.portal.example");
            Get<MenuItem>(form, "menuItem2").PerformClick();
            Assert.True(Until(() => File.ReadAllText(shellLog).Contains("https://sp.portal.example"), 10));
            // Logout and exit asks first; the answer Yes clears Args and closes the window.
            var yes = new System.Windows.Forms.Timer { Interval = 200 };
            yes.Tick += (s, e) => { foreach (Form f in Application.OpenForms.Cast<Form>().Where(f => f.Modal).ToList()) f.DialogResult = DialogResult.Yes; };
            yes.Start();
            Get<MenuItem>(form, "menuItem1").PerformClick();
            // Stopped once PerformClick returns, so the timer cannot answer later dialogs.
            yes.Stop();
            Assert.Equal("", Registry.CurrentUser.CreateSubKey(Key).GetValue("Args"));
            // Either outcome is accepted: the window is disposed or just hidden.
            Assert.True(form.IsDisposed || !form.Visible);
        }

        [Fact]
        public void SignInRules()
        {
            // The signature and service parameters are URL-encoded with upper-case escapes.
            Assert.Equal("a+b%2Fc%3D%2B", Form1.UpperCaseUrlEncode("a b/c=+"));

            // symmetrypwd: Triple DES in ECB mode, PKCS7 padded; decoding gives the bytes back;
            // equal blocks encrypt alike. The CBC pair gives its bytes back too.
            byte[] key = Encoding.ASCII.GetBytes("0123456789abcdefghijklmn"), iv = { 1, 2, 3, 4, 5, 6, 7, 8 };
            // 17 bytes whose first two 8-byte blocks are equal. PKCS7 pads them to 24 bytes, three
            // blocks.
            byte[] plain = Encoding.UTF8.GetBytes("pw-12345pw-12345x");
            byte[] enc = Form1.Des3.Des3EncodeECB(key, iv, plain);
            Assert.Equal(24, enc.Length);
            // In ECB the two equal plaintext blocks give equal ciphertext blocks, with no chaining
            // through the iv.
            Assert.Equal(enc.Take(8), enc.Skip(8).Take(8));
            Assert.Equal(plain, Form1.Des3.Des3DecodeECB(key, iv, enc));
            Assert.Equal(plain, Form1.Des3.Des3DecodeCBC(key, iv, Form1.Des3.Des3EncodeCBC(key, iv, plain)));

            // The route for the service network is added when a local address is in its range.
            IPAddress start = IPAddress.Parse("203.0.113.0"), end = IPAddress.Parse("203.0.113.255");
            Assert.True(Form1.Utils.IsInRange(IPAddress.Parse("203.0.113.64"), start, end));
            Assert.False(Form1.Utils.IsInRange(IPAddress.Parse("198.51.100.1"), start, end));
            // Loopback is expected to count as in range as well.
            Assert.True(Form1.Utils.IsInRange(IPAddress.Loopback, start, end));
        }
    }
}
