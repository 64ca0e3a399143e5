/*
 * Tests the registration management presenter over a harness holding two registrations. Its output
 * is recorded, and a Sessions stub's CurrentSession tells whether a user is signed in. Saved state
 * is read back through NewSettings.
 */
using WorkSpacesClient.Common.Entity;
using WorkSpacesClient.Common.Infrastructure;
using WorkSpacesClient.Common.UseCases.SettingUseCase.SettingPersistenceUseCase;
using Xunit;

namespace WorkSpacesClient.Tests.Registration
{
    [Collection("LocalizedStrings")]
    public class RegistrationManagementTests
    {
        private sealed class Sessions : ISessionManager
        {
            public Session CurrentSession { get; set; }
        }

        /// <summary>
        /// WSpdx is registered last, so it becomes the current registration and, as Listed shows,
        /// the first entry.
        /// </summary>
        private static async Task<RegistrationHarness> TwoRegistrations()
        {
            var harness = new RegistrationHarness();
            await harness.Registration.RegisterAsync("SLiad+QWE456");
            await harness.Registration.RegisterAsync("WSpdx+ABC123");
            return harness;
        }

        /// <summary>
        /// Returns the list from the latest PopulateRegistrationList call, as registration codes.
        /// </summary>
        private static IEnumerable<string> Listed(List<Call> output) =>
            ((IEnumerable<RegistrationPersistenceDto>)output.Last(c => c.Name == "PopulateRegistrationList").Args[0]).Select(r => r.RegistrationCode);

        [Fact]
        public async Task TheDialogListsSavesAnEditAndRemovesOnlyARegistrationNotInUse()
        {
            using var harness = await TwoRegistrations();
            var (presenter, output) = harness.ManagementDialog(new Sessions());

            await presenter.BeginUseCase();
            presenter.SaveRegistrationChange(new RegistrationPersistenceDto { RegistrationCode = "SLiad+QWE456", CustomDescription = "Lab", RememberMeSetting = true });
            // Index 1 is SLiad+QWE456, since the stored list keeps the newest registration first.
            var edited = (await harness.NewSettings().GetRegistrationList())[1];
            // Removing the current registration is refused and removing the other goes through,
            // leaving WSpdx as the only entry.
            presenter.RemoveRegistration("WSpdx+ABC123");
            presenter.RemoveRegistration("SLiad+QWE456");

            Assert.Equal(true, output[0].Args[0]);
            Assert.Equal(new[] { "WSpdx+ABC123", "SLiad+QWE456" }, Listed(output));
            Assert.Equal(("Lab", true), (edited.CustomDescription, edited.RememberMe));
            Assert.Equal("WSpdx+ABC123", Assert.Single(await harness.NewSettings().GetRegistrationList()).RegistrationCode);
        }

        [Fact]
        public async Task KeepMeLoggedInFollowsTheAdminSettingAndItsChangeAlertsOnlyASignedInUser()
        {
            using var harness = await TwoRegistrations();
            var sessions = new Sessions();
            var (presenter, _) = harness.ManagementDialog(sessions);

            Assert.True(await presenter.GetRemoteRememberMeAdminSetting("WSpdx+ABC123"));
            Assert.False(await presenter.GetRemoteRememberMeAdminSetting("SLiad+QWE456"));
            // An alert is expected only when a session exists and the two arguments differ.
            Assert.False(presenter.ShowRememberMeAlert(false, true));
            sessions.CurrentSession = new Session();
            Assert.True(presenter.ShowRememberMeAlert(false, true));
            Assert.False(presenter.ShowRememberMeAlert(true, true));
            presenter.UpdateRememberMeForCurrentSession(true);
            Assert.True((await harness.NewSettings().GetCurrentRegistration()).RememberMe);
        }

        [Fact]
        public async Task TurningSavingOffClearsTheListAndOnAgainKeepsTheCurrentRegistration()
        {
            using var harness = await TwoRegistrations();
            var (presenter, output) = harness.ManagementDialog(new Sessions());

            // Turning saving off clears the stored file, yet the harness's own Settings still
            // reports WSpdx from what it holds.
            presenter.SaveSaveRegistration(false);
            Assert.Equal("ClearRegistrationData", output.Last().Name);
            Assert.Null(await harness.NewSettings().GetCurrentRegistration());
            Assert.Equal("WSpdx+ABC123", (await harness.Settings.GetCurrentRegistration()).RegistrationCode);

            presenter.SaveSaveRegistration(true);
            // Turning saving back on lists only the registration that was current.
            Assert.Equal(new[] { "WSpdx+ABC123" }, Listed(output));
        }
    }
}
