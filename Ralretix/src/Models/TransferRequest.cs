/*
 * Transfer POST body; Json.NET keeps these property names unchanged as the JSON keys.
 */
namespace Ralretix.Models
{
    public class TransferRequest
    {
        public int salralreTixId { get; set; }
        public string addresseeName { get; set; }
        public string addresseeEmail { get; set; }
        public string verificationCode { get; set; }
    }
}
