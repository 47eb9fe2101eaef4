/*
 * A country's name with the list of states belonging to it.
 */
using System.Collections.Generic;

namespace Ralretix.Models
{
    public class Country
    {
        public string Name { get; set; }
        public List<State> States { get; set; }
    }
}
