/*
 * Signs a user in either with a typed email and password or with credentials kept in SecureStorage
 * once a biometric check succeeds. Login validates the email format and requests a token from the
 * API. On a manual login with the box checked, it can also enroll biometrics. It then replaces the
 * stored token and navigates to the Home route. ModelActive runs when the page becomes active: if
 * biometrics are enabled it prompts and replays Login with the stored credentials, otherwise it
 * offers enrollment only when the device supports it. The private bio flag tells Login which path
 * called it.
 */
using Ralretix.Engine;
using Ralretix.Models;
using Ralretix.Services;
using Newtonsoft.Json;
using Plugin.Fingerprint;
using Plugin.Fingerprint.Abstractions;
using System;
using System.Net;
using System.Text.RegularExpressions;
using System.Threading.Tasks;
using Xamarin.Essentials;
using Xamarin.Forms;

namespace Ralretix.ViewModels
{
    public class LoginMailPageModel : BindableObject
    {
        private string _email;
        private string _pass;
        private ApiRalretixService _apiService;
        private bool _toShow;
        private bool _isChecked;
        /// <summary>
        /// True only while a biometric-triggered login runs; the login command resets it to false
        /// before each manual attempt.
        /// </summary>
        private bool bio;

        #region CommandsDeclarations

        public Command RegresarCommand { get; set; }
        public Command LoginCommand { get; set; }
        public Command RegistrarCommand { get; set; }

        #endregion

        #region Modelo

        public string Email
        {
            get { return _email; }
            set
            {
                _email = value;
                OnPropertyChanged(nameof(Email));
            }
        }
        public string Pass
        {
            get { return _pass; }
            set
            {
                _pass = value;
                OnPropertyChanged(nameof(Pass));
            }
        }
        /// <summary>
        /// Set true by ModelActive only when a biometric sensor is available and biometrics are not
        /// already enabled.
        /// </summary>
        public bool toShow
        {
            get => _toShow;
            set
            {
                _toShow = value;
                OnPropertyChanged(nameof(toShow));
            }
        }
        /// <summary>
        /// When true, a successful manual login asks for a biometric check and, if it passes,
        /// stores the credentials for later sign-in.
        /// </summary>
        public bool isChecked { get => _isChecked;
            set
            {
                _isChecked = value;
                OnPropertyChanged(nameof(isChecked));
            }
        }

        #endregion

        #region ActionOnCommand

        public LoginMailPageModel()
        {
            Task.Run(async () => { await InitializeAsync(); }).Wait();
           
            RegresarCommand = new Command(() => Regresar());
            // bio is cleared first so a manual attempt is never treated as a biometric replay.
            LoginCommand = new Command(() => { bio = false; Login(); });
            RegistrarCommand = new Command(() => Registrar());
            _apiService = new ApiRalretixService();
        }

        private async void Registrar()
        {
            await Application.Current.MainPage.DisplayAlert("Aviso","Para recuperar tu contraseña, favor de ir a nuestra pagina web","OK");
        }

        private async Task InitializeAsync()
        {
           
        }

        /// <summary>
        /// 1 logueado normal
        /// 2 logueado con facebook
        /// 3 logueado con google
        /// </summary>
        private async void Login()
        {
            Status.LogInType = 1;

            // Null, empty or malformed addresses stop here with an alert, and no API call is made.
            if (!string.IsNullOrEmpty(Email) && Regex.IsMatch(Email, @"^\w+([-+.']\w+)*@\w+([-.]\w+)*\.\w+([-.]\w+)*$"))
            {
                try
                {
                    var getToken = await _apiService.GetToken(Email, Pass);
                    if (getToken.StatusCode != HttpStatusCode.OK)
                    {
                        await Application.Current.MainPage.DisplayAlert("Aviso","Correo o contraseña incorrectos","OK");

                        // A BadRequest during a biometric replay means the stored credentials were
                        // rejected, so Bio is set to "false" and ModelActive stops prompting.
                        if(bio && getToken.StatusCode == HttpStatusCode.BadRequest)
                        {
                            await SecureStorage.SetAsync("Bio", "false");
                            await Application.Current.MainPage.DisplayAlert("Biometrico desactivado", "Se ha ingresado una combinacion no valida, biometricos desactivados", "OK");
                        }

                        return;
                    }

                    // Enrollment happens only on a manual login with the box checked, and only
                    // after the token request returned OK, so the stored credentials were accepted
                    // at that moment.
                    if(!bio && isChecked)
                    {
                        var request = new AuthenticationRequestConfiguration("autentificate para activar Biometricos", "Podras acceder a tu cuenta con tu huella/rostro");
                        var result = await CrossFingerprint.Current.AuthenticateAsync(request);

                        if (result.Authenticated)
                        {
                            await SecureStorage.SetAsync("Bio", "true");
                            await SecureStorage.SetAsync("Email", Email);
                            await SecureStorage.SetAsync("Pass", Pass);
                        }
                    }

                    // A failed token delete is only logged, so it does not block saving the new
                    // token.
                    try
                    {
                        await App.Database.DeleteTokenAsync();
                    }catch(Exception e)
                    {
                        Console.WriteLine(e);
                    }

                    await App.Database.SaveTokenAsync(JsonConvert.DeserializeObject<Token>(await getToken.Content.ReadAsStringAsync()));
                    await Shell.Current.GoToAsync("//Home");
                }
                catch (Exception e)
                {
                    // Any exception from the request, enrollment or token save ends here with a
                    // connection alert.
                    await Application.Current.MainPage.DisplayAlert(
                    "Aviso", "Error al iniciar sesion, revisa tu coneccion a internet"
                    , "OK");
                }
            }
            else
            {
                await Application.Current.MainPage.DisplayAlert(
                    "Email Inavalido", "Correo ingresado no es uno valido"
                    , "OK");
            }
        }


        private async void Regresar() => await Shell.Current.GoToAsync(
                                            "Login"
                                        );

        #endregion

        public async Task ModelActive()
        {
            string hasBioActivated = null;
            try
            {
                hasBioActivated = await SecureStorage.GetAsync("Bio");
                // Bio is stored as the string "true" or "false"; any other value, or none, counts
                // as not enabled.
                if (hasBioActivated != null && hasBioActivated == "true")
                {
                    // The prompt is queued on the main thread after a short delay, and ModelActive
                    // returns without waiting for it.
                    Device.BeginInvokeOnMainThread(async () =>
                    {
                        await Task.Delay(100);
                        var request = new AuthenticationRequestConfiguration("autentificate para ingresar", "Accede a tu cuenta con tu huella");
                        var result = await CrossFingerprint.Current.AuthenticateAsync(request);

                        if (result.Authenticated)
                        {
                            Email = await SecureStorage.GetAsync("Email");
                            Pass = await SecureStorage.GetAsync("Pass");
                            // bio is true here, so a rejected password disables biometrics and
                            // enrollment is skipped.
                            bio = hasBioActivated == "true";
                            Login();
                        }
                    });
                    return;
                }
                // Checks availability without alternative authentication; if a sensor is available
                // the enrollment option is shown unchecked, otherwise it is hidden.
                if (await CrossFingerprint.Current.IsAvailableAsync(false))
                {
                    toShow = true;
                    isChecked = false;
                    return;
                }
                toShow = false;
                isChecked = false;

            }catch(Exception e)
            { }
        }
    }
}
