namespace WorkSpacesClient.Common.UseCases.SelfServiceUseCase.WorkspaceInfoUseCase
{
    /// <summary>How the workspace info dialog colours the workspace state.</summary>
    public enum StatusColor
    {
        Neutral,
        Success,
        Error
    }
}
