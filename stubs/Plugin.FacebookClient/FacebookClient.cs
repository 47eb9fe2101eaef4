// Stand-in for the Plugin.FacebookClient package (not served here): Facebook's sign-in, answered by the FACEBOOK_ACCOUNT setting ("email;given names;family names"; unset: the user cancels).
using System;
using System.Threading.Tasks;
using Newtonsoft.Json.Linq;
using StandIns;

namespace Plugin.FacebookClient
{
    public enum FacebookActionStatus { Canceled, Unauthorized, Completed, Error }

    public class FacebookResponse<T>
    {
        public FacebookResponse(FacebookActionStatus status, T data, string message = null)
        {
            Status = status;
            Data = data;
            Message = message;
        }

        public FacebookActionStatus Status { get; }
        public T Data { get; }
        public string Message { get; }
    }

    public interface IFacebookClient
    {
        string ActiveToken { get; }
        string ActiveUserId { get; }

        Task<FacebookResponse<bool>> LoginAsync(string[] permissions);

        Task<FacebookResponse<string>> RequestUserDataAsync(string[] fields);
    }

    public static class CrossFacebookClient
    {
        public static IFacebookClient Current { get; set; } = new Client();

        class Client : IFacebookClient
        {
            JObject user;

            public string ActiveToken { get; private set; }
            public string ActiveUserId { get; private set; }

            /// <summary>
            /// The permissions are ignored in this stub, while the real client asks Facebook's
            /// login for them; the user id and token here are derived from the account's e-mail
            /// hash instead of being issued by Facebook.
            /// </summary>
            public Task<FacebookResponse<bool>> LoginAsync(string[] permissions)
            {
                var account = SignInAccount.FromSetting("FACEBOOK_ACCOUNT");
                if (account == null)
                    return Task.FromResult(new FacebookResponse<bool>(FacebookActionStatus.Canceled, false));
                ActiveUserId = (BitConverter.ToUInt64(account.Hash, 0) % 100000000000000000UL).ToString();
                ActiveToken = "EAAR" + SignInAccount.Base64Url(account.Hash);
                user = new JObject
                {
                    ["id"] = ActiveUserId,
                    ["name"] = account.Name,
                    ["email"] = account.Email,
                    ["picture"] = new JObject { ["data"] = new JObject { ["url"] = $"https://graph.facebook.com/{ActiveUserId}/picture" } },
                };
                return Task.FromResult(new FacebookResponse<bool>(FacebookActionStatus.Completed, true));
            }

            // The fields asked for, from the signed-in account, as Graph API JSON.
            public Task<FacebookResponse<string>> RequestUserDataAsync(string[] fields)
            {
                if (user == null)
                    return Task.FromResult(new FacebookResponse<string>(FacebookActionStatus.Unauthorized, null, "Not logged in"));
                var data = new JObject();
                foreach (var field in fields)
                    if (user[field] != null)
                        data[field] = user[field];
                return Task.FromResult(new FacebookResponse<string>(FacebookActionStatus.Completed, data.ToString(Newtonsoft.Json.Formatting.None)));
            }
        }
    }
}
