/*
 * Installs the MelreLio SQL Server objects by reading .sql scripts from dbo/Tables and
 * dbo/StoredProcedures under the working directory and running each one over its own
 * SqlConnection. BuildTablesProcs is the entry point: it runs table scripts only when MelreLio is
 * listed in sys.databases, then always runs procedure scripts. The Check methods probe
 * sys.databases, sys.tables and sys.objects for single known names. DbObjectExists counts how many
 * script files have a matching procedure and reports that count through Message.
 */
using System;
using System.Data;
using System.Data.SqlClient;
using System.Linq;
using System.Text;
using System.IO;
using System.Threading;
using EvlaTor;

namespace MelreLio
{
    public class DatabaseInstaller
    {
        /// <summary>
        /// Captured once when the instance is created, so later changes to the working directory do
        /// not move the script folders.
        /// </summary>
        string path = Directory.GetCurrentDirectory();
        /// <summary>
        /// Shared by both USE builders, which clear it before appending; two threads using one
        /// instance would share this builder.
        /// </summary>
        StringBuilder useQuery = new StringBuilder();
        private string message;

        /// <summary>
        /// Set only by DbObjectExists, to the count of scripts whose procedure exists.
        /// </summary>
        public string Message
        {
            get { return message; }
            set { message = value; }
        }

        /// <summary>
        /// Table scripts run only when CheckDatabaseExist finds MelreLio; procedure scripts run
        /// either way, and both DbObject results are discarded.
        /// </summary>
        public void BuildTablesProcs(string connString)
        {
            if (CheckDatabaseExist(connString))
            {
                DbObject("Tables", connString);
            }

            DbObject("StoredProcedures", connString);

        }

        public string UseMasterQuery()
        {
            useQuery.Clear();
            useQuery.Append("USE master;");
            return useQuery.ToString();
        }

        public string UseMelreLio()
        {
            useQuery.Clear();
            useQuery.Append("USE MelreLio;");
            return useQuery.ToString();
        }

        /// <summary>
        /// Runs USE master first, ignoring its result, then reports whether sys.databases lists
        /// MelreLio.
        /// </summary>
        public bool CheckDataBase(string connString)
        {
            RunScript(connString, UseMasterQuery());
            return CheckDatabaseExist(connString);
        }

        public bool CheckTables(string connString)
        {
            return CheckTableExist(connString);
        }

        /// <summary>
        /// Treats the presence of the single procedure SelectAllPricerFile as the sign that the
        /// procedures are installed.
        /// </summary>
        public bool CheckProcs(string connString)
        {
            return CheckProcExist (connString, "SelectAllPricerFile");
        }

        /// <summary>
        /// Runs every .sql file in dbo/objectName under the captured directory; a missing or empty
        /// folder returns false.
        /// </summary>
        public bool DbObject(string objectName, string connString)
        {
            string folder = Path.Combine(path, "dbo", objectName);

            bool isValid = true;
            bool flag = false;

            if (Directory.Exists(folder))
            {
                var di = new DirectoryInfo(folder);
                var files = di.GetFiles("*.sql");

                for (int i = 0; i < files.Count(); i++)
                {
                    // A one-second pause before each script, so a folder of ten files takes at
                    // least ten seconds.
                    Thread.Sleep(1000);

                    string query = File.ReadAllText(Path.Combine(folder, files[i].Name));
                    RunScript(connString, query);

                    // The script has already run once; if no procedure is named as the file,
                    // without its extension, it runs a second time.
                    if (!CheckProcExist(connString, Path.GetFileNameWithoutExtension(files[i].Name)))
                    {
                        isValid = RunScript(connString, query);
                    }
                    // isValid stays false after a failed second run, and flag never resets, so
                    // the result tells whether the first script installed.
                    if (isValid)
                    {
                        flag = true;
                    }
                }
            }
            return flag;
        }

