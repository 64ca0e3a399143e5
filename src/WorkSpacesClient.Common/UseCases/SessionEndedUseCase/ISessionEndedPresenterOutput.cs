/*
 * Extends the base workspace status output contract with one call that hands over a
 * SessionEndedDto.
 */
using WorkSpacesClient.Common.UseCases.BaseWorkspaceStatusUseCase;

namespace WorkSpacesClient.Common.UseCases.SessionEndedUseCase
{
    public interface ISessionEndedPresenterOutput : IBaseWorkspaceStatusPresenterOutput
    {
        void SetData(SessionEndedDto dto);
    }
}
