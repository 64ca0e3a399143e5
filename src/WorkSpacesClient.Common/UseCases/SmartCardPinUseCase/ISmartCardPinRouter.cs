namespace WorkSpacesClient.Common.UseCases.SmartCardPinUseCase
{
    public interface ISmartCardPinRouter
    {
        void NavigateToRegisterUseCase();
    }
}
