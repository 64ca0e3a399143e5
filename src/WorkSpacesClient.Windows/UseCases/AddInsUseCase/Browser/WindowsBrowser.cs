using System.Diagnostics;
using System.IO;
using System.Runtime.CompilerServices;
using System.Text;
using Microsoft.Win32;
using WorkSpacesClient.Common.Infrastructure.Diagnostics;
using WorkSpacesClient.Common.UseCases.AddInsUseCase.Browser;
using WorkSpacesClient.Common.UseCases.AddInsUseCase.Data;
using WorkSpacesClient.Windows.UI.WebControl;

namespace WorkSpacesClient.Windows.UseCases.AddInsUseCase.Browser;

/// <summary>
/// Windows implementation that finds browsers in the registry, launches them, and locates their
/// windows by process name.
/// </summary>
public class WindowsBrowser : BrowserBase
{
    #region Consts

    /// <summary>
    /// Here is two registry keys that we could check for 64bit and 32bit subsystems.
    /// This key referers the 64bit subsystem. 
    /// According to https://msdn.microsoft.com/en-us/library/windows/desktop/aa384253(v=vs.85).aspx
    /// key is not used in WOW64 subsystem because of the redirection
    /// Only x64 and x86 systems are handled.
    /// </summary>
    private const string WOW6432_START_MENU_INTERNET_REGISTERY_KEY =
        @"SOFTWARE\WOW6432Node\Clients\StartMenuInternet";

    /// <summary>
    /// This key used as a coexisted key betwen x86 and x64 systems in 64bit subsystem
    /// </summary>
    private const string CLIENTS_START_MENU_INTERNET_REGISTERY_KEY =
        @"SOFTWARE\Clients\StartMenuInternet";

    /// <summary>
    /// Defines the path inside CurrentUser registry that shows the used browser in Windows
    /// </summary>
    private const string MICROSOFT_WINDOWS_CURRENTVERSION_EXPLORER_REGISTRY_KEY = 
        @"SOFTWARE\Microsoft\Windows\CurrentVersion\Explorer\FileExts\.htm\UserChoice";

    /// <summary>
    /// Multiple hard-coded strings to find the Default Browser:
    /// ProgId: The key to find the "shell\open\command" inside ClassesRoot
    /// BrowserKeyPath: Default browser key path to locate the Browser inside ClassRoot path as: "shell\open\command"
    /// </summary>
    private const string PROG_ID = "ProgId";

    /// <summary>
    /// https://learn.microsoft.com/en-us/windows/win32/shell/launch#access-web-content
    /// </summary>
    private const string BROWSER_KEY_PATH = @"shell\open\command";

    /// <summary>
    /// Milliseconds of wait : 1000 ms or 1 seconds between process start and process look 
    /// </summary>
    private const int BROWSER_PROCESS_LAUNCH_WAIT_MILLISECONDS = 1000;
    /// <summary>
    /// Number of polling rounds; with the 1000 ms delay before each round, a launch waits at least
    /// about 3 seconds before giving up.
    /// </summary>
    private const int FIND_WINDOW_MAX_TRY = 3;

    /// <summary>
    /// Browser process names to traverse process memory
    /// </summary>
    private const string CHROME_PROCESS_NAME = "chrome";
    private const string FIREFOX_PROCESS_NAME = "firefox";

    /// <summary>
    /// In Edge, the browser will start process with msedge name, then spawn a new process that host the window to name: msedge.exe
    /// Glodly, the first process exits after return.
    /// </summary>
    private const string MSEDGE_PROCESS_NAME = "msedge";
    
    /// <summary>
    /// Map from BrowserType to Process Name for process identification
    /// </summary>
    private static readonly Dictionary<Common.UseCases.AddInsUseCase.Data.BrowserType, string> BrowserProcessNameMap
        = new()
        {
            { Common.UseCases.AddInsUseCase.Data.BrowserType.Chrome, CHROME_PROCESS_NAME },
                                                
            { Common.UseCases.AddInsUseCase.Data.BrowserType.Firefox, FIREFOX_PROCESS_NAME},
            { Common.UseCases.AddInsUseCase.Data.BrowserType.MicrosoftEdge, MSEDGE_PROCESS_NAME}
        };

    #endregion region
    
    /// <summary>
    /// Types missing from the map get "unknown", which matches no real process, so the window
    /// search finds nothing.
    /// </summary>
    public override string GetProcessName(Common.UseCases.AddInsUseCase.Data.BrowserType? browserType)
    {
        if (browserType != null && BrowserProcessNameMap.ContainsKey((Common.UseCases.AddInsUseCase.Data.BrowserType)browserType))
        {
            return BrowserProcessNameMap[(Common.UseCases.AddInsUseCase.Data.BrowserType)browserType];
        }
        return "unknown";
    }
    
