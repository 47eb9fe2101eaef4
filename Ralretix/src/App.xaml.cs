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
        /// One shared ApiRalretixService instance for the whole app, reachable from any page or view
        /// model through App.
        /// </summary>
        public static ApiRalretixService apiServices = new ApiRalretixService();

        /// <summary>
        /// Static state that lives for the app's lifetime and is visible to every page.
        /// </summary>
        public static Reservas Reservas;
        public static Ticket Tickets;

        static RalretixDatabase database;

        /// <summary>
        /// The local store, opened on first use in the app's data folder.
        /// </summary>
        public static RalretixDatabase Database =>
            database ?? (database = new RalretixDatabase(System.IO.Path.Combine(
                System.Environment.GetFolderPath(System.Environment.SpecialFolder.LocalApplicationData), "Ralretix.db3")));

        public static RegionInfo MyRegion;

        public App()
        {
            InitializeComponent();

            // The app starts at the Shell's first item, the country page, which skips itself once
            // a country is saved.
            MainPage = new AppShell();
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
