namespace WorkSpacesClient.Common.UseCases.SettingUseCase
{
    /// <summary>What the running session allows the user to do from the client.</summary>
    public enum InSessionPermission
    {
        FileTransfer
    }
}
