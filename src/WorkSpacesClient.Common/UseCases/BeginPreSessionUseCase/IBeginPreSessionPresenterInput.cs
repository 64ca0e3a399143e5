/*
 * Makes the begin-pre-session page a transition page with no inputs of its own.
 */
using WorkSpacesClient.Common.UseCases.BaseTransitionPageUseCase;

namespace WorkSpacesClient.Common.UseCases.BeginPreSessionUseCase
{
    public interface IBeginPreSessionPresenterInput : IBaseTransitionPresenterInput
    {
    }
}
