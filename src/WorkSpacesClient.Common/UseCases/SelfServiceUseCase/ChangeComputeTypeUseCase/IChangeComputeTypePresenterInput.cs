/*
 * Declares the calls that change the workspace's compute type and that give a compute type's short
 * name and description as strings.
 */
using WorkSpacesClient.Common.Infrastructure;

namespace WorkSpacesClient.Common.UseCases.SelfServiceUseCase.ChangeComputeTypeUseCase
{
    public interface IChangeComputeTypePresenterInput : IPresenterInputBase
    {
        void ChangeComputeType(string computeType);
        string GetShortComputeType(string computeType);
        string GetComputeTypeDescription(string computeType);
    }
}
