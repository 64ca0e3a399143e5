/*
 * Input side of the credit viewer presenter; it adds nothing to its base interface.
 */
using WorkSpacesClient.Common.Infrastructure;

namespace WorkSpacesClient.Common.UseCases.AboutWorkspaceUseCase.CreditViewerUseCase
{
    public interface ICreditViewerPresenterInput : IPresenterInputBase
    {
    }
}