    /// <summary>
    /// Reads the ProgId chosen for .htm files and maps its open command to a browser type. Returns
    /// null when the key or value is missing, since that throws inside the try and is only logged.
    /// </summary>
    public override Common.UseCases.AddInsUseCase.Data.BrowserType? GetDefaultBrowser()
    {
        Common.UseCases.AddInsUseCase.Data.BrowserType? browserType = null;

        RegistryKey browserKey = null; 
        try
        {
            //https://learn.microsoft.com/en-us/windows/win32/shell/launch#unsafe-protocols
            using var userChoiceKey = Registry.CurrentUser
                .OpenSubKey(MICROSOFT_WINDOWS_CURRENTVERSION_EXPLORER_REGISTRY_KEY);
            var progId = userChoiceKey.GetValue(PROG_ID) ?? "";
           
            browserKey = Registry.ClassesRoot.OpenSubKey(
                $@"{progId}\{BROWSER_KEY_PATH}");

            // Lower-cased with quotes removed so the plain lower-case process names match by
            // substring.
            var value = browserKey?.GetValue(null).ToString().ToLowerInvariant().Replace("\"","", StringComparison.InvariantCulture) ?? ""; 
            // Checked in this order, and the first match wins.
            if(value.Contains(MSEDGE_PROCESS_NAME, StringComparison.InvariantCulture))
            {
                browserType = Common.UseCases.AddInsUseCase.Data.BrowserType.MicrosoftEdge;
            }
            else if (value.Contains(CHROME_PROCESS_NAME, StringComparison.InvariantCulture))
            {
                browserType = Common.UseCases.AddInsUseCase.Data.BrowserType.Chrome;
            }
            else if(value.Contains(FIREFOX_PROCESS_NAME,StringComparison.InvariantCulture))
            {
                browserType = Common.UseCases.AddInsUseCase.Data.BrowserType.Firefox;
            }
        }
        catch (Exception ex)
        {
          Log.Warning("Warning: Exception occured when tried to find default browser: " + ex.Message, ex);
        }
        finally
        {
            browserKey?.Close();
        }

        return browserType;
    }

    public override bool TryGetEmbeddedBrowserVersion(out string version)
    {
        version = ExtendedWebView2.GetWebView2Version();
        return !string.IsNullOrEmpty(version);
    }

    /// <summary>
    /// Reads the browser keys in registry, creates a BrowserInfo objects of install browsers and return the list of them.
    /// </summary>
    /// <returns>List of Installed Browsers</returns>
    protected override List<BrowserInfo> GetInstalledBrowsers()
    {
        // Open browser keys with WOW6432Node subsystem.
        // if this fails, then open the 32bit key
        var keys = Registry.LocalMachine.OpenSubKey(WOW6432_START_MENU_INTERNET_REGISTERY_KEY);
        if (keys == null)
        {
            Log.Debug("Browser keys not found with WOW6432Node key in Registry");
            // Since the WOW6432Node subsystem is not found, try the coexisted keys
            // This part of registry key supposed to be exist in a 64bit system, for a 32bit system
            // the key is at SOFTWARE\Clients\StartMenuInternet
            keys = Registry.LocalMachine.OpenSubKey(CLIENTS_START_MENU_INTERNET_REGISTERY_KEY);
        }
        // Disposes whichever of the two keys was actually opened.
        using var startMenuInternetKey = keys;
        var installedBrowsers = new List<BrowserInfo>();
       
        if (keys != null)
        {
            var subkeyNames = keys.GetSubKeyNames();
            var browserList = new StringBuilder();
            // An entry is skipped when its subkey, its shell command key, or its display name is
            // missing.
            for (int i = 0; i < subkeyNames?.Length; i++)
            {
                using var basekey = keys.OpenSubKey(subkeyNames[i]);
                if (basekey == null)
                {
                    Log.Warning("Failed to open registry key for browser: " + subkeyNames[i]);
                    continue;
                }

                // On the shell key we don't there may not be subkeys. For example in Chrome
                // there is no subkeys but in Edge using to run the browser (app id, activation kind, etc)
                // follows by checking the command
                using var shellKey = basekey.OpenSubKey(BROWSER_KEY_PATH);
                if (shellKey == null)
                {
                    Log.Warning("Failed to open path registry key for browser: " + subkeyNames[i]);
                    continue;
                }

                var name = (string)basekey.GetValue(null);
                if (string.IsNullOrEmpty(name))
                {
                    Log.Warning("Failed to get browser shell open command registry key default value for browser: " + subkeyNames[i]);
                    continue;
                }
                // Quotes are removed only when the value both starts and ends with one, e.g.
                // "C:\b\x.exe" in quotes becomes C:\b\x.exe.
                var path = StripQuotes(shellKey.GetValue(null)?.ToString().Trim() ?? "");
                try
                {
                    
                    // Only FileNotFoundException is caught below; any other failure reading the
                    // version propagates to the caller.
                    var version = string.IsNullOrEmpty(path)
                        ? "Unknown"
                        : FileVersionInfo.GetVersionInfo(path).FileVersion;
                    var browserInfo = new BrowserInfo(name, path, version);
                    installedBrowsers.Add(browserInfo);
                    browserList.Append(browserInfo);
                }
                catch (FileNotFoundException ex)
                {
                    Log.Error(
                        $"Found registry key pointing to browser at {path} " +
                        $"but no file was found there: {ex.Message}");
                }
            }

            Log.Debug(installedBrowsers.Any() ? $"Found following installed browsers:{Environment.NewLine}" + 
                                                $"{browserList}" : "No installed browser found");
        }
        else
        {
            Log.Debug("No browser keys found in Registry");
        }

        return installedBrowsers;
    }

