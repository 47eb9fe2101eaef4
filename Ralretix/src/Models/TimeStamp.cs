/*
 * SQLite row pairing a network time with a TimeSpan named difference; id auto-increments.
 */
using System;
using SQLite;

namespace Ralretix.Models
{
    public class TimeStamp
    {
        [PrimaryKey, AutoIncrement]
        public int id { get; set; }
        public DateTime NetworkTime { get; set; }
        public TimeSpan difference { get; set; }
    }
}
