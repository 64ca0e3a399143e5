/*
 * Adds nothing to the base transition output; it only gives this page its own output type.
 */
using WorkSpacesClient.Common.UseCases.BaseTransitionPageUseCase;

namespace WorkSpacesClient.Common.UseCases.BeginAuthenticatorUseCase
{
    public interface IBeginAuthenticatorPresenterOutput : IBaseTransitionPresenterOutput
    {
    }
}
