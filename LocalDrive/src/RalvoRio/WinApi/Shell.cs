/*
 * Starts an external program without waiting for it to finish, then always reports exit code zero
 * and an empty output string.
 */
using System.Diagnostics;

namespace RalvoRio.WinApi
{
    public class Shell
    {
        public static string Exec(string cmd, string path, string parms, out int exit_code)
        {
            // Path and cmd are joined directly, so path needs a trailing separator, e.g.
            // "C:\tools\" + "app.exe".
            Process process = Process.Start(new ProcessStartInfo(path + cmd, parms)
            {
                RedirectStandardOutput = false,
                UseShellExecute = false,
                WindowStyle = ProcessWindowStyle.Normal
            });
            process.Dispose();

            exit_code = 0;
            return "";
        }
    }
}
