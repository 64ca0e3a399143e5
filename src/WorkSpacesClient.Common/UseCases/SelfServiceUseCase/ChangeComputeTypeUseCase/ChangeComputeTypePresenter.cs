using WorkSpacesClient.Common.Infrastructure;

namespace WorkSpacesClient.Common.UseCases.SelfServiceUseCase.ChangeComputeTypeUseCase
{
    /// <summary>Lists the compute types the current workspace can move to and requests the one chosen.</summary>
    public class ChangeComputeTypePresenter : PresenterBase<IChangeComputeTypePresenterOutput>, IChangeComputeTypePresenterInput
    {
        public override Task BeginUseCase()
        {
            throw new NotImplementedException();
        }

        public void ChangeComputeType(string computeType)
        {
            throw new NotImplementedException();
        }

        public string GetShortComputeType(string computeType)
        {
            throw new NotImplementedException();
        }

        public string GetComputeTypeDescription(string computeType)
        {
            throw new NotImplementedException();
        }
    }
}
