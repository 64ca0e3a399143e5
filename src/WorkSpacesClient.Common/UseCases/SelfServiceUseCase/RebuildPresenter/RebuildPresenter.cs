using WorkSpacesClient.Common.Infrastructure;

namespace WorkSpacesClient.Common.UseCases.SelfServiceUseCase.RebuildPresenter
{
    /// <summary>Rebuilds the current workspace.</summary>
    public class RebuildPresenter : PresenterBase<IRebuildPresenterOutput>, IRebuildPresenterInput
    {
        public void Rebuild()
        {
            throw new NotImplementedException();
        }
    }
}
