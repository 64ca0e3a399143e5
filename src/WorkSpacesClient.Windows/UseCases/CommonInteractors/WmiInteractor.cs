using System.Management;

namespace WorkSpacesClient.Windows.UseCases.CommonInteractors
{
    public partial class WmiInteractor : IWmiInteractor
    {
    }
}
