/*
 * Supplies Outlook's ribbon through IRibbonExtensibility: GetCustomUI returns the embedded ribbon
 * XML, and Office then calls the public methods taking an IRibbonControl as button callbacks,
 * matching them by the names that XML gives. Upload, RenraRioMain and SwitchUser reach the
 * add-in's windows through the ViewNavigation singletons. Upload and RenraRioMain both check
 * UserSessionINFO.UserINFO and send a user with no session to the entry window first. GetImage
 * turns a named resource into the IPictureDisp type the ribbon's COM interface uses, and every
 * callback except SwitchUser logs exceptions with WebExceptionHandel instead of letting them reach
 * Office.
 */
using Microsoft.Office.Core;
using System;
using System.CodeDom.Compiler;
using System.IO;
using System.Reflection;
using System.Runtime.InteropServices;
using System.Windows.Forms;
using BelleLia.Constants;
using BelleLia.DataAccess;
using BelleLia.View;
using BelleLia.View.EntryWindows;

namespace BelleLia
{
    [ComVisible(true)]
    public class Ribbon : IRibbonExtensibility
    {
        private IRibbonUI ribbon;

        UserSettings userSettings = new UserSettings();
        public Ribbon()
        {
        }

        public void SwitchUser(IRibbonControl control)
        {
            // As the main window's own Switch user button: the signed-in user's window closes
            // and a fresh one replaces it.
            ViewNavigation.GetMainWindow.SwitchUser();
        }
        public void Upload(IRibbonControl control)
        {
            try
            {
                // Clearing first means a mail item attached by an earlier click never carries over
                // to this one, whichever branch follows.
                ViewNavigation.GetUploadDownloadWIN.CurrentMailItem = null;
                // Context is the Inspector when the button sits in an open item's window; from any
                // other window the cast yields null and no mail is attached.
                Microsoft.Office.Interop.Outlook.Inspector currentInspector = control.Context as Microsoft.Office.Interop.Outlook.Inspector;
                Microsoft.Office.Interop.Outlook.MailItem currentMailItem = null;
                if (currentInspector != null)
                {
                    // Only a MailItem is attached; any other item type open in the inspector
                    // leaves CurrentMailItem null.
                    if (currentInspector.CurrentItem is Microsoft.Office.Interop.Outlook.MailItem)
                    {
                       currentMailItem = currentInspector.CurrentItem as Microsoft.Office.Interop.Outlook.MailItem;
                        ViewNavigation.GetUploadDownloadWIN.CurrentMailItem = currentMailItem;
                       
                    }
                    else
                    {
                        ViewNavigation.GetUploadDownloadWIN.CurrentMailItem = null;

                    }
                }
                else
                {
                    ViewNavigation.GetUploadDownloadWIN.CurrentMailItem = null;
                }
                // With no signed-in session the upload window is not opened at all; the entry
                // window is shown and started instead, and nothing here resumes the upload
                // afterwards.
                if (UserSessionINFO.UserINFO == null)
                {
                   userSettings.GetSetting("UserName");
                   userSettings.GetSetting("UserPassword");
                    ViewNavigation.GetMainEntryWIN.Show();
                    ViewNavigation.GetMainEntryWIN.Start();
                }
                else
                {
                    // Uploads go to the fixed folder "OutLook Uploads" under the server's WebDAV
                    // root, with "/remote.php/webdav/OutLook Uploads" appended to CloudUrl as it
                    // stands, so a CloudUrl ending in a slash yields a double slash.
                    ViewNavigation.GetUploadDownloadWIN.WebDavResourcePath = Properties.Settings.Default.CloudUrl + "/remote.php/webdav/OutLook Uploads";
                    ViewNavigation.GetUploadDownloadWIN.Show();
                    // InitialUpload is queued on the window's dispatcher rather than called
                    // directly, so it runs only after Show has returned and this callback has
                    // finished.
                    ViewNavigation.GetUploadDownloadWIN.Dispatcher.BeginInvoke(new Action(ViewNavigation.GetUploadDownloadWIN.InitialUpload));
                }
            }
            catch (Exception ex)
            {
                WebExceptionHandel.AddToLogFile(ex, "Ribbon / Upload() func ");
            }
        }
        public void GoOnLineCloud(IRibbonControl control)
        {
            try
            {
                userSettings.GetSetting("UserName");
                userSettings.GetSetting("UserPassword");
                // Process.Start with a URL hands it to the system's default handler, opening the
                // server's web file view.
                System.Diagnostics.Process.Start(Properties.Settings.Default.CloudUrl + "/apps/files");
            }
            catch (Exception ex)
            {
                WebExceptionHandel.AddToLogFile(ex, "Ribbon / GoOnLineCloud() func ");
            }
        }

