using WorkSpacesClient.Common.Infrastructure;

namespace WorkSpacesClient.Common.UseCases.AutoLogUploadUseCase
{
    /// <summary>
    /// The auto log upload presenter pushes everything to its view in one call: toggle state, help
    /// link and device id.
    /// </summary>
    public interface IAutoLogUploadPresenterOutput : IPresenterOutputBase
    {
        void SetAutoLogUploadProperties(bool isAutoLogUploadEnabled, string autoLogUploadHelpUrl, string deviceId);
    }
}
