/*
 * Declares an input contract with no members beyond its base interface.
 */
using WorkSpacesClient.Common.Infrastructure;

namespace WorkSpacesClient.Common.UseCases.SelfServiceUseCase.WorkspaceInfoUseCase
{
    public interface IWorkspaceInfoPresenterInput : IPresenterInputBase
    {
    }
}
