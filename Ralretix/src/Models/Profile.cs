/*
 * SQLite row for the user's profile; the database assigns id on insert, so new profiles leave it
 * zero.
 */
using SQLite;

namespace Ralretix.Models
{
    public class Profile
    {
        [PrimaryKey, AutoIncrement]
        public int id { get; set; }
        public string Names { get; set; }
        public string Surnames { get; set; }
        public string Email { get; set; }
    }
}
