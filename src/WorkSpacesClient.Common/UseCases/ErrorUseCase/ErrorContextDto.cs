namespace WorkSpacesClient.Common.UseCases.ErrorUseCase
{
    /// <summary>The failure a use case hands to the error page.</summary>
    public class ErrorContextDto
    {
    }
}
