/*
 * Turns a response holding several LowestOfferListing elements into a list of TheirPrice records,
 * one per closing tag. ProcessXml reads MarketplaceId and ASIN once from the whole text. For each
 * closing tag it then reads the offer fields from the remaining text through
 * FindSnippet.MarkTagOne and ParseSnippet.ParsePageSnippet, and cuts the text after that tag.
 * MakeDecimal and MakeInt turn text into numbers, giving 0 where parsing fails.
 */
using System;
using System.Collections.Generic;
using System.Globalization;

namespace EvlaTor
{
    public class Offers
    {
        
        /// <summary>
        /// These templates mark the text around the listing price and shipping amounts. {0} takes
        /// the currency code read for the current offer, so an amount in another currency does not
        /// match. The closing shipping marker also requires "&lt;/Price&gt;" right after
        /// "&lt;/Shipping&gt;".
        /// </summary>
        private string TagOneListingPrice = "<ListingPrice><CurrencyCode>{0}</CurrencyCode><Amount>";
        private string TagTwoListingPrice = "</Amount></ListingPrice>";
        private string TagOneShipping = "<Shipping><CurrencyCode>{0}</CurrencyCode><Amount>";
        private string TagTwoShipping = "</Amount></Shipping></Price>";

        public List<TheirPrice> ProcessXml(string xmlDoc)
        {
            FindSnippet.MarkTag(xmlDoc,"ShipsDomestically");
            //find the offerings

            int start = 0;
            int end = 0;
            string TagLowestOfferListingBegin = "<LowestOfferListing>";
            string TagLowestOfferListingClose = "</LowestOfferListing>";
           
            List<TheirPrice> offers = new List<TheirPrice>();

            string market = FindSnippet.MarkTagOne(xmlDoc, "MarketplaceId");
            string asin = FindSnippet.MarkTagOne(xmlDoc, "ASIN");
            
           
            // The loop ends once no closing tag is left, so text with none gives an empty list.
            while (xmlDoc.IndexOf(TagLowestOfferListingClose) > -1)
            {
                TheirPrice theirPrice = new TheirPrice();

                start = xmlDoc.IndexOf(TagLowestOfferListingBegin);
                if (xmlDoc.IndexOf(TagLowestOfferListingClose) > -1)
                {
                    end = xmlDoc.IndexOf(TagLowestOfferListingClose);
                }

                theirPrice.ASIN = asin;
                theirPrice.MarketplaceId = market;
                theirPrice.ItemCondition = FindSnippet.MarkTagOne(xmlDoc, "ItemCondition");
                theirPrice.FulfillmentChannel = FindSnippet.MarkTagOne(xmlDoc, "FulfillmentChannel");
                theirPrice.ShippingTime = FindSnippet.MarkTagOne(xmlDoc, "ShippingTime");
                theirPrice.ShippingTimeMax = FindSnippet.MarkTagOne(xmlDoc, "Max");
                theirPrice.SellerPositiveFeedbackRating = FindSnippet.MarkTagOne(xmlDoc, "SellerPositiveFeedbackRating");
                theirPrice.SellerFeedbackCount = MakeInt(FindSnippet.MarkTagOne(xmlDoc, "SellerFeedbackCount"));
                theirPrice.LandedPrice = MakeDecimal(FindSnippet.MarkTagOne(xmlDoc, "LandedPrice"));
                theirPrice.LandedPriceCurrencyCode = FindSnippet.MarkTagOne(xmlDoc, "CurrencyCode");
                theirPrice.LandedPriceCurrencyCodeAmount = FindSnippet.MarkTagOne(xmlDoc, "Amount");
                
                // With currency USD this gives
                // "<ListingPrice><CurrencyCode>USD</CurrencyCode><Amount>", which ParsePageSnippet
                // matches literally and ignoring case.
                string pageOneListingPrice = String.Format(TagOneListingPrice, theirPrice.LandedPriceCurrencyCode);
                string pageTwoListingPrice = String.Format(TagTwoListingPrice, theirPrice.LandedPriceCurrencyCode);
                // A missing match returns "na", which MakeDecimal turns into 0.
                theirPrice.ListingPrice =MakeDecimal( ParseSnippet.ParsePageSnippet(xmlDoc, pageOneListingPrice, pageTwoListingPrice) );

                string pageOneShipping = String.Format(TagOneShipping, theirPrice.LandedPriceCurrencyCode);
                string pageTwoShipping = String.Format(TagTwoShipping, theirPrice.LandedPriceCurrencyCode);
                theirPrice.Shipping = MakeDecimal( ParseSnippet.ParsePageSnippet(xmlDoc, pageOneShipping, pageTwoShipping) );

                // A fresh record is added rather than theirPrice itself. Its ShippingTime takes
                // the value read for Max, and its LandedPrice is parsed from the Amount text, not
                // taken from the LandedPrice value read above.
                offers.Add(new TheirPrice
                {
                    ASIN = theirPrice.ASIN,
                    MarketplaceId = theirPrice.MarketplaceId,
                    ItemCondition = theirPrice.ItemCondition,
                    FulfillmentChannel = theirPrice.FulfillmentChannel,
                    ShippingTime = theirPrice.ShippingTimeMax,
                    SellerPositiveFeedbackRating = theirPrice.SellerPositiveFeedbackRating,
                    SellerFeedbackCount = theirPrice.SellerFeedbackCount,
                    LandedPrice = MakeDecimal(theirPrice.LandedPriceCurrencyCodeAmount),
                    LandedPriceCurrencyCode = theirPrice.LandedPriceCurrencyCode,
                    ListingPrice = theirPrice.ListingPrice,
                    Shipping = theirPrice.Shipping
                });

                // Cuts away the current listing. Example: close at 100 in a 500-character string
                // gives Substring(120, 380), which continues from just before the end of
                // "</LowestOfferListing>" to the end of the text.
                xmlDoc = xmlDoc.Substring(end + TagLowestOfferListingClose.Length - 1, (xmlDoc.Length - end - TagLowestOfferListingClose.Length + 1));

                
            }
            return offers;
        }

        /// <summary>
        /// Returns 0 for null, empty or unparsable text, including "na". Amounts in the response
        /// use a dot, whatever the current culture.
        /// </summary>
        private decimal MakeDecimal(string value)
        {
            decimal out1 = new decimal(0.0);
            decimal.TryParse(value, NumberStyles.Number, CultureInfo.InvariantCulture, out out1);
            return out1;
        }

        /// <summary>
        /// Uses integer style in the current culture, so null, empty or "1,234" all give 0, because
        /// thousands separators are not allowed.
        /// </summary>
        private int MakeInt(string value)
        {
            int out1 = 0;
            int.TryParse(value, out out1);
            return out1;

        }

    }
}
