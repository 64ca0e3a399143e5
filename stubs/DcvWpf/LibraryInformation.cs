// Stand-in for the DCV streaming client SDK for WPF (DcvWpf): the library's version information.
namespace DcvWpf
{
    public sealed class LibraryInformation
    {
        public Version ClientVersion => typeof(LibraryInformation).Assembly.GetName().Version;
    }
}
