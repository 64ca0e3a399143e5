using WorkSpacesClient.Common.UseCases.AddInsUseCase.Browser;
using WorkSpacesClient.Common.UseCases.AddInsUseCase.Data;

namespace WorkSpacesClient.Common.UseCases.AddInsUseCase
{
    /// <summary>Opens, finds and closes the windows add-ins run in (an embedded browser window or an external browser).</summary>
    public interface IAddInsWindowManager
    {
        bool IsOpen(IWindowIdentity winId);
        bool BringToFront(IWindowIdentity winId);
        Task<RunningBrowserInfo> ShowAddInWindow(AddInInfo addIn, bool isAutoLaunch);
        bool CloseAddInWindow(AddInInfo addIn);
    }
}
