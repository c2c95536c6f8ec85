/*
 * Stores named string settings as values under one key in the current user's registry hive. The
 * key is opened for writing, created if missing, and kept in a static field. GetSetting and
 * SetSetting open it on first use. A missing value reads as an empty string, which callers such as
 * the sync direction check treat as unset.
 */
using Microsoft.Win32;
using System;
using System.Collections.Generic;
using System.Windows;
using BelleLia.Models;

namespace MileNor.DataAccess
{
    class UserSettings
    {
        private static RegistryKey REGSetting;
        

       
        private static List<UserSetting> DefaultSetting = new List<UserSetting>()
        {
            new UserSetting(){ Key="UserName",Val="UserName"},
            new UserSetting(){ Key="UserPassword",Val="PassWord"},
            new UserSetting(){ Key="LocalPath",Val=""},
            new UserSetting(){ Key="VirtualPath",Val=""}
        };
        public static bool CheckSettings()
        {
            try
            {
                // CreateSubKey only makes the key, so the key is opened a second time to fill the
                // field with a writable handle.
                REGSetting = Registry.CurrentUser.OpenSubKey(@"SOFTWARE\RenraRioOutlook", true);

                if (REGSetting == null)
                {
                    Registry.CurrentUser.CreateSubKey(@"SOFTWARE\RenraRioOutlook");
                    REGSetting = Registry.CurrentUser.OpenSubKey(@"SOFTWARE\RenraRioOutlook", true);
                }




                return true;
            }
            catch (Exception ex)
            {
                // On failure the field stays null, and the next read or write then fails inside
                // its own try and shows the error in a message box.
                return false;
            }
        }
        public static string GetSetting(string key)
        {
            try
            {

                if (REGSetting == null)
                {
                    CheckSettings();
                }
                object Val = REGSetting.GetValue(key);


                if (Val != null)
                {
                    // A value stored as a non-string type makes this cast throw. The catch then
                    // shows the error and returns an empty string.
                    return (string)Val;
                }
                else
                {
                    return String.Empty;
                }
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.ToString());
                return String.Empty;

            }

        }
        public static bool SetSetting(string key, string Value)
        {
            try
            {

                if (REGSetting == null)
                {
                    CheckSettings();
                }
                // Writes always store a string value and overwrite any earlier value under the
                // same name.
                REGSetting.SetValue(key, Value);
                return true;
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.ToString());
                return false;
            }
        }
    }
}
