// Stand-in for the broker's self-service calls: describe in detail, reboot, rebuild, end a pools session, switch the
// running mode, change the compute type and increase a volume. Each is refused unless the directory allows it and the
// workspace is in a state the broker accepts it in; a change then runs as a transition (REBOOTING, REBUILDING, UPDATING).
using WorkSpacesClient.Common.Entity;
using WorkSpacesClient.Common.Infrastructure.ExceptionHandler;
using WorkSpacesClient.Common.UseCases.CommonGateways.ApiGateway.ComputeTypeService.ChangeWorkspaceComputeTypeService;
using WorkSpacesClient.Common.UseCases.CommonGateways.WsBroker;
using WorkSpacesClient.Common.UseCases.CommonGateways.WsBroker.PerformResourceAction;
using static WorkSpacesClient.Common.UseCases.CommonGateways.WsBroker.WorkspaceState;

namespace WorkSpacesServices
{
    public partial class WorkSpacesServicesStandIn : IPerformResourceActionGateway, IChangeWorkspaceComputeTypeService
    {
        /// <summary>The general-purpose compute types a workspace of one of them can change to.</summary>
        private static readonly (string Name, string Short, string Description)[] ComputeTypes =
        {
            ("VALUE", "Value", "1 vCPU, 2 GiB memory"),
            ("STANDARD", "Standard", "2 vCPU, 4 GiB memory"),
            ("PERFORMANCE", "Performance", "2 vCPU, 8 GiB memory"),
            ("POWER", "Power", "4 vCPU, 16 GiB memory"),
            ("POWERPRO", "PowerPro", "8 vCPU, 32 GiB memory"),
        };

        private static readonly int[] UserVolumeSteps = { 10, 50, 100 };
        private static readonly int[] RootVolumeSteps = { 80, 175 };

        public Task<WorkspaceDetailsDto> DescribeWorkspaceDetailsAsync(Session session)
        {
            lock (_lock)
            {
                // This goes through DescribeResourceAsync, so a details call also counts down a
                // pending transition here. That call takes _lock again on the same thread, which a
                // C# lock allows.
                var resource = DescribeResourceAsync(session).Result
                               ?? throw new WorkspacesClientException(ErrorCode.WorkspaceNotFound, $"No workspace for {session?.CachedUsername}");
                var workspace = FindWorkspace(session);
                var next = NextVolumeStep(workspace);
                return Task.FromResult(new WorkspaceDetailsDto
                {
                    ResourceId = resource.ResourceId,
                    State = resource.State,
                    ResourceType = resource.ResourceType,
                    SelfServicePermissions = resource.SelfServicePermissions,
                    WorkspaceName = workspace.WorkspaceName,
                    ComputeType = workspace.ComputeType,
                    RunningMode = Enum.Parse<RunningMode>(workspace.RunningMode),
                    RootVolumeSizeGib = workspace.RootVolumeSizeGib,
                    UserVolumeSizeGib = workspace.UserVolumeSizeGib,
                    NextVolumeDrive = next?.Drive,
                    NextVolumeSizeGib = next?.Size ?? 0,
                    IpAddress = workspace.IpAddress,
                    Protocol = Enum.Parse<Protocols>(workspace.Protocol, true),
                    SessionId = workspace.SessionId,
                });
            }
        }

        public Task PerformResourceActionAsync(Session session, ResourceAction action)
        {
            lock (_lock)
            {
                var workspace = action switch
                {
                    ResourceAction.REBOOT => AllowedWorkspace(session, "Reboot", AVAILABLE, IMPAIRED, UNHEALTHY),
                    ResourceAction.REBUILD => AllowedWorkspace(session, "Rebuild", AVAILABLE, IMPAIRED, UNHEALTHY, ERROR, STOPPED),
                    _ => AllowedWorkspace(session, null, AVAILABLE),
                };
                if (action == ResourceAction.TERMINATE && (workspace.ResourceType != ResourceType.WORKSPACE_POOL || workspace.SessionId == null))
                {
                    throw Refusal(workspace, "no pools session to end");
                }
                if (action != ResourceAction.TERMINATE)
                {
                    BeginTransition(workspace, action == ResourceAction.REBOOT ? REBOOTING : REBUILDING, AVAILABLE);
                }
                workspace.SessionId = workspace.SessionToken = null;
                return Task.CompletedTask;
            }
        }

