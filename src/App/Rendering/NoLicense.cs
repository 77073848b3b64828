/*
 * Holds three static helpers whose text comes from StringTable by byte offset. One builds a
 * command script chosen by the interface language identifier and runs it in Rhino. One stores and
 * reads string values under a single registry subkey for the current user or the local machine.
 * One tests for an environment variable and for a write grant in the current application domain.
 * Each registry call looks up the same subkey path again from one table entry.
 */
using System;
using Microsoft.Win32;
using Rhino;
using System.Security;
using System.Security.Permissions;

namespace App.Rendering
{
    static class ScriptLauncher
    {
        /// <summary>
        /// Runs the command script that matches the current interface language
        /// </summary>
        internal static bool RunLocalizedScript(
            string argument = null)
        {

            string script;
            // The identifier selects the table entries; the cases fall into groups sharing a
            // suffix entry, and two identifiers map to exactly the same entries.
            int languageId = Rhino.ApplicationSettings.AppearanceSettings.LanguageIdentifier;
            
            // With an argument, the script is a prefix entry, the argument verbatim, then a suffix
            // entry; an unmatched identifier falls back to the default entries. Null and empty
            // arguments both take the second switch.
            if (!string.IsNullOrEmpty(argument))
            {
                switch (languageId)
                {
                case 1034:
                    script = StringTable.ReadString(100)
                        + argument + StringTable.ReadString(207);
                    break;
                case 3082:
                    script = StringTable.ReadString(100)
                        + argument + StringTable.ReadString(207);
                    break;
                case 1041:
                    script = StringTable.ReadString(220)
                        + argument + StringTable.ReadString(327);
                    break;
                case 1031:
                    script = StringTable.ReadString(342)
                        + argument + StringTable.ReadString(327);
                    break;
                case 1040:
                    script = StringTable.ReadString(449)
                        + argument + StringTable.ReadString(327);
                    break;
                case 1036:
                    script = StringTable.ReadString(556)
                        + argument + StringTable.ReadString(327);
                    break;
                case 1042:
                    script = StringTable.ReadString(663)
                        + argument + StringTable.ReadString(327);
                    break;
                case 1029:
                    script = StringTable.ReadString(770)
                        + argument + StringTable.ReadString(327);
                    break;
                case 2052:
                    script = StringTable.ReadString(877)
                        + argument + StringTable.ReadString(207);
                    break;
                case 1028:
                    script = StringTable.ReadString(984)
                        + argument + StringTable.ReadString(207);
                    break;
                default:
                    script = StringTable.ReadString(1091)
                        + argument + StringTable.ReadString(207);
                    break;
                }
            }
            else
            {
                // Without an argument, each identifier maps to one complete script entry.
                switch (languageId)
                {
                case 1034:
                    script = StringTable.ReadString(1198);
                    break;
                case 3082:
                    script = StringTable.ReadString(1198);
                    break;
                case 1041:
                    script = StringTable.ReadString(1307);
                    break;
                case 1031:
                    script = StringTable.ReadString(1416);
                    break;
                case 1040:
                    script = StringTable.ReadString(1525);
                    break;
                case 1036:
                    script = StringTable.ReadString(1634);
                    break;
                case 1042:
                    script = StringTable.ReadString(1743);
                    break;
                case 1029:
                    script = StringTable.ReadString(1852);
                    break;
                case 2052:
                    script = StringTable.ReadString(1961);
                    break;
                case 1028:
                    script = StringTable.ReadString(2070);
                    break;
                default:
                    script = StringTable.ReadString(2179);
                    break;
                }
            }
            // Runs the script without echoing it to the command line; the method returns true
            // whatever RunScript reports.
            RhinoApp.RunScript(script, false);
            return true;
        }

    }

    #region RhinoNest Security

    /// <summary>
    /// Helper class to work with the registry
    /// </summary>
    static class RegistrySettings
    {
        #region regory keys names
        /// <summary>
        /// Registry value name, usable as the name argument of the save and load methods below.
        /// </summary>
        public const string DynamicTabsLength = "DynamicTabsLength";
        #endregion

