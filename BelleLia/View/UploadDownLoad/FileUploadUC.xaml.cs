/*
 * Uploads one local file to a WebDAV folder and shows its progress as a list row. When the upload
 * finishes, the row offers a password-protected share link that can be copied or placed in a new
 * Outlook mail. The constructor fills the permission list, generates a password and starts Upload.
 * Upload makes sure the target folder exists, streams the file and sends progress reports to
 * Progress_ProgressChanged. When the last byte is reported, that handler can run CreatShare, then
 * switches the row to its finished look and refreshes the user's quota display. CreatShare works
 * on worker threads and reaches controls only through Dispatcher.Invoke.
 */
using System;
using System.ComponentModel;
using System.IO;
using System.Diagnostics;
using System.Windows;
using System.Windows.Controls;
using System.Threading;
using System.Threading.Tasks;
using DecaTec.WebDav;
using BelleLia.Helper;
using BelleLia.View;
using BelleLia.DataAccess;
using System.Net;
using System.Net.Http;
using System.Windows.Media.Imaging;
using BelleLia.Constants;
using Outlook = Microsoft.Office.Interop.Outlook;
using System.Reflection;
using System.Linq;
using System.Collections.Generic;

namespace BelleLia.View.UploadDownLoad
{
    /// <summary>
    /// Interaction logic for FileUploadUC.xaml
    /// </summary>
    public partial class FileUploadUC : System.Windows.Controls.UserControl
    {
        public Stream stream;
        /// <summary>
        /// A separate client, used only to check for and create the target folder before the
        /// session upload.
        /// </summary>
        DecaWebDAVClient DavClient = new DecaWebDAVClient();
        
        /// <summary>
        /// SharePermission_ and TXSharePassword_ hold UI values copied on the dispatcher thread, so
        /// the worker in CreatShare can read them without touching controls.
        /// </summary>
        OcsPermission SharePermission_;
        string TXSharePassword_;

        public FileUploadUC(string WebDavResourceBasePath, string LocalFilePath, Outlook.MailItem CurrentMailItem = null)
        {
            InitializeComponent();
            this.DataContext = this;
            this.WebDavResourceBasePath = WebDavResourceBasePath;
            this.LocalFilePath = LocalFilePath;
            FileName = Path.GetFileName(LocalFilePath);
            TXFileName.Content = FileName;

            // Lists every OcsPermission member with the text of its Description attribute, sorted
            // by underlying value; a member without that attribute makes the cast yield null, and
            // the constructor throws on .Description.
            COMSharePermission.ItemsSource = (from value in System.Enum.GetValues(typeof(BelleLia.Constants.OcsPermission)).Cast<System.Enum>()
                                             select new
                                             {
                                                 Description = (Attribute.GetCustomAttribute(value.GetType().GetField(value.ToString()), typeof(DescriptionAttribute)) as DescriptionAttribute).Description,
                                                 value
                                             } into item
                                             orderby item.value
                                             select item).ToList();

            // A new GUID string starts with eight hex digits, so the default password is eight
            // hexadecimal characters.
            TXSharePassword.Text = Guid.NewGuid().ToString().Substring(0, 8);
            // All is preselected, so a share made without touching the list gets that permission.
            COMSharePermission.SelectedValue = OcsPermission.All;
            // Upload is async void, so the row shows while the transfer continues after its first
            // await.
            Upload();
        }
        public string WebDavResourceBasePath { get; set; }
        public string LocalFilePath { get; set; }
        public string FileName { get; set; }
        
