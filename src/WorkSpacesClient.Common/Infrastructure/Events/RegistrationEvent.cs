/*
 * Implements the registration events by raising each event directly from its Publish method, so
 * publishers and listeners share one instance of this class.
 */
namespace WorkSpacesClient.Common.Infrastructure.Events
{
    /// <summary>Tells its listeners when the current registration or the saved registrations change.</summary>
    public class RegistrationEvent : IRegistrationEvent
    {
        public event EventHandler<CurrentRegistrationChangedEventArgs> CurrentRegistrationChangeHandler;
        public event EventHandler<RegistrationListChangedEventArgs> RegistrationListChangeHandler;

        public void PublishCurrentRegistrationChanged(RegistrationEventItem currentRegistration)
        {
            // Handlers run synchronously on the publisher's thread; with no subscribers the
            // null-conditional call skips the raise and nothing happens.
            CurrentRegistrationChangeHandler?.Invoke(this,
                new CurrentRegistrationChangedEventArgs { UpdatedCurrentRegistration = currentRegistration });
        }

        public void PublishRegistrationListChanged(List<RegistrationEventItem> registrations)
        {
            // The args hold the same list instance the caller passed, not a copy.
            RegistrationListChangeHandler?.Invoke(this,
                new RegistrationListChangedEventArgs { UpdatedCurrentRegList = registrations });
        }
    }
}
