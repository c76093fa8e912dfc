/*
 * Reads and writes values under HKEY_LOCAL_MACHINE, either as single options with a default or as
 * several fields of one object. For the object form, each RegistryStructureItem names a value and
 * supplies the getter and setter that move it. Reads convert stored data with Convert.ChangeType
 * in the invariant culture. Writes first pass values through ToRegistryValue, so numbers with
 * fractions are stored as invariant-culture strings and read back the same on any machine. The
 * structure methods log and swallow exceptions; the single-option methods let them propagate.
 */
using System;
using System.Globalization;
using Microsoft.Win32;
using NLog;

namespace Torritix.QuickConnect.Common
{
    public static class RegistryTools
    {
        private static readonly Logger log = LogManager.GetCurrentClassLogger();
        public static T ReadRegistryOption<T>(string keyPath, string option, T defaultValue)
        {
            using (var key = Registry.LocalMachine.OpenSubKey(keyPath))
            {
                if (key != null)
                {
                    // The default passed to GetValue covers a missing value. A stored string that
                    // does not parse as T makes ChangeType throw, and that exception is not caught
                    // here.
                    return (T)Convert.ChangeType(key.GetValue(option, defaultValue), typeof(T), CultureInfo.InvariantCulture);
                }
            }
            // Returned when the key itself does not exist.
            return defaultValue;
        }

        public static void SaveRegistryOption<T>(string keyPath, string option, T value)
        {
            // CreateSubKey opens the key if it exists or creates it, which needs write access to
            // the machine hive.
            using (var key = Registry.LocalMachine.CreateSubKey(keyPath))
            {
                if (key != null)
                {
                    key.SetValue(option, ToRegistryValue(value));
                }
            }
        }

        public static bool ReadRegistryStructure<T>(string keyPath, T structure, RegistryStructureItem<T> [] items)
        {
            bool res = false;

            try
            {
                using (var key = Registry.LocalMachine.OpenSubKey(keyPath))
                {
                    if (key != null)
                    {
                        // Only a key that exists gives true. A missing key leaves the structure
                        // untouched and the method returns false.
                        res = true;
                        foreach (var i in items)
                        {
                            // A missing value falls back to the item's DefaultValue, which is
                            // converted to ItemType before SetFunc receives it.
                            i.SetFunc(structure,
                                      Convert.ChangeType(key.GetValue(i.Name) ?? i.DefaultValue, i.ItemType,
                                                         CultureInfo.InvariantCulture));
                        }
                    }
                }

            }
            catch (Exception ex)
            {
                log.ErrorException("ReadRegistryStructure", ex);
            }

            return res;
        }

        public static void SaveRegistryStructure<T>(string keyPath, T structure, RegistryStructureItem<T>[] items)
        {
            RegistryKey key = null;
            try
            { 
                // The key is opened writable so SetValue and DeleteValue succeed, and it is
                // created only when opening fails.
                key = Registry.LocalMachine.OpenSubKey(keyPath, true) ?? 
                      Registry.LocalMachine.CreateSubKey(keyPath);

                if (key != null)
                {
                    foreach (var i in items)
                    {
                        var value = i.GetFunc(structure);
                        // A null from the getter deletes the value, and passing false means a
                        // value that is already absent is not an error. The next read then falls
                        // back to DefaultValue.
                        if (value != null)
                            key.SetValue(i.Name, ToRegistryValue(value));
						else
							key.DeleteValue(i.Name, false);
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
            // For example, 1.5 formatted under a culture that uses a decimal comma would be stored
            // as "1,5". Formatting with the invariant culture gives "1.5", which the
            // invariant-culture reads parse back. Other types are stored unchanged.
            if (value is double || value is float || value is decimal)
                return ((IFormattable)value).ToString(null, CultureInfo.InvariantCulture);
            return value;
        }

        /// <summary>
        /// Describes one stored value: its registry name, target type, fallback, and the delegates
        /// that copy it between the registry and the structure.
        /// </summary>
        public class RegistryStructureItem<T>
        {
            public Type ItemType { get; set; }
            public string Name { get; set; }
            public object DefaultValue { get; set; }

            public Func<T, object> GetFunc{ get; set; }
            public Action<T, object> SetFunc { get; set; }
	    }
    }
}
