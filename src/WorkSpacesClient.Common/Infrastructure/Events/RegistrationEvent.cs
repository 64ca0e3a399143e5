namespace WorkSpacesClient.Common.Infrastructure.Events
{
    /// <summary>Tells its listeners when the current registration or the saved registrations change.</summary>
    public class RegistrationEvent : IRegistrationEvent
    {
        public event EventHandler<CurrentRegistrationChangedEventArgs> CurrentRegistrationChangeHandler;
        public event EventHandler<RegistrationListChangedEventArgs> RegistrationListChangeHandler;
    }
}
