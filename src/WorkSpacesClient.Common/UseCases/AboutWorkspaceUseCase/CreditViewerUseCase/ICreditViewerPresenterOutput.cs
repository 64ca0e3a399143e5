/*
 * View side of the credits page; InitializeAsync completes before LoadCreditPage is called.
 */
using WorkSpacesClient.Common.Infrastructure;

namespace WorkSpacesClient.Common.UseCases.AboutWorkspaceUseCase.CreditViewerUseCase
{
    public interface ICreditViewerPresenterOutput : IPresenterOutputBase
    {
        Task InitializeAsync();
        void LoadCreditPage(string creditUrl);
    }
}
