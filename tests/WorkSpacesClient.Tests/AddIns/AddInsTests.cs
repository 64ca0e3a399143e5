using System.Reflection;
using System.Runtime.CompilerServices;
using WorkSpacesClient.Common.Entity;
using WorkSpacesClient.Common.Infrastructure.ExceptionHandler;
using WorkSpacesClient.Common.InSession;
using WorkSpacesClient.Common.Services.Localization;
using WorkSpacesClient.Common.UseCases.AddInsUseCase;
using WorkSpacesClient.Common.UseCases.AddInsUseCase.Browser;
using WorkSpacesClient.Common.UseCases.AddInsUseCase.Data;
using WorkSpacesClient.Common.UseCases.CommonGateways;
using WorkSpacesClient.Common.Utils;
using WorkSpacesClient.Windows.UseCases.AddInsUseCase;
using WorkSpacesClient.Tests.MenuSettings;
using WorkSpacesServices;
using Xunit;
using Recorder = WorkSpacesClient.Tests.Highlander.Recorder;

namespace WorkSpacesClient.Tests.AddIns
{
    public sealed class AddInsTests : IDisposable
    {
        private readonly TestDevice _device = new TestDevice();
        private readonly TestBrowser _browser = new TestBrowser();

        public void Dispose() => _device.Dispose();

        [Fact]
        public async Task AnExternalAddInOpensInTheDefaultBrowserAmongItsSupportedOnes()
        {
            // Its constructor makes the WPF-typed window table, which cannot load here; the browser choice does not use it.
            var windows = (AddInsWindowManager)RuntimeHelpers.GetUninitializedObject(typeof(AddInsWindowManager));
            typeof(AddInsWindowManager).GetField("_webBrowser", BindingFlags.NonPublic | BindingFlags.Instance).SetValue(windows, _browser);
            var addIn = new AddInInfo { AddInId = "a", URL = "https://helpdesk.example/", SupportedBrowsers = { BrowserType.Chrome, BrowserType.Firefox, BrowserType.MicrosoftEdge } };
            _browser.Installed = new List<BrowserInfo> { new BrowserInfo("Mozilla Firefox", "ff", "1"), new BrowserInfo("Microsoft Edge", "edge", "2") };

            Assert.Equal("edge", (await windows.ShowAddInWindow(addIn, false)).BrowserInfo.Path);
            _browser.Default = BrowserType.Chrome;
            Assert.Equal("ff", (await windows.ShowAddInWindow(addIn, false)).BrowserInfo.Path);
            _browser.Installed.Clear();
            Assert.Equal(ErrorCode.RCU_ADDIN_NO_BROWSER, (await Assert.ThrowsAsync<WorkspacesClientException>(() => windows.ShowAddInWindow(addIn, false))).ErrorCode);
            addIn.UseEmbeddedBrowser = true;
            Assert.Equal(ErrorCode.RCU_EMBEDDED_ADDIN_CNT_LAUNCH, (await Assert.ThrowsAsync<WorkspacesClientException>(() => windows.ShowAddInWindow(addIn, false))).ErrorCode);
        }

        [Fact]
        public async Task TheSessionsAddInsLaunchWhenItStartsCloseWhenItEndsAndOneLeftOpenIsBroughtToFront()
        {
            var services = new WorkSpacesServicesStandIn();
            var response = await services.AuthenticateAsync(new BrokerAuthenticateRequestDto
                { RegistrationCode = "SLiad+QWE456", UserName = "bob", Password = StringUtils.ToSecureString("Passw0rd!") });
            var sessions = new SessionManager { CurrentSession = new Session
                { RegistrationCode = new RegistrationCode { Code = "SLiad+QWE456" }, CachedUsername = "bob", CachedAuthCode = response.AuthCode } };
            var calls = new List<string>();
            var window = Recorder.Create<IWindowIdentity>().Proxy;
            var windows = Recorder.Create<IAddInsWindowManager>((n, a) =>
            {
                calls.Add($"{n} {(a[0] as AddInInfo)?.AddInId}");
                return n == "IsOpen" ? a[0] == window : n != "ShowAddInWindow" ? null : ((AddInInfo)a[0]).UseEmbeddedBrowser
                    ? Task.FromResult(new RunningBrowserInfo(null, null, "workspaces", window))
                    : Task.FromException<RunningBrowserInfo>(new WorkspacesClientException(ErrorCode.RCU_ADDIN_NO_BROWSER));
            }).Proxy;
            var router = Recorder.Create<IAddInRouter>();
            var state = new StateManager();
            _ = new AddInsManager(windows, router.Proxy, state, sessions, services,
                new Lazy<IMainThread>(Recorder.Create<IMainThread>((_, a) => { ((Action)a[0])(); return null; }).Proxy));

            state.UpdateAppState(WorkspaceAppState.InSession, true);
            state.UpdateAppState(WorkspaceAppState.SessionFinished, true);
            state.UpdateAppState(WorkspaceAppState.InSession, true);

            Assert.Equal(new[] { "IsOpen ", "ShowAddInWindow connect-ccp", "IsOpen ", "ShowAddInWindow helpdesk", "IsOpen ", "IsOpen ", "CloseAddInWindow connect-ccp",
                "IsOpen ", "BringToFront ", "IsOpen ", "ShowAddInWindow helpdesk" }, calls);
            Assert.Equal(2, router.Recorder.Calls.Count(c => c == $"ShowError(RCU_ADDIN_NO_BROWSER,Help desk,{LocalizedStrings.ADDIN_NO_BROWSER_MESSAGE})"));
        }

        private sealed class TestBrowser : BrowserBase
        {
            public List<BrowserInfo> Installed { get; set; } = new List<BrowserInfo>();
            public BrowserType? Default { get; set; } = BrowserType.MicrosoftEdge;
            public override string GetProcessName(BrowserType? browserType) => browserType?.ToString();
            public override BrowserType? GetDefaultBrowser() => Default;
            public override bool TryGetEmbeddedBrowserVersion(out string version) => (version = null) != null;
            protected override List<BrowserInfo> GetInstalledBrowsers() => Installed;
            protected override Task<RunningBrowserInfo> LaunchBrowser(BrowserInfo browserInfo, string addInId, Uri uri, bool newWindow) =>
                Task.FromResult(new RunningBrowserInfo(browserInfo, null, GetProcessName(browserInfo.Type), null));
        }
    }
}
