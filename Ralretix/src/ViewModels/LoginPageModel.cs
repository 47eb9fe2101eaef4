/*
 * Signs a user in through Google, Apple or Facebook, or sends them to the email login route. Each
 * provider path gets an identity credential from the provider and passes it to
 * ApiRalretixService.GetToken with a provider tag. On HTTP 200 it replaces the stored Token
 * (delete, then save through App.Database) and navigates to //Home; any other status shows an
 * alert. Google uses an OAuth2Authenticator on iOS, and on Android a platform service whose result
 * comes back through a MessagingCenter subscription made in the constructor. ModelActive probes
 * the server and, when it is unreachable, skips login for a user who already has a stored token.
 */
using Ralretix.Engine;
using Ralretix.Models;
using Ralretix.Services;
using Xamarin.Auth;
using Xamarin.Forms;
using Xamarin.Auth.Presenters;
using System.Threading.Tasks;
using System.ComponentModel;
using Plugin.FacebookClient;
using Newtonsoft.Json.Linq;
using System;
using Xamarin.Essentials;
using System.Linq;
using System.Net;
using Newtonsoft.Json;

namespace Ralretix.ViewModels
{
    /// <summary>
    /// Bound as a page's view model; its commands start the sign-in flows, and the shared login
    /// flags are written to the static Status class.
    /// </summary>
    public class LoginPageModel : INotifyPropertyChanged
    {
        /// <summary>
        /// One client instance, created in the constructor, serves every provider's token exchange.
        /// </summary>
        private ApiRalretixService _apiService;

        private static bool haschecked = false;

        /// <summary>
        /// Assigned during construction without raising PropertyChanged, so a binding sees whatever
        /// value it holds when it first reads it.
        /// </summary>
        public string welcomeMessage { get; set; }
        public Command EmailCommand { get; set; }
        public Command FbCommand { get; set; }
        public Command GoogleCommand { get; set; }


        public Command AppleCommand { get; set; }
        public Command LoadFbDataCommand { get; set; }
        public FacebookProfile Profile { get; set; }

        /// <summary>
        /// Set to true only after a completed Facebook login; it raises no change notification.
        /// </summary>
        public bool IsFbLoggedIn { get; set; }

        /// <summary>
        /// Permissions requested by FbLogin; LoadFbData reads the "email" field, so dropping that
        /// permission would send it to its failure alert.
        /// </summary>
        private string[] permisions = { "email", "public_profile" };

        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// Invokes PropertyChanged for the given name only when at least one handler is subscribed.
        /// </summary>
        public void OnPropertyChanged(string propertyName)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }

