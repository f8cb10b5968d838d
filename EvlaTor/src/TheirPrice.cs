/*
 * Holds one offer's fields as read by Offers.ProcessXml, with text kept as strings and amounts as
 * decimal. In the records ProcessXml returns, ASIN, MarketplaceId, ItemCondition,
 * FulfillmentChannel, ShippingTime, SellerPositiveFeedbackRating, SellerFeedbackCount,
 * LandedPrice, LandedPriceCurrencyCode, ListingPrice and Shipping are set, and the other string
 * fields stay null.
 */
namespace EvlaTor
{
    public class TheirPrice
    {
        public string ASIN { get; set; }
        public string ItemCondition { get; set; }
        public string FulfillmentChannel { get; set; }
        public string ShipsDomestically { get; set; }
        public string ShippingTime { get; set; }
        public string ShippingTimeMax { get; set; }
        public string SellerPositiveFeedbackRating { get; set; }
        public int SellerFeedbackCount { get; set; }
        public decimal LandedPrice { get; set; }
        public string LandedPriceCurrencyCode { get; set; }
        public string LandedPriceCurrencyCodeAmount { get; set; }
        public decimal ListingPrice { get; set; }
        public string ListingPriceCurrencyCode { get; set; }
        public string ListingPriceAmount { get; set; }
        public decimal Shipping { get; set; }
        public string ShippingCurrencyCode { get; set; }
        public string ShippingCurrencyAmount  { get; set; }
        public string MarketplaceId { get; set; }
    }
}
