/*
 * A settings window that loads the available drive letters, the offline root, the assistant flag,
 * the sync direction and the sync check interval. Each value falls back to a default when its
 * setting is empty. Saving requires a drive and an offline folder. It writes every setting, copies
 * the two roots into SyncPaths, starts the file watcher again and closes the window with a
 * positive result. After the window closes, the shell folder entries are rebuilt for the new roots
 * and the virtual drive is mapped. Any failure at that stage is only logged.
 */
using System;
using System.IO;
using System.Windows;
using System.Windows.Controls;
using MileNor.Constants;
using MileNor.Helper;
using MileNor.SyncEngin;

namespace MileNor.Views.UserSettingPackage
{
    /// <summary>
    /// Interaction logic for UserSetting.xaml
    /// </summary>
    public partial class UserSetting : Window
    {
        public UserSetting()
        {
            InitializeComponent();
            COMDrives.ItemsSource = DataAccess.VirtualDrive.GetDriveAvailable();
            TXSelectOfflineRoot.Text = DataAccess.UserSettings.GetSetting("OfflineFolderRoot");
            // Saving stores IsChecked.ToString(), which is "True" or "False", so the value is
            // lowercased before it is compared with "true".
            CHActivatePersonalAssistant.IsChecked = DataAccess.UserSettings.GetSetting("CHActivatePersonalAssistant").Trim().ToLower() == "true";
            try
            {
                string syncDirectionSetting = DataAccess.UserSettings.GetSetting("SyncDirection").Trim();
                // An empty setting becomes "1" before the cast. Text that is not an integer throws
                // and is logged, and a number that matches none of the three directions checks no
                // radio button.
                DAVSyncConstant.SyncDirection syncDirection = (DAVSyncConstant.SyncDirection)int.Parse(syncDirectionSetting == "" ? "1" : syncDirectionSetting);
                if (syncDirection == DAVSyncConstant.SyncDirection.Upload)
                    SDUpload.IsChecked = true;
                else if (syncDirection == DAVSyncConstant.SyncDirection.Download)
                    SDDownload.IsChecked = true;
                else if (syncDirection == DAVSyncConstant.SyncDirection.Merge)
                    SDMerge.IsChecked = true;
            }
            catch (Exception ex)
            {
                DataAccess.WebExceptionHandel.AddToLogFile(ex, "UserSetting   / get sync direction data");
            }

            try
            {
                string checkSyncEveryMinutes = DataAccess.UserSettings.GetSetting("CheckSyncEveryMinutes").Trim();
                // An empty setting becomes 30. int.Parse accepts only a whole number, so a stored
                // value such as "15.5" throws and is logged, and the slider keeps its XAML value.
                SLCheckSyncEvery.Value = int.Parse(checkSyncEveryMinutes == "" ? "30" : checkSyncEveryMinutes);
            }
            catch (Exception ex)
            {
                DataAccess.WebExceptionHandel.AddToLogFile(ex, "UserSetting   / get sync direction data");
            }
        }
        private void BTNSelectOfflineRoot_Click(object sender, RoutedEventArgs e)
        {
            using (System.Windows.Forms.FolderBrowserDialog dialog = new System.Windows.Forms.FolderBrowserDialog())
            {
                // Cancelling the dialog, or choosing a blank path, leaves the previous text
                // unchanged.
                if (dialog.ShowDialog() == System.Windows.Forms.DialogResult.OK && !string.IsNullOrWhiteSpace(dialog.SelectedPath))
                {
                    this.TXSelectOfflineRoot.Text = dialog.SelectedPath;
                }
            }
        }

        public bool IsPath(string path)
        {
            try
            {
                return Directory.Exists(path);
            }
            catch
            {
                return false;
            }
        }



