/*
 * Drives the home page list of upcoming event sales. ModelActive loads the saved token on the main
 * thread and sends the user to login when there is none. It then either pulls fresh data from the
 * API right after a login or fills the list from the local database. When online, ReloadData
 * replaces the stored sales, their tickets, a server timestamp and the profile; when offline it
 * probes the connection and falls back to cached sales. Both paths show events dated from one day
 * before now onward, sorted by date, and share the Status flags JustLogIn and IsConnected.
 */
using Ralretix.Engine;
using Ralretix.Models;
using Ralretix.Services;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Net;
using System.Threading.Tasks;
using Xamarin.Essentials;
using Xamarin.Forms;

namespace Ralretix.ViewModels
{
    public class HomePageModel : BindableObject
    {
        private bool _isRefreshing;
        private bool _isBusy;
        private Token _token;
        private ObservableCollection<Sale> _sales;
        private ApiRalretixService _apiService;
        private Sale _saleSelected;

        public bool IsRefreshing
        {
            get => _isRefreshing;
            set
            {
                _isRefreshing = value;
                OnPropertyChanged(nameof(IsRefreshing));
            }
        }
        public bool IsBusy
        {
            get => _isBusy;
            set
            {
                if (_isBusy != value)
                {
                    _isBusy = value;
                    OnPropertyChanged(nameof(IsBusy));
                }
            }
        }
        public Command RefreshCommand { get; }
        public Command OnEventSelected { get; set; }
        public Sale SaleSelected
        {
            get { return _saleSelected; }
            set
            {
                _saleSelected = value;
                OnPropertyChanged(nameof(SaleSelected));
            }
        }
        public ObservableCollection<Sale> Sales
        {
            get { return _sales; }
            set
            {
                if (value != _sales)
                {
                    _sales = value;
                    OnPropertyChanged(nameof(Sales));
                }
            }
        }
        public HomePageModel()
        {
            _apiService = new ApiRalretixService();
            OnEventSelected = new Command(() => Eventselected());
            RefreshCommand = new Command(RefreshDataAsync);
        }

        /// <summary>
        /// Bound to pull-to-refresh; IsRefreshing is cleared only after ReloadData completes, so
        /// the indicator covers the whole reload.
        /// </summary>
        async void RefreshDataAsync()
        {
            IsRefreshing = true;
            await ReloadData();
            IsRefreshing = false;
        }

        async void Eventselected()
        {
            if (_saleSelected != null)
            {
                // Clears every stored preference before saving the selected sale id under "Id",
                // which EventPageModel reads back with a default of 0.
                Preferences.Clear();
                Preferences.Set("Id", _saleSelected.SaleId);
                await Shell.Current.GoToAsync("Event");
                SaleSelected = null;
            }
        }
        /// <summary>
        /// Returns a completed task at once; the real work is queued on the main thread, so
        /// awaiting callers do not wait for the load.
        /// </summary>
        public Task ModelActive()
        {
            Device.BeginInvokeOnMainThread(async () =>
            {
                _token = await App.Database.GetTokenAsync();
                Sales = new ObservableCollection<Sale>();
                if (_token == null)
                {
                    await Shell.Current.GoToAsync("Login");
                }

                // Right after login the list comes from the API; otherwise it comes from the local
                // database without a network call. JustLogIn is reset afterwards either way.
                if (Status.JustLogIn)
                {
                    await Task.Delay(100);
                    await ReloadData();
                }
                else
                {
                    var eventSales = await App.Database.GetSalesAsync();
                    if (Sales.Count > 0)
                        Sales.Clear();

                    // Keeps events dated no earlier than 24 hours before now: at noon UTC, an
                    // event at 13:00 the previous day is shown, one at 11:00 the previous day is
                    // not.
                    foreach (var sale in eventSales.Where(x => x.EventDate >= DateTime.UtcNow.AddDays(-1)).OrderBy(x => x.EventDate))
                        Sales.Add(sale);

                }
                Status.JustLogIn = false;
            });
            return Task.CompletedTask;
        }

