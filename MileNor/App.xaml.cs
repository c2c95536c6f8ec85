/*
 * Starts the tray-resident sync client and uses a named mutex to keep only one running copy. The
 * first copy, launched without arguments, registers an Explorer context-menu entry, a logon Run
 * entry and a desktop shortcut. It then shows the tray icon and the main window with the assistant
 * face, loads user settings, empties the sync history table and starts the web session on a worker
 * thread. A later copy started with arguments, as the context-menu command does, treats them as a
 * file path, copies that file into the configured offline folder and exits. Network availability
 * changes recolor the assistant face border and announce the state by speech, and when online they
 * also start the file-notification connection.
 */
using System;
using System.Linq;
using System.Media;
using System.Net.NetworkInformation;
using System.Reflection;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Media;
using MileNor.AssistantEngin;
using MileNor.Constants;
using MileNor.DataAccess;
using MileNor.DB;

namespace MileNor
{
    public partial class App : Application
    {

        /// <summary>
        /// Shared tray icon; MainWindow shows its balloon whenever the window is hidden, and
        /// CreateNotify fills in the icon, texts and double-click handler before that.
        /// </summary>
        public  static System.Windows.Forms.NotifyIcon notify = new System.Windows.Forms.NotifyIcon();

        
        /// <summary>
        /// Kept in a field so the owned mutex stays referenced for as long as the App object lives;
        /// the named mutex is what tells later launches that an instance is already running.
        /// </summary>
        Mutex myMutex;
        /// <summary>
        /// When raised, it logs the exception and marks it handled, so the dispatcher keeps running
        /// instead of ending the process.
        /// </summary>
        void Application_DispatcherUnhandledException(object sender, System.Windows.Threading.DispatcherUnhandledExceptionEventArgs e)
        {
            WebExceptionHandel.AddToLogFile(e.Exception, "Application_DispatcherUnhandledException() event");
            e.Handled = true;
        }
        protected override async void OnStartup(StartupEventArgs e)
        {
            base.OnStartup(e);
            bool IsapplicationNew;
            // initiallyOwned is true, and IsapplicationNew reports whether this call created the
            // mutex; false means another process already holds the name, so this process takes the
            // hand-off branch below.
            myMutex = new Mutex(true, "jksgf654df*ds6f54-sdg68465sg-sgf4sg65465465sfg465", out IsapplicationNew);
            if (IsapplicationNew)
            {
                // A first instance continues only when started with no arguments; one started with
                // a file path while no other copy runs exits at once without copying that file.
                if (e.Args.Length == 0)
                {
                    // The handler reaches ViewNavigation.AssistantFace, which CreateNotify places
                    // in the main window a few steps later.
                    NetworkChange.NetworkAvailabilityChanged += new NetworkAvailabilityChangedEventHandler(myNetworkAvailabilityChangeHandler); 

                    // Registry, shortcut and tray setup run on every first-instance start and
                    // rewrite the same entries each time.
                    AddContextMenu();
                    AddToStartUP();
                    CreateShortCut();
                    CreateNotify();

                    UserSettings.CheckSettings();
                    
                    // History rows are removed at each start, before the web session begins.
                    ClearDBHistory();

                    // StartSession runs on a thread-pool thread so the UI thread stays free;
                    // because OnStartup is async void, control returns to WPF at this await.
                    await Task.Factory.StartNew(() =>
                    {
                        WebRequestClient.StartSession();

                    });
                

                }
                else
                {
                    Application.Current.Shutdown();
                }

            }
            else
            {
                try
                {
                    if (e.Args.Length >= 1)
                    {
                        // Arguments are rejoined with single spaces so that a path split at spaces
                        // is rebuilt, e.g. ["C:\My", "Doc.txt"] becomes "C:\My Doc.txt"; any run
                        // of several spaces comes back as one.
                        string FilePath = String.Join(" ", e.Args);
                     

                        // Settings are loaded here because this process skipped the first-instance
                        // startup path.
                        UserSettings.CheckSettings();


                        // A null setting is coalesced to empty, so either null or empty skips the
                        // copy.
                        if ((UserSettings.GetSetting("OfflineFolderRoot") ?? "") != "")
                        {
                            // The destination is the offline root plus the source file name, e.g.
                            // root D:\Offline and C:\Docs\a.txt give D:\Offline\a.txt; File.Copy
                            // without overwrite throws if that name exists, and the catch below
                            // logs it.
                            System.IO.File.Copy(FilePath, UserSettings.GetSetting("OfflineFolderRoot") + "\\" + System.IO.Path.GetFileName(FilePath));

                        }
                    }



                }
                catch (Exception ex)
                {
                    WebExceptionHandel.AddToLogFile(ex, "OnStartup() func");

                }


                // Whether or not the copy succeeded, the second process exits here; nothing is
                // sent to the running instance.
                System.Windows.Application.Current.Shutdown();

            }
        }
        /// <summary>
        /// Shows the event arguments' text in a message box; unlike the handler above, it leaves
        /// Handled unset.
        /// </summary>
        void AppDispatcherUnhandledException(object sender, System.Windows.Threading.DispatcherUnhandledExceptionEventArgs e)
        {
            System.Windows.MessageBox.Show(e.ToString());
        }

