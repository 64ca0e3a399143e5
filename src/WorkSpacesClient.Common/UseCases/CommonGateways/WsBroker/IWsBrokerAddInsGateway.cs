using WorkSpacesClient.Common.Entity;
using WorkSpacesClient.Common.UseCases.AddInsUseCase.Data;

namespace WorkSpacesClient.Common.UseCases.CommonGateways.WsBroker
{
    /// <summary>The add-ins the broker offers with the session user's workspace.</summary>
    public interface IWsBrokerAddInsGateway
    {
        Task<List<AddInInfo>> GetAddInsAsync(Session session);
    }
}
