/*
 * Starts an external drive helper executable for a user from one of two fixed Program Files
 * install folders, and can first kill any copies already running. Both run and runNOKill check
 * which folder holds the executable, preferring the 32-bit Program Files folder. They then queue a
 * thread-pool worker that polls the client profile's CanRunLocalDrive flag once a second, launches
 * the process with quoted credentials once the flag is true, and then stops. The methods return as
 * soon as the worker is queued, so launch failures reach only the log and never the caller.
 */
using System;
using System.Text.RegularExpressions;
using System.Windows.Forms;
using System.Diagnostics;
using System.Threading;
using System.IO;
using SelriNex.Utility;
using SelriNex.Data;
namespace HomeBox_Server
{
    public partial class CallLocalDrive : Form
    {
        public CallLocalDrive()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Wired to the form's Load event in the designer; it does nothing.
        /// </summary>
        private void CallLocalDrive_Load(object sender, EventArgs e)
        {

        }

        /// <summary>
        /// Quotes one argument so Windows command-line parsing gives back the same string. Null or
        /// empty becomes a pair of quotes. A value without space, tab or quote is returned
        /// unchanged. Otherwise each run of backslashes before a quote is doubled and the quote is
        /// escaped, trailing backslashes are doubled, and the whole value is wrapped in quotes. For
        /// example, a b"c becomes "a b\"c", and C:\my dir\ becomes "C:\my dir\\".
        /// </summary>
        private static string QuoteArgument(string value)
        {
            if (string.IsNullOrEmpty(value)) return "\"\"";
            // No character needs protecting, so the value is passed bare; for example, abc stays
            // abc.
            if (value.IndexOfAny(new char[] { ' ', '\t', '"' }) < 0) return value;
            // The inner replace handles backslashes followed by a quote. The outer one doubles the
            // trailing backslashes so they do not escape the closing quote added here.
            return "\"" + Regex.Replace(Regex.Replace(value, "(\\\\*)\"", "$1$1\\\""), "(\\\\+)$", "$1$1") + "\"";
        }

