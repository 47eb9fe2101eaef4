/*
 * One state's numeric id and name, listed under a Country.
 */
namespace Ralretix.Models
{
    public class State
    {
        public int StateID { get; set; }
        public string Name { get; set; }
    }
}
