namespace WorkSpacesClient.Common.UseCases.MenuUseCase
{
    public enum MenuIdentifier
    {
        FullScreenNotOnSelectedMonitors
    }
}
