using WorkSpacesClient.Common.Entity;
using WorkSpacesClient.Common.Infrastructure;

namespace WorkSpacesClient.Common.UseCases.DesktopUpdateUseCase
{
    /// <summary>Points the update worker at the appcast of the current registration's region.</summary>
    public class DesktopUpdateInteractor : IDesktopUpdateInteractor
    {
        private readonly IDevice _device;
        private readonly IDesktopUpdateGateway _gateway;

        public DesktopUpdateInteractor(IDevice device, IDesktopUpdateGateway gateway)
        {
            _device = device;
            _gateway = gateway;
        }

        public void RefreshUpdateFeed(Region region)
        {
            throw new NotImplementedException();
        }
    }
}