        /// <summary>
        /// NetworkAvailabilityChanged can be raised off the UI thread, so every change to the
        /// assistant face goes through its Dispatcher.
        /// </summary>
        private async void myNetworkAvailabilityChangeHandler(object sender, NetworkAvailabilityEventArgs e)
        {
            if (e.IsAvailable == true)
            {
                // Dispatcher.Invoke blocks this handler until the UI thread has applied the opaque
                // green outline.
                ViewNavigation.AssistantFace.Dispatcher.Invoke(new Action(() =>
                {
                    ViewNavigation.AssistantFace.AssistantFaceOutLine.BorderBrush =
                               (Brush)new BrushConverter().ConvertFrom("#FF36EA36");



                }));

                // The notification connection is started on a worker thread and awaited, so the
                // spoken announcement comes after the connection attempt.
                await Task.Run(() =>
                {
                    try
                    {
                        // Connects only when both sync roots are non-blank; a null root makes Trim
                        // throw, and the catch logs it.
                        if (SyncPaths.OfflineFolderRoot.Trim() != ""
                           && SyncPaths.VirtualDriveRoot.Trim() != ""
                           ) { FileNotificationClient.StartConnection(); }
          
                    }
                    catch (Exception ex)
                    {
                        WebExceptionHandel.AddToLogFile(ex, "myNetworkAvailabilityChangeHandler event");
                   
                    }

                });

                // Sets a soft, medium-rate style; the voice is chosen by hints, and the shared
                // builder is passed through RestText, given the styled text, closed with EndStyle
                // and then spoken.
                System.Speech.Synthesis.PromptStyle promptStyle = new System.Speech.Synthesis.PromptStyle();
                promptStyle.Volume = System.Speech.Synthesis.PromptVolume.Soft;
                promptStyle.Rate = System.Speech.Synthesis.PromptRate.Medium;
                Speaker.speechSynthesizer.SelectVoiceByHints(System.Speech.Synthesis.VoiceGender.Female, System.Speech.Synthesis.VoiceAge.Child);
                Speaker.RestText(Speaker.GetBuilder);
                Speaker.AddText(Speaker.AddStyle(Speaker.GetBuilder,promptStyle), "Your Cloud is online now ").EndStyle();
                Speaker.Speak();

                

            }
            else
            {
                // Offline branch: an opaque red outline and the spoken notice, with no connection
                // work.
                ViewNavigation.AssistantFace.Dispatcher.Invoke(new Action(() =>
                {
                    ViewNavigation.AssistantFace.AssistantFaceOutLine.BorderBrush =
                                (Brush)new BrushConverter().ConvertFrom("#FFFF2D2D");



                }));
                System.Speech.Synthesis.PromptStyle promptStyle = new System.Speech.Synthesis.PromptStyle();
                promptStyle.Volume = System.Speech.Synthesis.PromptVolume.Soft;
                promptStyle.Rate = System.Speech.Synthesis.PromptRate.Medium;
                Speaker.speechSynthesizer.SelectVoiceByHints(System.Speech.Synthesis.VoiceGender.Female, System.Speech.Synthesis.VoiceAge.Child);
                Speaker.RestText(Speaker.GetBuilder);
                Speaker.AddText(Speaker.AddStyle(Speaker.GetBuilder,promptStyle), "Your Cloud is offline now ").EndStyle();
                Speaker.Speak();
            }
        }

        /// <summary>
        /// Creates per-user registry keys under Software\Classes\*\shell, which give Explorer a
        /// context-menu entry for every file type; errors are logged rather than thrown.
        /// </summary>
        private static void AddContextMenu()
        {
            try
            {
                Microsoft.Win32.RegistryKey Menu_Regisry;

                Menu_Regisry = Microsoft.Win32.Registry.CurrentUser.OpenSubKey("Software\\Classes\\*\\shell\\RenraRio", true);


                // OpenSubKey returns null when the key is absent, so the key is created and then
                // reopened writable before values are set.
                if (Menu_Regisry == null)
                {

                    Microsoft.Win32.Registry.CurrentUser.CreateSubKey("Software\\Classes\\*\\shell\\RenraRio");
                    Menu_Regisry = Microsoft.Win32.Registry.CurrentUser.OpenSubKey("Software\\Classes\\*\\shell\\RenraRio", true);
                }

                // The key's default value is the menu text, and the icon value points at the icon
                // file next to the executable.
                Menu_Regisry.SetValue("", "Send To RenraRio Cloud");
                Menu_Regisry.SetValue("icon", AppDomain.CurrentDomain.BaseDirectory + "Resources\\RenraRioIcon.ico");




                Microsoft.Win32.RegistryKey Menu_Regisry_Command;

                Menu_Regisry_Command =

                    Microsoft.Win32.Registry.CurrentUser.OpenSubKey(@"*\shell\RenraRio\command", true);


                // If the command key cannot be opened writable, it is created under
                // Software\Classes and reopened.
                if (Menu_Regisry_Command == null)
                {

                    Microsoft.Win32.Registry.CurrentUser.CreateSubKey("Software\\Classes\\*\\shell\\RenraRio\\command");
                    Menu_Regisry_Command = Microsoft.Win32.Registry.CurrentUser.OpenSubKey("Software\\Classes\\*\\shell\\RenraRio\\command", true);
                }


                // The command quotes the executable path and %1, so Explorer passes the clicked
                // file as one argument; that launch finds the mutex taken and copies the file in
                // OnStartup.
                Menu_Regisry_Command.SetValue("", "\"" + Assembly.GetExecutingAssembly().Location + "\" \"%1\" ");
            }
            catch (Exception ex)
            {
                WebExceptionHandel.AddToLogFile(ex, "AddContextMenu() func");
            }

        }

