/*
 * Output contract of the Highlander homerun presenter, adding no members to its base.
 */
using WorkSpacesClient.Common.Infrastructure;

namespace WorkSpacesClient.Common.UseCases.HighlanderHomerunUseCase
{
    public interface IHighlanderHomerunPresenterOutput : IPresenterOutputBase
    {
    }
}
