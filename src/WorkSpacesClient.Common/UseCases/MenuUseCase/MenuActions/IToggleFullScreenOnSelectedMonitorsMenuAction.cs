/*
 * Contract for the selected-monitors full-screen item, called by MenuPresenter on click.
 */
namespace WorkSpacesClient.Common.UseCases.MenuUseCase.MenuActions
{
    public interface IToggleFullScreenOnSelectedMonitorsMenuAction
    {
        void ToggleFullScreenOnSelectedMonitorsMode();
    }
}
