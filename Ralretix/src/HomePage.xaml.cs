/*
 * Creates one HomePageModel as the page's binding context and awaits its ModelActive each time the
 * page appears, so the model and its state live as long as this page instance.
 */
using Ralretix.ViewModels;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Ralretix
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class HomePage : ContentPage
    {
        HomePageModel viewModel;

        public HomePage()
        {
            InitializeComponent();
            viewModel = new HomePageModel();
            BindingContext = viewModel;
        }

        protected override async void OnAppearing()
        {
            base.OnAppearing();
            await viewModel.ModelActive();
        }
    }
}