        private void BTNSaveSettings_Click(object sender, RoutedEventArgs e)
        {

            try
            {
                // Both the drive and the offline root must be chosen before anything is written;
                // the window stays open for the choice.
                if (COMDrives.SelectedValue == null)
                {
                    MessageBox.Show("Select Virtual drive.","RenraRio");
                    COMDrives.IsDropDownOpen = true;
                    return;
                }
                if (TXSelectOfflineRoot.Text.Trim() == "")
                {
                    MessageBox.Show("Selected Root is not a path.", "RenraRio");
                    return;
                }
                // The drive's display text is taken as a letter, so a choice shown as "E" is
                // stored as "E:\". Substring(0,1) later turns that back into "E" for mapping.
                DataAccess.UserSettings.SetSetting("VirtualDriveRoot", COMDrives.Text + @":\");
                DataAccess.UserSettings.SetSetting("OfflineFolderRoot", TXSelectOfflineRoot.Text);
                DataAccess.UserSettings.SetSetting("CHActivatePersonalAssistant", CHActivatePersonalAssistant.IsChecked.ToString());

                if (SDUpload.IsChecked == true)
                    DataAccess.UserSettings.SetSetting("SyncDirection", ((int)DAVSyncConstant.SyncDirection.Upload).ToString());
                else if (SDDownload.IsChecked == true)
                    DataAccess.UserSettings.SetSetting("SyncDirection", ((int)DAVSyncConstant.SyncDirection.Download).ToString());
                else if (SDMerge.IsChecked == true)
                    DataAccess.UserSettings.SetSetting("SyncDirection", ((int)DAVSyncConstant.SyncDirection.Merge).ToString());
                DataAccess.UserSettings.SetSetting("CheckSyncEveryMinutes", SLCheckSyncEvery.Value.ToString());

                // The roots are read back from the stored settings, so SyncPaths matches exactly
                // what was saved.
                SyncPaths.VirtualDriveRoot = DataAccess.UserSettings.GetSetting("VirtualDriveRoot");
                SyncPaths.OfflineFolderRoot = DataAccess.UserSettings.GetSetting("OfflineFolderRoot");
                // The watcher then replaces the running one, on the new offline folder.
                SystemWatcher.StartWatch();

                MessageBox.Show("Saved", "RenraRio");
                // The window closes before the shell and drive work starts, so a failure there
                // never changes the dialog result and is only logged.
                DialogResult = true;
                Close();

                try
                {
                    // Both shell folders are removed first, so the entries that are created again
                    // point at the new roots and not the old ones.
                    Helper.ShellCreater.fnRemoveShellFolder(SyncPaths.OfflineFolderRootShellGUID);
                    Helper.ShellCreater.fnRemoveShellFolder(SyncPaths.VirtualDriveRootShellGUID);
                    Helper.ShellCreater.fnCreateShellFolder(SyncPaths.OfflineFolderRootShellGUID, "RenraRio Local Root", SyncPaths.OfflineFolderRoot, AppDomain.CurrentDomain.BaseDirectory + @"\Resources\ShellSyncedRoot.ico");
                    // The online-cloud entry is created only when mapping the drive letter
                    // succeeds. Otherwise its entry stays removed.
                    if (DataAccess.VirtualDrive.MapDrive(SyncPaths.VirtualDriveRoot.Substring(0,1)))
                        Helper.ShellCreater.fnCreateShellFolder(SyncPaths.VirtualDriveRootShellGUID, "RenraRio Online Cloud", SyncPaths.VirtualDriveRoot, AppDomain.CurrentDomain.BaseDirectory + @"\Resources\ShellVirtualDrive.ico");
                    else
                        Helper.ShellCreater.fnRemoveShellFolder(SyncPaths.VirtualDriveRootShellGUID);
                }
                catch (Exception ex)
                {
                    DataAccess.WebExceptionHandel.AddToLogFile(ex, "save user setting func  / create virtual drive");
                }
            }
            catch (Exception ex)
            {
                DialogResult = false;
                DataAccess.WebExceptionHandel.AddToLogFile(ex, "save user setting func  / create virtual drive");
            }
        }



        private void SLCheckSyncEvery_ValueChanged(object sender, RoutedPropertyChangedEventArgs<double> e)
        {
            try
            {
                // With the slider at 30, for example, the label reads "Check sync every :( 30
                // minutes)".
                LACheckSyncEvry.Content = string.Format("Check sync every :( {0} minutes)", SLCheckSyncEvery.Value);
            }
            catch (Exception ex)
            {
                DataAccess.WebExceptionHandel.AddToLogFile(ex, "SLCheckSyncEvery_ValueChanged event");
            }
        }
    }
}
