using System.Reflection;
using WorkSpacesClient.Common.Services.Storage;
using WorkSpacesClient.Common.UseCases.SettingUseCase;

namespace WorkSpacesClient.Tests.MenuSettings
{
    /// <summary>Records every call made through an interface, as "Method(arg, ...)".</summary>
    public class Recorder : DispatchProxy
    {
        public List<string> Calls { get; private set; } = new List<string>();

        public static T Create<T>(List<string> calls) where T : class
        {
            var proxy = Create<T, Recorder>();
            ((Recorder)(object)proxy).Calls = calls;
            return proxy;
        }

        protected override object Invoke(MethodInfo targetMethod, object[] args)
        {
            Calls.Add($"{targetMethod.Name}({string.Join(", ", args.Select(a => a is bool or int or string ? a : a?.GetType().Name))})");
            return null;
        }
    }

    public static class Settings
    {
        /// <summary>A settings interactor whose every persistence provider keeps its file in the device's folder.</summary>
        public static SettingsInteractor For(TestDevice device)
        {
            var constructor = typeof(SettingsInteractor).GetConstructors().Single();
            return (SettingsInteractor)constructor.Invoke(constructor.GetParameters()
                .Select(p => p.HasDefaultValue ? p.DefaultValue
                    : Activator.CreateInstance(typeof(FileStorageProvider<>).MakeGenericType(p.ParameterType.GetGenericArguments()), device))
                .ToArray());
        }
    }
}
