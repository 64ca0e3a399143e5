namespace WorkSpacesClient.Common.UseCases.CommonGateways.Authentication
{
    /// <summary>The sign-in service (a directory's sign-in pages) and the broker's authenticate call.</summary>
    public interface IAuthenticationGateway
    {
        /// <summary>The registration's sign-in page; null for an unknown registration code.</summary>
        Task<SignInPageDto> GetSignInPageAsync(string registrationCode);

        Task<BrokerAuthenticateResponseDto> AuthenticateAsync(BrokerAuthenticateRequestDto request);
    }
}
