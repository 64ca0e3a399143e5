/*
 * About-workspace presenter output; SetData hands the view the content to show.
 */
using WorkSpacesClient.Common.Infrastructure;

namespace WorkSpacesClient.Common.UseCases.AboutWorkspaceUseCase
{
    public interface IAboutWorkspacePresenterOutput : IPresenterOutputBase
    {
        void SetData(AboutWorkspaceContentDto dto);
    }
}
