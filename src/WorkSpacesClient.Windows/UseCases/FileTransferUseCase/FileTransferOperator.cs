using DcvWpf;
using Microsoft.Win32.SafeHandles;
using System;
using System.Collections.Generic;
using System.Threading;
using System.Windows.Forms;
using System.IO;
using WorkSpacesClient.Common.Services.Localization;
using WorkSpacesClient.Common.Services.Metrics;
using WorkSpacesClient.Common.Infrastructure.Diagnostics;
using System.Net.NetworkInformation;
using System.Text.Unicode;
using System.Text.RegularExpressions;

namespace WorkSpacesClient.Windows.UseCases.FileTransferUseCase
{
    /// <summary>
    /// Based on a prototype and the DCV File transfert mechanisms,
    /// operates on them to get the actual file transferts
    /// </summary>
    class FileTransferOperator
    {
        /// <summary>
        /// Counts in-flight uploads per remote directory, under a lock on the dictionary itself. An
        /// entry is removed when its count drops back to zero.
        /// </summary>
        private Dictionary<string, uint> CountFolderUploads = new Dictionary<string, uint>();
        IFileStorageComponent fileStorage;
        NotificationManager notificationManager;
        /// <summary>
        /// Initial directory of the process
        /// </summary>
        public string initialDirectory = SpecialFolders.Downloads;

        /// <summary>
        /// Create a FileTransferOperator that wraps the DCV File Transfer
        /// </summary>
        /// <param name="fileStorage"></param>
        public FileTransferOperator(IFileStorageComponent fileStorage, NotificationManager notificationManager)
        {
            this.fileStorage = fileStorage;
            this.notificationManager = notificationManager;
        }

        public event Action<string> RefreshNeeded;

        /// <summary>
        /// Strips local paths from DCV error messages before they go into metrics; null, empty
        /// input, or a regex failure returns the input unchanged. The file-name part stops only at
        /// \ / : * &lt; &gt; |, so trailing text is removed too. For example, "Failed to open
        /// C:\Users\x\a.txt now" becomes "Failed to open".
        /// </summary>
        public string SanitizeMessage(string input)
        {
            try
            {
                if (string.IsNullOrEmpty(input))
                {
                    return input;
                }

                // Regex explanation:
                // (?i)               # Case-insensitive mode
                // ' '                # Match a space before any path
                // ([a-z]:)?          # Optionally match drive letter (e.g., "C:")
                // (((\\|\/)[a-z0-9^&'@{}\[\],$=!\-#\(\)%\.\+~_]+)*(\\|\/))  # Match folder segments, each after a separator, ending with a separator
                // ([^\\\/:\*<>\|])+  # Match the file name without including separators

                return System.Text.RegularExpressions.Regex.Replace(input,
                    @"(?i) ([a-z]:)?(((\\|\/)[a-z0-9^&'@{}\[\],$=!\-#\(\)%\.\+~_]+)*(\\|\/))([^\\\/:\*<>\|])+", "");
            }
            catch (Exception)
            {
                Log.Error($"Could not sanitize DCV Error message from File Transfer");
            }
            return input;
        }

        /// <summary>
        /// Ui-triggered file upload
        /// </summary>
        /// <param name="file"></param>
        /// <param name="dirOnRemote"></param>
        public void Upload(string file, string dirOnRemote)
        {
            // The count goes up before the transfer starts, so the completion can tell when the
            // last upload to this folder has finished.
            lock (CountFolderUploads)
            {
                if (!CountFolderUploads.ContainsKey(dirOnRemote))
                {
                    CountFolderUploads.Add(dirOnRemote, 0);
                }
                CountFolderUploads[dirOnRemote]++;
            }

            var uploadNotification = notificationManager.CreateUpload(dirOnRemote, Path.GetFileName(file));

            CancellationTokenSource cancellationTokenSource = new CancellationTokenSource();
            // A stop request on the notification cancels the token passed to the transfer.
            uploadNotification.StopRequested += () => cancellationTokenSource.Cancel();
            //Send upload to DCV and monitor
            fileStorage.UploadFileAsync(file, dirOnRemote, cancellationTokenSource.Token, uploadNotification)
            .ContinueWith((t) =>
            {
                // A failure whose message contains "cancel", in any case, is treated as a user
                // cancellation: it emits no metric and shows no error.
                if (t.Result.Success)
                {
                    Metric.Emit(Operation.T_FILE_TRANSFER_UPLOAD);
                    uploadNotification.Completed();
                }
                else if (!t.Result.Message.ToLower().Contains("cancel"))
                {
                    Metric.Emit(Operation.T_FILE_TRANSFER_UPLOAD, MetricResult.Failure, new KeyValuePair<Dimension, string>(Dimension.ErrorData, SanitizeMessage(t.Result.Message)));
                    uploadNotification.Error(t.Result.Message);
                }
                // Whether an upload succeeded or failed, the folder refresh fires only once, after
                // the last concurrent upload to that folder completes.
                lock (CountFolderUploads)
                {
                    if (!CountFolderUploads.ContainsKey(dirOnRemote))
                    {
                        Log.Error($"A non requested upload finished");
                        Metric.Emit(Operation.T_FILE_TRANSFER_UPLOAD, MetricResult.Failure, new KeyValuePair<Dimension, string>(Dimension.ErrorData, "A non requested upload finished"));
                        return;
                    }

                    CountFolderUploads[dirOnRemote]--;
                    if (CountFolderUploads[dirOnRemote] > 0)
                    {
                        return;
                    }
                    CountFolderUploads.Remove(dirOnRemote);
                }
                // Raised outside the lock, so handlers never run while holding it.
                RefreshNeeded(dirOnRemote);
            });
        }

