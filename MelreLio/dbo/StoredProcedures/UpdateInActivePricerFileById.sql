CREATE PROCEDURE [dbo].[UpdateInActivePricerFileById]
    @ID BIGINT
AS
BEGIN
    UPDATE [dbo].[PricerFile] SET [active] = 0 WHERE [Id] = @ID;
END
