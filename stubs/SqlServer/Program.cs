// Stand-in for SQL Server: started as
//   SqlServer --port 14330 --data <folder> [--database <name>]...
// it serves TDS on loopback, one SQLite file per database in the data folder.
using System;
using System.Collections.Generic;
using System.Threading;

namespace SqlServer
{
    public static class Program
    {
        public static void Main(string[] args)
        {
            int port = 14330;
            string data = "data";
            var databases = new List<string>();
            for (int i = 0; i + 1 < args.Length; i += 2)
            {
                switch (args[i])
                {
                    case "--port":
                        port = int.Parse(args[i + 1]);
                        break;
                    case "--data":
                        data = args[i + 1];
                        break;
                    case "--database":
                        databases.Add(args[i + 1]);
                        break;
                }
            }
            var server = new TdsServer(data, databases);
            Console.WriteLine("SQL Server stand-in listening on localhost," + server.Start(port));
            Thread.Sleep(Timeout.Infinite);
        }
    }
}
