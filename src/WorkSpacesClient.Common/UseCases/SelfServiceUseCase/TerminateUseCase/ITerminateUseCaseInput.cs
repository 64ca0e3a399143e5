/*
 * Declares the single call that asks to terminate, on the presenter input base.
 */
using WorkSpacesClient.Common.Infrastructure;

namespace WorkSpacesClient.Common.UseCases.SelfServiceUseCase.TerminateUseCase
{
    public interface ITerminateUseCaseInput : IPresenterInputBase
    {
        void Terminate();
    }
}
