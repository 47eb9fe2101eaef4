/*
 * Builds the page from its XAML markup and binds it to a new EventPageModel.
 */
using Ralretix.ViewModels;
using Xamarin.Forms;

namespace Ralretix
{
    public partial class EventPage : ContentPage
    {
        public EventPage()
        {
            InitializeComponent();
            BindingContext = new EventPageModel();
        }
    }
}
