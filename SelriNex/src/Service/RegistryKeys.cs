using Microsoft.Win32;

namespace SelriNex.Service
{
    /// <summary>Values the library keeps under the current user's Software\asushomecloud key.</summary>
    public class RegistryKeys
    {
        private const string KeyPath = "Software\\asushomecloud";

        /// <summary>The value's text, or null when it is not set.</summary>
        public static string GetRegistryKey(string name)
        {
            using (var key = Registry.CurrentUser.CreateSubKey(KeyPath))
                return key.GetValue(name) as string;
        }

        public static void SetRegistryKey(string name, string value)
        {
            using (var key = Registry.CurrentUser.CreateSubKey(KeyPath))
                key.SetValue(name, value ?? "");
        }
    }
}
