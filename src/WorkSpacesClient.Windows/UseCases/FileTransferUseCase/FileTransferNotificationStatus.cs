namespace WorkSpacesClient.Windows.UseCases.FileTransferUseCase
{
    public enum FileTransferNotificationStatus
    {
        Waiting,
        Success,
        Error,
        CanceledByUser,
        InProgress
    }
}
