/*
 * Tests the drive side of the sync client without a mounted volume. SignedInForm signs one Form1
 * in through its own login controls. Drive then calls the handlers that form registered on its
 * private mCbFs object, the way the file system driver would. Each test works inside a fresh
 * eight-character folder under \MySyncFolder, which its constructor creates and Dispose deletes.
 * Form1's private fields and methods are reached through reflection. This is used to read state
 * such as free space or the read cache folder, and to force failures by swapping the token or
 * relay URL. Because SignedInForm is a class fixture, every test shares one signed-in form.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text;
using System.Threading;
using System.Windows.Forms;
using CallbackFS;
using Microsoft.Win32;
using RalvoRio;
using Xunit;

namespace Tests
{
    // The storage driver's part and no more: calls the handlers Form1_Load registered on the
    // CallbackFileSystem object with the driver's own CbFs... objects (enumeration repeated with
    // Index / Restart until nothing more is found; open or create before read and write, close after).
    public class Drive
    {
        readonly CallbackFileSystem fs;
        /// <summary>
        /// Takes the form's private handler object. Each call below invokes one of its handlers and
        /// passes the object itself as the first argument.
        /// </summary>
        public Drive(Form1 form) { fs = LocalDriveDriveTests.Get<CallbackFileSystem>(form, "mCbFs"); }

        // The last listing's enumeration, after its close.
        public CbFsDirectoryEnumerationInfo Enumeration;

        // most: how many entries are asked for before the close, as a single-name lookup stops at one.
        public List<(string Name, long Size, bool Folder)> List(string dir, string mask = "*", int most = int.MaxValue)
        {
            var list = new List<(string, long, bool)>();
            CbFsFileInfo info = new CbFsFileInfo(dir);
            var enumeration = Enumeration = new CbFsDirectoryEnumerationInfo();
            // index starts at 0 and the restart flag is true only on the first call, so the single
            // enumeration object carries the handler's position from call to call. The loop stops
            // at the first not-found answer or after most entries.
            for (int index = 0; index < most; index++)
            {
                bool found = false; string name = "", shortName = ""; long size = 0, allocation = 0; uint attributes = 0;
                // Every out value starts zeroed on each call. Only name, size and attributes are
                // kept.
                DateTime created = default(DateTime), accessed = created, written = created; var id = new CBFS_LARGE_INTEGER();
                fs.OnEnumerateDirectory(fs, info, new CbFsHandleInfo(), enumeration, mask, index, index == 0, ref found, ref name, ref shortName,
                    ref created, ref accessed, ref written, ref size, ref allocation, ref id, ref attributes);
                if (!found) break;
                // An entry counts as a folder when the Directory attribute bit is set.
                list.Add((name, size, (attributes & (uint)FileAttributes.Directory) != 0));
            }
            // The close runs whether the loop ended on not-found or on most, so Form1 can release
            // the state it kept on the enumeration.
            fs.OnCloseDirectoryEnumeration(fs, info, enumeration);
            return list;
        }

        public CbFsFileInfo Create(string path, bool folder)
        {
            var file = new CbFsFileInfo(path);
            // Folders are created with the Directory attribute and files with Normal. The returned
            // info object is the handle that later writes and closes use.
            fs.OnCreateFile(fs, path, 0x12019F, folder ? (uint)FileAttributes.Directory : (uint)FileAttributes.Normal, 7, file, new CbFsHandleInfo());
            return file;
        }

        public CbFsFileInfo Open(string path)
        {
            var file = new CbFsFileInfo(path);
            // Opens with the same info-object pattern as Create, and the object is what Read,
            // Write and Close receive.
            fs.OnOpenFile(fs, path, 0x120089, (uint)FileAttributes.Normal, 7, file, new CbFsHandleInfo());
            return file;
        }

        public int Write(CbFsFileInfo file, long position, byte[] data)
        {
            int written = 0;
            // written is the number of bytes the handler accepted. Tests read 0 as a refused
            // write.
            fs.OnWriteFile(fs, file, position, data, data.Length, ref written);
            return written;
        }

        public byte[] Read(CbFsFileInfo file, long position, int count)
        {
            var buffer = new byte[count];
            int read = 0;
            fs.OnReadFile(fs, file, position, buffer, count, ref read);
            // The buffer is cut to the count the handler reports, so a short read returns fewer
            // bytes than asked for.
            return buffer.Take(read).ToArray();
        }

        public void Close(CbFsFileInfo file) { fs.OnCloseFile(fs, file, new CbFsHandleInfo()); }

        public byte[] ReadAll(string path, long position, int count)
        {
            // Opening and closing around the read leaves no open handle behind, and the close is
            // where any pending upload happens.
            CbFsFileInfo file = Open(path);
            byte[] data = Read(file, position, count);
            Close(file);
            return data;
        }

        public void WriteNew(string path, byte[] data)
        {
            CbFsFileInfo file = Create(path, false);
            Write(file, 0, data);
            Close(file);
        }

        // The size GetFileInfo reports, or -1 when the file is reported as not found.
        public long Size(string path)
        {
            bool exists = false; long size = 0, allocation = 0; uint attributes = 0; string shortName = "", realName = "";
            DateTime created = default(DateTime), accessed = created, written = created; var id = new CBFS_LARGE_INTEGER();
            // shortName and realName go in empty and are not read back.
            fs.OnGetFileInfo(fs, path, ref exists, ref created, ref accessed, ref written, ref size, ref allocation, ref id, ref attributes, ref shortName, ref realName);
            return exists ? size : -1;
        }

        public bool IsEmpty(string dir)
        {
            bool empty = false;
            // The handler receives both an info object and the path for the same folder.
            fs.OnIsDirectoryEmpty(fs, new CbFsFileInfo(dir), dir, ref empty);
            return empty;
        }

        public bool Delete(string path)
        {
            var file = new CbFsFileInfo(path);
            bool can = false;
            fs.OnCanFileBeDeleted(fs, file, new CbFsHandleInfo(), ref can);
            // The delete handler is called only if the handler allows it. The return value is that
            // permission, so true alone does not show that anything was removed.
            if (can) fs.OnDeleteFile(fs, file);
            return can;
        }

        public void Rename(string path, string newPath) { fs.OnRenameOrMoveFile(fs, new CbFsFileInfo(path), newPath); }

        public (long Total, long Free, string Label, uint Id) Volume()
        {
            long total = 0, free = 0; string label = ""; uint id = 0;
            // Size, label and id come from three separate handler calls.
            fs.OnGetVolumeSize(fs, ref total, ref free);
            fs.OnGetVolumeLabel(fs, ref label);
            fs.OnGetVolumeId(fs, ref id);
            return (total, free, label, id);
        }
    }

    // One Form1 signed in through its login window to the cloud stand-in (demo / demo1234); the
    // mount stops at the licence check, the registered handlers stay.
    public class SignedInForm : IDisposable
    {
        public readonly Form1 Form;
        public readonly Drive Drive;

        public SignedInForm()
        {
            string bin = AppDomain.CurrentDomain.BaseDirectory;
            // A shell folder beside the output directory is put first on PATH, so commands the
            // form runs resolve there first.
            Environment.SetEnvironmentVariable("PATH", Path.GetFullPath(Path.Combine(bin, "..", "stubs", "shell")) + ":" + Environment.GetEnvironmentVariable("PATH"));
            // Writes an empty Args value under the form's registry key before the form is created.
            Registry.CurrentUser.CreateSubKey("Software\\OBSAZA\\OmniStore\\LocalDrive").SetValue("Args", "");
            Form = new Form1();
            Form.Show();
            LocalDriveDriveTests.Get<TextBox>(Form, "userIDTextBox").Text = "demo";
            LocalDriveDriveTests.Get<TextBox>(Form, "userPasswordTextBox").Text = "demo1234";
            LocalDriveDriveTests.Get<TextBox>(Form, "serviceURLTB").Text = "sp.portal.example";
            // The login fields are filled and button1 clicked, as a user would.
            LocalDriveDriveTests.Get<Button>(Form, "button1").PerformClick();
            // menuItem1 shows once the token is in, just before the mount the licence refuses.
            for (int i = 0; i < 600 && !LocalDriveDriveTests.Get<MenuItem>(Form, "menuItem1").Visible; i++) Thread.Sleep(100);
            // The wait above gives up silently after 60 seconds. A failed sign-in therefore shows
            // up in the tests, not here.
            Drive = new Drive(Form);
        }

        public void Dispose() { Form.Dispose(); }
    }

    // L2-L7: LocalDrive's drive jobs behind the licence check, on the cloud stand-in. Form1 keeps
    // its token and relay addresses in static fields: classes that start a Form1 share a collection.
    [Collection("LocalDrive")]
    public class LocalDriveDriveTests : IClassFixture<SignedInForm>, IDisposable
    {
        readonly Drive drive;
        readonly Form1 form;
        readonly string dir;

        public LocalDriveDriveTests(SignedInForm signedIn)
        {
            drive = signedIn.Drive;
            form = signedIn.Form;
            dir = "\\MySyncFolder\\" + Guid.NewGuid().ToString("N").Substring(0, 8);
            // The root is listed before the create. Tests likewise list a folder before reading or
            // renaming files just written into it.
            drive.List("\\");
            drive.Create(dir, true);
        }

        /// <summary>
        /// Removing each test's folder afterwards keeps MySyncFolder's listing from growing across
        /// tests.
        /// </summary>
        public void Dispose() { drive.Delete(dir); }

        internal static T Get<T>(object target, string name)
        {
            // A wrong field name makes GetField return null and this line throw. T must match the
            // field's type, for example long for freeSpace.
            return (T)target.GetType().GetField(name, BindingFlags.NonPublic | BindingFlags.Instance).GetValue(target);
        }

        /// <summary>
        /// Byte i is i * 7 cut to a byte, so index 40 gives 280 - 256 = 24. Content therefore
        /// depends on position, which lets offset reads be checked.
        /// </summary>
        static byte[] Bytes(int count) { return Enumerable.Range(0, count).Select(i => (byte)(i * 7)).ToArray(); }

        [Fact]
        public void L2_BrowseListsFoldersFilesInfoAndEmptiness()
        {
            // The root must list exactly these two folders, in this order.
            Assert.Equal(new[] { ("MySyncFolder", 0L, true), ("Family Folder", 0L, true) }, drive.List("\\"));
            drive.Create(dir + "\\Sub", true);
            drive.WriteNew(dir + "\\Läuft.txt", Bytes(5));
            Assert.Equal(new[] { ("Sub", 0L, true), ("Läuft.txt", 5L, false) }, drive.List(dir));
            // The mask is matched without regard to case.
            Assert.Equal(new[] { ("Läuft.txt", 5L, false) }, drive.List(dir, "*.TXT"));
            // The size lookup ignores case too, since the name is asked for in lower case.
            Assert.Equal(5, drive.Size(dir + "\\läuft.txt"));
            Assert.Equal(-1, drive.Size(dir + "\\missing.txt"));
            Assert.False(drive.IsEmpty(dir));
            Assert.True(drive.IsEmpty(dir + "\\Sub"));
            // A lookup closed after its one entry frees the enumeration context.
            Assert.Single(drive.List(dir, "Sub", 1));
            Assert.Equal(IntPtr.Zero, drive.Enumeration.UserContext);
        }

        [Fact]
        public void L3_ReadReturnsTheBytesAndFromAnOffset()
        {
            byte[] data = Bytes(3000);
            drive.WriteNew(dir + "\\r.bin", data);
            // The new file is listed before it is read back.
            drive.List(dir);
            Assert.Equal(data, drive.ReadAll(dir + "\\r.bin", 0, 3000));
            // Reading 500 bytes from offset 1000 must equal that same slice of the written data.
            Assert.Equal(data.Skip(1000).Take(500), drive.ReadAll(dir + "\\r.bin", 1000, 500));
        }

        [Fact]
        public void L3_ReadCacheIsClearedOnlyWhenTheNextFileWouldOverflowIt()
        {
            FieldInfo limit = typeof(Form1).GetField("readCacheTotalSize", BindingFlags.NonPublic | BindingFlags.Instance);
            object saved = limit.GetValue(form);
            foreach (string name in new[] { "a", "b", "c" }) drive.WriteNew(dir + "\\" + name + ".bin", Bytes(name == "c" ? 3 : 10));
            drive.List(dir);
            // The limit is set to the bytes already buffered plus 15. a (10 bytes) fits. b would
            // bring the total to 20, so the cache is cleared and b takes 10. c (3 bytes) brings it
            // to 13, which still fits.
            limit.SetValue(form, Get<long>(form, "accumulatedBufferSize") + 15);
            try
            {
                // b overflows the limit and clears the cache; c still fits beside b.
                foreach (string name in new[] { "a", "b", "c" }) drive.ReadAll(dir + "\\" + name + ".bin", 0, 1);
                // After those three reads the cache folder must hold exactly two files, b and c.
                Assert.Equal(2, Directory.GetFiles(Get<string>(form, "randomReadTempFolder")).Length);
            }
            finally { limit.SetValue(form, saved); }
        }

        [Fact]
        public void L4_CreatedFolderAndWrittenFilesAreOnTheService()
        {
            drive.Create(dir + "\\New", true);
            // A 70000-byte file and an empty file that was created and closed without a write must
            // both appear with their sizes.
            drive.WriteNew(dir + "\\New\\w.bin", Bytes(70000));
            drive.Close(drive.Create(dir + "\\New\\empty.txt", false));
            Assert.Contains(("New", 0L, true), drive.List(dir));
            Assert.Equal(new[] { ("empty.txt", 0L, false), ("w.bin", 70000L, false) }, drive.List(dir + "\\New"));
        }

        static readonly FieldInfo Token = typeof(Form1).GetField("tokenString", BindingFlags.NonPublic | BindingFlags.Static);
        /// <summary>
        /// Bytes(10) with its first three bytes replaced by 9, matching the write
        /// EditWithStaleToken makes at offset 0.
        /// </summary>
        static readonly byte[] Edited = new byte[] { 9, 9, 9 }.Concat(Bytes(10).Skip(3)).ToArray();

        // Opens dir\e.bin (10 bytes on the service), writes 9, 9, 9 at its start and hands the open
        // file to then with a stale token, so the upload then makes fails.
        CbFsFileInfo EditWithStaleToken(Action<CbFsFileInfo> then)
        {
            drive.WriteNew(dir + "\\e.bin", Bytes(10));
            drive.List(dir);
            CbFsFileInfo file = drive.Open(dir + "\\e.bin");
            drive.Write(file, 0, new byte[] { 9, 9, 9 });
            object good = Token.GetValue(null);
            Token.SetValue(null, "stale");
            // The token is restored in finally, so only the calls made inside then see the stale
            // value.
            try { then(file); } finally { Token.SetValue(null, good); }
            return file;
        }

        [Fact]
        public void L4_AFailedUploadKeepsTheEditsForTheNextClose()
        {
            // Closing while the token is stale makes the upload fail.
            EditWithStaleToken(drive.Close);
            // The first read comes from the kept write cache and its close uploads it; the second
            // comes from the service.
            Assert.Equal(Edited, drive.ReadAll(dir + "\\e.bin", 0, 10));
            Assert.Equal(Edited, drive.ReadAll(dir + "\\e.bin", 0, 10));
        }

        [Fact]
        public void L4_AWriteWhoseDownloadFailsLeavesTheFile()
        {
            drive.WriteNew(dir + "\\p.bin", Bytes(10));
            drive.List(dir);
            FieldInfo relay = typeof(Form1).GetField("webRelayURL", BindingFlags.NonPublic | BindingFlags.Static);
            object good = relay.GetValue(null);
            CbFsFileInfo file = drive.Open(dir + "\\p.bin");
            relay.SetValue(null, "https://127.0.0.1:9");
            // Pointing the relay at loopback port 9 makes the write fail. It must report 0 bytes,
            // and after the close the file still holds its original 10 bytes.
            try { Assert.Equal(0, drive.Write(file, 2, new byte[] { 9, 9, 9 })); } finally { relay.SetValue(null, good); }
            drive.Close(file);
            Assert.Equal(Bytes(10), drive.ReadAll(dir + "\\p.bin", 0, 10));
        }

        [Fact]
        public void L4_AFolderTheServiceRefusesIsNotReportedAsCreated()
        {
            // The token is left stale. The listing below must still answer, and its result must be
            // empty because the refused folder was not added.
            typeof(Form1).GetField("tokenString", BindingFlags.NonPublic | BindingFlags.Static).SetValue(null, "stale");
            Assert.ThrowsAny<Exception>(() => drive.Create(dir + "\\Refused", true));
            Assert.Empty(drive.List(dir));
        }

        [Fact]
        public void L5_DeleteRemovesAFileAndAFolder()
        {
            drive.Create(dir + "\\Gone", true);
            drive.WriteNew(dir + "\\gone.txt", Bytes(3));
            drive.List(dir);
            // Both the file and the empty folder must be deletable, after which nothing is left
            // and the file's size lookup reports -1.
            Assert.True(drive.Delete(dir + "\\gone.txt"));
            Assert.True(drive.Delete(dir + "\\Gone"));
            Assert.Empty(drive.List(dir));
            Assert.Equal(-1, drive.Size(dir + "\\gone.txt"));
            // A sibling whose name begins with the deleted folder's stays, and so does the free space.
            drive.Create(dir + "\\Trip", true);
            drive.WriteNew(dir + "\\Trip2.txt", Bytes(3));
            drive.List(dir);
            long free = Get<long>(form, "freeSpace");
            Assert.True(drive.Delete(dir + "\\Trip"));
            Assert.Equal(3, drive.Size(dir + "\\Trip2.txt"));
            // Deleting the empty folder Trip must leave Trip2.txt, whose name starts with Trip, at
            // 3 bytes, and free space as read before the delete.
            Assert.Equal(free, Get<long>(form, "freeSpace"));
            // A path the drive has no entry for is answered as not found.
            Assert.True(drive.Delete(dir + "\\never.txt"));
        }

        [Fact]
        public void L6_RenameAndMoveAFileAndAFolder()
        {
            drive.Create(dir + "\\A", true);
            drive.Create(dir + "\\B", true);
            drive.WriteNew(dir + "\\f.txt", Bytes(4));
            drive.WriteNew(dir + "\\B\\x.txt", Bytes(2));
            drive.List(dir);
            // The renames run in order: a rename within the folder, a move into A, a folder rename
            // from B to C, a listing of C, then a move of C into A.
            drive.Rename(dir + "\\f.txt", dir + "\\g.txt");
            drive.Rename(dir + "\\g.txt", dir + "\\A\\g.txt");
            drive.Rename(dir + "\\B", dir + "\\C");
            drive.List(dir + "\\C");
            drive.Rename(dir + "\\C", dir + "\\A\\C");
            // The moved folder's contents keep their own entries under the new path.
            Assert.Equal(2, drive.Size(dir + "\\A\\C\\x.txt"));
            Assert.Equal(new[] { ("x.txt", 2L, false) }, drive.List(dir + "\\A\\C"));
            Assert.Equal(new[] { ("A", 0L, true) }, drive.List(dir));
            Assert.Equal(new[] { ("C", 0L, true), ("g.txt", 4L, false) }, drive.List(dir + "\\A"));
            Assert.Equal(Bytes(4), drive.ReadAll(dir + "\\A\\g.txt", 0, 4));
            // A move the service refuses stays where it was; a new name in another folder is also moved.
            Token.SetValue(null, "stale");
            // With a stale token, the move back to dir must leave nothing at dir\g.txt.
            drive.Rename(dir + "\\A\\g.txt", dir + "\\g.txt");
            Assert.Equal(-1, drive.Size(dir + "\\g.txt"));
            // Status 2 clears the stale token and this browse fetches a new one, so the next
            // rename, which changes both folder and name, goes through.
            drive.List(dir);
            drive.Rename(dir + "\\A\\g.txt", dir + "\\h.txt");
            Assert.Contains(("h.txt", 4L, false), drive.List(dir));
            Assert.Equal(Bytes(4), drive.ReadAll(dir + "\\h.txt", 0, 4));
        }

        [Fact]
        public void L6_AFailedUploadBeforeARenameKeepsTheEdits()
        {
            // The rename is attempted while the edited file is open and the token is stale.
            // Closing afterwards must still upload the edits, and they are read back under the old
            // name e.bin.
            CbFsFileInfo file = EditWithStaleToken(f => drive.Rename(dir + "\\e.bin", dir + "\\f.bin"));
            drive.Close(file);
            Assert.Equal(Edited, drive.ReadAll(dir + "\\e.bin", 0, 10));
        }

        [Fact]
        public void L7_VolumeSizeFromGetInfoAndFixedLabelAndId()
        {
            drive.WriteNew(dir + "\\v.bin", Bytes(1));
            var volume = drive.Volume();
            // 5120 MB package: used (whole MB) + free = capacity, in 512-byte sectors.
            Assert.Equal(5120L * 1024 * 1024 / 512, volume.Total);
            // A one-byte file makes used space non-zero, so free must lie strictly between 0 and
            // total. Total is 5120 * 1024 * 1024 / 512 = 10485760 sectors.
            Assert.True(volume.Free > 0 && volume.Free < volume.Total);
            Assert.Equal("HomeCloud Drive", volume.Label);
            Assert.Equal(0x12345678u, volume.Id);
        }

        [Fact]
        public void FitsMaskMatchesWildcardsCaseInsensitively()
        {
            // FitsMask is private and static, so it is invoked through reflection with the name
            // first and then the mask.
            Func<string, string, bool> fits = (name, mask) => (bool)typeof(Form1).GetMethod("FitsMask", BindingFlags.NonPublic | BindingFlags.Static).Invoke(null, new object[] { name, mask });
            Assert.True(fits("Report.TXT", "*.txt"));
            Assert.False(fits("report.txt.bak", "*.txt"));
            Assert.True(fits("a1.c", "a?.c"));
            // ? matches exactly one character and . is literal, so a12.c fails a?.c and aXtxt
            // fails a.txt.
            Assert.False(fits("a12.c", "a?.c"));
            Assert.False(fits("aXtxt", "a.txt"));
            Assert.True(fits("any name", "*"));
        }

        [Fact]
        public void EnumerationContextReadsFoldersFilesAndMask()
        {
            Func<string, string> b64 = s => Convert.ToBase64String(Encoding.UTF8.GetBytes(s));
            // Names are Base64 of UTF-8 text. The second folder has an empty attribute, and the
            // last file has an id starting with x and isencrypted 1.
            string xml = "<browse><status>0</status><scrip>9</scrip>"
                + "<folder><id>11</id><display>" + b64("Docs") + "</display><attribute><lastaccesstime>1700000000</lastaccesstime></attribute><isencrypted>0</isencrypted></folder>"
                + "<folder><id>12</id><display>" + b64("Team") + "</display><attribute></attribute><isencrypted>0</isencrypted></folder>"
                + "<file><id>21</id><display>" + b64("a.txt") + "</display><attribute><lastaccesstime>1700000000</lastaccesstime></attribute><size>42</size><isencrypted>0</isencrypted></file>"
                + "<file><id>x22</id><display>" + b64("b.doc") + "</display><size>7</size><isencrypted>1</isencrypted></file></browse>";
            var items = new Hashtable();
            // "10" comes out as each item's parentFolderid. The folder whose id equals the sixth
            // argument, "12", comes out group aware.
            var all = new Form1.DirectoryEnumerationContext(xml, "*", items, "\\Sync", "10", "12", false);
            Assert.Equal(new[] { "Docs", "Team", "a.txt", "b.doc" }, all.files.Cast<Form1.FileInformation>().Select(f => f.FileName));
            Assert.Equal(new[] { 0L, 0L, 42L, 7L }, all.files.Cast<Form1.FileInformation>().Select(f => f.Length));
            Assert.Equal(FileAttributes.Directory, ((Form1.FileInformation)all.files[0]).Attributes);
            Assert.Equal(FileAttributes.Normal, ((Form1.FileInformation)all.files[2]).Attributes);
            // Seconds since 1970 shown in local time; a missing time reads as 2008-05-01.
            Assert.Equal(new DateTime(1970, 1, 1).AddSeconds(1700000000) + TimeSpan.FromSeconds((int)(DateTime.Now - DateTime.UtcNow).TotalSeconds), ((Form1.FileInformation)all.files[2]).LastWriteTime);
            Assert.Equal(new DateTime(2008, 5, 1).Date, ((Form1.FileInformation)all.files[1]).LastWriteTime.Date);
            // Keys are the parent path and the name joined by a backslash in lower case, so \Sync
            // plus Team gives \sync\team.
            var team = (Form1.itemStorage)items["\\sync\\team"];
            var doc = (Form1.itemStorage)items["\\sync\\b.doc"];
            Assert.True(team.isgroupaware && team.type == "FOLDER" && team.parentFolderid == "10");
            // b.doc comes out read only and keeps isencrypted as the string "1", while a.txt is
            // not read only.
            Assert.True(doc.isReadOnly && doc.size == 7 && doc.isEncrypted == "1");
            Assert.False(((Form1.itemStorage)items["\\sync\\a.txt"]).isReadOnly);

            items = new Hashtable();
            // With mask *.TXT only a.txt is kept, and only it enters the item table. Under root
            // the key is \a.txt with no doubled backslash, and it is group aware with the last
            // argument true.
            var masked = new Form1.DirectoryEnumerationContext(xml, "*.TXT", items, "\\", "10", "", true);
            Assert.Equal("a.txt", ((Form1.FileInformation)masked.files.Cast<object>().Single()).FileName);
            Assert.Equal(new[] { "\\a.txt" }, items.Keys.Cast<string>());
            Assert.True(((Form1.itemStorage)items["\\a.txt"]).isgroupaware);
        }

        [Fact]
        public void Status2ClearsTheTokenAndTheNextBrowseGetsANewOne()
        {
            FieldInfo token = typeof(Form1).GetField("tokenString", BindingFlags.NonPublic | BindingFlags.Static);
            drive.WriteNew(dir + "\\kept.txt", Bytes(2));
            token.SetValue(null, "stale");
            // With a stale token the delete is still reported as allowed, but tokenString becomes
            // empty and the file stays. The next listing shows the file and fills the token again.
            Assert.True(drive.Delete(dir + "\\kept.txt"));
            Assert.Equal("", token.GetValue(null));
            Assert.Equal(new[] { ("kept.txt", 2L, false) }, drive.List(dir));
            Assert.NotEqual("", token.GetValue(null));
        }
    }
}
