namespace WorkSpacesClient.Common.Infrastructure.Errors
{
    /// <summary>Handles the errors a use case cannot recover from.</summary>
    public interface IErrorHandler
    {
    }
}
