CREATE PROCEDURE [dbo].[UpdateByManyPricerFile]
    @MerchantId NVARCHAR(100),
    @SKU NVARCHAR(60),
    @ASIN NVARCHAR(80),
    @UPC NVARCHAR(60),
    @MinPrice MONEY,
    @MaxPrice MONEY,
    @MapPrice MONEY,
    @Price MONEY,
    @Quantity INT,
    @SellingVenue NVARCHAR(60),
    @ShippingWeight FLOAT,
    @UnitofShippingWeight NVARCHAR(60),
    @Title NVARCHAR(455)
AS
BEGIN
    UPDATE [dbo].[PricerFile]
    SET [ASIN] = @ASIN, [UPC] = @UPC, [MinPrice] = @MinPrice, [MaxPrice] = @MaxPrice, [MapPrice] = @MapPrice,
        [Price] = @Price, [Quantity] = @Quantity, [SellingVenue] = @SellingVenue,
        [ShippingWeight] = @ShippingWeight, [UnitofShippingWeight] = @UnitofShippingWeight, [Title] = @Title,
        [ChangeDate] = GETDATE()
    WHERE [MerchantId] = @MerchantId AND [SKU] = @SKU;
END
