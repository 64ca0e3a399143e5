using WorkSpacesClient.Common.Infrastructure;
using WorkSpacesClient.Common.Protocol;

namespace WorkSpacesClient.Common.UseCases.FileTransferUseCase
{
    /// <summary>Hands the current protocol adapter to the file transfer dialog once it is shown.</summary>
    public class FileTransferPresenter : PresenterBase<IFileTransferPresenterOutput>, IFileTransferPresenterInput
    {
        private readonly ProtocolManager _protocolManager;

        public FileTransferPresenter(ProtocolManager protocolManager)
        {
            _protocolManager = protocolManager;
        }

        public override Task BeginUseCase()
        {
            Output?.Initialize(_protocolManager.ProtocolAdapter);
            return Task.CompletedTask;
        }
    }
}
