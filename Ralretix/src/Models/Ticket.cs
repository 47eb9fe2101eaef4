/*
 * One ticket of a purchase as cached in SQLite. SaleDescriptionId keys the row, and the indexed
 * SaleId links it to its Sale, so a sale's tickets can be read or deleted together quickly.
 */
using System;
using SQLite;

namespace Ralretix.Models
{
    public class Ticket
    {
        [PrimaryKey]
        public int SaleDescriptionId { get; set; }
        [Indexed]
        public int SaleId { get; set; }
        public string EventImage { get; set; }
        public string EventName { get; set; }
        public string Venue { get; set; }
        public string City { get; set; }
        public string VenueAddress { get; set; }
        public DateTime EventDateTime { get; set; }
        public string SectionLabel { get; set; }
        public string BlockLabel { get; set; }
        public string SeatLabel { get; set; }
        public string RowLabel { get; set; }
        public string AccessLabel { get; set; }
        public string Barcode { get; set; }
        public string TicketQrCode { get; set; }
        public bool EventAllowsTicketTransfers { get; set; }
        public int TransferStatus { get; set; }
        public bool IsOwner { get; set; }
        public bool IsTicketRetransferAllowed { get; set; }
        public string ClientName { get; set; }
        public string RecipientName { get; set; }
        /// <summary>
        /// Not a column: SQLite never stores it, so every ticket read back has Index 0 until code
        /// assigns it.
        /// </summary>
        [Ignore]
        public int Index { get; set; }
    }
}
