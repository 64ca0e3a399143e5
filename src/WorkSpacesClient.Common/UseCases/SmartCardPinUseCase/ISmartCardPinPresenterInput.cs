/*
 * Declares the calls that hand over an entered PIN as a SecureString and that go to registration.
 */
using System.Security;
using WorkSpacesClient.Common.Infrastructure;

namespace WorkSpacesClient.Common.UseCases.SmartCardPinUseCase
{
    public interface ISmartCardPinPresenterInput : IPresenterInputBase
    {
        void EnteredPin(SecureString pin);

        void NavigateToRegisterUseCase();
    }
}
