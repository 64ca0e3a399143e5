/*
 * The commands the main window sends to its presenter.
 */
using WorkSpacesClient.Common.Infrastructure;

namespace WorkSpacesClient.Common.UseCases.ShellUseCase
{
    public interface IShellPresenterInput : IPresenterInputBase
    {
        void NavigateToManageRegistrations();
    }
}
