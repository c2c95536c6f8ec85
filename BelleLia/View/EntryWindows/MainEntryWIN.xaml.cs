/*
 * The start-up window that holds the entry views and runs the first server check. Start shows the
 * kept CheckServerState view and waits one second off the UI thread. It then asks for the server
 * status and takes the same branches as that view's Try again button. The outcome is an automatic
 * login with saved credentials, the login view, or a red failure message with Try again on the
 * status view. The window is a lazily created single instance and can be dragged with the left
 * mouse button. Skip closes it and clears the reference held by ViewNavigation.
 */
using System;
using System.Threading.Tasks;
using System.Windows;

using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Documents;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Animation;


namespace BelleLia.View.EntryWindows
{
    /// <summary>
    /// Interaction logic for MainEntryWIN.xaml
    /// </summary>
    public partial class MainEntryWIN : Window
    {
        /// <summary>
        /// Public backing field, so other code can set or clear it without going through the
        /// getter.
        /// </summary>
        public static MainEntryWIN SingleInstance_;
        public static MainEntryWIN SingleInstance {
            get
            {
                // The first read creates the window; later reads return that same object until the
                // field is set back to null.
                if (SingleInstance_ == null)
                {
                    SingleInstance_ = new MainEntryWIN();
                }
                return SingleInstance_;
            }
            set { SingleInstance_ = value;}
        }

        DataAccess.UserSettings userSettings = new DataAccess.UserSettings();
        /// <summary>
        /// A single status view is kept so that Start can change its label and button after
        /// navigating to it.
        /// </summary>
        CheckServerState checkServerState = new CheckServerState();
        DataAccess.WebRequestClient wr =new DataAccess.WebRequestClient();
            
        public MainEntryWIN()
        {
            InitializeComponent();
           
        }
        /// <summary>
        /// Closes the entry window and clears the shared reference.
        /// </summary>
        private void BTNSkip_Click(object sender, RoutedEventArgs e)
        {
           
                ViewNavigation.GetMainEntryWIN.Close();
                ViewNavigation.GetMainEntryWIN = null;
         
        }

        /// <summary>
        /// UI work below goes through Dispatcher.Invoke, so it reaches the window's thread even
        /// when the code after an await runs on another thread.
        /// </summary>
        public async void Start()
        {
            
            try
            {

                this.Dispatcher.Invoke(() =>
                {
                    // The status view is shown first so the user sees the checking message while
                    // the request is made.
                    ViewNavigation.MainEntryWindowNavigate(checkServerState);
                });
              

                Models.ServerStatus serverStatus = await Task.Run(() =>
                {
                    // This pause is one second, shorter than the four seconds used by the Try
                    // again button.
                    System.Threading.Thread.Sleep(1000);
                    return DataAccess.WebRequestClient.GETServerStatue();
                });


               
                if (serverStatus != null)
                {
                   
                    // Same rule as the retry path: both saved values must be non-blank after
                    // trimming, or the login view is shown.
                    if (userSettings.GetSetting("UserName").Trim() != "" && userSettings.GetSetting("UserPassword").Trim() != "")
                    {



                        this.Dispatcher.Invoke(() =>
                        {
                            // The label belongs to the kept status view, so it can be changed
                            // directly while it is on screen.
                            checkServerState.CheckingServerState.Content = "LogIN ....";
                        });

                        //User Is Logged IN
                        if (await Task.Run(() => DataAccess.WebRequestClient.IsUserLogIN(userSettings.GetSetting("UserName").Trim(), Helper.CryptographyHelper.Decrypt(userSettings.GetSetting("UserPassword")) ?? "")))
                        {

                            // On success the main window already held by ViewNavigation is shown,
                            // not a new one as after a manual login.
                            this.Dispatcher.Invoke(() =>
                            {
                               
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
                                // A rejected automatic login shows the login view with the saved
                                // credentials prefilled.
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

                    // No status from the server: the status view turns its label red and shows Try
                    // again, so the user can rerun the check from there.
                    this.Dispatcher.Invoke(() =>
                    {
                        //Check Server State Failed
                        checkServerState.CheckingServerState.Content = "Connection to server is failed , try again";
                        checkServerState.CheckingServerState.Foreground =Brushes.Red;
                        checkServerState.BTNTryAgain.Visibility = Visibility.Visible;
                    });
                }
            }
            catch (Exception Ex)
            {
                // Failures are logged, and the status view offers Try again.
                DataAccess.WebExceptionHandel.AddToLogFile(Ex, "Start() func ");
                // The exception path sets the message and shows Try again but leaves the label's
                // color as it was.
                this.Dispatcher.Invoke(() => { checkServerState.CheckingServerState.Content = "Connection to server is failed , try again"; checkServerState.BTNTryAgain.Visibility = Visibility.Visible; });
            }
        }
       

        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
           


        }

        private void Window_MouseDown(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
                        // DragMove needs the left button held down, so presses of other buttons
                        // are ignored.
                        if (e.ChangedButton == System.Windows.Input.MouseButton.Left)
                {
                        DragMove();
                        }
                
        }

        

     

      
        }
    }
