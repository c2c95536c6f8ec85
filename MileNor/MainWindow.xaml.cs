/*
 * Main window of the tray client. It sits at the bottom-right of the work area and registers
 * itself as the shared instance that ViewNavigation hands out. Closing or minimizing only hides it
 * and shows the tray balloon, and the Exit button is what shuts the application down. Its buttons
 * open the settings and contact dialogs, the cloud site, the offline folder, the virtual drive and
 * the task manager view. The sync button starts scheduled sync once credentials and both sync
 * roots are present.
 */
using Microsoft.AspNetCore.SignalR.Client;
using System;
using System.ComponentModel;
using System.IO;
using System.Media;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;
using System.Windows.Interop;
using MileNor.Constants;
using MileNor.DataAccess;
using MileNor.SyncEngin;
using MileNor.Views.SyncEngin;
using MileNor.Views.UserSettingPackage;
using MileNor.Views.RenraRio;

namespace MileNor
{
    /// <summary>
    /// Interaction logic for MainWindow.xaml
    /// </summary>
    public partial class MainWindow : Window
    {

        private HwndSource hwndSource;

        public MainWindow()
        {
            InitializeComponent();
            // The right edge sits 100 pixels inside the work area and the bottom sits on its
            // bottom edge, e.g. a 1920x1040 work area and a 400x600 window give Left 1420 and Top
            // 440.
            this.Left = System.Windows.SystemParameters.WorkArea.Width - this.Width - 100;
            this.Top = System.Windows.SystemParameters.WorkArea.Height - this.Height;

            // Registering here makes a window created from XAML the shared instance, so the lazy
            // getter below does not build a second one.
            MainWindow.SingleInstance = this;

        }
        private void Window_Loaded(object sender, RoutedEventArgs e)
        {



        }
        public static MainWindow SingleInstance_;

        /// <summary>
        /// On first read, the getter creates a MainWindow when none has been registered; since the
        /// constructor also assigns itself, both routes end with one shared reference.
        /// </summary>
        public static MainWindow SingleInstance
        {
            get
            {
                if (MainWindow.SingleInstance_ == null)
                {
                    MainWindow.SingleInstance_ = new MainWindow();

                }
                return MainWindow.SingleInstance_;
            }
            set
            {
                MainWindow.SingleInstance_ = value;
            }
        }




        /// <summary>
        /// Cancelling the close keeps the process and its tray icon alive; the window is hidden
        /// instead, and the balloon is shown for 1000 ms.
        /// </summary>
        private void Window_Closing(object sender, System.ComponentModel.CancelEventArgs e)
        {
            e.Cancel = true;

            ViewNavigation.MainWindow.Hide();
            App.notify.ShowBalloonTip(1000);
            System.Media.SystemSounds.Exclamation.Play();


        }

        /// <summary>
        /// The only handler in this window that ends the application.
        /// </summary>
        private void BTNExit_Click(object sender, RoutedEventArgs e)
        {
            System.Windows.Application.Current.Shutdown();
        }

        private void BTNMinimize_Click(object sender, RoutedEventArgs e)
        {
            ViewNavigation.MainWindow.Hide();
            App.notify.ShowBalloonTip(1000);
            System.Media.SystemSounds.Exclamation.Play();


        }

        /// <summary>
        /// Toggles the More popup; PopUPMore_MouseLeave closes it again when the pointer leaves.
        /// </summary>
        private void BTNMore_Click(object sender, RoutedEventArgs e)
        {
            if (PopUPMore.IsOpen == true)
            {
                PopUPMore.IsOpen = false;
            }
            else
                PopUPMore.IsOpen = true;
        }

        private void PopUPMore_MouseLeave(object sender, System.Windows.Input.MouseEventArgs e)
        {
            PopUPMore.IsOpen = false;

        }

        private void GoToRenraRioSite_Click(object sender, RoutedEventArgs e)
        {
            System.Diagnostics.Process.Start("https://www.renrario.example/");
        }


        private async void BTNGoOnlineCloud_Click(object sender, RoutedEventArgs e)
        {
            // Opens the configured CloudUrl setting with the system's default handler.
            System.Diagnostics.Process.Start(Properties.Settings.Default.CloudUrl);

        }




