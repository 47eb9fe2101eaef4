// Stand-in for Google Play services sign-in (Xamarin.GooglePlayServices.Auth, no device here): the account picker answers with GOOGLE_ACCOUNT ("email;given names;family names"; unset: the user cancels).
using System;
using System.Threading.Tasks;
using Android.App;
using Android.Content;
using StandIns;

namespace Android.Gms.Common.Apis
{
    public class ApiException : Exception
    {
        public ApiException(int statusCode) : base(statusCode + ": ") => StatusCode = statusCode;
        public int StatusCode { get; }
    }
}

namespace Android.Gms.Auth.Api.SignIn
{
    public class GoogleSignInOptions
    {
        public static readonly GoogleSignInOptions DefaultSignIn = new GoogleSignInOptions();

        public class Builder
        {
            public Builder(GoogleSignInOptions options) { }
            /// <summary>
            /// The requests and client id are ignored and Build gives blank options; in Play
            /// services they make the picked account carry an ID token and e-mail.
            /// </summary>
            public Builder RequestIdToken(string serverClientId) => this;
            public Builder RequestEmail() => this;
            public GoogleSignInOptions Build() => new GoogleSignInOptions();
        }
    }

    public class GoogleSignInAccount
    {
        public string IdToken { get; init; }
        public string Email { get; init; }
        public string GivenName { get; init; }
        public string FamilyName { get; init; }
        public string Id { get; init; }
    }

    public class GoogleSignInClient
    {
        public Intent SignInIntent => new Intent { Start = PickAccount };

        public Task SignOut()
        {
            Console.WriteLine("google: signed out");
            return Task.CompletedTask;
        }

        static (Result, Intent) PickAccount()
        {
            var account = SignInAccount.FromSetting("GOOGLE_ACCOUNT");
            if (account == null)
                return (Result.Canceled, new Intent());
            var id = account.GoogleId;
            return (Result.Ok, new Intent
            {
                Extra = new GoogleSignInAccount { IdToken = account.IdToken(id), Email = account.Email, GivenName = account.GivenName, FamilyName = account.FamilyName, Id = id },
            });
        }
    }

    public static class GoogleSignIn
    {
        public static GoogleSignInClient GetClient(Context context, GoogleSignInOptions options) => new GoogleSignInClient();

        // 12501: SIGN_IN_CANCELLED, the user closed the account picker.
        public static Task<GoogleSignInAccount> GetSignedInAccountFromIntentAsync(Intent data) =>
            data?.Extra is GoogleSignInAccount account ? Task.FromResult(account) : Task.FromException<GoogleSignInAccount>(new Common.Apis.ApiException(12501));
    }
}
