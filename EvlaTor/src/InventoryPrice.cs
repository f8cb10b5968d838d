using System;
using System.Globalization;

namespace EvlaTor
{
    /// <summary>
    /// Builds tab-separated inventory price-upload text: one header row followed by lines from
    /// BuildLine.
    /// </summary>
    public class InventoryPrice
    {
        private string templateHeader;
        public string TemplateHeader
        {
            get { return templateHeader; }
            // Ignores the assigned value and always stores the fixed header; until the setter is
            // called, the property returns null.
            set { templateHeader = Header(); }
        }

        public string Header()
        {
            return "sku\tprice\tquantity";
        }

        /// <summary>
        /// Returns an empty string for a null or empty sku so callers can append the result
        /// unconditionally.
        /// </summary>
        public string BuildLine(string sku, double price, int quantity)
        {
            string lineRequest = string.Empty;
            if (sku != null && sku.Equals(string.Empty) == false)
            {
                // Each line begins with a line feed, so it follows the previous text on a line of
                // its own. The price has a dot and no thousands separator: 1234.5 gives "1234.50".
                lineRequest = String.Format("\n{0}\t{1}\t{2}", sku, price.ToString("F2", CultureInfo.InvariantCulture), quantity);
            }
            return lineRequest;
        }
    }
}
