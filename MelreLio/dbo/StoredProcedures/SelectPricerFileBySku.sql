CREATE PROCEDURE [dbo].[SelectPricerFileBySku]
    @MerchantId NVARCHAR(100),
    @SKU NVARCHAR(60)
AS
BEGIN
    SELECT [Id], [MerchantId], [SKU], [ASIN], [Price]
    FROM [dbo].[PricerFile]
    WHERE [MerchantId] = @MerchantId AND [SKU] = @SKU;
END
