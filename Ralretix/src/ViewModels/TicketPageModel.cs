/*
 * Drives the ticket screen. The constructor blocks until the sale, tickets, token and server-time
 * offset for the Id stored in Preferences have been loaded from the local database, then selects
 * the first ticket. Selecting a ticket copies its fields into bindable properties; for an owned
 * ticket with no pending transfer, it also renders the QR payload to an SKImage that the view
 * draws through OnPaint after RequestInvalidateSurface. A one-second timer rebuilds every ticket's
 * payload with a fresh TOTP code every 30 ticks. Transfer, verification-code and cancellation
 * requests send the stored access token and report back through alerts and MessagingCenter.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Threading.Tasks;
using Ralretix.Models;
using Ralretix.Services;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using OtpNet;
using SkiaSharp;
using SkiaSharp.QrCode;
using SkiaSharp.Views.Forms;
using Xamarin.Essentials;
using Xamarin.Forms;

namespace Ralretix.ViewModels
{
    public class TicketPageModel : BindableObject
    {
        /// <summary>
        /// Raised by the Image setter so that a subscribed canvas view can repaint; OnPaint then
        /// draws the new image.
        /// </summary>
        public event Action RequestInvalidateSurface;

        /// <summary>
        /// Holds the rendered QR; UpdateValues replaces it and disposes the previous one.
        /// </summary>
        SKImage _image;
        public SKImage Image
        {
            get => _image;
            set
            {
                _image = value;
                OnPropertyChanged(nameof(Image));
                // The property notification comes first, so a repaint triggered here already reads
                // the new image.
                RequestInvalidateSurface?.Invoke();
            }
        }

        int _saleId;
        public int SaleId
        {
            get => _saleId;
            set
            {
                // The setters from here on raise PropertyChanged only on a real change, so the
                // periodic UpdateValues re-copying unchanged fields does not re-notify them.
                if (_saleId != value)
                {
                    _saleId = value;
                    OnPropertyChanged(nameof(SaleId));
                }
            }
        }

        int _eventId;
        public int EventId
        {
            get => _eventId;
            set
            {
                if (_eventId != value)
                {
                    _eventId = value;
                    OnPropertyChanged(nameof(EventId));
                }
            }
        }
        /// <summary>
        /// Width of the ticket strip, at 70 units per ticket, set once in InitializeAsync.
        /// </summary>
        int _collectionViewWidth;
        public int CollectionViewWidth
        {
            get => _collectionViewWidth;
            set
            {
                if (_collectionViewWidth != value)
                {
                    _collectionViewWidth = value;
                    OnPropertyChanged(nameof(CollectionViewWidth));
                }
            }
        }

        string _barcode;
        public string Barcode
        {
            get => _barcode;
            set
            {
                if (_barcode != value)
                {
                    _barcode = value;
                    OnPropertyChanged(nameof(Barcode));
                }
            }
        }

        string _eventImage;
        public string EventImage
        {
            get => _eventImage;
            set
            {
                if (_eventImage != value)
                {
                    _eventImage = value;
                    OnPropertyChanged(nameof(EventImage));
                }
            }
        }

        string _eventName;
        public string EventName
        {
            get => _eventName;
            set
            {
                if (_eventName != value)
                {
                    _eventName = value;
                    OnPropertyChanged(nameof(EventName));
                }
            }
        }

        string _venue;
        public string Venue
        {
            get => _venue;
            set
            {
                if (_venue != value)
                {
                    _venue = value;
                    OnPropertyChanged(nameof(Venue));
                }
            }
        }

        string _city;
        public string City
        {
            get => _city;
            set
            {
                if (_city != value)
                {
                    _city = value;
                    OnPropertyChanged(nameof(City));
                }
            }
        }

        string _venueAddress;
        public string VenueAddress
        {
            get => _venueAddress;
            set
            {
                if (_venueAddress != value)
                {
                    _venueAddress = value;
                    OnPropertyChanged(nameof(VenueAddress));
                }
            }
        }

        DateTime _eventDateTime;
        public DateTime EventDateTime
        {
            get => _eventDateTime;
            set
            {
                if (_eventDateTime != value)
                {
                    _eventDateTime = value;
                    OnPropertyChanged(nameof(EventDateTime));
                }
            }
        }

        string _sectionLabel;
        public string SectionLabel
        {
            get => _sectionLabel;
            set
            {
                if (_sectionLabel != value)
                {
                    _sectionLabel = value;
                    OnPropertyChanged(nameof(SectionLabel));
                }
            }
        }

        string _seatLabel;
        public string SeatLabel
        {
            get => _seatLabel;
            set
            {
                if (_seatLabel != value)
                {
                    _seatLabel = value;
                    OnPropertyChanged(nameof(SeatLabel));
                }
            }
        }

        string _TicketQrCode;
        public string TicketQrCode
        {
            get => _TicketQrCode;
            set
            {
                if (_TicketQrCode != value)
                {
                    _TicketQrCode = value;
                    OnPropertyChanged(nameof(TicketQrCode));
                }
            }
        }

        /// <summary>
        /// Seconds left until the next code rebuild; SetTimer counts it down from 30 to 1.
        /// </summary>
        int currentSeconds;

        public int CurrentSeconds
        {
            get => currentSeconds;
            set
            {
                if (currentSeconds != value)
                {
                    currentSeconds = value;
                    OnPropertyChanged(nameof(CurrentSeconds));
                }
            }
        }

        string _accessLabel;
        public string AccessLabel
        {
            get => _accessLabel;
            set
            {

                if (_accessLabel != value)
                {
                    _accessLabel = value;
                    OnPropertyChanged(nameof(AccessLabel));
                }
            }
        }

        string _rowLabel;
        public string RowLabel
        {
            get => _rowLabel;
            set
            {
                if (_rowLabel != value)
                {
                    _rowLabel = value;
                    OnPropertyChanged(nameof(RowLabel));
                }
            }
        }

        string _blockLabel;
        public string BlockLabel
        {
            get => _blockLabel;
            set
            {
                if (_blockLabel != value)
                {
                    _blockLabel = value;
                    OnPropertyChanged(nameof(BlockLabel));
                }
            }
        }


        /// <summary>
        /// Tickets as loaded from the database; the same objects are added to Tickets, so a change
        /// through either list shows in both.
        /// </summary>
        List<Ticket> _listTickets;
        /// <summary>
        /// Holds the device-to-server clock offset read in InitializeAsync; Timed depends on it
        /// being loaded first.
        /// </summary>
        TimeStamp _timeStamp;
        System.Timers.Timer GenerateCodesTimer;
        ObservableCollection<Ticket> _tickets;
        public ObservableCollection<Ticket> Tickets
        {
            get => _tickets;
            set
            {
                if (value == _tickets) return;
                _tickets = value;
                OnPropertyChanged(nameof(Tickets));
            }
        }

        Sale _sale;
        public Sale Sale
        {
            get => _sale;
            set
            {
                _sale = value;
                OnPropertyChanged(nameof(Sale));
            }
        }

        Ticket _ticketSelected;
        public Ticket TicketSelected
        {
            // Every assignment, even of the same ticket, re-runs UpdateValues and so redraws the
            // QR.
            get => _ticketSelected;
            set
            {
                _ticketSelected = value;
                OnPropertyChanged(nameof(TicketSelected));
                UpdateValues();
            }
        }

        bool _toShow;
        public bool ToShow
        {
            get => _toShow;
            set
            {
                _toShow = value;
                OnPropertyChanged(nameof(ToShow));
            }
        }

        string _toTransfer;
        /// <summary>
        /// Label for the transfer button; Status() reads the exact text "Transferir" as 'may
        /// transfer' and any other text as 'may cancel'.
        /// </summary>
        public string ToTransfer
        {
            get => _toTransfer;
            set
            {
                _toTransfer = value;
                OnPropertyChanged(nameof(ToTransfer));
            }
        }

        string _toTransferMessage;
        public string ToTransferMessage
        {
            get => _toTransferMessage;
            set
            {
                _toTransferMessage = value;
                OnPropertyChanged(nameof(ToTransferMessage));
            }
        }

        string _ticketMessage;
        public string TicketMessage
        {
            get => _ticketMessage;
            set
            {
                _ticketMessage = value;
                OnPropertyChanged(nameof(TicketMessage));
            }
        }

        public Command TransferCommand { get; set; }

        public Command OtpCommand { get; set; }

        public Command ActionCommand { get; set; }
        public Command CancelCommand { get; set; }

        bool _toShowTicket;
        public bool ToShowTicket
        {
            get => _toShowTicket;
            set
            {
                _toShowTicket = value;
                OnPropertyChanged(nameof(ToShowTicket));
            }
        }

        bool _toShowTicketMessage;
        public bool ToShowTicketMessage
        {
            get => _toShowTicketMessage;
            set
            {
                _toShowTicketMessage = value;
                OnPropertyChanged(nameof(ToShowTicketMessage));
            }
        }

        /// <summary>
        /// Loaded in InitializeAsync; every API call in this class sends its access_token.
        /// </summary>
        Token _token;
        ApiRalretixService _apiService;
        string _fullName;
        string _emailReceptor;
        string _emailConfirmar;
        string _codigoOtp;

        public string FullName
        {
            get => _fullName;
            set
            {
                _fullName = value;
                OnPropertyChanged(nameof(FullName));
            }
        }

        public string EmailReceptor
        {
            get => _emailReceptor;
            set
            {
                _emailReceptor = value;
                OnPropertyChanged(nameof(EmailReceptor));
            }
        }

        public string EmailConfirmar
        {
            get => _emailConfirmar;
            set
            {
                _emailConfirmar = value;
                OnPropertyChanged(nameof(EmailConfirmar));
            }
        }

        public string CodigoOtp
        {
            get => _codigoOtp;
            set
            {
                _codigoOtp = value;
                OnPropertyChanged(nameof(CodigoOtp));
            }
        }



        /// <summary>
        /// Copies the selected ticket into the page's own properties and decides which transfer
        /// button to show and whether the QR or a message appears. Does nothing when no ticket is
        /// selected.
        /// </summary>
        private void UpdateValues()
        {

            if (TicketSelected == null)
            {
                return;
            }

            EventImage = TicketSelected.EventImage;
            EventName = TicketSelected.EventName;
            Venue = TicketSelected.Venue;
            City = TicketSelected.City;
            VenueAddress = TicketSelected.VenueAddress;
            EventDateTime = TicketSelected.EventDateTime;
            SectionLabel = TicketSelected.SectionLabel;
            SeatLabel = TicketSelected.SeatLabel;
            TicketQrCode = TicketSelected.TicketQrCode;
            Barcode = TicketSelected.Barcode;
            AccessLabel = TicketSelected.AccessLabel;
            RowLabel = TicketSelected.RowLabel;
            BlockLabel = TicketSelected.BlockLabel;
            SaleId = TicketSelected.SaleId;
            EventId = TicketSelected.SaleDescriptionId;

            // Status 0 is set after a successful transfer and offers "Cancelar"; -2 is set after a
            // successful cancellation and offers "Transferir" again. Other statuses, or events
            // without transfers, leave ToShow and ToTransfer as they were last set.
            if (TicketSelected.EventAllowsTicketTransfers)
            {
                switch (TicketSelected.TransferStatus)
                {
                    case 0:
                        ToShow = true;
                        ToTransfer = "Cancelar";
                        break;
                    case 1:
                        // For status 1, an owner gets the button only when
                        // IsTicketRetransferAllowed; otherwise the button hides and
                        // ToTransferMessage names ClientName. A non-owner gets no button.
                        if (TicketSelected.IsOwner)
                        {
                            if (TicketSelected.IsTicketRetransferAllowed)
                            {
                                ToShow = true;
                                ToTransfer = "Transferir";
                            }
                            else
                            {
                                ToShow = false;
                                ToTransferMessage = TicketSelected.ClientName + " te envio este boleto";
                            }
                        }
                        else
                        {
                            ToShow = false;
                        }
                        break;
                    case -2:
                        ToShow = true;
                        ToTransfer = "Transferir";
                        break;

                }
            }

            // The QR shows only when there is a payload, the user owns the ticket and no transfer
            // is pending; right after a successful transfer the status is 0, so the message branch
            // runs instead.
            if (TicketQrCode != null && TicketSelected.IsOwner && TicketSelected.TransferStatus != 0)
            {
                ToShowTicket = true;
                ToShowTicketMessage = false;
                var qrGenerator = new QRCodeGenerator();
                // ECC level Q lets a scanner still read the code with roughly a quarter of it
                // damaged.
                QRCodeData data = qrGenerator.CreateQrCode(TicketQrCode, ECCLevel.Q);
                // The QR is rendered at a fixed 1024×1024 on a transparent ground, so the page's
                // rainbow shows between the modules. OnPaint stretches it to the canvas size.
                var info = new SKImageInfo(1024, 1024);
                using var surface = SKSurface.Create(info);
                surface.Canvas.Render(data, info.Width, info.Height, SKColors.Transparent, SKColors.Black);
                // The old image is set aside and disposed only after the new one is assigned, so
                // the view is never handed a disposed image.
                var shown = _image;
                Image = surface.Snapshot();
                shown?.Dispose();
            }
            else
            {
                ToShowTicketMessage = true;
                ToShowTicket = false;
                // A non-owner sees who received the ticket; an owner with status 0 sees the
                // pending request. In any other case TicketMessage keeps its last text.
                if (!TicketSelected.IsOwner)
                {
                    TicketMessage = "Fue Transferido a " +  TicketSelected.RecipientName;
                }
                else if (TicketSelected.TransferStatus == 0)
                {
                    TicketMessage = "Solicitaste Transferir este boleto a " + TicketSelected.RecipientName;
                }
            }
        }
        bool _showBottomSheet;
        public bool ShowBottomSheet
        {
            get => _showBottomSheet;
            set
            {
                _showBottomSheet = value;
                OnPropertyChanged(nameof(ShowBottomSheet));
            }
        }
        double _height;
        /// <summary>
        /// Length of the countdown in seconds, matching the 30-second TOTP step used in Timed.
        /// </summary>
        int totalSeconds = 30;
        public TicketPageModel()
        {
            var display = DeviceDisplay.MainDisplayInfo;
            // Screen height in device-independent units: 2400 pixels at density 3 gives 800.
            _height = display.Height / display.Density;
            
            _apiService = new ApiRalretixService();

            TransferCommand = new Command(Transfer);
            OtpCommand = new Command(Otp);
            ActionCommand = new Command(Action);
            CancelCommand = new Command(CancelFrame);



            // Blocks the constructor until loading ends, so the model is fully populated when
            // construction returns; an exception from InitializeAsync comes out of Wait wrapped in
            // an AggregateException.
            Task.Run(async () => await InitializeAsync()).Wait();

        }



        async void CancelFrame()
        {
            // Asks the subscribed view to slide the bottom sheet closed; 0 is the message payload.
            MessagingCenter.Send<TicketPageModel, double>(this, "CloseTranslateBottomSheet", 0);
        }

        async void Action()
        {
            // With "Transferir" the sheet is made visible and opened to half height (0.5); with
            // any other label the user is asked to confirm, and only "Si" calls Cancel.
            if (Status())
            {
                MessagingCenter.Send<TicketPageModel, bool>(this, "ShowTranslateBottomSheet", true);
                MessagingCenter.Send<TicketPageModel, double>(this, "OpenTranslateBottomSheet", .5);
            }
            else
            {
                bool response = await Application.Current.MainPage.DisplayAlert("Cancelar", "¿Deseas cancelar la transferencia?", "Si", "No");
                if (response)
                {
                    Cancel();
                }
            }
        }

        async void Transfer()
        {

            // Needs at least two space-separated parts after trimming: "Ana" fails, "Ana Lopez"
            // passes.
            if (string.IsNullOrWhiteSpace(FullName) || FullName.Trim().Split(' ').Length < 2)
            {

                await Application.Current.MainPage.DisplayAlert("Aviso", "Por favor, ingresa tu nombre completo.", "OK");

            }
            else if (EmailReceptor == null || EmailReceptor == "")
            {

                await Application.Current.MainPage.DisplayAlert("Aviso", "Por favor ingresa el correo electrónico del receptor.", "OK");

            }
            else if (EmailConfirmar == null || EmailConfirmar == "")
            {

                await Application.Current.MainPage.DisplayAlert("Validacion", "Por favor, confirma el correo electrónico del receptor.", "OK");

            }
            else if (EmailReceptor != EmailConfirmar)
            {

                await Application.Current.MainPage.DisplayAlert("Aviso", "Los correos electrónicos no coinciden.", "OK");

            }
            else
            {

                // CodigoOtp is sent as entered, even if empty or null; a 409 reply is the one
                // shown as a wrong code.
                TransferRequest transferRequest = new TransferRequest();
                transferRequest.addresseeEmail = EmailReceptor;
                transferRequest.addresseeName = FullName;
                transferRequest.salralreTixId = TicketSelected.SaleDescriptionId;
                transferRequest.verificationCode = CodigoOtp;

                HttpResponseMessage response;
                // A request that cannot reach the server is told as a connection problem.
                try { response = await _apiService.PostTransfer(_token.access_token, transferRequest); }
                catch (Exception)
                {
                    await Application.Current.MainPage.DisplayAlert("Aviso", "No se pudo transferir el boleto. Revisa tu conexión a internet e inténtalo de nuevo.", "OK");
                    return;
                }

                // A 400 body is expected to be JSON with a "message" field, whose text is appended
                // to the alert.
                if (response.IsSuccessStatusCode)
                {

                    await Application.Current.MainPage.DisplayAlert("Transferido", "El boleto fue transferido exitosamente.", "OK");
                    // Called without await; it runs up to its first await, and the rest continues
                    // after this method returns.
                    UpdateDataTransfer();

                }
                else if (response.StatusCode == HttpStatusCode.BadRequest)
                {

                    var jsonResponse = await response.Content.ReadAsStringAsync();
                    var json = JsonConvert.DeserializeObject<JObject>(jsonResponse);
                    var message = json["message"].ToString();

                    await Application.Current.MainPage.DisplayAlert("Aviso", "No se pudo transferir el boleto. " + message, "OK");
                }
                else if (response.StatusCode == HttpStatusCode.Conflict)
                {

                    await Application.Current.MainPage.DisplayAlert("Aviso", "No se pudo transferir el boleto. Verifica el código ingresado.", "OK");

                }
                else
                {

                    await Application.Current.MainPage.DisplayAlert("Aviso", "No se pudo transferir el boleto. Error: " + response.StatusCode + ", Revisa tu conexión a internet e inténtalo de nuevo.", "OK");

                }

            }

        }

        /// <summary>
        /// Mirrors a successful transfer locally: it names the recipient, clears the form, marks
        /// the ticket pending (0), saves it, closes and hides the sheet, then re-runs UpdateValues,
        /// which now shows "Cancelar" and the pending-request message instead of the QR.
        /// </summary>
        async void UpdateDataTransfer()
        {
            // Must run before FullName is cleared, since it copies that value.
            TicketSelected.RecipientName = FullName;
            EmailReceptor = "";
            EmailConfirmar = "";
            FullName = "";
            CodigoOtp = "";
            TicketSelected.TransferStatus = 0;
            await App.Database.UpdatralreTixAsync(TicketSelected);
            MessagingCenter.Send<TicketPageModel, double>(this, "CloseTranslateBottomSheet", 0);

            MessagingCenter.Send<TicketPageModel, bool>(this, "ShowTranslateBottomSheet", false);
            UpdateValues();
        }

        /// <summary>
        /// Asks the server to email a verification code for the selected ticket, sending its
        /// SaleDescriptionId as a string; the user then enters that code into CodigoOtp for
        /// Transfer.
        /// </summary>
        async void Otp()
        {

            HttpResponseMessage response;
            // A request that cannot reach the server is told as a connection problem.
            try { response = await _apiService.PostTransferOtp(_token.access_token, TicketSelected.SaleDescriptionId.ToString()); }
            catch (Exception)
            {
                await Application.Current.MainPage.DisplayAlert("Aviso", "No se pudo enviar el código de verificación. Revisa tu conexión a internet e inténtalo de nuevo.", "OK");
                return;
            }

            if (response.IsSuccessStatusCode)
            {
                await Application.Current.MainPage.DisplayAlert("Enviado", "Te enviamos un correo electrónico con el código de verificación para transferir este boleto.", "OK");
            }
            else if (response.StatusCode == HttpStatusCode.BadRequest)
            {

                // Same handling as in Transfer: the server's "message" text is appended to the
                // alert.
                var jsonResponse = await response.Content.ReadAsStringAsync();
                var json = JsonConvert.DeserializeObject<JObject>(jsonResponse);
                var message = json["message"].ToString();

                await Application.Current.MainPage.DisplayAlert("Aviso", "No se pudo enviar el código de verificación. " + message, "OK");

            }
            else
            {

                await Application.Current.MainPage.DisplayAlert("Aviso", "No se pudo enviar el código de verificación. Error: " + response.StatusCode + "  Revisa tu conexión a internet e inténtalo de nuevo.", "OK");

            }
        }

        /// <summary>
        /// Order matters: _token and _timeStamp must be loaded and Tickets filled before
        /// TicketSelected is set and Timed runs, since UpdateValues and Timed read them.
        /// </summary>
        async Task InitializeAsync()
        {
            ToShowTicket = true;
            ToShow = false;
            ToShowTicketMessage = false;
            ShowBottomSheet = false;
            // Falls back to 0 when no Id has been stored.
            var Id = Preferences.Get("Id", 0);
            Sale = await App.Database.GetSaleAsync(Id);
            Tickets = new ObservableCollection<Ticket>();
            _token = await App.Database.GetTokenAsync();

            _listTickets = await App.Database.GetTicketsAsync(Id);
            _timeStamp = await App.Database.GetTimeStampAsync();

            for (var i = 0; i < _listTickets.Count; i++)
            {
                // Positions are 1-based: with three tickets, Index runs 1, 2, 3.
                _listTickets[i].Index = i + 1;
            }
            foreach (var ticket in _listTickets)
            {
                Tickets.Add(ticket);
            }

            // Three tickets give a width of 210.
            CollectionViewWidth = _listTickets.Count * 70;

            // Needs at least one ticket; on an empty list First throws InvalidOperationException.
            TicketSelected = Tickets.First();
            SetTimer();
            // Builds the first payloads right away rather than waiting for the timer.
            Timed();
        }

        public void OnPaint(SKPaintSurfaceEventArgs args)
        {
            var info = args.Info;
            var surface = args.Surface;
            var canvas = surface.Canvas;

            // Cleared on every paint, so a null Image leaves the surface blank.
            canvas.Clear();

            if (Image != null)
            {
                // Fills the whole canvas without keeping the aspect ratio, so a non-square canvas
                // stretches the square QR.
                var rect = new SKRect(0, 0, info.Width, info.Height);

                canvas.DrawImage(Image, rect);
            }
        }

        /// <summary>
        /// Ticks every second and returns true, so the timer never stops. The countdown goes from 30
        /// to 1, then resets to 30 and rebuilds the codes: once every 30 ticks, the codes' step.
        /// The first rebuild happens on the first tick, because CurrentSeconds starts at 0.
        /// </summary>
        void SetTimer()
        {
            Device.StartTimer(TimeSpan.FromSeconds(1), () =>
            {
                if (CurrentSeconds > 1)
                    CurrentSeconds--;
                else
                {
                    // The countdown is reset before Timed, so it already reads 30 while the codes
                    // are rebuilt.
                    CurrentSeconds = totalSeconds;
                    Timed();
                }
                return true;
            });
        }
        void Timed()
        {
            

            // Takes off the stored offset (device less server) so the code follows server time
            // rather than device time.
            var serverTime = DateTime.UtcNow.Subtract(_timeStamp.difference);

            // The key bytes come from a Base32 text; with step 30 and size 8, the code has 8
            // digits and changes each time Unix time crosses a multiple of 30 seconds.
            byte[] bytes = Base32Encoding.ToBytes("BASE32SECRETPLACEHOLDER");
            var totp = new Totp(bytes, step: 30, totpSize: 8);
            // On a UTC time, ComputeTotp counts 30-second steps since the Unix epoch.
            var token = totp.ComputeTotp(serverTime);

            foreach (var tic in Tickets)
            {

                // Payload layout is "1." + barcode + "-" + Unix seconds + "-" + code; for barcode
                // "7731" it reads "1.7731-S-T", with S the server-time seconds and T the 8-digit
                // code. serverTime has Kind Utc, so the DateTimeOffset has zero offset.
                tic.TicketQrCode = "1." + tic.Barcode + "-" + new DateTimeOffset(serverTime).ToUnixTimeSeconds() + "-" + token;
            }


            // Built from _barcode, the selected ticket's barcode; UpdateValues then copies the
            // selected ticket's freshly updated payload back and redraws its QR.
            TicketQrCode = "1." + _barcode + "-" + new DateTimeOffset(serverTime).ToUnixTimeSeconds() + "-" + token;
            UpdateValues();
        }

        /// <summary>
        /// Action uses this to choose between opening the transfer sheet and offering cancellation.
        /// </summary>
        public bool Status()
        {
            return ToTransfer == "Transferir";
        }

        /// <summary>
        /// Withdraws the pending transfer of the selected ticket. On success it sets the status to
        /// -2 and saves it, so UpdateValues shows "Transferir" again and, for the owner, the QR.
        /// </summary>
        public async void Cancel()
        {

            HttpResponseMessage response;
            // A request that cannot reach the server is told as a connection problem.
            try { response = await _apiService.DeleteTransfer(_token.access_token, TicketSelected.SaleDescriptionId.ToString()); }
            catch (Exception)
            {
                await Application.Current.MainPage.DisplayAlert("Aviso", "No se pudo cancelar la transferencia, revisa tu conexión a internet e intentalo de nuevo", "OK");
                return;
            }

            if (response.IsSuccessStatusCode)
            {
                await Application.Current.MainPage.DisplayAlert("Cancelado", "La transferencia fue cancelada exitosamente.", "OK");
                TicketSelected.TransferStatus = -2;
                await App.Database.UpdatralreTixAsync(TicketSelected);
                UpdateValues();

            }
            else if (response.StatusCode == HttpStatusCode.BadRequest)
            {
                // Same handling as in Transfer: the server's "message" text is appended to the
                // alert.
                var jsonResponse = await response.Content.ReadAsStringAsync();
                var json = JsonConvert.DeserializeObject<JObject>(jsonResponse);
                var message = json["message"].ToString();
                await Application.Current.MainPage.DisplayAlert("Aviso", "No se pudo cancelar la transferencia. " + message, "OK");
            }
            else
            {

                await Application.Current.MainPage.DisplayAlert("Aviso", "No se pudo cancelar la transferencia, Error: " + response.StatusCode.ToString() + ", revisa tu conexión a internet e intentalo de nuevo", "OK");
            }
        }

    }
}
