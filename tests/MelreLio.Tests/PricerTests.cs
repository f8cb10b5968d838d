/*
 * Drives PriceManager against the marketplace folder the fixture set up: the live service calls, a
 * full pricing pass, the feed file builder, the logger and the list of drive settings. Each test
 * writes its offers with WriteOffers and inserts its rows under its own merchant id before calling
 * in. Results are read back from the database, from the files under InitSettings.Drive and from
 * the static state the calls fill. Statics a test changes, such as serviceURL and IncludeQuantity,
 * are restored in finally because the fixture outlives the test.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using EvlaTor;
using MarketplaceWebServiceProducts.Model;
using Xunit;

namespace MelreLio.Tests
{
    [Collection("Engine")]
    public class PricerTests
    {
        private readonly EngineFixture fixture;

        public PricerTests(EngineFixture fixture)
        {
            this.fixture = fixture;
        }

        private static ASINListType Asins(params string[] asins)
        {
            return new ASINListType { ASIN = asins.ToList() };
        }

        /// <summary>
        /// Joins every matching file in a folder under Drive, in the order GetFiles returns them,
        /// so a test reads all stamped copies at once.
        /// </summary>
        private static string ReadAll(string folder, string pattern)
        {
            return string.Concat(Directory.GetFiles(InitSettings.Drive + folder, pattern).Select(File.ReadAllText));
        }

        [Fact]
        public void Marketplace_calls_answer_from_the_marketplace_folder()
        {
            InitSettings.MerchantId = "CALLS1";
            // The merchant's own offer and two competitors on one ASIN, plus one offer on another
            // ASIN that must not appear.
            fixture.WriteOffers(
                new[] { "CALLS1", "CALL-SKU", "B000CALLS1", "20.00", "0.00" },
                new[] { "SELLER2", "S2", "B000CALLS1", "9.00", "4.00" },
                new[] { "SELLER3", "S3", "B000CALLS1", "11.00", "1.00" },
                new[] { "SELLER3", "S4", "B000OTHER1", "5.00", "0.00" });
            var pm = new PriceManager();

            // GetServiceStatusLive both returns the status and stores it in _ServiceStatus.status.
            Assert.Equal("GREEN", pm.GetServiceStatusLive());
            Assert.Equal("GREEN", _ServiceStatus.status);

            List<TheirPrice> offers = new Offers().ProcessXml(pm.LowestOfferListingsForASIN(Asins("B000CALLS1")));
            // Only the two other sellers come back, lowest landed price first, with landed =
            // listing + shipping: 11 + 1 = 12 and 9 + 4 = 13.
            Assert.Equal(new[] { 12m, 13m }, offers.ConvertAll(o => o.LandedPrice));
            Assert.Equal(new[] { 11m, 9m }, offers.ConvertAll(o => o.ListingPrice));
            // The call used up quota, so the quota left is below the maximum.
            Assert.True(_LowestOfferState.QuotaMax > _LowestOfferState.QuotaRemaining);

            // GetMyPrice answers with the merchant's own offer: SKU CALL-SKU at a landed price of
            // 20.00.
            string myPrice = pm.GetMyPrice(Asins("B000CALLS1"));
            Assert.Contains("<SellerSKU>CALL-SKU</SellerSKU>", myPrice);
            Assert.Contains("<LandedPrice><CurrencyCode>USD</CurrencyCode><Amount>20.00</Amount></LandedPrice>", myPrice);
            Assert.True(_MyPriceState.QuotaMax > 0);

            // The answer is read from pm.tempDoc. The count of 3 includes the merchant's own
            // offer, while the lowest landed price, 12.00, is a competitor's.
            pm.GetCompetitivePricingForASIN(Asins("B000CALLS1"));
            Assert.Contains("<LandedPrice><CurrencyCode>USD</CurrencyCode><Amount>12.00</Amount></LandedPrice>", pm.tempDoc);
            Assert.Contains("<OfferListingCount>3</OfferListingCount>", pm.tempDoc);

            string marketplace = PriceManager.serviceURL;
            // A folder that does not exist makes the status RED. The URL is restored in finally
            // because later tests share it.
            PriceManager.serviceURL = fixture.Work + "closed-marketplace";
            try
            {
                Assert.Equal("RED", pm.GetServiceStatusLive());
            }
            finally
            {
                PriceManager.serviceURL = marketplace;
            }
        }

        /// <summary>
        /// The pass behind the licence check. The no-listing row comes second, after a row with an
        /// own price, which must not carry over to it.
        /// </summary>
        [Fact]
        public void A_pricing_pass_prices_stores_logs_and_submits_the_feed()
        {
            const string merchant = "PRICER1";
            InitSettings.MerchantId = merchant;
            var dm = new DataManager();
            // Three rows in insert order: a floor of 30 above a ceiling of 20, a row with no
            // listing at all, and a row with a MAP floor of 12.
            long problem = dm.InsertPricerFile(merchant, "PROBLEM-SKU-000000002", "B000PROBLM", "000000000000222", 30m, 20m, 0m, 1, "venue");
            long noListing = dm.InsertPricerFile(merchant, "NOLIST-SKU-0000000001", "B000NOLIST", "000000000000111", 10m, 20m, 0m, 1, "venue");
            long priced = dm.InsertPricerFile(merchant, "PRICED-SKU-0000000003", "B000PRICED", "000000000000333", 10m, 20m, 12m, 1, "venue");
            fixture.WriteOffers(
                new[] { merchant, "PROBLEM-SKU-000000002", "B000PROBLM", "25.00", "0.00" },
                new[] { "SELLER2", "S2", "B000PROBLM", "13.00", "1.00" },
                new[] { merchant, "PRICED-SKU-0000000003", "B000PRICED", "18.00", "0.00" },
                new[] { "SELLER2", "S2", "B000PRICED", "13.00", "1.00" },
                new[] { "SELLER3", "S3", "B000PRICED", "15.00", "1.00" });

            var pm = new PriceManager();
            // Starting the wait at 100 makes its percentage changes easy to read.
            PriceManager._timerA = 100;
            // RunPricer is non-public, so it is called by reflection with the merchant and 3.
            typeof(PriceManager).GetMethod("RunPricer", BindingFlags.NonPublic | BindingFlags.Instance)
                .Invoke(pm, new object[] { merchant, 3 });

            Assert.Equal(3, pm.TableCount());
            Assert.Equal(4, pm.TableCounter());
            // The quota headers show plenty left, so each priced ASIN shortens the wait by 10 %.
            Assert.Equal(72, PriceManager._timerA);
            const string stored = "SELECT [Price], [TheirMinPrice], [TheirMaxPrice], [CompetitorCount], [active] FROM [dbo].[PricerFile] WHERE [Id] = @Id";
            // No competitor: the middle of the bounds; no own offer: inactive.
            Assert.Equal(new[] { "15", "0", "0", "0", "0" }, EngineFixture.Row(stored, "@Id", noListing));
            // The floor of 30 is above the maximum of 20: stored, but a problem.
            Assert.Equal(new[] { "30", "14", "14", "1", "1" }, EngineFixture.Row(stored, "@Id", problem));
            // The lowest competitor, 14, is above the MAP floor of 12.
            Assert.Equal(new[] { "14", "14", "16", "2", "1" }, EngineFixture.Row(stored, "@Id", priced));

            string feed = ReadAll(InitSettings.Output, "*SubmittedAmazon.txt");
            // Only the no-listing row and the priced row reach the feed, in insert order and with
            // two decimals each; the row priced at 30 does not.
            Assert.Equal("sku\tprice\nNOLIST-SKU-0000000001\t15.00\nPRICED-SKU-0000000003\t14.00", feed);
            Assert.Equal(feed, ReadAll(InitSettings.Outputarchive, "*SubmittedAmazon.txt"));
            Assert.Equal("_DONE_", _SubmitFeedState.FeedProcessingStatus);
            // Submitting the feed writes the new price, 14.00, back into offers.txt as the
            // merchant's offer for that SKU.
            Assert.Contains(merchant + "\tPRICED-SKU-0000000003\tB000PRICED\tNew\tMerchant\t0-2 days\t95-97%\t120\tUSD\t14.00\t0.00",
                File.ReadAllText(Path.Combine(InitSettings.ServiceURL, "offers.txt")));

            // Each log line follows a newline, so the leading \n anchors the match at the start of
            // a row.
            Assert.Contains("\nPROBLEM-SKU-000000002\tB000PROBLM\t000000000000222\t0.00\t0.00\t30.00\t20.00", ReadAll(InitSettings.Problems, "*problems.txt"));
            Assert.Contains("\nNOLIST-SKU-0000000001\tB000NOLIST\t000000000000111\t0.00\t0.00\t10.00\t20.00", ReadAll(InitSettings.Problems, "*noListing.txt"));
            string output = ReadAll(InitSettings.Problems, "*output.txt");
            Assert.Contains("\nB000PROBLM\tPROBLEM-SKU-000000002\t0.00\t30.00\t30.00\t20.00\t14.00\t14.00\t1\t*", output);
            Assert.Contains("\nB000NOLIST\tNOLIST-SKU-0000000001\t0.00\t15.00\t10.00\t20.00\t0.00\t0.00\t0\t*", output);
            Assert.Contains("\nB000PRICED\tPRICED-SKU-0000000003\t0.00\t14.00\t12.00\t20.00\t14.00\t16.00\t2\t*", output);
        }

        [Fact]
        public void BuildFileFromList_writes_the_feed_with_or_without_quantity_and_empties_the_list()
        {
            var pm = new PriceManager();
            try
            {
                // One instance serves both feed layouts. BuildFileFromList empties skuPrices, so
                // each round writes only the one row it added.
                foreach (bool quantity in new[] { false, true })
                {
                    PriceManager.IncludeQuantity = quantity;
                    pm.skuPrices.Add(new SkuPrices { sku = "SKU-1", price = 1234.5m, quantity = 3 });
                    // The returned path lies under Drive joined with the folder passed in.
                    string path = pm.BuildFileFromList("reports/");

                    Assert.StartsWith(InitSettings.Drive + "reports/", path);
                    Assert.Equal(quantity ? "sku\tprice\tquantity\nSKU-1\t1234.50\t3" : "sku\tprice\nSKU-1\t1234.50", File.ReadAllText(path));
                    Assert.Empty(pm.skuPrices);
                }
            }
            finally
            {
                // Restored so that later pricing passes write the two-column feed that the pass
                // test expects.
                PriceManager.IncludeQuantity = false;
            }
        }

        [Fact]
        public void Logger_appends_to_the_log_under_Drive_and_Logs()
        {
            // Log appends to log.txt under Drive + Logs, and the entry carries the exception's
            // type name and message.
            Logger.Log(new InvalidOperationException("the feed was refused"));

            string log = File.ReadAllText(InitSettings.Drive + InitSettings.Logs + "log.txt");
            Assert.Contains("InvalidOperationException", log);
            Assert.Contains("the feed was refused", log);
        }

        [Fact]
        public void InitDriveSettings_lists_the_ten_folders_in_order()
        {
            // Drive comes first and outputarchive last, and each value is read from the matching
            // InitSettings field.
            List<Settings> folders = new InitSettings().InitDriveSettings();

            Assert.Equal(new[] { "drive", "dir", "dirlog", "input", "output", "problems", "reports", "logs", "inputarchive", "outputarchive" },
                folders.ConvertAll(s => s.name));
            Assert.Equal(InitSettings.Drive, folders[0].value);
            Assert.Equal(InitSettings.Outputarchive, folders[9].value);
        }
    }
}
