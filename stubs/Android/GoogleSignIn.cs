// Stand-in for Google Play services sign-in (Xamarin.GooglePlayServices.Auth, no device here): the account picker answers with GOOGLE_ACCOUNT ("email;given names;family names"; unset: the user cancels).
using System;
using System.Linq;
using System.Security.Cryptography;
using System.Text;
using System.Text.Json;
using System.Threading.Tasks;
using Android.App;
using Android.Content;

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
            var account = Environment.GetEnvironmentVariable("GOOGLE_ACCOUNT");
            if (string.IsNullOrEmpty(account))
                return (Result.Canceled, new Intent());
            var names = account.Split(';');
            var id = string.Concat(SHA256.HashData(Encoding.UTF8.GetBytes(names[0])).Take(7).Select(b => b.ToString("D3")));
            // An ID token as Google signs it, less the signature: header.payload.
            var token = Base64Url(new { alg = "none", typ = "JWT" }) + "." + Base64Url(new
            {
                iss = "https://accounts.google.com",
                sub = id,
                email = names[0],
                given_name = names.ElementAtOrDefault(1),
                family_name = names.ElementAtOrDefault(2),
            }) + ".";
            return (Result.Ok, new Intent
            {
                Extra = new GoogleSignInAccount { IdToken = token, Email = names[0], GivenName = names.ElementAtOrDefault(1), FamilyName = names.ElementAtOrDefault(2), Id = id },
            });
        }

        static string Base64Url(object json) =>
            Convert.ToBase64String(JsonSerializer.SerializeToUtf8Bytes(json)).TrimEnd('=').Replace('+', '-').Replace('/', '_');
    }

    public static class GoogleSignIn
    {
        public static GoogleSignInClient GetClient(Context context, GoogleSignInOptions options) => new GoogleSignInClient();

        // 12501: SIGN_IN_CANCELLED, the user closed the account picker.
        public static Task<GoogleSignInAccount> GetSignedInAccountFromIntentAsync(Intent data) =>
            data?.Extra is GoogleSignInAccount account ? Task.FromResult(account) : Task.FromException<GoogleSignInAccount>(new Common.Apis.ApiException(12501));
    }
}
