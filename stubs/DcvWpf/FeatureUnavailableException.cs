// Stand-in for the DCV streaming client SDK for WPF (DcvWpf): raised when a feature is used that the session does not offer.
namespace DcvWpf
{
    public class FeatureUnavailableException : Exception
    {
        public FeatureUnavailableException(string message) : base(message)
        {
        }
    }
}
