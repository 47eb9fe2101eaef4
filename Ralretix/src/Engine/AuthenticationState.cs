using Xamarin.Auth;

namespace Ralretix.Engine
{
    /// <summary>
    /// The Google authenticator in flight, kept for the page that receives the redirect.
    /// </summary>
    public static class AuthenticationState
    {
        public static OAuth2Authenticator Authenticator;
    }
}
