/*
 * Maps an endpoint region to the name of its appcast file.
 */
namespace WorkSpacesClient.Common.UseCases.DesktopUpdateUseCase
{
    public interface IDesktopUpdateInfoWorker
    {
        string GetAppcastFileName(string endPointRegion);
    }
}
