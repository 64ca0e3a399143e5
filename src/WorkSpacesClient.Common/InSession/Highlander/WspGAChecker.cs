/*
 * An IWspGAChecker with no members, registered once in the container.
 */
namespace WorkSpacesClient.Common.InSession.Highlander
{
    public class WspGAChecker : IWspGAChecker
    {
    }
}
