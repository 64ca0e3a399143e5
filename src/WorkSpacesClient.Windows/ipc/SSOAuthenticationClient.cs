namespace WorkSpacesClient.Windows.ipc;

/// <summary>
/// The caller's side of <see cref="SSOAuthenticationServer"/>: the client instance the identity provider's redirect
/// starts uses it to pass the sign-in answer to the waiting instance.
/// </summary>
public class SSOAuthenticationClient
{
}
