/*
 * A status view that tells the user it is checking the server and offers a Try again button for a
 * new check. A click hides the button and shows green "Checking" text. It then waits four seconds
 * off the UI thread and asks the server for its status. If the server answers and a user name and
 * password are saved, it logs in with them. On success it hides the entry window and shows the
 * main window with the account view and quota; otherwise it shows the login view. MainEntryWIN
 * also writes to this view's label and button during its own start-up check.
 */
using System;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;

namespace BelleLia.View.EntryWindows
{
    /// <summary>
    /// Interaction logic for CheckServerState.xaml
    /// </summary>
    public partial class CheckServerState : UserControl
    {
        /// <summary>
        /// Read on each attempt for the saved user name and the stored password, which is kept
        /// encrypted.
        /// </summary>
        DataAccess.UserSettings userSettings=new DataAccess.UserSettings();
        

        public CheckServerState()
        {
            InitializeComponent();
           
        }

        private void UserControl_Loaded(object sender, RoutedEventArgs e)
        {
         
        }

        private async void BTNTryAgain_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                CheckingServerState.Content = "Checking server state";
                CheckingServerState.Foreground=System.Windows.Media.Brushes.Green;
                BTNTryAgain.Visibility = Visibility.Hidden;


                // Task.Run keeps the pause and the server call off the UI thread, so the window
                // stays responsive. The 4000 ms sleep keeps the checking text on screen for at
                // least four seconds before any result.
                Models.ServerStatus serverStatus = await Task.Run(() =>
                {
                  
                    
                    System.Threading.Thread.Sleep(4000);
                    return DataAccess.WebRequestClient.GETServerStatue();
                   
                });


                if (serverStatus != null)
                {
                 
                    // Both saved values must be non-blank after trimming; if either is blank, the
                    // login view is shown instead of an automatic login.
                    if (userSettings.GetSetting("UserName").Trim() != "" && userSettings.GetSetting("UserPassword").Trim() != "")
                    {

                      

                        // The saved password is decrypted just before the login call, and a null
                        // from Decrypt becomes an empty string.
                        this.Dispatcher.Invoke(() =>
                        {
                            CheckingServerState.Content = "LogIN ....";
                        });

                        //User Is Logged IN
                        if (await Task.Run(() => DataAccess.WebRequestClient.IsUserLogIN(userSettings.GetSetting("UserName").Trim(), Helper.CryptographyHelper.Decrypt(userSettings.GetSetting("UserPassword")) ?? "")))
                        {

                            this.Dispatcher.Invoke(() =>
                            {
                                // On success the entry window is only hidden, not closed, and the
                                // main window already held by ViewNavigation is shown. Then the
                                // quota display is refreshed from the current session info.
                                ViewNavigation.GetMainEntryWIN.Hide();
                                ViewNavigation.GetMainWindow.Show();
                                Helper.UnitSizeConverter.UpdateQuotaUIDisplay(Constants.UserSessionINFO.UserINFO.Data.Quota);

                                ViewNavigation.MainWindowNavigate(new UserAccount.UserAccountMainView());
                            });

                        }
                        else
                        {
                            this.Dispatcher.Invoke(() =>
                            {
                                // A rejected automatic login falls back to the login view, whose
                                // constructor prefills the saved credentials.
                                ViewNavigation.MainEntryWindowNavigate(new LogIN());
                            });

                        }
                    }
                    else
                    {
                        this.Dispatcher.Invoke(() =>
                        {
                            //User  Not Logged IN ...remember old login
                            ViewNavigation.MainEntryWindowNavigate(new LogIN());
                        });

                    }

                }
                else {
                   
                    // A null status means no usable answer came back. The label turns red and Try
                    // again returns, so the user can repeat the whole check.
                    this.Dispatcher.Invoke(() =>
                    {
                        //Check Server State Failed
                        CheckingServerState.Content = "Connection to server is failed , try again";
                        CheckingServerState.Foreground = System.Windows.Media.Brushes.Red;
                        BTNTryAgain.Visibility = Visibility.Visible;
                    });
                }


            }
            catch (Exception Ex)
            {
               
                // Any failure is logged and reported by message box, and Try again is shown.
                DataAccess.WebExceptionHandel.AddToLogFile(Ex, "BTNTryAgain_Click() func ");
                // The button is made visible here too because it was hidden at the start of the
                // attempt.
                MessageBox.Show("Connection to server is failed , try again", "RenraRio");
                BTNTryAgain.Visibility = Visibility.Visible;
               
            }
        }
    }
}
