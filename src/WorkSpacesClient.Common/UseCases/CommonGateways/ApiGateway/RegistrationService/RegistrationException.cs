namespace WorkSpacesClient.Common.UseCases.CommonGateways.ApiGateway.RegistrationService
{
    /// <summary>A registration code that was refused; retrying helps only when <see cref="IsRetryable"/>.</summary>
    public class RegistrationException : Exception
    {
        public RegistrationException(string message, bool isRetryable)
            : base(message)
        {
            IsRetryable = isRetryable;
        }

        public bool IsRetryable { get; }
    }
}
