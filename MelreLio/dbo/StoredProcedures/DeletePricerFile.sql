CREATE PROCEDURE [dbo].[DeletePricerFile]
AS
BEGIN
    DELETE FROM [dbo].[PricerFile];
END
