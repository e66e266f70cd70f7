using System;
using Microsoft.Win32;

namespace SyraRia.TBAUtilities
{
    /// <summary>Reads and writes registry values (Mono emulates the registry elsewhere than Windows).</summary>
    public class CRegistryServices
    {
        public enum REGHIVES
        {
            HKCU = 1,
            HKLM = 2
        }

        /// <summary>The product's own settings key, HKLM\Software\SyraRia.</summary>
        internal const string ProductKey = @"Software\SyraRia";

        private static RegistryKey Hive(int hive)
        {
            switch ((REGHIVES)hive)
            {
                case REGHIVES.HKCU:
                    return Registry.CurrentUser;
                case REGHIVES.HKLM:
                    return Registry.LocalMachine;
                default:
                    throw new ArgumentException("Unknown registry hive " + hive);
            }
        }

        /// <summary>The value as text, or null when the key or the value is absent.</summary>
        public string GetValue(int hive, string subKey, string name)
        {
            using (RegistryKey key = Hive(hive).OpenSubKey(subKey.TrimEnd('\\')))
            {
                object value = key != null ? key.GetValue(name) : null;
                return value != null ? value.ToString() : null;
            }
        }

        /// <summary>Writes a value, creating the key; an int is stored as a DWORD.</summary>
        public void SetValue(int hive, string subKey, string name, object value)
        {
            using (RegistryKey key = Hive(hive).CreateSubKey(subKey.TrimEnd('\\')))
                key.SetValue(name, value);
        }

        /// <summary>Writes a string value under a full key name such as HKEY_LOCAL_MACHINE\SOFTWARE\...</summary>
        public void WriteRegistry(string keyName, string name, string value)
        {
            Registry.SetValue(keyName.TrimEnd('\\'), name, value);
        }

        /// <summary>Deletes the named value from the key; an absent key or value is not an error.</summary>
        public void DeleteRegistryKey(int hive, string subKey, string name)
        {
            using (RegistryKey key = Hive(hive).OpenSubKey(subKey.TrimEnd('\\'), true))
            {
                if (key != null)
                    key.DeleteValue(name, false);
            }
        }
    }
}
