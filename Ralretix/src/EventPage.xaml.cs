namespace Ralretix
{
	using global::Xamarin.Forms;
	
	public partial class EventPage : global::Xamarin.Forms.ContentPage
	{
		
		public EventPage()
		{
			InitializeComponent();
			// All XAML bindings, Sale.* and TicketSelected, resolve against this model.
			this.BindingContext = new global::Ralretix.ViewModels.EventPageModel();
		}
	}
}
