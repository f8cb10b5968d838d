namespace EvlaTor
{
    /// <summary>
    /// The seller's own offer for one ASIN, as TranslateMyPrice reads it from a GetMyPrice response.
    /// </summary>
    public class MyPrice
    {
        public string MarketplaceId { get; set; }
        public string ASIN { get; set; }
        public string SellerId { get; set; }
        public string SellerSKU { get; set; }
        public decimal LandedPrice { get; set; }
    }
}
