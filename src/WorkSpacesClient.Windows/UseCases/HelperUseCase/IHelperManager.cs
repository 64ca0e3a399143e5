/*
 * Single-method contract for starting the update helper.
 */
namespace WorkSpacesClient.Windows.UseCases.HelperUseCase
{
    public interface IHelperManager
    {
        void StartUpdateHelper();
    }
}
