/*
 * One file-transfer progress entry that a UI can bind to. It raises PropertyChanged for its
 * message, percentage and state, and lets a transfer report progress through IProgress<int>.
 */
using WorkSpacesClient.Common.Services.Localization;
using System;
using System.ComponentModel;

namespace WorkSpacesClient.Windows.UseCases.FileTransferUseCase;

public class Notification: INotifyPropertyChanged, IProgress<int>
{
    public event PropertyChangedEventHandler PropertyChanged;
    public event Action StopRequested;

    private string _message = "";
    private int _progress;
    private FileTransferNotificationStatus _state;

    public string Message {
        get => _message;
        set
        {
            _message = value;
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(Message)));
        }
    }

    public int Progress
    {
        get => _progress;
        set
        {
            _progress = value;
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(Progress)));
        }
    }

    public FileTransferNotificationStatus State
    {
        get => _state;
        set
        {
            _state = value;
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(State)));
        }
    }

    public Notification(string msg)
    {
        Message = msg;
    }

    /// <summary>
    /// The first report moves Initializing to InProgress; any other state is left as is, and only
    /// Progress changes.
    /// </summary>
    public void Report(int value)
    {
        if (State == FileTransferNotificationStatus.Initializing)
        {
            State = FileTransferNotificationStatus.InProgress;
        }

        Progress = value;
    }

    /// <summary>
    /// Each of Completed, Error and Cancel wraps the current message in a localized template, so
    /// calling one twice nests the text twice.
    /// </summary>
    public void Completed()
    {
        Message = string.Format(LocalizedStrings.FILE_TRANSFER_NOTIFICATION_SUCCESS, Message);
        State = FileTransferNotificationStatus.Success;
    }

    /// <summary>
    /// Once the user has cancelled, later errors are ignored, so the cancellation message and state
    /// stay.
    /// </summary>
    public void Error(string err)
    {
        if (State == FileTransferNotificationStatus.CanceledByUser)
        {
            return;
        }
        Message = string.Format(LocalizedStrings.FILE_TRANSFER_NOTIFICATION_ERROR, Message, err);
        State = FileTransferNotificationStatus.Error;
    }

    public void Cancel()
    {
        // Subscribers are told to stop before the message and state change to cancelled.
        StopRequested?.Invoke();
        Message = string.Format(LocalizedStrings.FILE_TRANSFER_NOTIFICATION_CANCELLED, Message);
        State = FileTransferNotificationStatus.CanceledByUser;
    }
}
