namespace WorkSpacesClient.Common.UseCases.MenuUseCase
{
    /// <summary>Keeps the menu tree and the visibility and enabled state of its items.</summary>
    public class MenuInteractor
    {
        public void UpdateMenuVisibility(MenuIdentifier menuId, bool isVisible)
        {
            throw new NotImplementedException();
        }
    }
}
