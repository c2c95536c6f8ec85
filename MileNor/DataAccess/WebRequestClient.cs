/*
 * Talks to the cloud server and drives the start-up flow of the app. StartSession waits two
 * seconds, probes status.php through GETServerStatue, and logs in with the saved credentials
 * through IsUserLogIN, which calls GETUserINFO and stores the reply in UserSessionINFO. It then
 * greets the user through Speaker. Next it either reuses the saved sync roots or shows the
 * settings dialog to get them, maps the virtual drive and starts the watcher, the WebDAV sync and
 * the notification connection. An unreachable server or an unexpected error restarts the whole
 * flow after four seconds.
 */
using DecaTec.WebDav;
using Newtonsoft.Json;
using System;
using System.Diagnostics;
using System.Drawing;
using System.IO;
using System.Net;
using System.Net.NetworkInformation;
using System.Runtime.InteropServices;
using System.Speech.Synthesis;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Media.Animation;
using System.Windows.Media.Imaging;
using MileNor.AssistantEngin;
using MileNor.Constants;
using BelleLia.Helper;
using MileNor.Helper;
using MileNor.Models;
using static BelleLia.Models.UserINFO;
using MileNor.Views.UserSettingPackage;
using static System.Net.WebRequestMethods;
using static System.Net.WebUtility;
using Application = System.Windows.Application;
using Brushes = System.Windows.Media.Brushes;
using MessageBox = System.Windows.MessageBox;

namespace MileNor.DataAccess
{
  class WebRequestClient: Credentials

  {
         /// <summary>
         /// One settings store shared by all static members here. It reads and writes "UserName",
         /// "UserPassword" (stored encrypted), "VirtualDriveRoot" and "OfflineFolderRoot".
         /// </summary>
         public static UserSettings UserSettings = new UserSettings();



        /// <summary>
        /// Win32 call that reports whether the machine has any network connection; the flags it
        /// returns through Description are ignored.
        /// </summary>
        [DllImport("wininet.dll")]

        private extern static bool InternetGetConnectedState(out int Description, int ReservedValue);

        public WebRequestClient()
        {

        }
        /// <summary>
        /// A true result only means a local connection exists; it says nothing about whether the
        /// cloud server answers.
        /// </summary>
        public static bool CheckNet()
        {
            int desc;
            return InternetGetConnectedState(out desc, 0);
        }
        /// <summary>
        /// Fetches the server status as JSON and returns null on an empty body, unparseable JSON, a
        /// non-HTTP network failure or any other exception, with a message box in most of these
        /// cases. GetResponse blocks and the only await is on an already completed Task.FromResult,
        /// so the whole method runs synchronously on its caller's thread; StartSession calls it
        /// inside Task.Run for that reason.
        /// </summary>
        public static async Task<ServerStatus> GETServerStatue()
        {

            string responseData = string.Empty;
             try
            {
                HttpWebRequest request = (HttpWebRequest)WebRequest.Create(new Uri(Properties.Settings.Default.CloudUrl + "/status.php"));
                request.Credentials = GetNetworkCredential();
                // Asks caches between the client and the server not to answer from a stored copy,
                // so each probe reflects the server's current state.
                request.Headers.Add("Pragma", "no-cache");
                request.Method = "GET";

                using (HttpWebResponse response = (HttpWebResponse)request.GetResponse())
                {
                    if (response == null)
                        return null;
                    if (response.StatusCode == HttpStatusCode.Unauthorized)
                    {
                        System.Windows.Forms.MessageBox.Show("The remote server returned an error: (401) Unauthorized.", "401");

                        return null;
                    }

                    using (Stream stream = response.GetResponseStream())
                    using (StreamReader sr = new StreamReader(stream))
                    {
                        responseData = sr.ReadToEnd();
                        if (string.IsNullOrEmpty(responseData))
                        {
                            System.Windows.Forms.MessageBox.Show("No server response");

                            return null;
                        }
                        try
                        { 

                            return await  Task.FromResult(JsonConvert.DeserializeObject<ServerStatus>(responseData));
                        }
                        catch
                        {
                            System.Windows.Forms.MessageBox.Show("returned data isn't in specific format");

                            return null;
                        }


                    }
                }
            }
            catch (WebException ex)
            {


                WebExceptionHandel.AddToLogFile(ex, "GETServerStatue() func");



                // ProtocolError means the server did answer, with an HTTP error status; the
                // response, and the body that may explain the refusal, is still available on
                // ex.Response.
                if (ex.Status == WebExceptionStatus.ProtocolError)
                {



                    Trace.WriteLine("GET User INFO **********************************");

                    Trace.WriteLine(WebExceptionHandel.HandelProtocolError(((HttpWebResponse)ex.Response)));

                    using (HttpWebResponse errorResponse = (HttpWebResponse)ex.Response)

                    using (StreamReader sr = new StreamReader(errorResponse.GetResponseStream()))
                    {

                        // server response(data) (maybe it's give reson about failed request) :for example WebDAV ACCESS  diend

                        responseData = sr.ReadToEnd();


                // The error body is parsed into a ServerStatus as well, so a non-null result here
                // does not mean the request succeeded. An exception thrown while parsing is not
                // caught by the sibling catch below and reaches the caller.
                return await Task.FromResult( XMLConverter.DeserializeFromString<ServerStatus >(responseData));

                    }
                }
                else { WebExceptionHandel.Handel(ex);

                    return null;
                }
                }


            catch (Exception ex)
            {
                WebExceptionHandel.AddToLogFile(ex, "GETServerStatue() func");

                // The certificate text is matched inside the exception message, so only failures
                // carrying that wording get the extra message box; every path still returns null.
                if (ex.Message.Contains(@"The certificate authority is invalid or incorrect"))
                    System.Windows.Forms.MessageBox.Show(@"The certificate authority is invalid or incorrect");

                return null;
            }



        }




