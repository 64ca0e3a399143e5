/*
 * Empty marker interface; PresenterBase<T> requires its output type to implement it.
 */
namespace WorkSpacesClient.Common.Infrastructure
{
    public interface IPresenterOutputBase
    {
    }
}
