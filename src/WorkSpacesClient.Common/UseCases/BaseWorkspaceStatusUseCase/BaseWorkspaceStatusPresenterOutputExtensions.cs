/*
 * Lets any workspace status view show the session's branding, username and registration code in
 * one call.
 */
using WorkSpacesClient.Common.Entity;
using WorkSpacesClient.Common.UseCases.CoBrandingUseCase;
using WorkSpacesClient.Common.UseCases.CommonGateways.ApiGateway.CustomizationService;

namespace WorkSpacesClient.Common.UseCases.BaseWorkspaceStatusUseCase
{
    public static class BaseWorkspaceStatusPresenterOutputExtensions
    {
        /// <summary>Shows the registration's branding and the signed-in user and registration code.</summary>
        public static void ShowSession(this IBaseWorkspaceStatusPresenterOutput output, Session session,
            ICobrandingInteractor cobrandingInteractor, ClientCustomizationCache customizationCache)
        {
            // Both the legacy co-branding assets and the customization service's branding are
            // handed over as they are cached.
            output.SetWsAssets(cobrandingInteractor.GetCachedAssets(), customizationCache.CachedBranding);
            // A null session passes a null username and code to the view rather than throwing. The
            // interactor and cache, however, are dereferenced and must not be null.
            output.SetUsername(session?.CachedUsername);
            output.SetRegistrationCode(session?.RegistrationCode?.Code);
        }
    }
}
