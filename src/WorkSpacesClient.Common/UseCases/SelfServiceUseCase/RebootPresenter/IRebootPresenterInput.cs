/*
 * Declares the single call that asks for a reboot.
 */
using WorkSpacesClient.Common.Infrastructure;

namespace WorkSpacesClient.Common.UseCases.SelfServiceUseCase.RebootPresenter
{
    public interface IRebootPresenterInput : IPresenterInputBase
    {
        void Reboot();
    }
}
