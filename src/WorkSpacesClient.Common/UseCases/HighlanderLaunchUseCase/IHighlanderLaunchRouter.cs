namespace WorkSpacesClient.Common.UseCases.HighlanderLaunchUseCase
{
    /// <summary>Starts the WSP session a launch request describes.</summary>
    public interface IHighlanderLaunchRouter
    {
    }
}
