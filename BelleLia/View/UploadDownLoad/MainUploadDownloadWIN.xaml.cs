/*
 * Runs a topmost side panel that queues file uploads and downloads as FileUploadUC and
 * FileDownLoadUC items in UploadDownloadListView. One window is kept through SingleInstance, and
 * closing it only hides it, so queued items survive between openings. Files come from a
 * multi-select file dialog or from the open mail, which InitialUpload saves as a .msg file. Both
 * sources go through AddFileUpload, which hands each file the WebDAV base path and
 * CurrentMailItem. Clear-all closes each item's stream, deletes partial downloads and removes the
 * items from the list.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media.Animation;
using System.ComponentModel;
using BelleLia.Constants;
using BelleLia.DataAccess;
using BelleLia.Helper;
using DecaTec.WebDav;
using BelleLia.Models;
using System.Net.Http;

namespace BelleLia.View.UploadDownLoad
{
    /// <summary>
    /// Interaction logic for MainUploadDownloadWIN.xaml
    /// </summary>
    public partial class MainUploadDownloadWIN : Window
    {
        /// <summary>
        /// Backing field for SingleInstance; it is public, so code can also read or replace it
        /// directly.
        /// </summary>
        public static MainUploadDownloadWIN MainUploadDownloadWIN_;
        public static MainUploadDownloadWIN SingleInstance
        {
            get
            {
                if (MainUploadDownloadWIN_ == null)
                {
                    // The window is created on first access and reused afterwards. Setting
                    // SingleInstance to null makes the next read build a new window.
                    MainUploadDownloadWIN_ = new MainUploadDownloadWIN();
                }
                return MainUploadDownloadWIN_;
            }
            set { MainUploadDownloadWIN_ = value; }
        }

        /// <summary>
        /// Base WebDAV address that each queued upload receives.
        /// </summary>
        public string WebDavResourcePath { get; set; } =
            Properties.Settings.Default.CloudUrl + "/remote.php/webdav";
        public MainUploadDownloadWIN()
        {
            InitializeComponent();
            // Docked at the top-left corner, full working-area height and 400 wide.
            // BTNLeftSide_Click applies the same placement again.
            Topmost = true; 
            Left = 0;
            Top = 0;
            this.Height = System.Windows.Forms.Screen.PrimaryScreen.WorkingArea.Height;
            this.Width = 400;
        }
    

        /// <summary>
        /// Set by the caller before InitialUpload; it is also passed to every upload item created
        /// afterwards.
        /// </summary>
        public Microsoft.Office.Interop.Outlook.MailItem CurrentMailItem { get; set; }
        private void Window_Closing(object sender, System.ComponentModel.CancelEventArgs e)
        {
            // Cancelling the close keeps the single instance usable, since SingleInstance would
            // otherwise return a closed window.
            e.Cancel = true;
            Hide();
        }
        
        #region Window Buttons event handling
        private void BTNMinimize_Click(object sender, RoutedEventArgs e)
        {
            ViewNavigation.GetUploadDownloadWIN.Hide();
        }
        
        private void BTNBrowseToUpload_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                var openFileDialog = new Microsoft.Win32.OpenFileDialog
                {
                    Multiselect = true,
                    InitialDirectory = Environment.GetFolderPath(Environment.SpecialFolder.Personal)
                };
                if (openFileDialog.ShowDialog() == true)
                {
                    foreach (var FileEndPath in openFileDialog.FileNames)
                    {
                        // FileInfo.Length throws if the file vanished after selection; that throw
                        // lands in the catch and skips the remaining files.
                        AddFileUpload(FileEndPath);
                    }
                }


            }
            catch (Exception ex)
            {
                WebExceptionHandel.AddToLogFile(ex, "BTNBrowseToUpload_Click() event ");
            }
        }
        /// <summary>
        /// The open mail, if any, is saved as a .msg file in a temporary folder and queued as the
        /// browse button queues a file.
        /// </summary>
        public void InitialUpload()
        {
            try
            {
                if (CurrentMailItem != null)
                {
                    // A new folder named by a GUID keeps two mails with the same subject from
                    // overwriting each other's file.
                    string FolderPath = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString());
                    Directory.CreateDirectory(FolderPath);
                    // Invalid file-name characters act as separators rejoined with "_". For
                    // example, "Q1: plan/notes" splits into "Q1", " plan" and "notes" and becomes
                    // "Q1_ plan_notes". A null or blank subject falls back to "Mail" below.
                    string MailName = string.Join("_", (CurrentMailItem.Subject ?? "").Split(Path.GetInvalidFileNameChars())).Trim();
                    string FileEndPath = Path.Combine(FolderPath, (MailName == "" ? "Mail" : MailName) + ".msg");
                    CurrentMailItem.SaveAs(FileEndPath, Microsoft.Office.Interop.Outlook.OlSaveAsType.olMSG);
                    AddFileUpload(FileEndPath);
                }
            }
            catch (Exception ex)
            {
                WebExceptionHandel.AddToLogFile(ex, "InitialUpload() func ");
            }
        }

        /// <summary>
        /// Size is read once, when the file is added, and shown in megabytes to two decimals.
        /// </summary>
        private void AddFileUpload(string FileEndPath)
        {
            string FileSize = Math.Round(UnitSizeConverter.ConvertBytesToMegabytes((new System.IO.FileInfo(FileEndPath)).Length),2) + " MB" ;
            // The size label is set on the item before the item is added to the list.
            FileUploadUC fileUploadUC = new FileUploadUC(WebDavResourcePath, FileEndPath, CurrentMailItem);
            fileUploadUC.TXFileSize.Content = FileSize;
            UploadDownloadListView.Items.Add(fileUploadUC);
        }
        private void BTNGoMainWIN_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                if (UserSessionINFO.UserINFO == null)
                {
                    // With no logged-in user the entry window is shown and started; otherwise the
                    // main window is shown.
                    ViewNavigation.GetMainEntryWIN.Show();
                    ViewNavigation.GetMainEntryWIN.Start();
                }
                else
                {
                    ViewNavigation.GetMainWindow.Show();
                }
            }
            catch (Exception ex)
            {
                WebExceptionHandel.AddToLogFile(ex, "BTNGoMainWIN_Click() event ");
            }
        }
        private void BTNHorizontalMenu_Click(object sender, RoutedEventArgs e)
        {
           
        }
        private void BTNClearAll_Click(object sender, RoutedEventArgs e)
        {
            // The items are copied with ToList because removing from Items while enumerating it
            // directly would throw. Upload items are removed only when they hold an open stream.
            foreach (FileUploadUC fileUploadUC in UploadDownloadListView.Items.OfType<FileUploadUC>().ToList())
            {
                // Each item has its own try, so one failure is logged and the rest are still
                // cleared.
                try
                {
                    if (fileUploadUC != null && fileUploadUC.stream != null)
                    {

                        fileUploadUC.stream.Close();
                        UploadDownloadListView.Items.Remove(fileUploadUC);
                    }
                }
                catch (Exception ex)
                {
                    WebExceptionHandel.AddToLogFile(ex, "BTNGoMainWIN_Click() event ");
                }
            }
            foreach (FileDownLoadUC fileDownLoadUC in UploadDownloadListView.Items.OfType<FileDownLoadUC>().ToList())
            {
                try
                {
                    if (fileDownLoadUC != null )
                    {
                        fileDownLoadUC.stream.Close();
                        // The partly downloaded local file is deleted after its stream is closed,
                        // since an open stream could block the delete.
                        if(File.Exists(fileDownLoadUC.LocalFilePath))
                        {
                            File.Delete(fileDownLoadUC.LocalFilePath);
                        }
                        UploadDownloadListView.Items.Remove(fileDownLoadUC);
                    }
                }
                catch (Exception ex)
                {
                    WebExceptionHandel.AddToLogFile(ex, "BTNGoMainWIN_Click() event ");
                }
            }
        }
        private void Window_MouseDown(object sender, MouseButtonEventArgs e)
        {
            // Dragging anywhere on the window with the left button moves it, since the window has
            // no standard title bar to drag.
            if (e.ChangedButton == MouseButton.Left)
                this.DragMove();
        }

        #endregion
        private void BTNLeftSide_Click(object sender, RoutedEventArgs e)
        {
            WindowState = WindowState.Normal;
            Left = 0;
            Top = 0;
            this.Height = System.Windows.Forms.Screen.PrimaryScreen.WorkingArea.Height;
            this.Width = 400;
        }
    }
}
