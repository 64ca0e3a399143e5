using WorkSpacesClient.Common.Infrastructure.Localization;
using WorkSpacesClient.Common.UseCases.BaseTransitionPageUseCase;
using WorkSpacesClient.Common.UseCases.BeginAuthenticatorUseCase;
using WorkSpacesClient.Windows.UI;
using WorkSpacesClient.Windows.UseCases.BaseTransitionPageUseCase;

namespace WorkSpacesClient.Windows.UseCases.BeginAuthenticatorUseCase
{
    /// <summary>
    /// All the View Model logic for the BeginAuthenticatorCase. This uses a sub view model (BaseTransitionPageUseCase) for common logic.
    /// </summary>
    public class BeginAuthenticatorViewModel : BaseTransitionPageViewModel<IBeginAuthenticatorPresenterInput>, IBeginAuthenticatorPresenterOutput
    {
        /// <summary>
        /// Nothing to set up: Title and IsStatusIconSpinning are inherited, and this type only
        /// fixes the presenter interfaces.
        /// </summary>
        public BeginAuthenticatorViewModel()
        {
        }
    }
}
