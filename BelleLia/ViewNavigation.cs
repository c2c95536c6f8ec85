/*
 * Gives the rest of the add-in one place to reach the main, entry and upload windows, each backed
 * by its class's SingleInstance, and to swap the content shown inside the main and entry windows.
 * Reading GetMainWindow builds the main window on first use, and the setters replace the shared
 * instances.
 */
using System.Windows;
using System.Windows.Controls;
using BelleLia.View;
using BelleLia.View.EntryWindows;

namespace BelleLia
{
    public class ViewNavigation
    {
        public static MainWindow GetMainWindow
        {
            get { return MainWindow.SingleInstance; }
            set { MainWindow.SingleInstance = value; }
        }

        internal static void MainWindowNavigate(UserControl UserControl)
        {
            GetMainWindow.MainContent.Content = UserControl;
        }
        internal static void MainWindowNavigate(Window window)
        {
            // Only the window's Content tree is moved into MainContent; the Window itself is not
            // shown here.
            GetMainWindow.MainContent.Content = window.Content;
        }

        public static MainEntryWIN GetMainEntryWIN
        {
            get { return MainEntryWIN.SingleInstance; }
            set {MainEntryWIN.SingleInstance = value;
            }
        } 


        internal static void MainEntryWindowNavigate(UserControl UserControl)
        {
            GetMainEntryWIN.MainEntryContent.Content = UserControl;
        }
        internal static void MainEntryWindowNavigate(Window window)
        {
            GetMainEntryWIN.MainEntryContent.Content = window.Content;
        }

        public static View.UploadDownLoad.MainUploadDownloadWIN GetUploadDownloadWIN
        {
            get { return View.UploadDownLoad.MainUploadDownloadWIN.SingleInstance; }
            set { View.UploadDownLoad.MainUploadDownloadWIN.SingleInstance = value; }
        }

        /// <summary>
        /// Created once, when ViewNavigation is first used, and shared by all callers.
        /// </summary>
        public static CheckServerState CheckServerState = new CheckServerState();

    }
}
