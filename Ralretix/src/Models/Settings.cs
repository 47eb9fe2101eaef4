/*
 * SQLite row for the chosen country; its id is set by the caller, not generated.
 */
using SQLite;

namespace Ralretix.Models
{
    public class Settings
    {
        [PrimaryKey]
        public int id { get; set; }
        public string countrySelected { get; set; }
    }
}
