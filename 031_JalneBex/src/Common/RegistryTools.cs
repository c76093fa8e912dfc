/*
 * Reads and writes options under HKEY_LOCAL_MACHINE. Single values go through ReadRegistryOption
 * and SaveRegistryOption. Groups of fields go through arrays of RegistryStructureItem that supply
 * each value's name, type, default and accessors. Floating-point values are stored as
 * invariant-culture strings, and reads convert with the invariant culture, so a stored "1.5" reads
 * back as 1.5 on any locale.
 */
using System;
using System.Globalization;
using Microsoft.Win32;
using NLog;

namespace JalneBex.Common
{
    public static class RegistryTools
    {
        private static readonly Logger log = LogManager.GetCurrentClassLogger();

        public static T ReadRegistryOption<T>(string keyPath, string option, T defaultValue)
        {
            using (RegistryKey key = Registry.LocalMachine.OpenSubKey(keyPath))
            {
                if (key != null)
                {
                    // A missing value yields defaultValue before conversion; a missing key skips
                    // to the return below.
                    return (T)Convert.ChangeType(key.GetValue(option, defaultValue), typeof(T), CultureInfo.InvariantCulture);
                }
            }
            return defaultValue;
        }

        public static void SaveRegistryOption<T>(string keyPath, string option, T value)
        {
            using (RegistryKey key = Registry.LocalMachine.CreateSubKey(keyPath))
            {
                if (key != null)
                {
                    key.SetValue(option, ToRegistryValue(value));
                }
            }
        }

        public static bool ReadRegistryStructure<T>(string keyPath, T structure, RegistryStructureItem<T>[] items)
        {
            bool keyFound = false;
            try
            {
                using (RegistryKey key = Registry.LocalMachine.OpenSubKey(keyPath))
                {
                    if (key != null)
                    {
                        keyFound = true;
                        foreach (RegistryStructureItem<T> item in items)
                        {
                            // An absent value falls back to DefaultValue. An exception stops the
                            // loop, leaving later items unset while keyFound stays true.
                            item.SetFunc(structure, Convert.ChangeType(key.GetValue(item.Name) ?? item.DefaultValue, item.ItemType, CultureInfo.InvariantCulture));
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                log.ErrorException("ReadRegistryStructure", ex);
            }
            // True means the key existed, not that every item was read.
            return keyFound;
        }

        public static void SaveRegistryStructure<T>(string keyPath, T structure, RegistryStructureItem<T>[] items)
        {
            RegistryKey key = null;
            try
            {
                // Opens the key writable, creating it when it is absent.
                key = Registry.LocalMachine.OpenSubKey(keyPath, true) ?? Registry.LocalMachine.CreateSubKey(keyPath);
                if (key != null)
                {
                    foreach (RegistryStructureItem<T> item in items)
                    {
                        object value = item.GetFunc(structure);
                        // A null value deletes the registry value; a missing value is ignored.
                        if (value != null)
                            key.SetValue(item.Name, ToRegistryValue(value));
                        else
                            key.DeleteValue(item.Name, false);
                    }
                }
            }
            catch (Exception ex)
            {
                log.ErrorException("SaveRegistryStructure", ex);
            }
            finally
            {
                if (key != null)
                    key.Close();
            }
        }

        private static object ToRegistryValue(object value)
        {
            // Prevents locale formats such as "1,5"; other types, like int, are stored with their
            // native registry kind.
            if (value is double || value is float || value is decimal)
                return ((IFormattable)value).ToString(null, CultureInfo.InvariantCulture);
            return value;
        }

        /// <summary>
        /// Describes one registry value of structure T: its name, the type its stored data is
        /// converted to, a default used when it is absent, and accessors that read and write it on
        /// the structure.
        /// </summary>
        public class RegistryStructureItem<T>
        {
            public Type ItemType { get; set; }

            public string Name { get; set; }

            public object DefaultValue { get; set; }

            public Func<T, object> GetFunc { get; set; }

            public Action<T, object> SetFunc { get; set; }
        }
    }
}
