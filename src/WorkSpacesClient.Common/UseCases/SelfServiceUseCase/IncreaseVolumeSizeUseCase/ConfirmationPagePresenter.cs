using WorkSpacesClient.Common.Infrastructure;

namespace WorkSpacesClient.Common.UseCases.SelfServiceUseCase.IncreaseVolumeSizeUseCase
{
    /// <summary>The notice shown once a disk increase has been requested; the router fills its text.</summary>
    public class ConfirmationPagePresenter : PresenterBase<IConfirmationPagePresenterOutput>, IConfirmationPagePresenterInput
    {
    }
}
