/*
 * Builds a settings interactor by reflection, giving each constructor parameter its default value
 * or else a file storage provider that keeps its file under the test device.
 */
using WorkSpacesClient.Common.Services.Storage;
using WorkSpacesClient.Common.UseCases.SettingUseCase;

namespace WorkSpacesClient.Tests.MenuSettings
{
    public static class Settings
    {
        /// <summary>A settings interactor whose every persistence provider keeps its file in the device's folder.</summary>
        public static SettingsInteractor For(TestDevice device)
        {
            var constructor = typeof(SettingsInteractor).GetConstructors().Single();
            // The parameter type's generic arguments become FileStorageProvider's, so each
            // parameter without a default must be a generic type.
            return (SettingsInteractor)constructor.Invoke(constructor.GetParameters()
                .Select(p => p.HasDefaultValue ? p.DefaultValue
                    : Activator.CreateInstance(typeof(FileStorageProvider<>).MakeGenericType(p.ParameterType.GetGenericArguments()), device))
                .ToArray());
        }
    }
}
