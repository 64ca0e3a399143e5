/*
 * Declares the single call that asks for a volume size increase.
 */
using WorkSpacesClient.Common.Infrastructure;

namespace WorkSpacesClient.Common.UseCases.SelfServiceUseCase.IncreaseVolumeSizeUseCase
{
    public interface IIncreaseVolumeSizePresenterInput : IPresenterInputBase
    {
        void IncreaseVolumeSize();
    }
}