        /// <summary>
        /// Queries the OCS user endpoint and parses the XML reply into an Ocs object. The URL uses
        /// UserSessionINFO.UserName rather than the UserNAme parameter, so the session name must be
        /// set first, as IsUserLogIN does. The parameters only feed the Authorization header,
        /// alongside the network credentials.
        /// </summary>
        public static async Task<Ocs> GETUserINFO(string UserNAme, string UserPassword)
        {

            string responseData = string.Empty;
             try
            {


              

                HttpWebRequest request = (HttpWebRequest)WebRequest.Create(new Uri(Properties.Settings.Default.CloudUrl + "/ocs/v1.php/cloud/users/" + UserSessionINFO.UserName));
                request.Credentials = GetNetworkCredential();
                request.Method = "GET";
                request.Headers.Add("OCS-APIRequest", "true");
                request.Headers.Add("Authorization", GetHeaderAuthorization(UserNAme, UserPassword));



                using (HttpWebResponse response = (HttpWebResponse)request.GetResponse())
                {
                    if (response == null)
                        return null;
                    if (response.StatusCode == HttpStatusCode.Unauthorized)
                    {
                        System.Windows.Forms.MessageBox.Show("The remote server returned an error: (401) Unauthorized.", "401");

                        return null;
                    }

                    using (Stream stream = response.GetResponseStream())
                    using (StreamReader sr = new StreamReader(stream))
                    {
                        responseData = sr.ReadToEnd();
                        if (string.IsNullOrEmpty(responseData))
                        {
                            System.Windows.Forms.MessageBox.Show("No server response");

                            return null;
                        }
                        try
                        { 

                          return await Task.FromResult(XMLConverter.DeserializeFromString<Ocs>(responseData));
                        }
                        catch
                        {
                            System.Windows.Forms.MessageBox.Show("returned data isn't in specific format");

                            return null;
                        }


                    }
                }
            }
            catch (WebException ex)
            {


                // On an HTTP error status the body is still parsed as an Ocs, so the caller gets
                // an object whose Meta status carries the server's failure instead of null. A
                // parse failure inside this catch is not handled by the catch below and propagates
                // to IsUserLogIN, which turns it into false.
                if (ex.Status == WebExceptionStatus.ProtocolError)
                {


                    WebExceptionHandel.HandelProtocolError(((HttpWebResponse)ex.Response));

                    using (HttpWebResponse errorResponse = (HttpWebResponse)ex.Response)

                    using (StreamReader sr = new StreamReader(errorResponse.GetResponseStream()))
                    {

                        // server response(data) (maybe it's give reson about failed request) :for example WebDAV ACCESS  diend

                        responseData = sr.ReadToEnd();


                        return await Task.FromResult(XMLConverter.DeserializeFromString<Ocs>(responseData));

                    }
                }
                else
                {
                    WebExceptionHandel.Handel(ex);
                    WebExceptionHandel.AddToLogFile(ex, "GETUserINFO() func");

                    return null;
                }
            }


            catch (Exception ex)
            {
                WebExceptionHandel.AddToLogFile(ex, "GETUserINFO() func");

                    return null;
            }
        }