        public async void Upload()
        {
            try
            {
                BTNRetryUpload.Visibility = Visibility.Hidden;
                UploadProgressView.Value = 0;
                // The folder check and creation sit outside the session's try blocks, so a failure
                // here goes straight to the outer catch blocks.
                if (!await DavClient.Exists(WebDavResourceBasePath)) { await DavClient.CreateDirectory(WebDavResourceBasePath); }
                HttpMessageHandler httpMessageHandler = new HttpClientHandler { Credentials = Credentials.GetNetworkCredential() };
                using (WebDavSession webDavSession = new WebDavSession(Properties.Settings.Default.CloudUrl + "/remote.php/webdav", httpMessageHandler, true))
                {
                    try
                    {
                        // No timeout, so a large file is not cut off partway by a request time
                        // limit.
                        webDavSession.Timeout = Timeout.InfiniteTimeSpan;
                        webDavSession.DefaultRequestHeaders.Add("Authorization", Credentials.GetHeaderAuthorization());
                        IProgress<WebDavProgress> progress = new Progress<WebDavProgress>();
                        ((Progress<WebDavProgress>)progress).ProgressChanged += Progress_ProgressChanged;

                        // The field keeps the read stream so Cancel can close it mid-upload. An
                        // upload that the server refuses or that fails offers Retry.
                        using (stream = File.OpenRead(LocalFilePath))
                        {
                            try
                            {
                                // The target is the base path, then "/", then the file name, with
                                // the MIME type taken from the file's extension; a false result
                                // shows Retry without logging.
                                if (!await webDavSession.UploadFileWithProgressAsync(WebDavResourceBasePath + "/" + FileName, stream, MimeTypeMap.GetMimeType(Path.GetExtension(FileName)), progress, CancellationToken.None))
                                    BTNRetryUpload.Visibility = Visibility.Visible;
                            }catch (Exception ex) { WebExceptionHandel.AddToLogFile(ex, "Upload() func "); BTNRetryUpload.Visibility = Visibility.Visible; }
                        }
                    }catch (Exception ex) { WebExceptionHandel.AddToLogFile(ex, "Upload() func "); BTNRetryUpload.Visibility = Visibility.Visible; }
                    
                }//fw
            }
            catch (WebException ex) { WebExceptionHandel.AddToLogFile(ex, "Upload() func "); BTNRetryUpload.Visibility = Visibility.Visible; }
            catch (Exception ex) { BTNRetryUpload.Visibility = Visibility.Visible; WebExceptionHandel.AddToLogFile(ex, "Upload() func "); }
        }
        private async void Progress_ProgressChanged(object sender, WebDavProgress e)
        {
            try
            {
                // Each report redraws the bar. The final value is set again at completion.
                this.Dispatcher.Invoke(() =>
                {
                    UploadProgressView.Maximum = e.TotalBytes;
                    UploadProgressView.Value = e.Bytes;
                });
                // Bytes equal to TotalBytes marks the end; for an empty file, a 0 of 0 report
                // already counts as done.
                if (e.TotalBytes == e.Bytes)  //Upload Done
                {
                    // The auto-share box is read only at completion, so ticking it during the
                    // upload still takes effect; CreatShare, including its seven-second pause, is
                    // awaited before the row switches to its finished look.
                    if (ViewNavigation.GetUploadDownloadWIN.CHAutoCreateShareLink.IsChecked == true)
                    {
                        //Create Share .
                        await Task.Factory.StartNew(() =>
                        {
                            CreatShare();
                        });// END Thread
                    }
                    // The three named parts must exist in MainEX's template; otherwise FindName
                    // returns null, and the property access throws into the catch below, which
                    // shows Retry.
                    this.Dispatcher.Invoke(() =>
                    {

                        ((Image)MainEX.Template.FindName("IMGSuccess", MainEX)).Source = new BitmapImage(new Uri("/BelleLia;component/Resources/Success.png", UriKind.RelativeOrAbsolute));
                        ((Image)MainEX.Template.FindName("BTNCancelUploadICON", MainEX)).Source = new BitmapImage(new Uri("/BelleLia;component/Resources/ClearCloud.png", UriKind.RelativeOrAbsolute));
                        ((Button)MainEX.Template.FindName("BTNCancelUpload", MainEX)).ToolTip = "Clear From List";
                        UploadProgressView.Value = e.Bytes;
                        // Reveals and expands the share panel so a link can still be made by hand
                        // when auto-share is off.
                        ShareContainer.Visibility = Visibility.Visible; MainEX.IsExpanded = true;
                        // The quota refresh runs on a worker thread, blocks on the user-info
                        // request and then hands the display update to the main window's
                        // dispatcher; this task is not awaited, so its failures never reach this
                        // handler's catch.
                        Task.Factory.StartNew(() =>
                        {
                            UserSessionINFO.UserINFO = WebRequestClient.GETUserINFO(UserSessionINFO.UserName, UserSessionINFO.UserPassWord).Result;
                            ViewNavigation.GetMainWindow.Dispatcher.Invoke(() =>
                            {
                                UnitSizeConverter.UpdateQuotaUIDisplay(UserSessionINFO.UserINFO.Data.Quota);
                            });
                        });
                    });
                    
                }
            }
            catch (Exception ex)
            {
                WebExceptionHandel.AddToLogFile(ex, "Upload() func ");
                this.Dispatcher.Invoke(() => { BTNRetryUpload.Visibility = Visibility.Visible; });
            }//fw
        }

