/*
 * Unit tests for the text parsers and small helpers that need no database: offer XML read into
 * TheirPrice lists, the tag snippet finders, the inventory feed lines, the counters of parsable
 * types and the file name stamp. The class is outside the "Engine" collection and uses no fixture.
 * One test switches the current culture and restores it in finally, so that the tests running
 * after it are unaffected.
 */
using System.Collections.Generic;
using System.Globalization;
using EvlaTor;
using Xunit;

namespace MelreLio.Tests
{
    public class ParserTests
    {
        /// <summary>
        /// Builds one listing element with fixed qualifiers; only the condition and the three
        /// amounts vary.
        /// </summary>
        private static string Listing(string condition, string landed, string listing, string shipping)
        {
            return "<LowestOfferListing><Qualifiers><ItemCondition>" + condition + "</ItemCondition><FulfillmentChannel>Merchant</FulfillmentChannel>" +
                   "<ShipsDomestically>True</ShipsDomestically><ShippingTime><Max>0-2 days</Max></ShippingTime>" +
                   "<SellerPositiveFeedbackRating>95-97%</SellerPositiveFeedbackRating></Qualifiers><SellerFeedbackCount>120</SellerFeedbackCount>" +
                   "<Price><LandedPrice><CurrencyCode>USD</CurrencyCode><Amount>" + landed + "</Amount></LandedPrice>" +
                   "<ListingPrice><CurrencyCode>USD</CurrencyCode><Amount>" + listing + "</Amount></ListingPrice>" +
                   "<Shipping><CurrencyCode>USD</CurrencyCode><Amount>" + shipping + "</Amount></Shipping></Price></LowestOfferListing>";
        }

        /// <summary>
        /// Two listings under one product, the second with another condition and other prices, so
        /// that any carry-over from one listing to the next would show.
        /// </summary>
        private static readonly string TwoListings =
            "<Response><Product><Identifiers><MarketplaceASIN><MarketplaceId>M1</MarketplaceId><ASIN>B0001</ASIN></MarketplaceASIN></Identifiers><LowestOfferListings>" +
            Listing("New", "14.00", "13.00", "1.00") + Listing("Used", "16.50", "12.50", "4.00") +
            "</LowestOfferListings></Product></Response>";

        /// <summary>The amounts use a dot, so a comma-decimal culture reads them the same.</summary>
        [Fact]
        public void ProcessXml_gives_one_offer_per_listing_with_its_own_prices()
        {
            CultureInfo culture = CultureInfo.CurrentCulture;
            CultureInfo.CurrentCulture = new CultureInfo("de-DE");
            List<TheirPrice> offers;
            try
            {
                // Parsed while the culture is de-DE; the amounts must still come out as 14.00 and
                // not 1400.
                offers = new Offers().ProcessXml(TwoListings);
            }
            finally
            {
                CultureInfo.CurrentCulture = culture;
            }

            Assert.Equal(2, offers.Count);
            Assert.Equal(new[] { "New", "Used" }, offers.ConvertAll(o => o.ItemCondition));
            // Each offer keeps its own amounts: the first listing gives 13.00 + 1.00 shipping and
            // its landed price 14.00.
            Assert.Equal(new[] { 14.00m, 16.50m }, offers.ConvertAll(o => o.LandedPrice));
            Assert.Equal(new[] { 13.00m, 12.50m }, offers.ConvertAll(o => o.ListingPrice));
            Assert.Equal(new[] { 1.00m, 4.00m }, offers.ConvertAll(o => o.Shipping));
            // The ASIN sits once under Identifiers and is copied to every offer.
            Assert.All(offers, o => Assert.Equal("B0001", o.ASIN));
            Assert.Equal("0-2 days", offers[0].ShippingTime);
        }

        [Fact]
        public void ProcessXml_of_a_response_without_listings_gives_no_offer()
        {
            // With no listing elements the result is an empty list, not null.
            Assert.Empty(new Offers().ProcessXml("<Response><ASIN>B0001</ASIN><LowestOfferListings></LowestOfferListings></Response>"));
            // A failed call answers an empty text.
            Assert.Empty(new Offers().ProcessXml(""));
        }

