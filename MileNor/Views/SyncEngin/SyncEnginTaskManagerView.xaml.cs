/*
 * A window that lists the entries of SyncOperations.SyncOperationList and refreshes that list
 * every second. Its buttons act on the same shared list: stop the selected operation, clear
 * finished ones, stop all of them, or start the sync engine again. The list shows anonymous copies
 * of each operation's id, icon, title and progress values, so any change to the shared list
 * appears at the next refresh. Closing the window only hides it. Every handler logs its exceptions
 * and does not rethrow them.
 */
using System;
using System.ComponentModel;
using System.Linq;
using System.Timers;
using System.Windows;
using MileNor.SyncEngin;

namespace MileNor.Views.SyncEngin
{
    /// <summary>
    /// Interaction logic for SyncEnginTaskManagerView.xaml
    /// </summary>
    public partial class SyncEnginTaskManagerView : Window
    {
        public static SyncEnginTaskManagerView SingleInstance_ = null;
        public SyncEnginTaskManagerView()
        {
            InitializeComponent();
            SingleInstance_ = this;
        }

        public static SyncEnginTaskManagerView SingleInstance
        {
            get
            {
                if (SingleInstance_ == null)
                    SingleInstance_ = new SyncEnginTaskManagerView();
                return SingleInstance_;
            }
            set { SingleInstance_ = value; }
        }
        private void Window_Closing(object sender, System.ComponentModel.CancelEventArgs e)
        {
            // Cancelling the close keeps the window alive, so it can be shown again without a new
            // window being built.
            e.Cancel = true;
            ViewNavigation.SyncEnginTaskManagerView.Hide();
        }

        private void BTN_Refresh(object sender, RoutedEventArgs e)
        {
            try
            {
                ViewNavigation.SyncEnginTaskManagerView.Dispatcher.Invoke(() =>
                {
                    // Select is deferred, so Items.Refresh below enumerates the shared list again
                    // and builds new items from its current state.
                    ViewNavigation.SyncEnginTaskManagerView.OperationListView.ItemsSource = SyncOperations.SyncOperationList.Select(x => new { OperationID = x.OperationID, OperationIconPath = x.IconPath, OperationTitle = x.OperationTitle, ProgressBarValue = x.ProgressBarValue, ProgressBarMaximum = x.ProgressBarMaximum });
                    ViewNavigation.SyncEnginTaskManagerView.OperationListView.Items.Refresh();
                });
            }
            catch (Exception ex)
            {
                DataAccess.WebExceptionHandel.AddToLogFile(ex, "iterateSecondsElapsed func ");
            }
        }

        private void OperationListView_Loaded(object sender, RoutedEventArgs e)
        {
            // A System.Timers.Timer raises Elapsed on a thread-pool thread, not the UI thread,
            // which is why the handler marshals its work through the Dispatcher.
            Timer timer = new Timer();
            timer.Elapsed += iterateSecondsElapsed;
            timer.Interval = 1000; // 1 Seconds
            timer.Start();
        }
        private void iterateSecondsElapsed(object sender, ElapsedEventArgs e)
        {
            try
            {
                // Invoke blocks the timer thread until the UI update finishes.
                this.Dispatcher.Invoke(() =>
                {
                    // Rebinds a fresh anonymous projection every second, so progress values shown
                    // are snapshots and never update in place. The selected operation is chosen
                    // again by its id, so Kill still finds it.
                    var selected = OperationListView.SelectedValue;
                    OperationListView.ItemsSource = SyncOperations.SyncOperationList.Select(x => new { OperationID=x.OperationID, OperationIconPath=x.IconPath, OperationTitle = x.OperationTitle, ProgressBarValue = x.ProgressBarValue, ProgressBarMaximum = x.ProgressBarMaximum });
                    OperationListView.Items.Refresh();
                    OperationListView.SelectedValue = selected;
                });
            }
            catch (Exception ex)
            {
                DataAccess.WebExceptionHandel.AddToLogFile(ex, "iterateSecondsElapsed func ");
            }
        }

        private void BTN_Kill(object sender, RoutedEventArgs e)
        {
            try
            {
                this.Dispatcher.Invoke(() =>
                {
                    if (OperationListView.SelectedItems.Count == 1)
                    {
                        // The item is an anonymous projection, so OperationID is read through
                        // dynamic. If the bound item has no such member, the lookup throws and the
                        // error is logged.
                        Guid id = ((dynamic)OperationListView.SelectedItem).OperationID;
                        // First throws when the operation is no longer in the list, for example
                        // when it was removed between refreshes. The exception is caught and
                        // logged below.
                        DAVISyncOperation operation =  SyncOperations.SyncOperationList.Where(x=>x.OperationID == id).First();
                        if (operation != null)
                        {
                            // The operation is stopped before it is taken out of the list, so it
                            // cannot end up stopped but still listed, or listed but still running.
                            operation.KillOperation();
                            SyncOperations.SyncOperationList.Remove(operation);
                        }
                    }
                });
            }
            catch (Exception ex)
            {
                DataAccess.WebExceptionHandel.AddToLogFile(ex, "BTN_Kill event ");
            }
        }

        private void BTN_ClearCompletedTask_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                // Only operations whose state is Done are removed. They disappear from the view at
                // the next one-second refresh.
                SyncOperations.SyncOperationList.RemoveAll(x => x.SyncOperationState == DAVSyncConstant.SyncOperationState.Done);
            }
            catch (Exception ex)
            {
                DataAccess.WebExceptionHandel.AddToLogFile(ex, "BTN_ClearCompletedTask_Click event ");
            }
        }

        private void BTN_RunningTasksTask_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                // ToList takes a copy, so removing each operation from the shared list inside the
                // loop does not disturb the enumeration.
                SyncOperations.SyncOperationList.ToList().ForEach(t =>
                {
                    t.KillOperation();
                    SyncOperations.SyncOperationList.Remove(t);
                });
            }
            catch (Exception ex)
            {
                DataAccess.WebExceptionHandel.AddToLogFile(ex, "BTN_RunningTasksTask_Click event ");
            }
        }

        private async void BTN_RestartSync_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                try
                {
                    // The inner catch logs any failure from StartSync, so the outer catch is
                    // reached only if the logging itself throws.
                    DAVSyncEngin.StartSync();
                }
                catch (Exception ex)
                {
                    DataAccess.WebExceptionHandel.AddToLogFile(ex, "BTN_RestartSync_Click() event");
                }
            }
            catch (Exception ex)
            {
                DataAccess.WebExceptionHandel.AddToLogFile(ex, "BTN_RestartSync_Click event ");
            }
        }
    }
}