        public Task ModifyRunningModeAsync(Session session, RunningMode runningMode)
        {
            lock (_lock)
            {
                var workspace = AllowedWorkspace(session, "SwitchRunningMode", AVAILABLE, STOPPED);
                workspace.RunningMode = runningMode.ToString();
                BeginTransition(workspace, UPDATING, Enum.Parse<WorkspaceState>(workspace.State));
                return Task.CompletedTask;
            }
        }

        public Task IncreaseVolumeSizeAsync(Session session, string drive, int newSizeGib)
        {
            lock (_lock)
            {
                var workspace = AllowedWorkspace(session, "IncreaseVolumeSize", AVAILABLE, STOPPED);
                if (NextVolumeStep(workspace) != (drive, newSizeGib))
                {
                    throw Refusal(workspace, $"{drive}: {newSizeGib} GiB is not the next volume step");
                }
                if (drive == "C")
                {
                    workspace.RootVolumeSizeGib = newSizeGib;
                }
                else
                {
                    workspace.UserVolumeSizeGib = newSizeGib;
                }
                BeginTransition(workspace, UPDATING, Enum.Parse<WorkspaceState>(workspace.State));
                return Task.CompletedTask;
            }
        }

        public Task<List<ComputeTypeOption>> GetComputeTypeOptionsAsync(Session session)
        {
            lock (_lock)
            {
                var workspace = FindWorkspace(session)
                                ?? throw new WorkspacesClientException(ErrorCode.WorkspaceNotFound, $"No workspace for {session?.CachedUsername}");
                return Task.FromResult(OfferedComputeTypes(workspace)
                    .Select(type => new ComputeTypeOption(type.Name, type.Short, type.Description, type.Name == workspace.ComputeType)).ToList());
            }
        }

        public Task ChangeComputeTypeAsync(Session session, string computeType)
        {
            lock (_lock)
            {
                var workspace = AllowedWorkspace(session, "ChangeComputeType", AVAILABLE, STOPPED);
                if (computeType == workspace.ComputeType || OfferedComputeTypes(workspace).All(type => type.Name != computeType))
                {
                    throw Refusal(workspace, $"{computeType} is not offered");
                }
                workspace.ComputeType = computeType;
                BeginTransition(workspace, UPDATING, AVAILABLE);
                workspace.SessionId = workspace.SessionToken = null;
                return Task.CompletedTask;
            }
        }

        /// <summary>The user volume grows through 10, 50 and 100 GiB first, then the root volume from 80 to 175 GiB; 175/100 is the maximum.</summary>
        private static (string Drive, int Size)? NextVolumeStep(WorkspaceRecord workspace)
        {
            var user = UserVolumeSteps.FirstOrDefault(size => size > workspace.UserVolumeSizeGib);
            var root = RootVolumeSteps.FirstOrDefault(size => size > workspace.RootVolumeSizeGib);
            return user != 0 ? ("D", user) : root != 0 ? ("C", root) : null;
        }

        private static IEnumerable<(string Name, string Short, string Description)> OfferedComputeTypes(WorkspaceRecord workspace) =>
            ComputeTypes.Any(type => type.Name == workspace.ComputeType) ? ComputeTypes : Enumerable.Empty<(string, string, string)>();

        /// <summary>The session user's workspace, when the directory allows the action and the workspace's state accepts it.</summary>
        private WorkspaceRecord AllowedWorkspace(Session session, string permission, params WorkspaceState[] states)
        {
            var workspace = OwnWorkspace(session, FindWorkspace(session)?.WorkspaceId, ErrorCode.SelfServiceActionRefused);
            if (permission != null && !workspace.SelfServicePermissions.Contains(permission))
            {
                throw Refusal(workspace, $"{permission} is not allowed");
            }
            return states.Contains(Enum.Parse<WorkspaceState>(workspace.State)) ? workspace : throw Refusal(workspace, $"it is {workspace.State}");
        }

        private static WorkspacesClientException Refusal(WorkspaceRecord workspace, string reason) =>
            new WorkspacesClientException(ErrorCode.SelfServiceActionRefused, $"{workspace.WorkspaceId}: {reason}");
    }
}
