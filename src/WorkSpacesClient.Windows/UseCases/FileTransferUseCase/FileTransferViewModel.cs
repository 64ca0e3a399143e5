/*
 * View model for the file-transfer dialog. It supplies the localized title and links the dialog's
 * view to a DCV protocol adapter's file storage and notification manager.
 */
using DcvWpf;
using WorkSpacesClient.Common.Infrastructure;
using WorkSpacesClient.Common.Infrastructure.Diagnostics;
using WorkSpacesClient.Common.Services.Localization;
using WorkSpacesClient.Common.UseCases.FileTransferUseCase;
using WorkSpacesClient.Windows.Infrastructure.Dialog;
using WorkSpacesClient.Windows.InSession.Dcv;
using WorkSpacesClient.Common.Protocol.ProtocolAdapter;

namespace WorkSpacesClient.Windows.UseCases.FileTransferUseCase
{
    internal class FileTransferViewModel : DialogViewModelBase<IFileTransferPresenterInput>, IFileTransferPresenterOutput
    {
        private IFileStorageComponent _fileStorageComponent;
        private FileTransferView _view;

        public FileTransferViewModel()
        { }

        public override string DialogTitle => LocalizedStrings.FILE_TRANSFER_TITLE;

        public void SetView(FileTransferView view)
        {
            _view = view;
        }

        /// <summary>
        /// SetView must be called first because _view is used here. An adapter whose Name is "DCV"
        /// is cast to WindowsDcvProtocolAdapter. Any other adapter, including null, only logs an
        /// error and leaves the storage component and view unset.
        /// </summary>
        public void Initialize(IProtocolAdapter adapter)
        {
            if (adapter?.Name == "DCV")
            {
                _fileStorageComponent = ((WindowsDcvProtocolAdapter)adapter).GetFileStorageComponent();
                _view.Initialize(_fileStorageComponent, ((WindowsDcvProtocolAdapter)adapter).GetNotificationManager());
            }
            else
            {
                Log.Error("File Transfer is not supported for non-DCV protocols.");
            }
        }
    }
}
