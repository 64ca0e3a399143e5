/*
 * Where the smart card PIN page can lead: registration, PCoIP session provisioning for an
 * allocated workspace, or the error page.
 */
using WorkSpacesClient.Common.Entity;
using WorkSpacesClient.Common.UseCases.ErrorUseCase;

namespace WorkSpacesClient.Common.UseCases.SmartCardPinUseCase
{
    public interface ISmartCardPinRouter
    {
        void NavigateToRegisterUseCase();

        void NavigateToPcoipSessionProvisionUseCase(PcoipAllocatedResource pcoipAllocatedResource);

        void NavigateToErrorUseCase(ErrorContextDto context);
    }
}
