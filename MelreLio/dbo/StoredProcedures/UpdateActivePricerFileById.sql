CREATE PROCEDURE [dbo].[UpdateActivePricerFileById]
    @ID BIGINT
AS
BEGIN
    UPDATE [dbo].[PricerFile] SET [active] = 1 WHERE [Id] = @ID;
END
