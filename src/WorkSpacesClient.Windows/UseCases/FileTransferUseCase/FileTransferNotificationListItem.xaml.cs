/*
 * Displays one file transfer notification as a list item. It copies Message, Progress and State
 * from a Notification, follows that notification's PropertyChanged events, and re-raises them as
 * its own properties so the XAML can bind to them. Setting NotificationState chooses the action
 * button caption and the background colour. The action button sends a cancel request while the
 * transfer runs and a clear request otherwise, both through events that carry the wrapped
 * Notification.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.ComponentModel;
using System.Windows.Automation.Peers;
using WorkSpacesClient.Common.Services.Localization;
using WorkSpacesClient.Common.Infrastructure.Diagnostics;
using System.Windows.Media;

namespace WorkSpacesClient.Windows.UseCases.FileTransferUseCase
{
    public partial class FileTransferNotificationListItem : UserControl, INotifyPropertyChanged
    {
        public event PropertyChangedEventHandler PropertyChanged;

        private Notification notification;
        public event EventHandler<Notification> CancelCommand;
        public event EventHandler<Notification> ClearCommand;
        public bool InProgress
        {
            get
            {
                return _inProgress;
            }

            set
            {
                _inProgress = value;
                OnPropertyChanged("InProgress");
            }
        }
        public FileTransferNotificationStatus NotificationState
        {
            get
            {
                return _notificationState;
            }

            set
            {
                _notificationState = value;
                // Only InProgress shows the cancel caption; every other state, Completed included,
                // sets InProgress false and shows the dismiss caption.
                if (this._notificationState == FileTransferNotificationStatus.InProgress)
                {
                    this.InProgress = true;
                    CancelButtonName = LocalizedStrings.FILE_TRANSFER_NOTIFICATION_CANCEL;
                }
                else
                {
                    this.InProgress = false;
                    CancelButtonName = LocalizedStrings.FILE_TRANSFER_NOTIFICATION_DISMISS;
                }

                // Dispatcher.Invoke runs the brush change on the UI thread and blocks until it
                // finishes, so the setter can be reached from a non-UI thread; the change
                // notification is raised only after the background is set.
                this.Dispatcher.Invoke(() =>
                {
                    switch(value)
                    {
                        case FileTransferNotificationStatus.Success:
                            this.notificationGrid.Background = new SolidColorBrush(Colors.LightGreen);
                            break;
                        case FileTransferNotificationStatus.Error:
                            this.notificationGrid.Background = new SolidColorBrush(Colors.LightCoral);
                            break;
                        case FileTransferNotificationStatus.InProgress:
                            this.notificationGrid.Background = (SolidColorBrush)App.Current.FindResource("PaleBlue");
                            break;
                        // Any other state, such as Completed, falls back to the gray resource.
                        default:
                            this.notificationGrid.Background = (SolidColorBrush)App.Current.FindResource("PaleGray");
                            break;
                    }
                    OnPropertyChanged("NotificationState");
                });
            }
        }
        public double Progress
        {
            get
            {
                return _progress;
            }

            set
            {
                _progress = value;
                OnPropertyChanged("Progress");
            }
        }
        public string Message
        {
            get
            {
                return _msg;
            }

            set
            {
                _msg = value;
                OnPropertyChanged("Message");
            }
        }
        public string CancelButtonName
        {
            get
            {
                return _cancelButtonName;
            }
            set
            {
                _cancelButtonName = value;
                OnPropertyChanged("CancelButtonName");
            }
        }
        private bool _inProgress;
        private FileTransferNotificationStatus _notificationState;
        private string _cancelButtonName = LocalizedStrings.FILE_TRANSFER_NOTIFICATION_CANCEL;
        private double _progress;
        private string _msg;

        public FileTransferNotificationListItem(Notification n)
        {
            this.notification = n; 
            this.Message = n.Message;
            InitializeComponent();
            this.Progress = n.Progress;
            // NotificationState must be set after InitializeComponent, because its setter writes
            // notificationGrid, which InitializeComponent creates.
            this.NotificationState = n.State;
            // This handler is never detached here. A State change also rewrites the message
            // TextBlock directly and announces it, while Progress and Message changes only update
            // the bound properties.
            n.PropertyChanged += (object s, PropertyChangedEventArgs e) =>
            {
                if (e.PropertyName == "Progress")
                {
                    Progress = n.Progress;
                }
                else if (e.PropertyName == "State") {
                    NotificationState = n.State;
                    this.Dispatcher.Invoke(() => {
                        notificationMessage.Text = n.Message;
                        AnnounceNotification();
                    });
                }
                else if (e.PropertyName == "Message")
                {
                    Message = n.Message;
                }
            };
        }

        internal void CancelButton_Click(object sender, RoutedEventArgs e)
        {
            // A click in the Completed state does nothing; InProgress raises CancelCommand, and
            // every other state, such as Success or Error, raises ClearCommand with the wrapped
            // notification.
            if(NotificationState == FileTransferNotificationStatus.Completed)
            {
                return;
            }
            else if(NotificationState == FileTransferNotificationStatus.InProgress)
            {
                CancelCommand.Invoke(this, notification);
            }
            else
            { 
                ClearCommand.Invoke(this, notification);
            }
        }

        protected void OnPropertyChanged(string propertyName)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }

        /// <summary>
        /// The item's string form is its message text.
        /// </summary>
        public override string ToString()
        {
            return this.Message;
        }

        private void AnnounceNotification()
        {
            try
            {
                // Reuses the TextBlock's existing automation peer or creates one, then raises
                // LiveRegionChanged so assistive technology reads the new message.
                var peer = UIElementAutomationPeer.FromElement(notificationMessage) ??
                           UIElementAutomationPeer.CreatePeerForElement(notificationMessage);
                peer.RaiseAutomationEvent(System.Windows.Automation.Peers.AutomationEvents.LiveRegionChanged);
            }
            catch (Exception)
            {
                // Failures are logged and swallowed, so a state change never fails because of the
                // announcement.
                Log.Warning($"Unable to raise automation event on live region");
            }
        }
    }
}
