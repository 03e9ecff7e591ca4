/*
 * Shows a borderless progress window that downloads one URL to a local file and then opens it. The
 * caller sets surl and sfile before showing the form. Load disables the system-menu Close item and
 * enables timer1, whose first tick stops the timer and runs vDownloadFile on a thread-pool thread.
 * That worker updates the controls directly, because cross-thread checks are switched off, and
 * closes the form when done. Program.IsDownloading is set by the constructor and cleared on cancel
 * and in Dispose.
 */
using System;
using System.Drawing;
using System.Windows.Forms;

using System.Net;
using System.IO;
using System.Threading;
using System.Diagnostics;
using System.Runtime.InteropServices;


namespace HomeBox_Server
{
    public partial class DownloadFile : Form
    {
        [DllImport("user32", EntryPoint = "GetSystemMenu")]
        static extern IntPtr GetSystemMenu(IntPtr hWnd, bool bRevert);
        [DllImport("user32", EntryPoint = "EnableMenuItem")]
        static extern bool EnableMenuItem(IntPtr hMenu, uint uIDEnableItem, uint uEnable);
        [DllImport("User32", EntryPoint = "RemoveMenu")]
        static extern int RemoveMenu(IntPtr hMenu, int nPosition, int wFlags);
        [DllImport("User32", EntryPoint = "GetMenuItemCount")]
        static extern int GetMenuItemCount(IntPtr hWMnd);
        /// <summary>
        /// With MF_BYCOMMAND as zero, EnableMenuItem treats SC_CLOSE as a command id rather than a
        /// position.
        /// </summary>
        private const int MF_BYCOMMAND = 0;
        private const int MF_DISABLED = 2;
        private const int SC_CLOSE = 0xF060;
        /// <summary>
        /// MousePt is the grab point in form coordinates; canMove is true only while a mouse button
        /// is held down on the form.
        /// </summary>
        protected Point MousePt;
        protected bool canMove = false;

        protected int LeftVar = 0;
        protected int TopVar = 0;


        /// <summary>
        /// Download source and target path; both must be set before the timer's first tick.
        /// </summary>
        public string surl = "";
        public string sfile = "";
        /// <summary>
        /// Set by the Cancel button and tested by the download loop after every chunk read.
        /// </summary>
        public bool iscancel = false;

        public DownloadFile()
        {
            InitializeComponent();
            Thread.CurrentThread.IsBackground = true;
            label1.Text = "";
            // Lets the pool thread in vDownloadFile write to progressBar1 and label1 without
            // invoking onto the UI thread.
            Control.CheckForIllegalCrossThreadCalls = false;
            label2.Text = Strings.Strings.msg_downloading;
            Program.IsDownloading = true;

        }
        /// <summary>
        /// These fields are static, so they are shared by every instance; FileLength holds the last
        /// response's content length.
        /// </summary>
        private static string FileName = "";
        private static long FileLength = 0;
        private static int CompletedLength = 0;
        /// <summary>
        /// Deletes any existing target, then streams the response into it in 1 KB chunks while
        /// updating progress. It opens the file when finished, unless cancelled, and always ends by
        /// closing the form.
        /// </summary>
        public void vDownloadFile(string strFileName, string strUrl)
        {
            bool deleteFailed = false;
            long startPos = 0;
            long downloadedLength = 0;
            int downByte = 0;

            try
            {
                if (File.Exists(strFileName))
                {
                    File.Delete(strFileName);
                }
            }
            catch
            {
                if(!iscancel)
                {
                    MessageBox.Show(Strings.Strings.msg_download_fail);
                }


                // A file that cannot be deleted skips the download entirely; only the form close
                // below still runs.
                deleteFailed = true;
            }

            FileStream fs = null;
            HttpWebResponse httpWebResponse = null;

            startPos = 0;
            if (!deleteFailed)
            {
                try
                {
                    // FileMode.Create truncates an existing file, so each run writes from offset
                    // zero.
                    fs = new FileStream(strFileName, FileMode.Create);
                    HttpWebRequest httpWebRequest = (HttpWebRequest)HttpWebRequest.Create(strUrl);
                    if (downByte > 0) httpWebRequest.AddRange(downByte);
                    httpWebResponse = (HttpWebResponse)httpWebRequest.GetResponse();
                    FileLength = httpWebResponse.ContentLength;
                    // ContentLength is -1 when the server sends no length, so the clamp keeps
                    // Maximum between zero and int.MaxValue. For example, -1 gives 0 and
                    // 3,000,000,000 gives int.MaxValue.
                    progressBar1.Maximum = (int)Math.Min(Math.Max(FileLength, 0), int.MaxValue);
                    Stream httpFileStream = httpWebResponse.GetResponseStream();
                    byte[] buffer = new byte[1024];
                    if (downloadedLength <= 0) downloadedLength += startPos;
                    String totalSize = SelriNex.Utility.Drives.CountSize(FileLength);

                    // Read runs before the cancel test, so one chunk read after cancellation is
                    // dropped without being written.
                    while ((downByte = httpFileStream.Read(buffer, 0, 1024)) > 0 && !iscancel)
                    {
                        fs.Write(buffer, 0, downByte);
                        downloadedLength += downByte;
                        // Clamped to Maximum so Value never exceeds it; with an unknown length,
                        // the bar stays at zero.
                        progressBar1.Value = (int)Math.Min(downloadedLength, progressBar1.Maximum);


                        label1.Text = SelriNex.Utility.Drives.CountSize(downloadedLength) + " / " + totalSize;



                        Thread.Sleep(1);
                    }
                    fs.Close();
                    Thread.Sleep(500);
                    httpFileStream.Close();
                    if (!iscancel)
                    {
                        MessageBox.Show(Strings.Strings.msg_download_success, Strings.Strings.msg_update, MessageBoxButtons.OK, MessageBoxIcon.Information);
                        // Opens the downloaded file through its shell association.
                        Process.Start(strFileName);
                    }
                }
                catch
                {
                    // When the user cancelled, any failure is silent.
                    if (!iscancel)
                    {
                        MessageBox.Show(Strings.Strings.msg_download_fail);
                    }

                    if (fs != null) fs.Close();
                    if (httpWebResponse != null) httpWebResponse.Close();
                    Thread.Sleep(500);

                }
            }
            this.Close();
        }

