/*
 * Reprices a merchant's catalogue in a loop. Rows from the PricerFile table are batched by ASIN.
 * For each ASIN, the lowest competing offers and the seller's own listed price are fetched from
 * the marketplace products API. A new price between a MAP-raised floor and the row's maximum is
 * then queued in skuPrices. ToPriceFile turns that queue into a tab-separated flat file and
 * submits it as a price feed once the submit interval has passed. The API calls in Calculate are
 * followed by sleeps of _timerA ms, which SetTimers tunes from the quota headers those calls
 * record. Setting Kill stops work in stages: ToPriceFile sets Kill0, RunPricer then sets Kill1,
 * and RunJob sets Kill2 and returns.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text;
using System.Threading;
using System.Xml;
using MarketplaceWebService;
using MarketplaceWebService.Model;
using MarketplaceWebServiceProducts;
using MarketplaceWebServiceProducts.Model;

namespace EvlaTor
{
    /// <summary>
    /// Credentials, paths and the submit interval come from InitSettings. The static fields below
    /// copy those settings once, when the type initialises. The instance flags copy them when each
    /// PriceManager is built. Later changes to InitSettings therefore don't reach these copies,
    /// though Calculate and ToPriceFile also read some settings from InitSettings directly.
    /// </summary>
    public class PriceManager : InitSettings
    {
        private const string applicationName = "Teltanex Pricer";
        private const string applicationVersion = "1.0";
        /// <summary>
        /// Row limit for each pricing pass. It is filled from the license's NumberOfSkus and used
        /// as the TOP count in the query, so it stays 0, which loads no rows, until a license check
        /// succeeds.
        /// </summary>
        private int LicensedSkus;
        /// <summary>
        /// Shutdown chain driven by Kill: ToPriceFile sets Kill0, RunPricer sees it and sets Kill1,
        /// and RunJob sees Kill1 and sets Kill2, which ends its loop. None of these flags is reset
        /// here, so an instance that has stopped stays stopped.
        /// </summary>
        private bool Kill0;
        private bool Kill1;
        private bool Kill2;
        /// <summary>
        /// Carries state between TranslateMyPrice calls. It is set on a LandedPrice element so that
        /// the next parsable Amount text is read as the landed price, then cleared. Because it is a
        /// field, it survives into the next response if no Amount followed.
        /// </summary>
        private bool isLandedPrice;
        /// <summary>
        /// Last raw XML from the competitive-pricing or lowest-offer call, overwritten on each
        /// successful call.
        /// </summary>
        public string tempDoc;
        private TeltanexService.ProductType pty = new TeltanexService.ProductType();
        private TeltanexService.RegistrationType krt = new TeltanexService.RegistrationType();
        /// <summary>
        /// License record sent to the service and replaced by its reply in IsLicenseValid. Its
        /// NumberOfSkus decides how many rows are priced, and its isValidLicense decides whether
        /// the job continues.
        /// </summary>
        private TeltanexService.LicenseType lt = new TeltanexService.LicenseType();
       /// <summary>
       /// Endpoint shared by every marketplace client built in this class.
       /// </summary>
       public static string serviceURL = InitSettings.ServiceURL;
        public static string MWSAuthToken = InitSettings.MwsAuth;
        /// <summary>
        /// Rows of the current pass. GetAllPricerFileByMerchantId clears and refills this same
        /// list, and Calculate looks rows up in it by ASIN.
        /// </summary>
        private List<Tables> tables = new List<Tables>();
        private List<MyPrice> myprices = new List<MyPrice>();
        private List<TheirPrice> theirprices = new List<TheirPrice>();
        private static string connString = InitSettings.ConnString;
        /// <summary>
        /// Progress counters read through the accessor methods: rows loaded this pass, the row
        /// RunPricer has reached, and passes completed.
        /// </summary>
        public static int tableCount = 0;
        public static int tableCounter = 0;
        public static long jobCounter = 0;
        /// <summary>
        /// Percentage of API quota remaining at or above which SetTimers shortens _timerA by 10%.
        /// </summary>
        public static int targetQuotient = 80;
        /// <summary>
        /// _timerA is the sleep in ms after each throttled call and is retuned while running.
        /// timerB is the sleep before a feed submission.
        /// </summary>
        public static int _timerA = 100;
        public static int timerB = 125;
        public static int timerC = 500;
        /// <summary>
        /// Row reached by the pass when the last feed was written; ToPriceFile copies
        /// tempLastJobPlaceHolder here. RunPricer compares it with the row number at every 20th
        /// row, and each new instance starts its own tempLastJobPlaceHolder from it.
        /// </summary>
        public static int LastJobPlaceHolder = 1;
        /// <summary>
        /// Copied from the static field when the instance is built. RunPricer advances it to each
        /// row where a batch is flushed and resets it to 1 at the last row.
        /// </summary>
        int tempLastJobPlaceHolder = PriceManager.LastJobPlaceHolder;
        public static bool LastJobPlaceHolderAction = true;
        /// <summary>
        /// Adds a quantity column to the submitted feed and a quantity to each queued SkuPrices
        /// entry.
        /// </summary>
        public static bool IncludeQuantity = false;
        bool submitToAmazon = InitSettings.SubmitToAmazon;
        bool logOutput = InitSettings.LogOutput;
        bool logNoListing = InitSettings.LogNoListing;
        /// <summary>
        /// When true, SetPrice ignores competitors and prices every row at maxPrice less one cent.
        /// </summary>
        bool maxPriceLessCentTest = InitSettings.MaxPriceLessCentTest;
        bool logProblem = InitSettings.LogProblems;
       public static int ProductId = 0;
        public static string problemAsin = "";
        public static string ProductGuid = string.Empty;
        /// <summary>
        /// License identity copied into lt before each service lookup in IsLicenseValid.
        /// </summary>
        public static string License = string.Empty;
        public static string LicenseGuid = string.Empty;
        public static string ExpiryDate = string.Empty;
        /// <summary>
        /// Message of the most recent exception from a marketplace call. It isn't cleared when a
        /// later call succeeds.
        /// </summary>
        public static string WarningMessage = string.Empty;
        /// <summary>
        /// When true, Calculate retunes _timerA through SetTimers after every ASIN.
        /// SetSmallFeedTimers clears it for small catalogues so their spread-out delay stays fixed
        /// for the pass.
        /// </summary>
        bool TimerOn = true;
        /// <summary>
        /// Set from outside to request a stop. ToPriceFile reacts at its next check, submitting the
        /// queue at once when submission is on.
        /// </summary>
        public static bool Kill = false;
        /// <summary>
        /// Pending price changes. They accumulate across Calculate calls until BuildFileFromList
        /// writes them out and clears the list.
        /// </summary>
        public List<SkuPrices> skuPrices = new List<SkuPrices>();
        /// <summary>
        /// Starts at construction time, so the first submit interval counts from when the instance
        /// was built.
        /// </summary>
        DateTime LastSubmitPriceFeedTime = DateTime.Now;
        /// <summary>
        /// Shared by BuildMyPriceTable and TranslateMyPrice, and replaced with a new object for
        /// each response.
        /// </summary>
        MyPrice myprice = new MyPrice();

        /// <summary>
        /// Instance accessors for static counters, so every PriceManager reports the same values.
        /// </summary>
        public int TableCount()
        {
            return tableCount;
        }


        public int TableCounter()
        {
            return tableCounter;
        }


        public long JobCounter()
        {
            return jobCounter;
        }


        /// <summary>
        /// Runs unitOfWork exactly numberOfCalls times, whether or not it succeeds. An exception's
        /// inner exception and the exception itself are logged, then the next attempt follows, so
        /// failures don't escape. The action must make later attempts harmless itself, as
        /// IsLicenseValid does by checking NumberOfSkus.
        /// </summary>
        private void RepeatCall(int numberOfCalls, Action unitOfWork)
        {
            for (int i = 1; i <= numberOfCalls; i++)
            {
                try
                {
                    unitOfWork();
                }
                catch (Exception e)
                {
                    Logger.Log(e.InnerException);
                    Logger.Log(e);
                    continue;
                }
            }
        }


        /// <summary>
        /// Fixes jobDateTime from the service clock, then prices passes until Kill2 is set,
        /// counting each pass in jobCounter. It returns the static Kill flag, which is true after a
        /// requested stop and false when an invalid license ended the loop on its own.
        /// </summary>
        public bool RunJob(string merchantId)
        {

            // Quota and feed state start cleared for this job. SetTimers reads the quota fields,
            // so they stay at zero until the first API responses arrive.
            _MyPriceState.QuotaRemaining = 0;
            _MyPriceState.QuotaMax = 0;
            _LowestOfferState.QuotaRemaining = 0;
            _LowestOfferState.QuotaMax = 0;
            _SubmitFeedState.SubmittedDate = "";
            _SubmitFeedState.StartedProcessingDate = DateTime.Now;
            _SubmitFeedState.CompletedProcessingDate = DateTime.Now;

            int DayInCalendar = DateTime.Now.DayOfYear;
            int today = DateTime.Now.DayOfYear - 1;
            DateTime jobDateTime = DateTime.Now;
            TimeSpan ts = new TimeSpan(0, 0, 0, 0);
            TeltanexService.TeltanexServiceClient client = new TeltanexService.TeltanexServiceClient();
            DateTime serverTime = DateTime.Now;
            // If the service clock can't be read, serverTime keeps the local time taken just
            // above.
            try
            {
                serverTime = client.ServerTime();
            }
            catch
            {
            }

            DateTime computerTime = DateTime.Now;
            // With a fixed seed, Random yields the same sequence on each run under the same
            // runtime, so s is a repeatable offset rather than a fresh one.
            Random rnd = new Random(11);
            int s = rnd.Next(1, 3600);
            computerTime = computerTime.AddSeconds(s);

            // Both branches set ts to the absolute gap and bring jobDateTime back to serverTime.
            // For example, a computer time of 10:00:30 against a server time of 10:00:00 gives ts
            // of 30 s and a jobDateTime of 10:00:00.
            if (computerTime.CompareTo(serverTime).Equals(1))
            {
                ts = computerTime.Subtract(serverTime);
                jobDateTime = computerTime.Subtract(ts);
            }
            else
            {
                ts = serverTime.Subtract(computerTime);
                jobDateTime = computerTime.Add(ts);
            }

            while (Kill2 == false)
            {

                // A stop that has already reached RunPricer ends this loop after the current pass.
                if (Kill1)
                {
                    _ServiceStatus.status = "Step 2";
                    Kill2 = true;

                }

                // computerTime isn't refreshed inside the loop, so this keeps jobDateTime at the
                // serverTime found before it.
                if (computerTime.CompareTo(jobDateTime).Equals(1))
                {
                    jobDateTime = computerTime.Subtract(ts);
                }
                else
                {
                    jobDateTime = computerTime.Add(ts);
                }

                // today starts one below DayInCalendar, so the first pass always checks the
                // license. Afterwards both are set to jobDateTime.Day, the day of the month, and
                // another check needs them to differ again.
                if (!DayInCalendar.Equals(today))
                {
                    if (IsLicenseValid())
                    {
                        LicensedSkus = lt.NumberOfSkus;
                    }
                    else
                    {
                        // An invalid license ends the loop after this pass. If no earlier check
                        // set LicensedSkus, it is still 0, and this pass loads no rows.
                        _ServiceStatus.status = "Invalid License§";
                        Kill2 = true;

                    }
                    DayInCalendar = jobDateTime.Day;
                    today = DayInCalendar;

                }
                else
                {
                    DayInCalendar = jobDateTime.Day;
                }


                // Each pass reloads the rows, so catalogue edits in the database take effect from
                // the next pass.
                RunPricer(merchantId, LicensedSkus);
                jobCounter++;
            }
            return Kill;
        }


        /// <summary>
        /// Fills lt with the merchant's license identity and asks the service for the license by
        /// GUID, with up to three attempts. Because lt is a field, once it holds a positive
        /// NumberOfSkus, later calls make no request and return the stored isValidLicense. If every
        /// attempt fails, lt keeps the identity set here and its previous isValidLicense.
        /// </summary>
        private bool IsLicenseValid()
        {
            DateTime dt = DateTime.Now;
            lt.MerchantId = InitSettings.MerchantId;
            lt.License = License;
            lt.Guid = LicenseGuid;
            lt.ProductId = ProductId;
            pty.Guid = ProductGuid;
            int calls = 3;
            TeltanexService.TeltanexServiceClient client = new TeltanexService.TeltanexServiceClient();
            try
            {
                RepeatCall(calls, () =>
                {
                    // Fetches only while no SKU count is known. The returned object replaces lt,
                    // identity fields included.
                    if (lt.NumberOfSkus.Equals(0))
                    {
                        lt = client.SelectLicenseByGuid(lt);
                    }
                    else if (lt.NumberOfSkus > 0)
                    {
                        // RepeatCall received its count by value, so this assignment doesn't
                        // shorten its loop. The remaining attempts reach this branch and make no
                        // request.
                        calls = 0;
                    }
                });
            }
            catch (Exception e)
            {
                Logger.Log(e);
            }

            return lt.isValidLicense;
        }


        /// <summary>
        /// Spreads a small catalogue across the submit window. With SubmitMinutes of 10 (600 s) and
        /// 50 rows, each row gets 12 s, so _timerA becomes 12 * 1005 = 12060 ms, at most 60000 ms.
        /// The cast to int happens before the multiply, so 12.5 s counts as 12. A pass without rows
        /// changes nothing.
        /// </summary>
        private void SetSmallFeedTimers()
        {
            double SubmitTime = InitSettings.SubmitMinutes * 60;
            if (tableCount > 0 && tableCount < SubmitTime)
            {
                double temp = SubmitTime / tableCount;

                if (temp > SubmitTime)
                {
                    InitSettings.SubmitMinutes = (int)temp / 60;
                }

                if (temp * 1005 < 60000)
                {
                    _timerA = (int)temp * 1005;
                    // Clearing TimerOn keeps SetTimers from retuning this spread-out delay during
                    // the pass.
                    TimerOn = false;
                }
                else
                {
                    _timerA = 60000;
                    TimerOn = false;
                }
            }
            else
            {
                // Catalogues with at least as many rows as there are seconds in the window leave
                // the delay to SetTimers, which tunes it from quota.
                TimerOn = true;
            }
        }


        /// <summary>
        /// Loads the rows, then walks them in Id order, gathering ASINs into al and handing each
        /// batch to Calculate, which also sleeps and may submit the feed. A batch closes every
        /// pause rows, and leftover rows go to the final Calculate after the loop. With 25 rows and
        /// a pause of 10, Calculate gets rows 1–10, then 11–20, then 21–25. A set Kill0 aborts
        /// before the next row, leaving the gathered batch unpriced.
        /// </summary>
        private void RunPricer(string merchantId, int LicensedSkus)
        {
            tables = GetAllPricerFileByMerchantId(InitSettings.MerchantId, LicensedSkus);
            tableCount = tables.Count;

            SetSmallFeedTimers();

            if (tableCount.Equals(0))
            {
                return;
            }

            bool status = false;
            // This local counter shadows the static field of the same name. It is copied out at
            // the end of each row so that ToPriceFile can read progress.
            int tableCounter = 1;
            ASINListType al = new ASINListType();

            foreach (Tables table in tables)
            {
                if (Kill0)
                {
                    _ServiceStatus.status = "Step 1";
                    Kill1 = true;
                    return;
                }


                // Every 20th row checks the service status. Anything other than GREEN blocks in
                // PausePricer until the service recovers, and the row is batched then.
                if ((tableCounter % 20) == 0)
                {
                    // At these rows the ASIN is added only when LastJobPlaceHolder is at or below
                    // the row number, whichever way LastJobPlaceHolderAction is set. With
                    // LastJobPlaceHolder at 40, row 20 is left out and row 40 is kept. Rows that
                    // aren't multiples of 20 are always added.
                    string st = GetServiceStatusLive();

                    if (LastJobPlaceHolderAction)
                    {
                        if (PriceManager.LastJobPlaceHolder <= tableCounter)
                        {
                            if (st.Equals("GREEN"))
                            {
                                // Rows whose ASIN text is the literal NULL are skipped, but they
                                // still count toward the row number and batching.
                                if ((table.ASIN != null) && !(table.ASIN.Equals("NULL")))
                                {
                                    al.ASIN.Add(table.ASIN);
                                }
                                status = true;
                            }
                            else
                            {
                                // An empty string from a failed status call also lands here, so a
                                // network failure pauses pricing just like a non-GREEN status.
                                status = false;
                                PausePricer(status);
                                if ((table.ASIN != null) && !(table.ASIN.Equals("NULL")))
                                {
                                    al.ASIN.Add(table.ASIN);
                                }
                            }
                        }
                    }
                    else
                    {
                        if (PriceManager.LastJobPlaceHolder <= tableCounter)
                        {
                            if (st.Equals("GREEN"))
                            {
                                if ((table.ASIN != null) && !(table.ASIN.Equals("NULL")))
                                {
                                    al.ASIN.Add(table.ASIN);
                                }
                                status = true;
                            }
                            else
                            {
                                status = false;
                                PausePricer(status);
                                if ((table.ASIN != null) && !(table.ASIN.Equals("NULL")))
                                {
                                    al.ASIN.Add(table.ASIN);
                                }
                            }
                        }
                    }



                }
                else
                {
                    if ((table.ASIN != null) && !(table.ASIN.Equals("NULL")))
                    {
                        al.ASIN.Add(table.ASIN);
                    }
                    status = true;
                }

                // Batch size is ten ASINs, or the whole catalogue when it has fewer rows; 7 rows
                // give one batch at row 7.
                int pause = 10;
                if (tableCount < 10)
                {
                    pause = tableCount;
                }
                else
                {
                    pause = 10;
                }

                //pause after x asin pricer calls
                if ((tableCounter % pause) == 0)
                {
                    // While LastJobPlaceHolderAction is true, flushing waits until the row reaches
                    // tempLastJobPlaceHolder, and ASINs keep accumulating meanwhile. With the
                    // placeholder at 30, rows 10 and 20 don't flush, and row 30 sends everything
                    // gathered so far in one batch.
                    if (LastJobPlaceHolderAction)
                    {
                        if (tempLastJobPlaceHolder <= tableCounter)
                        {
                            // Advancing the placeholder to this row lets every later multiple of
                            // pause flush. ToPriceFile saves it to LastJobPlaceHolder when it
                            // writes the feed.
                            tempLastJobPlaceHolder = tableCounter;
                            Calculate(al);
                            al.ASIN.Clear();
                            PauseLeakyBucket(_timerA);

                        }
                    }
                    else
                    {
                        tempLastJobPlaceHolder = tableCounter;
                        Calculate(al);
                        al.ASIN.Clear();
                        PauseLeakyBucket(_timerA);
                    }
                }

                // At the last row the placeholder drops back to 1, so the next pass flushes from
                // its first batch. A flush on this same row runs before the reset.
                if (tables.Count.Equals(tableCounter))
                {
                    tempLastJobPlaceHolder = 1;
                }

                tableCounter++;
                PriceManager.tableCounter = tableCounter;

            }

            // Prices the remainder left after the last full batch. When the row count is a
            // multiple of pause, al is empty here, and Calculate only does its end-of-batch file
            // handling.
            Calculate(al);
            al.ASIN.Clear();
            PauseLeakyBucket(_timerA);

        }


        /// <summary>
        /// Prices each ASIN in al with two API calls: the lowest competing offers and the seller's
        /// own listing. It then updates the row in the database and queues a changed price into
        /// skuPrices. After the batch it writes the optional log files and hands skuPrices to
        /// ToPriceFile, which decides whether to submit now.
        /// </summary>
        public void Calculate(ASINListType al)
        {
            StringBuilder logFile = new StringBuilder();
            StringBuilder priceFile = new StringBuilder();
            StringBuilder noListingFile = new StringBuilder();
            StringBuilder problemFile = new StringBuilder();
            DataManager dm = new DataManager();
            Offers offers = new Offers();
            bool problemFlag = false;
            decimal theirMinPrice = 0.0M;
            decimal theirMaxPrice = 0.0M;
            decimal asinMinPrice = 0.0M;
            decimal asinMaxPrice = 0.0M;

            int asinIndex = 0;
            while (asinIndex < al.ASIN.Count)
            {
                SkuPrices skuPrice = new SkuPrices();
                ASINListType singleAsin = new ASINListType(); //break loop into single ASINs
                singleAsin.ASIN.Add(al.ASIN[asinIndex]);//break loop into single ASINs
                // One request per ASIN. totalOffers counts the parsed offers, which exclude the
                // seller's own because the request sets ExcludeMe.
                string lowestOfferListingsForASIN = LowestOfferListingsForASIN(singleAsin); //break loop into single ASIN
                List<TheirPrice> offerList = offers.ProcessXml(lowestOfferListingsForASIN);
                int totalOffers = offerList.Count;

                //main tender

                var table =
                    tables.Find(x => x.ASIN == al.ASIN[asinIndex]);
                // The row lookup above finds its match for lists built by RunPricer, since their
                // ASINs came from tables; duplicate ASINs resolve to the first row's SKU and
                // bounds. No offers gives a competitor range of 0, which SetPrice treats as no
                // competition.
                try
                {
                    int count = offerList.Count;
                    if (count.Equals(0))
                    {
                        theirMinPrice = 0.00M;
                        theirMaxPrice = 0.00M;
                    }
                    else
                    {
                        theirMinPrice = offerList.Min(tp => tp.LandedPrice);
                        theirMaxPrice = offerList.Max(tp => tp.LandedPrice);
                    }
                }
                catch (Exception e)
                {
                    Logger.Log(e);
                }

                try
                {
                    int count = offerList.Count;
                    // Narrows the range to offers for this exact ASIN. If none match, Min throws
                    // on the empty sequence, the exception is logged and the full-list range
                    // stays. When the maximums differ, the log line records both ranges and the
                    // narrowed one is used.
                    if (!count.Equals(0))
                    {
                        var asinPrices = offerList.Where(t => t.ASIN == al.ASIN[asinIndex]).Select(t => t.LandedPrice);
                        asinMinPrice = asinPrices.Min();
                        asinMaxPrice = asinPrices.Max();

                        if (!theirMaxPrice.Equals(asinMaxPrice))
                        {
                            Logger.WriteToLog("Equalized: Asin: " + al.ASIN[asinIndex] + " : TheirMinPrice-testmin: " + theirMinPrice +
                                              " : " + asinMinPrice + " TheirMaxPrice-testmin: " + theirMaxPrice +
                                              " : " + asinMaxPrice);
                            theirMinPrice = asinMinPrice;
                            theirMaxPrice = asinMaxPrice;

                        }
                    }

                }
                catch (Exception e)
                {
                    Logger.Log(e);
                }

                // The floor is MinPrice raised to MapPrice when the MAP is higher: a min of 10 and
                // a MAP of 12 give 12.
                decimal minPriceBound = CalculateMinPrice(table.MinPrice, table.MaxPrice, table.MapPrice);

                decimal maxPrice = table.MaxPrice;
                decimal oldPrice = table.Price;
                int quantity = table.Quantity;

                string SKU = table.SKU;

                // With a floor of 12, a max of 20 and a lowest competitor at 15, the new price is
                // 15. A competitor at 25 gives 25, which CheckBoundsPrice flags, so the row isn't
                // queued and goes to the problem log instead.
                decimal newPrice = SetPrice(minPriceBound, maxPrice, theirMinPrice, theirMaxPrice, totalOffers);
                problemFlag = CheckBoundsPrice(minPriceBound, maxPrice, newPrice);

                string asin = al.ASIN[asinIndex];

                // Sleeps before the second API call so that both calls for this ASIN go through
                // the throttle.
                PauseLeakyBucket(_timerA);
                string getMyPrice = GetMyPrice(singleAsin); // break loop into single ASINs
                // A zero landed price means no listing of the seller's was read; the row is marked
                // inactive and may go to the no-listing log.
                decimal myPrice = BuildMyPriceTable(getMyPrice).LandedPrice;


                if (myPrice.Equals(decimal.Zero))
                {
                    dm.UpdateInActivePricerFileById(table.Id);
                }
                else
                {
                    dm.UpdateActivePricerFileById(table.Id);
                }

                {

                    // The database row is updated only when the price changes, and in the output
                    // log a trailing asterisk marks those rows.
                    if (!oldPrice.Equals(newPrice))
                    {
                        dm.UpdatePricerFileById(table.Id, table.MerchantId, newPrice, theirMinPrice, theirMaxPrice, totalOffers);
                        if (InitSettings.LogOutput)
                        {
                            logFile.Append(String.Format(
                                "\n{0}\t{1}\t{2}\t{3}\t{4}\t{5}\t{6}\t{7}\t{8}\t*", asin, SKU,
                                oldPrice.ToString("N2"), newPrice.ToString("N2"), minPriceBound.ToString("N2"),
                                maxPrice.ToString("N2"), theirMinPrice.ToString("N2"), theirMaxPrice.ToString("N2"),
                                totalOffers));
                        }
                    }
                    else if (InitSettings.LogOutput)
                    {
                        logFile.Append(String.Format(
                            "\n{0}\t{1}\t{2}\t{3}\t{4}\t{5}\t{6}\t{7}\t{8}\t ", asin, SKU, oldPrice.ToString("N2"),
                            newPrice.ToString("N2"), minPriceBound.ToString("N2"), maxPrice.ToString("N2"),
                            theirMinPrice.ToString("N2"), theirMaxPrice.ToString("N2"), totalOffers));
                    }


                    // A price is queued only when it is within bounds and differs from the live
                    // listing price, not the stored one. A row already priced in the database is
                    // sent again if the listing differs. A zero myPrice differs from any nonzero
                    // new price, so rows without a listing are queued too.
                    if (problemFlag.Equals(false))
                    {
                        if (!myPrice.Equals(newPrice))
                        {
                            if (IncludeQuantity)
                            {
                                skuPrice.sku = SKU;
                                skuPrice.price = newPrice;
                                skuPrice.quantity = quantity;
                                skuPrices.Add(skuPrice);
                            }
                            else
                            {
                                priceFile.Append(String.Format("\n{0}\t{1}", SKU, newPrice.ToString("N2")));

                                skuPrice.sku = SKU;
                                skuPrice.price = newPrice;
                                skuPrices.Add(skuPrice);
                            }


                        }
                    }
                    else if (InitSettings.LogProblems)
                    {
                        problemFile.Append(String.Format("\n{0}\t{1}\t{2}\t{3}\t{4}\t{5}\t{6}", SKU, table.ASIN, table.UPC,
                            table.Price.ToString("N2"),
                            table.MapPrice.ToString("N2"), table.MinPrice.ToString("N2"), table.MaxPrice.ToString("N2")));
                    }
                }

                if (myPrice.Equals(decimal.Zero) && (InitSettings.LogNoListing))
                {
                    noListingFile.Append(String.Format("\n{0}\t{1}\t{2}\t{3}\t{4}\t{5}\t{6}", SKU, table.ASIN, table.UPC,
                        table.Price.ToString("N2"),
                        table.MapPrice.ToString("N2"), table.MinPrice.ToString("N2"), table.MaxPrice.ToString("N2")));

                }



                // Second sleep per ASIN, after both API calls. With TimerOn, SetTimers then
                // retunes the delay from the quota those calls recorded.
                PauseLeakyBucket(_timerA);

                if (TimerOn)
                {
                    SetTimers();
                }

                asinIndex = asinIndex + 1;


            }


            // Through ToFile, output.txt gets a new time-stamped name on every batch.
            if (InitSettings.LogOutput)
            {
                ToFile(logFile.ToString(), "output.txt", InitSettings.Problems);
            }
            logFile.Clear();

            // Queued prices, including ones left from earlier batches, go to ToPriceFile, which
            // may keep them queued until the submit interval passes.
            if (skuPrices.Count > 0)
            {
                ToPriceFile(FileStamp("skuprice.txt"), InitSettings.Output);
            }

            if (noListingFile.Length > 53)
            {
                // FileStamp is applied here and again inside ToFile, so these names carry two
                // stamps.
                ToFile(noListingFile.ToString(), FileStamp("noListing.txt"), InitSettings.Problems);
            }
            noListingFile.Clear();

            if (problemFile.Length > 53)
            {
                ToFile(problemFile.ToString(), FileStamp("problems.txt"), InitSettings.Problems);
            }
            problemFile.Clear();
        }


        /// <summary>
        /// Turns the remaining quota of both price calls into percentages, takes the lower one, and
        /// adjusts _timerA. At or above targetQuotient the delay shrinks by 10%; otherwise it grows
        /// by a factor that falls as the delay gets longer, and from 3000 ms up it stays put.
        /// Casting to int truncates: 150 ms at 50% remaining becomes 157, and at 90% it becomes
        /// 135.
        /// </summary>
        private void SetTimers()
        {
            double myPriceQuotient = _MyPriceState.QuotaRemaining / _MyPriceState.QuotaMax;
            // With a positive QuotaMax, the share is recomputed as a floating-point percentage: 60
            // remaining out of 200 gives 30.
            if (_MyPriceState.QuotaMax > 0)
            {
                if (Double.TryParse(_MyPriceState.QuotaRemaining.ToString(), out myPriceQuotient))
                {
                    myPriceQuotient = (myPriceQuotient / _MyPriceState.QuotaMax) * 100;
                }
            }

            double lowestOfferQuotient = _LowestOfferState.QuotaRemaining / _LowestOfferState.QuotaMax;
            if (_LowestOfferState.QuotaMax > 0)
            {
                if (Double.TryParse(_LowestOfferState.QuotaRemaining.ToString(), out lowestOfferQuotient))
                {
                    lowestOfferQuotient = (lowestOfferQuotient / _LowestOfferState.QuotaMax) * 100;
                }
            }

            // The tighter quota decides: 30% for one call and 70% for the other gives 30.
            double quotaQuotient = 0;
            if (myPriceQuotient > lowestOfferQuotient)
            {
                quotaQuotient = lowestOfferQuotient;
            }
            else
            {
                quotaQuotient = myPriceQuotient;
            }


            if (targetQuotient <= quotaQuotient)
            {
                _timerA = (int)(_timerA * 0.90); //10% decrease 
                return;
            }
            // Without this step, truncation would stop small delays from growing, since 9 * 1.10 =
            // 9.9 becomes 9. At 11 the delay grows again, to 12 on the next call.
            if (_timerA.Equals(0) || (_timerA <= 10))
            {
                _timerA = 11;
                return;
            }
            // Growth slows as the delay rises: ×1.10 below 100 ms, ×1.05 up to 200, about ×1.049
            // up to 400, ×1.04 up to 500, and ×1.005 up to 3000.
            if ((_timerA >= 10) && (_timerA < 100))
            {
                _timerA = (int)(_timerA * 1.10); //10% increase 
                return;
            }

            if ((_timerA >= 100) && (_timerA < 200))
            {
                _timerA = (int)(_timerA * 1.05);
                return;
            }

            if ((_timerA >= 200) && (_timerA < 300))
            {
                _timerA = (int)(_timerA * 1.0495);
                return;
            }

            if ((_timerA >= 300) && (_timerA < 400))
            {
                _timerA = (int)(_timerA * 1.0490);
                return;
            }

            if ((_timerA >= 400) && (_timerA < 500))
            {
                _timerA = (int)(_timerA * 1.040);
                return;
            }

            if ((_timerA >= 500) && (_timerA < 600))
            {
                _timerA = (int)(_timerA * 1.005);
                return;
            }
            if ((_timerA >= 600) && (_timerA < 700))
            {
                _timerA = (int)(_timerA * 1.005);
                return;
            }
            if ((_timerA >= 700) && (_timerA < 1000))
            {
                _timerA = (int)(_timerA * 1.005);
                return;
            }
            if ((_timerA >= 1000) && (_timerA < 3000))
            {
                _timerA = (int)(_timerA * 1.005);
                return;
            }
        }


        /// <summary>
        /// Removes "/", spaces and ":" so culture-formatted date and time text can be used in a
        /// file name. The current seconds are appended before the name; all parts come from one
        /// reading of the clock.
        /// </summary>
        private string FileStamp(string fileName)
        {
            DateTime now = DateTime.Now;
            // Stamps made within the same second are identical, so two writes of the same name in
            // one second target the same file.
            string fileStamp = now.ToShortDateString() + "_" + now.ToLongTimeString() + "_" +
                               now.TimeOfDay.Seconds.ToString() + "_" + fileName;
            fileStamp = fileStamp.Replace("/", "");
            fileStamp = fileStamp.Replace(" ", "");
            fileStamp = fileStamp.Replace(":", "");

            return fileStamp;
        }


        /// <summary>
        /// Stamps the name and picks the header by what the name contains: the no-listing and
        /// problem headers list row fields, and output.txt lists the pricing columns. Only the
        /// no-listing file uses the directory argument and overwrites; the other two append under
        /// InitSettings.Problems, with the header repeated on each append.
        /// </summary>
        private void ToFile(string textBody, string fileName, string directory)
        {
            fileName = FileStamp(fileName);
            WriteFile writeFile = new WriteFile();

            if (fileName.IndexOf("noListing.txt") > -1)
            {
                writeFile.Drive = InitSettings.Drive;
                writeFile.ArchiveDirectory = InitSettings.Outputarchive;
                writeFile.Dir = directory;
                writeFile.WriteToFile("Sku\tASIN\tUPC\tPrice\tMapPrice\tMinPrice\tMaxPrice" + textBody, fileName);

            }
            else if (fileName.IndexOf("output.txt") > -1)
            {
                writeFile.Drive = InitSettings.Drive;
                writeFile.ArchiveDirectory = InitSettings.Outputarchive;
                writeFile.Dir = InitSettings.Problems;
                writeFile.AppendToFile("Asin\tSku\tPrice\tNewPrice\tMinPrice\tMaxPrice\tTheirMinPrice\tTheirMaxPrice" + textBody, fileName);
            }
            else
            {
                writeFile.Drive = InitSettings.Drive;
                writeFile.ArchiveDirectory = InitSettings.Outputarchive;
                writeFile.Dir = InitSettings.Problems;
                writeFile.AppendToFile("Sku\tASIN\tUPC\tPrice\tMapPrice\tMinPrice\tMaxPrice" + textBody, fileName);
            }
        }


        /// <summary>
        /// Decides whether the queued prices become a feed now. Only the presence of skuprice.txt
        /// in the name matters, since BuildFileFromList chooses its own file name.
        /// </summary>
        private void ToPriceFile(string fileName, string directory)
        {
            if (fileName.IndexOf("skuprice.txt") > -1)
            {
                TimeSpan ts = DateTime.Now.Subtract(LastSubmitPriceFeedTime);
                string filePath = String.Empty;

                if (InitSettings.SubmitToAmazon)
                {
                    // Submits when the interval has passed, Kill is set, or tableCounter is a
                    // multiple of tableCount. tableCounter here is the static copy RunPricer sets
                    // at the end of each row, so a flush on row r sees r for any r above 1. With
                    // 30 rows, the flush on row 30 gives 30 % 30 = 0.
                    if ((ts.TotalMinutes >= InitSettings.SubmitMinutes) || (Kill == true) ||
                        ((tableCounter % tableCount) == 0))
                    {
                        // Without Kill, the other triggers still sleep out the rest of the
                        // interval first. Feeds therefore go out at most once per SubmitMinutes
                        // unless a stop is requested.
                        if (Kill == false)
                        {
                            Wait(ts);
                        }

                        filePath = BuildFileFromList(directory); // used for loading file into submit feed
                        PauseLeakyBucket(timerB);
                        SubmitPriceFeed(filePath);
                        // Records how far the pass had flushed when this feed was sent.
                        LastJobPlaceHolder = tempLastJobPlaceHolder;
                        LastSubmitPriceFeedTime = DateTime.Now;
                        skuPrices.Clear();
                        if (Kill == true)
                        {
                            _ServiceStatus.status = "Step 0";
                            Kill0 = true;
                        }
                    }
                }
                else
                {
                    // With submission off, the file is still written and the queue cleared by
                    // BuildFileFromList, but nothing is sent. The placeholder and stop handling
                    // run on every call, not only when the file is written.
                    if ((ts.TotalMinutes >= InitSettings.SubmitMinutes) || ((tableCounter % tableCount) == 0))
                    {
                        if (Kill == false)
                        {
                            Wait(ts);
                        }

                        filePath = BuildFileFromList(directory); // used for loading file into submit feed
                        filePath = String.Empty;
                        LastSubmitPriceFeedTime = DateTime.Now;
                    }
                    LastJobPlaceHolder = tempLastJobPlaceHolder;
                    if (Kill == true)
                    {
                        _ServiceStatus.status = "Step 0";
                        Kill0 = true;
                    }
                }
            }
        }


        /// <summary>
        /// Sleeps for the rest of the submit interval. With SubmitMinutes of 5 and 2 min 30 s
        /// elapsed, it sleeps (300 - 150) * 1000 = 150000 ms.
        /// </summary>
        private void Wait(TimeSpan ts)
        {
            // At or past the interval it returns at once, so Sleep never receives a negative
            // value.
            if (ts.TotalMinutes < InitSettings.SubmitMinutes)
            {
                Thread.Sleep((int)(((InitSettings.SubmitMinutes * 60) - ts.TotalSeconds) * 1000));
            }
        }


        /// <summary>
        /// Writes the queue as a tab-separated file with a header row, with prices fixed to two
        /// decimals and a dot separator whatever the machine culture, so 12.5 becomes 12.50. It
        /// returns Drive + directory + the stamped name, which SubmitPriceFeed opens, so the joined
        /// parts must form a valid path. Because skuPrices is cleared here, every caller drops the
        /// queue once it is written.
        /// </summary>
        public string BuildFileFromList(string directory) //used for price feed file inorder to load into submit feed
        {
            string output = string.Empty;
            StringBuilder theFile = new StringBuilder();

            if (IncludeQuantity)
            {
                theFile.Append("sku\tprice\tquantity");
            }
            else
            {
                theFile.Append("sku\tprice");
            }

            foreach (SkuPrices skuPrice in skuPrices)
            {
                if (IncludeQuantity)
                {
                    theFile.Append("\n" + skuPrice.sku + "\t" + skuPrice.price.ToString("F2", CultureInfo.InvariantCulture) + "\t" +
                                   skuPrice.quantity);
                }
                else
                {
                    theFile.Append("\n" + skuPrice.sku + "\t" + skuPrice.price.ToString("F2", CultureInfo.InvariantCulture));
                }
            }

            WriteFile writeFile = new WriteFile();
            writeFile.Drive = InitSettings.Drive;
            writeFile.ArchiveDirectory = InitSettings.Outputarchive;
            writeFile.Dir = directory;
            output = FileStamp("SubmittedAmazon.txt");
            writeFile.WriteToFile(theFile.ToString(), output);
            output = InitSettings.Drive + directory + output;
            PauseLeakyBucket(_timerA);
            skuPrices.Clear();
            return output;
        }


        /// <summary>
        /// Starts at the higher of the floor and the lowest competitor, without capping at
        /// maxPrice; CheckBoundsPrice catches prices above it. &amp;&amp; binds tighter than ||, so
        /// the midpoint is used when the lowest competitor is 0, or when the highest is 0 with
        /// exactly one competitor. A floor of 12 and a max of 20 give a midpoint of 16.
        /// </summary>
        private decimal SetPrice(decimal minPriceBound, decimal maxPrice, decimal theirMinPrice, decimal theirMaxPrice,
            int competitorCount)
        {
            decimal newPrice = minPriceBound;

            if (theirMinPrice < minPriceBound)
            {
                newPrice = minPriceBound;
            }
            else
            {
                newPrice = theirMinPrice;
            }

            if (theirMinPrice.Equals(decimal.Zero) || theirMaxPrice.Equals(decimal.Zero) && competitorCount.Equals(1))
            {
                newPrice = (minPriceBound + maxPrice) / 2;
            }

            if (maxPriceLessCentTest)
            {
                newPrice = (maxPrice - 0.01M);
            }

            return newPrice;
        }


        /// <summary>
        /// Returns true for a problem, meaning newPrice falls outside the inclusive range from
        /// minPrice to maxPrice, so a price equal to either bound passes. A floor above the maximum
        /// flags every price.
        /// </summary>
        private bool CheckBoundsPrice(decimal minPrice, decimal maxPrice, decimal newPrice)
        {
            bool problemFlag = false;
            if ((minPrice <= newPrice) && (newPrice <= maxPrice))
            {
                problemFlag = false;
            }
            else
            {
                problemFlag = true;
            }

            return problemFlag;
        }


        /// <summary>
        /// The MAP acts as a floor: the result is the larger of minPrice and mapPrice.
        /// </summary>
        private decimal CalculateMinPrice(decimal minPrice, decimal maxPrice, decimal mapPrice)
        {
            if (mapPrice > minPrice)
                minPrice = mapPrice;


            return minPrice;
        }


        /// <summary>
        /// Streams the GetMyPrice response and feeds element names and text values to
        /// TranslateMyPrice, which fills myprice. An element call always passes an empty value,
        /// because readerValue is cleared after each text node; the text node that follows supplies
        /// the value for the same name. Malformed XML is logged, and whatever was read before the
        /// error is returned.
        /// </summary>
        private MyPrice BuildMyPriceTable(string xmlString)
        {
            XmlReader reader = XmlReader.Create(new StringReader(xmlString));
            myprice = new MyPrice();
            string readerName = string.Empty;
            string readerValue = string.Empty;

            try
            {
                while (reader.Read())
                {
                    switch (reader.NodeType)
                    {
                        case XmlNodeType.Element:
                            readerName = reader.Name;

                            myprice = TranslateMyPrice(readerName, readerValue);
                            break;
                        case XmlNodeType.Text:
                            readerValue = reader.Value;

                            myprice = TranslateMyPrice(readerName, readerValue);

                            readerName = string.Empty;
                            readerValue = string.Empty;
                            break;
                        case XmlNodeType.CDATA:
                            break;
                        case XmlNodeType.EntityReference:
                            break;
                        case XmlNodeType.Entity:
                            break;
                        case XmlNodeType.ProcessingInstruction:
                            break;
                        case XmlNodeType.Comment:
                            break;
                        case XmlNodeType.Document:
                            break;
                        case XmlNodeType.DocumentType:
                            break;
                        case XmlNodeType.DocumentFragment:
                            break;
                        case XmlNodeType.Notation:
                            break;
                        case XmlNodeType.Whitespace:
                            break;
                        case XmlNodeType.SignificantWhitespace:
                            break;
                        case XmlNodeType.EndElement:
                            break;
                        case XmlNodeType.EndEntity:
                            break;
                        case XmlNodeType.XmlDeclaration:
                            break;
                    }
                }
            }
            catch (XmlException e)
            {
                Logger.Log(e);
            }
            reader.Close();
            reader.Dispose();

            return myprice;
        }


        /// <summary>
        /// Writes into the myprice field, which BuildMyPriceTable starts anew for each response.
        /// </summary>
        private MyPrice TranslateMyPrice(string readerName, string readerValue)
        {
            decimal price = 1000.0M;
            if (readerName.Equals("MarketplaceId"))
            {
                myprice.MarketplaceId = readerValue;
            }
            if (readerName.Equals("ASIN"))
            {
                myprice.ASIN = readerValue;
            }
            // The landed price is the first Amount that parses after a LandedPrice element. If the
            // response holds several, each later one overwrites myprice.LandedPrice.
            if (readerName.Equals("LandedPrice"))
            {
                isLandedPrice = true;
            }
            if (readerName.Equals("Amount") && isLandedPrice)
            {
                price = 1000.0M;
                // Invariant culture expects a dot as the decimal separator, so 12.34 parses the
                // same on any machine. Element calls pass an empty value, which fails to parse and
                // leaves the flag set for the text that follows.
                if (Decimal.TryParse(readerValue, NumberStyles.Number, CultureInfo.InvariantCulture, out price))
                {
                    myprice.LandedPrice = price;
                    isLandedPrice = false;
                }
            }
            if (readerName.Equals("SellerId"))
            {
                myprice.SellerId = readerValue;
            }
            if (readerName.Equals("SellerSKU"))
            {
                myprice.SellerSKU = readerValue;
            }
            return myprice;
        }


        /// <summary>
        /// Blocks the calling thread, which runs the whole pricing loop.
        /// </summary>
        private void PauseLeakyBucket(int milliseconds)
        {
            Thread.Sleep(milliseconds);
        }


        /// <summary>
        /// Blocks until the service reports GREEN, polling once a minute. An empty result from a
        /// failed status call keeps it waiting, and Kill isn't checked while it waits.
        /// </summary>
        private void PausePricer(bool serviceStatus)
        {
            while (serviceStatus.Equals(false))
            {
                Thread.Sleep(60000);

                if (GetServiceStatusLive().Equals("GREEN"))
                {
                    serviceStatus = true;
                }
                else
                {
                    serviceStatus = false;
                }
            }
        }


        /// <summary>
        /// Clears and refills the shared tables list rather than building a new one, so the
        /// returned list is the same object as the field. Rows come in Id order, limited by TOP to
        /// LicensedSkus. A value that fails to parse leaves that property unset.
        /// </summary>
        private List<Tables> GetAllPricerFileByMerchantId(string MerchantId, int LicensedSkus)
        {
            tables.Clear();

            using (SqlConnection sqlConn = new SqlConnection(connString))
            {
                long inum = 0;
                decimal dnum = 0.0M;
                decimal dnum2 = 0.0M;
                decimal dnum3 = 0.0M;
                decimal dnum4 = 0.0M;
                int numCheck = 0;
                SqlCommand cmd = sqlConn.CreateCommand();
                sqlConn.Open();
                // LicensedSkus is an int, so only a number enters the SQL text. The merchant goes
                // in as a parameter, with null replaced by an empty string. Bracketed names let
                // the pieces join without spaces.
                var sqlCommandString = String.Format(
                    "SELECT TOP {0} [Id],[MerchantId],[SKU],[ASIN],[UPC],[MinPrice],[MaxPrice],[TheirMinPrice],[TheirMaxPrice],[MapPrice],[Price],[Quantity],[SellingVenue],[ChangeDate],[CreateDate]",
                    LicensedSkus);
                sqlCommandString += ",[ShippingWeight],[UnitofShippingWeight],[CompetitorCount],[Title]";
                sqlCommandString += "FROM[dbo].[PricerFile]";
                sqlCommandString += "WHERE[MerchantId] = @MerchantId ORDER BY[Id] ASC";
                cmd.CommandText = sqlCommandString;
                cmd.CommandType = CommandType.Text;
                cmd.Parameters.AddWithValue("@MerchantId", MerchantId ?? string.Empty);
                SqlDataReader dr = cmd.ExecuteReader();
                int counter = 0;
                while (dr.Read())
                {
                    Tables table = new Tables();
                    if (Int64.TryParse(dr["Id"].ToString(), out inum))
                    {
                        table.Id = inum;
                    }
                    table.MerchantId = dr["MerchantId"].ToString();
                    table.SKU = dr["SKU"].ToString();
                    table.ASIN = dr["ASIN"].ToString();
                    table.UPC = dr["UPC"].ToString();

                    if (Decimal.TryParse(dr["MinPrice"].ToString(), out dnum))
                    {
                        table.MinPrice = dnum;
                    }
                    if (Decimal.TryParse(dr["MaxPrice"].ToString(), out dnum2))
                    {
                        table.MaxPrice = dnum2;
                    }
                    if (Decimal.TryParse(dr["MapPrice"].ToString(), out dnum3))
                    {
                        table.MapPrice = dnum3;
                    }

                    if (Decimal.TryParse(dr["Price"].ToString(), out dnum4))
                    {
                        table.Price = dnum4;
                    }

                    if (Int32.TryParse(dr["Quantity"].ToString(), out numCheck))
                    {
                        table.Quantity = numCheck;
                    }

                    table.SellingVenue = dr["SellingVenue"].ToString();

                    // counter starts at 0, so this keeps rows 0 to LicensedSkus. Since TOP already
                    // returns at most LicensedSkus rows, each returned row passes.
                    if (LicensedSkus >= counter)
                    {
                        tables.Add(table);
                    }
                    counter = counter + 1;
                }
                sqlConn.Close();
                sqlConn.Dispose();
            }

            return tables;
        }


        /// <summary>
        /// Sends the file written by BuildFileFromList as a flat-file price-and-quantity update and
        /// records the submission's dates and status in _SubmitFeedState. With PurgeAndReplace
        /// false, only the listed SKUs change. A failure is logged and its message kept in
        /// WarningMessage. The queue has already been cleared, so those prices aren't resent unless
        /// a later pass queues them again.
        /// </summary>
        private void SubmitPriceFeed(string fileName)
        {
            MarketplaceWebServiceConfig config = new MarketplaceWebServiceConfig();
            config.ServiceURL = serviceURL;
            // Create a new instance of MarketplaceWebServiceClient
            MarketplaceWebServiceClient service =
                new MarketplaceWebServiceClient(InitSettings.AccessKeyId, InitSettings.SecretAccessKey,
                    applicationName, applicationVersion, config);

            // Create a request.
            SubmitFeedRequest request = new SubmitFeedRequest();
            request.Merchant = InitSettings.MerchantId;
            request.MWSAuthToken = MWSAuthToken;

            // Add a MarketplaceId.
            request.MarketplaceIdList = new IdList();
            request.MarketplaceIdList.Id = new List<string> {InitSettings.MarketplaceId};

            request.FeedContent = File.Open(fileName, FileMode.Open, FileAccess.Read);
            // Computing the MD5 reads the stream, so Position is reset before the content is sent.
            request.ContentMD5 = MarketplaceWebServiceClient.CalculateContentMD5(request.FeedContent);
            request.FeedContent.Position = 0;
            request.FeedType = "_POST_FLAT_FILE_PRICEANDQUANTITYONLY_UPDATE_DATA_";
            request.PurgeAndReplace = false;

            try
            {
                var results = service.SubmitFeed(request);

                string feedSubmissionId = results.SubmitFeedResult.FeedSubmissionInfo.FeedSubmissionId;
                string feedType = results.SubmitFeedResult.FeedSubmissionInfo.FeedType;

                _SubmitFeedState.CompletedProcessingDate =
                    results.SubmitFeedResult.FeedSubmissionInfo.CompletedProcessingDate;
                _SubmitFeedState.StartedProcessingDate =
                    results.SubmitFeedResult.FeedSubmissionInfo.StartedProcessingDate;
                _SubmitFeedState.SubmittedDate = results.SubmitFeedResult.FeedSubmissionInfo.SubmittedDate;
                _SubmitFeedState.FeedProcessingStatus =
                    results.SubmitFeedResult.FeedSubmissionInfo.FeedProcessingStatus;

                string requestId = results.ResponseHeaderMetadata.RequestId;
                string responseTimestamp = results.ResponseHeaderMetadata.Timestamp;
            }
            catch (Exception e)
            {
                WarningMessage = e.Message;
                Logger.Log(e);
            }
            // Closing after the try releases the file handle whether the submission succeeded or
            // its error was caught.
            request.FeedContent.Close();
        }


        /// <summary>
        /// Fetches competitive pricing for the list and keeps the XML only in tempDoc. Nothing is
        /// returned, and no quota is recorded.
        /// </summary>
        public void GetCompetitivePricingForASIN(ASINListType asinList)
        {
            MarketplaceWebServiceProductsConfig config = new MarketplaceWebServiceProductsConfig();
            config.ServiceURL = serviceURL;

            var request = new GetCompetitivePricingForASINRequest();

            MarketplaceWebServiceProductsClient webProduct = new MarketplaceWebServiceProductsClient(applicationName,
                applicationVersion, InitSettings.AccessKeyId, InitSettings.SecretAccessKey, config);

            request.SellerId = InitSettings.MerchantId;
            request.MWSAuthToken = MWSAuthToken;
            request.MarketplaceId = InitSettings.MarketplaceId;
            request.ASINList = asinList;

            var xmlReturned = string.Empty;
            try
            {
                var response = webProduct.GetCompetitivePricingForASIN(request);
                xmlReturned = response.ToXML();
                tempDoc = xmlReturned;
            }
            catch (Exception e)
            {
                WarningMessage = e.Message;
                Logger.Log(e);
            }
        }


        /// <summary>
        /// Returns the lowest-offer XML for the list, or an empty string when the call fails.
        /// ExcludeMe leaves the seller's own offers out, so Calculate's totalOffers counts
        /// competitors only.
        /// </summary>
        public string LowestOfferListingsForASIN(ASINListType asinList)
        {
            MarketplaceWebServiceProductsConfig config = new MarketplaceWebServiceProductsConfig();
            config.ServiceURL = serviceURL;

            var request = new GetLowestOfferListingsForASINRequest();

            MarketplaceWebServiceProductsClient webProductsClient = new MarketplaceWebServiceProductsClient(
                applicationName, applicationVersion, InitSettings.AccessKeyId, InitSettings.SecretAccessKey, config);

            request.SellerId = InitSettings.MerchantId;
            request.MWSAuthToken = MWSAuthToken;
            request.MarketplaceId = InitSettings.MarketplaceId;
            request.ASINList = asinList;
            request.ExcludeMe = true;
            string xmlReturned = string.Empty;

            try
            {
                var response = webProductsClient.GetLowestOfferListingsForASIN(request);

                xmlReturned = response.ToXML();
                tempDoc = xmlReturned;
                string requestId = response.ResponseHeaderMetadata.RequestId;
                string responseTimestamp = response.ResponseHeaderMetadata.Timestamp;


                // Quota is recorded after xmlReturned is set, so if reading it fails the XML is
                // still returned. SetTimers uses these values.
                _LowestOfferState.QuotaRemaining = response.ResponseHeaderMetadata.QuotaRemaining.Value;
                _LowestOfferState.QuotaMax = response.ResponseHeaderMetadata.QuotaMax.Value;
                _LowestOfferState.QuotaResetsAt = response.ResponseHeaderMetadata.QuotaResetsAt.Value;

            }
            catch (Exception e)
            {
                WarningMessage = e.Message;
                Logger.Log(e);
            }

            return xmlReturned;
        }


        /// <summary>
        /// Returns the status text, such as GREEN, or an empty string when the call fails. It also
        /// writes _ServiceStatus.status, replacing any step or license message that RunJob or
        /// RunPricer left there.
        /// </summary>
        public string GetServiceStatusLive()
        {
            MarketplaceWebServiceProductsConfig config = new MarketplaceWebServiceProductsConfig();
            config.ServiceURL = serviceURL;
            MarketplaceWebServiceProductsClient webProductsClient = new MarketplaceWebServiceProductsClient(
                applicationName, applicationVersion, InitSettings.AccessKeyId, InitSettings.SecretAccessKey, config);

            var request = new GetServiceStatusRequest();
            var response = new GetServiceStatusResponse();

            try
            {
                response = webProductsClient.GetServiceStatus(request);
                string requestId = response.ResponseMetadata.RequestId;
                _ServiceStatus.timestamp = response.ResponseHeaderMetadata.Timestamp;
                _ServiceStatus.status = response.GetServiceStatusResult.Status.ToString();
            }
            catch (Exception e)
            {
                WarningMessage = e.Message;
                Logger.Log(e);
            }
            if (response.GetServiceStatusResult == null)
            {
                return string.Empty;
            }
            return response.GetServiceStatusResult.Status.ToString();
        }


        /// <summary>
        /// Returns the seller's own offer XML for the list, or an empty string when the call fails.
        /// </summary>
        public string GetMyPrice(ASINListType asinList)
        {
            MarketplaceWebServiceProductsConfig config = new MarketplaceWebServiceProductsConfig();
            config.ServiceURL = serviceURL;

            GetMyPriceForASINRequest request = new GetMyPriceForASINRequest();
            request.SellerId = InitSettings.MerchantId;
            request.MWSAuthToken = MWSAuthToken;
            request.MarketplaceId = InitSettings.MarketplaceId;
            request.ASINList = asinList;

            var xmlReturned = string.Empty;
            try
            {
                MarketplaceWebServiceProductsClient webProductClient = new MarketplaceWebServiceProductsClient(
                    applicationName, applicationVersion, InitSettings.AccessKeyId, InitSettings.SecretAccessKey,
                    config);
                var response = webProductClient.GetMyPriceForASIN(request);
                xmlReturned = response.ToXML();

                // These quota values feed SetTimers alongside the lowest-offer ones.
                _MyPriceState.QuotaRemaining = response.ResponseHeaderMetadata.QuotaRemaining.Value;
                _MyPriceState.QuotaMax = response.ResponseHeaderMetadata.QuotaMax.Value;
                _MyPriceState.QuotaResetsAt = response.ResponseHeaderMetadata.QuotaResetsAt.Value;
            }
            catch (Exception e)
            {
                WarningMessage = e.Message;
                Logger.Log(e);
            }
            return xmlReturned;
        }
    }
}