        /// <summary>
        /// Writes a per-user Run value so Windows starts the executable at logon; the path is
        /// quoted so that spaces survive, and it is rewritten at every start so it follows the
        /// executable's current location. A failure here propagates to OnStartup.
        /// </summary>
        private static void AddToStartUP()
        {

            using (Microsoft.Win32.RegistryKey key = Microsoft.Win32.Registry.CurrentUser.OpenSubKey(@"SOFTWARE\Microsoft\Windows\CurrentVersion\Run", true))
            {

                key.SetValue("MileNor", "\"" + Assembly.GetExecutingAssembly().Location + "\"");
            }

        }

        /// <summary>
        /// Creates or overwrites a desktop .lnk through the Windows Script Host COM object;
        /// failures are logged.
        /// </summary>
        private static void CreateShortCut()
        {
            try
            {
                string deskDir = Environment.GetFolderPath(Environment.SpecialFolder.Desktop);

                //create an object instance of Windows Script Host Shell
                IWshRuntimeLibrary.IWshShortcut MyShortcut;
                IWshRuntimeLibrary.WshShell wsh = new IWshRuntimeLibrary.WshShell();

                //Set the path to the shortcut file
                MyShortcut =
                  (IWshRuntimeLibrary.IWshShortcut)wsh.CreateShortcut(
                  Environment.GetFolderPath(Environment.SpecialFolder.Desktop)
                  + @"\RenraRioClient.lnk");

                //Where the shortcut should point to
                MyShortcut.TargetPath = Assembly.GetExecutingAssembly().Location;

                //Description for the shortcut
                MyShortcut.WindowStyle = 1;
                MyShortcut.Description = "RenraRio Client";

                //Location for the shortcut's icon
                MyShortcut.IconLocation =
                  AppDomain.CurrentDomain.BaseDirectory
                   + @"\Resources\RenraRioIcon.ico";

                //Save the shortcut
                MyShortcut.Save();
            }
            catch (Exception ex)
            {
                WebExceptionHandel.AddToLogFile(ex, "CreateShortCut func");
            }


        }

        /// <summary>
        /// RemoveRange over the whole set deletes every SyncHistory row in one SaveChanges, and an
        /// empty table leaves nothing to save; errors are logged and startup continues.
        /// </summary>
        private static void ClearDBHistory()
        {
            try
            {
                using (var db = new SyncDBContext())
                {
                    db.SyncHistory.RemoveRange(db.SyncHistory);
                    db.SaveChanges();
                }
            }
            catch (Exception ex)
            {
                WebExceptionHandel.AddToLogFile(ex, "ClearDBHistory func");
            }

        }

        /// <summary>
        /// Sets up the tray icon, whose balloon title and text are what MainWindow shows when it
        /// hides, then shows the main window with the assistant face as its content.
        /// </summary>
        private static void CreateNotify()
        {
            try
            {
                notify.DoubleClick += Notify_Click;
                // The icon is built from the CloudSync bitmap resource through a GDI icon handle.
                notify.Icon = System.Drawing.Icon.FromHandle(MileNor.Properties.Resources.CloudSync.GetHicon());
                notify.BalloonTipText = "We are always here for you";
                notify.BalloonTipTitle = "RenraRio";
                notify.Text = "RenraRio";

                notify.Visible = true;

                // ViewNavigation.MainWindow creates the window lazily if none exists yet.
                ViewNavigation.MainWindow.Show();
                ViewNavigation.MainContentNavigation(new Views.RenraRioAssistant.AssistantFace());
            }
            catch (Exception ex)
            {
                WebExceptionHandel.AddToLogFile(ex, "CreateNotify func");
            }
        }

        /// <summary>
        /// Double-clicking the tray icon brings back the window that closing or minimizing hid.
        /// </summary>
        static void Notify_Click(object sender, EventArgs e)
        {
            ViewNavigation.MainWindow.Show();
            System.Media.SystemSounds.Exclamation.Play();
        }
    }
}