        /// <summary>
        /// The name and encrypted password are written to the session and to settings before the
        /// server checks them, so a failed attempt still replaces the saved credentials that
        /// StartSession uses next time. It returns true only when the reply's Meta status is "ok".
        /// </summary>
        public static async Task<bool> IsUserLogIN(string UserName, string UserPassWord)
        {


            try
            {
               // Save User INFO in session
               

                UserSessionINFO.UserName = UserName;
                UserSessionINFO.UserPassWord = UserPassWord ;
                // Save User INFO in UserSetting for the next time user using app 

                UserSettings.SetSetting("UserName", UserName);
                UserSettings.SetSetting("UserPassword", CryptographyHelper.Encrypt(UserPassWord));




                Ocs UserInfo = await GETUserINFO(UserName, UserPassWord);


              

                if (UserInfo != null)
                {

                    // The status is compared after lowercasing, so "OK" and "ok" both count.
                    // UserINFO is set only on this branch, which is what makes the UserSessionINFO
                    // getters usable afterwards.
                    if (UserInfo.Meta.Status.ToLower() == "ok")
                    {

                        UserSessionINFO.UserINFO = UserInfo;

                        return true;
                    }
                    else
                    {


                        // A non-ok status, including one parsed from an error body, is reported as
                        // bad credentials.
                        MessageBox.Show("failed to login check user name and password", "RenraRio");

                        return false;
                    }
                }
                else
                {


                    // no respones 
                    MessageBox.Show("failed to login Check your Internet connection and try again", "RenraRio");

                    return false;
                }
                    
               
           
            }
            catch (Exception ex)
            {

                WebExceptionHandel.AddToLogFile(ex, "IsUserLogIN() func at WebRequestClient");
                return false;
            }
           
        }
        /// <summary>
        /// Runs the whole start-up sequence described above. Every UI change goes through a
        /// Dispatcher.Invoke because the awaits let the code continue on other threads. Paths that
        /// cannot log in end on the login page. The method restarts itself after a four second
        /// pause when the server cannot be reached or when an exception escapes the outer try.
        /// </summary>
        public async static void StartSession()
        {
            try
            {
                ViewNavigation.AssistantFace.Dispatcher.Invoke(() =>
                {
                    ViewNavigation.MainContentNavigation(ViewNavigation.AssistantFace);
                });
                ViewNavigation.AssistantFace.Dispatcher.Invoke(() =>
                {
                    ViewNavigation.AssistantFace.Message.Foreground = Brushes.Green;
                    ViewNavigation.AssistantFace.Message.Text = "Check server state ....";
                });


                // Task.Run is given a lambda that returns Task<ServerStatus>, and Task.Run unwraps
                // it, so the await yields the ServerStatus itself. The two second pause and the
                // blocking request both run on a pool thread.
                if (await Task.Run(() =>
                {
                    Thread.Sleep(2000);
                    return GETServerStatue();
                }) != null)
                {
                    ViewNavigation.AssistantFace.Dispatcher.Invoke(() =>
                    {

                        ViewNavigation.AssistantFace.Message.Text = "try loging ....";
                    });
                    // Both saved values must be non-empty; otherwise the user goes straight to the
                    // login page.
                    if (UserSettings.GetSetting("UserName") != "" && UserSettings.GetSetting("UserPassword") != "")
                    {
                        UserSessionINFO.UserName = UserSettings.GetSetting("UserName");


                        // A missing setting is replaced by an empty string before decryption.
                        UserSessionINFO.UserPassWord =  CryptographyHelper.Decrypt(UserSettings.GetSetting("UserPassword") ?? "");
                        if (await IsUserLogIN(UserSessionINFO.UserName, UserSessionINFO.UserPassWord))
                        {

                            #region text to speech
                            PromptStyle promptStyle = new PromptStyle
                            {
                                Volume = PromptVolume.Soft,
                                Rate = PromptRate.Medium
                            };

                            Speaker.speechSynthesizer.SelectVoiceByHints(VoiceGender.Female,
                                                                                            VoiceAge.Child);

                            // The builder is shared, so it is emptied before the greeting is
                            // built.
                            Speaker.RestText(Speaker.GetBuilder);

                            // The calls nest from the inside out: start style, greeting with
                            // display name, ",lets start", then EndStyle. Both texts therefore sit
                            // inside the soft, medium-rate style section.
                            Speaker.AddText(
                                          Speaker.AddText(

                                                Speaker.AddStyle(Speaker.GetBuilder, promptStyle), "welcome back " + UserSessionINFO.DisplayName) // text with style

                                                , ",lets start").EndStyle(); // text normal

                            // Spoken only if the assistant setting is enabled; the sync set-up
                            // below does not wait for the speech.
                            Speaker.Speak();
                            #endregion

                            // The first step in our journey
                            // Set default sync place for the first time
                            if (
                                UserSettings.GetSetting("VirtualDriveRoot").Trim() != ""
                                &&
                                UserSettings.GetSetting("OfflineFolderRoot").Trim() != ""
                                )
                            {
                            // for the next time @@STICKER ... skip userSetting step and start normal opertation  ;
                            try
                            {
                                  // Saved roots mean set-up was already done, so the settings
                                  // dialog is skipped.
                                  SyncPaths.VirtualDriveRoot = UserSettings.GetSetting("VirtualDriveRoot");
                                    SyncPaths.OfflineFolderRoot = UserSettings.GetSetting("OfflineFolderRoot");



                                ViewNavigation.AssistantFace.Dispatcher.Invoke(() =>
                                {
                                    ViewNavigation.AssistantFace.Message.Text = "Creating virtual drive";
                                });
                                try
                                {



                                    // The first character of the root is used as the drive letter,
                                    // so "R:\\Cloud" maps "R"; the earlier non-empty check
                                    // guarantees that Substring has a character to take. The shell
                                    // folder under the fixed GUID is created only when mapping
                                    // succeeds and the folder exists; otherwise any folder under
                                    // that GUID is removed.
                                    if (VirtualDrive.MapDrive(SyncPaths.VirtualDriveRoot.Substring(0, 1)) && Directory.Exists(SyncPaths.VirtualDriveRoot))
                                        {


                                            ShellCreater.fnCreateShellFolder(SyncPaths.VirtualDriveRootShellGUID, "RenraRio Online Cloud",
                                                                                    SyncPaths.VirtualDriveRoot,
                                                                                    AppDomain.CurrentDomain.BaseDirectory + "\\Resources\\ShellVirtualDrive.ico");

                                        }
                                        else
                                        {
                                            ShellCreater.fnRemoveShellFolder(SyncPaths.VirtualDriveRootShellGUID);
                                        }
                                }
                                catch (Exception ex)
                                {


                                    // A drive or shell-folder failure is only logged, and the
                                    // session still goes on to start syncing.
                                    WebExceptionHandel.AddToLogFile(ex, "StartSession() func // if settings  done // create virtual drive");


                                }


                                ViewNavigation.AssistantFace.Dispatcher.Invoke(() =>
                                {
                                    ViewNavigation.AssistantFace.Message.Text = "";
                                });
                                // The watcher start runs on a pool thread and is awaited before
                                // the WebDAV sync starts, and the notification connection is
                                // opened after that.
                                await Task.Run(() =>
                                {
                                    SyncEngin.SystemWatcher.StartWatch();
                                });
                                SyncEngin.DAVSyncEngin.StartSync();
                                await FileNotificationClient.StartConnection();






                            }
                            catch (Exception ex)
                            {
                                // Failures in this set-up are logged but, unlike the outer catch,
                                // do not restart the session.
                                WebExceptionHandel.AddToLogFile(ex, "StartSession() func // if settings done");


                            }
                            }
                            else
                            {


                                try
                                {
                                    // The settings window is created and shown on the main
                                    // window's dispatcher. ShowDialog is modal, so this Invoke
                                    // does not return until the dialog closes.
                                    ViewNavigation.MainWindow.Dispatcher.Invoke(() =>
                                    {
                                        #region First Time login and create sync Envirment



                                        UserSetting userSettingWindow = new UserSetting();
                                        userSettingWindow.ShowDialog();



                                        // Cancelling or closing the dialog without accepting sends
                                        // the user to the login page.
                                        if (userSettingWindow.DialogResult == true)
                                        {



                                            // for the next time @@STICKER ... skip userSetting step and start normal opertation  ;
                                            if (
                                                UserSettings.GetSetting("VirtualDriveRoot").Trim() != ""
                                                &&
                                                UserSettings.GetSetting("OfflineFolderRoot").Trim() != ""
                                                )
                                            {
                                                ViewNavigation.AssistantFace.Dispatcher.Invoke(() =>
                                                {
                                                    ViewNavigation.MainContentNavigation(ViewNavigation.AssistantFace);
                                                });
                                                SyncPaths.VirtualDriveRoot = UserSettings.GetSetting("VirtualDriveRoot");
                                                SyncPaths.OfflineFolderRoot = UserSettings.GetSetting("OfflineFolderRoot");






                                                ViewNavigation.AssistantFace.Dispatcher.Invoke(() =>
                                                {
                                                    ViewNavigation.AssistantFace.Message.Text = "Creating virtual drive";
                                                });
                                                try
                                                {



                                                    if (VirtualDrive.MapDrive(SyncPaths.VirtualDriveRoot.Substring(0, 1)) && Directory.Exists(SyncPaths.VirtualDriveRoot))
                                                        {


                                                            ShellCreater.fnCreateShellFolder(SyncPaths.VirtualDriveRootShellGUID, "RenraRio Online Cloud",
                                                                                                    SyncPaths.VirtualDriveRoot,
                                                                                                    AppDomain.CurrentDomain.BaseDirectory + "\\Resources\\ShellVirtualDrive.ico");

                                                        }
                                                        else
                                                        {
                                                            ShellCreater.fnRemoveShellFolder(SyncPaths.VirtualDriveRootShellGUID);
                                                        }
                                                }
                                                catch (Exception ex)
                                                {


                                                    WebExceptionHandel.AddToLogFile(ex, "StartSession() func // if settings  done // create virtual drive");


                                                }


                                                ViewNavigation.AssistantFace.Dispatcher.Invoke(() =>
                                                {
                                                    ViewNavigation.AssistantFace.Message.Text = "";
                                                });


                                                // This code runs inside the synchronous Invoke
                                                // lambda, where await is not allowed, so the watcher
                                                // and the notification connection are started
                                                // without waiting and their exceptions are not
                                                // observed here.
                                                Task.Run(() =>
                                                {


                                                    SyncEngin.SystemWatcher.StartWatch();

                                                });


                                                SyncEngin.DAVSyncEngin.StartSync();

                                                Task.Run(async () =>
                                                {

                                                    await FileNotificationClient.StartConnection();


                                                });
                                            }

                                        }
                                        else
                                        {



                                            ViewNavigation.AssistantFace.Dispatcher.Invoke(() =>
                                            {
                                                ViewNavigation.MainContentNavigation(ViewNavigation.LoginPage);
                                            });


                                        }



                                        #endregion

                                    });
                                }
                                catch (Exception ex)
                                {
                                    WebExceptionHandel.AddToLogFile(ex, "StartSession() func // if settings not done");


                                }


                            }
                        }
                        else
                            ViewNavigation.AssistantFace.Dispatcher.Invoke(() =>
                            {
                                // Login with the saved credentials failed.
                                ViewNavigation.MainContentNavigation(ViewNavigation.LoginPage);
                            });
                    }
                    else
                        ViewNavigation.AssistantFace.Dispatcher.Invoke(() =>
                        {
                            // No saved credentials, so the user must log in by hand.
                            ViewNavigation.MainContentNavigation(ViewNavigation.LoginPage);
                        });

                }



                else // @@Note this mean couldn't get Server Respons :
                {
                    // A null status means the server could not be reached or its reply could not
                    // be used.
                    ViewNavigation.AssistantFace.Dispatcher.Invoke(() =>
                    {
                        ViewNavigation.AssistantFace.Message.Foreground = Brushes.Red;
                        ViewNavigation.AssistantFace.Message.Text = "Check your Internet connection , WP  Cloud could not be contacted.";
                    });
                    // Thread.Sleep blocks the current thread for four seconds before retrying.
                    // With the two second pause inside the retry, each failed cycle takes at least
                    // six seconds plus the request time.
                    System.Threading.Thread.Sleep(4000);
                    StartSession();
                }

            }
            catch (Exception ex)
            {
                WebExceptionHandel.AddToLogFile(ex, "StartSession() func");
                // Any unexpected failure restarts the whole session flow after four seconds, as an
                // unreachable server does.
                await Task.Delay(4000);
                StartSession();
            }
          
        }








        /// <summary>
        /// Builds the avatar URL from the cloud address, the session user name and the size. For
        /// example, size 64 gives ".../avatar/&lt;name&gt;/64?v=1", and a null size leaves that
        /// segment empty. The BitmapImage is set up synchronously, and Task.FromResult only wraps
        /// it; a malformed URL lands in the catch and yields null.
        /// </summary>
        public async static Task<BitmapImage> GetUserImageAsync(int? size = 64)
        {

            try
            {
                var image = new BitmapImage();
                string url = $"{Properties.Settings.Default.CloudUrl}/avatar/{UserSessionINFO.UserName}/{size}?v=1";

                image.BeginInit();
                image.UriSource = new Uri(url, UriKind.Absolute);
                image.EndInit();



                return await Task.FromResult(image);
            }
            catch (Exception ex)
            {

                WebExceptionHandel.AddToLogFile(ex, "GetUserImageAsync() func");
                return null;
            }

        }






    }
}
