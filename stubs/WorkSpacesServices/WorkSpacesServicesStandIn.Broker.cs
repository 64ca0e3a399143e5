// Stand-in for the broker's workspace calls: describe, start, allocate and PCoIP session provisioning.
// A transition (STARTING, REBOOTING, ...) ends after a number of describes; an allocation opens a new streaming
// session on the workspace, which provisioning checks; a sign-in is valid while the broker knows its auth code.
using WorkSpacesClient.Common.Entity;
using WorkSpacesClient.Common.InSession.Plugins.Display;
using WorkSpacesClient.Common.Infrastructure.ExceptionHandler;
using WorkSpacesClient.Common.UseCases.CommonGateways;
using WorkSpacesClient.Common.UseCases.CommonGateways.WsBroker;
using WorkSpacesClient.Common.UseCases.CommonGateways.WsBroker.PerformResourceAction;
using WorkSpacesClient.Common.Utils;

namespace WorkSpacesServices
{
    public partial class WorkSpacesServicesStandIn : IWsBrokerResourceGateway
    {
        /// <summary>How many describes a transition takes before the workspace reaches its target state.</summary>
        public const int TransitionPolls = 2;

        public Task<WorkspaceResourceDto> DescribeResourceAsync(Session session)
        {
            lock (_lock)
            {
                var workspace = FindWorkspace(session);
                if (workspace == null)
                {
                    return Task.FromResult<WorkspaceResourceDto>(null);
                }
                // The state moves on only as describes count down. With TransitionPolls at 2, the
                // first describe after a start still reports STARTING and the second reports
                // AVAILABLE. The WorkSpaces service instead moves a workspace on with time,
                // however often it is described.
                if (workspace.TargetState != null && --workspace.PollsUntilTarget <= 0)
                {
                    workspace.State = workspace.TargetState;
                    workspace.TargetState = null;
                }
                return Task.FromResult(new WorkspaceResourceDto
                {
                    ResourceId = workspace.WorkspaceId, State = Enum.Parse<WorkspaceState>(workspace.State),
                    ResourceType = workspace.ResourceType, SelfServicePermissions = workspace.SelfServicePermissions
                });
            }
        }

        public Task StartResourceAsync(Session session, string resourceId)
        {
            lock (_lock)
            {
                var workspace = OwnWorkspace(session, resourceId, ErrorCode.WorkspaceStartFailed);
                if (workspace.State != nameof(WorkspaceState.STOPPED))
                {
                    throw new WorkspacesClientException(ErrorCode.WorkspaceStartFailed, $"{resourceId} is {workspace.State}");
                }
                BeginTransition(workspace, WorkspaceState.STARTING, WorkspaceState.AVAILABLE);
                return Task.CompletedTask;
            }
        }

        public Task<BrokerAllocateResourceResponseDto> AllocateResourceAsync(Session session, string resourceId)
        {
            lock (_lock)
            {
                var workspace = OwnWorkspace(session, resourceId, ErrorCode.WorkspaceAllocationFailed);
                if (workspace.State != nameof(WorkspaceState.AVAILABLE))
                {
                    throw new WorkspacesClientException(ErrorCode.WorkspaceAllocationFailed, $"{resourceId} is {workspace.State}");
                }
                workspace.SessionId = Guid.NewGuid().ToString();
                workspace.SessionToken = Guid.NewGuid().ToString("N");
                var response = new BrokerAllocateResourceResponseDto { ResourceId = workspace.WorkspaceId };
                switch (workspace.Protocol?.ToUpperInvariant())
                {
                    case "PCOIP":
                        response.PcoipResource = new PcoipAllocatedResource
                        {
                            ResourceId = workspace.WorkspaceId, SessionId = workspace.SessionId, AuthToken = workspace.SessionToken
                        };
                        break;
                    case "DCV":
                        response.DcvResource = new PreparedDcvResource
                        {
                            SessionId = workspace.SessionId,
                            AuthBlob = workspace.SessionToken,
                            ResourceType = DcvResourceType.WorkSpace,
                            DcvTcpGatewayHost = workspace.IpAddress,
                            DcvQuicGatewayHost = workspace.IpAddress,
                            TcpPort = (ushort)workspace.StreamingPort,
                            QuicPort = (ushort)workspace.StreamingPort,
                        };
                        break;
                    case "WSP":
                        response.HighlanderResource = new PreparedHighlanderResource
                        {
                            HomerunLoginType = session.SessionLoginType(),
                            AuthBlob = StringUtils.ToSecureString(workspace.SessionToken),
                            CgsId = workspace.WorkspaceId,
                            CgsAddress = $"wss://{workspace.IpAddress}:{workspace.StreamingPort}/",
                            CghAddress = workspace.IpAddress,
                            HighlanderSessionId = workspace.SessionId,
                        };
                        break;
                    default:
                        throw new WorkspacesClientException(ErrorCode.WorkspaceAllocationFailed, $"{resourceId} streams {workspace.Protocol}");
                }
                return Task.FromResult(response);
            }
        }

