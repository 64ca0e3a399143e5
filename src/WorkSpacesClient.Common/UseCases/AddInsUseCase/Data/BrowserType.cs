/*
 * Browser families an add-in runs in; Unknown covers unrecognised names.
 */
namespace WorkSpacesClient.Common.UseCases.AddInsUseCase.Data
{
    public enum BrowserType
    {
        Chrome,
        Firefox,
        MicrosoftEdge,
        Unknown
    }
}
