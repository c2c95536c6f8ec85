using System;
using System.IO;
using MileNor.DataAccess;

namespace MileNor.Helper
{
    /// <summary>
    /// Folder icons set through the folder's desktop.ini, which is why sync skips desktop.ini files.
    /// </summary>
    public static class FolderICON
    {
        public static void SetICON(string Folder, string ICONPath)
        {
            try
            {
                string DesktopIni = Path.Combine(Folder, "desktop.ini");
                if (File.Exists(DesktopIni))
                {
                    File.SetAttributes(DesktopIni, FileAttributes.Normal);
                }
                File.WriteAllText(DesktopIni, "[.ShellClassInfo]\r\nIconResource=" + ICONPath + ",0\r\n");
                File.SetAttributes(DesktopIni, FileAttributes.Hidden | FileAttributes.System);
                // Explorer reads desktop.ini only in folders marked read-only or system.
                File.SetAttributes(Folder, File.GetAttributes(Folder) | FileAttributes.ReadOnly);
            }
            catch (Exception ex)
            {
                WebExceptionHandel.AddToLogFile(ex, "SetICON() func");
            }
        }

        public static string GETSyncedFolderICON()
        {
            return SaveICON(Properties.Resources.SyncedFolderICON, "SyncedFolderICON.ico");
        }

        public static string GETNotSyncedFolderICON()
        {
            return SaveICON(Properties.Resources.FolderNotSyncedICON, "FolderNotSyncedICON.ico");
        }

        /// <summary>
        /// The icon resource is written once to the user's application data, where desktop.ini can name it.
        /// </summary>
        private static string SaveICON(System.Drawing.Icon ICON, string FileName)
        {
            string Folder = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "RenraRio");
            string ICONPath = Path.Combine(Folder, FileName);
            if (!File.Exists(ICONPath))
            {
                Directory.CreateDirectory(Folder);
                using (FileStream stream = File.Create(ICONPath))
                {
                    ICON.Save(stream);
                }
            }
            return ICONPath;
        }
    }
}
