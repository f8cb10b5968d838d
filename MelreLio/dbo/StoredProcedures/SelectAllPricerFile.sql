CREATE PROCEDURE [dbo].[SelectAllPricerFile]
    @MerchantId NVARCHAR(100)
AS
BEGIN
    SELECT [Id], [MerchantId], [SKU], [ASIN], [UPC], [MinPrice], [MaxPrice], [TheirMinPrice], [TheirMaxPrice],
           [MapPrice], [Price], [Quantity], [SellingVenue], [ChangeDate], [CreateDate], [ShippingWeight],
           [UnitofShippingWeight], [CompetitorCount], [Title], [active]
    FROM [dbo].[PricerFile]
    WHERE [MerchantId] = @MerchantId
    ORDER BY [Id];
END