        public void RenraRioMain(IRibbonControl control)
        {
            try
            {
                // This is the same session check as in Upload: without UserINFO the entry window
                // opens instead of the main window.
                if (UserSessionINFO.UserINFO==null)
                {
                    userSettings.GetSetting("UserName");
                    userSettings.GetSetting("UserPassword");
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
                WebExceptionHandel.AddToLogFile(ex, "Ribbon / RenraRioMain() func ");
            }
        }

        public void GoChat(IRibbonControl control)
        {
            try
            {
                View.Chat.MainChat.SingleInstance.Show();
            }
            catch (Exception ex)
            {
                WebExceptionHandel.AddToLogFile(ex, "Ribbon / GoChat() func ");
            }
        }

        public string GetCustomUI(string ribbonID)
        {
            // The ribbonID is ignored, so the same markup is returned for every ribbon type
            // Outlook asks for; a missing resource yields null.
            return GetResourceText("BelleLia.Ribbon.xml");
        }

        public void Ribbon_Load(IRibbonUI ribbonUI)
        {
            // Keeps the IRibbonUI handle that Office passes once the XML has loaded.
            this.ribbon = ribbonUI;
        }

        /// <summary>
        /// Scans every manifest resource name and matches case-insensitively, so
        /// "bellelia.ribbon.xml" would still find "BelleLia.Ribbon.xml". The first match is read
        /// whole as text, and null comes back when nothing matches.
        /// </summary>
        private static string GetResourceText(string resourceName)
        {
            Assembly asm = Assembly.GetExecutingAssembly();
            string[] resourceNames = asm.GetManifestResourceNames();
            for (int i = 0; i < resourceNames.Length; ++i)
            {
                if (string.Compare(resourceName, resourceNames[i], StringComparison.OrdinalIgnoreCase) == 0)
                {
                    using (StreamReader resourceReader = new StreamReader(asm.GetManifestResourceStream(resourceNames[i])))
                    {
                        if (resourceReader != null)
                        {
                            return resourceReader.ReadToEnd();
                        }
                    }
                }
            }
            return null;
        }

        public stdole.IPictureDisp GetImage(string imageName)
        {
            // The resource named here must be a Bitmap; an object of another type makes the cast
            // throw, and this method has no try block.
            return PictureConverter.ImageToPictureDisp((System.Drawing.Bitmap)Properties.Resources.ResourceManager.GetObject(imageName));
        }

        /// <summary>
        /// Subclasses AxHost only to reach its protected static converters between GDI+ images and
        /// OLE IPictureDisp. The private constructor exists just to satisfy the base constructor,
        /// so the class is never instantiated.
        /// </summary>
        internal class PictureConverter : AxHost
        {
            private PictureConverter() : base(String.Empty) { }

            public static stdole.IPictureDisp ImageToPictureDisp(System.Drawing.Image image)
            {
                return (stdole.IPictureDisp)GetIPictureDispFromPicture(image);
            }

            public static stdole.IPictureDisp IconToPictureDisp(System.Drawing.Icon icon)
            {
                // Icons are converted with ToBitmap first, so they follow the same path as images.
                return ImageToPictureDisp(icon.ToBitmap());
            }

            public static System.Drawing.Image PictureDispToImage(stdole.IPictureDisp picture)
            {
                return (System.Drawing.Image)GetPictureFromIPicture(picture);
            }
        }
    }
}
