namespace WorkSpacesClient.Common.UseCases.AddInsUseCase
{
    /// <summary>Launches and tracks the add-ins of the current workspace.</summary>
    public interface IAddInsManager
    {
    }
}
