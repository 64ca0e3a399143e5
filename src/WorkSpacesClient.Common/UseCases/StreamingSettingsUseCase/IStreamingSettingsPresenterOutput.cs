/*
 * Lets the presenter push the saved high-DPI streaming choice to the view.
 */
using WorkSpacesClient.Common.Infrastructure;

namespace WorkSpacesClient.Common.UseCases.StreamingSettingsUseCase
{
    public interface IStreamingSettingsPresenterOutput : IPresenterOutputBase
    {
        void SetData(bool isHighDpiStreamingMode);
    }
}
