/*
 * Shows a connecting page with cobranding and a cancel button, then asks the broker to provision a
 * PCoIP session for the resource given to Initialise. On success it routes to streaming; on a
 * WorkspacesClientException it routes to the error page. Initialise must be called before
 * BeginUseCase, because the allocated resource is passed to the gateway as it stands. If
 * CancelOperation sets the cancel flag while the call is pending, the result or failure is
 * ignored, since the user has already been sent back to the pre-session page.
 */
using WorkSpacesClient.Common.Entity;
using WorkSpacesClient.Common.Infrastructure;
using WorkSpacesClient.Common.Infrastructure.Diagnostics;
using WorkSpacesClient.Common.Infrastructure.ExceptionHandler;
using WorkSpacesClient.Common.Services.Localization;
using WorkSpacesClient.Common.UseCases.BaseWorkspaceStatusUseCase;
using WorkSpacesClient.Common.UseCases.CoBrandingUseCase;
using WorkSpacesClient.Common.UseCases.CommonGateways.ApiGateway.CustomizationService;
using WorkSpacesClient.Common.UseCases.CommonGateways.WsBroker;
using WorkSpacesClient.Common.UseCases.ErrorUseCase;

namespace WorkSpacesClient.Common.UseCases.SessionProvisionUseCase
{
    /// <summary>Negotiates the PCoIP session of an allocated workspace, then starts streaming.</summary>
    public class SessionProvisionPresenter : PresenterBase<ISessionProvisionPresenterOutput>, ISessionProvisionPresenterInput
    {
        private readonly ISessionProvisionRouter _router;
        private readonly ISessionManager _sessionManager;
        private readonly IWsBrokerResourceGateway _brokerGateway;
        private readonly ICobrandingInteractor _cobrandingInteractor;
        private readonly ClientCustomizationCache _customizationCache;
        /// <summary>
        /// Set by Initialise, and null if Initialise was never called.
        /// </summary>
        private PcoipAllocatedResource _allocatedResource;
        /// <summary>
        /// Set only by CancelOperation and never cleared, so once cancelled this instance ignores
        /// any later provisioning result too.
        /// </summary>
        private bool _cancelled;

        public SessionProvisionPresenter(ISessionProvisionRouter router, ISessionManager sessionManager,
            IWsBrokerResourceGateway brokerGateway, ICobrandingInteractor cobrandingInteractor,
            ClientCustomizationCache customizationCache)
        {
            _router = router;
            _sessionManager = sessionManager;
            _brokerGateway = brokerGateway;
            _cobrandingInteractor = cobrandingInteractor;
            _customizationCache = customizationCache;
        }

        public void Initialise(PcoipAllocatedResource pcoipAllocatedResource)
        {
            _allocatedResource = pcoipAllocatedResource;
        }

        public override async Task BeginUseCase()
        {
            var session = _sessionManager.CurrentSession;
            Output?.ShowSession(session, _cobrandingInteractor, _customizationCache);
            Output?.SetTitle(LocalizedStrings.CONNECTING_TO_WORKSPACE);
            Output?.HideActionButtonsAndLinks();
            Output?.SetCancelButton();
            // Only WorkspacesClientException is handled below; any other exception propagates out
            // of BeginUseCase.
            try
            {
                var resource = await _brokerGateway.ProvisionPcoipSessionAsync(session, _allocatedResource);
                // No cancellation is passed to the gateway, so the flag is checked after the call
                // returns; without this check a user who cancelled would still be navigated to
                // streaming.
                if (_cancelled)
                {
                    Log.Info("PCoIP session provisioning cancelled");
                    return;
                }
                Log.Info("PCoIP session {0} provisioned", resource.SessionId);
                _router.NavigateToStreamingUseCase(resource);
            }
            catch (WorkspacesClientException ex)
            {
                Log.Error("PCoIP session provisioning failed: {0}", ex.Message);
                // The same check applies to failures: a cancelled attempt logs the error but shows
                // no error page.
                if (!_cancelled)
                {
                    _router.NavigateToErrorUseCase(new ErrorContextDto(ex.ErrorCode));
                }
            }
        }

        public void CancelOperation()
        {
            _cancelled = true;
            _router.NavigateToBeginPreSessionUseCase();
        }

        public void NavigateToBeginPreSessionUseCase()
        {
            _router.NavigateToBeginPreSessionUseCase();
        }

        /// <summary>
        /// A PIN page request also goes to the pre-session page.
        /// </summary>
        public void NavigateToPinPage()
        {
            _router.NavigateToBeginPreSessionUseCase();
        }

        public void NavigateToRegistrationUseCase()
        {
            _router.NavigateToRegisterUseCase();
        }

        public void NavigateToReconnectUseCase()
        {
            _router.NavigateToReconnectUseCase();
        }
    }
}
