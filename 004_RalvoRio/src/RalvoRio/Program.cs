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
            Application.Run(new Form1());
        }
    }
}
