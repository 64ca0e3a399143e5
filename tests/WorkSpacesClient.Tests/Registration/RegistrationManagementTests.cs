using WorkSpacesClient.Common.Entity;
using WorkSpacesClient.Common.Infrastructure;
using WorkSpacesClient.Common.UseCases.SettingUseCase.SettingPersistenceUseCase;
using Xunit;

namespace WorkSpacesClient.Tests.Registration
{
    [Collection("LocalizedStrings")]
    public class RegistrationManagementTests
    {
        private sealed class SignedIn : ISessionManager
        {
            public Session CurrentSession { get; set; }
        }

        private static async Task<RegistrationHarness> TwoRegistrations()
        {
            var harness = new RegistrationHarness();
            await harness.Registration.RegisterAsync("SLiad+QWE456");
            await harness.Registration.RegisterAsync("WSpdx+ABC123");
            return harness;
        }

        private static List<string> Codes(List<Call> output) =>
            ((IEnumerable<RegistrationPersistenceDto>)output.Last(c => c.Name == "PopulateRegistrationList").Args[0])
            .Select(r => r.RegistrationCode).ToList();

        [Fact]
        public async Task TheDialogListsTheSavedRegistrationsAndSavesAnEditedDescriptionAndRememberMe()
        {
            using var harness = await TwoRegistrations();
            var (presenter, output) = harness.ManagementDialog(new SignedIn());

            await presenter.BeginUseCase();
            presenter.SaveRegistrationChange(new RegistrationPersistenceDto
                { RegistrationCode = "SLiad+QWE456", CustomDescription = "Lab", RememberMeSetting = true });

            Assert.Equal(("PopulateSaveRegistration", true), (output[0].Name, (bool)output[0].Args[0]));
            Assert.Equal(new[] { "WSpdx+ABC123", "SLiad+QWE456" }, Codes(output));
            var saved = (await harness.NewSettings().GetRegistrationList())[1];
            Assert.Equal(("Lab", true), (saved.CustomDescription, saved.RememberMe));
        }

        [Fact]
        public async Task OnlyARegistrationNotInUseIsRemoved()
        {
            using var harness = await TwoRegistrations();
            var (presenter, _) = harness.ManagementDialog(new SignedIn());

            presenter.RemoveRegistration("WSpdx+ABC123");
            presenter.RemoveRegistration("SLiad+QWE456");

            var saved = await harness.NewSettings().GetRegistrationList();
            Assert.Equal("WSpdx+ABC123", Assert.Single(saved).RegistrationCode);
        }

        [Fact]
        public async Task KeepMeLoggedInFollowsTheDirectorysAdminSettingAndItsChangeAlertsOnlyASignedInUser()
        {
            using var harness = await TwoRegistrations();
            var session = new SignedIn();
            var (presenter, _) = harness.ManagementDialog(session);

            Assert.True(await presenter.GetRemoteRememberMeAdminSetting("WSpdx+ABC123"));
            Assert.False(await presenter.GetRemoteRememberMeAdminSetting("SLiad+QWE456"));
            Assert.False(await presenter.GetRemoteRememberMeAdminSetting("WSxxx+UNKNOWN"));
            Assert.False(presenter.ShowRememberMeAlert(false, true));
            session.CurrentSession = new Session();
            Assert.True(presenter.DisplayInUse);
            Assert.True(presenter.ShowRememberMeAlert(false, true));
            Assert.False(presenter.ShowRememberMeAlert(true, true));

            presenter.UpdateRememberMeForCurrentSession(true);
            Assert.True((await harness.NewSettings().GetCurrentRegistration()).RememberMe);
        }

        [Fact]
        public async Task TurningSavingOffClearsTheListAndTurningItOnKeepsOnlyTheCurrentRegistration()
        {
            using var harness = await TwoRegistrations();
            var (presenter, output) = harness.ManagementDialog(new SignedIn());

            presenter.SaveSaveRegistration(false);
            Assert.Equal("ClearRegistrationData", output.Last().Name);
            Assert.Empty(await harness.NewSettings().GetRegistrationList());
            Assert.Null(await harness.NewSettings().GetCurrentRegistration());
            Assert.Equal("WSpdx+ABC123", (await harness.Settings.GetCurrentRegistration()).RegistrationCode);

            presenter.SaveSaveRegistration(true);
            Assert.Equal(new[] { "WSpdx+ABC123" }, Codes(output));
            Assert.True(await harness.NewSettings().GetSaveRegistrations());
        }
    }
}
