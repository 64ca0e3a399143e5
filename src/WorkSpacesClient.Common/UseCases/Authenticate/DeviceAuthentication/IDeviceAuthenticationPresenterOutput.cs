/*
 * Device-authentication presenter output: the base transition-page output with nothing added.
 */
using WorkSpacesClient.Common.UseCases.BaseTransitionPageUseCase;

namespace WorkSpacesClient.Common.UseCases.Authenticate.DeviceAuthentication
{
    public interface IDeviceAuthenticationPresenterOutput : IBaseTransitionPresenterOutput
    {
    }
}
