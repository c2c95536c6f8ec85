/*
 * Static access point to the app's single-instance views: each property forwards to that view's
 * SingleInstance, so reads and writes here and there reach the same object. MainContentNavigation
 * swaps what the shared main window's MainContent shows, taking either a Page or a UserControl.
 */
using System.Windows.Controls;
using MileNor.Views.SyncEngin;
using MileNor.Views.UserAccount;
using MileNor.Views.RenraRioAssistant;

namespace MileNor
{
    internal static class ViewNavigation
    {
        public static MainWindow MainWindow
        {
            get
            {
                return MainWindow.SingleInstance;
            }
            set
            {
                MainWindow.SingleInstance = value;
            }
        }
        public static LoginPage LoginPage
        {
            get
            {
                return LoginPage.SingleInstance;
            }
            set
            {
                LoginPage.SingleInstance = value;
            }
        }
        public static AssistantFace AssistantFace
        {
            get
            {
                return AssistantFace.SingleInstance;
            }
            set
            {
                AssistantFace.SingleInstance = value;
            }
        }
        public static SyncEnginTaskManagerView SyncEnginTaskManagerView
        {
            get
            {
                return SyncEnginTaskManagerView.SingleInstance;
            }
            set
            {
                SyncEnginTaskManagerView.SingleInstance = value;
            }
        }
        /// <summary>
        /// Reads or replaces MainContent.Content on the shared main window, creating that window
        /// first if none exists.
        /// </summary>
        public static object GetMainContent
        {
            get
            {
                return ViewNavigation.MainWindow.MainContent.Content;

            }
            set
            {
                ViewNavigation.MainWindow.MainContent.Content = value;

            }
        }

        /// <summary>
        /// For a Page, it is the page's Content, not the page itself, that is placed in
        /// MainContent.
        /// </summary>
        public static void MainContentNavigation(Page page)
        {
            ViewNavigation.MainWindow.MainContent.Content = page.Content;

        }

        /// <summary>
        /// A UserControl is placed in MainContent as it is.
        /// </summary>
        public static void MainContentNavigation(UserControl userControl)
        {
            ViewNavigation.MainWindow.MainContent.Content = userControl;

        }

    }
}
