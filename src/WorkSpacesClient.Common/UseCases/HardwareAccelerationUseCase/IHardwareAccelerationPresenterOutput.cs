/*
 * The hardware acceleration view, given the current setting and the help page URL to show.
 */
using WorkSpacesClient.Common.Infrastructure;

namespace WorkSpacesClient.Common.UseCases.HardwareAccelerationUseCase
{
    public interface IHardwareAccelerationPresenterOutput : IPresenterOutputBase
    {
        void SetData(bool isHwAccEnabled, string hwAccHelpUrl);
    }
}
