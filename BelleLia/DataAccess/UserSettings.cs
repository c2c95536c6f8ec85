/*
 * Reads and writes string values under one key of the current user's registry hive. Both methods
 * open the key with CreateSubKey, which creates it when it is absent, so a first read finds an
 * empty key and does not fail. Any exception is logged and turned into an empty string or false.
 */
using Microsoft.Win32;
using System;

namespace BelleLia.DataAccess
{
    /// <summary>
    /// Settings kept in the current user's registry key, the one the desktop client uses too.
    /// </summary>
    public class UserSettings
    {
        private const string SettingsKey = @"SOFTWARE\RenraRioOutlook";

        public string GetSetting(string key)
        {
            try
            {
                using (RegistryKey REGSetting = Registry.CurrentUser.CreateSubKey(SettingsKey))
                {
                    // A missing value comes back as an empty string, and so does a value stored as
                    // a non-string kind such as a DWORD.
                    return REGSetting.GetValue(key) as string ?? String.Empty;
                }
            }
            catch (Exception ex)
            {
                WebExceptionHandel.AddToLogFile(ex, "GetSetting() func ");
                return String.Empty;
            }
        }

        public bool SetSetting(string key, string Value)
        {
            try
            {
                using (RegistryKey REGSetting = Registry.CurrentUser.CreateSubKey(SettingsKey))
                {
                    REGSetting.SetValue(key, Value);
                }
                return true;
            }
            catch (Exception ex)
            {
                WebExceptionHandel.AddToLogFile(ex, "SetSetting() func ");
                return false;
            }
        }
    }
}
