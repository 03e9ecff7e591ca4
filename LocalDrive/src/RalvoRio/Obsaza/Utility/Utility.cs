/*
 * Three small static helpers: a log writer that appends timestamped lines to one file under the
 * user's application-data folder, a reversible AES string cipher whose key and IV both come from a
 * fixed string, and a UTF-8 Base64 codec.
 */
using System;
using System.IO;
using System.Security.Cryptography;
using System.Text;

namespace RalvoRio.Obsaza.Utility
{
    /// <summary>
    /// Time-stamped lines appended to LocalDrive.log in the program's data folder
    /// (application data\localdrive).
    /// </summary>
    public static class log
    {
        /// <summary>
        /// Serializes appends from different threads so that lines from concurrent callers are not
        /// interleaved.
        /// </summary>
        private static object locker = new object();
        public static string logFile = Path.Combine(Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), "localdrive"), "LocalDrive.log");

        public static void writeLog(string msg)
        {
            lock (locker)
            {
                // Runs on every write, so logging still works if the folder was removed after
                // startup; it does nothing when the folder exists.
                Directory.CreateDirectory(Path.GetDirectoryName(logFile));
                File.AppendAllText(logFile, DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss.fff") + " " + msg + Environment.NewLine);
            }
        }

        public static void writeLog2(string msg)
        {
            writeLog(msg);
        }
    }

    /// <summary>
    /// Reversible string encryption with the program's fixed key; the result is Base64 when base64
    /// is true, otherwise hex.
    /// </summary>
    public class SimpleEncrypt
    {
        private static SymmetricAlgorithm Cipher()
        {
            Aes aes = Aes.Create();
            // MD5 yields 16 bytes, so AES uses a 128-bit key; the IV is the MD5 of that key, so
            // both are fixed and StringDecrypt needs nothing stored beside the ciphertext.
            aes.Key = MD5.Create().ComputeHash(Encoding.UTF8.GetBytes("Obsaza.Utility.SimpleEncrypt"));
            aes.IV = MD5.Create().ComputeHash(aes.Key);
            return aes;
        }

        public static string StringEncrypt(string text, bool base64)
        {
            byte[] data = Encoding.UTF8.GetBytes(text);
            data = Cipher().CreateEncryptor().TransformFinalBlock(data, 0, data.Length);
            // BitConverter gives "0A-1F"; removing the dashes leaves uppercase "0A1F", two
            // characters per byte.
            return base64 ? Convert.ToBase64String(data) : BitConverter.ToString(data).Replace("-", "");
        }

        public static string StringDecrypt(string text, bool base64)
        {
            // In hex mode the buffer is half the text length, so an odd trailing character is
            // ignored; the loop below then parses each pair, e.g. "0A1F" becomes {0x0A, 0x1F}.
            byte[] data = base64 ? Convert.FromBase64String(text) : new byte[text.Length / 2];
            for (int i = 0; !base64 && i < data.Length; i++)
                data[i] = Convert.ToByte(text.Substring(i * 2, 2), 16);
            return Encoding.UTF8.GetString(Cipher().CreateDecryptor().TransformFinalBlock(data, 0, data.Length));
        }
    }

    /// <summary>Base64 of the UTF-8 bytes, as the service keeps display names.</summary>
    public static class SimpleBase64
    {
        public static string Encode(string text)
        {
            return Convert.ToBase64String(Encoding.UTF8.GetBytes(text));
        }

        public static string Decode(string text)
        {
            return Encoding.UTF8.GetString(Convert.FromBase64String(text));
        }
    }
}
