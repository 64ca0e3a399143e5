/*
 * Awaits the view's initialisation, then asks it to load the credits page; the await resumes on
 * the captured context, and the load call runs there.
 */
using WorkSpacesClient.Common.Infrastructure;

namespace WorkSpacesClient.Common.UseCases.AboutWorkspaceUseCase.CreditViewerUseCase
{
    /// <summary>Shows the embedded browser's credits page.</summary>
    public class CreditViewerPresenter : PresenterBase<ICreditViewerPresenterOutput>, ICreditViewerPresenterInput
    {
        public const string CreditUrl = "edge://credits";

        public override async Task BeginUseCase()
        {
            await Output.InitializeAsync().ConfigureAwait(true);
            Output?.LoadCreditPage(CreditUrl);
        }
    }
}