        public LoginPageModel()
        {
            _apiService = new ApiRalretixService();

            EmailCommand = new Command(GoToEmail);

            FbCommand = new Command(FbLogin);

            LoadFbDataCommand = new Command(LoadFbData);

            GoogleCommand = new Command(GoogleLogin);

            AppleCommand = new Command(GetAppleToken);

            // Runs InitializeAsync on the thread pool and blocks until it finishes, so
            // welcomeMessage is set before the constructor returns; Task.Run keeps its awaits from
            // needing the blocked calling thread to resume.
            Task.Run(async () => { await InitializeAsync();}).Wait();

            //check which OS is running
            if (Device.RuntimePlatform == Device.Android)
            {
                //subcribe to gsignin at android

                MessagingCenter.Subscribe<IGoogleSignInHandler, (String IdToken,String email, String name, String familyName,String userid)>(DependencyService.Get<IGoogleSignInHandler>(), "GoogleSignIn", (sender, account) =>
                {
                    // Tuple order (IdToken, email, name, familyName, userid) must match what the
                    // sender posts under "GoogleSignIn", since deconstruction is positional.
                    var (idToken,email, name, familyName, userid) = account;

                    // The token exchange runs off the UI thread. Navigation and alerts below are
                    // pushed back with BeginInvokeOnMainThread, as is the alert for a failed request.
                    Task.Run( async () =>
                    {

                        // Unlike the iOS Google path, this passes the fields as received from the
                        // platform handler rather than fetching user info separately.
                        var result =await _apiService.GetToken(email, name, familyName, idToken, userid, "google");
                        if (result.StatusCode == HttpStatusCode.OK)
                        {
                            var tokenstring = await result.Content.ReadAsStringAsync();

                            Token token = JsonConvert.DeserializeObject<Token>(tokenstring);

                            // The old token is removed first so only the new one remains; a failed
                            // delete shows its message but the save below still runs.
                            try { await App.Database.DeleteTokenAsync(); }
                            catch (Exception e)
                            {
                                Device.BeginInvokeOnMainThread(async () => await Application.Current.MainPage.DisplayAlert("Aviso", e.Message, "OK"));
                            }

                            await App.Database.SaveTokenAsync(token);
                            Device.BeginInvokeOnMainThread(async () => {
                                await Shell.Current.GoToAsync("//Home");
                            });

                        }
                        else
                        {

                            Device.BeginInvokeOnMainThread(async () => {
                                await Application.Current.MainPage.DisplayAlert("Aviso", "No se pudo iniciar sesión, Si no tienes cuenta, favor de registrarla en la Pagina Web", "OK");
                                
                            });
                        }
                    }).ContinueWith(t => Device.BeginInvokeOnMainThread(async () =>
                        await Application.Current.MainPage.DisplayAlert("Aviso", "Hubo un error al intentar hacer el Sign in, intentalo de nuevo", "OK")),
                        TaskContinuationOptions.OnlyOnFaulted);
                });

            }


        }



        async void GetAppleToken()
        {
            // Apple sign-in runs only on iOS; on any other platform the command does nothing.
            if (Device.RuntimePlatform == Device.iOS)
            {
                try
                {
                    // Asks for email and full-name scopes; a null result yields a null idToken
                    // through the ?. below.
                    var wa = await AppleSignInAuthenticator.AuthenticateAsync(
                                    new AppleSignInAuthenticator.Options
                                    {
                                        IncludeEmailScope = true,
                                        IncludeFullNameScope = true,
                                    });

                    // Extract Identity Information
                    var idToken = wa?.IdToken;

                    // Null or empty token goes straight to the same alert as a rejected request,
                    // without calling the server.
                    if (!String.IsNullOrEmpty(idToken) )
                    {
                        //using idToken go to the web and get real user info and the JWT to our Database at server


                        var result = await _apiService.GetToken("", "", "", idToken, "","apple");
                        if (result.StatusCode == HttpStatusCode.OK)
                        {
                            var tokenstring = await result.Content.ReadAsStringAsync();

                            Token token = JsonConvert.DeserializeObject<Token>(tokenstring);

                            // Delete failure is only logged, so the new token is still saved and
                            // navigation proceeds.
                            try { await App.Database.DeleteTokenAsync(); }
                            catch (Exception e)
                            {
                                System.Console.WriteLine(e);
                            }

                            await App.Database.SaveTokenAsync(token);

                            await Shell.Current.GoToAsync("//Home");

                        }
                        else
                        {
                            await Application.Current.MainPage.DisplayAlert("Aviso", "No se pudo iniciar sesión, Si no tienes cuenta, favor de registrarla en la Pagina Web", "OK");
                        }
                    }
                    else
                    {
                        await Application.Current.MainPage.DisplayAlert("Aviso", "No se pudo iniciar sesión, Si no tienes cuenta, favor de registrarla en la Pagina Web", "OK");
                    }

                }
                catch (Exception)
                {
                    // Any exception from authentication, the token request or storage ends here
                    // with one generic alert.
                    await Application.Current.MainPage.DisplayAlert("Aviso", "Hubo un error al intentar hacer el Sign in, intentalo de nuevo", "OK");
                }
            }
        }

