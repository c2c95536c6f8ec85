/*
 * Registers and removes a per-user Explorer folder. Creation writes a CLSID class, lists that
 * CLSID under the desktop namespace so the folder shows in the navigation pane, and hides it from
 * the desktop itself. Removal deletes the same three entries. The GUID is taken without braces, so
 * a GUID passed with braces gives a doubled-brace key.
 */
using Microsoft.Win32;

namespace MileNor.Helper
{
    /// <summary>
    /// An Explorer navigation-pane folder for the current user, registered under its GUID and
    /// pointing at a local folder.
    /// </summary>
    public static class ShellCreater
    {
        private const string NameSpaceKey = @"Software\Microsoft\Windows\CurrentVersion\Explorer\Desktop\NameSpace\";
        private const string HideDesktopIconsKey = @"Software\Microsoft\Windows\CurrentVersion\Explorer\HideDesktopIcons\NewStartPanel";

        /// <summary>
        /// Nothing is caught here, so a registry error reaches the caller, possibly after some of
        /// the entries have already been written.
        /// </summary>
        public static void fnCreateShellFolder(string GUID, string Name, string TargetPath, string ICONPath)
        {
            string CLSID = "{" + GUID + "}";
            // Writing under HKCU\Software\Classes registers the class for this user only and needs
            // no administrator rights.
            using (RegistryKey Key = Registry.CurrentUser.CreateSubKey(@"Software\Classes\CLSID\" + CLSID))
            {
                Key.SetValue("", Name);
                Key.SetValue("System.IsPinnedToNameSpaceTree", 1, RegistryValueKind.DWord);
                Key.SetValue("SortOrderIndex", 0x42, RegistryValueKind.DWord);
                Key.CreateSubKey("DefaultIcon").SetValue("", ICONPath);
                // ExpandString, here and for TargetFolderPath, stores the value unexpanded, so
                // readers resolve %SYSTEMROOT% and any variables in the target path.
                Key.CreateSubKey("InProcServer32").SetValue("", @"%SYSTEMROOT%\system32\shell32.dll", RegistryValueKind.ExpandString);
                Key.CreateSubKey("Instance").SetValue("CLSID", "{0E5AAE11-A475-4c5b-AB00-C66DE400274E}");
                using (RegistryKey Bag = Key.CreateSubKey(@"Instance\InitPropertyBag"))
                {
                    Bag.SetValue("Attributes", 0x11, RegistryValueKind.DWord);
                    Bag.SetValue("TargetFolderPath", TargetPath, RegistryValueKind.ExpandString);
                }
                using (RegistryKey ShellFolder = Key.CreateSubKey("ShellFolder"))
                {
                    ShellFolder.SetValue("FolderValueFlags", 0x28, RegistryValueKind.DWord);
                    ShellFolder.SetValue("Attributes", unchecked((int)0xF080004D), RegistryValueKind.DWord);
                }
            }
            Registry.CurrentUser.CreateSubKey(NameSpaceKey + CLSID).SetValue("", Name);
            Registry.CurrentUser.CreateSubKey(HideDesktopIconsKey).SetValue(CLSID, 1, RegistryValueKind.DWord);
        }

        public static void fnRemoveShellFolder(string GUID)
        {
            string CLSID = "{" + GUID + "}";
            // Missing entries are tolerated. The deletes are told not to throw, and the
            // null-conditional call covers a hide-icons key that does not exist, so removing a
            // folder that was never registered does nothing.
            Registry.CurrentUser.DeleteSubKeyTree(@"Software\Classes\CLSID\" + CLSID, false);
            Registry.CurrentUser.DeleteSubKeyTree(NameSpaceKey + CLSID, false);
            Registry.CurrentUser.OpenSubKey(HideDesktopIconsKey, true)?.DeleteValue(CLSID, false);
        }
    }
}
