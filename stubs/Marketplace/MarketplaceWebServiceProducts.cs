// Stand-in for the marketplace web service products client: every answer is computed from the
// request and the offers.txt of the marketplace folder that the config's ServiceURL names.
using System;
using System.Collections.Generic;
using System.Linq;
using MarketplaceWebServiceProducts.Model;

namespace MarketplaceWebServiceProducts
{
    public class MarketplaceWebServiceProductsConfig
    {
        public string ServiceURL { get; set; }
    }

    public class MarketplaceWebServiceProductsClient
    {
        private readonly MarketplaceFolder marketplace;

        /// <summary>
        /// Credentials, application name and version are ignored in this stub, and every answer is
        /// read from the local offers file. The real client signs each request with the secret key
        /// and asks the marketplace service.
        /// </summary>
        public MarketplaceWebServiceProductsClient(string applicationName, string applicationVersion,
            string awsAccessKeyId, string awsSecretAccessKey, MarketplaceWebServiceProductsConfig config)
        {
            marketplace = new MarketplaceFolder(config.ServiceURL);
        }

        /// <summary>
        /// Each ASIN's offers, lowest landed price first, without the caller's own when ExcludeMe.
        /// </summary>
        public GetLowestOfferListingsForASINResponse GetLowestOfferListingsForASIN(GetLowestOfferListingsForASINRequest request)
        {
            const string operation = "GetLowestOfferListingsForASIN";
            ResponseHeaderMetadata metadata = MarketplaceFolder.Metadata(operation);
            List<Offer> offers = marketplace.ReadOffers();
            return new GetLowestOfferListingsForASINResponse
            {
                ResponseHeaderMetadata = metadata,
                Xml = MarketplaceFolder.Document(operation, request.MarketplaceId, request.ASINList.ASIN, asin =>
                    "<LowestOfferListings>" + string.Concat(offers
                        .Where(o => o["ASIN"] == asin && !(request.ExcludeMe && o["SellerId"] == request.SellerId))
                        .OrderBy(o => o.LandedPrice)
                        .Select(o => "<LowestOfferListing><Qualifiers>" +
                                     MarketplaceFolder.Element("ItemCondition", o["ItemCondition"]) +
                                     MarketplaceFolder.Element("FulfillmentChannel", o["FulfillmentChannel"]) +
                                     MarketplaceFolder.Element("ShipsDomestically", "True") +
                                     "<ShippingTime>" + MarketplaceFolder.Element("Max", o["ShippingTime"]) + "</ShippingTime>" +
                                     MarketplaceFolder.Element("SellerPositiveFeedbackRating", o["SellerPositiveFeedbackRating"]) +
                                     "</Qualifiers>" + MarketplaceFolder.Element("SellerFeedbackCount", o["SellerFeedbackCount"]) +
                                     "<Price>" + MarketplaceFolder.Prices(o) + "</Price></LowestOfferListing>")) +
                    "</LowestOfferListings>")
            };
        }

        /// <summary>The caller's own offers for each ASIN; an ASIN without one gets no Offer.</summary>
        public GetMyPriceForASINResponse GetMyPriceForASIN(GetMyPriceForASINRequest request)
        {
            const string operation = "GetMyPriceForASIN";
            ResponseHeaderMetadata metadata = MarketplaceFolder.Metadata(operation);
            List<Offer> offers = marketplace.ReadOffers();
            return new GetMyPriceForASINResponse
            {
                ResponseHeaderMetadata = metadata,
                Xml = MarketplaceFolder.Document(operation, request.MarketplaceId, request.ASINList.ASIN, asin =>
                    "<Offers>" + string.Concat(offers
                        .Where(o => o["ASIN"] == asin && o["SellerId"] == request.SellerId)
                        .Select(o => "<Offer><BuyingPrice>" + MarketplaceFolder.Prices(o) + "</BuyingPrice>" +
                                     MarketplaceFolder.Element("SellerId", o["SellerId"]) +
                                     MarketplaceFolder.Element("SellerSKU", o["SKU"]) + "</Offer>")) +
                    "</Offers>")
            };
        }

