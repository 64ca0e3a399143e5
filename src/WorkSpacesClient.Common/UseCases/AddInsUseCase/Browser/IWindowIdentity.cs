namespace WorkSpacesClient.Common.UseCases.AddInsUseCase.Browser
{
    /// <summary>Identifies a window an add-in runs in; the platform decides what it holds.</summary>
    public interface IWindowIdentity
    {
    }
}
