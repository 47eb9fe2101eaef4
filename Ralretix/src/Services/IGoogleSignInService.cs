/*
 * Shared-code entry points that start and end the platform's Google sign-in.
 */
namespace Ralretix.Services
{
    public interface IGoogleSignInService
    {
        void SignIn();
        void SignOut();
    }
}
