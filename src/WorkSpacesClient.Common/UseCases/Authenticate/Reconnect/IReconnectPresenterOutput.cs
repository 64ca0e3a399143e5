/*
 * Makes the reconnect page a plain transition page that adds no outputs of its own.
 */
using WorkSpacesClient.Common.UseCases.BaseTransitionPageUseCase;

namespace WorkSpacesClient.Common.UseCases.Authenticate.Reconnect
{
    public interface IReconnectPresenterOutput : IBaseTransitionPresenterOutput
    {
    }
}
