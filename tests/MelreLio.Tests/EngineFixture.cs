/*
 * Builds the one environment that the "Engine" test collection shares: a database server in a
 * temporary folder, every InitSettings value pointing into that folder, and a MelreLio database
 * installed by running the program's own entry point with "install". Tests receive this instance
 * through their constructors. Start captures what Program.Main prints, WriteOffers writes the
 * offers file that the marketplace calls answer from, and Row reads one database row back as text.
 * Test parallelization is off for the whole assembly because all of this lives in static settings
 * and in the process-wide console.
 */
using System;
using System.Collections.Generic;
using System.Data.SqlClient;
using System.IO;
using EvlaTor;
using SqlServer;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace MelreLio.Tests
{
    [CollectionDefinition("Engine")]
    public class EngineCollection : ICollectionFixture<EngineFixture>
    {
    }

    /// <summary>
    /// Starts the SQL Server stand-in on a free port with a fresh data folder, sets every setting
    /// before anything touches PriceManager (it reads them into static fields once), and installs
    /// the database through the program's start.
    /// </summary>
    public class EngineFixture : IDisposable
    {
        /// <summary>
        /// Unique per run, and it ends with "/" because the settings are joined to it by plain
        /// concatenation, as in Work + "sql".
        /// </summary>
        public readonly string Work = Path.Combine(Path.GetTempPath(), "melrelio-tests-" + Guid.NewGuid().ToString("N")) + "/";
        public readonly TdsServer Server;
        public readonly string InstallOutput;

        public EngineFixture()
        {
            Server = new TdsServer(Work + "sql", new[] { "MelreLio" });
            // Port 0 lets Start choose a free port and return it, and the connection string is
            // built from the port it returns.
            int port = Server.Start(0);
            InitSettings.ConnString = "Data Source=localhost," + port + ";Initial Catalog=MelreLio;User ID=sa;Password=test;Encrypt=false";
            InitSettings.Drive = Work;
            InitSettings.Dir = "data/";
            InitSettings.Dirlog = "dirlog/";
            InitSettings.Input = "input/";
            InitSettings.Output = "output/";
            InitSettings.Problems = "problems/";
            InitSettings.Reports = "reports/";
            InitSettings.Logs = "logs/";
            InitSettings.Inputarchive = "inputarchive/";
            InitSettings.Outputarchive = "outputarchive/";
            // The marketplace URL is a local folder. It is created here so that WriteOffers can
            // write offers.txt into it.
            InitSettings.ServiceURL = Work + "marketplace";
            InitSettings.MarketplaceId = "MARKETPLACE1";
            InitSettings.SubmitToAmazon = true;
            InitSettings.SubmitMinutes = 0;
            InitSettings.LogOutput = true;
            InitSettings.LogProblems = true;
            InitSettings.LogNoListing = true;
            Directory.CreateDirectory(InitSettings.ServiceURL);
            // Runs after every setting is assigned; the captured text is kept for DatabaseTests to
            // inspect.
            InstallOutput = Start("install");
        }

        /// <summary>Runs the program's start and returns what it printed.</summary>
        public static string Start(params string[] args)
        {
            // The console writer is process-wide, so the previous one is restored in finally even
            // when Main throws, and the exception still reaches the test.
            TextWriter console = Console.Out;
            var printed = new StringWriter();
            Console.SetOut(printed);
            try
            {
                Program.Main(args);
            }
            finally
            {
                Console.SetOut(console);
            }
            return printed.ToString();
        }

        /// <summary>The marketplace's offers: SellerId, SKU, ASIN, ListingPrice, Shipping per row.</summary>
        public void WriteOffers(params string[][] offers)
        {
            var lines = new List<string> { "SellerId\tSKU\tASIN\tItemCondition\tFulfillmentChannel\tShippingTime\tSellerPositiveFeedbackRating\tSellerFeedbackCount\tCurrencyCode\tListingPrice\tShipping" };
            foreach (string[] o in offers)
            {
                // The five given fields fill SellerId, SKU, ASIN, ListingPrice and Shipping, and
                // the other columns get fixed values; this is why parsed listings report New,
                // Merchant and 0-2 days.
                lines.Add(string.Join("\t", o[0], o[1], o[2], "New", "Merchant", "0-2 days", "95-97%", "120", "USD", o[3], o[4]));
            }
            // WriteAllLines replaces the file, so each test's offers take the place of the
            // previous test's offers.
            File.WriteAllLines(Path.Combine(InitSettings.ServiceURL, "offers.txt"), lines);
        }

        /// <summary>The first row of a query, each column as text.</summary>
        public static string[] Row(string sql, string name, object value)
        {
            using (var connection = new SqlConnection(InitSettings.ConnString))
            using (var command = new SqlCommand(sql, connection))
            {
                connection.Open();
                command.Parameters.AddWithValue(name, value);
                using (SqlDataReader reader = command.ExecuteReader())
                {
                    // Only the first row is read, so callers query by an Id that exists.
                    reader.Read();
                    var row = new string[reader.FieldCount];
                    for (int i = 0; i < row.Length; i++)
                    {
                        // A NULL column gives "", and numbers give their own ToString, so a
                        // decimal 14 reads "14".
                        row[i] = reader[i].ToString();
                    }
                    return row;
                }
            }
        }

        public void Dispose()
        {
            // Runs once, after the last test in the collection, and stops the server.
            Server.Dispose();
        }
    }
}
