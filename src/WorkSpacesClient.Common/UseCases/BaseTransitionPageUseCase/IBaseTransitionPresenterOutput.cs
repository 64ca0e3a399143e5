using WorkSpacesClient.Common.Infrastructure;

namespace WorkSpacesClient.Common.UseCases.BaseTransitionPageUseCase
{
    /// <summary>A page that shows a title and a spinner while the client works.</summary>
    public interface IBaseTransitionPresenterOutput : IPresenterOutputBase
    {
        /// <summary>
        /// The text the page shows alongside its spinner.
        /// </summary>
        void SetTitle(string title);
    }
}
