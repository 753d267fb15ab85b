using Microsoft.Win32;

namespace Screenshots.HelpersLib
{
    /// <summary>
    /// Reads and writes registry values under a key path given whole, e.g. HKEY_CURRENT_USER\Software\...
    /// </summary>
    public static class UserConfigureHelper
    {
        /// <summary>
        /// Null when the key or the value is missing.
        /// </summary>
        public static object GetRegistryKeyValue(string keyPath, string valueName)
        {
            return Registry.GetValue(keyPath, valueName, null);
        }

        /// <summary>
        /// Creates the key when it is missing; a value that is not a number or string is stored as its text (true as "True").
        /// </summary>
        public static void SetRegistryKey(string keyPath, string valueName, object value)
        {
            Registry.SetValue(keyPath, valueName, value);
        }
    }
}
