/*
 * Checks uploads, cancellation, local download naming and message sanitising end to end. A temp
 * folder stands in as Downloads through a static field, and a NotificationManager is built without
 * its constructor. The operator reports the end of each transfer through RefreshNeeded, whose
 * directory completes _refreshed. Tests await that signal before reading notifications or listing
 * the workspace's files.
 */
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.Reflection;
using System.Runtime.CompilerServices;
using DcvWpf;
using WorkSpacesClient.Windows.UseCases.FileTransferUseCase;
using Xunit;

namespace WorkSpacesClient.Tests.DcvStreaming
{
    /// <summary>
    /// File transfer between a local folder and the in-process workspace's disk through
    /// FileTransferOperator and NotificationManager. Off Windows the Downloads folder lookup (shell32) and the
    /// WPF collection synchronisation in NotificationManager's constructor cannot run, so the Downloads folder is
    /// preset and the manager is built without that constructor, its list and lock set as the constructor sets them.
    /// </summary>
    [Collection(DcvHost.Name)]
    public class DcvFileTransferTests : IDisposable
    {
        private readonly IDcvConnection _connection = DcvHost.Connect();
        /// <summary>
        /// A fresh GUID-named folder per test instance, deleted in Dispose.
        /// </summary>
        private readonly string _localRoot = Path.Combine(Path.GetTempPath(), "workspaces-ft-" + Guid.NewGuid().ToString("N"));
        private readonly NotificationManager _notifications;
        private readonly FileTransferOperator _operator;
        private readonly TaskCompletionSource<string> _refreshed = new TaskCompletionSource<string>();

        public DcvFileTransferTests()
        {
            Directory.CreateDirectory(_localRoot);
            // The Downloads path is static, so every test in the process sees the last value set.
            typeof(SpecialFolders).GetField("_downloads", BindingFlags.NonPublic | BindingFlags.Static)!.SetValue(null, _localRoot);
            _notifications = (NotificationManager)RuntimeHelpers.GetUninitializedObject(typeof(NotificationManager));
            typeof(NotificationManager).GetProperty(nameof(NotificationManager.NotificationsList))!
                .SetValue(_notifications, new ObservableCollection<Notification>());
            typeof(NotificationManager).GetField("sync", BindingFlags.NonPublic | BindingFlags.Instance)!.SetValue(_notifications, new object());
            // The operator is created only after streaming starts.
            DcvHost.StartStreaming(_connection);
            _operator = new FileTransferOperator(_connection.FileStorage, _notifications);
            _operator.RefreshNeeded += dir => _refreshed.TrySetResult(dir);
        }

        public void Dispose()
        {
            DcvHost.Disconnect(_connection);
            Directory.Delete(_localRoot, true);
        }

        [Fact]
        public async Task UploadedFileIsListedInTheFolderItWasSentTo()
        {
            var file = LocalFile("report.txt", 200_000);

            _operator.Upload(file, "");

            // Root uploads report the refresh directory as the empty string.
            Assert.Equal("", await _refreshed.Task.WaitAsync(TimeSpan.FromSeconds(10)));
            var notification = Assert.Single(_notifications.NotificationsList);
            Assert.Equal(FileTransferNotificationStatus.Success, notification.State);
            Assert.Equal(100, notification.Progress);
            // The empty destination leaves two spaces between "to" and "-".
            Assert.Equal("Uploading report.txt to  - Completed", notification.Message);
            var item = Assert.Single(await _connection.FileStorage.ListItemsAsync("", default));
            // The workspace path gains a leading slash and the size is the 200,000 bytes written.
            Assert.Equal(("report.txt", "/report.txt", true, 200_000ul), (item.DisplayName, item.PathOnRemote, item.IsFile, item.Size));
        }

        [Fact]
        public async Task UploadIntoAMissingFolderEndsInAnError()
        {
            _operator.Upload(LocalFile("a.txt", 10), "/gone");

            // The refresh is raised even when the upload fails.
            Assert.Equal("/gone", await _refreshed.Task.WaitAsync(TimeSpan.FromSeconds(10)));
            var notification = Assert.Single(_notifications.NotificationsList);
            Assert.Equal(FileTransferNotificationStatus.Error, notification.State);
            Assert.EndsWith("Failed: Destination folder not found", notification.Message);
        }

        [Fact]
        public async Task CancellingMidUploadStopsItAndLeavesNothingOnTheWorkspace()
        {
            // 4 MiB gives the upload room to report progress before it completes.
            var file = LocalFile("big.bin", 4 * 1024 * 1024);
            // Each added notification is watched, and the first progress above 0 while InProgress
            // cancels it mid-transfer.
            _notifications.NotificationsList.CollectionChanged += (s, e) =>
            {
                if (e.Action != NotifyCollectionChangedAction.Add)
                {
                    return;
                }
                var notification = (Notification)e.NewItems![0];
                notification.PropertyChanged += (_, p) =>
                {
                    if (p.PropertyName == nameof(Notification.Progress) && notification.Progress > 0 &&
                        notification.State == FileTransferNotificationStatus.InProgress)
                    {
                        notification.Cancel();
                    }
                };
            };

            _operator.Upload(file, "");

            await _refreshed.Task.WaitAsync(TimeSpan.FromSeconds(10));
            var cancelled = Assert.Single(_notifications.NotificationsList);
            Assert.Equal(FileTransferNotificationStatus.CanceledByUser, cancelled.State);
            // Progress stays where the cancel caught it, strictly between start and finish.
            Assert.InRange(cancelled.Progress, 1, 99);
            Assert.EndsWith(" - Canceled", cancelled.Message);
            Assert.Empty(await _connection.FileStorage.ListItemsAsync("", default));
        }

        [Theory]
        [InlineData(new string[0], "notes.txt")]
        [InlineData(new[] { "notes.txt" }, "notes(1).txt")]
        public void DownloadPicksAFreeLocalName(string[] taken, string expected)
        {
            // The path is joined with a backslash, the same way as the expected value, rather than
            // with Path.Combine.
            var folder = Directory.CreateDirectory(Path.Combine(_localRoot, "Downloads")).FullName;
            foreach (var name in taken)
            {
                File.WriteAllText(folder + @"\" + name, "local");
            }

            // GenerateLocalPath is private static and is reached by name through reflection.
            var path = typeof(FileTransferOperator).GetMethod("GenerateLocalPath", BindingFlags.NonPublic | BindingFlags.Static)!
                .Invoke(null, new object[] { folder, "notes.txt" });

            Assert.Equal(folder + @"\" + expected, path);
        }

        [Theory]
        [InlineData(null, null)]
        [InlineData("Disk full", "Disk full")]
        [InlineData(@"Could not open C:\Users\bob\Documents\secret plan.txt: access denied", "Could not open: access denied")]
        public void ErrorMessagesLoseLocalPathsBeforeTheyBecomeMetrics(string message, string expected)
        {
            Assert.Equal(expected, _operator.SanitizeMessage(message));
        }

        private string LocalFile(string name, int size)
        {
            var path = Path.Combine(_localRoot, name);
            // Bytes repeat 0 to 255, so the file has the requested length with varied content.
            File.WriteAllBytes(path, Enumerable.Range(0, size).Select(i => (byte)i).ToArray());
            return path;
        }
    }
}
