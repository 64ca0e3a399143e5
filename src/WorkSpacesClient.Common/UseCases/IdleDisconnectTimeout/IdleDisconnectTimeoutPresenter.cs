using WorkSpacesClient.Common.Infrastructure;

namespace WorkSpacesClient.Common.UseCases.IdleDisconnectTimeout
{
    /// <summary>The idle-disconnect warning: the protocol adapter gives the dialog its countdown, so there is nothing to fetch.</summary>
    public class IdleDisconnectTimeoutPresenter : PresenterBase<IIdleDisconnectTimeoutPresenterOutput>, IIdleDisconnectTimeoutPresenterInput
    {
    }
}
