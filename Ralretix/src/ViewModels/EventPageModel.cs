/*
 * Backs the event page for the sale whose id the home page saved under the "Id" preference. The
 * sale is loaded from the local database, and the model decides whether its tickets may be shown,
 * setting an error message when they may not. The constructor blocks until that load finishes, so
 * Sale, HasTicket and ErrorMessage are already set before any binding reads them. The ticket
 * command only navigates to the Ticket route.
 */
using Ralretix.Engine;
using Ralretix.Models;
using Ralretix.Services;
using Newtonsoft.Json;
using System;
using System.Threading.Tasks;
using Xamarin.Essentials;
using Xamarin.Forms;

namespace Ralretix.ViewModels
{
    public class EventPageModel : BindableObject
    {
        private string _errorMessage;
        private bool _hasTicket;

        public string ErrorMessage
        {
            get => _errorMessage;
            set
            {
                if (_errorMessage != value)
                {
                    _errorMessage = value;
                    OnPropertyChanged(nameof(ErrorMessage));
                }
            }
        }

        public bool HasTicket
        {
            get => _hasTicket;
            set
            {
                if (_hasTicket != value)
                {
                    _hasTicket = value;
                    OnPropertyChanged(nameof(HasTicket));
                }
            }
        }

        public Command TicketSelected { get; set; }

        private Sale _sale;
        public Sale Sale
        {
            get { return _sale; }
            set
            {
                _sale = value;

                OnPropertyChanged(nameof(Sale));
            }
        }

        public EventPageModel()
        {
            Task.Run(async () => { await InitializeAsync(); }).Wait();
            TicketSelected = new Command(() => Ticketselected());
        }

        async void Ticketselected()
        {
            await Shell.Current.GoToAsync("Ticket");
        }

        private async Task InitializeAsync()
        {
            // Starts as true and is turned off by the first failing check. Payment takes
            // precedence: an unpaid sale shows the payment message even when download is also
            // unavailable.
            HasTicket = true;

            // Falls back to 0 when no id has been stored.
            int selectedEventId = Preferences.Get("Id", 0);
            Sale = await App.Database.GetSaleAsync(selectedEventId);

            if (!Sale.IsPaymentCompleted)
            {
                HasTicket = false;
                ErrorMessage = $@"Para ver tus boletos, favor de terminar de pagarlos.";
            }
            else if (!Sale.IsDownloadAvailable)
            {
                HasTicket = false;
                ErrorMessage = $@"Tus boletos estaran disponibles para descargar {Sale.HoursBeforralreTixCanBeDownloaded} Horas antes del Evento.";
            }
        }
    }
}
