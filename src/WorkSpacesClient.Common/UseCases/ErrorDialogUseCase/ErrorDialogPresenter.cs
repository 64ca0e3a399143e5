/*
 * Passes an error dialog context through to the view unchanged after logging its error code. A
 * null context is still passed on.
 */
using WorkSpacesClient.Common.Infrastructure;
using WorkSpacesClient.Common.Infrastructure.Diagnostics;

namespace WorkSpacesClient.Common.UseCases.ErrorDialogUseCase
{
    public class ErrorDialogPresenter : PresenterBase<IErrorDialogPresenterOutput>, IErrorDialogPresenterInput
    {
        public void SetErrorContext(ErrorDialogContext context)
        {
            Log.Info("Showing error dialog: {0}", context?.ErrorCode);
            Output?.SetErrorContext(context);
        }
    }
}
