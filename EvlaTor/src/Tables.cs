/*
 * Holds one pricer file row as settable properties. DataManager fills it from query results and
 * reads it to build stored-procedure parameters.
 */
using System;

namespace EvlaTor
{
    public class Tables
    {
        public long Id { get; set; }

        public string MerchantId { get; set; }

        public string SKU { get; set; }

        public string ASIN { get; set; }

        public string UPC { get; set; }

        public decimal MinPrice { get; set; }

        public decimal MaxPrice { get; set; }

        public decimal MapPrice { get; set; }

        public decimal Price { get; set; }

        public int Quantity { get; set; }

        public string SellingVenue { get; set; }
        // The weight of an item.
        public decimal ShippingWeight { get; set; }

        public string UnitofShippingWeight { get; set; }

        public string Title { get; set; }

        public int CompetitorCount { get; set; }

        public string ImageUrl { get; set; }

        public string Url { get; set; }

        public string Description { get; set; }

        public string MerchantGuid { get; set; }


        /// <summary>
        /// Stays at the default DateTime.MinValue when SelectPricerFile cannot parse the stored
        /// value. CreateDate follows the same rule.
        /// </summary>
        public DateTime ChangeDate { get; set; }

        public DateTime CreateDate { get; set; }
    }
}
