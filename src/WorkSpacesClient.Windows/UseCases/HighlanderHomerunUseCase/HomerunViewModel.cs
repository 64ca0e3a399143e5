using WorkSpacesClient.Common.UseCases.HighlanderHomerunUseCase;
using WorkSpacesClient.Windows.Infrastructure;

namespace WorkSpacesClient.Windows.UseCases.HighlanderHomerunUseCase
{
    /// <summary>The page shown while a Homerun launch starts its session.</summary>
    public class HomerunViewModel : WindowsViewModelBase<IHighlanderHomerunPresenterInput>, IHighlanderHomerunPresenterOutput
    {
    }
}
