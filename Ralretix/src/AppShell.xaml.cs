/*
 * Registers named page routes, logs navigation to the Profile route, and on logout signs out of
 * the Google sign-in service before returning to Login.
 */
using Ralretix.Engine;
using Ralretix.Views;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Ralretix
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class AppShell : Shell
    {
        public AppShell()
        {
            InitializeComponent();

            // Registration must precede any GoToAsync call that uses these names.
            Routing.RegisterRoute("Login", typeof(LoginPage));
            Routing.RegisterRoute("Mail", typeof(LoginMailPage));
            Routing.RegisterRoute("Home", typeof(HomePage));
            Routing.RegisterRoute("Register", typeof(RegisterPage));
            Routing.RegisterRoute("Event", typeof(EventPage));
            Routing.RegisterRoute("Ticket", typeof(TicketPage));
            Routing.RegisterRoute("Profile", typeof(ProfilePage));

            Navigating += OnShellNavigating;
        }

        private void OnShellNavigating(object sender, ShellNavigatingEventArgs e)
        {
            // Matches only the exact absolute string "//Profile"; a relative "Profile" navigation
            // does not match.
            if (e.Target.Location.OriginalString == "//Profile")
            {
                System.Console.WriteLine("Profile");
            }

        }

        private async void OnLogoutClicked(object sender, System.EventArgs e)
        {
            // Sign-out runs only when the login type is 3 on Android; otherwise navigation
            // proceeds directly.
            if (Status.LogInType == 3 && Device.RuntimePlatform == Device.Android)
            {
                DependencyService.Get<Services.IGoogleSignInService>().SignOut();
            }

            // The "//" prefix makes this absolute, resetting the navigation stack rather than
            // pushing onto it.
            await Current.GoToAsync("//Login");
        }
    }
}
