/*
 * Ties the device-authentication presenter to the shared transition-page base view model, adding
 * no members of its own.
 */
using WorkSpacesClient.Common.UseCases.Authenticate.DeviceAuthentication;
using WorkSpacesClient.Windows.UseCases.BaseTransitionPageUseCase;

namespace WorkSpacesClient.Windows.UseCases.Authenticate.DeviceAuthentication;

public class DeviceAuthenticationViewModel : BaseTransitionPageViewModel<IDeviceAuthenticationPresenterInput>,
    IDeviceAuthenticationPresenterOutput
{
}
