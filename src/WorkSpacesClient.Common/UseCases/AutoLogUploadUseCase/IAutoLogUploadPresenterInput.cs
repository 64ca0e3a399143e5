/*
 * Lets the view pass on whether the user turned automatic log upload on or off.
 */
using WorkSpacesClient.Common.Infrastructure;

namespace WorkSpacesClient.Common.UseCases.AutoLogUploadUseCase
{
    public interface IAutoLogUploadPresenterInput : IPresenterInputBase
    {
        void SetAutoLogUpload(bool isAutoLogUploadEnabled);
    }
}
