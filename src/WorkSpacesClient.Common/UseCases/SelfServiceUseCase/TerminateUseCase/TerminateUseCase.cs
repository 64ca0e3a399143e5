using WorkSpacesClient.Common.Infrastructure;

namespace WorkSpacesClient.Common.UseCases.SelfServiceUseCase.TerminateUseCase
{
    /// <summary>Ends the current pools session.</summary>
    public class TerminateUseCase : PresenterBase<ITerminateUseCaseOutput>, ITerminateUseCaseInput
    {
        public void Terminate()
        {
            throw new NotImplementedException();
        }
    }
}
