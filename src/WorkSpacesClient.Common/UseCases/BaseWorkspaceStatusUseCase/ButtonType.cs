namespace WorkSpacesClient.Common.UseCases.BaseWorkspaceStatusUseCase
{
    /// <summary>The context action button a status page shows.</summary>
    public enum ButtonType
    {
        /// <summary>
        /// None: the status page shows no context action button.
        /// </summary>
        None,
        Refresh
    }
}
