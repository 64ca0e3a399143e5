using System.Security;
using WorkSpacesClient.Common.Infrastructure;
using WorkSpacesClient.Common.UseCases.CommonGateways;

namespace WorkSpacesClient.Common.UseCases.SmartCardPinUseCase
{
    /// <summary>Asks for the smart card's PIN before connecting to the allocated workspace.</summary>
    public class SmartCardPinPresenter : PresenterBase<ISmartCardPinPresenterOutput>, ISmartCardPinPresenterInput
    {
        private readonly ISmartCardPinRouter _router;
        private BrokerAllocateResourceResponseDto _allocatedResource;

        public SmartCardPinPresenter(ISmartCardPinRouter router)
        {
            _router = router;
        }

        public void SetAllocatedResource(BrokerAllocateResourceResponseDto allocatedResource)
        {
            _allocatedResource = allocatedResource;
        }

        public override Task BeginUseCase()
        {
            throw new NotImplementedException();
        }

        public void EnteredPin(SecureString pin)
        {
            throw new NotImplementedException();
        }

        public void NavigateToRegisterUseCase()
        {
            _router.NavigateToRegisterUseCase();
        }
    }
}
