/*
 * Creates a view model once per page and binds the XAML to it, then on every appearance runs the
 * model's ModelActive on a pool thread while the UI thread waits.
 */
using System;
using FFImageLoading.Forms;
using System.Threading.Tasks;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using Ralretix.ViewModels;

namespace Ralretix
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class LoginMailPage: ContentPage
    {
        LoginMailPageModel viewModel; 
        public LoginMailPage()
        {
            InitializeComponent();
            viewModel = new LoginMailPageModel();
            BindingContext = viewModel; 
        }
        protected override void OnAppearing()
        {
            base.OnAppearing();

            // Wait blocks OnAppearing until ModelActive completes, and any exception it throws is
            // rethrown here wrapped in an AggregateException.
            Task.Run(async () => {
                await viewModel.ModelActive();
            }).Wait();
        }
    }
}
