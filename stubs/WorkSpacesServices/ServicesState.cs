// Stand-in for the WorkSpaces cloud services: the records their state is made of.
namespace WorkSpacesServices
{
    public class ServicesState
    {
        public List<RegistrationCodeRecord> RegistrationCodes { get; set; } = new List<RegistrationCodeRecord>();
        public List<UserRecord> Users { get; set; } = new List<UserRecord>();
        public List<WorkspaceRecord> Workspaces { get; set; } = new List<WorkspaceRecord>();
        public string InternetCheckHost { get; set; }
        public int InternetCheckPort { get; set; }
        public List<RegionEndpointRecord> RegionEndpoints { get; set; } = new List<RegionEndpointRecord>();
    }

    /// <summary>A registration code and the directory it registers.</summary>
    public class RegistrationCodeRecord
    {
        public string Code { get; set; }
        public string Region { get; set; }
        public string DirectoryId { get; set; }
        public string OrgName { get; set; }
        public List<string> AuthMethods { get; set; } = new List<string>();
        /// <summary>Whether the directory lets users keep their sign-in ("Keep me logged in").</summary>
        public bool RememberMeAllowed { get; set; }
        public WorkSpacesClient.Common.UseCases.CommonGateways.ApiGateway.CustomizationService.ClientBrandingDto Branding { get; set; }
        /// <summary>The directory's legacy co-branding; its logo is named as a file beside the program.</summary>
        public WorkSpacesClient.Common.UseCases.CoBrandingUseCase.PlatformWsAssetsDto WsAssets { get; set; }
        public string ConnectionAliasRegion { get; set; }
        /// <summary>The issuer of the certificates that make a device trusted, for directories with "Device" sign-in.</summary>
        public string DeviceCertificateIssuer { get; set; }
    }

    /// <summary>A user of a directory.</summary>
    public class UserRecord
    {
        public string DirectoryId { get; set; }
        public string UserName { get; set; }
        public string Password { get; set; }
        public string SmartCardPin { get; set; }
    }

    /// <summary>A user's workspace.</summary>
    public class WorkspaceRecord
    {
        public string WorkspaceId { get; set; }
        public string DirectoryId { get; set; }
        public string UserName { get; set; }
        public string State { get; set; }
        public string Protocol { get; set; }
        public string ComputeType { get; set; }
        public string RunningMode { get; set; }
        public int RootVolumeSizeGib { get; set; }
        public int UserVolumeSizeGib { get; set; }
        public string OsType { get; set; }
        public string IpAddress { get; set; }
        public int StreamingPort { get; set; }
        /// <summary>The state a transition (STARTING, REBOOTING, ...) ends in, after <see cref="PollsUntilTarget"/> describes.</summary>
        public string TargetState { get; set; }
        public int PollsUntilTarget { get; set; }
        /// <summary>The streaming session of the last allocation and the token that opens it.</summary>
        public string SessionId { get; set; }
        public string SessionToken { get; set; }
        public string WorkspaceName { get; set; }
        public WorkSpacesClient.Common.Entity.ResourceType ResourceType { get; set; }
        /// <summary>The self-service actions the directory allows on it, named as the client's menu items (Reboot, Rebuild, ...).</summary>
        public List<string> SelfServicePermissions { get; set; } = new List<string>();
        /// <summary>The add-ins the broker hands out with the workspace's sessions.</summary>
        public List<WorkSpacesClient.Common.UseCases.AddInsUseCase.Data.AddInInfo> AddIns { get; set; } = new List<WorkSpacesClient.Common.UseCases.AddInsUseCase.Data.AddInInfo>();
    }

    /// <summary>Where a region's WorkSpaces service and streaming gateway listen.</summary>
    public class RegionEndpointRecord
    {
        public string Region { get; set; }
        public string ServiceHost { get; set; }
        public int ServicePort { get; set; }
        public string StreamingHost { get; set; }
        public int StreamingTcpPort { get; set; }
        public int StreamingUdpPort { get; set; }
    }
}
