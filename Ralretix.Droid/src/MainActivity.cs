using Android.App;
using Android.Content;
using Android.Content.PM;
using Android.Gms.Auth.Api.SignIn;
using Android.Gms.Common.Apis;
using Android.OS;
using Ralretix.Droid.Services;
using Ralretix.Services;
using Xamarin.Forms;

namespace Ralretix.Droid
{
    [Activity(Label = "Ralretix", MainLauncher = true, ConfigurationChanges = ConfigChanges.ScreenSize | ConfigChanges.Orientation | ConfigChanges.UiMode | ConfigChanges.ScreenLayout | ConfigChanges.SmallestScreenSize)]
    public class MainActivity : global::Xamarin.Forms.Platform.Android.FormsAppCompatActivity, IGoogleSignInHandler
    {
        /// <summary>
        /// The running activity; GoogleSignInService starts the account picker from it.
        /// </summary>
        public static MainActivity Instance { get; private set; }

        protected override void OnCreate(Bundle savedInstanceState)
        {
            base.OnCreate(savedInstanceState);
            Instance = this;

            global::Xamarin.Forms.Platform.Android.Forms.Init(this, savedInstanceState);

            // The activity is the sender of the "GoogleSignIn" message, and LoginPageModel
            // subscribes with the same instance.
            DependencyService.RegisterSingleton<IGoogleSignInHandler>(this);
            DependencyService.Register<IGoogleSignInService, GoogleSignInService>();
            DependencyService.Register<IBrightnessService, BrightnessService>();

            LoadApplication(new App());
        }

        /// <summary>
        /// Request code 1 is GoogleSignInService's account picker: its account goes to
        /// LoginPageModel as the "GoogleSignIn" message. A cancelled picker sends nothing.
        /// </summary>
        protected override async void OnActivityResult(int requestCode, Result resultCode, Intent data)
        {
            base.OnActivityResult(requestCode, resultCode, data);
            if (requestCode != 1)
                return;
            try
            {
                var account = await GoogleSignIn.GetSignedInAccountFromIntentAsync(data);
                MessagingCenter.Send<IGoogleSignInHandler, (string, string, string, string, string)>(this, "GoogleSignIn",
                    (account.IdToken, account.Email, account.GivenName, account.FamilyName, account.Id));
            }
            catch (ApiException)
            {
            }
        }
    }
}
