/*
 * Turns a typed registration code into the current registration. The code is trimmed and checked
 * against a fixed pattern before any network call. A well-formed code is looked up through the
 * registration gateway, and its branding and assets go to the customization cache and the
 * cobranding interactor. A persistence entity with the code, region and organization name is then
 * stored as current. Exceptions from the lookup or the store reach the caller unchanged.
 */
using System.Text.RegularExpressions;
using WorkSpacesClient.Common.Infrastructure.Diagnostics;
using WorkSpacesClient.Common.UseCases.CoBrandingUseCase;
using WorkSpacesClient.Common.UseCases.CommonGateways.ApiGateway.CustomizationService;
using WorkSpacesClient.Common.UseCases.CommonGateways.ApiGateway.RegistrationService;
using WorkSpacesClient.Common.UseCases.SettingUseCase.SettingPersistenceUseCase;

namespace WorkSpacesClient.Common.UseCases.RegistrationUseCase
{
    /// <summary>Registers a code: checks its form, looks it up and makes it the current registration.</summary>
    public class RegistrationInteractor
    {
        /// <summary>A region prefix (two letters and the region's three), a plus and the directory's part: WSpdx+ABC123.</summary>
        private static readonly Regex RegistrationCodeFormat = new Regex(@"^[A-Za-z]{5}\+[A-Za-z0-9]+$");

        private readonly IRegistrationGateway _registrationGateway;
        private readonly ISettingPersistenceInteractor _settingPersistenceInteractor;
        private readonly ClientCustomizationCache _customizationCache;
        private readonly ICobrandingInteractor _cobrandingInteractor;

        public RegistrationInteractor(IRegistrationGateway registrationGateway,
            ISettingPersistenceInteractor settingPersistenceInteractor, ClientCustomizationCache customizationCache,
            ICobrandingInteractor cobrandingInteractor)
        {
            _registrationGateway = registrationGateway;
            _settingPersistenceInteractor = settingPersistenceInteractor;
            _customizationCache = customizationCache;
            _cobrandingInteractor = cobrandingInteractor;
        }

        /// <summary>The registration behind the code, now current; throws <see cref="RegistrationException"/> when refused.</summary>
        public async Task<RegistrationLookupDto> RegisterAsync(string registrationCode)
        {
            var code = registrationCode?.Trim();
            // Null, blank or off-pattern input throws here, before the gateway is called; " ab+12
            // " trims to "ab+12" and fails because the prefix needs five letters.
            if (string.IsNullOrEmpty(code) || !RegistrationCodeFormat.IsMatch(code))
            {
                throw new RegistrationException("Malformed registration code '" + code + "'", false);
            }
            var registration = await _registrationGateway.LookupRegistrationCodeAsync(code).ConfigureAwait(false);
            Log.Info("Registration code {0}: region {1}, directory {2}, sign-in {3}", registration.RegistrationCode,
                registration.Region, registration.DirectoryId, string.Join(",", registration.AuthMethods));
            // The caches are filled before persisting, so if storing the current registration
            // throws, they already hold this registration's branding and assets.
            _customizationCache.CachedBranding = registration.Branding;
            _cobrandingInteractor.SetCachedAssets(registration.WsAssets);
            // Only the code, region and organization name are stored; the directory and sign-in
            // methods are logged above but not kept here.
            await _settingPersistenceInteractor.SetCurrentRegistration(new RegistrationCodePersistenceEntity
            {
                RegistrationCode = registration.RegistrationCode,
                RegionKey = registration.Region,
                OrgName = registration.OrgName
            }).ConfigureAwait(false);
            return registration;
        }
    }
}
