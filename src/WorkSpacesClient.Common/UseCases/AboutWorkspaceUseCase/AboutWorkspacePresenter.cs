/*
 * Builds the About page content once when the use case begins and hands it to the view. The region
 * of the current session's registration chooses the update link. It also decides whether terms are
 * shown: air-gapped regions get null for both terms fields.
 */
using WorkSpacesClient.Common.Entity;
using WorkSpacesClient.Common.Infrastructure;
using WorkSpacesClient.Common.Services.Localization;

namespace WorkSpacesClient.Common.UseCases.AboutWorkspaceUseCase
{
    /// <summary>Shows the client's version, owner, download link and terms.</summary>
    public class AboutWorkspacePresenter : PresenterBase<IAboutWorkspacePresenterOutput>, IAboutWorkspacePresenterInput
    {
        public const string TermsAndConditionsUrl = "https://docs.example/workspaces/terms.html";

        private readonly IDevice _device;
        private readonly ISessionManager _sessionManager;

        public AboutWorkspacePresenter(IDevice device, ISessionManager sessionManager)
        {
            _device = device;
            _sessionManager = sessionManager;
        }

        public override Task BeginUseCase()
        {
            // Null when there is no session, registration code or region; below, that becomes an
            // empty region name.
            var regionName = _sessionManager.CurrentSession?.RegistrationCode?.Region?.Name;
            var isAirGapped = Region.IsAirGapped(regionName);
            // With no view attached, nothing is shown.
            Output?.SetData(new AboutWorkspaceContentDto
            {
                VersionNumber = string.Format(LocalizedStrings.ABOUT_VERSION, _device.ProductVersion),
                Owner = LocalizedStrings.ABOUT_OWNER,
                DownLoadLink = _device.GetUpdateUrl(new Region(regionName ?? string.Empty)),
                DownLoadLinkTitle = LocalizedStrings.ABOUT_DOWNLOAD_CLIENT,
                TermsAndConditionLink = isAirGapped ? null : TermsAndConditionsUrl,
                TermsAndConditionTitle = isAirGapped ? null : LocalizedStrings.ABOUT_TERMS_AND_CONDITIONS
            });
            // All the work is synchronous, so a finished task is returned.
            return Task.CompletedTask;
        }
    }
}
