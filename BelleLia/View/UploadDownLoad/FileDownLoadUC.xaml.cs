/*
 * Downloads one WebDAV resource into a local file and shows it as a list row with a progress bar
 * and Retry, Cancel and Open-folder buttons. The constructor fills the properties and starts
 * Download at once. Download opens a session, writes into the public stream field and sends
 * WebDavProgress reports to Progress_ProgressChanged. That handler updates the bar and removes the
 * row from the upload/download window's list once all bytes have arrived. Cancel also reaches into
 * that shared list through ViewNavigation, and Retry runs Download again.
 */
using System;
using System.IO;
using System.Diagnostics;
using System.Windows;
using System.Net;
using System.Net.Http;
using System.Windows.Controls;
using System.Threading;
using DecaTec.WebDav;
using BelleLia.Helper;
using BelleLia.View;
using BelleLia.DataAccess;

namespace BelleLia.View.UploadDownLoad
{
    /// <summary>
    /// Interaction logic for FileDownLoadUC.xaml
    /// </summary>
    public partial class FileDownLoadUC : System.Windows.Controls.UserControl
    {
        public FileDownLoadUC(string WebDavResourcePath, string LocalFilePath, string FileName)
        {
            InitializeComponent();
            this.DataContext = this;
            this.WebDavResourcePath = WebDavResourcePath;
            this.LocalFilePath = LocalFilePath;
            this.FileName = FileName;
            TXFileName.Content = this.FileName;
            // Download is async void, so the constructor returns at its first await and the row
            // appears while the transfer runs.
            Download();
        }
        public string WebDavResourcePath { get; set; }
        public string LocalFilePath { get; set; }
        public string FileName { get; set; }
        /// <summary>
        /// Holds the file being written so Cancel can close it; after Download's using block ends
        /// it still refers to the disposed stream.
        /// </summary>
        public Stream stream;

        /// <summary>
        /// async void so the constructor and the Retry button can start it without awaiting. Every
        /// failure, and a download that the server refuses, is logged where it can be and shows
        /// Retry.
        /// </summary>
        public async void Download()
        {
            try
            {
                BTNRetryDownload.Visibility = Visibility.Hidden;
                DownloadProgressView.Value = 0;
                // Credentials are sent twice: through the handler's network credentials and as a
                // default Authorization header on every request of the session.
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

                        // File.Create creates or truncates the target, so a retry starts the local
                        // file from zero instead of appending to a partial one.
                        using (stream = File.Create(LocalFilePath))
                        {
                            try
                            {
                                // A false result means the server answered without success and
                                // only shows Retry; exceptions go to the catch beside it, which
                                // also logs.
                                if (!await webDavSession.DownloadFileWithProgressAsync(WebDavResourcePath, stream, progress, CancellationToken.None))
                                    BTNRetryDownload.Visibility = Visibility.Visible;
                            }
                            catch(Exception ex) { WebExceptionHandel.AddToLogFile(ex, "Download() func "); BTNRetryDownload.Visibility = Visibility.Visible; }
                        }
                    }
                    catch (Exception ex) { WebExceptionHandel.AddToLogFile(ex, "Download() func "); BTNRetryDownload.Visibility = Visibility.Visible; }
                }//fw
            }
            catch (WebException ex) {
                BTNRetryDownload.Visibility = Visibility.Visible;
                WebExceptionHandel.AddToLogFile(ex, "Download() func ");
            }//fw
            catch (Exception ex) {
                BTNRetryDownload.Visibility = Visibility.Visible;
                WebExceptionHandel.AddToLogFile(ex, "Download() func ");
            }//fw
        }
        private void Progress_ProgressChanged(object sender, WebDavProgress e)
        {
            try
            {
                 // Each report redraws the bar.
                 DownloadProgressView.Maximum = e.TotalBytes;
                 DownloadProgressView.Value = e.Bytes;
                    // Completion is detected when Bytes equals TotalBytes; for a zero-length
                    // resource, a first report of 0 of 0 removes the row at once.
                    if (e.TotalBytes == e.Bytes)
                    {
                        ViewNavigation.GetUploadDownloadWIN.UploadDownloadListView.Items.Remove(this);
                    }
            }
            catch (Exception ex) {
                BTNRetryDownload.Visibility = Visibility.Visible;
                WebExceptionHandel.AddToLogFile(ex, "Progress_ProgressChanged() event ");
            }//fw
        }
        private void BTNCancelDownload_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                // The row is removed first, so it leaves the list even if closing the stream
                // throws.
                ViewNavigation.GetUploadDownloadWIN.UploadDownloadListView.Items.Remove(this);
                // Once the stream is closed, any further write to the local file fails, so a
                // running download ends in Download's catch blocks and is logged.
                if (stream != null) { stream.Close(); stream.Dispose(); }
            }//fw
            catch (Exception ex) { WebExceptionHandel.AddToLogFile(ex, "BTNCancelDownload_Click() event "); }//fw
        }
        
        private void BTNOpenFileLocation_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                if (File.Exists(LocalFilePath))
                {
                    // Opens Explorer on the containing folder, and only when the file exists at
                    // that path.
                    Process.Start("explorer.exe", Path.GetDirectoryName(LocalFilePath));
                }
            }//fw
            catch (Exception ex) { WebExceptionHandel.AddToLogFile(ex, "BTNOpenFileLocation_Click() func "); }//fw
        }
        // **************Event End
        private void BTNRetryDownload_Click(object sender, RoutedEventArgs e)
        {
            // Repeats the whole sequence with a fresh session and a truncated local file.
            Download();
        }

    }
}