        /// <summary>
        /// Generate path copiando comportamiento de descarga de archivos de navegador.
        /// </summary>
        private static string GenerateLocalPath(string folder, string fname)
        {
            // Mimics browser downloads: an existing name gets a counter. For example, if
            // report.pdf exists it tries report(1).pdf, then report(2).pdf, and so on. A null
            // folder yields the bare file name.
            string candidatePath = folder != null ? folder + @"\" + fname : fname;
            if (!System.IO.File.Exists(candidatePath)) return candidatePath; // file doesn't exist, download path is fine

            string fnameNoExt = System.IO.Path.GetFileNameWithoutExtension(fname);
            string ext = System.IO.Path.GetExtension(fname);

            string folderAndFnameNoExt = folder != null ? folder + @"\" + fnameNoExt : fnameNoExt;

            string numberedPath;
            // The search stops at 1000, and that path is returned even if it also exists.
            uint i = 0;
            do
            {
                ++i;
                numberedPath = $"{folderAndFnameNoExt}({i}){ext}";
            } while (System.IO.File.Exists(numberedPath) && i < 1000);

            Log.Verbose("Generated local path {0}", numberedPath);

            return numberedPath;
        }

        /// <summary>
        /// OverwritePrompt is off because GenerateLocalPath already avoids existing files. The
        /// folder chosen here becomes the default for the next download or upload dialog. Any
        /// result other than OK or Cancel keeps the default folder and the remote display name.
        /// </summary>
        public void Download(IStorageObject obj)
        {
            //Guardamos los valores como default
            string folder = initialDirectory;
            string fname = obj.DisplayName;

            using (SaveFileDialog dlg = new SaveFileDialog())
            {
                dlg.InitialDirectory = initialDirectory;
                dlg.Title = LocalizedStrings.FILE_TRANSFER_DOWNLOAD_SELECT;
                dlg.Filter = LocalizedStrings.FILE_TRANSFER_DIALOG_FILTER + " (*.*)|*.*";
                dlg.FilterIndex = 1;
                dlg.RestoreDirectory = false;
                dlg.FileName = fname;
                dlg.OverwritePrompt = false;


                var result = dlg.ShowDialog();

                if (result == DialogResult.Cancel)
                {
                    return;
                }
                else if (result == DialogResult.OK)
                {
                    //Hay que asignar los valores ingresados por el usuario.
                    folder = Path.GetDirectoryName(dlg.FileName);
                    fname = Path.GetFileName(dlg.FileName);

                    //Guardamos últimos valores ingresados por si se hace otra descarga
                    initialDirectory = folder;
                }
            }
            //copiando el patrón de descargas de navegadores, si existe el archivo genera uno nuevo.
            var localpath = GenerateLocalPath(folder, fname);

            // No RefreshNeeded is raised here, because a download does not change the remote
            // listing.
            var downloadNotification = notificationManager.CreateDownload(obj.PathOnRemote);

            CancellationTokenSource cancellationTokenSource = new CancellationTokenSource();
            downloadNotification.StopRequested += () => cancellationTokenSource.Cancel();

            //Send download to DCV and monitor
            fileStorage.DownloadFileAsync(obj, localpath, cancellationTokenSource.Token, downloadNotification)
            .ContinueWith((t) =>
            {
                if (t.Result.Success)
                {
                    Metric.Emit(Operation.T_FILE_TRANSFER_DOWNLOAD);
                    downloadNotification.Completed();
                }
                else if (!t.Result.Message.ToLower().Contains("cancel"))
                {
                    Metric.Emit(Operation.T_FILE_TRANSFER_DOWNLOAD, MetricResult.Failure, new KeyValuePair<Dimension, string>(Dimension.ErrorData, SanitizeMessage(t.Result.Message)));
                    downloadNotification.Error(t.Result.Message);
                }
                //no hacemos más por que no hay carpeta que refrecar.
            });
        }
    }
}
