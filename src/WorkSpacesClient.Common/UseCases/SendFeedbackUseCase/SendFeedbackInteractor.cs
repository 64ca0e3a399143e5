namespace WorkSpacesClient.Common.UseCases.SendFeedbackUseCase
{
    /// <summary>Builds the mail link the Send feedback menu opens.</summary>
    public class SendFeedbackInteractor
    {
        public string GetEmailLaunchString(string emailAddress)
        {
            throw new NotImplementedException();
        }
    }
}
