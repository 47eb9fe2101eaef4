using Xamarin.Forms;
using Xamarin.Forms.Xaml;

using Ralretix.Models;
using Ralretix.Services;
using Ralretix.Views;
using System.Globalization;

namespace Ralretix
{
    public partial class App : Application
    {
        /// <summary>
        /// One shared ApiServices instance for the whole app, reachable from any page or view model
        /// through App.
        /// </summary>
        public static ApiServices apiServices = new ApiServices();

        /// <summary>
        /// Static state that lives for the app's lifetime and is visible to every page.
        /// </summary>
        public static Reservas Reservas;
        public static Tickets Tickets;

        public static RegionInfo MyRegion;

        public App()
        {
            InitializeComponent();

            // The app always starts at the login page.
            MainPage = new LoginCasaPage();
        }

        protected override void OnStart()
        {
        }

        protected override void OnSleep()
        {
        }

        protected override void OnResume()
        {
        }
    }
}
