/*
 * Checks the database that the shared fixture installed once: the install reports, the catalogue
 * row round trips, the switch between marketplace endpoints and the licence gate. Every class in
 * the "Engine" collection shares one fixture and one database, so these tests keep their rows
 * apart by using a merchant id of their own. A test that sets InitSettings.MerchantId leaves it
 * set for the tests that run after it.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
using System.IO;
using EvlaTor;
using Xunit;

namespace MelreLio.Tests
{
    /// <summary>
    /// Joins the collection whose fixture starts the server and installs the database; xUnit passes
    /// that one shared instance to the constructor.
    /// </summary>
    [Collection("Engine")]
    public class DatabaseTests
    {
        private readonly EngineFixture fixture;

        public DatabaseTests(EngineFixture fixture)
        {
            this.fixture = fixture;
        }

        [Fact]
        public void Install_builds_the_tables_and_procedures_and_reports_them()
        {
            // The fixture ran the program with "install" and captured its console text; these are
            // the install's own check reports.
            Assert.Contains("CheckDataBase: True", fixture.InstallOutput);
            Assert.Contains("CheckTables: True", fixture.InstallOutput);
            // The expected count is the number of .sql scripts under dbo/StoredProcedures,
            // relative to the test's working folder: with 12 scripts the install must print
            // "procedures found: 12".
            int scripts = Directory.GetFiles(Path.Combine("dbo", "StoredProcedures"), "*.sql").Length;
            Assert.Contains("DbObjectExists: True, procedures found: " + scripts, fixture.InstallOutput);

            var installer = new DatabaseInstaller();
            Assert.Equal("USE master;", installer.UseMasterQuery());
            Assert.Equal("USE MelreLio;", installer.UseMelreLio());
            // RunScript returns true when the text runs and false when the server rejects it, as
            // here where the table does not exist.
            Assert.True(installer.RunScript(InitSettings.ConnString, installer.UseMasterQuery()));
            Assert.False(installer.RunScript(InitSettings.ConnString, "SELECT [Id] FROM [dbo].[NoSuchTable]"));
            Assert.True(installer.CheckProcs(InitSettings.ConnString));
            // Installing again: each script fails, but finds its procedure, so none is reported failed.
            Assert.True(installer.DbObject("StoredProcedures", InitSettings.ConnString));
            // A folder that does not exist still yields true, and Message reads "0" afterwards.
            Assert.True(installer.DbObjectExists("NoSuchFolder", InitSettings.ConnString));
            Assert.Equal("0", installer.Message);
        }

        [Fact]
        public void A_call_to_a_procedure_that_does_not_exist_raises_SqlException()
        {
            // This uses plain client code rather than the program's: the server answers a call to
            // an unknown procedure with an error that the client raises as SqlException.
            using (var connection = new SqlConnection(InitSettings.ConnString))
            using (var command = new SqlCommand("NoSuchProcedure", connection) { CommandType = CommandType.StoredProcedure })
            {
                connection.Open();
                Assert.Throws<SqlException>(() => command.ExecuteNonQuery());
            }
        }

        [Fact]
        public void The_run_stops_at_the_licence_check_and_prices_nothing()
        {
            InitSettings.MerchantId = "LICENCE1";
            // The row exists so that, had pricing gone ahead, its Price would no longer be empty.
            long id = new DataManager().InsertPricerFile("LICENCE1", "LIC-SKU", "B000LICENC", "UPC", 10m, 20m, 0m, 1, "venue");

            // RunJob returns false and leaves the licence message in the shared
            // _ServiceStatus.status, which the later program start prints.
            Assert.False(new PriceManager().RunJob("LICENCE1"));
            Assert.Equal("Invalid License§", _ServiceStatus.status);

            // A start with no arguments takes the program's normal path; it still creates the
            // output archive folder although no row is priced.
            string printed = EngineFixture.Start();
            Assert.Contains("Status: Invalid License§", printed);
            Assert.Contains("Rows: 0", printed);
            Assert.True(Directory.Exists(InitSettings.Drive + InitSettings.Outputarchive));
            // Both columns read back as empty text because Row turns a NULL column into "", so
            // neither price was written.
            Assert.Equal(new[] { "", "" }, EngineFixture.Row("SELECT [Price], [TheirMinPrice] FROM [dbo].[PricerFile] WHERE [Id] = @Id", "@Id", id));
        }

        [Fact]
        public void Catalogue_rows_are_inserted_selected_updated_flagged_and_deleted()
        {
            // A merchant id used by no other test keeps the counts below exact.
            const string merchant = "CATALOGUE1";
            var dm = new DataManager();
            long first = dm.InsertPricerFile(merchant, "SKU-1", "B000CAT001", "UPC-1", 10m, 20m, 12m, 5, "venue");
            long second = dm.InsertPricerFile(new Tables
            {
                MerchantId = merchant, SKU = "SKU-2", ASIN = "B000CAT002", UPC = "UPC-2", MinPrice = 11m, MaxPrice = 21m,
                MapPrice = 13m, Price = 15m, Quantity = 6, SellingVenue = "venue", ShippingWeight = 1.5m,
                UnitofShippingWeight = "lb", Title = "Second"
            });
            Assert.True(first > 0);
            // Ids are consecutive, which holds because test parallelization is off for the
            // assembly and no other insert runs in between.
            Assert.Equal(first + 1, second);

            List<Tables> rows = dm.SelectPricerFile(merchant);
            Assert.Equal(new[] { "SKU-1", "SKU-2" }, rows.ConvertAll(r => r.SKU));
            Assert.Equal(12m, rows[0].MapPrice);
            Assert.Equal(13m, rows[1].MapPrice);
            Assert.Equal(1.5m, rows[1].ShippingWeight);
            Assert.Equal("Second", rows[1].Title);
            // CreateDate is filled on insert with today's date, since neither insert passes one.
            Assert.Equal(DateTime.Today, rows[0].CreateDate.Date);
            Assert.Equal(2, dm.SelectPricerFileCount(merchant));
            Assert.True(dm.SelectPricerFileBySkuExist(merchant, "SKU-1"));
            Assert.False(dm.SelectPricerFileBySkuExist(merchant, "SKU-9"));

            rows[0].Quantity = 9;
            rows[0].Title = "First";
            // UpdateByManyPricerFile is checked on quantity and title, and
            // UpdateByManyPricerFileEditor on the SKU; the reread shows both took effect.
            dm.UpdateByManyPricerFile(rows[0]);
            rows[1].SKU = "SKU-2B";
            dm.UpdateByManyPricerFileEditor(rows[1]);
            rows = dm.SelectPricerFile(merchant);
            Assert.Equal(new[] { "SKU-1", "SKU-2B" }, rows.ConvertAll(r => r.SKU));
            Assert.Equal(9, rows[0].Quantity);
            Assert.Equal("First", rows[0].Title);

            // The four values land in Price, TheirMinPrice, TheirMaxPrice and CompetitorCount in
            // that order, and 14m reads back as "14".
            dm.UpdatePricerFileById(first, merchant, 14m, 9m, 17m, 4);
            Assert.Equal(new[] { "14", "9", "17", "4" }, EngineFixture.Row(
                "SELECT [Price], [TheirMinPrice], [TheirMaxPrice], [CompetitorCount] FROM [dbo].[PricerFile] WHERE [Id] = @Id", "@Id", first));

            // The active flag goes from 1 to 0 and back, and the same Id is read each time.
            dm.UpdateInActivePricerFileById(first);
            Assert.Equal("0", EngineFixture.Row("SELECT [active] FROM [dbo].[PricerFile] WHERE [Id] = @Id", "@Id", first)[0]);
            dm.UpdateActivePricerFileById(first);
            Assert.Equal("1", EngineFixture.Row("SELECT [active] FROM [dbo].[PricerFile] WHERE [Id] = @Id", "@Id", first)[0]);

            // The count drops from 2 to 1, so the delete touched only the row with that Id.
            dm.DeletePricerFilebyId(second);
            Assert.Equal(1, dm.SelectPricerFileCount(merchant));
        }

        [Fact]
        public void The_chosen_marketplace_endpoint_becomes_the_one_active()
        {
            var dm = new DataManager();
            // Endpoint 1 is active after install; the test switches back to 1 at the end so that
            // later tests find the same state.
            Assert.Equal(1, dm.SelectMWSEndPointsId());
            dm.UpdateMWSEndPoints(2);
            Assert.Equal(2, dm.SelectMWSEndPointsId());
            dm.UpdateMWSEndPoints(1);
            Assert.Equal(1, dm.SelectMWSEndPointsId());
        }
    }
}
