/*
 * Handles the main window's manage-registrations command by sending the user to the registration
 * use case through the router.
 */
using WorkSpacesClient.Common.Infrastructure;

namespace WorkSpacesClient.Common.UseCases.ShellUseCase
{
    /// <summary>The main window's own commands.</summary>
    public class ShellPresenter : PresenterBase<IShellPresenterOutput>, IShellPresenterInput
    {
        private readonly IShellRouter _router;

        public ShellPresenter(IShellRouter router)
        {
            _router = router;
        }

        public void NavigateToManageRegistrations()
        {
            _router.NavigateToRegisterUseCase();
        }
    }
}
