/*
 * Builds the page from its compiled XAML, then binds the page to a new RegisterModel.
 */
using Ralretix.ViewModels;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Ralretix
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class RegisterPage : ContentPage
    {
        public RegisterPage()
        {
            InitializeComponent();
            // Each page instance gets its own model, so no state is shared between pages.
            BindingContext = new RegisterModel();
            
        }
    }
}
