/*
 * Window code-behind whose send button starts an asynchronous WebClient transfer from one fixed
 * file path to another and shows its percentage in progressBar1.
 */
using System;
using System.Windows;
using System.Windows.Controls;

namespace MileNor.Views.ContextMenuOption
{
    /// <summary>
    /// Interaction logic for CopyToCloud.xaml
    /// </summary>
    public partial class CopyToCloud : Window
    {
        public CopyToCloud()
        {
            InitializeComponent();
        }
       

        private void BTNSendToCloud_Click(object sender, RoutedEventArgs e)
        {
            CopyFileWithProgress(@"T:\win10\WIN.rar", @"H:\WIN2.rar");
        }
        public delegate void IntDelegate(int Int); //create the delegate
        public static event IntDelegate FileCopyProgress; //declare the event

        public void CopyFileWithProgress(string source,string destination)
        {
            System.Net.WebClient web = new System.Net.WebClient();
            web.DownloadProgressChanged += DownloadProgress;
            // DownloadFileAsync returns at once, and the file path given to Uri becomes a file
            // URI. As percentages arrive, the handler moves progressBar1 toward 100.
            web.DownloadFileAsync(new Uri(source), destination);
        }

        private void DownloadProgress(object sender, System.Net.DownloadProgressChangedEventArgs e)
        {
            progressBar1.Value = e.ProgressPercentage;
        }
    }
}
