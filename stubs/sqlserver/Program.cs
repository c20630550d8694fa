// A stand-in for SQL Server, not a SQL Server. It listens on 127.0.0.1, speaks as much TDS 7.4
// as Mono's System.Data.SqlClient and FreeTDS's ODBC driver use here, and runs each statement on
// a SQLite file after rewriting the T-SQL forms the file inspection program sends.
// Start: dotnet SqlServerStandIn.dll --port N --db <file.sqlite> [--schema db/schema.sql] [--verbose]
using System;
using System.Net;
using System.Net.Sockets;
using System.Threading;

namespace SqlServerStandIn
{
    public static class Program
    {
        public static int Main(string[] args)
        {
            int port = 0;
            string dbPath = null;
            string schemaPath = null;
            for (int i = 0; i < args.Length; i++)
            {
                if (args[i] == "--port" && i + 1 < args.Length)
                {
                    port = int.Parse(args[++i]);
                }
                else if (args[i] == "--db" && i + 1 < args.Length)
                {
                    dbPath = args[++i];
                }
                else if (args[i] == "--schema" && i + 1 < args.Length)
                {
                    schemaPath = args[++i];
                }
                else if (args[i] == "--verbose")
                {
                    Session.Verbose = true;
                }
            }
            if (port == 0 || dbPath == null)
            {
                Console.Error.WriteLine("usage: SqlServerStandIn --port N --db <file.sqlite> [--schema <schema.sql>] [--verbose]");
                return 2;
            }
            Database db = new Database(dbPath, schemaPath);
            TcpListener listener = new TcpListener(IPAddress.Loopback, port);
            listener.Start();
            Console.WriteLine("SQL Server stand-in listening on 127.0.0.1:" + port + ", database " + dbPath);
            while (true)
            {
                TcpClient client = listener.AcceptTcpClient();
                client.NoDelay = true;
                Thread thread = new Thread(() => new Session(client, db).Run());
                thread.IsBackground = true;
                thread.Start();
            }
        }
    }
}
