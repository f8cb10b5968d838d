CREATE PROCEDURE [dbo].[UpdatePricerFileById]
    @ID BIGINT,
    @MerchantId NVARCHAR(100),
    @Price MONEY,
    @TheirMinPrice MONEY,
    @TheirMaxPrice MONEY,
    @CompetitorCount INT
AS
BEGIN
    UPDATE [dbo].[PricerFile]
    SET [Price] = @Price, [TheirMinPrice] = @TheirMinPrice, [TheirMaxPrice] = @TheirMaxPrice,
        [CompetitorCount] = @CompetitorCount, [ChangeDate] = GETDATE()
    WHERE [Id] = @ID;
END
