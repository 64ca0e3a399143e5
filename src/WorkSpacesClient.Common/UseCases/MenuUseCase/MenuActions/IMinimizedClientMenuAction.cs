/*
 * Contract for the Minimize item's action, called by MenuPresenter on click.
 */
namespace WorkSpacesClient.Common.UseCases.MenuUseCase.MenuActions
{
    public interface IMinimizedClientMenuAction
    {
        void MinimizedClient();
    }
}
