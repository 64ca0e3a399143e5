using System.Runtime.CompilerServices;

[assembly: InternalsVisibleTo("WorkSpacesClient.Tests")]
