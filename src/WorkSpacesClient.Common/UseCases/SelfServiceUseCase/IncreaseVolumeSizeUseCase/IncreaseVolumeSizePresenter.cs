using WorkSpacesClient.Common.Infrastructure;

namespace WorkSpacesClient.Common.UseCases.SelfServiceUseCase.IncreaseVolumeSizeUseCase
{
    /// <summary>Shows the current disk sizes of the workspace and increases the next one that can grow.</summary>
    public class IncreaseVolumeSizePresenter : PresenterBase<IIncreaseVolumeSizePresenterOutput>, IIncreaseVolumeSizePresenterInput
    {
        public enum DriveToIncrease
        {
            C,
            D
        }

        private readonly IIncreaseVolumeSizeRouter _router;

        public IncreaseVolumeSizePresenter(IIncreaseVolumeSizeRouter router)
        {
            _router = router;
        }

        public override Task BeginUseCase()
        {
            throw new NotImplementedException();
        }

        public void IncreaseVolumeSize()
        {
            throw new NotImplementedException();
        }
    }
}
