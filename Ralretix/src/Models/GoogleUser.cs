/*
 * The JsonProperty names map Google's snake_case keys during Json.NET deserialization, so
 * "given_name" fills GivenName and "family_name" fills FamilyName.
 */
using Newtonsoft.Json;

namespace Ralretix.Models
{
    /// <summary>
    /// Google's user-info answer.
    /// </summary>
    public class GoogleUser
    {
        [JsonProperty("id")]
        public string Id { get; set; }
        [JsonProperty("email")]
        public string Email { get; set; }
        [JsonProperty("given_name")]
        public string GivenName { get; set; }
        [JsonProperty("family_name")]
        public string FamilyName { get; set; }
    }
}
