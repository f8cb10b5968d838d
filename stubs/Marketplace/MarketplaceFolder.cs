// Stand-in for the marketplace web service client: the marketplace is a local folder whose
// offers.txt lists every offer, tab-separated with a header row.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Security;
using System.Text;
using MarketplaceWebServiceProducts.Model;

namespace MarketplaceWebServiceProducts
{
    /// <summary>One row of offers.txt, read by its header's column names.</summary>
    internal class Offer
    {
        public string[] Cells;
        public Dictionary<string, int> Columns;

        public string this[string column]
        {
            get { return Cells[Columns[column]]; }
            set { Cells[Columns[column]] = value; }
        }

        public decimal Amount(string column)
        {
            return decimal.Parse(this[column], NumberStyles.Number, CultureInfo.InvariantCulture);
        }

        public decimal LandedPrice
        {
            get { return Amount("ListingPrice") + Amount("Shipping"); }
        }
    }

    internal class MarketplaceFolder
    {
        /// <summary>Calls a product operation may make in one hour.</summary>
        public const double HourlyQuota = 7200;

        private static readonly Dictionary<string, List<DateTime>> calls = new Dictionary<string, List<DateTime>>();
        private readonly string offersPath;
        private string header;

        /// <summary>The service URL is a plain folder path or a file: URL.</summary>
        public MarketplaceFolder(string serviceURL)
        {
            string folder = serviceURL.StartsWith("file:", StringComparison.OrdinalIgnoreCase)
                ? new Uri(serviceURL).LocalPath
                : serviceURL;
            offersPath = Path.Combine(folder, "offers.txt");
        }

        public bool CanRead()
        {
            return File.Exists(offersPath);
        }

        public List<Offer> ReadOffers()
        {
            string[] lines = File.ReadAllLines(offersPath);
            header = lines[0];
            string[] names = header.Split('\t');
            var columns = Enumerable.Range(0, names.Length).ToDictionary(i => names[i].Trim(), i => i);
            return lines.Skip(1).Where(l => l.Trim().Length > 0)
                .Select(l => new Offer { Cells = l.Split('\t'), Columns = columns }).ToList();
        }

        public void WriteOffers(List<Offer> offers)
        {
            File.WriteAllLines(offersPath, new[] { header }.Concat(offers.Select(o => string.Join("\t", o.Cells))));
        }

        /// <summary>
        /// Counts this call against the operation's hourly quota and answers the quota headers.
        /// </summary>
        public static ResponseHeaderMetadata Metadata(string operation)
        {
            DateTime now = DateTime.Now;
            DateTime hour = new DateTime(now.Year, now.Month, now.Day, now.Hour, 0, 0);
            lock (calls)
            {
                if (!calls.ContainsKey(operation))
                {
                    calls[operation] = new List<DateTime>();
                }
                List<DateTime> made = calls[operation];
                made.RemoveAll(t => t < hour);
                if (made.Count >= HourlyQuota)
                {
                    // A used-up quota throws a plain InvalidOperationException in this stub, with
                    // the operation's name in the message; the marketplace client library instead
                    // reports a throttled call as its own service exception, carrying the
                    // service's RequestThrottled error code.
                    throw new InvalidOperationException("Request is throttled: the hourly quota of " + operation + " is used up.");
                }
                made.Add(now);
                return new ResponseHeaderMetadata
                {
                    RequestId = Guid.NewGuid().ToString(),
                    Timestamp = DateTime.UtcNow.ToString("o", CultureInfo.InvariantCulture),
                    QuotaMax = HourlyQuota,
                    QuotaRemaining = HourlyQuota - made.Count,
                    QuotaResetsAt = hour.AddHours(1)
                };
            }
        }

        public static string Element(string name, string value)
        {
            return "<" + name + ">" + SecurityElement.Escape(value) + "</" + name + ">";
        }

        public static string Money(string name, string currencyCode, decimal amount)
        {
            return "<" + name + ">" + Element("CurrencyCode", currencyCode) +
                   Element("Amount", amount.ToString("0.00", CultureInfo.InvariantCulture)) + "</" + name + ">";
        }

        /// <summary>LandedPrice, ListingPrice and Shipping of one offer, in that order.</summary>
        public static string Prices(Offer offer)
        {
            string currency = offer["CurrencyCode"];
            return Money("LandedPrice", currency, offer.LandedPrice) +
                   Money("ListingPrice", currency, offer.Amount("ListingPrice")) +
                   Money("Shipping", currency, offer.Amount("Shipping"));
        }

        /// <summary>
        /// A product call's document: one result element for each ASIN, holding the product's
        /// identifiers and what the call answers for it.
        /// </summary>
        public static string Document(string operation, string marketplaceId, List<string> asins, Func<string, string> product)
        {
            var xml = new StringBuilder("<" + operation + "Response>");
            foreach (string asin in asins)
            {
                xml.Append("<" + operation + "Result ASIN=\"" + SecurityElement.Escape(asin) + "\" status=\"Success\"><Product><Identifiers><MarketplaceASIN>" +
                           Element("MarketplaceId", marketplaceId) + Element("ASIN", asin) + "</MarketplaceASIN></Identifiers>" +
                           product(asin) + "</Product></" + operation + "Result>");
            }
            return xml.Append("</" + operation + "Response>").ToString();
        }
    }
}
