/*
 * Declares one parameterless notification method for implementers to act on.
 */
namespace WorkSpacesClient.Windows.InSession
{
    public interface IUsbNotificator
    {
        void NotifyChanges();
    }
}