    /// <summary>
    /// Returns null when no window of the browser's process name turns up within the polling
    /// rounds. The window found may belong to any running process with that name.
    /// </summary>
    protected override async Task<RunningBrowserInfo> LaunchBrowser(BrowserInfo browserInfo, string addInId, Uri uri, bool newWindow)
    {
        /*
         * There are two ways to launch browser.
         * 1. invoke browser path so that browser opens given uri
         * 2. opens uri via shells e.g. process.Start() so that browser opens given uri
         */
        var launchProcess = StartBrowserProcess(browserInfo.Path, browserInfo.Type, uri, newWindow);
        var processName = GetProcessName(browserInfo.Type);
        var windowIdentity = await FindWindowByProcessName(processName).ConfigureAwait(false);
        if (windowIdentity is null)
        {
            Log.Debug($"No browser window found by processName:{processName}");
            return null;
        }

        return new RunningBrowserInfo(browserInfo, launchProcess, processName, windowIdentity);
    }

    private Process StartBrowserProcess(string browserPath, Common.UseCases.AddInsUseCase.Data.BrowserType? type, Uri uri, bool newWindow)
    {
        if (string.IsNullOrEmpty(browserPath))
        {
            throw new NullReferenceException("browserPath is null or empty");
        }

        var content = uri?.ToString();
        string newWindowArgument;
        switch (type)
        {
            case Common.UseCases.AddInsUseCase.Data.BrowserType.Chrome:
                newWindowArgument = "--new-window";
                break;
            case Common.UseCases.AddInsUseCase.Data.BrowserType.Firefox:
                newWindowArgument = "-new-window";
                break;
            case Common.UseCases.AddInsUseCase.Data.BrowserType.MicrosoftEdge:
                newWindowArgument = "-new-window";
                break;
            case Common.UseCases.AddInsUseCase.Data.BrowserType.Unknown:
            default:
                // Unknown types are rejected here, before anything is started.
                throw new NotSupportedException($"Browser {type} not supported");
        }

        // ArgumentList quotes each entry, so a URL with spaces or '&' reaches the browser as a
        // single argument.
        var startInfo = new ProcessStartInfo(browserPath);
        if (newWindow)
        {
            startInfo.ArgumentList.Add(newWindowArgument);
        }
        if (content != null)
        {
            startInfo.ArgumentList.Add(content);
        }

        return Process.Start(startInfo);
    }

    /// <summary>
    /// Returns the first non-zero main window handle of any live process with the name. The handle
    /// value is copied before every Process object is disposed.
    /// </summary>
    private async Task<IWindowIdentity> FindWindowByProcessName(string processName)
    {
        var tryCount = 1;
        do
        {
            // Give browser some time to spawn before looking for the process
            await Task.Delay(BROWSER_PROCESS_LAUNCH_WAIT_MILLISECONDS).ConfigureAwait(false);
            var processes = Process.GetProcessesByName(processName) ?? Array.Empty<Process>();
            try
            {
                // an answer to exited process window-handle pitfall: https://social.msdn.microsoft.com/Forums/vstudio/en-US/caefb0e9-b7c9-4b49-a1bf-81f7b775b8e9/finding-a-process-by-processhasexited?forum=csharpgeneral
                // If a process hasn’t exited and you list all processes again, the old pointer to the process object is still there but it will be reused for the newer process with the same process-id
                foreach (var process in processes.Where(p => !p.HasExited))
                {
                    // MainWindowHandle is cached on the Process object; Refresh makes it read the
                    // current value.
                    process.Refresh();
                    var hwnd = process.MainWindowHandle;
                    if (hwnd != IntPtr.Zero)
                    {
                        return new WindowIdentity(hwnd);
                    }
                }
            }
            finally
            {
                foreach (var process in processes)
                {
                    process.Dispose();
                }
            }
        } while (++tryCount <= FIND_WINDOW_MAX_TRY);

        return null;
    }

    private static string StripQuotes(string str)
    {
        if (str.StartsWith("\"") && str.EndsWith("\""))
        {
            return str[1..^1];
        }
        return str;
    }
}