        private void BTNOpenFileLocation_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                if (File.Exists(LocalFilePath))
                {
                    Process.Start("explorer.exe", Path.GetDirectoryName(LocalFilePath));
                }
            }//fw
            catch (Exception ex) { WebExceptionHandel.AddToLogFile(ex, "BTNOpenFileLocation_Click() event "); }//fw
        }
        private void MainEX_MouseEnter(object sender, System.Windows.Input.MouseEventArgs e)
        {
        }
        // **************Event End
        private void BTNRetryUpload_Click(object sender, RoutedEventArgs e)
        {
            Upload();
        }
        private void BTNCancelUpload_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                // The row is removed first, so it leaves the list even if closing the stream
                // throws.
                ViewNavigation.GetUploadDownloadWIN.UploadDownloadListView.Items.Remove(this);
                // Once the read stream is closed, any further read of the local file fails, so a
                // running upload ends in Upload's catch blocks.
                if (stream != null) { stream.Close(); stream.Dispose(); }
            }//fw
            catch (Exception ex) { WebExceptionHandel.AddToLogFile(ex, "BTNOpenFileLocation_Click() event "); }//fw
        }

        private async void BTNShare_Click(object sender, RoutedEventArgs e)
        {
            // CreatShare sleeps and blocks on network calls, so it runs on a worker thread to keep
            // the UI responsive.
            await Task.Factory.StartNew(() => { CreatShare(); });
        }
        private void CreatShare()
        {
            try
            {
                // Both callers reach this pause, so a share made by hand also waits seven seconds.
                Thread.Sleep(7000);//New Upload should wait for Cloud
                if (this.WebDavResourceBasePath + "/" + this.FileName.Trim() != null)
                {
                    // Strips the WebDAV root prefix so the share request gets a path relative to
                    // it: with a base of CloudUrl + "/remote.php/webdav/Mail" and file "a.pdf",
                    // the result is "Mail/a.pdf", and a base without that prefix passes through
                    // unchanged.
                    var Path_ = (this.WebDavResourceBasePath + "/" + this.FileName).Replace(Properties.Settings.Default.CloudUrl + "/remote.php/webdav/", "");
                    // Invoke is synchronous, so the button is disabled and both fields are set
                    // before the share task below reads them.
                    this.Dispatcher.Invoke(() =>
                    {
                        BTNShare.IsEnabled = false;
                        SharePermission_ = (OcsPermission)COMSharePermission.SelectedValue;
                        TXSharePassword_ = TXSharePassword.Text.Trim();
                    });
                    // Nested worker: the share call blocks on .Result, and its failure reaches the
                    // catch below through Wait.
                    Task.Factory.StartNew(() =>
                    {
                        // .Result blocks this nested worker until the share request returns; a
                        // null reply leaves the button disabled with no message.
                        var cshare = WebRequestClient.CreateNewShare(Path_, "", OcsShareType.Link, SharePermission_, false, TXSharePassword_).Result;
                        if (cshare != null) { 
                        // "failure" re-enables the button and shows the server's message; "ok" also
                        // shows Data.Url with the share panel expanded. Any other status leaves the
                        // button disabled.
                        if (cshare.Meta.Status.ToLower().Trim() == "failure") {
                            this.Dispatcher.Invoke(() =>
                            {
                                BTNShare.IsEnabled = true;
                            });
                            System.Windows.MessageBox.Show("Share failed: " + cshare.Meta.Message, "RenraRio");
                            return;
                        }
                          if (cshare.Meta.Status.ToLower().Trim() == "ok") {
                            this.Dispatcher.Invoke(() =>
                            {
                                BTNShare.IsEnabled = true; TXShareLink.Text = cshare.Data.Url; MainEX.IsExpanded = true; ShareContainer.IsExpanded = true;
                            });
                        }}
                    }).Wait();// END Thread 
                }
            }//fw
            catch (Exception ex) {
                // Any failure, including one that Wait or .Result wraps, re-enables the button so
                // the user can try again.
                this.Dispatcher.Invoke(() => { BTNShare.IsEnabled = true; });
                WebExceptionHandel.AddToLogFile(ex, "BTNOpenFileLocation_Click() event ");
                System.Windows.MessageBox.Show("Share faild check your Internet connection and try again .", "RenraRio");
            }
        }
        private void TXShareLink_MouseEnter(object sender, System.Windows.Input.MouseEventArgs e)
        {
            // Text that is only whitespace counts as empty, so nothing gets selected.
            if (TXShareLink.Text.Trim() != "")
            {
                TXShareLink.SelectAll();
            }
        }
        private void BTNCopyLink_Click(object sender, RoutedEventArgs e)
        {
            if (TXShareLink.Text.Trim() == "")
            {
                System.Windows.Forms.MessageBox.Show("there is no text to copy.");
                return;
            }
            // The text is copied untrimmed, although the emptiness check above trims it.
            Clipboard.SetText(TXShareLink.Text);
        }
        private void BTNSendToMail_Click(object sender, RoutedEventArgs e)
        {
            try {
                if (TXShareLink.Text.Trim() == "")
                {
                    System.Windows.Forms.MessageBox.Show("there is no Share link to copy.", "RenraRio");
                    return;
                }
                // Creates the mail through the add-in's Outlook application object; subject and
                // recipient are left blank for the user to fill in.
                Outlook.MailItem newEmail = (Outlook.MailItem)ThisAddIn.application.CreateItem(Outlook.OlItemType.olMailItem);
                newEmail.Subject = "";
                newEmail.To = "";
                // The password comes from the text box as it is now, so a password edited after
                // sharing is sent as shown, not the one the share was created with.
                newEmail.Body = newEmail.Body + Environment.NewLine+ "Shared Link : " + TXShareLink.Text.Trim() + Environment.NewLine + "Share Password :" + TXSharePassword.Text.Trim();
                newEmail.Importance = Outlook.OlImportance.olImportanceLow;
                // Display(true) opens the mail window modally.
                newEmail.Display(true);
            } catch (Exception ex) { WebExceptionHandel.AddToLogFile(ex, "BTNOpenFileLocation_Click() event "); }
        }

        private void MainEX_Expanded(object sender, RoutedEventArgs e)
        {

        }

        private void MainEX_Collapsed(object sender, RoutedEventArgs e)
        {

        }

        private void MainEX_MouseLeave(object sender, System.Windows.Input.MouseEventArgs e)
        {

        }
    }
}
