/*
 * Shows the user account view and, once it has loaded, fills its profile picture from
 * WebRequestClient, logging any failure.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using BelleLia.DataAccess;
using BelleLia.Models;

namespace BelleLia.View.UserAccount
{
    public partial class UserAccountMainView : UserControl
    {     
        public UserAccountMainView()
        {
            InitializeComponent();
        }
        private async void LoadedAsync(object sender, RoutedEventArgs e)
        {
            try
            {
                var userImage = await WebRequestClient.GetUserImageAsync(100);

                // Dispatcher.Invoke runs the assignment on the control's UI thread; when the
                // continuation is already on that thread, Invoke runs it at once.
                this.Dispatcher.Invoke(() => { UserProfileImage.Source = userImage; });
            }
            catch (Exception ex)
            {
                WebExceptionHandel.AddToLogFile(ex, "UserAccountMainView usercontrol");
            }
        }
    }
}
