/*
 * Empty class with no members, so it holds no data.
 */
namespace Ralretix.Models
{
    public class Reservas
    {
    }
}
