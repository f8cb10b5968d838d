CREATE PROCEDURE [dbo].[InsertPricerFile]
    @MerchantId NVARCHAR(100),
    @SKU NVARCHAR(60),
    @ASIN NVARCHAR(80),
    @UPC NVARCHAR(60),
    @MinPrice MONEY,
    @MaxPrice MONEY,
    @MapPrice MONEY = NULL,
    @Price MONEY = NULL,
    @Quantity INT,
    @SellingVenue NVARCHAR(60),
    @ShippingWeight FLOAT = NULL,
    @UnitofShippingWeight NVARCHAR(60) = NULL,
    @Title NVARCHAR(455) = NULL
AS
BEGIN
    INSERT INTO [dbo].[PricerFile] ([MerchantId], [SKU], [ASIN], [UPC], [MinPrice], [MaxPrice], [MapPrice], [Price],
                                    [Quantity], [SellingVenue], [ShippingWeight], [UnitofShippingWeight], [Title])
    VALUES (@MerchantId, @SKU, @ASIN, @UPC, @MinPrice, @MaxPrice, @MapPrice, @Price,
            @Quantity, @SellingVenue, @ShippingWeight, @UnitofShippingWeight, @Title);
    SELECT SCOPE_IDENTITY() AS [Id];
END
