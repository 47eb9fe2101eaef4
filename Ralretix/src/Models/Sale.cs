/*
 * A purchase cached in the SQLite Sale table. SaleId is set by the caller, not generated, so
 * RalretixDatabase's OR REPLACE insert overwrites a sale already stored with that id instead of
 * adding a second row.
 */
using System;
using SQLite;

namespace Ralretix.Models
{
    public class Sale
    {
        [PrimaryKey]
        public int SaleId { get; set; }
        public string EventName { get; set; }
        public DateTime EventDate { get; set; }
        public string VenueName { get; set; }
        public string City { get; set; }
        public string PerformerUri { get; set; }
        public DateTime PurchaseDate { get; set; }
        public string PaymentMethodDescription { get; set; }
        /// <summary>
        /// decimal keeps the amount exact, unlike float or double.
        /// </summary>
        public decimal TotalAmount { get; set; }
        public string ProductName { get; set; }
        public int UsablralreTixsQuantity { get; set; }
        public bool IsPaymentCompleted { get; set; }
        public bool IsDownloadAvailable { get; set; }
        public int HoursBeforralreTixCanBeDownloaded { get; set; }
    }
}
