/*
 * Input contract of the error dialog presenter, adding no members to its base.
 */
using WorkSpacesClient.Common.Infrastructure;

namespace WorkSpacesClient.Common.UseCases.ErrorDialogUseCase
{
    public interface IErrorDialogPresenterInput : IPresenterInputBase
    {
    }
}
