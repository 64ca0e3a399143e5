/*
 * Manages the windows that add-ins run in. ShowAddInWindow either hosts the add-in in an embedded
 * WebView2 window, kept in a dictionary keyed by add-in id, or picks an external browser from the
 * add-in's supported list, default browser first, and launches it. Window identities wrap native
 * handles, and IsOpen, BringToFront and CloseAddInWindow act on those handles through
 * ApplicationHelper. An embedded window asks the user to confirm closing only when
 * ApplicationHelper.CloseWindow is on the call stack. After it closes, it is removed from the
 * dictionary.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics;
using System.Linq;
using System.Reflection;
using System.Threading.Tasks;
using System.Windows;
using WorkSpacesClient.Common.Infrastructure;
using WorkSpacesClient.Common.Infrastructure.Diagnostics;
using WorkSpacesClient.Common.Infrastructure.ExceptionHandler;
using WorkSpacesClient.Common.Services.Localization;
using WorkSpacesClient.Common.UseCases.AddInsUseCase;
using WorkSpacesClient.Common.UseCases.AddInsUseCase.Browser;
using WorkSpacesClient.Common.UseCases.AddInsUseCase.Data;
using WorkSpacesClient.Common.UseCases.SettingUseCase;
using WorkSpacesClient.Windows.UI;
using WorkSpacesClient.Windows.UseCases.AddInsUseCase.Browser;
using WorkSpacesClient.Windows.Utils;

namespace WorkSpacesClient.Windows.UseCases.AddInsUseCase
{
    public class AddInsWindowManager : IAddInsWindowManager
    {
        /// <summary>
        /// Win32 ShowWindow command that restores a minimized window before it is brought to the
        /// foreground.
        /// </summary>
        private const int SW_RESTORE = 9;

        private readonly IAddInsManagerNotifier _addInsManagerNotifier;
        private readonly ISettingsInteractor _settingsInteractor;
        private readonly IBrowser _webBrowser;
        private readonly IDevice _device;

        /// <summary>
        /// Holds at most one embedded window per add-in id. Entries are added when a window is
        /// created and removed in CloseWpfWindow once the window has closed.
        /// </summary>
        private readonly Dictionary<string, EmbedBrowserWindow> _embedBrowserWindows = new Dictionary<string, EmbedBrowserWindow>();

        public AddInsWindowManager(IAddInsManagerNotifier addInsManagerNotifier,
                                   ISettingsInteractor settingsInteractor,
                                   IBrowser webBrowser, IDevice device)
        {
            _addInsManagerNotifier = addInsManagerNotifier;
            _settingsInteractor = settingsInteractor;
            _webBrowser = webBrowser;
            _device = device;
        }

        public bool IsOpen(IWindowIdentity winId)
        {
            if (winId == null)
            {
                Log.Debug("Window identity is null");
                return false;
            }

            return IsWindowOpen(winId);
        }

        public bool BringToFront(IWindowIdentity winId)
        {
            if (winId == null)
            {
                Log.Debug("Window identity is null");
                return false;
            }

            return BringWindowToFront(winId);
        }

        /// <summary>
        /// Fails with RCU_EMBEDDED_ADDIN_CNT_LAUNCH when no embedded browser version is found, and
        /// with RCU_ADDIN_NO_BROWSER when none of the supported browsers is installed.
        /// </summary>
        public async Task<RunningBrowserInfo> ShowAddInWindow(AddInInfo addIn, bool isAutoLaunch)
        {
            if (addIn == null)
            {
                throw new NullReferenceException(nameof(AddInInfo));
            }

            BrowserInfo selectedBrowser = null;
            List<BrowserInfo> availableBrowsers = null;
            if (addIn.UseEmbeddedBrowser)
            {
                if (_webBrowser.TryGetEmbeddedBrowserVersion(out string embeddedBrowserVersion))
                {
                    selectedBrowser = new BrowserInfo("webview2", null, embeddedBrowserVersion);
                    availableBrowsers = new List<BrowserInfo>() { selectedBrowser };
                }
                else
                {
                    throw new WorkspacesClientException(ErrorCode.RCU_EMBEDDED_ADDIN_CNT_LAUNCH);
                }

                // The embedded window lives in this process, so the returned info reports the
                // current process rather than a separate browser process.
                var workspacesProcess = Process.GetCurrentProcess();
                string appProcessName = workspacesProcess.ProcessName;

                // Resumes on the captured context because the embedded window is a WPF object
                // created and shown on that context.
                var winIdentity = await ShowEmbedBrowserWindow(addIn, isAutoLaunch).ConfigureAwait(true);

                return new RunningBrowserInfo(selectedBrowser, workspacesProcess, appProcessName, winIdentity);
            }
            else
            {
                availableBrowsers = _webBrowser.GetAvailableBrowsers();
                // The Select assigns selectedBrowser as a side effect, and FirstOrDefault stops at
                // the first non-null match. For example, with supported browsers [Firefox, Chrome]
                // and only Chrome available, Firefox yields null and Chrome is kept. If nothing
                // matches, the last assignment leaves selectedBrowser null.
                _ = GetOrderedSupportedBrowsers(addIn)
                    .Select(supportedBrowser => selectedBrowser = availableBrowsers.FirstOrDefault(b => b.Type == supportedBrowser)).FirstOrDefault(b => b != null);

                if (selectedBrowser == null)
                {
                    throw new WorkspacesClientException(ErrorCode.RCU_ADDIN_NO_BROWSER);
                }

                return await _webBrowser.Launch(selectedBrowser.Type, availableBrowsers, addIn.AddInId,
                                                new Uri(addIn.URL), true).ConfigureAwait(false);
            }
        }

        public bool CloseAddInWindow(AddInInfo addIn)
        {
            if (addIn?.RunningBrowser?.WinId == null)
            {
                Log.Debug("addin: " + addIn?.Name + " window identity is null");
                return false;
            }

            return CloseWindow(addIn.RunningBrowser.WinId);
        }

        /// <summary>
        /// Reuses the add-in's window if one is registered; otherwise it creates, hooks and
        /// registers a new one. In both cases it shows the window and loads the add-in URL with the
        /// current proxy settings.
        /// </summary>
        private async Task<IWindowIdentity> ShowEmbedBrowserWindow(AddInInfo addIn, bool isAutoLaunch)
        {
            if (addIn == null)
            {
                throw new NullReferenceException("AddInInfo");
            }

            var addInId = addIn.AddInId;
            var isAmazonConnect = addIn.AddInType == AddInType.TELEPHONY;
            var uri = new Uri(addIn.URL);
            var wpfWindow = FindWindow(addInId);

            if (wpfWindow == null)
            {
                var addInName = string.IsNullOrEmpty(addIn.Name) ? LocalizedStrings.ADDIN_WINDOW_TITLE : addIn.Name;
                var windowCloseMessage = isAmazonConnect ? LocalizedStrings.CLOSE_AMAZON_CONNECT_ADDIN_WINDOW_MESSAGE : LocalizedStrings.CLOSE_ADDIN_WINDOW_MESSAGE;
                wpfWindow = new EmbedBrowserWindow(_device.AppDataFolder, addInName, windowCloseMessage);
                _addInsManagerNotifier?.NotifyAddInWindowCreated(this, wpfWindow);

                wpfWindow.Closing += WpfWindow_Closing;
                wpfWindow.Closed += WpfWindow_Closed;

                // FindWindow returned null for this id, so Add cannot hit a duplicate key here.
                _embedBrowserWindows.Add(addInId, wpfWindow);
            }

            wpfWindow.Show();

            // Telephony add-ins that start automatically open minimized; a manual launch shows
            // them normally.
            if (isAmazonConnect && isAutoLaunch)
            {
                wpfWindow.WindowState = WindowState.Minimized;
            }

            await wpfWindow.SetUrl(_settingsInteractor.GetProxySettings(), uri?.AbsoluteUri).ConfigureAwait(true);

            return wpfWindow.WinId;
        }

        private void WpfWindow_Closing(object sender, CancelEventArgs e)
        {
            var wpfWindow = sender as EmbedBrowserWindow;
            if (wpfWindow != null)
            {
                if (IsWindowClosingByUser())
                {
                    // Answering No cancels the close. Closes that do not pass through
                    // ApplicationHelper.CloseWindow proceed without a prompt.
                    e.Cancel = MessageBox.Show(wpfWindow.CloseWindowMessage, wpfWindow.Title, MessageBoxButton.YesNo) == MessageBoxResult.No;
                }
            }
        }

        /// <summary>
        /// Puts the default browser first when the add-in supports it, then the rest in their
        /// original order. For example, supported [Edge, Chrome, Firefox] with default Chrome gives
        /// [Chrome, Edge, Firefox]. An unsupported default leaves the list unchanged, and a null
        /// add-in or list gives an empty result.
        /// </summary>
        private List<BrowserType> GetOrderedSupportedBrowsers(AddInInfo addIn)
        {
            var supportedBrowsers = addIn?.SupportedBrowsers ?? new List<BrowserType>();
            var orderedSupportedBrowsers = new List<BrowserType>();

            var defaultBrowser = _webBrowser.GetDefaultBrowser();

            // GetDefaultBrowser can return null, hence the null check before the cast.
            if (defaultBrowser != null && supportedBrowsers.Contains((BrowserType)defaultBrowser))
            {
                orderedSupportedBrowsers.Add((BrowserType)defaultBrowser);
                orderedSupportedBrowsers.AddRange(supportedBrowsers.Where(s => s != defaultBrowser).ToList());
            }
            else
            {
                orderedSupportedBrowsers.AddRange(supportedBrowsers);
            }

            return orderedSupportedBrowsers;
        }

        /// <summary>
        /// Returns true only if ApplicationHelper.CloseWindow appears among the methods on the
        /// current call stack.
        /// </summary>
        private static bool IsWindowClosingByUser()
        {
            var stackFrame = new StackTrace().GetFrames();
            return stackFrame.Select(f => f.GetMethod()).ToList().FirstOrDefault(m => m == typeof(ApplicationHelper).GetMethod(nameof(ApplicationHelper.CloseWindow))) != null;
        }

        private void WpfWindow_Closed(object sender, EventArgs e)
        {
            var wpfWindow = sender as EmbedBrowserWindow;
            if (wpfWindow != null)
            {
                // Detaches the handler first, then removes and closes the window by its handle.
                wpfWindow.Closed -= this.WpfWindow_Closed;
                this.CloseWpfWindow(wpfWindow.WinId);
            }
        }

        /// <summary>
        /// With hide set, the window is hidden and stays registered. By default it is unregistered
        /// and closed.
        /// </summary>
        private void CloseWpfWindow(IWindowIdentity winId, bool hide = false)
        {
            var winIdentity = winId as WindowIdentity;
            if (winIdentity != null)
            {
                var wpfWindow = FindWindow(winIdentity);
                if (wpfWindow != null)
                {
                    if (hide)
                    {
                        wpfWindow.Hide();
                    }
                    else
                    {
                        // The dictionary is searched by value because only the window is known
                        // here, not its add-in id.
                        var window = _embedBrowserWindows.FirstOrDefault(x => x.Value == wpfWindow);
                        this._embedBrowserWindows.Remove(window.Key);

                        wpfWindow.CloseWindow();
                        wpfWindow = null;
                    }
                }
            }
        }

        private EmbedBrowserWindow FindWindow(string addInId)
        {
            if (_embedBrowserWindows.ContainsKey(addInId))
            {
                return _embedBrowserWindows[addInId];
            }
            else
            {
                return null;
            }
        }

        private EmbedBrowserWindow FindWindow(WindowIdentity winId)
        {
            // Matches registered windows by native handle, so any WindowIdentity with the same
            // handle finds the window.
            return _embedBrowserWindows.Values.FirstOrDefault(b => b.WinId.WinHandle == winId.WinHandle);
        }

        private bool IsWindowOpen(IWindowIdentity winId)
        {
            var hWnd = GetHWnd(winId);

            // IntPtr.Zero means no usable identity; IsWindow then checks that the handle still
            // names an existing window.
            return hWnd != IntPtr.Zero && ApplicationHelper.IsWindow(hWnd);
        }

        private bool CloseWindow(IWindowIdentity winId)
        {
            var hWnd = GetHWnd(winId);
            // Because the close goes through ApplicationHelper.CloseWindow, a Closing event raised
            // during this call makes WpfWindow_Closing show the confirmation prompt.
            return hWnd != IntPtr.Zero && ApplicationHelper.CloseWindow(hWnd);
        }

        private bool BringWindowToFront(IWindowIdentity winId)
        {
            var hWnd = GetHWnd(winId);

            // Restores the window first, then activates it. Both calls must return true for the
            // result to be true, and a failed restore skips activation.
            return hWnd != IntPtr.Zero && ApplicationHelper.ShowWindow(hWnd, SW_RESTORE) && ApplicationHelper.SetForegroundWindow(hWnd);
        }

        /// <summary>
        /// Null or non-WindowIdentity identities map to IntPtr.Zero, which each caller treats as
        /// failure.
        /// </summary>
        private static nint GetHWnd(IWindowIdentity winIdentity)
        {
            if (winIdentity != null)
            {
                var winId = winIdentity as WindowIdentity;
                if (winId != null)
                {
                    return winId.WinHandle;
                }
            }

            return IntPtr.Zero;
        }
    }
}
