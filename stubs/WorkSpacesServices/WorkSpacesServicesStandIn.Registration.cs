// Stand-in for the registration service: a registration code resolves to its directory's region, sign-in methods
// and branding; an unknown code is refused as the service refuses it.
using WorkSpacesClient.Common.UseCases.CommonGateways.ApiGateway.RegistrationService;

namespace WorkSpacesServices
{
    public partial class WorkSpacesServicesStandIn : IRegistrationGateway
    {
        public Task<RegistrationLookupDto> LookupRegistrationCodeAsync(string registrationCode)
        {
            lock (_lock)
            {
                var registration = FindRegistration(registrationCode)
                                   ?? throw new RegistrationException("ResourceNotFound: no directory is registered with code " + registrationCode, false);
                return Task.FromResult(new RegistrationLookupDto
                {
                    RegistrationCode = registration.Code,
                    Region = registration.Region,
                    DirectoryId = registration.DirectoryId,
                    OrgName = registration.OrgName,
                    AuthMethods = registration.AuthMethods.ToList(),
                    Branding = registration.Branding,
                    WsAssets = registration.WsAssets
                });
            }
        }

        public Task<bool> GetRememberMeAdminSettingAsync(string registrationCode)
        {
            lock (_lock)
            {
                return Task.FromResult(FindRegistration(registrationCode)?.RememberMeAllowed ?? false);
            }
        }
    }
}
