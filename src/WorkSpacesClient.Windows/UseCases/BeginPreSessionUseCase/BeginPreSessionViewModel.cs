using WorkSpacesClient.Common.Infrastructure.Localization;
using WorkSpacesClient.Common.UseCases.BaseTransitionPageUseCase;
using WorkSpacesClient.Common.UseCases.BeginPreSessionUseCase;
using WorkSpacesClient.Windows.UI;
using WorkSpacesClient.Windows.UseCases.BaseTransitionPageUseCase;

namespace WorkSpacesClient.Windows.UseCases.BeginPreSessionUseCase
{
    /// <summary>
    /// All the View Model logic for the BeginPreSessionUseCase. This uses a sub view model (BaseTransitionPageUseCase) for common logic.
    /// </summary>
    public class BeginPreSessionViewModel : BaseTransitionPageViewModel<IBeginPreSessionPresenterInput>, IBeginPreSessionPresenterOutput
    {
        /// <summary>
        /// Nothing to set up: Title and IsStatusIconSpinning are inherited, and this type only
        /// fixes the presenter interfaces.
        /// </summary>
        public BeginPreSessionViewModel()
        {
        }
    }
}
