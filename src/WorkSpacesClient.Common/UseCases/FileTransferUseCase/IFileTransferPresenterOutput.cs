/*
 * The file transfer dialog's view, which receives the protocol adapter it works with.
 */
using WorkSpacesClient.Common.Infrastructure;
using WorkSpacesClient.Common.Protocol.ProtocolAdapter;

namespace WorkSpacesClient.Common.UseCases.FileTransferUseCase
{
    public interface IFileTransferPresenterOutput : IPresenterOutputBase
    {
        void Initialize(IProtocolAdapter adapter);
    }
}
