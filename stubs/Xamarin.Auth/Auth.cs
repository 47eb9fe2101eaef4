// Stand-in for the Xamarin.Auth package (not served here): Google's browser sign-in and user-info answer, for the account in the GOOGLE_ACCOUNT setting ("email;given names;family names"; unset: the user cancels).
using System;
using System.Collections.Generic;
using System.Net;
using System.Threading.Tasks;
using Newtonsoft.Json;
using StandIns;

namespace Xamarin.Auth
{
    /// <summary>
    /// In this stub Run signs in at once from the GOOGLE_ACCOUNT setting, so the shown Completed
    /// event fires during Login and Error is never raised; Xamarin.Auth opens a browser or web view
    /// and completes later, after the user acts.
    /// </summary>
    public delegate Task<string> GetUsernameAsyncFunc(IDictionary<string, string> accountProperties);

    public class Account
    {
        public Account(string username = "", IDictionary<string, string> properties = null)
        {
            Username = username;
            Properties = properties == null ? new Dictionary<string, string>() : new Dictionary<string, string>(properties);
        }

        public string Username { get; set; }
        public Dictionary<string, string> Properties { get; }
    }

    public class AuthenticatorCompletedEventArgs : EventArgs
    {
        public AuthenticatorCompletedEventArgs(Account account) => Account = account;

        public bool IsAuthenticated => Account != null;
        public Account Account { get; }
    }

    public class AuthenticatorErrorEventArgs : EventArgs
    {
        public AuthenticatorErrorEventArgs(string message) => Message = message;

        public string Message { get; }
    }

    public abstract class Authenticator
    {
        public event EventHandler<AuthenticatorCompletedEventArgs> Completed;
        public event EventHandler<AuthenticatorErrorEventArgs> Error;

        internal abstract void Run();

        protected void OnSucceeded(Account account) => Completed?.Invoke(this, new AuthenticatorCompletedEventArgs(account));
        protected void OnCancelled() => Completed?.Invoke(this, new AuthenticatorCompletedEventArgs(null));
        protected void OnError(string message) => Error?.Invoke(this, new AuthenticatorErrorEventArgs(message));
    }

    public class OAuth2Authenticator : Authenticator
    {
        // The sign-in service's issued access tokens and their user-info JSON.
        internal static readonly Dictionary<string, string> UserInfo = new Dictionary<string, string>();

        readonly string clientId, scope;
        readonly Uri authorizeUrl, redirectUrl;

        /// <summary>
        /// The client secret, token URL, username callback and native-UI flag are ignored in this
        /// stub, unlike Xamarin.Auth, which uses the token URL to trade the returned code for a
        /// token.
        /// </summary>
        public OAuth2Authenticator(string clientId, string clientSecret, string scope, Uri authorizeUrl, Uri redirectUrl, Uri accessTokenUrl, GetUsernameAsyncFunc getUsernameAsync = null, bool isUsingNativeUI = false)
        {
            this.clientId = clientId;
            this.scope = scope;
            this.authorizeUrl = authorizeUrl;
            this.redirectUrl = redirectUrl;
        }

        // Opens the authorize page (printed) and finishes at once with the device's account.
        internal override void Run()
        {
            Console.Out.WriteLine($"browser: {authorizeUrl}?client_id={Uri.EscapeDataString(clientId ?? "")}&redirect_uri={Uri.EscapeDataString(redirectUrl?.OriginalString ?? "")}&response_type=code&scope={Uri.EscapeDataString(scope ?? "")}");
            var account = SignInAccount.FromSetting("GOOGLE_ACCOUNT");
            if (account == null)
            {
                OnCancelled();
                return;
            }
            var id = account.GoogleId;
            var accessToken = "ya29." + SignInAccount.Base64Url(account.Hash);
            lock (UserInfo)
                UserInfo[accessToken] = JsonConvert.SerializeObject(new Dictionary<string, string>
                {
                    ["id"] = id, ["email"] = account.Email, ["given_name"] = account.GivenName, ["family_name"] = account.FamilyName, ["name"] = account.Name,
                });
            OnSucceeded(new Account(account.Email, new Dictionary<string, string>
            {
                ["access_token"] = accessToken,
                ["token_type"] = "Bearer",
                ["expires_in"] = "3599",
                ["id_token"] = account.IdToken(id),
            }));
        }
    }

    public class Response
    {
        readonly string text;

        internal Response(HttpStatusCode statusCode, string text)
        {
            StatusCode = statusCode;
            this.text = text;
        }

        public HttpStatusCode StatusCode { get; }

        public Task<string> GetResponseTextAsync() => Task.FromResult(text);
    }

    public class OAuth2Request
    {
        readonly string method;
        readonly Uri url;
        readonly Account account;

        public OAuth2Request(string method, Uri url, IDictionary<string, string> parameters, Account account)
        {
            this.method = method;
            this.url = url;
            this.account = account;
        }

        // The sign-in service answers a GET of its user-info page for an access token it issued.
        public Task<Response> GetResponseAsync()
        {
            string json = null;
            // No request is sent in this stub, unlike Xamarin.Auth: only a GET of a /userinfo path
            // with a token that Run issued in this process gets 200, anything else gets 401, and
            // the parameters are ignored.
            if (method == "GET" && url.AbsolutePath.EndsWith("/userinfo") && account != null && account.Properties.TryGetValue("access_token", out var token))
                lock (OAuth2Authenticator.UserInfo)
                    OAuth2Authenticator.UserInfo.TryGetValue(token, out json);
            return Task.FromResult(json != null
                ? new Response(HttpStatusCode.OK, json)
                : new Response(HttpStatusCode.Unauthorized, "{\"error\":{\"code\":401,\"message\":\"Invalid Credentials\"}}"));
        }
    }
}

namespace Xamarin.Auth.Presenters
{
    public class OAuthLoginPresenter
    {
        public void Login(Authenticator authenticator) => authenticator.Run();
    }
}
