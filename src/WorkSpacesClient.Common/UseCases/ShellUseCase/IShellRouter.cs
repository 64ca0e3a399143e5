/*
 * Declares the single navigation to the registration use case.
 */
namespace WorkSpacesClient.Common.UseCases.ShellUseCase
{
    public interface IShellRouter
    {
        void NavigateToRegisterUseCase();
    }
}
