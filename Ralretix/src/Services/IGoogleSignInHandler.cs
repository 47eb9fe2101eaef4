namespace Ralretix.Services
{
    /// <summary>
    /// Sender of the "GoogleSignIn" message that carries the account signed in on the platform.
    /// </summary>
    public interface IGoogleSignInHandler
    {
    }
}
