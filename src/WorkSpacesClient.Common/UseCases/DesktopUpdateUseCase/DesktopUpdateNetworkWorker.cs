namespace WorkSpacesClient.Common.UseCases.DesktopUpdateUseCase
{
    public class DesktopUpdateNetworkWorker : IDesktopUpdateNetworkWorker
    {
    }
}
