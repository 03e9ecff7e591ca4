using System;
using System.IO;

namespace SelriNex.Utility
{
    /// <summary>
    /// Appends time-stamped lines to a file of the given name in the program's data folder
    /// (LocalApplicationData\asushomecloud, where the tunnel keeps its files too).
    /// </summary>
    public class Log
    {
        private static readonly object locker = new object();
        private readonly string path;

        public Log(string fileName)
        {
            var folder = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "asushomecloud");
            Directory.CreateDirectory(folder);
            path = Path.Combine(folder, fileName);
        }

        public void WriteLog(string text)
        {
            Append(DateTime.Now.ToString("yyyy/MM/dd HH:mm:ss") + " " + text);
        }

        /// <summary>One CSV row: time, step, code (fields quoted, as a step may span lines).</summary>
        public void WriteLogCSV(string step, string code)
        {
            Append(DateTime.Now.ToString("yyyy/MM/dd HH:mm:ss") + "," + Quote(step) + "," + Quote(code));
        }

        private static string Quote(string field)
        {
            return "\"" + (field ?? "").Replace("\"", "\"\"") + "\"";
        }

        private void Append(string line)
        {
            lock (locker)
                File.AppendAllText(path, line + Environment.NewLine);
        }
    }
}
