CREATE PROCEDURE [dbo].[DeletePricerFilebyId]
    @Id BIGINT
AS
BEGIN
    DELETE FROM [dbo].[PricerFile] WHERE [Id] = @Id;
END
