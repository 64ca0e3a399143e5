// Stand-in for the DCV streaming client SDK for WPF (DcvWpf): file storage kept in a local folder that plays the workspace's disk.
using System.ComponentModel;

namespace DcvWpf
{
    /// <summary>
    /// The workspace's disk is a folder under the temporary folder, one per session ID, so it outlives reconnections.
    /// </summary>
    internal sealed class LocalFileStorage : IFileStorageComponent
    {
        private const int ChunkSize = 64 * 1024;

        private readonly DcvConnection _connection;
        private bool _isFileStorageAvailable;
        private uint _uploadBandwidthKbps = 1024u;

        internal LocalFileStorage(DcvConnection connection, string sessionId)
        {
            _connection = connection;
            var folder = string.IsNullOrEmpty(sessionId) ? "session" : string.Concat(sessionId.Select(
                c => Path.GetInvalidFileNameChars().Contains(c) ? '_' : c));
            RootFolder = Path.Combine(Path.GetTempPath(), "DcvWpf", "FileStorage", folder);
        }

        public event PropertyChangedEventHandler PropertyChanged;

        internal string RootFolder { get; }

        public bool IsFileStorageAvailable => _isFileStorageAvailable;

        public bool IsUploadAllowed => _isFileStorageAvailable;

        public bool IsDownloadAllowed => _isFileStorageAvailable;

        public uint UploadBandwidthKbps
        {
            get => _uploadBandwidthKbps;
            set
            {
                if (_uploadBandwidthKbps == value)
                {
                    return;
                }

                _uploadBandwidthKbps = value;
                OnPropertyChanged(nameof(UploadBandwidthKbps));
            }
        }

        public Task<IStorageObject[]> ListItemsAsync(string path, CancellationToken cancellationToken)
        {
            EnsureAvailable();
            return Task.Run(() =>
            {
                if (!TryMapPath(path, out var folder) || !Directory.Exists(folder))
                {
                    return null;
                }

                var remoteFolder = Normalize(path);
                var folders = new DirectoryInfo(folder).GetDirectories().OrderBy(d => d.Name, StringComparer.OrdinalIgnoreCase)
                    .Select(d => (IStorageObject)new StorageObject(d.Name, remoteFolder + "/" + d.Name, false, 0, d.LastWriteTime));
                var files = new DirectoryInfo(folder).GetFiles().OrderBy(f => f.Name, StringComparer.OrdinalIgnoreCase)
                    .Select(f => (IStorageObject)new StorageObject(f.Name, remoteFolder + "/" + f.Name, true, (ulong)f.Length, f.LastWriteTime));
                return folders.Concat(files).ToArray();
            }, cancellationToken);
        }

        public Task<FileStorageResult> CreateFolderAsync(string path, CancellationToken cancellationToken)
        {
            EnsureAvailable();
            return Task.Run(() =>
            {
                if (!TryMapPath(path, out var folder) || string.IsNullOrEmpty(Normalize(path)))
                {
                    return Failed($"Invalid folder name: {path}");
                }

                if (Directory.Exists(folder) || File.Exists(folder))
                {
                    return Failed($"An item named {Path.GetFileName(folder)} already exists");
                }

                if (!Directory.Exists(Path.GetDirectoryName(folder)))
                {
                    return Failed("Parent folder not found");
                }

                Directory.CreateDirectory(folder);
                return Succeeded();
            }, cancellationToken);
        }

        public Task<FileStorageResult> MoveItemAsync(IStorageObject item, string newPath, CancellationToken cancellationToken)
        {
            EnsureAvailable();
            return Task.Run(() =>
            {
                if (item == null || !TryMapPath(item.PathOnRemote, out var source) || !TryMapPath(newPath, out var target))
                {
                    return Failed("Invalid path");
                }

                if (File.Exists(target) || Directory.Exists(target))
                {
                    return Failed($"An item named {Path.GetFileName(target)} already exists");
                }

                if (item.IsFile && File.Exists(source))
                {
                    File.Move(source, target);
                }
                else if (!item.IsFile && Directory.Exists(source))
                {
                    Directory.Move(source, target);
                }
                else
                {
                    return Failed($"{item.DisplayName} not found");
                }

                return Succeeded();
            }, cancellationToken);
        }

