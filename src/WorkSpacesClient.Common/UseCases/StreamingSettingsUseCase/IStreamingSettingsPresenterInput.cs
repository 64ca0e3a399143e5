/*
 * Lets the view report the user's high-DPI streaming choice back to the presenter.
 */
using WorkSpacesClient.Common.Infrastructure;

namespace WorkSpacesClient.Common.UseCases.StreamingSettingsUseCase
{
    public interface IStreamingSettingsPresenterInput : IPresenterInputBase
    {
        void SetData(bool isHighDpiStreamingMode);
    }
}