        private void BTNSettings_Click(object sender, RoutedEventArgs e)
        {
            UserSetting userSettingWindow = new UserSetting();

            userSettingWindow.ShowDialog();
        }

        private async void BTNOpenOfflineFolder_Click(object sender, RoutedEventArgs e)
        {

            try
            {
                // A blank root means the folder is not configured yet; a null one makes Trim
                // throw, and the empty catch below swallows that, so the click then does nothing.
                if (UserSettings.GetSetting("OfflineFolderRoot").Trim() == "")
                {
                    System.Windows.MessageBox.Show("Go to setting and define the path .", "RenraRio");
                    return;
                }

                if (Directory.Exists(UserSettings.GetSetting("OfflineFolderRoot").Trim()))
                {

                    // Explorer receives the trimmed value that was tested.
                    System.Diagnostics.Process.Start("explorer.exe", UserSettings.GetSetting("OfflineFolderRoot").Trim());
                }
                else
                {
                    // The saved folder is missing from disk, so the user is told instead of
                    // Explorer being started.
                    System.Windows.MessageBox.Show("this path " + UserSettings.GetSetting("OfflineFolderRoot").Trim() + " nolonger exist", "RenraRio");
                }
            }
            catch (Exception)
            {


            }
        }

        private void BTNOpenVirtualDrive_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                // Same blank and null handling as the offline folder, applied to the virtual drive
                // root.
                if (UserSettings.GetSetting("VirtualDriveRoot").Trim() == "")
                {
                    System.Windows.MessageBox.Show("Go to setting and define the path .", "RenraRio");
                    return;
                }
                else
                {
                    if (Directory.Exists(UserSettings.GetSetting("VirtualDriveRoot").Trim()))
                    {
                        // Explorer is opened only when WebRequestClient.CheckNet reports a
                        // connection; otherwise the user is asked to check it.
                        if (WebRequestClient.CheckNet())
                        {
                            System.Diagnostics.Process.Start("explorer.exe", UserSettings.GetSetting("VirtualDriveRoot"));
                        }
                        else
                        {
                            System.Windows.MessageBox.Show("Check your Internet connection.", "RenraRio");

                        }

                    }
                    else
                    {
                        System.Windows.MessageBox.Show("this path " + UserSettings.GetSetting("VirtualDriveRoot").Trim() + " nolonger exist", "RenraRio");
                    }

                }
            }
            catch (Exception)
            {


            }
        }

        private async void BTNStartSYNC_Click(object sender, RoutedEventArgs e)
        {
            try
            {

                // Credentials are checked first; when either is blank, the face's content is
                // switched to the login page on its dispatcher and the method stops.
                if (UserSessionINFO.UserName.Trim() == "" || UserSessionINFO.UserPassWord.Trim() == "")
                {

                    ViewNavigation.AssistantFace.Dispatcher.Invoke(new Action(() =>
                    {

                        ViewNavigation.MainContentNavigation(ViewNavigation.LoginPage);

                    }));

                    return;
                }
                else
                {

                    // Both sync roots must also be set; otherwise the settings dialog opens
                    // modally and the method returns, so sync starts only on a later click.
                    if (SyncPaths.OfflineFolderRoot.Trim() == "" || SyncPaths.VirtualDriveRoot.Trim() == "")
                    {
                        System.Windows.MessageBox.Show("Create settings", "RenraRio");

                        UserSetting userSettingWindow = new UserSetting();

                        userSettingWindow.ShowDialog();
                        return;
                    }

                    // Awaited so that exceptions from starting the schedule reach the catch below
                    // and are logged.
                    await DAVSyncEngin.SyncScheduleStart();






                }
            }
            catch (Exception ex)
            {
                WebExceptionHandel.AddToLogFile(ex, "BTNStartSYNC_Click() event");
            }


        }

        private void BTNTaskManager_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                // Shows the shared task manager view instance; failures are logged.
                ViewNavigation.SyncEnginTaskManagerView.Show();
            }
            catch (Exception ex)
            {
                WebExceptionHandel.AddToLogFile(ex, "BTNTaskManager_Click event");
            }


        }
        ContactUS contact;
        /// <summary>
        /// A new contact dialog is created on each click and shown modally.
        /// </summary>
        private void BTNContactUS_Click(object sender, RoutedEventArgs e)
        {

            contact = new ContactUS();
            contact.ShowDialog();
        }
    }
}
