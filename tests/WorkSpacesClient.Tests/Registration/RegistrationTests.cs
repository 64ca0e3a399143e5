using WorkSpacesClient.Common.Entity;
using WorkSpacesClient.Common.Infrastructure;
using WorkSpacesClient.Common.Services.Localization;
using WorkSpacesClient.Common.UseCases.CommonGateways.ApiGateway.CustomizationService;
using WorkSpacesClient.Common.UseCases.SettingUseCase.SettingPersistenceUseCase;
using WorkSpacesClient.Common.UseCases.ShellUseCase;
using Xunit;

namespace WorkSpacesClient.Tests.Registration
{
    [Collection("LocalizedStrings")]
    public class RegistrationTests
    {
        [Fact]
        public async Task RegisteringAGoodCodeSavesItAsCurrentShowsItsBrandingAndGoesOnToSignIn()
        {
            using var harness = new RegistrationHarness();
            Directory.CreateDirectory(Path.Combine(harness.Device.BaseDirectory, "Data"));
            var (presenter, output) = harness.RegistrationPage();

            await presenter.SubmitRegistration(" WSpdx+ABC123 ");

            Assert.Equal(new[] { "BeginPreSession" }, harness.Router.Pages);
            Assert.Equal("WSpdx+ABC123", harness.Router.Config.RegistrationCode);
            var branding = (ClientBrandingDto)Assert.Single(output, c => c.Name == "SetWsAssets").Args[1];
            Assert.Equal("it-help@example.com", branding.DeviceTypeWindows.SupportEmail);
            var current = await harness.NewSettings().GetCurrentRegistration();
            Assert.Equal(("WSpdx+ABC123", "wspdx", "example-corp"), (current.RegistrationCode, current.RegionKey, current.OrgName));
            Assert.Contains("WSpdx+ABC123", File.ReadAllText(Path.Combine(harness.Device.BaseDirectory, "Data", "UserSettings.json")));
        }

        [Fact]
        public async Task AnUnknownCodeShowsTheServiceRefusalAndSavesNothing()
        {
            using var harness = new RegistrationHarness();
            var (presenter, output) = harness.RegistrationPage();

            await presenter.SubmitRegistration("WSpdx+NOPE00");

            var error = Assert.Single(output);
            Assert.Equal(("ShowErrorWithoutRetry", LocalizedStrings.REGISTRATION_CODE_INVALID), (error.Name, error.Args[0]));
            Assert.Empty(harness.Router.Pages);
            Assert.Null(await harness.NewSettings().GetCurrentRegistration());
        }

        [Fact]
        public async Task AnEmptyOrMalformedCodeIsRefusedBeforeTheLookup()
        {
            using var harness = new RegistrationHarness();
            var (presenter, output) = harness.RegistrationPage();

            foreach (var code in new[] { "", "   ", null, "WSpdxABC123", "WSpdx+ABC 123" })
            {
                await presenter.SubmitRegistration(code);
            }

            Assert.Equal(5, output.Count(c => c.Name == "ShowErrorWithoutRetry"));
            Assert.Empty(harness.Router.Pages);
            Assert.Empty(await harness.Settings.GetRegistrationList());
        }

        [Fact]
        public async Task TheSavedListPutsTheCurrentRegistrationFirstAndASelectedSavedCodeKeepsItsDescription()
        {
            using var harness = new RegistrationHarness();
            var (presenter, output) = harness.RegistrationPage();
            await presenter.SubmitRegistration("WSpdx+ABC123");
            await presenter.SubmitRegistration("SLiad+QWE456");
            await harness.Settings.UpdateRegistration("WSpdx+ABC123", "Work", true);

            await presenter.SubmitRegistration("WSpdx+ABC123");
            await presenter.BeginUseCase();

            var list = ((IEnumerable<RegistrationPersistenceDto>)output.Last(c => c.Name == "SetRegistrationList").Args[0]).ToList();
            Assert.Equal(new[] { "Work", "SLiad+QWE456" }, list.Select(r => r.CustomRegistrationData()));
            Assert.Equal(new[] { "US West (Oregon)", "US East (N. Virginia)" }, list.Select(r => r.FriendlyRegionName));
            Assert.True(list[0].RememberMeSetting);
            Assert.Equal("WSpdx+ABC123", (await harness.NewSettings().GetRegistrationList())[0].RegistrationCode);
        }

        [Fact]
        public async Task ALanguageSwitchReachesTheRegistrationPageUntilItIsDisposed()
        {
            using var harness = new RegistrationHarness();
            var (presenter, output) = harness.RegistrationPage();
            await presenter.BeginUseCase();
            try
            {
                LocalizedStrings.LocalizationManager.SetLocale("fr-FR");
                presenter.Dispose();
                LocalizedStrings.LocalizationManager.SetLocale(LocalizationManager.DefaultLocale);
            }
            finally
            {
                LocalizedStrings.LocalizationManager.SetLocale(LocalizationManager.DefaultLocale);
            }

            Assert.Single(output, c => c.Name == "LanguageChanged");
        }

        [Fact]
        public void ManageRegistrationsFromTheMainWindowOpensTheRegistrationPage()
        {
            var router = new Router();
            new ShellPresenter(router).NavigateToManageRegistrations();
            Assert.Equal(new[] { "Registration" }, router.Pages);
        }
    }
}
