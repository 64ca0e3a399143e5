/*
 * Keeps the list of transfer notifications and a bindable count for the UI. Upload and download
 * entries are created with shortened paths, added under a lock that WPF shares, and returned so
 * the caller can report progress into them.
 */
using DcvWpf;
using WorkSpacesClient.Common.Services.Localization;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Windows.Data;

namespace WorkSpacesClient.Windows.UseCases.FileTransferUseCase;

public class NotificationManager: INotifyPropertyChanged
{
    public event PropertyChangedEventHandler PropertyChanged;

    public ObservableCollection<Notification> NotificationsList { get; private set; }

    private int _notificationsCount = 0;
    public int NotificationsCount
    {
        get => _notificationsCount;
        set
        {
            _notificationsCount = value;
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(NotificationsCount)));
        }
    }


    /// <summary>
    /// EnableCollectionSynchronization registers this lock, so WPF bindings read the list under it
    /// while other threads add or remove entries.
    /// </summary>
    private readonly object sync = new();

    private IDcvConnection currentConnection;

    public NotificationManager(IDcvConnection currentConnection)
    {
        this.currentConnection = currentConnection;
        NotificationsList = new ObservableCollection<Notification>();
        BindingOperations.EnableCollectionSynchronization(NotificationsList, sync);
    }

    /// <summary>
    /// Filename and folder are each cut to 35 characters plus "..." when longer. Example: a
    /// 40-character name becomes 38 characters.
    /// </summary>
    internal Notification CreateUpload(string dirOnRemote, string filename)
    {
        if (filename.Length > 35)
        {
            filename = filename[..35] + "...";
        }

        if (dirOnRemote.Length > 35)
        {
            dirOnRemote = dirOnRemote[..35] + "...";
        }

        var notification = new Notification(string.Format(LocalizedStrings.FILE_TRANSFER_UPLOAD_NOTIFICATION, filename, dirOnRemote));

        lock (sync)
        {
            NotificationsList.Add(notification);
        }
        // The count is read after the lock is released and published through the property setter,
        // which raises PropertyChanged.
        NotificationsCount = NotificationsList.Count;

        return notification;
    }

    internal Notification CreateDownload(string pathOnRemote)
    {
        if (pathOnRemote.Length > 35)
        {
            pathOnRemote = pathOnRemote[..35] + "...";
        }

        var notification = new Notification(string.Format(LocalizedStrings.FILE_TRANSFER_DOWNLOAD_NOTIFICATION, pathOnRemote));

        lock (sync)
        {
            NotificationsList.Add(notification);
        }
        NotificationsCount = NotificationsList.Count;

        return notification;
    }

    /// <summary>
    /// Removing a notification that is not in the list leaves the list unchanged, but the count is
    /// still published again.
    /// </summary>
    public void RemoveNotification(Notification notification)
    {
        lock (sync)
        {
            NotificationsList.Remove(notification);
        }
        NotificationsCount = NotificationsList.Count;
    }
}
