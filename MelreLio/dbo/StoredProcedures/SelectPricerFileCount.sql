CREATE PROCEDURE [dbo].[SelectPricerFileCount]
    @MerchantId NVARCHAR(100)
AS
BEGIN
    SELECT COUNT(*) FROM [dbo].[PricerFile] WHERE [MerchantId] = @MerchantId;
END
