namespace WorkSpacesClient.Common.UseCases.DesktopUpdateUseCase
{
    /// <summary>Hands the region's appcast URL to the update worker.</summary>
    public class DesktopUpdateGateway : IDesktopUpdateGateway
    {
        private readonly IDesktopUpdateWorker _worker;
        private readonly IDesktopUpdateInfoWorker _infoWorker;

        public DesktopUpdateGateway(IDesktopUpdateWorker worker, IDesktopUpdateInfoWorker infoWorker)
        {
            _worker = worker;
            _infoWorker = infoWorker;
        }

        public void RefreshFeed(string updateUrl, string region)
        {
            throw new NotImplementedException();
        }
    }
}
