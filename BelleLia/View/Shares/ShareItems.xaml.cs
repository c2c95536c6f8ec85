/*
 * Lets the user share one cloud resource and pass on the resulting link. The constructor fills the
 * share-type and permission lists from the enum descriptions and proposes a short random password.
 * The share button sends the resource's server-relative path and the chosen options to
 * WebRequestClient.CreateNewShare, then writes the returned link into TXShareLink. The copy,
 * mouse-over and mail handlers all work from that link box, so they do nothing useful until a
 * share has succeeded.
 */
using System;
using System.ComponentModel;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Shapes;
using Path = System.IO.Path;
using BelleLia.Helper;
using BelleLia.DataAccess;
using BelleLia.View.UploadDownLoad;

namespace BelleLia.View.Shares
{
    /// <summary>
    /// Interaction logic for ShareItems.xaml
    /// </summary>
  
    public partial class ShareItems : System.Windows.Controls.UserControl
    {
        public ShareItems(string ResourceBaseUriByName)
        {
            InitializeComponent();
            this.ResourceBaseUriByName = ResourceBaseUriByName;


            // Each entry pairs an enum value with the text of its DescriptionAttribute, sorted by
            // enum value, so the list shows the descriptions while SelectedValue holds the enum
            // value. A member without a DescriptionAttribute would make the cast yield null and
            // throw here.
            COMShareType.ItemsSource = Enum.GetValues(typeof(Constants.OcsShareType))
                .Cast<Enum>()
                .Select(value => new
                {
                    (Attribute.GetCustomAttribute(value.GetType().GetField(value.ToString()), typeof(DescriptionAttribute)) as DescriptionAttribute).Description,
                    value
                })
                .OrderBy(item => item.value)
                .ToList();
            COMSharePermission.ItemsSource = Enum.GetValues(typeof(Constants.OcsPermission))
                .Cast<Enum>()
                .Select(value => new
                {
                    (Attribute.GetCustomAttribute(value.GetType().GetField(value.ToString()), typeof(DescriptionAttribute)) as DescriptionAttribute).Description,
                    value
                })
                .OrderBy(item => item.value)
                .ToList();
            // A GUID's default string form begins with eight hexadecimal digits, so the proposed
            // password is eight characters drawn from 0-9 and a-f; the user may overwrite it.
            TXSharePassword.Text = Guid.NewGuid().ToString().Substring(0,8);


            // Full permission is preselected. The share type starts unselected, so the user must
            // choose one before sharing.
            COMSharePermission.SelectedValue = Constants.OcsPermission.All;
        }
        public string ResourceBaseUriByName
        {
            get;
            set;
        }

