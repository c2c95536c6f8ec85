/*
 * A login page that fills in the stored user name and the decrypted stored password. Enter moves
 * focus from the name box to the password box, and Enter in the password box signs in. Signing in
 * checks that both fields are non-blank and stores the trimmed name and the encrypted password. It
 * then blanks the virtual-drive and offline-folder roots, deletes every sync history row and
 * starts the web session on a background task. Any failure is logged and reported with a message
 * box.
 */
using System;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace MileNor.Views.UserAccount
{
    /// <summary>
    /// Interaction logic for LoginPage.xaml
    /// </summary>
    public partial class LoginPage : Page
    {
        public static LoginPage SingleInstance_ = null;

        public LoginPage()
        {
            InitializeComponent();
            TXUserName.Text = DataAccess.UserSettings.GetSetting("UserName");
            TXPassword.Password = BelleLia.Helper.CryptographyHelper.Decrypt(DataAccess.UserSettings.GetSetting("UserPassword"));
        }

        public static LoginPage SingleInstance
        {
            get 
            {
                if (SingleInstance_ == null)
                    SingleInstance_ = new LoginPage();
                return SingleInstance_; 
            }
            set { SingleInstance_ = value; }
        }

        private void Page_Loaded(object sender, RoutedEventArgs e)
        {
            // Selecting the remembered name lets the user overwrite it by typing.
            TXUserName.SelectAll();
            TXUserName.Focus();
        }

        private void TXUserName_KeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Enter)
            {
                // A blank or whitespace-only name keeps the focus in the name box.
                if (TXUserName.Text.Trim() != "")
                    TXPassword.Focus();
            }
        }

        private void TXPassword_KeyDown(object sender, KeyEventArgs e)
        {
            // Enter signs in, as the Login button does.
            if (e.Key == Key.Enter)
                BTNLogin_Click(sender, e);
        }

        private async void BTNLogin_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                DataAccess.UserSettings.CheckSettings();
                if (TXUserName.Text.Trim() == "")
                {
                    MessageBox.Show("Enter User name","RenraRio");
                    return;
                }
                if (TXPassword.Password.Trim() == "")
                {
                    MessageBox.Show("Enter password", "RenraRio");
                    return;
                }

                DataAccess.UserSettings.SetSetting("UserName", TXUserName.Text.Trim());
                // The password is trimmed before it is encrypted, so leading or trailing spaces
                // are never stored.
                DataAccess.UserSettings.SetSetting("UserPassword", BelleLia.Helper.CryptographyHelper.Encrypt(TXPassword.Password.Trim()));
                // Both roots are blanked, so the settings window opens with an empty offline root
                // and refuses to save until a drive and a folder are chosen again.
                DataAccess.UserSettings.SetSetting("VirtualDriveRoot", "");
                DataAccess.UserSettings.SetSetting("OfflineFolderRoot", "");

                using (DB.SyncDBContext db = new DB.SyncDBContext())
                {
                    // Loading every row and removing it empties the SyncHistory table when
                    // SaveChanges runs. The settings above are already written even if a later
                    // step fails.
                    db.SyncHistory.RemoveRange(db.SyncHistory.ToList());
                    db.SaveChanges();
                }
                // StartSession runs off the UI thread, so the page stays responsive while the
                // session starts.
                await Task.Factory.StartNew(()=>DataAccess.WebRequestClient.StartSession());
              
            }
            catch(Exception ex)
            {
                DataAccess.WebExceptionHandel.AddToLogFile(ex, "BTNLogin_Click() event");
                MessageBox.Show("Login failed, try again.", "RenraRio");
            }
        }

    }
}
