/*
 * Each public method names one endpoint and hands Send the HTTP method, a path relative to
 * Constants.ApiUrl, an optional bearer token and an optional body. Send builds the request and
 * returns the HttpClient task without awaiting it, so no status is checked and no exception is
 * caught here.
 */
using System.Collections.Generic;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Text;
using System.Threading.Tasks;
using Newtonsoft.Json;
using Ralretix.Engine;
using Ralretix.Models;

namespace Ralretix.Services
{
    /// <summary>
    /// Client of the ticket seller's API at Constants.ApiUrl. Every call hands back the raw
    /// response, so each view model reads the status it cares about.
    /// </summary>
    public class ApiRalretixService
    {
        /// <summary>
        /// One HttpClient shared by all instances and calls, so connections are reused; it carries
        /// no per-user headers because the token is set on each request.
        /// </summary>
        static readonly HttpClient client = new HttpClient();

        /// <summary>
        /// Anonymous objects serialize with their member names, giving {"email":…,"password":…};
        /// the parameter pass is sent under the key password.
        /// </summary>
        public Task<HttpResponseMessage> GetToken(string email, string pass) =>
            Send(HttpMethod.Post, "api/token", null, new { email, password = pass });

        public Task<HttpResponseMessage> GetToken(string email, string name, string familyName, string idToken, string userId, string provider) =>
            Send(HttpMethod.Post, "api/token/external", null, new { email, name, familyName, idToken, userId, provider });

        public Task<HttpResponseMessage> GetSales(string token) => Send(HttpMethod.Get, "api/sales", token);

        /// <summary>
        /// Expects the sale id already hex-encoded by Encript.StringToHex: sale 125 becomes the
        /// path api/sales/313235/tickets.
        /// </summary>
        public Task<HttpResponseMessage> GetTickets(string token, string hexSaleId) =>
            Send(HttpMethod.Get, "api/sales/" + hexSaleId + "/tickets", token);

        public Task<HttpResponseMessage> GetTimeStamp() => Send(HttpMethod.Get, "api/timestamp", null);

        public Task<HttpResponseMessage> GetProfile(string token) => Send(HttpMethod.Get, "api/profile", token);

        public Task<HttpResponseMessage> GetStates() => Send(HttpMethod.Get, "api/countries", null);

        public Task<HttpResponseMessage> RegisterUser(string names, string lastNames, string email, string pass, int stateId) =>
            Send(HttpMethod.Post, "api/users", null, new { names, lastNames, email, password = pass, stateId });

        public Task<HttpResponseMessage> PostTransfer(string token, TransferRequest request) =>
            Send(HttpMethod.Post, "api/transfers", token, request);

        public Task<HttpResponseMessage> PostTransferOtp(string token, string saleDescriptionId) =>
            Send(HttpMethod.Post, "api/transfers/" + saleDescriptionId + "/code", token);

        public Task<HttpResponseMessage> DeleteTransfer(string token, string saleDescriptionId) =>
            Send(HttpMethod.Delete, "api/transfers/" + saleDescriptionId, token);

        Task<HttpResponseMessage> Send(HttpMethod method, string path, string token, object body = null)
        {
            var request = new HttpRequestMessage(method, Constants.ApiUrl + path);
            // A null token sends no Authorization header, which is how the token, time stamp,
            // countries and registration calls go out.
            if (token != null)
                request.Headers.Authorization = new AuthenticationHeaderValue("Bearer", token);
            // Only calls given a body get JSON content; PostTransferOtp posts with an empty body.
            if (body != null)
                request.Content = new StringContent(JsonConvert.SerializeObject(body), Encoding.UTF8, "application/json");
            return client.SendAsync(request);
        }
    }
}
