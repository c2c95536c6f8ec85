/*
 * Lets the user send a message by mail from a window prefilled with the session's name and
 * password. The send handler checks email, password, subject and body in that order, then disables
 * the button and sends through MailClient on a pool thread, reading the fields through the
 * dispatcher. It re-enables the button after either outcome.
 */
using System;
using System.Threading.Tasks;
using System.Windows;
using MileNor.Constants;
using MileNor.Helper;

namespace MileNor.Views.RenraRio
{
    /// <summary>
    /// Interaction logic for ContactUS.xaml
    /// </summary>
    public partial class ContactUS : Window
    {
        /// <summary>
        /// One MailClient serves every send from this window.
        /// </summary>
        MailClient mail = new MailClient();
        public ContactUS()
        {
            InitializeComponent();



            // Any exception while prefilling is swallowed, so the window still opens, with
            // whichever fields were filled.
            try
            {
                TXEmail.Text = UserSessionINFO.UserName;
                TXPassword.Password = UserSessionINFO.UserPassWord;
                TXSubject.Focus();
            }
            catch (Exception ex)
            {

             
            }
        }

        private async void BTNSend_Click(object sender, RoutedEventArgs e)
        {
            try
            {


                // Whitespace-only input counts as empty, and the first empty field stops the send
                // with its own message.
                if (TXEmail.Text.Trim() == "")
                {
                    MessageBox.Show("please Enter  email",
                            "RenraRio");
                    return;
                }
                if (TXPassword.Password.Trim() == "")
                {
                    MessageBox.Show("please Enter  Password",
                            "RenraRio");
                    return;
                }
            
                if (TXSubject.Text.Trim() == "")
                {
                    MessageBox.Show("please Enter Message Subject",
                            "RenraRio");
                    return;
                }
                if (TXBody.Text.Trim() == "")
                {
                    MessageBox.Show("please Enter Message body",
                            "RenraRio");
                    return;
                }
                // Disabled so a second click cannot start another send while this one runs.
                BTNSend.IsEnabled = false;

                await Task.Run(() => {
                    string Email=string.Empty;
                    string Password = string.Empty;
                    string Subject = string.Empty;
                    string Body = string.Empty;
                    // WPF controls can only be read on their UI thread, so the pool thread copies
                    // their values through Dispatcher.Invoke before sending.
                    this.Dispatcher.Invoke(() => {

                        Email = TXEmail.Text;
                        Password = TXPassword.Password;
                        Subject = TXSubject.Text;
                        Body = TXBody.Text;

                    });
                    // Result blocks only this pool thread until SendMail finishes, not the window.
                    if ((mail.SendMail(Email, Password, Subject, Body)).Result)
                    {

                        MessageBox.Show("Message sent successfully",
                           "RenraRio");
                        this.Dispatcher.Invoke(() =>
                        {
                            BTNSend.IsEnabled = true;
                        });
                    }
                    else
  
                    {
                        MessageBox.Show("Message send failure",
                      "RenraRio");
                        this.Dispatcher.Invoke(() =>
                        {
                            BTNSend.IsEnabled = true;
                        });
                    }


                });





            }
            catch (Exception ex)
            {
                // An exception from the awaited Task.Run resurfaces here. The continuation after
                // await runs on the window's UI thread, so the button can be re-enabled directly.
                DataAccess.WebExceptionHandel.AddToLogFile(ex, "BTNSend_Click() event");
                MessageBox.Show("Message send failure", "RenraRio");
                BTNSend.IsEnabled = true;
            }
        }
    }
}
