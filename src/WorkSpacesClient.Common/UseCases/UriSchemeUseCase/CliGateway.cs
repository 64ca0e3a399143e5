using WorkSpacesClient.Common.UseCases.StartupUseCase;

namespace WorkSpacesClient.Common.UseCases.UriSchemeUseCase
{
    /// <summary>Reads the command line the client was started with: <c>--regcode CODE</c> and <c>--homerun FILE</c>.</summary>
    public class CliGateway
    {
        private StartUpConfigDto _startUpConfig;

        public void SetArguments(string[] args)
        {
            string Value(string name)
            {
                var index = Array.FindIndex(args, arg => string.Equals(arg, "--" + name, StringComparison.OrdinalIgnoreCase));
                return index >= 0 && index + 1 < args.Length ? args[index + 1] : null;
            }

            var registrationCode = Value("regcode");
            var homerunFile = Value("homerun");
            _startUpConfig = registrationCode == null && homerunFile == null
                ? null
                : new StartUpConfigDto { RegistrationCode = registrationCode, HomerunFile = homerunFile };
        }

        /// <summary>What the command line asked for, or null when it asked for nothing.</summary>
        public StartUpConfigDto GetStartUpConfig() => _startUpConfig;
    }
}
