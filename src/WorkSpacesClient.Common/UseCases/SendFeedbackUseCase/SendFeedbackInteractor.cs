/*
 * Builds a mailto link with a fixed, URL-escaped subject. It uses the given address trimmed, or
 * the default address when the given one is null, empty or whitespace.
 */
namespace WorkSpacesClient.Common.UseCases.SendFeedbackUseCase
{
    /// <summary>Builds the mail link the Send feedback menu opens.</summary>
    public class SendFeedbackInteractor
    {
        public const string DefaultFeedbackAddress = "workspaces-feedback@example.com";
        public const string FeedbackSubject = "WorkSpaces client feedback";

        public string GetEmailLaunchString(string emailAddress)
        {
            var address = string.IsNullOrWhiteSpace(emailAddress) ? DefaultFeedbackAddress : emailAddress.Trim();
            return $"mailto:{address}?subject={Uri.EscapeDataString(FeedbackSubject)}";
        }
    }
}
