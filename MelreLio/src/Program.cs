using System;
using System.Configuration;
using System.Globalization;
using System.IO;
using System.Reflection;
using EvlaTor;

namespace MelreLio
{
    /// <summary>
    /// The program's start: `MelreLio install` sets up the database, `MelreLio` runs the pricer.
    /// It runs with the folder that holds dbo/ as its current directory.
    /// </summary>
    public class Program
    {
        public static void Main(string[] args)
        {
            // PriceManager and DataManager read InitSettings when they are created, so the settings
            // are loaded before anything touches them.
            LoadSettings();
            foreach (Settings setting in new InitSettings().InitDriveSettings())
            {
                if (setting.name != "drive")
                {
                    Directory.CreateDirectory(InitSettings.Drive + setting.value);
                }
            }

            if (args.Length > 0 && args[0] == "install")
            {
                Install();
            }
            else
            {
                Run();
            }
        }

        /// <summary>Sets each InitSettings property from the appSetting of the same name.</summary>
        private static void LoadSettings()
        {
            foreach (PropertyInfo property in typeof(InitSettings).GetProperties(BindingFlags.Public | BindingFlags.Static))
            {
                string value = ConfigurationManager.AppSettings[property.Name];
                if (value != null)
                {
                    property.SetValue(null, Convert.ChangeType(value, property.PropertyType, CultureInfo.InvariantCulture));
                }
            }
        }

        private static void Install()
        {
            DatabaseInstaller installer = new DatabaseInstaller();
            installer.BuildTablesProcs(InitSettings.ConnString);
            Console.WriteLine("CheckDataBase: " + installer.CheckDataBase(InitSettings.ConnString));
            Console.WriteLine("CheckTables: " + installer.CheckTables(InitSettings.ConnString));
            Console.WriteLine("DbObjectExists: " + installer.DbObjectExists("StoredProcedures", InitSettings.ConnString) +
                              ", procedures found: " + installer.Message);
        }

        private static void Run()
        {
            PriceManager priceManager = new PriceManager();
            // The first Ctrl+C asks the job to stop through its own stop chain; a second one ends
            // the program.
            Console.CancelKeyPress += (sender, e) =>
            {
                e.Cancel = !PriceManager.Kill;
                PriceManager.Kill = true;
            };
            priceManager.RunJob(InitSettings.MerchantId);
            Console.WriteLine("Status: " + _ServiceStatus.status);
            Console.WriteLine("Rows: " + priceManager.TableCount() + ", passes: " + priceManager.JobCounter());
            Console.WriteLine("Warning: " + PriceManager.WarningMessage);
        }
    }
}
