/*
 * Reads and writes string values in INI files in the process's current working directory, not the
 * executable's folder, through the Win32 private-profile functions. Socket settings go to one file
 * under a fixed section. Wake info goes to a separate file under its own section.
 */
using System.Runtime.InteropServices;
using System.Text;
using System.IO;

namespace HomeBox_Server
{
    class IniHelper
    {
        private const string SECTION = "Socket Info";
        private const string INI_NAME = "IntelSocketConfig.ini";
        [DllImport("kernel32")]
        private static extern int WritePrivateProfileString(string section, string key, string val, string filePath);
        [DllImport("kernel32")]
        private static extern int GetPrivateProfileString(string section, string key, string def, StringBuilder retVal, int size, string filePath);

        public static void writeSocketConfig(string key, string value)
        {
            string path = Directory.GetCurrentDirectory();
            string iniPath = path + "\\" + INI_NAME;

            WritePrivateProfileString(SECTION, key, value, iniPath);
        }

        public static void writeWakeInfo(string key, string value)
        {
            string path = Directory.GetCurrentDirectory();
            string iniPath = path + "\\" + "IntelWakeInfo.ini";
            WritePrivateProfileString("IntelWakeInfo", key, value, iniPath);
        }

        /// <summary>
        /// A missing key or file yields an empty string. The 1024-character buffer includes the
        /// terminator, so at most 1023 characters come back.
        /// </summary>
        public static void getSocketConfig(string key, out string value)
        {
            string path = Directory.GetCurrentDirectory();
            string iniPath = path + "\\" + INI_NAME;
            StringBuilder temp = new StringBuilder(1024);
            GetPrivateProfileString(SECTION, key, "", temp, 1024, iniPath);
            value = temp.ToString();
        }
    }
}
