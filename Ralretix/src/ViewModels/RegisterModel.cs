/*
 * Collects registration data, checks it locally, posts it through ApiRalretixService and, on
 * success, stores the returned token and moves to the Home route. Construction starts loading the
 * state list for the picker in the background. Registrar runs its checks in a fixed order and
 * stops at the first failure with its own alert; the network is touched only after every check
 * passes.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Net.Http;
using System.Text.RegularExpressions;
using System.Threading.Tasks;
using Ralretix.Models;
using Ralretix.Services;
using Newtonsoft.Json;
using Xamarin.Forms;

namespace Ralretix.ViewModels
{
    /// <summary>
    /// View model for the registration form. The state list is requested as the view model is
    /// built and bound when it arrives, without holding up the page's creation.
    /// </summary>
    public class RegisterModel : BindableObject
    {
        public Command RegresarCommand { get; set; }


        public Command RegisterCommand { get; set; }

        string _names;
        public string Names
        {
            get => _names;
            set
            {
                _names = value;
                OnPropertyChanged(nameof(Names));
            }
        }

        string _lastnames;

        public string LastNames
        {
            get => _lastnames;
            set
            {
                _lastnames = value;
                OnPropertyChanged(nameof(LastNames));
            }
        }

        ObservableCollection<State> _states;
        public ObservableCollection<State> States
        {
            get => _states;
            set
            {
                // Reference comparison: assigning the same collection instance raises no
                // notification.
                if (value == _states) return;
                _states = value;
                OnPropertyChanged(nameof(States));
            }
        }

        State _state;
        public State State
        {
            get => _state;
            set
            {
                if (value == _state) return;
                _state = value;
                OnPropertyChanged(nameof(State));
            }
        }

        string _email;
        public string Email
        {
            get => _email;
            set
            {
                _email = value;
                OnPropertyChanged(nameof(Email));
            }
        }

        string _emailConfirm;
        public string EmailConfirm
        {
            get => _emailConfirm;
            set
            {
                _emailConfirm = value;
                OnPropertyChanged(nameof(EmailConfirm));
            }
        }

        string _pass;
        public string Pass
        {
            get => _pass;
            set
            {
                _pass = value;
                OnPropertyChanged(nameof(Pass));
            }
        }

        string _passConfirm;
        public string PassConfirm
        {
            get => _passConfirm;
            set
            {
                _passConfirm = value;
                OnPropertyChanged(nameof(PassConfirm));
            }
        }

        /// <summary>
        /// Created once in the constructor and shared by the registration request and the state
        /// lookup.
        /// </summary>
        ApiRalretixService _apiService;

        public RegisterModel()
        {
            RegresarCommand = new Command(Regresar);
            RegisterCommand = new Command(Registrar);
            _apiService = new ApiRalretixService();
            // Not awaited: the picker fills in when the states arrive, and the UI thread is not
            // held during the request.
            _ = InitializeAsync();
        }

        async void Registrar()
        {
            // Only null counts as missing here; an empty string passes this check and is caught
            // later by the regex for Email or the 8-character rule for Pass, while empty names go
            // through.
            if (Names == null || LastNames == null || State == null || Email == null || EmailConfirm == null || Pass == null || PassConfirm == null)
            {
                await Application.Current.MainPage.DisplayAlert("Campos Vacios", "Por favor llene todos los campos", "OK");
                return;
            }

            if (!Regex.IsMatch(Email, @"^\w+([-+.']\w+)*@\w+([-.]\w+)*\.\w+([-.]\w+)*$"))
            {
                await Application.Current.MainPage.DisplayAlert("Email Inavalido", "Correo ingresado no es uno valido", "OK");
                return;
            }

            if (Email != EmailConfirm)
            {
                await Application.Current.MainPage.DisplayAlert("Email Invalido", "Los correos no coinciden", "OK");
                return;
            }

            // Pass is non-null here, so Length is defined: a 7-character password is rejected, 8
            // or more passes.
            if (Pass.Length < 8)
            {
                await Application.Current.MainPage.DisplayAlert("Contraseña Invalida", "La contraseña debe tener al menos 8 caracteres", "OK");
                return;
            }

            if (Pass != PassConfirm)
            {
                await Application.Current.MainPage.DisplayAlert("Contraseña Invalida", "Las contraseñas no coinciden", "OK");
                return;
            }


            HttpResponseMessage response;
            // A request that cannot reach the server is told as a connection problem.
            try { response = await _apiService.RegisterUser(Names, LastNames, Email, Pass, _state.StateID); }
            catch (Exception)
            {
                await Application.Current.MainPage.DisplayAlert("Error", "Error al registrar usuario, revisa tu conexion a internet", "OK");
                return;
            }

            // Only a success status leads to reading the body as a Token; every other status gets
            // the same generic alert.
            if (response.IsSuccessStatusCode)
            {
                // The alert is awaited before the token is saved and before navigation, so both
                // happen only after the user dismisses it; "//Home" is an absolute Shell route,
                // which replaces the navigation stack.
                await Application.Current.MainPage.DisplayAlert("Registro Exitoso", "Usuario registrado con exito", "OK");

                //Token operation
                await App.Database.SaveTokenAsync(JsonConvert.DeserializeObject<Token>(await response.Content.ReadAsStringAsync()));

                //Navigation to the Initial
                await Shell.Current.GoToAsync("//Home");
            }
            else
            {
                await Application.Current.MainPage.DisplayAlert("Error", "Error al registrar usuario, por favor crea tu usuario en la pagina web", "OK");
            }
        }

        /// <summary>
        /// If getStates returns null or the request fails, an empty list is bound so that the picker
        /// never gets null.
        /// </summary>
        async Task InitializeAsync()
        {
            // Stays null when getStates throws, so a failed request and a missing country both end
            // in the same empty list.
            List<State> states = null;
            try { states = await getStates(); }
            catch (Exception) { }
            States = new ObservableCollection<State>(states ?? new List<State>());
        }

        /// <summary>
        /// Returns the states of the country named exactly "Colombia", or null if no country has
        /// that name.
        /// </summary>
        async Task<List<State>> getStates()
        {
            // Exceptions from the request or from parsing the body are not caught here;
            // InitializeAsync catches them.
            var response = await _apiService.GetStates();
            if (response.IsSuccessStatusCode)
            {
                var content = await response.Content.ReadAsStringAsync();
                var countries = JsonConvert.DeserializeObject<List<Country>>(content);
                // If several entries carry that name, the first one's states are used.
                return countries.Where(x => x.Name == "Colombia").FirstOrDefault()?.States;
            }
            return null;
        }

        async void Regresar()
        {
            // Relative Shell route, pushed onto the current navigation stack rather than replacing
            // it.
            await Shell.Current.GoToAsync("Mail");
        }
    }
}
