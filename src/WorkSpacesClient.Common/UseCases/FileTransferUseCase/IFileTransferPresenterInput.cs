/*
 * File transfer presenter input contract; FileTransferPresenter implements it and adds no members.
 */
using WorkSpacesClient.Common.Infrastructure;

namespace WorkSpacesClient.Common.UseCases.FileTransferUseCase
{
    public interface IFileTransferPresenterInput : IPresenterInputBase
    {
    }
}
