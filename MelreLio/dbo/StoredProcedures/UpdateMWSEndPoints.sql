CREATE PROCEDURE [dbo].[UpdateMWSEndPoints]
    @ID INT
AS
BEGIN
    UPDATE [dbo].[MWSEndPoints] SET [active] = CASE WHEN [Id] = @ID THEN 1 ELSE 0 END;
END
