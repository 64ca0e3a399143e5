/*
 * Reads a launch description from a JSON file and routes straight to the matching streaming page.
 * A Protocol field equal to DCV, in any letter case, selects the DCV path; anything else,
 * including a missing field, takes the WSP path. Initialise must store the path before
 * BeginUseCase runs, and the work is synchronous, so the returned task is already complete.
 * Unreadable files, bad JSON and values of the wrong shape lead to the error page instead.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using WorkSpacesClient.Common.Entity;
using WorkSpacesClient.Common.Infrastructure;
using WorkSpacesClient.Common.Infrastructure.Diagnostics;
using WorkSpacesClient.Common.Infrastructure.ExceptionHandler;
using WorkSpacesClient.Common.UseCases.ErrorUseCase;

namespace WorkSpacesClient.Common.UseCases.HighlanderHomerunUseCase
{
    /// <summary>
    /// Homerun: launches a WSP or DCV session described directly, without the sign-in pages. The description is a
    /// JSON file (<c>--homerun FILE</c>): a <see cref="HighlanderResourceSummary"/> or, with <c>"Protocol": "DCV"</c>,
    /// a <see cref="DcvResourceSummary"/>.
    /// </summary>
    public class HighlanderHomerunPresenter : PresenterBase<IHighlanderHomerunPresenterOutput>, IHighlanderHomerunPresenterInput
    {
        private readonly IHighlanderHomerunRouter _router;
        private string _homerunFile;

        public HighlanderHomerunPresenter(IHighlanderHomerunRouter router)
        {
            _router = router;
        }

        public void Initialise(string homerunFile)
        {
            _homerunFile = homerunFile;
        }

        public override Task BeginUseCase()
        {
            try
            {
                var description = JObject.Parse(File.ReadAllText(_homerunFile));
                // The explicit string cast gives null for a missing field and throws
                // ArgumentException for an object or array value, which the catch below handles.
                if (string.Equals((string)description["Protocol"], "DCV", StringComparison.OrdinalIgnoreCase))
                {
                    Log.Info("Homerun launch of DCV session {0}", description["SessionId"]);
                    _router.NavigateToDcvStreaming(description.ToObject<DcvResourceSummary>());
                }
                else
                {
                    Log.Info("Homerun launch of WSP session {0}", description["HighlanderSessionId"]);
                    _router.NavigateToHighlanderStreaming(description.ToObject<HighlanderResourceSummary>());
                }
            }
            catch (Exception ex) when (ex is IOException or UnauthorizedAccessException or JsonException or ArgumentException)
            {
                Log.Error("Homerun launch description {0} unreadable: {1}", _homerunFile, ex.Message);
                _router.NavigateToErrorUseCase(new ErrorContextDto(ErrorCode.HomerunLaunchFailed));
            }
            return Task.CompletedTask;
        }
    }
}