        async void GoogleLogin()
        {

            // Marks the login as Google; LoadFbData sets 2 for Facebook, and the Apple path sets
            // no value.
            Status.LogInType = 3;

            // check platform and do desired result.
            switch (Device.RuntimePlatform)
            {
                // iOS uses Xamarin.Auth with no client secret and the native UI flag set,
                // redirecting to the iOS redirect URL.
                case Device.iOS:

                    // New auth request
                    var authenticator = new OAuth2Authenticator(
                        Constants.iOSClientId,
                        null,
                        Constants.Scope,

                        new System.Uri(Constants.AuthorizeUrl),

                        new System.Uri(Constants.iOSRedirectUrl),
                        new System.Uri(Constants.AccessTokenUrl),

                        null,
                        true);

                    // Both handlers unsubscribe themselves on either outcome, so the authenticator
                    // keeps no reference to this model afterward.
                    authenticator.Completed += Authenticator_Completed;

                    authenticator.Error += Authenticator_Error;


                    // Keeps the pending authenticator reachable outside this method after it
                    // returns.
                    AuthenticationState.Authenticator = authenticator;

                    OAuthLoginPresenter presenter = new OAuthLoginPresenter();

                    presenter.Login(authenticator);     // Login

                    break;

                case Device.Android:

                    // Returns immediately; the signed-in account arrives later through the
                    // "GoogleSignIn" subscription, which exists only on Android.
                    DependencyService.Get<IGoogleSignInService>().SignIn();

                    break;
            }


        }


        /// <summary>
        /// Only detaches handlers; the user sees no alert for an authenticator error.
        /// </summary>
        private void Authenticator_Error(object sender, AuthenticatorErrorEventArgs e)
        {
            var authenticator = sender as OAuth2Authenticator;

            if (authenticator != null)
            {

                authenticator.Completed -= Authenticator_Completed;
                authenticator.Error -= Authenticator_Error;
            }
        }

        /// <summary>
        /// Handlers are detached before anything else so a later event on this authenticator cannot
        /// run this method again.
        /// </summary>
        async void Authenticator_Completed(object sender, AuthenticatorCompletedEventArgs e)
        {
            var authenticator = sender as OAuth2Authenticator;

            if (authenticator != null)
            {

                authenticator.Completed -= Authenticator_Completed;
                authenticator.Error -= Authenticator_Error;
            }

            GoogleUser user = null;


            // When the user is not authenticated the method ends with no message.
            if (e.IsAuthenticated)
            {
                try
                {
                    // If the user is authenticated, request their basic user data from Google
                    var request = new OAuth2Request("GET", new System.Uri(Constants.UserInfoUrl), null, e.Account);

                    // Sends an authenticated GET for the Google profile using the account's access
                    // token.
                    var response = await request.GetResponseAsync();


                
                    // A null response also ends silently.
                    if (response != null)
                    {
                        // Deserialize the user data
                    
                        var userJson =  await response.GetResponseTextAsync();


                        user = JsonConvert.DeserializeObject<GoogleUser>(userJson);


                        // Reads "id_token" from the account properties; a missing key throws and
                        // lands in the generic catch alert.
                        var result = await _apiService.GetToken(user.Email, user.GivenName, user.FamilyName, e.Account.Properties["id_token"], user.Id,"google");
                        if (result.StatusCode==HttpStatusCode.OK)
                        {
                            var tokenstring = await  result.Content.ReadAsStringAsync();

                            Token token = JsonConvert.DeserializeObject<Token>(tokenstring);

                            try { await App.Database.DeleteTokenAsync(); }
                            catch (Exception  eis)
                            {
                                 System.Console.WriteLine(eis);
                            }
                            await App.Database.SaveTokenAsync(token);

                            await Shell.Current.GoToAsync("//Home");

                        }
                        else
                        {
                            await Application.Current.MainPage.DisplayAlert("Aviso", "No se pudo iniciar sesión, Si no tienes cuenta, favor de registrarla en la Pagina Web", "OK");
                        }





                    }
                }
                catch (Exception)
                {
                    await Application.Current.MainPage.DisplayAlert("Aviso", "Hubo un error al intentar hacer el Sign in, intentalo de nuevo", "OK");
                }
            }
        }


