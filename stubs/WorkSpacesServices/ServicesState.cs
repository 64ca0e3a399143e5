// Stand-in for the WorkSpaces cloud services: the records their state is made of.
namespace WorkSpacesServices
{
    public class ServicesState
    {
        public List<RegistrationCodeRecord> RegistrationCodes { get; set; } = new List<RegistrationCodeRecord>();
        public List<UserRecord> Users { get; set; } = new List<UserRecord>();
        public List<WorkspaceRecord> Workspaces { get; set; } = new List<WorkspaceRecord>();
    }

    /// <summary>A registration code and the directory it registers.</summary>
    public class RegistrationCodeRecord
    {
        public string Code { get; set; }
        public string Region { get; set; }
        public string DirectoryId { get; set; }
        public string OrgName { get; set; }
    }

    /// <summary>A user of a directory.</summary>
    public class UserRecord
    {
        public string DirectoryId { get; set; }
        public string UserName { get; set; }
        public string Password { get; set; }
    }

    /// <summary>A user's workspace.</summary>
    public class WorkspaceRecord
    {
        public string WorkspaceId { get; set; }
        public string DirectoryId { get; set; }
        public string UserName { get; set; }
        public string State { get; set; }
        public string Protocol { get; set; }
    }
}
