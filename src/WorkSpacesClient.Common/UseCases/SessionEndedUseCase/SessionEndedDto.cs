/*
 * Carries the session-ended page's title, message, user name and custom description, plus flags
 * for the spinner, the links and hiding reconnect, each false until set.
 */
namespace WorkSpacesClient.Common.UseCases.SessionEndedUseCase
{
    /// <summary>What the session-ended page shows.</summary>
    public class SessionEndedDto
    {
        public string Title { get; set; }
        public bool ShouldShowSpinner { get; set; }
        public string LocalizedMessage { get; set; }
        public string UserName { get; set; }
        public string CustomDescription { get; set; }
        public bool ShouldShowLinks { get; set; }
        public bool ShouldHideReconnectButton { get; set; }
    }
}
