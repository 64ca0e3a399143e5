// Stand-in for the WorkSpaces cloud services the client calls (registration-code lookup, branding, sign-in, broker,
// metrics upload): an in-process service whose state lives in memory, seeded from services.json in this folder.
using Newtonsoft.Json;

namespace WorkSpacesServices
{
    /// <summary>
    /// The services the client calls, answered from the seeded state. Each area of the service is a part of this
    /// partial class that implements the client's gateway interface for it.
    /// </summary>
    public partial class WorkSpacesServicesStandIn
    {
        public const string SeedFileName = "services.json";

        private readonly object _lock = new object();

        public WorkSpacesServicesStandIn()
            : this(Path.Combine(AppContext.BaseDirectory, SeedFileName))
        {
        }

        public WorkSpacesServicesStandIn(string seedFile)
        {
            State = JsonConvert.DeserializeObject<ServicesState>(File.ReadAllText(seedFile));
            foreach (var assets in State.RegistrationCodes.Select(r => r.WsAssets).Where(a => a?.WorkSpaceBrandedUrlFullPath != null))
            {
                // The co-branded logo, as the client would have downloaded it, is a file beside the program.
                assets.WorkSpaceBrandedUrlFullPath = Path.Combine(AppContext.BaseDirectory, assets.WorkSpaceBrandedUrlFullPath);
            }
            ServeHealthCheckEndpoints();
        }

        /// <summary>The service's whole state, as seeded and changed by the calls.</summary>
        public ServicesState State { get; }
    }
}