        public Task<FileStorageResult> UploadFileAsync(string localFilePath, string remoteDirectory,
            CancellationToken cancellationToken, IProgress<int> progress)
        {
            EnsureAvailable();
            return Task.Run(async () =>
            {
                if (!File.Exists(localFilePath))
                {
                    return Failed($"File not found: {Path.GetFileName(localFilePath)}");
                }

                if (!TryMapPath(remoteDirectory, out var folder) || !Directory.Exists(folder))
                {
                    return Failed("Destination folder not found");
                }

                return await CopyAsync(localFilePath, Path.Combine(folder, Path.GetFileName(localFilePath)),
                    cancellationToken, progress, "Upload");
            });
        }

        public Task<FileStorageResult> DownloadFileAsync(IStorageObject item, string localFilePath,
            CancellationToken cancellationToken, IProgress<int> progress)
        {
            EnsureAvailable();
            return Task.Run(async () =>
            {
                if (item == null || !item.IsFile || !TryMapPath(item.PathOnRemote, out var source) || !File.Exists(source))
                {
                    return Failed($"File not found: {item?.DisplayName}");
                }

                return await CopyAsync(source, localFilePath, cancellationToken, progress, "Download");
            });
        }

        internal void SetAvailable(bool available)
        {
            if (available)
            {
                Directory.CreateDirectory(RootFolder);
            }

            if (_isFileStorageAvailable == available)
            {
                return;
            }

            _isFileStorageAvailable = available;
            OnPropertyChanged(nameof(IsFileStorageAvailable));
            OnPropertyChanged(nameof(IsUploadAllowed));
            OnPropertyChanged(nameof(IsDownloadAllowed));
        }

        private static async Task<FileStorageResult> CopyAsync(string source, string target, CancellationToken cancellationToken,
            IProgress<int> progress, string operation)
        {
            var partial = target + ".partial";
            try
            {
                cancellationToken.ThrowIfCancellationRequested();
                await using (var input = new FileStream(source, FileMode.Open, FileAccess.Read, FileShare.Read))
                await using (var output = new FileStream(partial, FileMode.Create, FileAccess.Write, FileShare.None))
                {
                    var buffer = new byte[ChunkSize];
                    long copied = 0;
                    var length = input.Length;
                    int read;
                    progress?.Report(0);
                    while ((read = await input.ReadAsync(buffer, cancellationToken)) > 0)
                    {
                        await output.WriteAsync(buffer.AsMemory(0, read), cancellationToken);
                        copied += read;
                        progress?.Report(length == 0 ? 100 : (int)(copied * 100 / length));
                    }
                }

                File.Move(partial, target, overwrite: true);
                progress?.Report(100);
                return Succeeded();
            }
            catch (OperationCanceledException)
            {
                TryDelete(partial);
                return Failed($"{operation} canceled");
            }
            catch (Exception e) when (e is IOException or UnauthorizedAccessException)
            {
                TryDelete(partial);
                return Failed(e.Message);
            }
        }

        private static void TryDelete(string path)
        {
            try
            {
                File.Delete(path);
            }
            catch (Exception e) when (e is IOException or UnauthorizedAccessException)
            {
            }
        }

        private bool TryMapPath(string remotePath, out string localPath)
        {
            localPath = null;
            var segments = Normalize(remotePath).Split('/', StringSplitOptions.RemoveEmptyEntries);
            if (segments.Any(s => s == "." || s == ".." || s.IndexOfAny(Path.GetInvalidFileNameChars()) >= 0))
            {
                return false;
            }

            localPath = Path.Combine(new[] { RootFolder }.Concat(segments).ToArray());
            return true;
        }

        private static string Normalize(string remotePath)
        {
            var path = (remotePath ?? string.Empty).Replace('\\', '/').TrimEnd('/');
            return path.Length == 0 || path.StartsWith('/') ? path : "/" + path;
        }

        private void EnsureAvailable()
        {
            _connection.EnsureConnected();
            if (!_isFileStorageAvailable)
            {
                throw new FeatureUnavailableException("File storage is not available.");
            }
        }

        private static FileStorageResult Succeeded() => new FileStorageResult(true, null);

        private static FileStorageResult Failed(string message) => new FileStorageResult(false, message);

        private void OnPropertyChanged(string propertyName)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }

        private sealed record StorageObject(string DisplayName, string PathOnRemote, bool IsFile, ulong Size,
            DateTime TimestampModified) : IStorageObject;
    }
}
