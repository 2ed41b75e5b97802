/*
 * Keeps named groups of preference values in the current user's registry under a factory
 * preferences key. Group holds current values plus defaults: the first assignment of a key also
 * sets its default, and reads fall back from values to defaults. Read loads registry entries and
 * Write stores them. The internal Registry class builds the key path from a cached version string.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using WelmeRen.Core.Main;
using Microsoft.Win32;

namespace WelmeRen.Core.Misc.Preferences
{
    public class Group
    {
        private Dictionary<string, object> values;
        private Dictionary<string, object> defaults;
        public Group(string name)
        {
            Name = name;
            values = new Dictionary<string, object>();
            defaults = new Dictionary<string, object>();
        }

        public string Name { get; private set; }
        public Dictionary<string, object> Values { get { return values; } }
        public Dictionary<string, object> Defaults { get { return defaults; } }

        /// <summary>
        /// Example: setting A to 1 stores 1 in both dictionaries, and then setting A to 2 changes
        /// only the value, so the default stays 1. A key found in neither dictionary throws
        /// KeyNotFoundException from the defaults lookup.
        /// </summary>
        public object this[string key]
        {
            get
            {
                try
                {
                    return values[key];
                }
                catch (KeyNotFoundException)
                {
                    return defaults[key];
                }
            }
            set
            {
                if (!values.ContainsKey(key))
                {
                    defaults[key] = value;
                }

                values[key] = value;
            }
        }

        /// <summary>
        /// Returns false and keeps the current values when the group has no registry key. Otherwise
        /// the values dictionary is swapped for the registry contents, which drops values not
        /// stored there, so reads of those keys fall back to defaults.
        /// </summary>
        public bool Read()
        {
            Dictionary<string, object> readValues = Registry.ReadGroupPreferences(Name);
            if (readValues == null)
            {
                return false;
            }
            else
            {
                values = readValues;
                // Keys are copied first because the loop writes into the same dictionary. Example:
                // a default of int 5 with registry text 7 gives the int 7; text that fails to
                // convert stays a string.
                foreach (string key in new List<string>(readValues.Keys))
                {
                    object def;
                    if (readValues[key] is string && defaults.TryGetValue(key, out def) && def is IConvertible && !(def is string))
                    {
                        try
                        {
                            // Stored as text by the registry; restore the type of the default.
                            values[key] = Convert.ChangeType(readValues[key], def.GetType());
                        }
                        catch (FormatException) { }
                        catch (InvalidCastException) { }
                        catch (OverflowException) { }
                    }
                }
                return true;
            }
        }

        /// <summary>
        /// Defaults are written first so that values overwrite entries with the same name; keys
        /// that exist only in defaults are stored too.
        /// </summary>
        public void Write()
        {
            Registry.WriteGroupPreferences(Name, defaults);
            Registry.WriteGroupPreferences(Name, values);
        }
    }

    internal static class Registry
    {
        private const string baseInventorKeyName = @"SOFTWARE\Autodesk\Factory Design\R22\AutoCAD";
        private static string inventorCurrentVersion;
        /// <summary>
        /// Cached after the first non-empty read; a missing value leaves it null, so it is looked
        /// up again next time.
        /// </summary>
        public static string InventorCurrentVersion
        {
            get
            {
                if (string.IsNullOrEmpty(inventorCurrentVersion))
                {
                    using (RegistryKey subKey = Microsoft.Win32.Registry.CurrentUser.OpenSubKey(baseInventorKeyName + @"\Current Version"))
                        inventorCurrentVersion = subKey.GetValue("RegistryVersion") as string;
                }
                return inventorCurrentVersion;
            }
        }

        public static string InventorKeyName { get { return baseInventorKeyName + @"\" + InventorCurrentVersion; } }
        public static string FactoryKeyName { get { return InventorKeyName + @"\ITS\NWMFactory"; } }
        public static string FactoryPreferencesKeyName { get { return FactoryKeyName + @"\System\Preferences"; } }

        public static IEnumerable<string> FactoryPreferencesGroupNames
        {
            get
            {
                using (var rk = Microsoft.Win32.Registry.CurrentUser.OpenSubKey(FactoryPreferencesKeyName))
                {
                    if (rk == null)
                    {
                        // A missing preferences key yields an empty list rather than null.
                        return new string[0];
                    }
                    return rk.GetSubKeyNames();
                }
            }
        }

        /// <summary>
        /// Returns null when the group key is absent, which Group.Read treats as nothing to load.
        /// Returns an empty dictionary when the key exists but has no values.
        /// </summary>
        public static Dictionary<string, object> ReadGroupPreferences(string groupName)
        {
            Dictionary<string, object> group = null;
            string keyName = FactoryPreferencesKeyName + "\\" + groupName;

            using (RegistryKey rk = Microsoft.Win32.Registry.CurrentUser.OpenSubKey(keyName))
            {
                if (rk == null)
                {
                    return null;
                }

                group = new Dictionary<string, object>();

                var keyNames = rk.GetValueNames();
                foreach (string name in keyNames)
                {
                    group.Add(name, rk.GetValue(name));
                }
            }

            return group;
        }

        public static void WriteGroupPreferences(string groupName, Dictionary<string, object> group)
        {
            string rkName = FactoryPreferencesKeyName + "\\" + groupName;

            // CreateSubKey opens the key, or creates it along with any missing parents, so a new
            // group can be written without setup.
            using (RegistryKey rk = Microsoft.Win32.Registry.CurrentUser.CreateSubKey(rkName))
            {
                foreach (string key in group.Keys)
                {
                    rk.SetValue(key, group[key]);
                }
            }
        }
    }
}
