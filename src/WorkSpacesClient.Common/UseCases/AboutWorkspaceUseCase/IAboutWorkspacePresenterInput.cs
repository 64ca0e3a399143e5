/*
 * About-workspace presenter input, adding nothing to its base interface.
 */
using WorkSpacesClient.Common.Infrastructure;

namespace WorkSpacesClient.Common.UseCases.AboutWorkspaceUseCase
{
    public interface IAboutWorkspacePresenterInput : IPresenterInputBase
    {
    }
}
