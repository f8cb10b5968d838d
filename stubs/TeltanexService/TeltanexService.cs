// Stand-in for the licence service client (EvlaTor.TeltanexService). The licence web service
// can't be reached from here, so this client always refuses: no key, setting or date makes a
// licence valid.
using System;

namespace EvlaTor.TeltanexService
{
    public class LicenseType
    {
        public string MerchantId { get; set; }
        public string License { get; set; }
        public string Guid { get; set; }
        public int ProductId { get; set; }
        public int NumberOfSkus { get; set; }
        public bool isValidLicense { get; set; }
    }

    public class ProductType
    {
        public string Guid { get; set; }
    }

    public class RegistrationType
    {
    }

    public class CompositeType
    {
    }

    public class ConfirmCodeType
    {
    }

    public class TeltanexServiceClient
    {
        /// <summary>This machine's clock.</summary>
        public DateTime ServerTime()
        {
            return DateTime.Now;
        }

        /// <summary>Always refuses: the licence comes back invalid with no SKUs.</summary>
        public LicenseType SelectLicenseByGuid(LicenseType lt)
        {
            lt.isValidLicense = false;
            lt.NumberOfSkus = 0;
            return lt;
        }
    }
}