        private void DownloadFile_Load(object sender, EventArgs e)
        {
            this.SetStyle(ControlStyles.SupportsTransparentBackColor, true);
            this.BackColor = Color.Transparent;
            // Matches the red BackColor set in the designer, so red areas of the background image
            // render as see-through.
            TransparencyKey = Color.FromArgb(255, 000, 000);
            this.StartPosition = FormStartPosition.CenterScreen;
            IntPtr hMenu = GetSystemMenu(this.Handle, false);
            // Greys out the system-menu Close item, so the window can only be closed through
            // Cancel or by the worker.
            EnableMenuItem(hMenu, SC_CLOSE, MF_DISABLED);
            // The timer's first tick, after its default 100 ms interval, starts the download.
            timer1.Enabled = true;
        }

        private void button1_Click(object sender, EventArgs e)
        {
            iscancel = true;
            // The pause gives the download loop a chance to see iscancel before the form closes.
            Thread.Sleep(300);
            Program.IsDownloading = false;
            this.Close();
        }

        protected override void OnVisibleChanged(EventArgs e)
        {
            base.OnVisibleChanged(e);
            if (!this.IsHandleCreated) this.Close();
        }

        private void timer1_Tick(object sender, EventArgs e)
        {
            // Stops the timer first, so only one download is ever queued per form.
            timer1.Enabled = false;
            System.Threading.ThreadPool.QueueUserWorkItem(delegate
            {
                Thread.CurrentThread.IsBackground = true;
                vDownloadFile(sfile, surl);
            });
        }











        private void DownloadFile_Shown(object sender, EventArgs e)
        {
        }







        private void DownloadFile_SizeChanged(object sender, EventArgs e)
        {
            IntPtr hMenu = GetSystemMenu(this.Handle, false);
            // Repeats the Close-item disable on every size change, such as minimize and restore.
            EnableMenuItem(hMenu, SC_CLOSE, MF_DISABLED);
        }



        private void DownloadFile_FormClosing(object sender, FormClosingEventArgs e)
        {

        }

        private void pictureBox3_Click(object sender, EventArgs e)
        {
            this.WindowState = FormWindowState.Minimized;
        }

        private void label2_Click(object sender, EventArgs e)
        {

        }

        private void DownloadFile_MouseMove(object sender, MouseEventArgs e)
        {
            if (canMove)
            {
                // Moves the form by the pointer's offset from the grab point; for example, a grab
                // at (10,5) and a move to (14,5) shifts Left by 4.
                this.Left += e.X - MousePt.X;
                this.Top += e.Y - MousePt.Y;
            }
        }

        private void DownloadFile_MouseDown(object sender, MouseEventArgs e)
        {
            MousePt = new Point(e.X, e.Y);
            canMove = true;
        }

        private void DownloadFile_MouseUp(object sender, MouseEventArgs e)
        {
            canMove = false;
        }

        /// <summary>
        /// Swallows any exception from disposal, so Program.IsDownloading is always cleared
        /// afterwards.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            try
            {
                if (disposing && (components != null))
                {
                    components.Dispose();
                }

                base.Dispose(disposing);
            }
            catch
            {

            }
            Program.IsDownloading = false;

        }
    }
}