        [Fact]
        public void LowestOfferListings_take_the_first_listing_and_resume_from_its_positions()
        {
            string first = Listing("New", "14.00", "13.00", "1.00");

            // Returns the whole first element with its tags, even with 99 as the second argument,
            // and sets the static Len to that element's length.
            Assert.Equal(first, LowestOfferListings.LowestOfferListing(TwoListings, 99));
            Assert.Equal(first.Length, LowestOfferListings.Len);

            // Subtracting 41 strips both tags: 20 characters for the opening tag and 21 for the
            // closing one, leaving the element's content.
            string inner = first.Substring("<LowestOfferListing>".Length, first.Length - 41);
            Assert.Equal(inner, LowestOfferListings.LowestOfferListingFirst(TwoListings));
            // Start records where the first opening tag begins in the text.
            int start = LowestOfferListings.Start;
            Assert.Equal(TwoListings.IndexOf("<LowestOfferListing>"), start);

            Assert.Equal(inner, LowestOfferListings.LowestOfferListingRest(TwoListings));
            // After LowestOfferListingRest, Start is the earlier value less TagLength of the name.
            // TagLength is the name's length plus 3, 7 for ASIN, so here Start moves back by 21.
            Assert.Equal(start - FindSnippet.TagLength("LowestOfferListing"), LowestOfferListings.Start);
        }

        [Fact]
        public void Snippets_are_found_between_tags_and_missing_ones_give_na()
        {
            // Gives the text between the first opening tag and its closing tag.
            Assert.Equal("B0001", FindSnippet.MarkTagOne(TwoListings, "ASIN"));
            // Without the closing tag the result is "na".
            Assert.Equal("na", FindSnippet.MarkTagOne("<Response><ASIN>B0001</Response>", "ASIN"));
            Assert.Equal("12.50", ParseSnippet.ParsePageSnippet("Price (USD): 12.50;", "Price (USD):", ";"));
            // Given only a tag name, the result drops the surrounding spaces and the dollar sign.
            Assert.Equal("12.50", ParseSnippet.ParsePageSnippet("<Price> $12.50 </Price>", "Price"));
            Assert.Equal("na", ParseSnippet.ParsePageSnippet(TwoListings, "Title"));
            Assert.Equal("13.00", ParseSnippet.ParsePageSnippet(TwoListings, "<ListingPrice><CurrencyCode>USD</CurrencyCode><Amount>", "</Amount></ListingPrice>"));
            // A tag absent from the text gives 0.
            Assert.Equal(0, FindSnippet.TagIndex(TwoListings, "<Title>"));
            Assert.Equal(7, FindSnippet.TagLength("ASIN"));
        }

        [Fact]
        public void InventoryPrice_builds_the_header_and_lines()
        {
            var inventory = new InventoryPrice();
            // TemplateHeader starts as null. Assigning any value leaves the fixed header, which
            // Header() also returns.
            Assert.Null(inventory.TemplateHeader);
            inventory.TemplateHeader = "anything";
            Assert.Equal("sku\tprice\tquantity", inventory.TemplateHeader);
            Assert.Equal(inventory.Header(), inventory.TemplateHeader);
            // Each line starts with a newline so that it can be appended after the header, and the
            // price prints with two decimals and no grouping: 1234.5 becomes 1234.50.
            Assert.Equal("\nSKU-1\t1234.50\t3", inventory.BuildLine("SKU-1", 1234.5, 3));
            // An empty or null SKU produces no line at all.
            Assert.Equal("", inventory.BuildLine("", 12.5, 3));
            Assert.Equal("", inventory.BuildLine(null, 12.5, 3));
        }

        [Fact]
        public void TouchDataTypeC_raises_the_counters_of_every_type_that_parses()
        {
            var counters = new DataType();
            // Counts every type a value parses as, not a single best match: "5" raises int16, byte
            // and char, and each call raises stringCount, which makes 2 after two calls.
            counters.TouchDataTypeC("5");
            counters.TouchDataTypeC("2026-12-15");

            Assert.Equal(1, counters.int16Count);
            Assert.Equal(1, counters.bytebbCount);
            Assert.Equal(1, counters.charbbCount);
            Assert.Equal(1, counters.dateTimeCount);
            Assert.Equal(2, counters.stringCount);
            Assert.Equal(0, counters.boolCount);
        }

        [Fact]
        public void FileRename_stamps_the_name_without_separators()
        {
            // The stamp is joined to the name by "_" and has no slash, colon or space, so the
            // result stays a single valid file name.
            string stamped = FileStamp.FileRename("report.csv");

            Assert.EndsWith("_report.csv", stamped);
            Assert.DoesNotContain("/", stamped);
            Assert.DoesNotContain(":", stamped);
            Assert.DoesNotContain(" ", stamped);
        }
    }
}
