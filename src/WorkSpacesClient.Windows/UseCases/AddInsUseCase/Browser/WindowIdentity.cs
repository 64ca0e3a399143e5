/*
 * Wraps a native window handle as an IWindowIdentity, and ToString prints the handle's numeric
 * value.
 */
namespace WorkSpacesClient.Windows.UseCases.AddInsUseCase.Browser
{
    public class WindowIdentity : Common.UseCases.AddInsUseCase.Browser.IWindowIdentity
    {
        public nint WinHandle { get; }

        public WindowIdentity(nint hWnd)
        {
            this.WinHandle = hWnd;
        }

        public override string ToString()
        {
            return $"{this.WinHandle}";
        }
    }
}