        public Task<PreparedResource> ProvisionPcoipSessionAsync(Session session, PcoipAllocatedResource resource)
        {
            lock (_lock)
            {
                var workspace = OwnWorkspace(session, resource?.ResourceId, ErrorCode.SessionProvisionFailed);
                if (workspace.State != nameof(WorkspaceState.AVAILABLE) || workspace.SessionId == null ||
                    workspace.SessionId != resource.SessionId || workspace.SessionToken != resource.AuthToken)
                {
                    throw new WorkspacesClientException(ErrorCode.SessionProvisionFailed, $"No open session {resource.SessionId} on {resource.ResourceId}");
                }
                return Task.FromResult(new PreparedResource
                {
                    OsType = Enum.Parse<WorkspaceHostOS>(workspace.OsType ?? nameof(WorkspaceHostOS.Windows), true),
                    ConnectionTag = workspace.SessionToken,
                    Ip = workspace.IpAddress,
                    Port = workspace.StreamingPort,
                    SessionId = workspace.SessionId,
                    Sni = $"{workspace.WorkspaceId}.{FindRegistration(session.RegistrationCode?.Code)?.Region}.workspaces.example",
                });
            }
        }

        /// <summary>Puts the workspace in a transition that ends in <paramref name="target"/> after <see cref="TransitionPolls"/> describes.</summary>
        private static void BeginTransition(WorkspaceRecord workspace, WorkspaceState transition, WorkspaceState target)
        {
            workspace.State = transition.ToString();
            workspace.TargetState = target.ToString();
            workspace.PollsUntilTarget = TransitionPolls;
        }

        private WorkspaceRecord FindWorkspace(Session session)
        {
            var registration = FindRegistration(session?.RegistrationCode?.Code);
            return registration == null ? null : State.Workspaces.FirstOrDefault(w => w.DirectoryId == registration.DirectoryId &&
                string.Equals(w.UserName, session.CachedUsername, StringComparison.OrdinalIgnoreCase));
        }

        /// <summary>The session user's workspace of that id; a sign-in the broker no longer knows has expired.</summary>
        private WorkspaceRecord OwnWorkspace(Session session, string resourceId, ErrorCode refusal)
        {
            var workspace = FindWorkspace(session);
            if (workspace == null || workspace.WorkspaceId != resourceId)
            {
                throw new WorkspacesClientException(refusal, $"No workspace {resourceId} for {session?.CachedUsername}");
            }
            if (session.CachedAuthCode == null || !_reconnectCodes.TryGetValue(session.CachedAuthCode, out var user) ||
                user.DirectoryId != workspace.DirectoryId || !string.Equals(user.UserName, workspace.UserName, StringComparison.OrdinalIgnoreCase))
            {
                throw new WorkspacesClientException(ErrorCode.AuthenticationExpired, $"The sign-in of {session.CachedUsername} has expired");
            }
            return workspace;
        }
    }
}