        /// <summary>
        /// Facebook profile fields are fetched with the active session, so this must run after a
        /// completed LoginAsync.
        /// </summary>
        private async void LoadFbData()
        {

            Status.LogInType = 2;
            try
            {
                var userdata = await CrossFacebookClient.Current.RequestUserDataAsync(new string[] { "id", "name", "email", "picture" });
                JObject jObject = JObject.Parse(userdata.Data);
                // Name is split on spaces: "Ana Maria Lopez" gives first "Ana" and last "Lopez",
                // dropping the middle; a single word "Ana" is sent as both.
                string[] word = jObject["name"].ToString().Split(' ');

                // A profile without an email makes jObject["email"] null, which throws and reaches
                // the catch alert.
                var result = await _apiService.GetToken(jObject["email"].ToString(), word.First(), word.Last(), CrossFacebookClient.Current.ActiveToken, CrossFacebookClient.Current.ActiveUserId, "facebook");
                if (result.StatusCode == HttpStatusCode.OK)
                {
                    var token_string = await result.Content.ReadAsStringAsync();
                    Token token = JsonConvert.DeserializeObject<Token>(token_string);
                    // Here a failed delete is not caught on its own, so the save is skipped and
                    // the outer alert is shown.
                    await App.Database.DeleteTokenAsync();
                    await App.Database.SaveTokenAsync(token);

                    await Shell.Current.GoToAsync("//Home");
                }
                else
                {
                    await Application.Current.MainPage.DisplayAlert("Aviso", "No se pudo iniciar sesión", "OK");
                }
            }
            catch (Exception)
            {
                await Application.Current.MainPage.DisplayAlert("Aviso", "hubo problemas para validar tu cuenta, Si no tienes cuenta, favor de registrarla en la Pagina Web", "OK");
            }
        }

        private async void FbLogin()
        {
            // Each status gets its own outcome; Unauthorized ends with no message.
            switch((await CrossFacebookClient.Current.LoginAsync(permisions)).Status)
            {
                case FacebookActionStatus.Completed:
                    IsFbLoggedIn = true;
                    // Runs through the command rather than a direct call, so LoadFbData executes
                    // as its own async void.
                    LoadFbDataCommand.Execute(null);
                    break;
                case FacebookActionStatus.Canceled:
                    await Application.Current.MainPage.DisplayAlert("Sin Autorizacion", "Proceso cancelado, no se dio autorizacion", "Ok");
                    break;
                case FacebookActionStatus.Error:
                    await Application.Current.MainPage.DisplayAlert("Aviso", "Hubo un error, por favor intentalo otra vez", "Ok");
                    break;
                case FacebookActionStatus.Unauthorized:
                    break;
            }
        }

        async void GoToEmail()
        {
            // Relative route pushes the Mail page onto the current stack, while "//Home" elsewhere
            // replaces the stack with an absolute route.
            await Shell.Current.GoToAsync("Mail");
        }

        /// <summary>
        /// Any exception from the token lookup is swallowed, so the welcome text is set either way.
        /// </summary>
        async Task InitializeAsync()
        {
            try
            {
                //If there is already a token stored
                Token token = await App.Database.GetTokenAsync();


            }
            catch (Exception)
            {
                //Not token stored
            }
            welcomeMessage = "ralretix Colombia";

        }

        /// <summary>
        /// Returns a completed task at once; the check is posted to the main thread, so awaiting
        /// callers do not wait for it.
        /// </summary>
        public Task ModelActive()
        {
            Status.JustLogIn = true;
            Device.BeginInvokeOnMainThread(async () => {


                try
                {
                    // Any exception from the timestamp request counts as offline.
                    await _apiService.GetTimeStamp();
                    Status.IsConnected = true;
                }
                catch (Exception)
                {
                    Status.IsConnected = false;
                }

                // When online the user stays on the login page; offline with a stored token, they
                // go Home without a server check.
                if (!Status.IsConnected)
                {
                    //If there is already a token stored

                    Token token = await App.Database.GetTokenAsync();

                    // A null token while offline leaves the user on the login page.
                    if (token != null)
                    {

                        await Shell.Current.GoToAsync("//Home");

                    }
                }


            });

            return Task.CompletedTask;
        }







    }
}
