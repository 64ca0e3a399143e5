/*
 * Drives the registration page end to end. Each test builds a new RegistrationHarness, gets the
 * page presenter with its recorded output, and submits codes. It then checks three things: the
 * pages the router was sent to, the calls recorded on the page, and what the settings read back
 * through harness.NewSettings(). The persisted checks go through those settings and, in the first
 * test, through the UserSettings.json file on the device.
 */
using WorkSpacesClient.Common.Services.Localization;
using WorkSpacesClient.Common.UseCases.CoBrandingUseCase;
using WorkSpacesClient.Common.UseCases.CommonGateways.ApiGateway.CustomizationService;
using WorkSpacesClient.Common.UseCases.SettingUseCase.SettingPersistenceUseCase;
using WorkSpacesClient.Common.UseCases.ShellUseCase;
using Xunit;

namespace WorkSpacesClient.Tests.Registration
{
    /// <summary>
    /// xUnit runs tests of one collection one after another. Because the language-switch test
    /// changes the process-wide locale, sharing this collection keeps other localized tests from
    /// running while it is switched.
    /// </summary>
    [Collection("LocalizedStrings")]
    public class RegistrationTests
    {
        [Fact]
        public async Task AGoodCodeIsSavedAsCurrentWithItsBrandingAndLeadsToSignIn()
        {
            using var harness = new RegistrationHarness();
            // The final file check reads Data/UserSettings.json under the device's base directory,
            // and this line creates that directory before anything is submitted.
            Directory.CreateDirectory(Path.Combine(harness.Device.BaseDirectory, "Data"));
            var (presenter, output) = harness.RegistrationPage();

            // The surrounding spaces must not survive. The router config and the saved
            // registration are both expected to hold the code trimmed to "WSpdx+ABC123".
            await presenter.SubmitRegistration(" WSpdx+ABC123 ");

            Assert.Equal(new[] { "BeginPreSession" }, harness.Router.Pages);
            Assert.Equal("WSpdx+ABC123", harness.Router.Config.RegistrationCode);
            // The second argument of SetWsAssets is the ClientBrandingDto, whose Windows device
            // type carries the support email for this code.
            Assert.Equal("it-help@example.com", ((ClientBrandingDto)output.Single(c => c.Name == "SetWsAssets").Args[1]).DeviceTypeWindows.SupportEmail);
            var current = await harness.NewSettings().GetCurrentRegistration();
            // The saved current registration carries the region key and org name next to the code,
            // as the tuple compares them all at once.
            Assert.Equal(("WSpdx+ABC123", "wspdx", "example-corp"), (current.RegistrationCode, current.RegionKey, current.OrgName));
            Assert.Contains("WSpdx+ABC123", File.ReadAllText(Path.Combine(harness.Device.BaseDirectory, "Data", "UserSettings.json")));

            // A second code under another region is expected to produce co-branded assets.
            // Assert.Same checks reference identity, so the assets shown must be the very object
            // the cobranding cache holds.
            await presenter.SubmitRegistration("WSdub+ZXC789");
            var assets = (PlatformWsAssetsDto)output.Last(c => c.Name == "SetWsAssets").Args[0];
            Assert.Equal((true, "help@example-wsp.example"), (assets.IsCoBranded, assets.ItSupportEmailAddress));
            Assert.Same(assets, harness.Cobranding.GetCachedAssets());
        }

        /// <summary>
        /// The cases are: a well-formed code that is not known, an empty string, and a space where
        /// the '+' separator belongs.
        /// </summary>
        [Theory]
        [InlineData("WSpdx+NOPE00")]
        [InlineData("")]
        [InlineData("WSpdx ABC123")]
        public async Task AnUnknownEmptyOrMalformedCodeShowsTheRefusalAndSavesNothing(string code)
        {
            using var harness = new RegistrationHarness();
            var (presenter, output) = harness.RegistrationPage();

            await presenter.SubmitRegistration(code);

            // output.Single fails unless the refusal is the only call the page received.
            Assert.Equal(("ShowErrorWithoutRetry", LocalizedStrings.REGISTRATION_CODE_INVALID), (output.Single().Name, output.Single().Args[0]));
            Assert.Empty(harness.Router.Pages);
            // A null current registration proves the refused code was not persisted.
            Assert.Null(await harness.NewSettings().GetCurrentRegistration());
        }

        [Fact]
        public async Task TheCurrentRegistrationComesFirstAndASavedCodeKeepsItsDescription()
        {
            using var harness = new RegistrationHarness();
            var (presenter, output) = harness.RegistrationPage();
            await presenter.SubmitRegistration("WSpdx+ABC123");
            await presenter.SubmitRegistration("SLiad+QWE456");
            // Gives the first code the description "Work" and sets its remember-me flag before it
            // is submitted again.
            await harness.Settings.UpdateRegistration("WSpdx+ABC123", "Work", true);

            // Resubmitting an already saved code makes it current again. The list assertions
            // expect its description and remember-me flag to be kept.
            await presenter.SubmitRegistration("WSpdx+ABC123");
            await presenter.BeginUseCase();

            var list = ((IEnumerable<RegistrationPersistenceDto>)output.Last(c => c.Name == "SetRegistrationList").Args[0]).ToList();
            // CustomRegistrationData yields the description where one was set and the bare code
            // otherwise, hence "Work" first and "SLiad+QWE456" second.
            Assert.Equal(new[] { "Work|US West (Oregon)|True", "SLiad+QWE456|US East (N. Virginia)|False" },
                list.Select(r => $"{r.CustomRegistrationData()}|{r.FriendlyRegionName}|{r.RememberMeSetting}"));
            // Reading the stored list confirms the current code is first on disk, not only in what
            // the page shows.
            Assert.Equal("WSpdx+ABC123", (await harness.NewSettings().GetRegistrationList())[0].RegistrationCode);
        }

        [Fact]
        public async Task ALanguageSwitchReachesTheRegistrationPageUntilItIsDisposed()
        {
            using var harness = new RegistrationHarness();
            var (presenter, output) = harness.RegistrationPage();
            await presenter.BeginUseCase();

            // Only this switch happens while the presenter is alive. The switch after Dispose must
            // raise nothing, so Assert.Single expects exactly one LanguageChanged.
            LocalizedStrings.LocalizationManager.SetLocale("fr-FR");
            presenter.Dispose();
            // Puts the locale back so later tests in the collection see default strings.
            LocalizedStrings.LocalizationManager.SetLocale(LocalizationManager.DefaultLocale);

            Assert.Single(output, c => c.Name == "LanguageChanged");
        }

        [Fact]
        public void ManageRegistrationsFromTheMainWindowOpensTheRegistrationPage()
        {
            var router = new Router();
            // This presenter takes only the router, and navigating from the main window must send
            // it to the Registration page alone.
            new ShellPresenter(router).NavigateToManageRegistrations();
            Assert.Equal(new[] { "Registration" }, router.Pages);
        }
    }
}
