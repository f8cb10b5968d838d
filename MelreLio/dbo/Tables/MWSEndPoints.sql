CREATE TABLE [dbo].[MWSEndPoints] (
    [Id] INT IDENTITY(1,1) NOT NULL PRIMARY KEY,
    [Name] NVARCHAR(100) NOT NULL,
    [Url] NVARCHAR(255) NOT NULL,
    [active] BIT NOT NULL DEFAULT (0)
);
INSERT INTO [dbo].[MWSEndPoints] ([Name], [Url], [active]) VALUES
    ('North America', 'https://mws.amazonservices.com', 1),
    ('Europe', 'https://mws-eu.amazonservices.com', 0),
    ('Far East', 'https://mws.amazonservices.jp', 0);
