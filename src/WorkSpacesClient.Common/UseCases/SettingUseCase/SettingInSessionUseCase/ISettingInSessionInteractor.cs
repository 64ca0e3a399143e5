namespace WorkSpacesClient.Common.UseCases.SettingUseCase.SettingInSessionUseCase
{
    /// <summary>The settings that apply to the session being streamed.</summary>
    public interface ISettingInSessionInteractor
    {
    }
}