        async Task ReloadData()
        {
            if (Status.IsConnected)
            {
                try
                {
                    var getEvents = await _apiService.GetSales(_token.access_token);

                    // NoContent is treated like OK; its empty body deserializes to null, which
                    // leads to the else branch that empties the list.
                    if (getEvents.StatusCode == HttpStatusCode.OK || getEvents.StatusCode == HttpStatusCode.NoContent)
                    {
                        IsBusy = true;

                        var getsales = JsonConvert.DeserializeObject<List<Sale>>(await getEvents.Content.ReadAsStringAsync());

                        // Stored sales are deleted before any new ones are saved, so the cache
                        // reflects the latest response, including an empty one.
                        await App.Database.DeleteSalesAsync();

                        if (getsales != null && getsales.Count > 0)
                        {
                            await App.Database.SaveSalesAsync(getsales);

                            foreach (var sale in getsales)
                            {
                                // Tickets are requested per sale, with the sale id passed through
                                // Encript.StringToHex. A non-OK response leaves that sale's stored
                                // tickets untouched, since deletion happens only inside the OK
                                // branch.
                                var getTickets = await _apiService.GetTickets(_token.access_token, Encript.StringToHex(sale.SaleId.ToString()));

                                if (getTickets.StatusCode == HttpStatusCode.OK)
                                {
                                    await App.Database.DeletralreTixsAsync(sale.SaleId);
                                    var tickets = JsonConvert.DeserializeObject<List<Ticket>>(await getTickets.Content.ReadAsStringAsync());
                                    await App.Database.SavralreTixsAsync(tickets);
                                }
                            }

                            if (Sales.Count > 0)
                                Sales.Clear();

                            foreach (var sale in getsales.Where(x => x.EventDate >= DateTime.UtcNow.AddDays(-1)).OrderBy(x => x.EventDate))
                                Sales.Add(sale);

                            var getTimeStamp = await _apiService.GetTimeStamp();
                            var time = JsonConvert.DeserializeObject<TimeStamp>(await getTimeStamp.Content.ReadAsStringAsync());
                            // difference is the device clock minus the network time; a device two
                            // minutes fast stores a difference of plus two minutes.
                            time.difference = DateTime.UtcNow.Subtract(time.NetworkTime);
                            await App.Database.DeleteTimestampAsync();
                            await App.Database.SaveTimestampAsync(time);
                        }
                        else
                            Sales.Clear();

                        // The profile is refreshed on any OK or NoContent response, whether or not
                        // sales came back.
                        var getProfile = await _apiService.GetProfile(_token.access_token);
                        if (getProfile.StatusCode == HttpStatusCode.OK)
                        {
                            var user = JsonConvert.DeserializeObject<Profile>(await getProfile.Content.ReadAsStringAsync());
                            await App.Database.DeleteProfileAsync();
                            await App.Database.SaveProfileAsync(user);
                        }
                        IsBusy = false;
                    }
                }
                catch (Exception ex)
                {
                    // Any exception in the online path, including a null token or malformed JSON,
                    // marks the app offline, so the next reload takes the cached branch.
                    Status.IsConnected = false;
                    IsBusy = false;
                }
            }
            else
            {
                // Except right after login, the code probes with a timestamp request. If that does
                // not throw, the connection is marked restored and the user is sent to log in
                // again.
                if (!Status.JustLogIn)
                {
                    try
                    {
                        //comprueba si aun hay conexion a internet
                        await _apiService.GetTimeStamp();
                        Status.IsConnected = true;
                        await Application.Current.MainPage.DisplayAlert("Conexion Restablecida", "Se ha restablecido la conexion a internet, favor de iniciar seccion para traer sus boletos mas actuales", "OK");
                        await Shell.Current.GoToAsync("Login");
                    }
                    catch (Exception e)
                    {
                        Status.IsConnected = false;
                    }
                }

                // Whatever the probe result, the list is refilled from the database with the same
                // one-day filter and date order.
                var eventSales = await App.Database.GetSalesAsync();

                if (Sales.Count > 0)
                    Sales.Clear();

                foreach (var sale in eventSales.Where(x => x.EventDate >= DateTime.UtcNow.AddDays(-1)).OrderBy(x => x.EventDate))
                    Sales.Add(sale);
            }

        }
    }
}
