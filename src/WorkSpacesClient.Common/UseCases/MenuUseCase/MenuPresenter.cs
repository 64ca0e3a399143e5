using WorkSpacesClient.Common.Infrastructure;

namespace WorkSpacesClient.Common.UseCases.MenuUseCase
{
    public class MenuPresenter : PresenterBase<IMenuPresenterOutput>, IMenuPresenterInput
    {
        private readonly IMenuRouter _menuRouter;
        private readonly MenuInteractor _menuInteractor;

        public MenuPresenter(IMenuRouter menuRouter, MenuInteractor menuInteractor)
        {
            _menuRouter = menuRouter;
            _menuInteractor = menuInteractor;
        }

        public void InitMenuRendering()
        {
            throw new NotImplementedException();
        }

        public void OnMenuItemClick(ActionContext context)
        {
            throw new NotImplementedException();
        }
    }
}
