/*
 * Where the Highlander homerun use case goes next: registration; Highlander or DCV streaming,
 * given either as a prepared resource for its use case or as a resource summary; or the error page
 * with its context.
 */
using WorkSpacesClient.Common.Entity;
using WorkSpacesClient.Common.UseCases.ErrorUseCase;

namespace WorkSpacesClient.Common.UseCases.HighlanderHomerunUseCase
{
    public interface IHighlanderHomerunRouter
    {
        void NavigateToRegisterUseCase();
        void NavigateToHighlanderStreamingUseCase(PreparedHighlanderResource highlanderResource);
        void NavigateToHighlanderStreaming(HighlanderResourceSummary highlanderResourceSummary);
        void NavigateToDcvStreamingUseCase(PreparedDcvResource dcvResource);
        void NavigateToDcvStreaming(DcvResourceSummary dcvResourceSummary);
        void NavigateToErrorUseCase(ErrorContextDto context);
    }
}
