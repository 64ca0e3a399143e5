using System.Diagnostics;

namespace WorkSpacesClient.Common.UseCases.AddInsUseCase.Browser
{
    /// <summary>A browser an add-in was launched in: the process started and the window found.</summary>
    public class RunningBrowserInfo
    {
        public RunningBrowserInfo(BrowserInfo browserInfo, Process process, string processName, IWindowIdentity winId)
        {
            BrowserInfo = browserInfo;
            Process = process;
            ProcessName = processName;
            WinId = winId;
        }

        public BrowserInfo BrowserInfo { get; }

        public Process Process { get; }

        public string ProcessName { get; }

        public IWindowIdentity WinId { get; }
    }
}
