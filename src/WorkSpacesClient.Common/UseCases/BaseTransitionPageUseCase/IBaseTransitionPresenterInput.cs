/*
 * An empty input contract that the transition pages' presenter inputs build on.
 */
using WorkSpacesClient.Common.Infrastructure;

namespace WorkSpacesClient.Common.UseCases.BaseTransitionPageUseCase
{
    public interface IBaseTransitionPresenterInput : IPresenterInputBase
    {
    }
}
