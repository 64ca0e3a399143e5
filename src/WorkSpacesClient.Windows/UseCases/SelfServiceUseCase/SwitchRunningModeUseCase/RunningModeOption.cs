/*
 * An immutable row for the running-mode list that pairs a mode with its text and whether it is the
 * current one.
 */
using WorkSpacesClient.Common.Extensions;
using WorkSpacesClient.Common.UseCases.CommonGateways.WsBroker.PerformResourceAction;

namespace WorkSpacesClient.Windows.UseCases.SelfServiceUseCase.SwitchRunningModeUseCase;

/// <summary>A running mode the switch-running-mode dialog lists.</summary>
public class RunningModeOption
{
    public RunningModeOption(RunningMode runningMode, string description, bool isCurrent)
    {
        RunningMode = runningMode;
        Description = description;
        IsCurrent = isCurrent;
    }

    public RunningMode RunningMode { get; }
    public string Description { get; }
    public bool IsCurrent { get; }
    /// <summary>
    /// Display is recomputed from the enum on each read and does not depend on the Description
    /// passed in.
    /// </summary>
    public string Display => RunningMode.GetDescriptionFromEnumValue();
}
