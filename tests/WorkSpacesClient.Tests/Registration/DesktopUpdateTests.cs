/*
 * Checks that the update interactor reads the appcast named for a region from the device's app
 * data folder. It also checks that a newer version there turns the registration page's update
 * banner on once a registration is saved.
 */
using WorkSpacesClient.Common.Entity;
using Xunit;

namespace WorkSpacesClient.Tests.Registration
{
    [Collection("LocalizedStrings")]
    public class DesktopUpdateTests
    {
        [Fact]
        public async Task ARegionOnTheSecond64BitFeedReadsThatAppcast()
        {
            using var harness = new RegistrationHarness();
            // Region wsfra is expected to select the second 64-bit appcast file.
            harness.WriteAppcast("WorkSpacesAppCastx64V2.xml", "5.0.1.0");

            harness.Update.RefreshUpdateFeed(new Region("wsfra"));

            Assert.True(await harness.Update.IsUpdateAvailableAsync());
        }

        [Fact]
        public async Task ANewerClientForTheRegisteredRegionShowsTheUpdateBanner()
        {
            using var harness = new RegistrationHarness();
            harness.WriteAppcast("WorkSpacesAppCastx64.xml", "5.1.0.0");
            var (presenter, output) = harness.RegistrationPage();
            await presenter.BeginUseCase();

            await presenter.SubmitRegistration("WSpdx+ABC123");
            var (nextPage, nextOutput) = harness.RegistrationPage();
            await nextPage.BeginUseCase();

            // The page shown before registering hid the banner, and the one opened afterwards
            // shows it.
            Assert.Equal(false, output.Single(c => c.Name == "SetClientUpdateBannerVisibility").Args[0]);
            Assert.Equal(true, nextOutput.Single(c => c.Name == "SetClientUpdateBannerVisibility").Args[0]);
        }
    }
}
