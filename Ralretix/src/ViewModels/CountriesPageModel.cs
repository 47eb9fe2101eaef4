/*
 * Stores the country picked on this page as the settings record and then moves to the login route.
 * Separately, on the first appearance only, it skips straight to login when saved settings already
 * hold a country.
 */
using Ralretix.Engine;
using Ralretix.Models;
using System;
using System.Threading.Tasks;
using Xamarin.Essentials;
using Xamarin.Forms;

namespace Ralretix.ViewModels
{
    public class CountriesPageModel
    {
        /// <summary>
        /// Static, so the saved-settings check runs once per process rather than once per page
        /// instance or per appearance.
        /// </summary>
        private static bool _hasChecked = false;
        public Command SelectCountryCommand { get; set; }

        public CountriesPageModel()
        {
            SelectCountryCommand = new Command<string>(SelectCountry);
        }

        private async void SelectCountry(string selected)
        {
            Settings settings = new Settings
            {
                countrySelected = selected,
                id = 0
            };

            await App.Database.SaveSettingsAsync(settings);

            await Shell.Current.GoToAsync("Login");
        }

        public static async Task OnAppearing()
        {
            if (!_hasChecked)
            {
                _hasChecked = true;
                await InitializeAsync();
            }
        }

        private static async Task InitializeAsync()
        {
            // Navigates only when a settings row exists and its country is non-null; otherwise the
            // user stays here to choose.
            if (await App.Database.GetSettingsAsync() is Settings settings)
                if (settings.countrySelected != null)
                    await Shell.Current.GoToAsync("Login");
        }
    }
}
