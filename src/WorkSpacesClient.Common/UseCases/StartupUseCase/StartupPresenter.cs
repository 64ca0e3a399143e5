using WorkSpacesClient.Common.UseCases.UriSchemeUseCase;

namespace WorkSpacesClient.Common.UseCases.StartupUseCase
{
    /// <summary>Chooses the first page: registration, or sign-in with the current registration.</summary>
    public class StartupPresenter
    {
        private readonly IStartupRouter _router;
        private readonly CliGateway _cliGateway;
        private readonly UriSchemeGateway _uriSchemeGateway;

        public StartupPresenter(IStartupRouter router, CliGateway cliGateway, UriSchemeGateway uriSchemeGateway)
        {
            _router = router;
            _cliGateway = cliGateway;
            _uriSchemeGateway = uriSchemeGateway;
        }

        public Task BeginUseCase()
        {
            throw new NotImplementedException();
        }
    }
}
