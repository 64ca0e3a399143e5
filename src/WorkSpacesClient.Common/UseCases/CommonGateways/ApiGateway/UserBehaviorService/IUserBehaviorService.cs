namespace WorkSpacesClient.Common.UseCases.CommonGateways.ApiGateway.UserBehaviorService
{
    /// <summary>Reports how the user uses the client.</summary>
    public interface IUserBehaviorService
    {
    }
}
