/*
 * The view's way to report the user's new hardware acceleration choice for saving.
 */
using WorkSpacesClient.Common.Infrastructure;

namespace WorkSpacesClient.Common.UseCases.HardwareAccelerationUseCase
{
    public interface IHardwareAccelerationPresenterInput : IPresenterInputBase
    {
        void SetData(bool isHwAccEnabled);
    }
}
