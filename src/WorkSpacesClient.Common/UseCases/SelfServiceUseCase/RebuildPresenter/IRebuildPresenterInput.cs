/*
 * Declares the single call that asks for a rebuild.
 */
using WorkSpacesClient.Common.Infrastructure;

namespace WorkSpacesClient.Common.UseCases.SelfServiceUseCase.RebuildPresenter
{
    public interface IRebuildPresenterInput : IPresenterInputBase
    {
        void Rebuild();
    }
}
