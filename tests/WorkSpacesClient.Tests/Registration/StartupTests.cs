using WorkSpacesClient.Common.UseCases.UriSchemeUseCase;
using Xunit;

namespace WorkSpacesClient.Tests.Registration
{
    [Collection("LocalizedStrings")]
    public class StartupTests
    {
        [Fact]
        public async Task TheFirstPageIsRegistrationWithoutACurrentRegistrationElseSignInWithIt()
        {
            using var harness = new RegistrationHarness();
            // With nothing registered yet, the first startup is expected to open Registration.
            // Once a code is registered, the next startup goes to BeginPreSession carrying that
            // code.
            await harness.Startup(Array.Empty<string>()).BeginUseCase();
            await harness.Registration.RegisterAsync("WSdub+ZXC789");
            await harness.Startup(Array.Empty<string>()).BeginUseCase();

            Assert.Equal(new[] { "Registration", "BeginPreSession" }, harness.Router.Pages);
            Assert.Equal("WSdub+ZXC789", harness.Router.Config.RegistrationCode);
        }

        [Fact]
        public async Task ALinkOrCommandLineCodeIsRegisteredFirstAndAnUnknownOneLeadsToRegistration()
        {
            using var harness = new RegistrationHarness();
            await harness.Registration.RegisterAsync("WSdub+ZXC789");

            // Both a command-line code and a link code are given. The assertions expect the link's
            // code to win: it is registered, becomes current and goes to the router, though it was
            // never registered before.
            await harness.Startup(new[] { "--regcode", "WSdub+ZXC789" }, "workspaces://SLiad+QWE456").BeginUseCase();
            // An unknown command-line code leads to Registration. The assertion on the saved
            // registration shows it does not replace the current one.
            await harness.Startup(new[] { "--regcode", "WSxxx+UNKNOWN" }).BeginUseCase();

            Assert.Equal(new[] { "BeginPreSession", "Registration" }, harness.Router.Pages);
            Assert.Equal("SLiad+QWE456", harness.Router.Config.RegistrationCode);
            Assert.Equal("SLiad+QWE456", (await harness.NewSettings().GetCurrentRegistration()).RegistrationCode);
        }

        [Fact]
        public void TheLinkGatewayReadsQueryKeysAndAnSSOCallback()
        {
            var link = new UriSchemeGateway();
            // %2B is the URL encoding of '+', so the parsed code has the separator back.
            link.SetUri("workspaces://?regcode=WSpdx%2BABC123");
            Assert.Equal("WSpdx+ABC123", link.GetStartUpConfig().RegistrationCode);
            // A link without a regcode key leaves RegistrationCode null and maps code, state and
            // provider onto the auth fields.
            link.SetUri("workspaces://?code=c0de&state=st4te&provider=ExampleIdP");
            var sso = link.GetStartUpConfig();
            Assert.Equal((null, "c0de", "st4te", "ExampleIdP"), (sso.RegistrationCode, sso.AuthCode, sso.AuthState, sso.AuthProvider));
        }
    }
}
