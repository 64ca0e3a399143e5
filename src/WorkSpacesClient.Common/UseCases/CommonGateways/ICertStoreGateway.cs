namespace WorkSpacesClient.Common.UseCases.CommonGateways
{
    public interface ICertStoreGateway
    {
    }
}
