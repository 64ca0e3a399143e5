/*
 * Declares an output contract with no members beyond its base interface.
 */
using WorkSpacesClient.Common.Infrastructure;

namespace WorkSpacesClient.Common.UseCases.SelfServiceUseCase.IncreaseVolumeSizeUseCase
{
    public interface IConfirmationPagePresenterOutput : IPresenterOutputBase
    {
    }
}
