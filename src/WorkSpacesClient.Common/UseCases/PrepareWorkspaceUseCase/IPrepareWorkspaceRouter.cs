/*
 * Where workspace preparation hands control next: reconnect, pre-session, registration, session
 * ended or the error page, or on to a protocol. PCoIP goes through session provisioning with its
 * allocated resource, while Highlander and DCV go straight to streaming. The smart card PIN step
 * takes the whole allocate response, and WarpDrive takes its authentication method.
 */
using WorkSpacesClient.Common.Entity;
using WorkSpacesClient.Common.UseCases.CommonGateways;
using WorkSpacesClient.Common.UseCases.CommonInteractors.AuthenticateInteractor.Methods;
using WorkSpacesClient.Common.UseCases.ErrorUseCase;

namespace WorkSpacesClient.Common.UseCases.PrepareWorkspaceUseCase
{
    public interface IPrepareWorkspaceRouter
    {
        void NavigateToReconnectUseCase();
        void NavigateToBeginPreSessionUseCase();
        void NavigateToRegisterUseCase();
        void NavigateToPcoipSessionProvisionUseCase(PcoipAllocatedResource pcoipAllocatedResource);
        void NavigateToHighlanderStreamingUseCase(PreparedHighlanderResource highlanderResource);
        void NavigateToErrorUseCase(ErrorContextDto context);
        void NavigateToSessionEndedUseCase();
        void NavigateToSmartCardPinUseCase(BrokerAllocateResourceResponseDto brokerAllocateResource);
        void NavigateToDcvStreamingUseCase(PreparedDcvResource dcvResource);
        void NavigateToWarpDrive(WarpDriveAuthenticationMethod method);
    }
}