        /// <summary>
        /// Any connection or query error is logged and yields false, the same result as a missing
        /// database.
        /// </summary>
        private bool CheckDatabaseExist(string connString)
        {
            bool dbExists = false;
            RunScript(connString, UseMelreLio());
            using (SqlConnection conn = new SqlConnection(connString))
            {
                try
                {
                    conn.Open();
                    SqlCommand cmd = new SqlCommand("SELECT name FROM sys.databases WHERE name = 'MelreLio'", conn);
                    SqlDataReader reader = cmd.ExecuteReader();

                    if (reader.Read())
                    {
                        dbExists = true;
                    }
                    else
                    {
                        dbExists = false;
                    }
                }
                catch (Exception e)
                {
                    Logger.Log(e);
                }
            }
            return dbExists;
        }

        /// <summary>
        /// Looks for a PricerFile table in whatever database the connection string opens; errors
        /// are logged and give false.
        /// </summary>
        private bool CheckTableExist(string connString)
        {
            bool tableExists = false;
            using (SqlConnection conn = new SqlConnection(connString))
            {
                try
                {
                    conn.Open();
                    SqlCommand cmd = new SqlCommand("Select DISTINCT(name) FROM sys.Tables WHERE name = 'PricerFile'", conn);
                    SqlDataReader reader = cmd.ExecuteReader();

                    if (reader.Read())
                    {
                        tableExists = true;
                    }
                    else
                    {
                        tableExists = false;
                    }
                }
                catch (Exception e)
                {
                    Logger.Log(e);
                }
            }
            return tableExists;
        }

        /// <summary>
        /// Counts script files whose name, up to the first dot, matches an existing procedure. For
        /// example, Foo.sql and Bar.v2.sql with Foo and Bar both present give Message "2". isValid
        /// starts true and no branch sets it false, so the count carries the result, not the return
        /// value.
        /// </summary>
        public bool DbObjectExists(string objectName, string connString)
        {
            string folder = Path.Combine(path, "dbo", objectName);
            bool isValid = true;
            int i = 0;
            if (Directory.Exists(folder))
            {
                var di = new DirectoryInfo(folder);
                var files = di.GetFiles("*.sql");

                for (int k = 0; k < files.Count(); k++)
                {
                    // Split('.') keeps the text before the first dot, unlike DbObject's
                    // GetFileNameWithoutExtension: for Load.v2.sql this checks Load, while
                    // DbObject checks Load.v2.
                    var objName = files[k].Name.Split('.');

                    if (CheckProcExist(connString, objName[0]))
                    {
                        isValid = true;
                        i++;
                    }

                }
            }
            // Written even when the folder is missing, giving "0".
            Message = i.ToString();
            return isValid;
        }

        /// <summary>
        /// Matches sys.objects rows of type 'p' by exact name. The name is passed as a parameter
        /// rather than built into the SQL text. Errors are logged and give false.
        /// </summary>
        private bool CheckProcExist(string connString, string procName)
        {
            bool procExists = false;
            using (SqlConnection conn = new SqlConnection(connString))
            {
                try
                {
                    conn.Open();
                    SqlCommand cmd = new SqlCommand("select * from sys.objects where type = 'p' and name = @name", conn);
                    cmd.Parameters.AddWithValue("@name", (object)procName ?? DBNull.Value);
                    SqlDataReader reader = cmd.ExecuteReader();

                    if (reader.Read())
                    {
                        procExists = true;
                    }
                    else
                    {
                        procExists = false;
                    }
                }
                catch (Exception e)
                {
                    Logger.Log(e);
                }
            }
            return procExists;
        }

        /// <summary>
        /// Runs the query as one batch on its own connection. It returns true when ExecuteNonQuery
        /// returns without throwing and the connection is still open. Any exception, whether from
        /// opening the connection or from the script, gives false and is not logged.
        /// </summary>
        public bool RunScript(string connString, string query)
        {
            bool flag = false;
            using (SqlConnection conn = new SqlConnection(connString))
            {
                try
                {
                    conn.Open();
                    SqlCommand cmd = new SqlCommand(query, conn);
                    cmd.ExecuteNonQuery();
                    if (conn.State == ConnectionState.Open)
                    {
                        flag = true;
                    }
                    else
                    {
                        flag = false;
                    }

                    // The using block also disposes conn; these explicit calls run only when no
                    // exception was thrown.
                    cmd.Dispose();
                    conn.Close();
                    conn.Dispose();
                }
                catch (Exception)
                {
                    flag = false;
                }

            }
            return flag;
        }
    }
}
