using System.Windows;

using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Media.Animation;

namespace BelleLia.View.Chat
{
    /// <summary>
    /// Interaction logic for MainChat.xaml
    /// </summary>
    public partial class MainChat : Window
    {
        public static MainChat SingleInstance_;

        /// <summary>
        /// Lazily creates one shared chat window; setting null lets a new one be created.
        /// </summary>
        public static MainChat SingleInstance
        {
            get
            {
                if (SingleInstance_ == null)
                {
                    SingleInstance_ = new MainChat();
                }
                return SingleInstance_;
            }
            set { SingleInstance_ = value; }
        }

        public MainChat()
        {
            InitializeComponent();
            // A closed window cannot be shown again, so the next read makes a new one.
            Closed += (sender, e) => SingleInstance_ = null;

            // Loads the video-chat page as soon as the window is built.
            WEBBrowser.Navigate("https://appr.tc/");
          
        }

        /// <summary>
        /// Reloads the video-chat page from its start address.
        /// </summary>
        private void BTNGo(object sender, RoutedEventArgs e)
        {
            WEBBrowser.Navigate("https://appr.tc/");
        }
    }
}
