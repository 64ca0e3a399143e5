/*
 * Stages of a file transfer notification, from initializing and waiting through progress to an
 * outcome.
 */
namespace WorkSpacesClient.Windows.UseCases.FileTransferUseCase
{
    public enum FileTransferNotificationStatus
    {
        Initializing,
        Waiting,
        Success,
        Error,
        CanceledByUser,
        InProgress,
        Completed
    }
}
