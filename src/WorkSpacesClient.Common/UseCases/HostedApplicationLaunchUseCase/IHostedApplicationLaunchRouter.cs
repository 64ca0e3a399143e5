namespace WorkSpacesClient.Common.UseCases.HostedApplicationLaunchUseCase
{
    /// <summary>Starts the session of an application hosted on a workspace.</summary>
    public interface IHostedApplicationLaunchRouter
    {
    }
}
