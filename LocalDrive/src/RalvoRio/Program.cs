using System;
using System.Windows.Forms;

namespace RalvoRio
{
    static class Program
    {
        /// <summary>
        /// LocalDrive.exe &lt;user&gt; &lt;password&gt; &lt;folder 1|2&gt; &lt;drive&gt; &lt;label&gt; signs in at once
        /// (command mode, as the server launches it); with no arguments the login window shows.
        /// </summary>
        [STAThread]
        static void Main(string[] args)
        {
            if (args.Length == 5)
            {
                Form1.commandMode = true;
                Form1.commandUserID = args[0];
                Form1.commandUserPassword = args[1];
                Form1.commandInitFolderStr = args[2];
                Form1.drivePrefixString = args[3];
                Form1.commandVolumnLable = args[4];
            }
            Form1 form = new Form1();
            if (Form1.commandMode)
            {
                // Load hides the window this way; set before its handle exists, Mono does not
                // rebuild the handle inside Load and raise Load a second time.
                form.ShowInTaskbar = false;
                form.FormBorderStyle = FormBorderStyle.SizableToolWindow;
            }
            Application.Run(form);
        }
    }
}
