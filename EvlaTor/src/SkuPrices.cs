namespace EvlaTor
{
    /// <summary>
    /// One line of the price feed; quantity is written only when IncludeQuantity is set.
    /// </summary>
    public class SkuPrices
    {
        public string sku { get; set; }
        public decimal price { get; set; }
        public int quantity { get; set; }
    }
}
