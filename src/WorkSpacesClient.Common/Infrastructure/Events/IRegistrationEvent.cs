/*
 * Contract for announcing two kinds of registration change, the single current registration or the
 * whole saved list, through two events whose args carry the new data; each item holds a
 * registration code, region code and org name as plain strings.
 */
namespace WorkSpacesClient.Common.Infrastructure.Events
{
    public interface IRegistrationEvent
    {
        event EventHandler<CurrentRegistrationChangedEventArgs> CurrentRegistrationChangeHandler;
        event EventHandler<RegistrationListChangedEventArgs> RegistrationListChangeHandler;

        /// <summary>
        /// Raises CurrentRegistrationChangeHandler with the given item.
        /// </summary>
        void PublishCurrentRegistrationChanged(RegistrationEventItem currentRegistration);

        /// <summary>
        /// Raises RegistrationListChangeHandler with the whole list.
        /// </summary>
        void PublishRegistrationListChanged(List<RegistrationEventItem> registrations);
    }

    public class RegistrationEventItem
    {
        public string RegistrationCode { get; set; }
        public string RegionCode { get; set; }
        public string OrgName { get; set; }
    }

    public class CurrentRegistrationChangedEventArgs : EventArgs
    {
        public RegistrationEventItem UpdatedCurrentRegistration { get; set; }
    }

    public class RegistrationListChangedEventArgs : EventArgs
    {
        public List<RegistrationEventItem> UpdatedCurrentRegList { get; set; }
    }
}
