/*
 * Loads the compute type options for the current session into a field, then shows them as strings
 * with the selected option's display name. A choice is requested through the compute type service.
 * Every service call goes through SelfService.TryAsync, which reports failures to the view. A
 * successful change flags a workspace change on the in-session interactor, closes the dialog and
 * disconnects.
 */
using WorkSpacesClient.Common.Infrastructure;
using WorkSpacesClient.Common.Infrastructure.Diagnostics;
using WorkSpacesClient.Common.InSession;
using WorkSpacesClient.Common.UseCases.CommonGateways.ApiGateway.ComputeTypeService.ChangeWorkspaceComputeTypeService;
using WorkSpacesClient.Common.UseCases.MenuUseCase.MenuActions;

namespace WorkSpacesClient.Common.UseCases.SelfServiceUseCase.ChangeComputeTypeUseCase
{
    /// <summary>Lists the compute types the current workspace can move to and requests the one chosen.</summary>
    public class ChangeComputeTypePresenter : PresenterBase<IChangeComputeTypePresenterOutput>, IChangeComputeTypePresenterInput
    {
        private readonly ISessionManager _sessionManager;
        private readonly IChangeWorkspaceComputeTypeService _computeTypeService;
        private readonly IDisconnectWorkspaceMenuAction _disconnect;
        private readonly InSessionInteractor _inSessionInteractor;
        /// <summary>
        /// Empty until the lookup succeeds; until then, the two helpers below return their input
        /// and an empty description.
        /// </summary>
        private List<ComputeTypeOption> _options = new List<ComputeTypeOption>();

        public ChangeComputeTypePresenter(ISessionManager sessionManager, IChangeWorkspaceComputeTypeService computeTypeService,
            IDisconnectWorkspaceMenuAction disconnect, InSessionInteractor inSessionInteractor)
        {
            _sessionManager = sessionManager;
            _computeTypeService = computeTypeService;
            _disconnect = disconnect;
            _inSessionInteractor = inSessionInteractor;
        }

        public override async Task BeginUseCase()
        {
            if (await SelfService.TryAsync("Compute type lookup",
                    async () => _options = await _computeTypeService.GetComputeTypeOptionsAsync(_sessionManager.CurrentSession), ShowError))
            {
                // The first option flagged as selected is preselected; if none is flagged, the
                // view gets null.
                Output?.SetComputeTypeList(_options.Select(option => option.ToString()).ToList(), _options.FirstOrDefault(option => option.IsSelected)?.Display);
            }
        }

        public async void ChangeComputeType(string computeType)
        {
            // Options are matched by their ToString text, the same strings sent to the view, so
            // choosing the current type makes no call.
            if (_options.Any(option => option.IsSelected && option.ToString() == computeType))
            {
                Log.Info("Compute type {0} is the current one, nothing to change", computeType);
                return;
            }
            if (await SelfService.TryAsync("Compute type change to " + computeType,
                    () => _computeTypeService.ChangeComputeTypeAsync(_sessionManager.CurrentSession, computeType), ShowError))
            {
                // The flag is set before the disconnect starts, so it is already in place while
                // the disconnect runs.
                _inSessionInteractor.WorkspaceChangeRequested = true;
                Output?.CloseDialog();
                _disconnect.DisconnectWorkspace();
            }
        }

        /// <summary>
        /// An unmatched string comes back unchanged: with no option whose text is "x",
        /// GetShortComputeType("x") returns "x".
        /// </summary>
        public string GetShortComputeType(string computeType) =>
            _options.FirstOrDefault(option => option.ToString() == computeType)?.Display ?? computeType;

        public string GetComputeTypeDescription(string computeType) =>
            _options.FirstOrDefault(option => option.ToString() == computeType)?.Description ?? string.Empty;

        private void ShowError(string message) => Output?.ShowErrorWithoutRetry(message);
    }
}
