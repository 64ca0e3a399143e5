/*
 * Drives the wait between sign-in and streaming. It polls the broker for the workspace every
 * PollInterval, starts it once if it is stopped, and fails if it settles in another non-available
 * state. Once the workspace is available, it sets the self-service and end-session menu items,
 * allocates the resource and routes to the page for the allocation's protocol. CancelOperation or
 * Dispose cancel the current token, which stops the run without navigating. Broker errors lead
 * either to a fresh sign-in or to the error page.
 */
using WorkSpacesClient.Common.Entity;
using WorkSpacesClient.Common.Infrastructure;
using WorkSpacesClient.Common.Infrastructure.Diagnostics;
using WorkSpacesClient.Common.Infrastructure.ExceptionHandler;
using WorkSpacesClient.Common.Services.Localization;
using WorkSpacesClient.Common.UseCases.BaseWorkspaceStatusUseCase;
using WorkSpacesClient.Common.UseCases.CoBrandingUseCase;
using WorkSpacesClient.Common.UseCases.CommonGateways;
using WorkSpacesClient.Common.UseCases.CommonGateways.ApiGateway.CustomizationService;
using WorkSpacesClient.Common.UseCases.CommonGateways.WsBroker;
using WorkSpacesClient.Common.UseCases.CommonInteractors.AuthenticateInteractor.Methods;
using WorkSpacesClient.Common.UseCases.ErrorUseCase;
using WorkSpacesClient.Common.UseCases.MenuUseCase;

namespace WorkSpacesClient.Common.UseCases.PrepareWorkspaceUseCase
{
    /// <summary>After sign-in: starts or allocates the workspace and hands it to the session of its protocol.</summary>
    public class PrepareWorkspacePresenter : PresenterBase<IPrepareWorkspacePresenterOutput>, IPrepareWorkspacePresenterInput
    {
        private readonly IPrepareWorkspaceRouter _router;
        private readonly ISessionManager _sessionManager;
        private readonly IWsBrokerResourceGateway _brokerGateway;
        private readonly ICobrandingInteractor _cobrandingInteractor;
        private readonly ClientCustomizationCache _customizationCache;
        private readonly MenuInteractor _menuInteractor;
        /// <summary>
        /// Replaced on each BeginUseCase run, which keeps its own copy so its checks follow the
        /// token it created.
        /// </summary>
        private CancellationTokenSource _cancellation;
        /// <summary>
        /// Set once allocation succeeds and read by NavigateToPinPage; null before that.
        /// </summary>
        private BrokerAllocateResourceResponseDto _allocatedResource;

        public PrepareWorkspacePresenter(IPrepareWorkspaceRouter router, ISessionManager sessionManager,
            IWsBrokerResourceGateway brokerGateway, ICobrandingInteractor cobrandingInteractor,
            ClientCustomizationCache customizationCache, MenuInteractor menuInteractor)
        {
            _router = router;
            _sessionManager = sessionManager;
            _brokerGateway = brokerGateway;
            _cobrandingInteractor = cobrandingInteractor;
            _customizationCache = customizationCache;
            _menuInteractor = menuInteractor;
        }

        internal TimeSpan PollInterval { get; set; } = TimeSpan.FromSeconds(5);

