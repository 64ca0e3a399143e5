/*
 * Declares the calls that show the compute type list with the current type, close the dialog, and
 * show a localized error with or without a retry.
 */
using WorkSpacesClient.Common.Infrastructure;

namespace WorkSpacesClient.Common.UseCases.SelfServiceUseCase.ChangeComputeTypeUseCase
{
    public interface IChangeComputeTypePresenterOutput : IPresenterOutputBase
    {
        void SetComputeTypeList(List<string> computeTypeList, string currentComputeType);
        void CloseDialog();
        void ShowErrorWithoutRetry(string localizedMessage);
        void ShowErrorWithRetry(string localizedMessage);
    }
}
