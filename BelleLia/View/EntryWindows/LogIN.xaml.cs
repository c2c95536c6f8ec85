/*
 * A login view that prefills the saved user name and decrypted password. Enter in the name box
 * moves focus to the password box, and Enter there or the button starts a login. A login first
 * rejects blank fields, then asks the server. On success it hides the entry window and opens a new
 * main window with the account view and quota.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace BelleLia.View.EntryWindows
{
    /// <summary>
    /// Interaction logic for LogIN.xaml
    /// </summary>
    public partial class LogIN : UserControl
    {
        DataAccess.UserSettings userSettings = new DataAccess.UserSettings();
        
        public LogIN()
        {
            InitializeComponent();

             TXUserName.Text = userSettings.GetSetting("UserName");
            // A null from Decrypt becomes an empty password, so the box starts empty when nothing
            // usable is stored.
            TXPassword.Password = Helper.CryptographyHelper.Decrypt(userSettings.GetSetting("UserPassword")) ?? "";

        }

        private void UserControlLoaded(object sender, RoutedEventArgs e)
        {
            // Selecting the prefilled name lets typing replace it at once.
            TXUserName.SelectAll();
            TXUserName.Focus();
        }

        private void TXUserName_KeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Return && TXUserName.Text.Trim() != null)
            {
                TXPassword.Focus();
            }
        }

        private void TXPassword_KeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Return && TXPassword.Password.Trim() != null)
            {
                LogINAction();
            }
        }

        private void BTNLogin_Click(object sender, RoutedEventArgs e)
        {
            LogINAction();
        }

        private void LogINAction()
        {
            try
            {
                // The blank checks trim the text, but the server call receives the name and
                // password exactly as typed.
                if (TXUserName.Text.Trim() == "")
                {
                    MessageBox.Show("Enter User name", "RenraRio");
                    TXUserName.Focus();
                }
                else if (TXPassword.Password.Trim() == "")
                {
                    MessageBox.Show("Enter Password", "RenraRio");
                    TXPassword.Focus();
                }
                else if (DataAccess.WebRequestClient.IsUserLogIN(TXUserName.Text, TXPassword.Password).Result)
                {
                    // The login result is read with .Result, so this method waits here for the
                    // server's answer.
                    ViewNavigation.GetMainEntryWIN.Hide();
                    // Unlike the automatic login paths, a new MainWindow is created and stored in
                    // ViewNavigation before it is shown.
                    ViewNavigation.GetMainWindow = new MainWindow();
                    ViewNavigation.GetMainWindow.Show();
                    ViewNavigation.MainWindowNavigate(new UserAccount.UserAccountMainView());
                    Helper.UnitSizeConverter.UpdateQuotaUIDisplay(Constants.UserSessionINFO.UserINFO.Data.Quota);
                }

            }
            catch (Exception Ex)
            {
                // Any exception, including one from the server call, is logged with the method
                // name and shown as a connection failure.
                DataAccess.WebExceptionHandel.AddToLogFile(Ex, "LogINAction() func ");
                MessageBox.Show("failed to login Check your Internet connection and try again", "RenraRio");
            }
        }

      
    }
}
