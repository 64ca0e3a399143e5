using WorkSpacesClient.Common.Infrastructure;

namespace WorkSpacesClient.Common.UseCases.SelfServiceUseCase.RebootPresenter
{
    /// <summary>Reboots the current workspace.</summary>
    public class RebootPresenter : PresenterBase<IRebootPresenterOutput>, IRebootPresenterInput
    {
        public void Reboot()
        {
            throw new NotImplementedException();
        }
    }
}
