/*
 * The login page builds its LoginPageModel once, binds to it, and re-runs the model's ModelActive
 * on every appearance, not only the first.
 */
using Ralretix.ViewModels;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Ralretix
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class LoginPage : ContentPage
    {
        LoginPageModel viewModel;

        public LoginPage()
        {
            InitializeComponent();
            viewModel = new LoginPageModel();
            BindingContext = viewModel;
        }

        protected override async void OnAppearing()
        {
            base.OnAppearing();
            await viewModel.ModelActive();
        }
    }
}
