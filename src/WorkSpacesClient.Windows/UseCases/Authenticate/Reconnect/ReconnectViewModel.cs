/*
 * Ties the reconnect presenter to the shared transition-page base view model, adding nothing.
 */
using WorkSpacesClient.Windows.UseCases.BaseTransitionPageUseCase;
using WorkSpacesClient.Common.UseCases.Authenticate.Reconnect;

namespace WorkSpacesClient.Windows.UseCases.Authenticate.Reconnect;

public class ReconnectViewModel : BaseTransitionPageViewModel<IReconnectPresenterInput>, IReconnectPresenterOutput
{
}
