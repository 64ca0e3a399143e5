/*
 * Reauthentication presenter input: the base transition-page input with nothing added.
 */
using WorkSpacesClient.Common.UseCases.BaseTransitionPageUseCase;

namespace WorkSpacesClient.Common.UseCases.Authenticate.Reauthenticate
{
    public interface IReauthenticatePresenterInput : IBaseTransitionPresenterInput
    {
    }
}
