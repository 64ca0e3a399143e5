/*
 * Declares P/Invoke bindings to the native WinSparkle updater library and wraps them in
 * DesktopUpdateWorker. The worker sets the registry path and turns automatic checks off before
 * initializing the library. It then runs a silent update check each time the feed URL is refreshed
 * through the interface, and cleans up the library on Dispose.
 */
using System;

namespace WorkSpacesClient.Windows.UseCases.DesktopUpdateUseCase
{
    public class WinSparkle
    {
        [System.Runtime.InteropServices.DllImport("WinSparkle.dll", CallingConvention = System.Runtime.InteropServices.CallingConvention.Cdecl)]
        public static extern void win_sparkle_init();

        [System.Runtime.InteropServices.DllImport("WinSparkle.dll", CallingConvention = System.Runtime.InteropServices.CallingConvention.Cdecl)]
        public static extern void win_sparkle_cleanup();

        /// <summary>
        /// The URL and registry path are marshaled as ANSI strings, while the app details below are
        /// marshaled as Unicode.
        /// </summary>
        [System.Runtime.InteropServices.DllImport("WinSparkle.dll", CallingConvention = System.Runtime.InteropServices.CallingConvention.Cdecl, CharSet = System.Runtime.InteropServices.CharSet.Ansi)]
        public static extern void win_sparkle_set_appcast_url(string url);

        [System.Runtime.InteropServices.DllImport("WinSparkle.dll", CallingConvention = System.Runtime.InteropServices.CallingConvention.Cdecl, CharSet = System.Runtime.InteropServices.CharSet.Unicode)]
        public static extern void win_sparkle_set_app_details(string company_name, string app_name, string app_version);

        [System.Runtime.InteropServices.DllImport("WinSparkle.dll", CallingConvention = System.Runtime.InteropServices.CallingConvention.Cdecl, CharSet = System.Runtime.InteropServices.CharSet.Ansi)]
        public static extern void win_sparkle_set_registry_path(string path);

        [System.Runtime.InteropServices.DllImport("WinSparkle.dll", CallingConvention = System.Runtime.InteropServices.CallingConvention.Cdecl)]
        public static extern void win_sparkle_check_update_with_ui();

        [System.Runtime.InteropServices.DllImport("WinSparkle.dll", CallingConvention = System.Runtime.InteropServices.CallingConvention.Cdecl)]
        public static extern void win_sparkle_check_update_without_ui();

        [System.Runtime.InteropServices.DllImport("WinSparkle.dll", CallingConvention = System.Runtime.InteropServices.CallingConvention.Cdecl)]
        public static extern void win_sparkle_set_automatic_check_for_updates(int state);
    }

    public class DesktopUpdateWorker : Common.UseCases.DesktopUpdateUseCase.IDesktopUpdateWorker, IDisposable
    {
        public DesktopUpdateWorker()
        {
            WinSparkle.win_sparkle_set_registry_path(@"Software\Amazon Web Services. LLC\Amazon WorkSpaces\WinSparkle");
            // Passing 0 turns automatic checks off, so checks run only through CheckForUpdates.
            // Both settings are applied before win_sparkle_init.
            WinSparkle.win_sparkle_set_automatic_check_for_updates(0);
            WinSparkle.win_sparkle_init();
        }

        public void CheckForUpdates()
        {
            WinSparkle.win_sparkle_check_update_without_ui();
        }
        /// <summary>
        /// Sets the appcast URL in the native library and immediately starts a check without UI.
        /// </summary>
        void Common.UseCases.DesktopUpdateUseCase.IDesktopUpdateWorker.RefreshFeedURL(string feedURL)
        {
            this._feedURL = feedURL;
            WinSparkle.win_sparkle_set_appcast_url(this._feedURL);
            CheckForUpdates();
        }
        /// <summary>
        /// Stores the URL only; it is not passed to the native library and no check is started.
        /// </summary>
        public void SetFeedURL(string feedURL)
        {
            _feedURL = feedURL;
        }

        string _feedURL;

        #region IDisposable Support

        /// <summary>
        /// Calls the native cleanup on every Dispose call.
        /// </summary>
        public void Dispose()
        {
            GC.SuppressFinalize(this);
            WinSparkle.win_sparkle_cleanup();
        }
        #endregion
    }
}
