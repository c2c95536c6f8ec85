/*
 * Browses a WebDAV store: it lists one folder at a time, keeps a breadcrumb trail in Npath, and
 * passes downloads, uploads and shares to other views. Every navigation goes through
 * LoadResources, which fetches a listing, shows it and updates the trail. The current folder is
 * always the last Npath entry after sorting by FullPath. Because nested paths sort after their
 * parents, that entry is the deepest one. Create, delete and drop actions work on that folder, and
 * downloads and drops are queued in the shared upload/download window.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Input;
using BelleLia.DataAccess;
using BelleLia.Models;

namespace BelleLia.View.Navigation
{
    /// <summary>
    /// Interaction logic for MainPathNavigationUS.xaml
    /// </summary>
    public partial class MainPathNavigationUS : UserControl
    {
        /// <summary>
        /// One client is shared by every server call in this control.
        /// </summary>
        DecaWebDAVClient DavClient = new DecaWebDAVClient();
        /// <summary>
        /// Holds the latest listing; each LoadResources call replaces it.
        /// </summary>
        List<ResourceInfo> ResourcesList = new List<ResourceInfo>();
        /// <summary>
        /// Breadcrumb entries, each a folder URL and display name. The bar is bound to a sorted
        /// copy, so it only changes when ItemsSource is reassigned.
        /// </summary>
        List<NavigationPath> Npath = new List<NavigationPath>();
        public MainPathNavigationUS()
        {
            InitializeComponent();
            // Npath is still empty here, so the bar stays blank until the first listing returns.
            NavigationBar.ItemsSource = Npath.OrderBy(x => x.FullPath).ToList();
            // With no arguments this lists the root and resets the trail to a single "Root" entry;
            // the constructor does not wait for it.
            LoadResources();
        }
        #region Methodes
        /// <summary>
        /// Callers cannot await this method; fetch errors are logged here and never reach them. The
        /// display name drives the trail. "Root" resets it to just this path. Any other name,
        /// including the empty one used for breadcrumb clicks, adds the path only if it is not
        /// already present.
        /// </summary>
        public async void LoadResources(string path = null , string PathDisplayName="Root")
        {
            // A null path means the root. For example, a CloudUrl of "X" gives
            // "X/remote.php/webdav".
            path = path ?? Properties.Settings.Default.CloudUrl + "/remote.php/webdav";
            try
            {
                // The upload window's target is set before the fetch, so it points at this path
                // even when the listing fails.
                ViewNavigation.GetUploadDownloadWIN.WebDavResourcePath = path;
                ResourcesList = await DavClient.GetResourcesList(path);
                // List and breadcrumb updates run through the control's Dispatcher.
                this.Dispatcher.Invoke(() => {
                    NavigationListView.ItemsSource = ResourcesList;
                if (PathDisplayName.Trim() != "Root")
                {
                    // Paths are compared after trimming, so reopening a folder already on the
                    // trail does not add it twice.
                    if (!Npath.Any(x => x.FullPath.Trim() == path.Trim()))
                    {
                        Npath.Add(new NavigationPath() { FullPath = path, PathDisplayName = PathDisplayName });
                    }
                }
                else if(PathDisplayName.Trim() == "Root")
                {
                    // A fresh list replaces the whole trail, leaving the root as its only entry.
                    Npath = new List<NavigationPath>();
                    Npath.Add(new NavigationPath() { FullPath = path, PathDisplayName = PathDisplayName });
                }
                // Assigning a new sorted copy is what makes the bar redraw; changing Npath alone
                // does not.
                NavigationBar.ItemsSource = Npath.OrderBy(x => x.FullPath).ToList();
                    
                });
            }
            catch (Exception e)
            {
                // On failure only a log entry is written; the list and the trail keep what they
                // showed before.
                WebExceptionHandel.AddToLogFile(e,"MainPathNavigationUS / LoadResources");
            }
        }
        #endregion
        #region Events

        private void PathSelectedEvent(object sender,RoutedEventArgs e)
        {
            try
            {
                // The clicked breadcrumb button's Tag holds that entry's full path.
                string Path = (sender as Button).Tag.ToString();
                // Entries with more slashes than the clicked path are deeper, so they are removed.
                // For example, clicking ".../webdav/A" drops ".../webdav/A/B" and
                // ".../webdav/A/B/C".
                Npath.RemoveAll(x => x.FullPath.Count(f => f =='/' )
                                    > Path.Count(f => f == '/')
                                );
                    NavigationBar.ItemsSource = Npath.OrderBy(x => x.FullPath).ToList();
                    // The empty display name adds nothing here, because the clicked path is
                    // already on the trail.
                    LoadResources(Path, "");
            }
            catch (Exception ex)
            {
                WebExceptionHandel.AddToLogFile(ex, "MainPathNavigationUS / LoadResources");
            }
        }
        private void NavigationListView_MouseDoubleClick(object sender, MouseButtonEventArgs e)
        {
            try
            {
                if(NavigationListView.SelectedItems.Count == 1)
                {
                    ResourceInfo selectedItem = (ResourceInfo)NavigationListView.SelectedItem;
                    // Only folders navigate; double-clicking a file does nothing. The folder's
                    // name becomes its breadcrumb label.
                    if (selectedItem.IsFolder == true)
                    {
                        LoadResources(selectedItem.ResourceBaseUri+ "/" +selectedItem.Name, selectedItem.Name);
                    }
                }
            }
            catch (Exception ex)
            {
                WebExceptionHandel.AddToLogFile(ex, "MainPathNavigationUS / LoadResources");
            }
        }

        private void BTNGOMainUploadDownloadWIN_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                // The upload window targets the current folder. If the trail is empty, Last throws
                // and the exception is only logged.
                ViewNavigation.GetUploadDownloadWIN.WebDavResourcePath = Npath.OrderBy(x => x.FullPath).ToList().Last().FullPath;
                ViewNavigation.GetUploadDownloadWIN.Show();
            }
            catch (Exception ex)
            {
                WebExceptionHandel.AddToLogFile(ex, "MainPathNavigationUS / LoadResources");
            }
        }

        private void BTNGODownloadWIN_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                
                    if (NavigationListView.SelectedItems.Count != 0)
                    {
                        using (System.Windows.Forms.FolderBrowserDialog dialog = new System.Windows.Forms.FolderBrowserDialog())
                        {
                            if (dialog.ShowDialog() == System.Windows.Forms.DialogResult.OK)
                            {
                                foreach (ResourceInfo i in NavigationListView.SelectedItems)
                                {
                                // Folders in the selection are skipped. Each file is queued as a
                                // download from its remote URL to the chosen local folder plus "/"
                                // plus its name.
                                if (i.IsFolder==false)
                                {
                                    try
                                    {
                                        ViewNavigation.GetUploadDownloadWIN.UploadDownloadListView.Items.Add(new View.UploadDownLoad.FileDownLoadUC(i.ResourceBaseUri + "/" + i.Name, dialog.SelectedPath + "/" + i.Name,i.Name));
                                    }
                                    catch(Exception ex)
                                    {
                                        // A failure on one item is logged and the remaining items
                                        // are still queued.
                                        WebExceptionHandel.AddToLogFile(ex, "MainPathNavigationUS / LoadResources");
                                    }
                                }
                            }

                                ViewNavigation.GetUploadDownloadWIN.CurrentMailItem = null;
                                ViewNavigation.GetUploadDownloadWIN.Show();
                            }
                        }
                        
                }
                else
                {
                    MessageBox.Show("Select the files first", "RenraRio");
                }
            }
            catch (Exception ex)
            {
                WebExceptionHandel.AddToLogFile(ex, "MainPathNavigationUS / LoadResources");
            }
        }

        private async void BTNAddFolder_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                var FDialog = new View.FileFolderOperation.GetFolderName();
                // The dialog is modal; nothing is created unless it returns true.
                FDialog.ShowDialog();
                if(FDialog.DialogResult == true)
                {
                    // With an empty trail there is no current folder, so the new folder goes under
                    // the root.
                    if (Npath.Count == 0)
                    {
                        if (await DavClient.CreateDirectory(Properties.Settings.Default.CloudUrl + "/remote.php/webdav" + "/"+ FDialog.FolderName))
                        {
                            // The root is reloaded; the "Root" name resets the breadcrumb to it
                            // as its only entry.
                            LoadResources(Properties.Settings.Default.CloudUrl + "/remote.php/webdav", "Root");
                        }
                    }
                    else if(await DavClient.CreateDirectory(Npath.OrderBy(x => x.FullPath).ToList().Last().FullPath+ "/" +FDialog.FolderName))
                    {
                        // The current folder is reloaded with its own display name. A non-root
                        // entry is already present, so the trail does not change; "Root" resets it
                        // to the same single entry.
                        LoadResources(Npath.OrderBy(x => x.FullPath).ToList().Last().FullPath , Npath.OrderBy(x => x.FullPath).ToList().Last().PathDisplayName);
                    }
                }
            }
            catch (Exception ex)
            {
                WebExceptionHandel.AddToLogFile(ex, "MainPathNavigationUS / LoadResources");
            }
        }

        private void BTNOpenShareForItem_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                if (NavigationListView.SelectedItems.Count == 1)
                {
                    // The side panel opens at a fixed width of 220, the same value the collapse
                    // handler checks.
                    if (ShareItemsSide.Width == 0)
                    {
                        ShareItemsSide.Width = 220;
                    }
                    // The name and the path (Tag, the row's ResourceBaseUriByName) both come from
                    // the clicked row.
                    string NameSide = ((sender as Button).DataContext as ResourceInfo).Name;
                    string remotepath = (sender as Button).Tag.ToString();
                    // Names of 14 or more characters show their first 12 plus "..."; a
                    // 13-character name is shown whole.
                    if (NameSide.Count() > 13)
                    {
                        TXSharedItemName.Content = NameSide.Substring(0, 12) + "...";
                    }
                    else
                    {
                        TXSharedItemName.Content = NameSide;
                    }
                    // Each click builds a new share view for the clicked item's path and replaces
                    // the previous panel content.
                    View.Shares.ShareItems ShareItems = new View.Shares.ShareItems(remotepath);
                    ShareItemsSideContent.Content = ShareItems;
                }
            }
            catch (Exception ex)
            {
                WebExceptionHandel.AddToLogFile(ex, "MainPathNavigationUS / BTNOpenShareForItem_Click");
            }
        }

        private void BTNcollapseShareSide_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                // The panel only collapses when it is at the open width; its label and content are
                // cleared along with it.
                if (ShareItemsSide.Width == 220)
                {
                    TXSharedItemName.Content = "";
                    ShareItemsSide.Width = 0;
                    ShareItemsSideContent.Content = null;
                }
            }
            catch (Exception ex)
            {
                WebExceptionHandel.AddToLogFile(ex, "MainPathNavigationUS / BTNcollapseShareSide_Click");
            }
        }

        private async void BTNDelete_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                // The confirmation is only asked when at least one item is selected.
                if (NavigationListView.SelectedItems.Count != 0 && MessageBox.Show("You want to delete this items . Are you sure ?", "RenraRio", MessageBoxButton.YesNo, MessageBoxImage.Question) == MessageBoxResult.Yes)
                {
                    StringBuilder Message = new StringBuilder();
                    Message.Append("Deleted items state:"+ Environment.NewLine);
                    foreach (ResourceInfo item in NavigationListView.SelectedItems)
                    {
                        try
                        {
                        // Items named "OutLook Uploads" are never deleted; a message appears for
                        // each one selected.
                        if(item.Name.Trim() != "OutLook Uploads"){
                        string Res = item.ResourceBaseUriByName;
                        // Deletion is only attempted on items the server reports as existing.
                        // Missing items get no line in the summary.
                        if (await DavClient.Exists(Res))
                        {
                                if(await DavClient.Delete(Res))
                                {
                                    Message.Append(item.Name+" : Deleted"+ Environment.NewLine);
                                }else
                                {
                                    Message.Append(item.Name + " : Failed"+ Environment.NewLine);
                                }
                            }
                        }else
                        {
                            MessageBox.Show("OutLook Uploads can not be deleted.", "RenraRio");
                        }
                        }
                        catch (Exception ex)
                        {
                            // A failure on one item is logged and the loop moves on to the next
                            // selected item.
                            WebExceptionHandel.AddToLogFile(ex, "MainPathNavigationUS / BTNDelete_Click");
                        }
                    }
                    // After the loop the current folder is reloaded without awaiting it, so the
                    // summary may appear before the list refreshes.
                    LoadResources(Npath.OrderBy(x => x.FullPath).ToList().Last().FullPath, Npath.OrderBy(x => x.FullPath).ToList().Last().PathDisplayName);
                    // User info is fetched again with the session credentials so the quota display
                    // reflects the freed space.
                    Constants.UserSessionINFO.UserINFO = await DataAccess.WebRequestClient.GETUserINFO(Constants.UserSessionINFO.UserName,Constants.UserSessionINFO.UserPassWord);
                    Helper.UnitSizeConverter.UpdateQuotaUIDisplay(Constants.UserSessionINFO.UserINFO.Data.Quota);
                    MessageBox.Show(Message.ToString());
                }
            }
            catch (Exception ex)
            {
                WebExceptionHandel.AddToLogFile(ex, "MainPathNavigationUS / BTNDelete_Click");
                // A failure outside the per-item loop, such as the user info request, is logged
                // and the user is asked to check the connection.
                MessageBox.Show("Check your Internet connection and try again.");
            }
        }
        #endregion
        #region Drag Drop

        private void NavigationListView_Drop(object sender, DragEventArgs e)
        {
            try
            {
                // Only file drops are handled; other dragged data is ignored.
                if (e.Data.GetDataPresent(DataFormats.FileDrop))
                {
                    this.Dispatcher.Invoke(delegate
                    {
                        ViewNavigation.GetUploadDownloadWIN.Show();
                        // Note that you can have more than one file.
                        foreach (string file in (string[])e.Data.GetData(DataFormats.FileDrop))
                        {
                            try
                            {
                                // Each dropped local file is queued as an upload into the current
                                // folder, the last entry of the sorted trail.
                                View.UploadDownLoad.FileUploadUC AddFileUploadUC = new View.UploadDownLoad.FileUploadUC(Npath.OrderBy(x => x.FullPath).ToList().Last().FullPath ,file,null);
                                ViewNavigation.GetUploadDownloadWIN.UploadDownloadListView.Items.Add(AddFileUploadUC);
                            }
                            catch(Exception ex)
                            {
                                // A failure on one dropped file is logged and the remaining files
                                // are still queued.
                                WebExceptionHandel.AddToLogFile(ex, "MainPathNavigationUS / NavigationListView_Drop");
                            }
                        }
                    });
                }
            }
            catch (Exception ex)
            {
                WebExceptionHandel.AddToLogFile(ex, "MainPathNavigationUS / NavigationListView_Drop");
            }
        }

        private void NavigationListView_PreviewMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            try
            {
                var item = sender as FrameworkElement;
                if (item != null)
                {
                    var _ResourceInfo = item.DataContext as ResourceInfo;
                    if (_ResourceInfo != null)
                    {
                        // The DataObject created here is not used.
                        DataObject DataObject = new DataObject();
                    }
                }
            }
            catch (Exception ex)
            {
                WebExceptionHandel.AddToLogFile(ex, "MainPathNavigationUS / NavigationListView_PreviewMouseLeftButtonDown");
            }
        }

        #endregion
    }
}
