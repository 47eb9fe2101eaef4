/*
 * Xamarin page that sets a new CountriesPageModel as its binding context and awaits
 * CountriesPageModel.OnAppearing whenever the page appears.
 */
using Ralretix.ViewModels;
using Xamarin.Forms;

namespace Ralretix
{
    public partial class CountriesPage : ContentPage
    {
        public CountriesPage()
        {
            InitializeComponent();
            BindingContext = new CountriesPageModel();
        }
        
        protected async override void OnAppearing()
        {
            await CountriesPageModel.OnAppearing();
        }
    }
}