        public override async Task BeginUseCase()
        {
            var cancellation = _cancellation = new CancellationTokenSource();
            var session = _sessionManager.CurrentSession;
            Output?.ShowSession(session, _cobrandingInteractor, _customizationCache);
            Output?.SetTitle(LocalizedStrings.CONNECTING_TO_WORKSPACE);
            Output?.HideActionButtonsAndLinks();
            Output?.SetCancelButton();
            try
            {
                var started = false;
                var workspace = await DescribeAsync(session);
                // The loop has no attempt limit: it ends on AVAILABLE, on an error, or on
                // cancellation.
                while (workspace.State != WorkspaceState.AVAILABLE)
                {
                    cancellation.Token.ThrowIfCancellationRequested();
                    Log.Info("Workspace {0} is {1}", workspace.ResourceId, workspace.State);
                    // A stopped workspace is started once. After that, any state IsChanging
                    // rejects throws, with WorkspaceStartFailed if this run started it and
                    // WorkspaceUnavailable otherwise, and the catch below turns that into the
                    // error page.
                    if (workspace.State == WorkspaceState.STOPPED && !started)
                    {
                        await _brokerGateway.StartResourceAsync(session, workspace.ResourceId);
                        started = true;
                        Output?.SetTitle(LocalizedStrings.STARTING_YOUR_WORKSPACE);
                        Output?.StartProgressBar(session.CachedUsername, session.RegistrationCode?.Code);
                    }
                    else if (!workspace.State.IsChanging())
                    {
                        throw new WorkspacesClientException(started ? ErrorCode.WorkspaceStartFailed : ErrorCode.WorkspaceUnavailable);
                    }
                    // Cancellation during the delay throws TaskCanceledException, an
                    // OperationCanceledException, which is caught below.
                    await Task.Delay(PollInterval, cancellation.Token);
                    workspace = await DescribeAsync(session);
                }
                // The broker calls take no token, so a cancel that arrives during one is seen only
                // at checks like this, before any menu change or allocation.
                cancellation.Token.ThrowIfCancellationRequested();
                foreach (var item in new[] { MenuIdentifier.Reboot, MenuIdentifier.Rebuild, MenuIdentifier.ChangeComputeType, MenuIdentifier.SwitchRunningMode, MenuIdentifier.IncreaseVolumeSize })
                {
                    // The MenuIdentifier names must equal the permission strings for Contains to
                    // match; for example, Reboot shows only when the list holds "Reboot".
                    _menuInteractor.UpdateMenuVisibility(item, workspace.SelfServicePermissions.Contains(item.ToString()));
                }
                _menuInteractor.UpdateMenuVisibility(MenuIdentifier.EndPoolsSession, workspace.ResourceType == ResourceType.WORKSPACE_POOL);
                _allocatedResource = await _brokerGateway.AllocateResourceAsync(session, workspace.ResourceId);
                // Checked again because allocation may finish after the user cancelled; navigation
                // is then skipped.
                cancellation.Token.ThrowIfCancellationRequested();
                NavigateToProtocol(session, _allocatedResource);
            }
            catch (OperationCanceledException)
            {
                // CancelOperation has already navigated, so nothing more is done here.
                Log.Info("Workspace preparation cancelled");
            }
            catch (WorkspacesClientException ex) when (ex.ErrorCode == ErrorCode.AuthenticationExpired)
            {
                // An expired sign-in starts a new sign-in instead of showing the error page.
                Log.Info("Sign-in expired, signing in again");
                _router.NavigateToWarpDrive(new WarpDriveAuthenticationMethod());
            }
            catch (WorkspacesClientException ex)
            {
                Log.Error("Workspace preparation failed: {0}", ex.Message);
                _router.NavigateToErrorUseCase(new ErrorContextDto(ex.ErrorCode));
            }
        }

        /// <summary>
        /// A null description means there is no workspace for this session, and the run ends with
        /// WorkspaceNotFound.
        /// </summary>
        private async Task<WorkspaceResourceDto> DescribeAsync(Session session) =>
            await _brokerGateway.DescribeResourceAsync(session)
            ?? throw new WorkspacesClientException(ErrorCode.WorkspaceNotFound);

        /// <summary>
        /// Checked in order, so PCoIP wins over DCV, and DCV over Highlander, when several are set.
        /// PCoIP with smart-card sign-in goes to the PIN page first. An allocation naming none
        /// throws inside the try in BeginUseCase, so it reaches the error page.
        /// </summary>
        private void NavigateToProtocol(Session session, BrokerAllocateResourceResponseDto allocation)
        {
            if (allocation.PcoipResource != null && session.SessionLoginType() == LoginType.SmartCard)
            {
                _router.NavigateToSmartCardPinUseCase(allocation);
            }
            else if (allocation.PcoipResource != null)
            {
                _router.NavigateToPcoipSessionProvisionUseCase(allocation.PcoipResource);
            }
            else if (allocation.DcvResource != null)
            {
                _router.NavigateToDcvStreamingUseCase(allocation.DcvResource);
            }
            else if (allocation.HighlanderResource != null)
            {
                _router.NavigateToHighlanderStreamingUseCase(allocation.HighlanderResource);
            }
            else
            {
                throw new WorkspacesClientException(ErrorCode.WorkspaceAllocationFailed, "The allocation names no protocol");
            }
        }

        public void CancelOperation()
        {
            // Cancels and navigates at once without waiting; the running BeginUseCase notices at
            // its next check or delay.
            Log.Info("Cancel workspace preparation");
            _cancellation?.Cancel();
            _router.NavigateToBeginPreSessionUseCase();
        }

        public void NavigateToBeginPreSessionUseCase()
        {
            _router.NavigateToBeginPreSessionUseCase();
        }

        public void NavigateToPinPage()
        {
            // Passes null if allocation has not completed.
            _router.NavigateToSmartCardPinUseCase(_allocatedResource);
        }

        public void NavigateToRegistrationUseCase()
        {
            _router.NavigateToRegisterUseCase();
        }

        public void NavigateToReconnectUseCase()
        {
            _router.NavigateToReconnectUseCase();
        }

        public override void Dispose()
        {
            // Cancelling here stops a running preparation from navigating after the presenter is
            // disposed.
            _cancellation?.Cancel();
            base.Dispose();
        }
    }
}
