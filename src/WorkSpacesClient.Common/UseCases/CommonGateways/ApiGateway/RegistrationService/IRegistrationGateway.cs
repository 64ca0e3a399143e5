namespace WorkSpacesClient.Common.UseCases.CommonGateways.ApiGateway.RegistrationService
{
    /// <summary>The registration service: what a registration code registers, and its directory's settings.</summary>
    public interface IRegistrationGateway
    {
        /// <summary>The registration behind a code; throws <see cref="RegistrationException"/> when the service refuses it.</summary>
        Task<RegistrationLookupDto> LookupRegistrationCodeAsync(string registrationCode);

        /// <summary>Whether the directory's administrator lets users keep their sign-in ("Keep me logged in").</summary>
        Task<bool> GetRememberMeAdminSettingAsync(string registrationCode);
    }
}
