/*
 * Runs the add-in's main window as a shared instance that lives in the system tray. Closing or
 * minimizing hides it and shows a balloon tip, and double-clicking the tray icon brings it back.
 * Each new MainWindow registers itself through ViewNavigation.GetMainWindow and disposes the tray
 * icon of the window it replaces. Buttons swap user controls into MainContent via ViewNavigation,
 * and SwitchUser clears the saved credentials and the session before reopening the entry window.
 */
using Microsoft.Win32;
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using BelleLia.Models;
using BelleLia.View.Navigation;
using BelleLia.DataAccess;
using System.Windows.Forms;
using BelleLia.Constants;

namespace BelleLia.View
{
    public partial class MainWindow : Window
    {

        UserSettings userSettings = new UserSettings();
        /// <summary>
        /// This is the backing field for SingleInstance. The constructor also writes it through
        /// ViewNavigation, so right after any construction it refers to the newest window.
        /// </summary>
        public static MainWindow SingleInstance_;

        /// <summary>
        /// This tray icon belongs to this instance and stays visible while the window is hidden,
        /// which is how a hidden window is reopened.
        /// </summary>
        NotifyIcon notify = new NotifyIcon();

        public MainWindow()
        {
            InitializeComponent();
            // The window this one replaces takes its tray icon away.
            SingleInstance_?.notify.Dispose();
            // Registering here makes any new MainWindow the shared one, even when it is created
            // outside SingleInstance.
            ViewNavigation.GetMainWindow = this;
            notify.DoubleClick += new EventHandler(this.Notify_Click);
            notify.Icon = System.Drawing.Icon.FromHandle(Properties.Resources.RenraRioIcon.GetHicon());
            notify.BalloonTipText = "We are always here for you";
            notify.BalloonTipTitle = "RenraRio";
            notify.Text = "RenraRio";
            notify.Visible = true;
        }

        public static MainWindow SingleInstance
        {
            get
            {
                // The first read builds the window, and its constructor already assigns
                // SingleInstance_, so the assignment here stores the same object again.
                if (SingleInstance_ == null)
                {
                    SingleInstance_ = new MainWindow();
                }
                return SingleInstance_;
            }

            set { SingleInstance_ = value; }
        }

        private void Window_MouseDown(object sender, MouseButtonEventArgs e)
        {
            // DragMove throws if the left button is not pressed, so only a left-button press
            // starts moving the window.
            if (e.ChangedButton == MouseButton.Left)
                this.DragMove();
        }

        private async void LoadedAsync(object sender, RoutedEventArgs e)
        {
            try
            {
                // The await resumes on the WPF dispatcher thread, so Source is set directly; a
                // failure is only logged and the previous image stays.
                UserProfileImage.Source = await WebRequestClient.GetUserImageAsync(100);
            }
            catch (Exception ex)
            {
                WebExceptionHandel.AddToLogFile(ex, "MainWindow LoadedAsync() event ");
            }
        }

        private void Window_Closing(object sender, System.ComponentModel.CancelEventArgs e)
        {
            // Cancelling keeps the window object alive so it can be shown again from the tray. The
            // 1000 passed to ShowBalloonTip below is the balloon's timeout in milliseconds.
            e.Cancel = true;
            this.Hide();
            notify.ShowBalloonTip(1000);
            System.Media.SystemSounds.Exclamation.Play();
        }

        private void BTNMaximize_Click(object sender, RoutedEventArgs e)
        {
            WindowState = WindowState.Maximized;
        }

        private void BTNMinimize_Click(object sender, RoutedEventArgs e)
        {
            this.Hide();
            notify.ShowBalloonTip(1000);
            System.Media.SystemSounds.Exclamation.Play();
        }

        private void Notify_Click(object sender, EventArgs e)
        {
            this.Show();
            System.Media.SystemSounds.Exclamation.Play();
        }

        /// <summary>
        /// One navigation control is kept for the window's life, so returning to the file view
        /// reuses it rather than building a new one.
        /// </summary>
        public MainPathNavigationUS mpnus = new MainPathNavigationUS();
        private void BTNGoMainPathNavigationUS_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                // The control is placed in MainContent before its resources load, so it is already
                // on screen whether loading succeeds or throws.
                ViewNavigation.MainWindowNavigate(mpnus);
                mpnus.LoadResources(Properties.Settings.Default.CloudUrl + "/remote.php/webdav", "Root");
            }
            catch (Exception ex)
            {

                WebExceptionHandel.AddToLogFile(ex, "BTNGoMainPathNavigationUS_Click() func ");
                System.Windows.MessageBox.Show("try again", "RenraRio");
            }
        }

        private void BTNGOUserAccountMainView_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                ViewNavigation.MainWindowNavigate(new UserAccount.UserAccountMainView());
            }
            catch (Exception ex)
            {

                WebExceptionHandel.AddToLogFile(ex, "BTNGOUserAccountMainView_Click() event ");
                System.Windows.MessageBox.Show("try again", "RenraRio");
            }
        }
        private void BTNSwitchUser_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                SwitchUser();
            }
            catch (Exception ex)
            {

                WebExceptionHandel.AddToLogFile(ex, "BTNSwitchUser_Click() event ");
                System.Windows.MessageBox.Show("try again", "RenraRio");
            }
        }

        /// <summary>
        /// Also the ribbon's Switch user, on the shared main window.
        /// </summary>
        internal void SwitchUser()
        {
            // The new MainWindow is built after this one is told to close, and its constructor
            // disposes this window's tray icon and replaces the shared instance. Credentials are
            // then overwritten with empty strings and the session cleared, so the entry window
            // starts signed out.
            this.Close();
            ViewNavigation.GetMainWindow = new MainWindow();
            userSettings.SetSetting("UserName", "");
            userSettings.SetSetting("UserPassword", "");
            UserSessionINFO.UserINFO = null;
            ViewNavigation.GetMainEntryWIN.Show();
            ViewNavigation.GetMainEntryWIN.Start();
        }

    }
}