        /// <summary>
        /// Same launch as run, but leaves running copies alone. Returns false when neither install
        /// folder holds the executable or an exception occurs before queuing. Otherwise it returns
        /// true, even if the launch later fails or never happens.
        /// </summary>
        public Boolean runNOKill(String uid, String upd, ClientProfile cp, Log log)
        {
            try
            {
                if (File.Exists("C:\\Program Files (x86)\\BRIVERIA\\LocalDrive\\LocalDrive.exe") == true || File.Exists("C:\\Program Files\\BRIVERIA\\LocalDrive\\LocalDrive.exe"))
                {

                    // The (x86) folder is checked first, so when both installs exist, that copy is
                    // launched.
                    if (File.Exists("C:\\Program Files (x86)\\BRIVERIA\\LocalDrive\\LocalDrive.exe") == true)
                    {
                        // isrun is captured by the worker delegate and cleared only there, after a
                        // successful start.
                        bool isrun = true;
                        System.Threading.ThreadPool.QueueUserWorkItem(delegate
                        {


                            try
                            {
                                // Each pass waits one second and then tests the profile flag.
                                // While CanRunLocalDrive stays false, the worker keeps polling
                                // with no limit.
                                while (isrun)
                                {
                                    Process process = new Process();


                                    System.Threading.Thread.Sleep(1000);
                                    log.WriteLog("Can not run localdrive");
                                    // The logged command line shows uid but a fixed mask in place
                                    // of upd.
                                    log.WriteLog("C:\\Program Files (x86)\\BRIVERIA\\LocalDrive\\LocalDrive.exe" + " " + uid + " " + "********" + " 1 z " + " " + "BRIVERIAHomeCloud");
                                    if (cp.CanRunLocalDrive == true)
                                    {
                                        log.WriteLog("Can run localdrive 1");

                                        process.StartInfo.UseShellExecute = true;

                                        process.StartInfo.FileName = "C:\\Program Files (x86)\\BRIVERIA\\LocalDrive\\LocalDrive.exe";
                                        // The argument order is the quoted uid, the quoted upd,
                                        // then fixed tokens. For example, uid "jo doe" with upd
                                        // "pw" gives "jo doe" pw 1 z followed by the fixed name.
                                        process.StartInfo.Arguments = QuoteArgument(uid) + " " + QuoteArgument(upd) + " 1" + " " + "z" + " " + "BRIVERIAHomeCloud";
                                        process.StartInfo.CreateNoWindow = false;
                                        process.StartInfo.WorkingDirectory = "C:\\Program Files (x86)\\BRIVERIA\\LocalDrive\\";
                                        process.Start();
                                        log.WriteLog("run localdrive 1 id = " + process.Id);
                                        // After a start, the worker waits seven seconds before
                                        // clearing isrun, so it holds its pool thread for about
                                        // eight seconds once the flag turns true.
                                        System.Threading.Thread.Sleep(7000);
                                        isrun = false;
                                    }
                                    // Disposing the Process object releases this side's handle; it
                                    // does not stop the launched program.
                                    process.Dispose();
                                }
                            }
                            catch (Exception ex)
                            {
                                // Any exception ends the polling loop. It is only logged, since
                                // the caller has already received true.
                                log.WriteLog(ex.ToString());
                            }


                        });

                    }
                    else if (File.Exists("C:\\Program Files\\BRIVERIA\\LocalDrive\\LocalDrive.exe") == true)
                    {
                        // Mirrors the (x86) branch for the 64-bit Program Files folder.
                        bool isrun = true;
                        System.Threading.ThreadPool.QueueUserWorkItem(delegate
                        {
                            try
                            {
                                while (isrun)
                                {
                                    Process process = new Process();

                                    System.Threading.Thread.Sleep(1000);

                                    log.WriteLog("Can not run localdrive");
                                    log.WriteLog("C:\\Program Files\\BRIVERIA\\LocalDrive\\LocalDrive.exe" + " " + uid + " " + "********" + " 1 z " + " " + "BRIVERIAHomeCloud");
                                    if (cp.CanRunLocalDrive == true)
                                    {
                                        log.WriteLog("Can run localdrive 1");
                                        process.StartInfo.UseShellExecute = true;
                                        process.StartInfo.FileName = "C:\\Program Files\\BRIVERIA\\LocalDrive\\LocalDrive.exe";
                                        process.StartInfo.Arguments = QuoteArgument(uid) + " " + QuoteArgument(upd) + " 1" + " " + "z" + " " + "BRIVERIAHomeCloud";
                                        process.StartInfo.CreateNoWindow = false;
                                        process.StartInfo.WorkingDirectory = "C:\\Program Files\\BRIVERIA\\LocalDrive\\";
                                        process.Start();
                                        process.StartInfo.UserName = System.Security.Principal.WindowsIdentity.GetCurrent().Name;
                                        log.WriteLog("run localdrive 1 id = " + process.Id);
                                        System.Threading.Thread.Sleep(7000);
                                        isrun = false;
                                    }
                                    process.Dispose();
                                }
                            }
                            catch (Exception ex)
                            {
                                log.WriteLog(ex.ToString());
                            }
                        });
                    }
                }
                else
                {
                    // Neither install folder holds the executable, so nothing is queued.
                    return false;
                }
            }
            catch (Exception)
            {
                return false;
            }
            // True only means a worker was queued, not that the program has started.
            return true;
        }
        /// <summary>
        /// Kills running copies of the helper, then launches a fresh one the same way runNOKill
        /// does. Returns false when no install is found or an exception occurs before queuing.
        /// </summary>
        public Boolean run(String uid, String upd, ClientProfile cp, Log log)
        {
            try
            {
                if (File.Exists("C:\\Program Files (x86)\\BRIVERIA\\LocalDrive\\LocalDrive.exe") == true || File.Exists("C:\\Program Files\\BRIVERIA\\LocalDrive\\LocalDrive.exe"))
                {
                    // Runs synchronously on the caller's thread, including its one-second pause,
                    // before any worker is queued. A copy started below is therefore never caught
                    // by this kill.
                    KillLocalDriver(log);
                    if (File.Exists("C:\\Program Files (x86)\\BRIVERIA\\LocalDrive\\LocalDrive.exe") == true)
                    {
                        bool isrun = true;
                        // Same polling worker as in runNOKill: it waits for CanRunLocalDrive,
                        // starts the (x86) copy, then stops.
                        System.Threading.ThreadPool.QueueUserWorkItem(delegate
                        {


                            try
                            {
                                while (isrun)
                                {
                                    Process process = new Process();


                                    System.Threading.Thread.Sleep(1000);
                                    log.WriteLog("Can not run localdrive");
                                    log.WriteLog("C:\\Program Files (x86)\\BRIVERIA\\LocalDrive\\LocalDrive.exe" + " " + uid + " " + "********" + " 1 z " + " " + "BRIVERIAHomeCloud");
                                    if (cp.CanRunLocalDrive == true)
                                    {
                                        log.WriteLog("Can run localdrive 1");

                                        process.StartInfo.UseShellExecute = true;

                                        process.StartInfo.FileName = "C:\\Program Files (x86)\\BRIVERIA\\LocalDrive\\LocalDrive.exe";
                                        process.StartInfo.Arguments = QuoteArgument(uid) + " " + QuoteArgument(upd) + " 1" + " " + "z" + " " + "BRIVERIAHomeCloud";
                                        process.StartInfo.CreateNoWindow = false;
                                        process.StartInfo.WorkingDirectory = "C:\\Program Files (x86)\\BRIVERIA\\LocalDrive\\";
                                        process.Start();
                                        log.WriteLog("run localdrive 1 id = " + process.Id);
                                        System.Threading.Thread.Sleep(7000);
                                        isrun = false;
                                    }
                                    process.Dispose();
                                }
                            }
                            catch (Exception ex)
                            {
                                log.WriteLog(ex.ToString());
                            }


                        });

                    }
                    else if (File.Exists("C:\\Program Files\\BRIVERIA\\LocalDrive\\LocalDrive.exe") == true)
                    {
                        bool isrun = true;
                        // Same polling worker for the 64-bit folder copy.
                        System.Threading.ThreadPool.QueueUserWorkItem(delegate
                        {
                            try
                            {
                                while (isrun)
                                {
                                    Process process = new Process();

                                    System.Threading.Thread.Sleep(1000);

                                    log.WriteLog("Can not run localdrive");
                                    log.WriteLog("C:\\Program Files\\BRIVERIA\\LocalDrive\\LocalDrive.exe" + " " + uid + " " + "********" + " 1 z " + " " + "BRIVERIAHomeCloud");
                                    if (cp.CanRunLocalDrive == true)
                                    {
                                        log.WriteLog("Can run localdrive 1");
                                        process.StartInfo.UseShellExecute = true;
                                        process.StartInfo.FileName = "C:\\Program Files\\BRIVERIA\\LocalDrive\\LocalDrive.exe";
                                        process.StartInfo.Arguments = QuoteArgument(uid) + " " + QuoteArgument(upd) + " 1" + " " + "z" + " " + "BRIVERIAHomeCloud";
                                        process.StartInfo.CreateNoWindow = false;
                                        process.StartInfo.WorkingDirectory = "C:\\Program Files\\BRIVERIA\\LocalDrive\\";
                                        process.Start();
                                        process.StartInfo.UserName = System.Security.Principal.WindowsIdentity.GetCurrent().Name;
                                        log.WriteLog("run localdrive 1 id = " + process.Id);
                                        System.Threading.Thread.Sleep(7000);
                                        isrun = false;
                                    }
                                    process.Dispose();
                                }
                            }
                            catch (Exception ex)
                            {
                                log.WriteLog(ex.ToString());
                            }
                        });
                    }
                }
                else
                {
                    return false;
                }
            }
            catch (Exception)
            {
                return false;
            }
            return true;
        }
        /// <summary>
        /// Kills every process found under either name form, logging each id. The first exception,
        /// such as from a process that has already exited, stops all remaining kills; it is logged
        /// and not rethrown.
        /// </summary>
        public void KillLocalDriver(Log log)
        {
            try
            {
                // Process names here carry no extension, so this query matches the running helper
                // by its bare name.
                Process[] localByName = Process.GetProcessesByName("LocalDrive");
                for (int i = 0; i < localByName.Length; i++)
                {
                    Process p = localByName[i];
                    log.WriteLog("kill LocalDrive id = " + p.Id);

                    p.Kill();
                }

                // Gives the processes killed above a moment to exit before the second query.
                Thread.Sleep(1000);

                // A second pass with the extension-included name form; each match is killed the
                // same way.
                localByName = Process.GetProcessesByName("LocalDrive.exe");
                for (int i = 0; i < localByName.Length; i++)
                {
                    Process p = localByName[i];
                    log.WriteLog("kill LocalDrive.exe id = " + p.Id);

                    p.Kill();
                }

            }
            catch (Exception ex)
            {
                log.WriteLog(ex.ToString());
            }
        }
    }



}
