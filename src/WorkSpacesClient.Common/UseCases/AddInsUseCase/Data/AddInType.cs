/*
 * Kinds of add-in; telephony is the only kind defined.
 */
namespace WorkSpacesClient.Common.UseCases.AddInsUseCase.Data
{
    public enum AddInType
    {
        TELEPHONY
    }
}
