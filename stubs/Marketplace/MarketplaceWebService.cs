// Stand-in for the marketplace web service feeds client: a price feed sets the listing price of
// the merchant's own offers in the marketplace folder's offers.txt.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Security.Cryptography;
using MarketplaceWebService.Model;
using MarketplaceWebServiceProducts;
using MarketplaceWebServiceProducts.Model;

namespace MarketplaceWebService
{
    public class MarketplaceWebServiceConfig
    {
        public string ServiceURL { get; set; }
    }

    public class MarketplaceWebServiceClient
    {
        private readonly MarketplaceFolder marketplace;

        /// <summary>
        /// The access keys, application name and version are ignored in this stub. The marketplace
        /// web service client signs each request with the secret key.
        /// </summary>
        public MarketplaceWebServiceClient(string awsAccessKeyId, string awsSecretAccessKey,
            string applicationName, string applicationVersion, MarketplaceWebServiceConfig config)
        {
            marketplace = new MarketplaceFolder(config.ServiceURL);
        }

        /// <summary>The base64 MD5 of the stream's content, read from where the stream stands.</summary>
        public static string CalculateContentMD5(Stream content)
        {
            return Convert.ToBase64String(MD5.HashData(content));
        }

        /// <summary>
        /// Reads the tab-separated feed (a header row, then sku, price[, quantity]) and sets the
        /// listing price of the merchant's own offers with those SKUs. A feed whose ContentMD5
        /// differs from its content's is refused.
        /// </summary>
        public SubmitFeedResponse SubmitFeed(SubmitFeedRequest request)
        {
            // In this stub the feed is applied before SubmitFeed returns, and the answer already
            // says _DONE_. The marketplace web service queues a feed and reports _SUBMITTED_ until
            // it has processed it. PurgeAndReplace, the marketplace list and the auth token are
            // also ignored here.
            DateTime started = DateTime.Now;
            long position = request.FeedContent.Position;
            if (request.ContentMD5 != CalculateContentMD5(request.FeedContent))
            {
                throw new InvalidDataException("the Content-MD5 does not match the feed's content");
            }
            request.FeedContent.Position = position;
            var prices = new Dictionary<string, decimal>();
            using (var reader = new StreamReader(request.FeedContent))
            {
                foreach (string line in reader.ReadToEnd().Split('\n').Skip(1).Where(l => l.Trim().Length > 0))
                {
                    string[] cells = line.TrimEnd('\r').Split('\t');
                    prices[cells[0]] = decimal.Parse(cells[1], NumberStyles.Number, CultureInfo.InvariantCulture);
                }
            }

            List<Offer> offers = marketplace.ReadOffers();
            foreach (Offer offer in offers.Where(o => o["SellerId"] == request.Merchant && prices.ContainsKey(o["SKU"])))
            {
                offer["ListingPrice"] = prices[offer["SKU"]].ToString("0.00", CultureInfo.InvariantCulture);
            }
            marketplace.WriteOffers(offers);

            ResponseHeaderMetadata metadata = MarketplaceFolder.Metadata("SubmitFeed");
            return new SubmitFeedResponse
            {
                ResponseHeaderMetadata = metadata,
                SubmitFeedResult = new SubmitFeedResult
                {
                    FeedSubmissionInfo = new FeedSubmissionInfo
                    {
                        FeedSubmissionId = DateTime.Now.Ticks.ToString(CultureInfo.InvariantCulture),
                        FeedType = request.FeedType,
                        SubmittedDate = started.ToString("o", CultureInfo.InvariantCulture),
                        StartedProcessingDate = started,
                        CompletedProcessingDate = DateTime.Now,
                        FeedProcessingStatus = "_DONE_"
                    }
                }
            };
        }
    }
}

namespace MarketplaceWebService.Model
{
    public class IdList
    {
        public List<string> Id { get; set; }
    }

    public class SubmitFeedRequest
    {
        public string Merchant { get; set; }
        public string MWSAuthToken { get; set; }
        public IdList MarketplaceIdList { get; set; }
        public Stream FeedContent { get; set; }
        public string ContentMD5 { get; set; }
        public string FeedType { get; set; }
        public bool PurgeAndReplace { get; set; }
    }

    public class FeedSubmissionInfo
    {
        public string FeedSubmissionId { get; set; }
        public string FeedType { get; set; }
        public string SubmittedDate { get; set; }
        public DateTime StartedProcessingDate { get; set; }
        public DateTime CompletedProcessingDate { get; set; }
        public string FeedProcessingStatus { get; set; }
    }

    public class SubmitFeedResult
    {
        public FeedSubmissionInfo FeedSubmissionInfo { get; set; }
    }

    public class SubmitFeedResponse
    {
        public SubmitFeedResult SubmitFeedResult { get; set; }
        public ResponseHeaderMetadata ResponseHeaderMetadata { get; set; }
    }
}
