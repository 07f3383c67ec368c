/*
 * Reads and writes the product's registry values, always through the 64-bit view, so 32-bit and
 * 64-bit processes see the same key. Read returns null when the key or the value is missing, and
 * each property turns that null into its default. Write creates the key when it is missing.
 */
using System;
using System.Globalization;
using Microsoft.Win32;

namespace talnenia.Infrastructure
{
    /// <summary>
    /// The product's settings, in the registry under Software\talnenia technologies: the user's
    /// in HKEY_CURRENT_USER, the application's in HKEY_LOCAL_MACHINE (64-bit view).
    /// </summary>
    public static class Settings
    {
        private const string KeyPath = @"Software\talnenia technologies";

        /// <summary>
        /// A missing value reads as 0, so the option stays off until it is set.
        /// </summary>
        public static class UserData
        {
            // The registry value keeps the name it is stored under.
            public static bool SSShowProgressDuringAVUpdatesIsChecked =>
                Convert.ToInt32(Read(RegistryHive.CurrentUser, "SSShowProgrsssDuringAVUpdatesIsChecked") ?? 0) != 0;
        }

        public static class AppData
        {
            /// <summary>
            /// Null when the value is missing or is not stored as a string.
            /// </summary>
            public static string Language => Read(RegistryHive.LocalMachine, "Language") as string;

            public static DateTime AVDefsUpdateTime
            {
                // A missing value parses as DateTime.MinValue, so the definitions count as never
                // updated. Stored text that is not a date throws FormatException.
                get => DateTime.Parse((string)Read(RegistryHive.LocalMachine, "AVDefsUpdateTime") ?? DateTime.MinValue.ToString("o"), CultureInfo.InvariantCulture, DateTimeStyles.RoundtripKind);
                // Written as invariant round-trip text, so the getter reads it back with its
                // DateTimeKind intact.
                set => Write(RegistryHive.LocalMachine, "AVDefsUpdateTime", value.ToString("o", CultureInfo.InvariantCulture));
            }
        }

        private static object Read(RegistryHive hive, string name)
        {
            // A missing subkey makes OpenSubKey return null, which the null-conditional turns into
            // a null result.
            using (RegistryKey baseKey = RegistryKey.OpenBaseKey(hive, RegistryView.Registry64))
            using (RegistryKey key = baseKey.OpenSubKey(KeyPath))
            {
                return key?.GetValue(name);
            }
        }

        private static void Write(RegistryHive hive, string name, string value)
        {
            using (RegistryKey baseKey = RegistryKey.OpenBaseKey(hive, RegistryView.Registry64))
            using (RegistryKey key = baseKey.CreateSubKey(KeyPath))
            {
                // Every value is stored as a string, so the getters must convert it: 0 for the
                // flag, parsing for the time.
                key.SetValue(name, value, RegistryValueKind.String);
            }
        }
    }
}