        async private void BTNGOShare_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                if (ResourceBaseUriByName.Trim() != null)
                {
                    // Removing the WebDAV prefix leaves the path relative to the user's root. With
                    // CloudUrl set to U, the text U + "/remote.php/webdav/Docs/a.pdf" becomes
                    // "Docs/a.pdf". A value without that prefix is passed on unchanged.
                    var ResourceByName = ResourceBaseUriByName.Replace(Properties.Settings.Default.CloudUrl + "/remote.php/webdav/", "");
                    // Unboxing a null SelectedValue throws NullReferenceException, so sharing with
                    // no type chosen ends in the catch below.
                    Constants.OcsShareType shareType = (Constants.OcsShareType)COMShareType.SelectedValue;
                    // The text is read even when the share type has hidden this box, so any text
                    // typed earlier is still sent.
                    var shareWith = TXShareWith.Text.Trim();
                    Constants.OcsPermission permissions = (Constants.OcsPermission)COMSharePermission.SelectedValue;
                    var password = TXSharePassword.Text.Trim();
                    // An unset (null) checkbox state counts as no public upload.
                    var PublicUpload = ChPublicUpload.IsChecked ?? false;
                    var cshare = await DataAccess.WebRequestClient.CreateNewShare(ResourceByName, shareWith, shareType, permissions, PublicUpload, password);

                    if (cshare != null)
                    {
                        // The status is compared after lower-casing and trimming, so "OK" or " ok
                        // " match too. A status other than "failure" or "ok" gives no message and
                        // leaves the link box as it was.
                        if (cshare.Meta.Status.ToLower().Trim() == "failure")
                        {
                            // A refused share fills no link; the server's message is shown.
                            System.Windows.Forms.MessageBox.Show("Share failed: " + cshare.Meta.Message, "RenraRio");
                        }
                        else if (cshare.Meta.Status.ToLower().Trim() == "ok")
                        {
                            // The link box and the confirmation are updated through the control's
                            // Dispatcher, which runs them on the UI thread that owns TXShareLink.
                            Dispatcher.Invoke(() =>
                            {
                                TXShareLink.Text = cshare.Data.Url;
                                System.Windows.Forms.MessageBox.Show("Share done");
                            });
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                // Any failure in the share path, from an unselected combo to a network error, is
                // logged and reported with the same generic message.
                WebExceptionHandel.AddToLogFile(ex, "BTNGOShare_Click() func ");
                System.Windows.Forms.MessageBox.Show("Choose a share type, check your Internet connection and try again.", "RenraRio");
            }

        }

        private void BTNCopyLink_Click(object sender, RoutedEventArgs e)
        {
            // A blank or whitespace-only link means no share has succeeded yet, so nothing is
            // copied.
            if (TXShareLink.Text.Trim() == "")
            {
                System.Windows.Forms.MessageBox.Show("Create share link");
                return;
            }
            System.Windows.Clipboard.SetText(TXShareLink.Text);
        }

        private void TXShareLink_MouseEnter(object sender, System.Windows.Input.MouseEventArgs e)
        {
            // Selecting the whole link on hover lets the user copy it with one keystroke; an empty
            // box is left alone.
            if (TXShareLink.Text.Trim() == "") return;
            TXShareLink.SelectAll();
        }

        private void BTNSendToMail_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                if (TXShareLink.Text.Trim() == "")
                {
                    System.Windows.Forms.MessageBox.Show("there is no text to copy.", "RenraRio");
                    return;
                }
                // The mail is created through the Outlook application held in
                // ThisAddIn.application.
                var item = ((Microsoft.Office.Interop.Outlook.MailItem)ThisAddIn.application.CreateItem(Microsoft.Office.Interop.Outlook.OlItemType.olMailItem));
                item.Subject = "This is the subject";
                item.To = "";
                // The body puts the link and the password on separate lines, for example "Shared
                // Link : L", a line break, then "Share Password :P". The password is included
                // whatever share type was used.
                item.Body = "Shared Link : "
                            + TXShareLink.Text.Trim()
                            + System.Environment.NewLine +
                            "Share Password :" + TXSharePassword.Text.Trim();
                  
                item.Importance = Microsoft.Office.Interop.Outlook.OlImportance.olImportanceLow;
                // Display(true) opens the mail window modally, so this handler waits until the
                // user closes it.
                item.Display(true);
            }
            catch (Exception ex)
            {
                // Failures here are only logged; the user sees no message.
                WebExceptionHandel.AddToLogFile(ex, "BTNSendToMail_Click() func ");
            }
        }

        private void COMShareType_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            try
            {
                if (COMShareType.SelectedValue != null)
                {
                    // A link share needs no recipient, so the label and box for the recipient are
                    // hidden; every other type shows them.
                    if ((Constants.OcsShareType)COMShareType.SelectedValue == Constants.OcsShareType.Link)
                    {
                        LAShareWith.Visibility = Visibility.Collapsed;
                        TXShareWith.Visibility = Visibility.Collapsed;
                    }
                    else
                    {
                        LAShareWith.Visibility = Visibility.Visible;
                        TXShareWith.Visibility = Visibility.Visible;
                    }
                }
            }
            catch (Exception ex)
            {
                WebExceptionHandel.AddToLogFile(ex, "COMShareType_SelectionChanged() func ");
            }
        }
    }
}
