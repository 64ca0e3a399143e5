/*
 * Menu action contract that switches full-screen mode on or off.
 */
namespace WorkSpacesClient.Common.UseCases.MenuUseCase.MenuActions
{
    public interface IToggleFullScreenMenuAction
    {
        void ToggleFullScreenMode();
    }
}
