using WorkSpacesClient.Common.Entity;

namespace WorkSpacesClient.Common.UseCases.DesktopUpdateUseCase
{
    public interface IDesktopUpdateInteractor
    {
        void RefreshUpdateFeed(Region region);
    }
}
