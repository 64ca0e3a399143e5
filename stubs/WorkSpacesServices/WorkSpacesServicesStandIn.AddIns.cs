// Stand-in for the broker's session data on add-ins: the add-ins configured for the signed-in user's workspace.
using Newtonsoft.Json;
using WorkSpacesClient.Common.Entity;
using WorkSpacesClient.Common.Infrastructure.ExceptionHandler;
using WorkSpacesClient.Common.UseCases.AddInsUseCase.Data;
using WorkSpacesClient.Common.UseCases.CommonGateways.WsBroker;

namespace WorkSpacesServices
{
    public partial class WorkSpacesServicesStandIn : IWsBrokerAddInsGateway
    {
        public Task<List<AddInInfo>> GetAddInsAsync(Session session)
        {
            lock (_lock)
            {
                var workspace = OwnWorkspace(session, FindWorkspace(session)?.WorkspaceId, ErrorCode.WorkspaceNotFound);
                return Task.FromResult(JsonConvert.DeserializeObject<List<AddInInfo>>(JsonConvert.SerializeObject(workspace.AddIns)));
            }
        }
    }
}
