using WorkSpacesClient.Common.Infrastructure;

namespace WorkSpacesClient.Common.UseCases.HighlanderHomerunUseCase
{
    /// <summary>Homerun: launches a WSP or DCV session described directly, without the sign-in pages.</summary>
    public class HighlanderHomerunPresenter : PresenterBase<IHighlanderHomerunPresenterOutput>, IHighlanderHomerunPresenterInput
    {
        private readonly IHighlanderHomerunRouter _router;

        public HighlanderHomerunPresenter(IHighlanderHomerunRouter router)
        {
            _router = router;
        }

        public override Task BeginUseCase()
        {
            throw new NotImplementedException();
        }
    }
}
