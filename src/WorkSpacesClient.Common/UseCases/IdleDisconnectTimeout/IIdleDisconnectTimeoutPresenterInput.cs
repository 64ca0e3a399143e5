/*
 * Input contract of the idle-disconnect presenter, adding no members to its base.
 */
using WorkSpacesClient.Common.Infrastructure;

namespace WorkSpacesClient.Common.UseCases.IdleDisconnectTimeout
{
    public interface IIdleDisconnectTimeoutPresenterInput : IPresenterInputBase
    {
    }
}
