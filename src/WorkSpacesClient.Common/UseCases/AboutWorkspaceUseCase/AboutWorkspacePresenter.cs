using WorkSpacesClient.Common.Infrastructure;

namespace WorkSpacesClient.Common.UseCases.AboutWorkspaceUseCase
{
    /// <summary>Shows the client's version, owner, download link and terms.</summary>
    public class AboutWorkspacePresenter : PresenterBase<IAboutWorkspacePresenterOutput>, IAboutWorkspacePresenterInput
    {
        private readonly IDevice _device;
        private readonly ISessionManager _sessionManager;

        public AboutWorkspacePresenter(IDevice device, ISessionManager sessionManager)
        {
            _device = device;
            _sessionManager = sessionManager;
        }

        public override Task BeginUseCase()
        {
            throw new NotImplementedException();
        }
    }
}
