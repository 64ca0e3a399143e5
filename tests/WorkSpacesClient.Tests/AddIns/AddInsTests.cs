/*
 * Checks add-in launching against the client's add-in types. The first test drives
 * AddInsWindowManager's browser choice through a scripted IBrowser whose answers are read from
 * captured locals, so changing those locals changes what later calls see. The second test wires
 * AddInsManager to the in-memory services seeded from services.json and to a scripted window
 * manager and router. It then walks the app state through session start, end and restart,
 * recording the calls AddInsManager makes in that order.
 */
using System.Reflection;
using System.Runtime.CompilerServices;
using WorkSpacesClient.Common.Entity;
using WorkSpacesClient.Common.Infrastructure;
using WorkSpacesClient.Common.Infrastructure.ExceptionHandler;
using WorkSpacesClient.Common.InSession;
using WorkSpacesClient.Common.Services.Localization;
using WorkSpacesClient.Common.UseCases.AddInsUseCase;
using WorkSpacesClient.Common.UseCases.AddInsUseCase.Browser;
using WorkSpacesClient.Common.UseCases.AddInsUseCase.Data;
using WorkSpacesClient.Common.UseCases.CommonGateways.Authentication;
using WorkSpacesClient.Common.Utils;
using WorkSpacesClient.Windows.UseCases.AddInsUseCase;
using WorkSpacesServices;
using Xunit;

namespace WorkSpacesClient.Tests.AddIns;

public class AddInsTests
{
    [Fact]
    public async Task AnAddInOpensInTheDefaultBrowserAmongItsSupportedOnesOrFails()
    {
        // Its constructor's WPF-typed table cannot load here.
        var windowManager = (AddInsWindowManager)RuntimeHelpers.GetUninitializedObject(typeof(AddInsWindowManager));
        // The scripted GetAvailableBrowsers returns this very list, so clearing it later leaves
        // the window manager with no installed browsers.
        var installed = new List<BrowserInfo> { new BrowserInfo("Mozilla Firefox", "ff", "1"), new BrowserInfo("Microsoft Edge", "edge", "2") };
        BrowserType? defaultBrowser = BrowserType.MicrosoftEdge;
        // The private field is set by name through reflection, so renaming _webBrowser makes
        // GetField return null and the test fail here. Launch answers with the installed entry
        // whose type equals the requested one (a[0]) in the list it is given (a[1]). That makes
        // BrowserInfo.Path show which browser was chosen, and Single throws if none or several
        // match.
        typeof(AddInsWindowManager).GetField("_webBrowser", BindingFlags.NonPublic | BindingFlags.Instance).SetValue(windowManager, Recorder.Create<IBrowser>((n, a) => n switch
        {
            "GetAvailableBrowsers" => installed,
            "GetDefaultBrowser" => defaultBrowser,
            "Launch" => Task.FromResult(new RunningBrowserInfo(((List<BrowserInfo>)a[1]).Single(b => b.Type == (BrowserType?)a[0]), null, null, null)),
            _ => null
        }).Proxy);
        var addIn = new AddInInfo { URL = "https://helpdesk.example/", SupportedBrowsers = { BrowserType.Chrome, BrowserType.Firefox, BrowserType.MicrosoftEdge } };
        // Runs ShowAddInWindow expecting a WorkspacesClientException and yields its ErrorCode, so
        // each refusal case is one line.
        async Task<ErrorCode> Refusal() => (await Assert.ThrowsAsync<WorkspacesClientException>(() => windowManager.ShowAddInWindow(addIn, false))).ErrorCode;

        // The default type is installed and supported, so its entry is launched.
        Assert.Equal("edge", (await windowManager.ShowAddInWindow(addIn, false)).BrowserInfo.Path);
        defaultBrowser = BrowserType.Chrome;
        // The default type is supported but not installed, so the other installed supported entry
        // is used.
        Assert.Equal("ff", (await windowManager.ShowAddInWindow(addIn, false)).BrowserInfo.Path);
        installed.Clear();
        Assert.Equal(ErrorCode.RCU_ADDIN_NO_BROWSER, await Refusal());
        addIn.UseEmbeddedBrowser = true;
        // With the embedded browser requested, a different refusal code is expected.
        Assert.Equal(ErrorCode.RCU_EMBEDDED_ADDIN_CNT_LAUNCH, await Refusal());
    }

    [Fact]
    public async Task SessionAddInsLaunchAtStartCloseAtEndAndOneLeftOpenComesToFront()
    {
        var services = new WorkSpacesServicesStandIn();
        // Authenticates against the seeded services so the session holds an auth code they accept
        // when asked for the add-ins.
        var response = await services.AuthenticateAsync(new BrokerAuthenticateRequestDto
            { RegistrationCode = "SLiad+QWE456", UserName = "bob", Password = StringUtils.ToSecureString("Passw0rd!") });
        var sessions = new SessionManager { CurrentSession = new Session
            { RegistrationCode = new RegistrationCode { Code = "SLiad+QWE456" }, CachedUsername = "bob", CachedAuthCode = response.AuthCode } };
        var calls = new List<string>();
        var window = Recorder.Create<IWindowIdentity>().Proxy;
        // Records every call but IsOpen as "name id", with an empty id when the first argument is
        // not an AddInInfo. IsOpen is true only for the window returned by an embedded launch.
        // Embedded add-ins open that window; all others fail with RCU_ADDIN_NO_BROWSER.
        var windowManager = Recorder.Create<IAddInsWindowManager>((n, a) =>
        {
            if (n != "IsOpen") calls.Add($"{n} {(a[0] as AddInInfo)?.AddInId}");
            return n == "IsOpen" ? a[0] == window : n != "ShowAddInWindow" ? null : ((AddInInfo)a[0]).UseEmbeddedBrowser
                ? Task.FromResult(new RunningBrowserInfo(null, null, "workspaces", window))
                : Task.FromException<RunningBrowserInfo>(new WorkspacesClientException(ErrorCode.RCU_ADDIN_NO_BROWSER));
        }).Proxy;
        var router = Recorder.Create<IAddInRouter>().Recorder;
        var state = new StateManager();
        // The main-thread handler runs each posted action at once, so the state changes below
        // produce their calls synchronously.
        _ = new AddInsManager(windowManager, (IAddInRouter)router, state, sessions, services,
            new Lazy<IMainThread>(Recorder.Create<IMainThread>((_, a) => { ((Action)a[0])(); return null; }).Proxy));

        state.UpdateAppState(WorkspaceAppState.InSession, true);
        state.UpdateAppState(WorkspaceAppState.SessionFinished, true);
        state.UpdateAppState(WorkspaceAppState.InSession, true);

        // First start shows both add-ins. The end closes the embedded one only. The restart brings
        // its window to front, since the scripted IsOpen still reports it open, and retries the
        // other.
        Assert.Equal(new[] { "ShowAddInWindow connect-ccp", "ShowAddInWindow helpdesk", "CloseAddInWindow connect-ccp", "BringToFront ", "ShowAddInWindow helpdesk" }, calls);
        // The add-in that fails to show reports one error per session start, two in all.
        Assert.Equal(2, router.Calls.Count(c => c.ToString() == $"ShowError(RCU_ADDIN_NO_BROWSER,Help desk,{LocalizedStrings.ADDIN_NO_BROWSER_MESSAGE})"));
    }
}
