/*
 * Backs a WPF browser for remote file storage. Initialize takes an IFileStorageComponent and a
 * NotificationManager, builds a FileTransferOperator for uploads and downloads, and subscribes to
 * change events on all three. Navigation goes through GotoDir, which lists a path asynchronously.
 * On success it sets CurrentDirPath, rebuilds CurrentItems on the dispatcher and redraws the
 * breadcrumb bar, and the Refreshing flag makes overlapping calls return early. Item and
 * notification wrappers raise events that are routed to the rename, download, open-folder, clear
 * and cancel handlers here. Handlers that use fileStorage or fileTransferOperator depend on
 * Initialize having set them.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Threading;
using WorkSpacesClient.Common.Infrastructure.Diagnostics;
using System.Collections.ObjectModel;
using DcvWpf;
using System.ComponentModel;
using WorkSpacesClient.Common.Services.Localization;
using WorkSpacesClient.Common.Services.Metrics;

namespace WorkSpacesClient.Windows.UseCases.FileTransferUseCase
{
    /// <summary>
    /// Interaction logic for FileTransferView.xaml
    /// </summary>
    public partial class FileTransferView : UserControl, INotifyPropertyChanged
    {
        /// <summary>
        /// Null whenever the DataContext is not a FileTransferViewModel, so callers go through the
        /// null-conditional operator.
        /// </summary>
        private FileTransferViewModel ViewModel => this.DataContext as FileTransferViewModel;

        /// <summary>
        /// Hands this view to a newly assigned view model; it does nothing when the new DataContext
        /// is not a FileTransferViewModel.
        /// </summary>
        public void FileTransferView_OnDataContextChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            ViewModel?.SetView(this);
        }

        /// <summary>
        /// These three are assigned only in Initialize and stay null until it has run with a
        /// non-null storage component.
        /// </summary>
        private IFileStorageComponent fileStorage;
        private NotificationManager _notificationManager;
        private FileTransferOperator fileTransferOperator;

        private bool _isUserDownloadAllowed;

        /// <summary>
        /// The empty string stands for the storage root. Child paths are built by appending "/"
        /// plus a name, so "" becomes "/Docs" and then "/Docs/Sub", and every non-root path starts
        /// with '/'.
        /// </summary>
        private string _currentDirPath = "";

        /// <summary>
        /// Set while a listing is in flight; GotoDir returns early when it is set, so two listings
        /// never run at once.
        /// </summary>
        private bool _refreshing;

        private bool _isUserUploadAllowed;
        private bool _isUserUploadOrDownloadAllowed = true; // intentionally true to show the dialog outside of Initialize
        private ObservableCollection<FileTransferViewItem> _currentItems;
        private ObservableCollection<FileTransferNotificationListItem> _currentNotifications;

        public event PropertyChangedEventHandler PropertyChanged;

        public FileTransferView()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Wires the view to its storage and notification sources; with a null storage it closes
        /// the host window on the dispatcher and skips all wiring.
        /// </summary>
        public void Initialize(IFileStorageComponent fileStorage, NotificationManager notificationManager)
        {
            Log.Info("Initializing FileTransferView");
            if (fileStorage == null)
            {
                this.Dispatcher.Invoke(new Action(() => {
                    Log.Error("File storage component was null, exiting FileStorage dialog!");
                    this.Close();
                    return;
                }));
                return;
            }
            this.fileStorage = fileStorage;
            _notificationManager = notificationManager;

            // The operator shares the same storage and notification manager, so its transfers show
            // up in the notification list and raise RefreshNeeded.
            fileTransferOperator = new FileTransferOperator(fileStorage, notificationManager);
            this.IsUserUploadAllowed = fileStorage.IsUploadAllowed;
            _isUserDownloadAllowed = fileStorage.IsDownloadAllowed;
            // Recomputed the same way in the storage PropertyChanged handler below, so the
            // combined flag follows later permission changes.
            IsUserUploadOrDownloadAllowed = (_isUserDownloadAllowed || IsUserUploadAllowed);

            // Only a change in NotificationsCount rebuilds the notification list; other property
            // changes on the manager are ignored.
            _notificationManager.PropertyChanged += new PropertyChangedEventHandler((s, e) =>
            {
                if (e.PropertyName == nameof(NotificationManager.NotificationsCount))
                {
                    CreateCurrentNotifications(_notificationManager.NotificationsList.ToArray());
                }
            });

            // When neither upload nor download is allowed, the view never lists a folder, never
            // hooks RefreshNeeded and leaves the upload bandwidth unchanged.
            if (IsUserUploadOrDownloadAllowed)
            {
                // A finished transfer refreshes the list only when it targets the folder on
                // screen; an upload into "/A" that completes while "/B" is shown is ignored.
                fileTransferOperator.RefreshNeeded += new Action<string>((path) =>
                {
                    if (path == CurrentDirPath)
                        GotoDir(CurrentDirPath);
                });
        
                // If the listing started at the end of Initialize is still running when Loaded
                // fires, Refreshing makes this call return early.
                this.Loaded += new System.Windows.RoutedEventHandler((s, e) =>
                {
                    GotoDir(CurrentDirPath);
                });

                // Because uploads via FileTransferOperator are async, quickly adding new notifications can cause
                // NotificationManager.RecentlyCompleted to incorrectly terminate the NotificationManager, hiding all 
                // notifications before they could be displayed. This bumps the rate limit to reliably show multiple 
                // X-of-X notifications.
                fileStorage.UploadBandwidthKbps = 10240u;

                this.CreateCurrentNotifications(_notificationManager.NotificationsList.ToArray());

                GotoDir(CurrentDirPath);
            }

            // Watches storage availability and permissions for the lifetime of the view.
            fileStorage.PropertyChanged += new PropertyChangedEventHandler((s, e) =>
            {
                if (e.PropertyName == nameof(IFileStorageComponent.IsFileStorageAvailable))
                {
                    // Losing storage availability closes the host window on the UI thread, because
                    // the event may arrive on another thread.
                    if (!fileStorage.IsFileStorageAvailable)
                    {
                        this.Dispatcher.Invoke(new Action(() => {
                            Close();
                        }));
                    }
                } else if (e.PropertyName == nameof(IFileStorageComponent.IsUploadAllowed) || e.PropertyName == nameof(IFileStorageComponent.IsDownloadAllowed))
                {
                    // Permissions are copied again so that bindings to IsUserUploadAllowed and
                    // IsUserUploadOrDownloadAllowed update.
                    IsUserUploadAllowed = fileStorage.IsUploadAllowed;
                    _isUserDownloadAllowed = fileStorage.IsDownloadAllowed;
                    IsUserUploadOrDownloadAllowed = (_isUserDownloadAllowed || IsUserUploadAllowed);
                }
            });

            // Sets the upload bandwidth back to 1024 when the view leaves the visual tree, undoing
            // the higher value set in Initialize.
            this.Unloaded += new System.Windows.RoutedEventHandler((s, e) =>
            {
                fileStorage.UploadBandwidthKbps = 1024u;
            });
        }

        /// <summary>
        /// Closes the Window that hosts this control rather than the control itself.
        /// </summary>
        public void Close()
        {
            Window.GetWindow(this).Close();
        }

        #region Properties

        public bool Refreshing
        {
            get => _refreshing;
            private set { _refreshing = value; OnPropertyChanged("Refreshing"); }
        }

        public string CurrentDirPath
        {
            get => _currentDirPath;
            // Besides its own name, the setter raises CurrentDirName and IsUploadAllowed, so
            // bindings to those two re-read their values whenever the folder changes.
            private set { _currentDirPath = value; OnPropertyChanged("CurrentDirPath"); OnPropertyChanged("CurrentDirName"); OnPropertyChanged("IsUploadAllowed"); }
        }

        public bool IsUserUploadAllowed
        {
            get => _isUserUploadAllowed;
            private set { _isUserUploadAllowed = value; OnPropertyChanged(nameof(IsUserUploadAllowed)); }
        }

        public bool IsUserUploadOrDownloadAllowed
        {
            get => _isUserUploadOrDownloadAllowed;
            private set { _isUserUploadOrDownloadAllowed = value; OnPropertyChanged(nameof(IsUserUploadOrDownloadAllowed)); }
        }

        /// <summary>
        /// Returns the same value as IsUserUploadAllowed, but a change notification under this name
        /// is raised only from the CurrentDirPath setter.
        /// </summary>
        public bool IsUploadAllowed => IsUserUploadAllowed;

        public string CurrentDirName
        {
            get {
                // Takes the last '/' segment: "/Docs/Sub" gives "Sub", and the root "" gives "",
                // which is shown as the localized root name.
                string dirName = CurrentDirPath.Split('/').Last();
                return string.IsNullOrEmpty(dirName) ? LocalizedStrings.FILE_TRANSFER_STORAGE_ROOT_NAME : dirName;
            }
        }

        public ObservableCollection<FileTransferViewItem> CurrentItems
        {
            get => _currentItems;
            private set
            {
                _currentItems = value;
                OnPropertyChanged("CurrentItems");
            }
        }

        public ObservableCollection<FileTransferNotificationListItem> CurrentNotifications
        {
            get => _currentNotifications;
            private set
            {
                _currentNotifications = value;
                OnPropertyChanged("CurrentNotifications");

                // Hides the notification list when the new collection is empty and shows it
                // otherwise; done through the dispatcher because the setter can run off the UI
                // thread.
                this.Dispatcher.Invoke(() =>
                {
                    if (_currentNotifications.Count == 0)
                    {
                        this.notificationList.Visibility = Visibility.Collapsed;
                    } else
                    {
                        this.notificationList.Visibility = Visibility.Visible;
                    }
                });
            }
        }

        #endregion

        /// <summary>
        /// Called from listing continuations that run off the UI thread. Each wrapper is built on
        /// the dispatcher, its events are hooked here, and the whole collection is replaced in one
        /// assignment so the list updates at once.
        /// </summary>
        private void CreateCurrentItems(IStorageObject[] content, string dir)
        {
            List<FileTransferViewItem> items = new List<FileTransferViewItem>();
            foreach (IStorageObject item in content)
            {
                FileTransferViewItem itm = null;
                this.Dispatcher.Invoke(() =>
                {
                    itm = new FileTransferViewItem(item, _isUserDownloadAllowed, dir);
                });
                RegisterItemCommands(itm);
                items.Add(itm);
            }
            this.Dispatcher.Invoke(() =>
            {
                CurrentItems = new ObservableCollection<FileTransferViewItem>(items);
            });
        }

        /// <summary>
        /// Same pattern as CreateCurrentItems: wrappers are built on the dispatcher and
        /// CurrentNotifications is replaced as a whole on each call, so repeated calls never
        /// duplicate entries.
        /// </summary>
        private void CreateCurrentNotifications(Notification[] notifications)
        {
            List<FileTransferNotificationListItem> listItems = new List<FileTransferNotificationListItem>();
            foreach (Notification notification in notifications) { 
                FileTransferNotificationListItem itm = null;
                this.Dispatcher.Invoke(() =>
                {
                    itm = new FileTransferNotificationListItem(notification);
                });
                RegisterNotificationCommands(itm);
                listItems.Add(itm);
            }
            this.Dispatcher.Invoke(() =>
            {
                CurrentNotifications = new ObservableCollection<FileTransferNotificationListItem>(listItems);
            });
        }

        /// <summary>
        /// Routes each notification row's clear and cancel buttons to the manager and the
        /// notification.
        /// </summary>
        private void RegisterNotificationCommands(FileTransferNotificationListItem itm)
        {
            itm.ClearCommand += new System.EventHandler<Notification>(ClearNotification);
            itm.CancelCommand += new System.EventHandler<Notification>(CancelFTOperation);
        }

        private void ClearNotification(object sender, Notification notification)
        {
            _notificationManager.RemoveNotification(notification);
        }

        /// <summary>
        /// Cancel is run on the UI thread no matter which thread raised the event.
        /// </summary>
        private void CancelFTOperation(object sender, Notification notification)
        {
            this.Dispatcher.Invoke(() =>
            {
                notification.Cancel();
            });
        }

        /// <summary>
        /// Delete is hooked only to log a warning; no remote call is made.
        /// </summary>
        void RegisterItemCommands(FileTransferViewItem itm)
        {
            itm.DownloadCommand += new System.EventHandler<IStorageObject>(Download);
            itm.RenameCommand += new System.EventHandler<RenameEventArgs>(Rename);
            itm.DeleteCommand += (s, e) =>
            {
                Log.Warning("Deleting remote items is not supported.");
            };

            itm.OpenFolderCommand += new System.EventHandler<IStorageObject>(OpenFolder);
        }

        /// <summary>
        /// Builds the child path by appending the folder's display name to the current path.
        /// </summary>
        private void OpenFolder(object sender, IStorageObject obj)
        {
            GotoDir(CurrentDirPath + "/" + obj.DisplayName);
        }

        /// <summary>
        /// The name check is an exact, case-sensitive comparison against the items currently
        /// listed. Once it passes, the new path keeps the parent of PathOnRemote, so "/Docs/a.txt"
        /// renamed to "b.txt" finds '/' at index 5 and becomes "/Docs" + "/b.txt".
        /// </summary>
        private void Rename(object sender, RenameEventArgs e)
        {
            if (CurrentItems.Any(x => x.DisplayName == e.newName))
            {
                (sender as FileTransferViewItem).SetRenameOperationResult(LocalizedStrings.FILE_TRANSFER_NAME_EXISTS);
                Metric.Emit(Operation.FT_RENAME_OBJECT, MetricResult.FAILURE, new KeyValuePair<Dimension, string>(Dimension.FT_ERROR, "File name exists"));
                return; // If there's already an object with the new name, no need to go further.
            }

            int lastIndex = e.item.PathOnRemote.LastIndexOf('/');
            // A PathOnRemote without any '/' has no parent to keep, so the rename is refused and
            // the error is shown on the row.
            if (lastIndex == -1)
            {
                Log.Warning("Cannot rename remote item '{0}' to '{1}', cannot retrieve directory of existing item", e.item.DisplayName, e.newName);
                (sender as FileTransferViewItem).SetRenameOperationResult(LocalizedStrings.FILE_TRANSFER_RENAME_RETRIEVE_ERR);
                Metric.Emit(Operation.FT_RENAME_OBJECT, MetricResult.FAILURE, new KeyValuePair<Dimension, string>(Dimension.FT_ERROR, "Cannot retrieve directory of existing item"));
                return;
            }

            string newPath = e.item.PathOnRemote.Remove(lastIndex) + "/" + e.newName;
            // The continuation runs off the UI thread. For metrics the failure message goes
            // through SanitizeMessage, while the row shows the raw message; on success the current
            // folder is listed again to show the new name.
            fileStorage.MoveItemAsync(e.item, newPath, default)
                .ContinueWith(t =>
                {
                    if (!t.Result.Success)
                    {
                        Metric.Emit(Operation.FT_RENAME_OBJECT, MetricResult.FAILURE,
                            KeyValuePair.Create(Dimension.FT_ERROR, fileTransferOperator.SanitizeMessage(t.Result.Message)));
                        (sender as FileTransferViewItem).SetRenameOperationResult(t.Result.Message);
                        return;
                    }
                    Metric.Emit(Operation.FT_RENAME_OBJECT, MetricResult.SUCCESS);
                    GotoDir(CurrentDirPath);
                });
        }

        private void Download(object sender, IStorageObject item)
        {
            fileTransferOperator.Download(item);
        }

        /// <summary>
        /// Set while a new-folder placeholder row is open, so a second click does not add another.
        /// GotoDir clears it, and so does cancelling the placeholder.
        /// </summary>
        bool isCreatingFolder = false;
        /// <summary>
        /// Lists path and, only on success, makes it the current folder. On failure it falls back
        /// to the root once, and it clears Refreshing on every exit path it handles.
        /// </summary>
        private void GotoDir(string path)
        {
            try {
                // An early return leaves the request dropped rather than queued.
                if (Refreshing) {
                    // May occur if a download/upload notification finishes while the file list
                    // is being refreshed.
                    return;
                }
                isCreatingFolder = false;
                // Set before the async call; it is cleared on listing failure, at the end of the
                // breadcrumb rebuild, or when FeatureUnavailableException is caught.
                Refreshing = true;
                fileStorage.ListItemsAsync(path, default)
                    .ContinueWith(t =>
                    {
                        // Upon switching to new folder, if an error occurs, revert
                        // to root storage folder.

                        if (t.Result == null)
                        {
                            Metric.Emit(Operation.FT_OPEN_FOLDER, MetricResult.FAILURE);
                            Log.Warning("Folder listing failed!");

                            Refreshing = false;

                            // Retries from the root only when the failing path was not already the
                            // root, so a failing root listing does not recurse.
                            if (path != "" && path != "/")
                            {
                                GotoDir("");
                            }

                            return;
                        }

                        Metric.Emit(Operation.FT_OPEN_FOLDER, MetricResult.SUCCESS);
                        // Only a successful listing changes CurrentDirPath, so a failed navigation
                        // leaves the previous path in place.
                        CurrentDirPath = path;
                        CreateCurrentItems(t.Result, CurrentDirPath);
                        // The breadcrumb is rebuilt on the UI thread, and only when the folderPath
                        // bar is visible.
                        this.Dispatcher.InvokeAsync(() =>
                        {
                            if (this.folderPath.Visibility == Visibility.Visible)
                            {
                                this.folderPath.Children.Clear();

                                // The root button's Tag is "", so clicking it lists the root
                                // through FolderJump_Click.
                                Button lastButtonAdded = new Button() { Content = LocalizedStrings.FILE_TRANSFER_STORAGE_ROOT_NAME, Cursor = Cursors.Hand, Tag = "" };
                                lastButtonAdded.Click += new RoutedEventHandler(FolderJump_Click);
                                this.folderPath.Children.Add(lastButtonAdded);

                                foreach (string chunk in CurrentDirPath.Split('/').Skip(1))
                                {
                                    // Tags build up from the previous button: for "/Docs/Sub" the
                                    // chunks after the leading empty one are "Docs" and "Sub",
                                    // tagged "/Docs" and "/Docs/Sub".
                                    Button btn = new Button() { Content = chunk, Cursor = Cursors.Hand, Tag = (string)lastButtonAdded.Tag + "/" + chunk };
                                    lastButtonAdded = btn;
                                    lastButtonAdded.Click += new RoutedEventHandler(FolderJump_Click);
                                    this.folderPath.Children.Add(btn);
                                }

                                this.UpdateLayout();
                                bool isCutOff = false;
                                // While more than three buttons remain and the bar is wider than
                                // the control minus the last button's width and 20, the button
                                // just after the root is removed. Layout is updated each time so
                                // ActualWidth is measured again, which keeps the root and the
                                // deepest folders.
                                while (this.folderPath.Children.Count > 3 && this.folderPath.ActualWidth > (this.ActualWidth - lastButtonAdded.ActualWidth - 20))
                                {
                                    isCutOff = true;
                                    this.folderPath.Children.RemoveAt(1);
                                    this.UpdateLayout();
                                }

                                if (isCutOff)
                                {
                                    // The "..." marker goes right after the root; it has no Tag or
                                    // click handler, so clicking it does nothing.
                                    this.folderPath.Children.Insert(1, new Button() { Content = "...", VerticalAlignment = VerticalAlignment.Center });
                                }
                            }

                            Refreshing = false;
                        });
                    });
                    } catch (FeatureUnavailableException)
                    {
                        // Only an exception thrown synchronously by the ListItemsAsync call
                        // reaches this catch.
                        Log.Warning("Received FeatureUnavailableException while performing List. Consuming exception.");
                        this.Refreshing = false;
                    }
        }

        private void FolderJump_Click(object sender, RoutedEventArgs e)
        {
            // Only buttons whose Tag is a string navigate; the "..." marker has no Tag and is
            // ignored.
            if ((sender as Button)?.Tag is string path)
            {
                GotoDir(path);
            }
        }

        private void arrowBack_Click(object sender, RoutedEventArgs e)
        {
            // Goes up one level: "/Docs/Sub" gives "/Docs" and "/Docs" gives "". At the root ""
            // there is no '/', so nothing happens.
            int lastIndex = CurrentDirPath.LastIndexOf('/');
            if (lastIndex == -1)
            {
                return;
            }
            string parentPath = CurrentDirPath.Remove(lastIndex);
            GotoDir(parentPath);
        }

        /// <summary>
        /// Open a file dialog to select a number of files for upload.
        /// </summary>
        private void fileUploadButton_Click(object sender, RoutedEventArgs e)
        {
            System.Windows.Forms.OpenFileDialog openFileDialog = new System.Windows.Forms.OpenFileDialog();
            openFileDialog.InitialDirectory = fileTransferOperator.initialDirectory;
            openFileDialog.Title = LocalizedStrings.FILE_TRANSFER_UPLOAD_SELECT;
            openFileDialog.Filter = LocalizedStrings.FILE_TRANSFER_DIALOG_FILTER + " (*.*)|*.*";
            openFileDialog.FilterIndex = 1;
            openFileDialog.Multiselect = true;
            openFileDialog.RestoreDirectory = false;

            // Only Cancel aborts; any other result goes on to upload the selected files.
            if (openFileDialog.ShowDialog() == System.Windows.Forms.DialogResult.Cancel)
            {
                return;
            }

            foreach (string path in openFileDialog.FileNames)
            {
                // Each file is uploaded into the folder shown at the time of the click.
                fileTransferOperator.Upload(path, CurrentDirPath);
                // Remembers the folder of each picked file, so the next dialog opens where the
                // last one left off.
                fileTransferOperator.initialDirectory = Path.GetDirectoryName(path);
            }
        }

        private void createNewFolderButton_Click(object sender, RoutedEventArgs e)
        {
            // Only one placeholder row for a new folder can exist at a time.
            if (isCreatingFolder)
            {
                return;
            }
            isCreatingFolder = true;

            // The placeholder has no storage object and opens in edit mode so the user can type
            // the folder name.
            FileTransferViewItem itm = new FileTransferViewItem(null, _isUserDownloadAllowed, CurrentDirPath);
            itm.edit.IsEditingMode = true;
            itm.creatingFolder = true;

            itm.CreateFolderSubmitted += (s, name) =>
            {
                // The new folder goes under the current path. The continuation runs off the UI
                // thread, which is why the error display is dispatched.
                fileStorage.CreateFolderAsync(CurrentDirPath + "/" + name, default)
                .ContinueWith(t =>
                {
                    if (t.Result.Success) {
                        Metric.Emit(Operation.FT_CREATE_FOLDER, MetricResult.SUCCESS);
                        // Relisting also resets isCreatingFolder and replaces CurrentItems, which
                        // removes the placeholder.
                        GotoDir(CurrentDirPath);
                    }
                    else
                    {
                        Metric.Emit(Operation.FT_CREATE_FOLDER, MetricResult.FAILURE,
                            KeyValuePair.Create(Dimension.FT_ERROR, fileTransferOperator.SanitizeMessage(t.Result.Message)));
                        this.Dispatcher.Invoke(new Action(() =>
                        {
                            // A message containing "exists", in any letter case, is shown as the
                            // localized name-exists text; any other message is shown as is. The
                            // row goes back into edit mode so the user can try another name.
                            if (t.Result.Message.ToLower().Contains("exists"))
                            {
                                itm.SetRenameOperationResult(LocalizedStrings.FILE_TRANSFER_NAME_EXISTS);
                            }
                            else
                            {
                                itm.SetRenameOperationResult(t.Result.Message);
                            }
                            itm.edit.IsEditingMode = true;
                        }));

                    }
                });
            };

            itm.OnCreateFolderCancel += () =>
            {
                // Cancelling removes the placeholder and allows a new one.
                CurrentItems.Remove(itm);
                isCreatingFolder = false;
            };

            CurrentItems.Add(itm);
        }

        private void window_Drop(object sender, DragEventArgs e)
        {
            if (e.Data.GetDataPresent(DataFormats.FileDrop))
            {
                foreach (string file in ((string[])e.Data.GetData(DataFormats.FileDrop)))
                {
                    // File.Exists is false for directories and missing paths, so dropped folders
                    // are skipped and only plain files are uploaded.
                    if (!File.Exists(file)) {
                        continue;
                    }
                    Log.Debug("Dropped in window {0}", file);
                    fileTransferOperator.Upload(file, CurrentDirPath);
                }
            }
        }

        /// <summary>
        /// Pressing Enter on a file row does the same as clicking it.
        /// </summary>
        private void FileListBoxItem_KeyDown(object sender, System.Windows.Input.KeyEventArgs e)
        {
            FileTransferViewItem itm = (sender as ListBoxItem)?.Content as FileTransferViewItem;
            if (e.Key == Key.Return)
            {
                itm?.OnFileTransferViewItemClicked();
            }
        }

        /// <summary>
        /// Pressing Enter on a notification row does the same as its cancel button.
        /// </summary>
        private void NotificationListBoxItem_KeyDown(object sender, System.Windows.Input.KeyEventArgs e)
        {
            FileTransferNotificationListItem itm = (sender as ListBoxItem)?.Content as FileTransferNotificationListItem;
            if (e.Key == Key.Return)
            {
                itm?.CancelButton_Click(sender, e);
            }
        }

        private void RefreshFolderButton_Click(object sender, RoutedEventArgs e)
        {
            GotoDir(CurrentDirPath);
        }


        /// <summary>
        /// Raised by every property setter above, sometimes from background continuations.
        /// </summary>
        protected void OnPropertyChanged(string propertyName)
        {
            this.PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }
    }

    /// <summary>
    /// Carries the item being renamed and the requested new name from a FileTransferViewItem to the
    /// Rename handler.
    /// </summary>
    public class RenameEventArgs : EventArgs
    {
        public readonly string newName;
        public readonly IStorageObject item;

        public RenameEventArgs(IStorageObject item, string newName)
        {
            this.newName = newName;
            this.item = item;
        }
    }
}
