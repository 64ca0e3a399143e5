/*
 * Adds two success states to the shared workspace status view model; each sets a localized title,
 * clears the message and switches to the success icon.
 */
using WorkSpacesClient.Common.Services.Localization;
using WorkSpacesClient.Common.UseCases.DisplayWorkspaceStatusUseCase;
using WorkSpacesClient.Windows.UseCases.BaseWorkspaceStatusUseCase;

namespace WorkSpacesClient.Windows.UseCases.DisplayWorkspaceStatusUseCase
{
    public class DisplayWorkspaceStatusViewModel : BaseWorkspaceStatusViewModel<IDisplayWorkspaceStatusPresenterInput>, IDisplayWorkspaceStatusPresenterOutput
    {
        public void ShowRebuildSuccess()
        {
            Title = LocalizedStrings.REBUILD_SUCCEEDED;
            // Message is cleared so that text from an earlier status does not remain under the new
            // title.
            Message = "";
            SetStatusIcon(SUCCESS_ICON_NAME);
        }

        public void ShowChangeComputeTypeSuccess()
        {
            Title = LocalizedStrings.UPDATE_SUCCEEDED;
            Message = "";
            SetStatusIcon(SUCCESS_ICON_NAME);
        }
    }
}
