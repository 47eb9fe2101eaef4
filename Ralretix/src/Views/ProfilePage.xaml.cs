/*
 * Code-behind for the profile view: it creates a ProfilePageModel as the binding context once and
 * awaits its InitializeAsync every time the page appears, not just the first.
 */
using Ralretix.ViewModels;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Ralretix.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class ProfilePage : ContentPage
    {
        ProfilePageModel viewModel;

        public ProfilePage()
        {
            InitializeComponent();
            viewModel = new ProfilePageModel();
            BindingContext = viewModel;
        }

        protected override async void OnAppearing()
        {
            base.OnAppearing();
            await viewModel.InitializeAsync();
        }
    }
}
