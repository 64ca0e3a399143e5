/*
 * Finds the Windows Downloads folder path through the shell's known-folder API and caches it.
 */
using System;
using System.IO;
using System.Runtime.InteropServices;

namespace WorkSpacesClient.Windows.UseCases.FileTransferUseCase;

public static class SpecialFolders
{
    /// <summary>
    /// Known-folder identifier passed by reference to SHGetKnownFolderPath.
    /// </summary>
    private static Guid _folderDownloads = new("374DE290-123F-4565-9164-39C4925E467B");

    [DllImport("shell32.dll", CharSet = CharSet.Auto)]
    private static extern int SHGetKnownFolderPath(ref Guid id, int flags, IntPtr token, out IntPtr path);

    private static string _downloads;
    /// <summary>
    /// Filled on first access. A failed lookup throws and stores nothing, so a later access tries
    /// again.
    /// </summary>
    public static string Downloads => _downloads ??= GetDownloads();

    private static string GetDownloads()
    {
        if (Environment.OSVersion.Version.Major < 6)
        {
            throw new NotSupportedException();
        }
        IntPtr pathPtr = IntPtr.Zero;
        try
        {
            int hr = SHGetKnownFolderPath(ref _folderDownloads, 0, IntPtr.Zero, out pathPtr);
            if (hr != 0)
            {
                throw new DirectoryNotFoundException();
            }
            return Marshal.PtrToStringUni(pathPtr);
        }
        finally
        {
            // The shell allocates the returned string with the COM task allocator, so it is freed
            // here on success or failure.
            Marshal.FreeCoTaskMem(pathPtr);
        }
    }
}
