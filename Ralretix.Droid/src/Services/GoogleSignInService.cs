/*
 * Starts and ends Google sign-in on Android through the Play Services sign-in client. SignIn
 * builds options that ask for an ID token and the email, then launches the client's sign-in intent
 * from MainActivity, so the outcome comes back through that activity's activity-result handling.
 * SignOut rebuilds identical options to get a matching client and signs it out.
 */
using Android.App;
using Android.Content;
using Android.Gms.Auth.Api.SignIn;
using Ralretix.Droid;
using Ralretix.Services;

namespace Ralretix.Droid.Services
{
    public class GoogleSignInService : IGoogleSignInService
    {
        //Trigger the google signin process
        public void SignIn()
        {
            var googleSignInOptions = new GoogleSignInOptions.Builder(GoogleSignInOptions.DefaultSignIn)
                                    .RequestIdToken("YOUR_GOOGLE_WEB_CLIENT_ID.apps.googleusercontent.com")
                                    .RequestEmail()
                                    .Build();
            var googleSignInClient = GoogleSignIn.GetClient(Application.Context, googleSignInOptions);
            var signInIntent = googleSignInClient.SignInIntent;
            // Request code 1 is what the activity's result handling sees for this sign-in;
            // MainActivity.Instance must already be set when this runs.
            MainActivity.Instance.StartActivityForResult(signInIntent, 1);
        }
        //Implement our logout method
        public void SignOut()
        {
            // Same options as SignIn, so the client is built with the same sign-in configuration
            // it signs out.
            var googleSignInOptions = new GoogleSignInOptions.Builder(GoogleSignInOptions.DefaultSignIn)
                                    .RequestIdToken("YOUR_GOOGLE_WEB_CLIENT_ID.apps.googleusercontent.com")
                                    .RequestEmail()
                                    .Build();
            var googleSignInClient = GoogleSignIn.GetClient(Application.Context, googleSignInOptions);
            googleSignInClient.SignOut();
        }

    }
}
