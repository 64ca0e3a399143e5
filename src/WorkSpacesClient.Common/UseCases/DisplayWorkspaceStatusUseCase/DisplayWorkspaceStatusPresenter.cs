/*
 * Polls the broker for the current session's workspace until it is available, retitling the page
 * whenever the observed state changes, then moves on to workspace preparation. A missing
 * workspace, or a state that is neither available nor changing, sends the user to the error page.
 * Dispose cancels the token, so a pending delay ends the loop without navigating. If a rebuild or
 * compute-type change was seen on the way, a success message stays up for one more poll interval
 * before leaving.
 */
using WorkSpacesClient.Common.Infrastructure;
using WorkSpacesClient.Common.Infrastructure.Diagnostics;
using WorkSpacesClient.Common.Infrastructure.ExceptionHandler;
using WorkSpacesClient.Common.Services.Localization;
using WorkSpacesClient.Common.UseCases.BaseWorkspaceStatusUseCase;
using WorkSpacesClient.Common.UseCases.CoBrandingUseCase;
using WorkSpacesClient.Common.UseCases.CommonGateways.ApiGateway.CustomizationService;
using WorkSpacesClient.Common.UseCases.CommonGateways.WsBroker;
using WorkSpacesClient.Common.UseCases.ErrorUseCase;

namespace WorkSpacesClient.Common.UseCases.DisplayWorkspaceStatusUseCase
{
    /// <summary>Shows a workspace that is changing (rebuild, compute type) until it is available again.</summary>
    public class DisplayWorkspaceStatusPresenter : PresenterBase<IDisplayWorkspaceStatusPresenterOutput>, IDisplayWorkspaceStatusPresenterInput
    {
        private readonly IDisplayWorkspaceStatusRouter _router;
        private readonly ISessionManager _sessionManager;
        private readonly IWsBrokerResourceGateway _brokerGateway;
        private readonly ICobrandingInteractor _cobrandingInteractor;
        private readonly ClientCustomizationCache _customizationCache;
        /// <summary>
        /// Cancelled only by Dispose. It stops the delays, not a broker call already in progress.
        /// </summary>
        private readonly CancellationTokenSource _cancellation = new CancellationTokenSource();

        public DisplayWorkspaceStatusPresenter(IDisplayWorkspaceStatusRouter router, ISessionManager sessionManager,
            IWsBrokerResourceGateway brokerGateway, ICobrandingInteractor cobrandingInteractor,
            ClientCustomizationCache customizationCache)
        {
            _router = router;
            _sessionManager = sessionManager;
            _brokerGateway = brokerGateway;
            _cobrandingInteractor = cobrandingInteractor;
            _customizationCache = customizationCache;
        }

        /// <summary>
        /// Settable within the assembly. It paces both the polling and the pause after a success
        /// message.
        /// </summary>
        internal TimeSpan PollInterval { get; set; } = TimeSpan.FromSeconds(5);

        public override async Task BeginUseCase()
        {
            var session = _sessionManager.CurrentSession;
            Output?.ShowSession(session, _cobrandingInteractor, _customizationCache);
            Output?.HideActionButtonsAndLinks();
            Output?.SetLoginLink();
            // shown is the state whose title is on screen, so the title changes only on a new
            // state. change keeps the last rebuild or update state seen.
            WorkspaceState? shown = null, change = null;
            try
            {
                // A null reply is treated as no workspace at all.
                var workspace = await _brokerGateway.DescribeResourceAsync(session)
                                ?? throw new WorkspacesClientException(ErrorCode.WorkspaceNotFound);
                while (workspace.State != WorkspaceState.AVAILABLE)
                {
                    // Example: STOPPED is not a changing state, so it fails with
                    // WorkspaceUnavailable and the state name; STARTING keeps polling.
                    if (!workspace.State.IsChanging())
                    {
                        throw new WorkspacesClientException(ErrorCode.WorkspaceUnavailable, workspace.State.ToString());
                    }
                    if (workspace.State is WorkspaceState.REBUILDING or WorkspaceState.UPDATING)
                    {
                        change = workspace.State;
                    }
                    if (shown != workspace.State)
                    {
                        shown = workspace.State;
                        // Other changing states, such as PENDING, STARTING or STOPPING, get the
                        // connecting title.
                        Output?.SetTitle(workspace.State switch
                        {
                            WorkspaceState.REBUILDING => LocalizedStrings.REBUILDING_YOUR_WORKSPACE,
                            WorkspaceState.UPDATING => LocalizedStrings.CHANGING_YOUR_COMPUTE_TYPE,
                            WorkspaceState.REBOOTING => LocalizedStrings.RESTARTING_YOUR_WORKSPACE,
                            _ => LocalizedStrings.CONNECTING_TO_WORKSPACE
                        });
                    }
                    // A cancellation here throws OperationCanceledException, which is caught below
                    // and ends the page quietly.
                    await Task.Delay(PollInterval, _cancellation.Token);
                    workspace = await _brokerGateway.DescribeResourceAsync(session)
                                ?? throw new WorkspacesClientException(ErrorCode.WorkspaceNotFound);
                }
                // A workspace that is already AVAILABLE on the first read leaves change null, so
                // the page navigates at once.
                if (change == WorkspaceState.REBUILDING)
                {
                    Output?.ShowRebuildSuccess();
                }
                else if (change == WorkspaceState.UPDATING)
                {
                    Output?.ShowChangeComputeTypeSuccess();
                }
                if (change != null)
                {
                    // Gives the success message time to be seen before navigating.
                    await Task.Delay(PollInterval, _cancellation.Token);
                }
                _router.NavigateToPrepareWorkspaceUseCase();
            }
            catch (OperationCanceledException)
            {
                Log.Info("Workspace status page left");
            }
            catch (WorkspacesClientException ex)
            {
                // Exception types other than these two are not caught here and propagate out of
                // BeginUseCase.
                Log.Error("Workspace status failed: {0}", ex.Message);
                _router.NavigateToErrorUseCase(new ErrorContextDto(ex.ErrorCode));
            }
        }

        public void NavigateToBeginPreSessionUseCase()
        {
            _router.NavigateToBeginPreSessionUseCase();
        }

        public void NavigateToPinPage()
        {
            // Routes to the same begin-pre-session use case as NavigateToBeginPreSessionUseCase.
            _router.NavigateToBeginPreSessionUseCase();
        }

        public void NavigateToRegistrationUseCase()
        {
            _router.NavigateToRegistrationUseCase();
        }

        public void NavigateToReconnectUseCase()
        {
            _router.NavigateToReconnectUseCase();
        }

        public override void Dispose()
        {
            // Cancelling first wakes any pending delay before the base presenter is disposed.
            _cancellation.Cancel();
            base.Dispose();
        }
    }
}
