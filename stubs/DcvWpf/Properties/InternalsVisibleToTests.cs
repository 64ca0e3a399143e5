// Stand-in for the DCV streaming client SDK for WPF (DcvWpf): lets the tests play the workspace side (internal members).
using System.Runtime.CompilerServices;

[assembly: InternalsVisibleTo("WorkSpacesClient.Tests")]
