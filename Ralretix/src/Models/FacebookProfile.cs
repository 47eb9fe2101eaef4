/*
 * Empty class: it declares no members and so carries no data.
 */
namespace Ralretix.Models
{
    public class FacebookProfile
    {
    }
}
