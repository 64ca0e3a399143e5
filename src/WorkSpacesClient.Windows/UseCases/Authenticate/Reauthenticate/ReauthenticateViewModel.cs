/*
 * Ties the reauthentication presenter to the shared transition-page base view model, adding no
 * members of its own.
 */
using WorkSpacesClient.Common.UseCases.Authenticate.Reauthenticate;
using WorkSpacesClient.Windows.UseCases.BaseTransitionPageUseCase;

namespace WorkSpacesClient.Windows.UseCases.Authenticate.Reauthenticate;

public class ReauthenticateViewModel : BaseTransitionPageViewModel<IReauthenticatePresenterInput>, IReauthenticatePresenterOutput
{
}
