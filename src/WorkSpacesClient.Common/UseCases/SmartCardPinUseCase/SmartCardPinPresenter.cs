/*
 * Holds the broker's allocation response until the user enters a PIN, then authenticates with the
 * session's registration code, cached user name and that PIN. A successful sign-in with a PCoIP
 * resource allocated routes to PCoIP session provisioning. A refused sign-in or a missing PCoIP
 * resource routes to the smart card error, and any exception routes to the network error.
 * BeginUseCase only applies cached cobranding. SetAllocatedResource must be called before a PIN is
 * entered, or the attempt ends on the error page.
 */
using System.Security;
using WorkSpacesClient.Common.Infrastructure;
using WorkSpacesClient.Common.Infrastructure.Diagnostics;
using WorkSpacesClient.Common.Infrastructure.ExceptionHandler;
using WorkSpacesClient.Common.UseCases.CoBrandingUseCase;
using WorkSpacesClient.Common.UseCases.CommonGateways;
using WorkSpacesClient.Common.UseCases.CommonGateways.ApiGateway.CustomizationService;
using WorkSpacesClient.Common.UseCases.CommonGateways.Authentication;
using WorkSpacesClient.Common.UseCases.ErrorUseCase;

namespace WorkSpacesClient.Common.UseCases.SmartCardPinUseCase
{
    /// <summary>Asks for the smart card's PIN before connecting to the allocated workspace.</summary>
    public class SmartCardPinPresenter : PresenterBase<ISmartCardPinPresenterOutput>, ISmartCardPinPresenterInput
    {
        private readonly ISmartCardPinRouter _router;
        private readonly IAuthenticationGateway _authenticationGateway;
        private readonly ISessionManager _sessionManager;
        private readonly ICobrandingInteractor _cobrandingInteractor;
        private readonly ClientCustomizationCache _customizationCache;
        private BrokerAllocateResourceResponseDto _allocatedResource;

        public SmartCardPinPresenter(ISmartCardPinRouter router, IAuthenticationGateway authenticationGateway, ISessionManager sessionManager,
            ICobrandingInteractor cobrandingInteractor, ClientCustomizationCache customizationCache)
        {
            _router = router;
            _authenticationGateway = authenticationGateway;
            _sessionManager = sessionManager;
            _cobrandingInteractor = cobrandingInteractor;
            _customizationCache = customizationCache;
        }

        public void SetAllocatedResource(BrokerAllocateResourceResponseDto allocatedResource)
        {
            _allocatedResource = allocatedResource;
        }

        public override Task BeginUseCase()
        {
            var assets = _cobrandingInteractor.GetCachedAssets();
            // Assets are applied when cobranding assets are cached or when the cached branding has
            // a Windows device entry.
            if (assets != null || _customizationCache.CachedBranding?.DeviceTypeWindows != null)
            {
                Output.SetCobrandingAssets(assets, _customizationCache.CachedBranding, string.Empty);
            }
            return Task.CompletedTask;
        }

        public void EnteredPin(SecureString pin)
        {
            // A null or empty PIN is only logged: nothing is shown to the user and no request is
            // sent.
            if (pin == null || pin.Length == 0)
            {
                Log.Info("Empty smart card PIN refused");
                return;
            }
            // Started without awaiting so the input handler returns at once; AuthenticateAsync
            // handles request and routing failures in its own try block, since no caller observes
            // this task.
            _ = AuthenticateAsync(pin);
        }

        public void NavigateToRegisterUseCase()
        {
            _router.NavigateToRegisterUseCase();
        }

        private async Task AuthenticateAsync(SecureString pin)
        {
            var session = _sessionManager.CurrentSession;
            try
            {
                var response = await _authenticationGateway.AuthenticateAsync(new BrokerAuthenticateRequestDto
                {
                    RegistrationCode = session?.RegistrationCode?.Code, UserName = session?.CachedUsername, SmartCardPin = pin,
                }).ConfigureAwait(true);
                // The allocated resource is checked only after sign-in, so a missing PCoIP
                // resource is also reported as a smart card authentication failure.
                if (!response.Success || _allocatedResource?.PcoipResource == null)
                {
                    Log.Warning("Smart card sign-in refused: {0}", response.ErrorMessage ?? "no PCoIP workspace allocated");
                    _router.NavigateToErrorUseCase(new ErrorContextDto(ErrorCode.SmartCardAuthenticationFailed));
                    return;
                }
                Log.Info("Smart card PIN accepted for {0}", response.UserName);
                _router.NavigateToPcoipSessionProvisionUseCase(_allocatedResource.PcoipResource);
            }
            catch (Exception ex)
            {
                Log.Error("Smart card sign-in failed: {0}", ex.Message);
                // Every exception, whatever its kind, is shown as a network-unavailable error.
                _router.NavigateToErrorUseCase(new ErrorContextDto(ErrorCode.NetworkUnavailable));
            }
        }
    }
}
