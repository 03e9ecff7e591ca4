/*
 * Keeps one shared logger that appends timestamped lines to a log file under a caller-given path,
 * but only after logging is switched on. GetInstance hands out the single object, EnableDbgLog
 * must run before WriteLog writes anything, and DisableDbgLog stops writing again. The path and
 * the on/off flag are static, so every caller shares them.
 */
using System;
using System.IO;
using System.Text;

namespace LanvaBex
{
    public class CAssistFunc
    {
        private static CAssistFunc m_This = null;
        private static readonly object lockNewIns = new object();
        private static readonly object lockWriteLog = new object(); 

        private static string m_currentPath = "";
        private static bool m_bDbgLogFlag = false;

        private CAssistFunc() { }

        /// <summary>
        /// Double-checked creation: the lock is taken only while no instance exists, and the second
        /// null test inside it stops two racing threads from each creating one.
        /// </summary>
        public static CAssistFunc GetInstance()
        {
            if (m_This == null)
            {
                lock (lockNewIns)
                {
                    if (m_This == null)
                        m_This = new CAssistFunc();
                }
            }
            return m_This;
        }

        /// <summary>
        /// The path is stored as given, and WriteLog appends the file name directly to it, so the
        /// path must end with a directory separator to point inside a folder.
        /// </summary>
        public void EnableDbgLog(string LogFilePath)
        {
            
            //Debug flow
            m_currentPath = LogFilePath;
            m_bDbgLogFlag = true;
        }

        public void DisableDbgLog()
        {
            m_bDbgLogFlag = false;
        }

        public void WriteLog(string strLog)
        {
            // The flag is read inside the lock, and the lock also keeps lines from concurrent
            // threads of this process from mixing in the file.
            lock (lockWriteLog)
            {
                if (!m_bDbgLogFlag)
                    return;

                // The month has no leading zero, while the day, hour, minute and second always
                // have two digits; each line ends with CRLF.
                string timeStamp = DateTime.Now.ToString("[yyyy-M-dd HH:mm:ss] ");
                string write_stream = timeStamp + strLog + "\r\n";

                string filePath = m_currentPath;

                filePath += "BriveriaWoWLogFile.log";
                
                try
                {
                    
                    using (FileStream Fs = new FileStream(filePath, FileMode.Append)) //No need to consider with more than 2 processes, just append data.
                    {
                        byte[] Info_Buffer = Encoding.Default.GetBytes(write_stream);
                        Fs.Write(Info_Buffer, 0, Info_Buffer.Length);
                    }
                }
                catch (Exception e)
                {
                    // Failures to open or write the file are printed to the console and are not
                    // rethrown to the caller.
                    Console.WriteLine("Exception caught in process: {0}", e.ToString()); 
                }
                
            }
        }

    }
}
