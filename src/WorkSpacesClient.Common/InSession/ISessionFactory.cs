using WorkSpacesClient.Common.Entity;

namespace WorkSpacesClient.Common.InSession
{
    /// <summary>Builds a streaming session (protocol adapter, input handlers, session windows) for a prepared resource.</summary>
    public interface ISessionFactory
    {
        void ConstructHighlanderSession(PreparedHighlanderResource resource);

        void ConstructHighlanderSession(HighlanderResourceSummary resource);

        void ConstructHighlanderSession();

        void ConstructHighlanderSessionForAutoReconnect(PreparedHighlanderResource resource);

        void ConstructPcoipSession(PreparedResource resource);

        void ConstructDcvSession(PreparedDcvResource dcvResource);
    }
}
