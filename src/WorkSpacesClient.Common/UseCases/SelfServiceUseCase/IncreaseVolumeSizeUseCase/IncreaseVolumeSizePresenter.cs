/*
 * Reads the workspace details once at begin into a field that both the increase action and the
 * size helper use. The view gets both current sizes, then either the proposed next size or the
 * maximum-size state when no next drive is given. A successful increase opens a confirmation with
 * the old and new sizes and closes the dialog.
 */
using WorkSpacesClient.Common.Infrastructure;
using WorkSpacesClient.Common.UseCases.CommonGateways.WsBroker.PerformResourceAction;

namespace WorkSpacesClient.Common.UseCases.SelfServiceUseCase.IncreaseVolumeSizeUseCase
{
    /// <summary>Shows the current disk sizes of the workspace and increases the next one that can grow.</summary>
    public class IncreaseVolumeSizePresenter : PresenterBase<IIncreaseVolumeSizePresenterOutput>, IIncreaseVolumeSizePresenterInput
    {
        /// <summary>
        /// The names must equal the broker's drive strings: Enum.Parse maps NextVolumeDrive onto
        /// them, and CurrentSize compares against "C".
        /// </summary>
        public enum DriveToIncrease
        {
            C,
            D
        }

        private readonly IIncreaseVolumeSizeRouter _router;
        private readonly ISessionManager _sessionManager;
        private readonly IPerformResourceActionGateway _gateway;
        private WorkspaceDetailsDto _workspace;

        public IncreaseVolumeSizePresenter(IIncreaseVolumeSizeRouter router, ISessionManager sessionManager, IPerformResourceActionGateway gateway)
        {
            _router = router;
            _sessionManager = sessionManager;
            _gateway = gateway;
        }

        public override async Task BeginUseCase()
        {
            if (!await SelfService.TryAsync("Volume size lookup",
                    async () => _workspace = await _gateway.DescribeWorkspaceDetailsAsync(_sessionManager.CurrentSession), ShowError))
            {
                return;
            }
            Output?.SetCurrentVolumeSizes(_workspace.RootVolumeSizeGib.ToString(), _workspace.UserVolumeSizeGib.ToString());
            // A null next drive switches the view to its maximum-size state instead of proposing a
            // new size.
            if (_workspace.NextVolumeDrive == null)
            {
                Output?.SetMaximumUserVolumeSizeUi();
            }
            else
            {
                Output?.SetNewVolumeSize(_workspace.NextVolumeDrive, CurrentSize(), _workspace.NextVolumeSizeGib.ToString());
            }
        }

        public async void IncreaseVolumeSize()
        {
            // The local copy keeps the details as they were at click time; the method returns
            // quietly if the lookup failed or no drive is offered.
            var workspace = _workspace;
            if (workspace?.NextVolumeDrive == null)
            {
                return;
            }
            // The old size is read before the call, so the confirmation shows the size from before
            // the increase.
            var oldSize = CurrentSize();
            if (await SelfService.TryAsync("Volume size increase",
                    () => _gateway.IncreaseVolumeSizeAsync(_sessionManager.CurrentSession, workspace.NextVolumeDrive, workspace.NextVolumeSizeGib), ShowError))
            {
                _router.ShowConfirmationPage(Enum.Parse<DriveToIncrease>(workspace.NextVolumeDrive), oldSize, workspace.NextVolumeSizeGib.ToString());
                Output?.CloseDialog();
            }
        }

        /// <summary>
        /// "C" picks the root volume and any other drive the user volume: with root 80, user 50 and
        /// next drive "D", the result is "50".
        /// </summary>
        private string CurrentSize() =>
            (_workspace.NextVolumeDrive == nameof(DriveToIncrease.C) ? _workspace.RootVolumeSizeGib : _workspace.UserVolumeSizeGib).ToString();

        private void ShowError(string message) => Output?.ShowErrorWithoutRetry(message);
    }
}
