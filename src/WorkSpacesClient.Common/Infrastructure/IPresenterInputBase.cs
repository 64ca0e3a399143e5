/*
 * Empty marker interface that only gives presenter inputs a common type.
 */
namespace WorkSpacesClient.Common.Infrastructure
{
    public interface IPresenterInputBase
    {
    }
}
