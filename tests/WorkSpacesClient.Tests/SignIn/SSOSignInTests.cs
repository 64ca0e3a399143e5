/*
 * Tests the SSO sign-in page. The presenter publishes a sign-in URL carrying a state, and the
 * browser's answer reaches it in one of two ways: through CompleteUseCaseAsync, or from another
 * instance through SSOAuthenticationClient over the pipe that SSOAuthenticationIpcHandler serves.
 * A matching state signs the user in and routes to Complete. Another state routes to the error
 * page. Once the page is disposed, no hand-over is accepted.
 */
using WorkSpacesClient.Common.Infrastructure.ExceptionHandler;
using WorkSpacesClient.Common.UseCases.Authenticate.SSOAuthentication;
using WorkSpacesClient.Common.UseCases.CoBrandingUseCase;
using WorkSpacesClient.Common.UseCases.CommonGateways.ApiGateway.CustomizationService;
using WorkSpacesClient.Common.UseCases.CommonInteractors.AuthenticateInteractor.Methods;
using WorkSpacesClient.Common.UseCases.StartupUseCase;
using WorkSpacesClient.Windows.ipc;
using WorkSpacesClient.Windows.UseCases.Authenticate.SSOAuthentication;
using Xunit;

namespace WorkSpacesClient.Tests.SignIn
{
    public class SSOSignInTests
    {
        private const string SsoCode = "SLiad+QWE456";

        private static (SSOAuthenticationPresenter, Recorder) SignInPage(SignInHarness harness)
        {
            var method = new SSOAuthenticationMethod();
            var config = new StartUpConfigDto { RegistrationCode = SsoCode };
            // The manager is told to proceed with the SSO method first, which routes to "SSO".
            // That is why every router call list here starts with it.
            harness.Manager.ProceedTo(new[] { method }, config);
            var presenter = new SSOAuthenticationPresenter(harness.Manager, harness.Services, harness.Settings, new CobrandingInteractor(),
                new ClientCustomizationCache(), harness.Router, harness.Update);
            var (output, page) = Recorder.Create<ISSOAuthenticationPresenterOutput>();
            presenter.SetInput(output);
            // Initialise gets the same method and config the manager was given.
            presenter.Initialise(method, config);
            return (presenter, page);
        }

        /// <summary>The page as the real view model is: it serves the pipe and stops it when the presenter cleans up.</summary>
        private static async Task<(SSOAuthenticationPresenter, Recorder, SSOUrl, Task)> ServingSignInPage(SignInHarness harness)
        {
            var (presenter, page) = SignInPage(harness);
            await presenter.BeginUseCase();
            // SetSignInUrl's argument carries both the URL to open and the state the answer must
            // echo.
            var signInUrl = (SSOUrl)page.Last("SetSignInUrl")[0];
            var handler = new SSOAuthenticationIpcHandler(presenter, new SynchronizationContext());
            // Every recorded page call returns null. CleanAuthResources also stops the server,
            // which ends the task StartServer returned.
            page.Answer = (name, _) =>
            {
                if (name == "CleanAuthResources")
                {
                    handler.StopServer();
                }
                return null;
            };
            // The returned task runs until the server stops, so tests await it to know serving has
            // ended.
            return (presenter, page, signInUrl, handler.StartServer(signInUrl.State));
        }

        [Fact]
        public async Task SSO_SecondInstanceHandsTheAnswerOverThePipe_SignsInEveryTime()
        {
            // Each of five attempts uses a fresh harness, so every one repeats the whole hand-over
            // and sign-in.
            for (var attempt = 0; attempt < 5; attempt++)
            {
                using var harness = new SignInHarness();
                var (_, page, signInUrl, serving) = await ServingSignInPage(harness);

                var handedOver = new SSOAuthenticationClient().HandOver(SignInHarness.PageAuthCode("d-9067000002", "bob", "Passw0rd!"),
                    signInUrl.State, "example-sso");
                // The wait is bounded at ten seconds, so a server that never stops fails the test
                // instead of hanging it.
                await serving.WaitAsync(TimeSpan.FromSeconds(10));
                // The handed-over answer is processed off the test's thread, so the test waits for
                // the router to record Complete.
                await harness.SignInCompleted();

                Assert.True(handedOver, "hand-over " + attempt);
                Assert.Contains("state=" + signInUrl.State, signInUrl.Url);
                // The sign-in URL is a file URI, and the file it points to must exist locally.
                Assert.True(File.Exists(new Uri(signInUrl.Url).LocalPath));
                Assert.Equal(new[] { "SSO", "Complete" }, harness.Router.Calls);
                Assert.Equal("bob", harness.Sessions.CurrentSession.CachedUsername);
                Assert.Contains(page.Calls, call => call.Name == "BringToFront");
            }
        }

        [Fact]
        public async Task SSO_AnswerWithAnotherState_GoesToErrorPage()
        {
            using var harness = new SignInHarness();
            var (presenter, _) = SignInPage(harness);
            await presenter.BeginUseCase();

            // Calls the completion directly with a state that does not match the one the page
            // published.
            await presenter.CompleteUseCaseAsync("another-state", SignInHarness.PageAuthCode("d-9067000002", "bob", "Passw0rd!"), "example-sso");

            Assert.Equal(new[] { "SSO", "Error" }, harness.Router.Calls);
            Assert.Equal(ErrorCode.AuthenticationFailed, harness.Router.Error.ErrorCode);
            Assert.Null(harness.Sessions.CurrentSession);
        }

        [Fact]
        public async Task SSOClient_NoInstanceWaitingOrThePageLeft_DoesNotHandOver()
        {
            using var harness = new SignInHarness();
            var (presenter, _, signInUrl, serving) = await ServingSignInPage(harness);
            // Disposing the presenter cleans up its auth resources, which stops the server through
            // the Answer hook.
            presenter.Dispose();
            await serving.WaitAsync(TimeSpan.FromSeconds(10));

            Assert.False(new SSOAuthenticationClient().HandOver(SignInHarness.PageAuthCode("d-9067000002", "bob", "Passw0rd!"),
                signInUrl.State, "example-sso"));
            // After the refused hand-over the router has recorded nothing past the initial "SSO".
            Assert.Equal(new[] { "SSO" }, harness.Router.Calls);
        }

        [Fact]
        public async Task SSOServer_PipeCannotBeCreated_StartFailsForThePageToShowItsError()
        {
            // No presenter is needed, since the server must fail before any answer could arrive.
            var handler = new SSOAuthenticationIpcHandler(null, new SynchronizationContext());

            // a name longer than this platform lets a pipe have
            await Assert.ThrowsAnyAsync<ArgumentException>(() => handler.StartServer(new string('s', 300)).WaitAsync(TimeSpan.FromSeconds(10)));
        }
    }
}
