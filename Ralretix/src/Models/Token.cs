/*
 * Saved bearer token; field names match the OAuth 2 token response, and id auto-increments per
 * insert.
 */
using SQLite;

namespace Ralretix.Models
{
    public class Token
    {
        [PrimaryKey, AutoIncrement]
        public int id { get; set; }
        public string access_token { get; set; }
        public string token_type { get; set; }
        public int expires_in { get; set; }
    }
}
