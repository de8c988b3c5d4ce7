using Microsoft.Win32;
using System;
using System.Linq;

namespace Gigabyte.WinRegistry
{
    public static class RegistryGigabyteKeyPath
    {
        /// <summary>The maker's common key under SOFTWARE; each product's key lies below it.</summary>
        public const string GIGABYTE_SUBKEY = @"SOFTWARE\Gigabyte";

        /// <summary>
        /// Gives the common key and the product's key. With bFullPath the product's key is the whole
        /// path from the hive; without it, only its name below the common key.
        /// </summary>
        public static void Get(string productName, bool bFullPath, out string parentSubKey, out string subKey)
        {
            parentSubKey = GIGABYTE_SUBKEY;
            subKey = bFullPath ? parentSubKey + @"\" + productName : productName;
        }
    }

    /// <summary>
    /// Reads and writes values under a hive; a key that cannot be opened or a value of another
    /// kind throws.
    /// </summary>
    public class RegistryKeyHandle
    {
        public bool IsSubkeyExist(RegistryHive hive, string subKey)
        {
            using (RegistryKey baseKey = RegistryKey.OpenBaseKey(hive, RegistryView.Default))
            using (RegistryKey key = baseKey.OpenSubKey(subKey))
            {
                return key != null;
            }
        }

        public void CreateSubKey(RegistryHive hive, string subKey)
        {
            using (RegistryKey baseKey = RegistryKey.OpenBaseKey(hive, RegistryView.Default))
            using (baseKey.CreateSubKey(subKey))
            {
            }
        }

        /// <summary>A missing key holds no value, so it gives false.</summary>
        public bool IsValueNameExist(RegistryHive hive, string subKey, string name)
        {
            using (RegistryKey baseKey = RegistryKey.OpenBaseKey(hive, RegistryView.Default))
            using (RegistryKey key = baseKey.OpenSubKey(subKey))
            {
                return key != null && key.GetValueNames().Contains(name, StringComparer.OrdinalIgnoreCase);
            }
        }

        public void WriteDwordValue(RegistryHive hive, string subKey, string name, UInt32 value)
        {
            using (RegistryKey key = OpenSubKey(hive, subKey, true))
            {
                key.SetValue(name, unchecked((int)value), RegistryValueKind.DWord);
            }
        }

        public void ReadDwordValue(RegistryHive hive, string subKey, string name, out UInt32 value)
        {
            using (RegistryKey key = OpenSubKey(hive, subKey, false))
            {
                value = unchecked((UInt32)(int)key.GetValue(name));
            }
        }

        public void ReadStringValue(RegistryHive hive, string subKey, string name, out string value)
        {
            using (RegistryKey key = OpenSubKey(hive, subKey, false))
            {
                value = (string)key.GetValue(name);
            }
        }

        private static RegistryKey OpenSubKey(RegistryHive hive, string subKey, bool writable)
        {
            using (RegistryKey baseKey = RegistryKey.OpenBaseKey(hive, RegistryView.Default))
            {
                RegistryKey key = baseKey.OpenSubKey(subKey, writable);
                if (key == null)
                {
                    throw new InvalidOperationException(string.Format("Registry key {0}\\{1} cannot be opened.", hive, subKey));
                }
                return key;
            }
        }
    }
}
