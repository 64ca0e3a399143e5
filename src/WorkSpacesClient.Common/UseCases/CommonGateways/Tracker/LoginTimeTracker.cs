namespace WorkSpacesClient.Common.UseCases.CommonGateways.Tracker
{
    /// <summary>Measures the time from sign-in to the first streamed frame.</summary>
    public static class LoginTimeTracker
    {
        public static void Stop()
        {
            throw new NotImplementedException();
        }
    }
}