        #region setting values methods
        /// <summary>
        /// Store a value on the current user's registry
        /// </summary>
        internal static bool SaveUserSetting(
            string name, string value)
        {
            // Null or empty values are refused, so a setting can't be cleared through this method.
            if (string.IsNullOrEmpty(value))
            {
                return false;
            }
            // Creates the subkey first if it is missing, so the writable open below finds it on
            // first use.
            if (!EnsureUserKey())
            {
                return false;
            }

            RegistryKey key = Microsoft.Win32.Registry.CurrentUser.OpenSubKey(
                StringTable.ReadString(2288), true);
            if (key != null)
            {
                // SetValue with a string stores a string-typed registry value, replacing any
                // earlier value of that name.
                key.SetValue(name,
                    value);
                key.Close();
                key.Dispose();
                return true;
            }
            return false;
        }

        /// <summary>
        /// Store a value on the local machine's registry
        /// </summary>
        internal static bool SaveMachineSetting(
            string name, string value)
        {
            if (string.IsNullOrEmpty(value))
            {
                return false;
            }
            if (!EnsureMachineKey())
            {
                return false;
            }

            // Same steps as SaveUserSetting, but under the local machine hive, so the value
            // applies to every user of the machine.
            RegistryKey key = Microsoft.Win32.Registry.LocalMachine.OpenSubKey(
                StringTable.ReadString(2288), true);
            if (key != null)
            {
                key.SetValue(name,
                    value);
                key.Close();
                key.Dispose();
                return true;
            }
            return false;
        }
        #endregion

        /// <summary>
        /// Gets a value stored on the current user's registry
        /// </summary>
        internal static string LoadUserSetting(
            string name)
        {
            RegistryKey key = Microsoft.Win32.Registry.CurrentUser.OpenSubKey(
                StringTable.ReadString(2288), false);
            string value = string.Empty;
            if (key != null)
            {
                // A missing subkey and a missing value both give an empty string, so callers can't
                // tell an unset setting from an empty one.
                value = key.GetValue(name,
                    string.Empty).ToString();
            }

            return value;
        }

        /// <summary>
        /// Gets a value stored on the local machine's registry
        /// </summary>
        internal static string LoadMachineSetting(
            string name)
        {
            RegistryKey key = Microsoft.Win32.Registry.LocalMachine.OpenSubKey(
                StringTable.ReadString(2288), false);
            string value = string.Empty;
            if (key != null)
            {
                value = key.GetValue(name, string.Empty).ToString();
                key.Close();
                key.Dispose();
            }
            return value;
        }

        #region Private functions
        private static bool EnsureUserKey()
        {
            // Tries the writable open first and only creates the subkey when that returns null;
            // false means creation also returned null.
            if (Microsoft.Win32.Registry.CurrentUser.OpenSubKey(
                StringTable.ReadString(2288), true) == null)
            {
                if (Microsoft.Win32.Registry.CurrentUser.CreateSubKey(
                    StringTable.ReadString(2288)) == null)
                {
                    return false;
                }
            }
            return true;
        }

        private static bool EnsureMachineKey()
        {
            // Machine counterpart of EnsureUserKey; creating under the local machine hive needs
            // write rights to that hive.
            if (Microsoft.Win32.Registry.LocalMachine.OpenSubKey(
                StringTable.ReadString(2288), true) == null)
            {
                if (Microsoft.Win32.Registry.LocalMachine.CreateSubKey(
                    StringTable.ReadString(2288)) == null)
                {
                    return false;
                }
            }

            return true;
        }
        #endregion
    }

    static class EnvironmentChecks
    {
#region Properties

        internal static bool IsEnvironmentFlagSet
        {
            get
            {
                // Only presence matters: any value of the variable makes this true.
                string variable = System.Environment.GetEnvironmentVariable(
                    StringTable.ReadString(2361));
                return (variable != null);
            }
        }
#endregion

#region Public functions

        internal static bool HasWritePermission(string path)
        {
            // Builds a set holding just write access to the path and checks it against the grant
            // of the current application domain; this reflects code access grants, not the file
            // system's access rules, so a fully trusted domain passes for any path.
            PermissionSet permissions = new PermissionSet(PermissionState.None);
            permissions.AddPermission(new FileIOPermission(
                FileIOPermissionAccess.Write, path));
            return permissions.IsSubsetOf(AppDomain.CurrentDomain.PermissionSet);
        }
#endregion

    }

    #endregion
}
