using System.ComponentModel;

namespace WorkSpacesClient.Common.UseCases.CommonGateways.WsBroker.PerformResourceAction
{
    /// <summary>How a workspace is kept running and billed; the names are the broker's.</summary>
    public enum RunningMode
    {
        [Description("AlwaysOn")]
        ALWAYS_ON,
        [Description("AutoStop")]
        AUTO_STOP
    }
}
