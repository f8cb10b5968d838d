CREATE PROCEDURE [dbo].[UpdateByManyPricerFileEditor]
    @Id BIGINT,
    @MerchantId NVARCHAR(100),
    @SKU NVARCHAR(60),
    @ASIN NVARCHAR(80),
    @UPC NVARCHAR(60),
    @MinPrice MONEY,
    @MaxPrice MONEY,
    @MapPrice MONEY,
    @Price MONEY,
    @Quantity INT,
    @ShippingWeight FLOAT,
    @UnitofShippingWeight NVARCHAR(60),
    @SellingVenue NVARCHAR(60),
    @Title NVARCHAR(455)
AS
BEGIN
    UPDATE [dbo].[PricerFile]
    SET [MerchantId] = @MerchantId, [SKU] = @SKU, [ASIN] = @ASIN, [UPC] = @UPC, [MinPrice] = @MinPrice,
        [MaxPrice] = @MaxPrice, [MapPrice] = @MapPrice, [Price] = @Price, [Quantity] = @Quantity,
        [ShippingWeight] = @ShippingWeight, [UnitofShippingWeight] = @UnitofShippingWeight,
        [SellingVenue] = @SellingVenue, [Title] = @Title, [ChangeDate] = GETDATE()
    WHERE [Id] = @Id;
END
