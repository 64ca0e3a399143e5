namespace WorkSpacesClient.Common.UseCases.Authenticate.SSOAuthentication
{
    /// <summary>The identity provider's sign-in address, and the state that names the pipe its answer comes back on.</summary>
    public class SSOUrl
    {
        public string Url { get; set; }

        public string State { get; set; }
    }
}
