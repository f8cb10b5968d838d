/*
 * Holds the program's configuration as static fields behind static properties, so every part of
 * the process reads and writes one shared copy without passing an instance around. Each value
 * starts as null, 0 or false and stays so until some caller assigns it, since nothing here loads
 * or checks it. Logger derives from this class and builds its log path from Drive and Logs.
 * InitDriveSettings copies the ten folder values into a name/value list, so those must be set
 * before it is called.
 */
using System.Collections.Generic;

namespace EvlaTor
{
    public class InitSettings
    {
        /// <summary>
        /// Each field and property pair in this class reads and writes one value with no checks,
        /// and a set replaces that value for the whole process.
        /// </summary>
        private static string drive;

        /// <summary>
        /// Logger.WriteToLog joins this directly to Logs and "log.txt" with no separator added
        /// between them, so any separator must already be part of the values.
        /// </summary>
        public static string Drive
        {
            get { return InitSettings.drive; }
            set { InitSettings.drive = value; }
        }

        private static string dir;

        public static string Dir
        {
            get { return InitSettings.dir; }
            set { InitSettings.dir = value; }
        }

        private static string dirlog;

        public static string Dirlog
        {
            get { return InitSettings.dirlog; }
            set { InitSettings.dirlog = value; }
        }

        private static string input;

        public static string Input
        {
            get { return InitSettings.input; }
            set { InitSettings.input = value; }
        }

        private static string output;

        public static string Output
        {
            get { return InitSettings.output; }
            set { InitSettings.output = value; }
        }

        private static string problems;

        public static string Problems
        {
            get { return InitSettings.problems; }
            set { InitSettings.problems = value; }
        }

        private static string reports;

        public static string Reports
        {
            get { return InitSettings.reports; }
            set { InitSettings.reports = value; }
        }

        private static string logs;

        public static string Logs
        {
            get { return InitSettings.logs; }
            set { InitSettings.logs = value; }
        }

        private static string inputarchive;

        public static string Inputarchive
        {
            get { return InitSettings.inputarchive; }
            set { InitSettings.inputarchive = value; }
        }

        private static string outputarchive;

        public static string Outputarchive
        {
            get { return InitSettings.outputarchive; }
            set { InitSettings.outputarchive = value; }
        }

        /// <summary>
        /// This value and every one declared after it, up to SubmitMinutes, is kept here but is not
        /// copied into the list that InitDriveSettings builds.
        /// </summary>
        private static string accessKeyId;

        public static string AccessKeyId
        {
            get { return InitSettings.accessKeyId; }
            set { InitSettings.accessKeyId = value; }
        }

        private static string secretAccessKey;

        public static string SecretAccessKey
        {
            get { return InitSettings.secretAccessKey; }
            set { InitSettings.secretAccessKey = value; }
        }

        private static string merchantId;

        public static string MerchantId
        {
            get { return InitSettings.merchantId; }
            set { InitSettings.merchantId = value; }
        }

        private static string marketplaceId;

        public static string MarketplaceId
        {
            get { return InitSettings.marketplaceId; }
            set { InitSettings.marketplaceId = value; }
        }

        private static string mwsAuth;

        public static string MwsAuth
        {
            get { return InitSettings.mwsAuth; }
            set { InitSettings.mwsAuth = value; }
        }

        private static string serviceURL;

        public static string ServiceURL
        {
            get { return InitSettings.serviceURL; }
            set { InitSettings.serviceURL = value; }
        }

        private static string connString;

        public static string ConnString
        {
            get { return InitSettings.connString; }
            set { InitSettings.connString = value; }
        }

        private static int mwsEndpointId;

        public static int MwsEndpointId
        {
            get { return InitSettings.mwsEndpointId; }
            set { InitSettings.mwsEndpointId = value; }
        }

        private static string mwsEndpointUrl;

        public static string MwsEndpointUrl
        {
            get { return InitSettings.mwsEndpointUrl; }
            set { InitSettings.mwsEndpointUrl = value; }
        }

        private static bool submitToAmazon;

        public static bool SubmitToAmazon
        {
            get { return InitSettings.submitToAmazon; }
            set { InitSettings.submitToAmazon = value; }
        }

        private static bool logOutput;

        public static bool LogOutput
        {
            get { return InitSettings.logOutput; }
            set { InitSettings.logOutput = value; }
        }

        private static bool logNoListing;

        public static bool LogNoListing
        {
            get { return InitSettings.logNoListing; }
            set { InitSettings.logNoListing = value; }
        }

        private static bool logProblems;

        public static bool LogProblems
        {
            get { return InitSettings.logProblems; }
            set { InitSettings.logProblems = value; }
        }

        private static bool maxPriceLessCentTest;

        public static bool MaxPriceLessCentTest
        {
            get { return InitSettings.maxPriceLessCentTest; }
            set { InitSettings.maxPriceLessCentTest = value; }
        }

        /// <summary>
        /// Like the other int here, this reads 0 until a caller sets it.
        /// </summary>
        private static int submitMinutes;

        public static int SubmitMinutes
        {
            get { return InitSettings.submitMinutes; }
            set { InitSettings.submitMinutes = value; }
        }

        /// <summary>
        /// This list belongs to each instance, unlike the static values above, so every
        /// InitSettings or Logger object has its own, starting empty.
        /// </summary>
        public List<Settings> settings = new List<Settings>();

        /// <summary>
        /// Appends one entry per folder setting in a fixed order from drive to outputarchive and
        /// returns the same list object, not a copy. Each call adds ten more entries, so two calls
        /// on one object give twenty with repeated names. Each entry holds the string the field had
        /// at call time: setting Drive later leaves entries already added unchanged, and an unset
        /// field gives a null value.
        /// </summary>
        public List<Settings> InitDriveSettings()
        {
            settings.Add(new Settings { name = "drive", value = drive });
            settings.Add(new Settings { name = "dir", value = dir });
            settings.Add(new Settings { name = "dirlog", value = dirlog });
            settings.Add(new Settings { name = "input", value = input });
            settings.Add(new Settings { name = "output", value = output });
            settings.Add(new Settings { name = "problems", value = problems });
            settings.Add(new Settings { name = "reports", value = reports });
            settings.Add(new Settings { name = "logs", value = logs });
            settings.Add(new Settings { name = "inputarchive", value = inputarchive });
            settings.Add(new Settings { name = "outputarchive", value = outputarchive });
            return settings;
        }

    }
}
