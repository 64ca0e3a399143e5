// Stand-in for the DCV streaming client SDK for WPF (DcvWpf): the session's file storage (file transfer).
using System.ComponentModel;

namespace DcvWpf
{
    public interface IStorageObject
    {
        string DisplayName { get; }

        string PathOnRemote { get; }

        bool IsFile { get; }

        ulong Size { get; }

        DateTime TimestampModified { get; }
    }

    public sealed class FileStorageResult
    {
        internal FileStorageResult(bool success, string message)
        {
            Success = success;
            Message = message ?? string.Empty;
        }

        public bool Success { get; }

        public string Message { get; }

        public override string ToString() => Success ? "Success" : Message;
    }

    /// <summary>
    /// The workspace's file storage. Paths on the remote side use '/' and start at the storage root ("" or "/").
    /// Operations throw FeatureUnavailableException at once when storage is not available; otherwise their task
    /// reports failures in its result (a listing that fails gives null).
    /// </summary>
    public interface IFileStorageComponent : INotifyPropertyChanged
    {
        bool IsFileStorageAvailable { get; }

        bool IsUploadAllowed { get; }

        bool IsDownloadAllowed { get; }

        uint UploadBandwidthKbps { get; set; }

        Task<IStorageObject[]> ListItemsAsync(string path, CancellationToken cancellationToken);

        Task<FileStorageResult> CreateFolderAsync(string path, CancellationToken cancellationToken);

        Task<FileStorageResult> MoveItemAsync(IStorageObject item, string newPath, CancellationToken cancellationToken);

        Task<FileStorageResult> UploadFileAsync(string localFilePath, string remoteDirectory,
            CancellationToken cancellationToken, IProgress<int> progress);

        Task<FileStorageResult> DownloadFileAsync(IStorageObject item, string localFilePath,
            CancellationToken cancellationToken, IProgress<int> progress);
    }
}