        /// <summary>Each ASIN's lowest landed price among all its offers, and how many offers it has.</summary>
        public GetCompetitivePricingForASINResponse GetCompetitivePricingForASIN(GetCompetitivePricingForASINRequest request)
        {
            const string operation = "GetCompetitivePricingForASIN";
            ResponseHeaderMetadata metadata = MarketplaceFolder.Metadata(operation);
            List<Offer> offers = marketplace.ReadOffers();
            return new GetCompetitivePricingForASINResponse
            {
                ResponseHeaderMetadata = metadata,
                Xml = MarketplaceFolder.Document(operation, request.MarketplaceId, request.ASINList.ASIN, asin =>
                {
                    List<Offer> listed = offers.Where(o => o["ASIN"] == asin).OrderBy(o => o.LandedPrice).ToList();
                    return "<CompetitivePricing><CompetitivePrices>" +
                           (listed.Count > 0 ? "<CompetitivePrice><Price>" + MarketplaceFolder.Prices(listed[0]) + "</Price></CompetitivePrice>" : "") +
                           "</CompetitivePrices><NumberOfOfferListings>" +
                           MarketplaceFolder.Element("OfferListingCount", listed.Count.ToString()) +
                           "</NumberOfOfferListings></CompetitivePricing>";
                })
            };
        }

        /// <summary>GREEN while the marketplace folder's offers.txt can be read, RED otherwise.</summary>
        public GetServiceStatusResponse GetServiceStatus(GetServiceStatusRequest request)
        {
            // In this stub the status only tells whether the offers file can be read, so it is
            // GREEN or RED. The marketplace service reports the health of the service itself.
            ResponseHeaderMetadata metadata = MarketplaceFolder.Metadata("GetServiceStatus");
            return new GetServiceStatusResponse
            {
                ResponseHeaderMetadata = metadata,
                ResponseMetadata = new ResponseMetadata { RequestId = metadata.RequestId },
                GetServiceStatusResult = new GetServiceStatusResult { Status = marketplace.CanRead() ? "GREEN" : "RED" }
            };
        }
    }
}

namespace MarketplaceWebServiceProducts.Model
{
    public class ASINListType
    {
        public List<string> ASIN { get; set; } = new List<string>();
    }

    public class ResponseHeaderMetadata
    {
        public string RequestId { get; set; }
        public string Timestamp { get; set; }
        public double? QuotaMax { get; set; }
        public double? QuotaRemaining { get; set; }
        public DateTime? QuotaResetsAt { get; set; }
    }

    public class ResponseMetadata
    {
        public string RequestId { get; set; }
    }

    /// <summary>A product call's answer: its headers and its XML document.</summary>
    public abstract class ProductsResponse
    {
        internal string Xml;

        public ResponseHeaderMetadata ResponseHeaderMetadata { get; set; }

        public string ToXML()
        {
            return Xml;
        }
    }

    public class GetLowestOfferListingsForASINRequest
    {
        public string SellerId { get; set; }
        public string MWSAuthToken { get; set; }
        public string MarketplaceId { get; set; }
        public ASINListType ASINList { get; set; }
        public bool ExcludeMe { get; set; }
    }

    public class GetLowestOfferListingsForASINResponse : ProductsResponse
    {
    }

    public class GetMyPriceForASINRequest
    {
        public string SellerId { get; set; }
        public string MWSAuthToken { get; set; }
        public string MarketplaceId { get; set; }
        public ASINListType ASINList { get; set; }
    }

    public class GetMyPriceForASINResponse : ProductsResponse
    {
    }

    public class GetCompetitivePricingForASINRequest
    {
        public string SellerId { get; set; }
        public string MWSAuthToken { get; set; }
        public string MarketplaceId { get; set; }
        public ASINListType ASINList { get; set; }
    }

    public class GetCompetitivePricingForASINResponse : ProductsResponse
    {
    }

    public class GetServiceStatusRequest
    {
    }

    public class GetServiceStatusResult
    {
        public string Status { get; set; }
    }

    public class GetServiceStatusResponse
    {
        public ResponseMetadata ResponseMetadata { get; set; }
        public ResponseHeaderMetadata ResponseHeaderMetadata { get; set; }
        public GetServiceStatusResult GetServiceStatusResult { get; set; }
    }
}
