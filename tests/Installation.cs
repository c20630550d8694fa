/*
 * Builds a throwaway installation of the file inspection program for one test and drives it from
 * the test process. The constructor makes a unique temporary folder, copies the built program into
 * its app subfolder, loads the shipped settings XML, starts SqlServerStandIn on a free loopback
 * port over a SQLite file in that folder, and fills AppSettings with connection strings aimed at
 * it. A test then seeds the database through Sql, Setting or AllSettings, edits SettingsXml and
 * AppSettings, may call StartMailServer, and calls Run, which writes App.config and the settings
 * XML into the app folder just before starting the program under mono. Query, Log and Files read
 * back what the pass did, and Dispose ends the started processes and deletes the folder.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Security.Cryptography;
using System.Text;
using System.Threading;

namespace FileInspection.Tests
{
    /// <summary>
    /// One installation of the program for a test: its own SQL Server stand-in and database, a copy
    /// of the built program with its App.config and settings XML, and the folders the settings
    /// name, all under one temporary folder that Dispose removes.
    /// </summary>
    public sealed class Installation : IDisposable
    {
        /// <summary>
        /// FindRoot walks up from the test assembly's folder to the first one holding
        /// db/schema.sql; if none does, Root is null and the constructor's Path.Combine calls fail.
        /// </summary>
        public static readonly string Root = FindRoot();
        /// <summary>
        /// Names the settings XML both when it is read from src and when Run writes it into AppDir
        /// (DEMO_Settings.xml), and is the COMPANYALIAS value in App.config and in SETTINGS.
        /// </summary>
        public const string Alias = "DEMO";

        static Installation()
        {
            // The forms that tests make in this process open its X display once. Opening it
            // before the first stand-in or program starts keeps it clear of their starts and ends,
            // which made it fail now and then when it came later in the run.
            new System.Windows.Forms.Form().Dispose();
        }

        public readonly string Dir;
        public readonly string AppDir;
        public readonly int SqlPort;
        public readonly Dictionary<string, string> AppSettings;
        // The shipped settings XML, to be changed by the test before Run.
        public readonly DataSet SettingsXml = new DataSet();
        // The locale (LC_ALL) the program runs under, when set.
        public string Locale;

        readonly Process sqlServer;
        /// <summary>
        /// Stays null unless StartMailServer runs, which is why Dispose checks each process for
        /// null.
        /// </summary>
        Process mailServer;

        public Installation()
        {
            // Ten hex digits of a new GUID keep parallel installations apart; Folder("app") on the
            // next line also creates Dir itself, since CreateDirectory makes missing parents.
            Dir = Path.Combine(Path.GetTempPath(), "fi-" + Guid.NewGuid().ToString("N").Substring(0, 10));
            AppDir = Folder("app");
            // Only the top-level files of the net48 build output are copied, so the program must
            // have been built first.
            foreach (string file in Directory.GetFiles(Path.Combine(Root, "src", "bin", "Debug", "net48")))
            {
                File.Copy(file, Path.Combine(AppDir, Path.GetFileName(file)));
            }
            // Xml later writes into row 0 of this file's Settings table, so the shipped file must
            // have that table and row.
            SettingsXml.ReadXml(Path.Combine(Root, "src", Alias + "_Settings.xml"));

            SqlPort = FreePort();
            // The server keeps its SQLite file in Dir, so Dispose removes the database with
            // everything else; ioMap is null here, so MONO_IOMAP is not set for it.
            sqlServer = Start("dotnet", Quote(Path.Combine(Root, "stubs", "sqlserver", "bin", "Debug", "net10.0", "SqlServerStandIn.dll"))
                + " --port " + SqlPort + " --db " + Quote(Path.Combine(Dir, "db.sqlite"))
                + " --schema " + Quote(Path.Combine(Root, "db", "schema.sql")), Dir, null);
            // Blocks until the port accepts a connection, at most 300 tries 100 ms apart (about 30
            // seconds), so the first Sql call is not refused.
            WaitForPort(SqlPort, sqlServer);

            // These become FileInspection.exe.config only when Run writes it, so tests may change
            // entries until then; ConnectionString uses FreeTDS ODBC syntax and
            // SqlConnectionString SqlClient syntax, both to the same port and database FI.
            AppSettings = new Dictionary<string, string>
            {
                { "ConnectionString", "Driver=FreeTDS;Server=127.0.0.1;Port=" + SqlPort + ";Database=FI;UID=sa;PWD=password;TDS_Version=7.4" },
                { "SqlConnectionString", SqlConnectionString },
                { "COMPANYALIAS", Alias },
                { "SQLiteConnectionString", "Data Source=" + Path.Combine(Dir, "Monitoring.db") },
                { "DaywiseTransactionCheck", "NO" },
                { "DebugMode", "true" },
                { "EstimatedTimeStartSpan", "30" },
                { "ProjectForAlert", "FileInspection" },
            };
        }

        public string SqlConnectionString
        {
            // The connection the test itself uses in Sql and Query; it reaches the same database
            // the program sees.
            get { return "Data Source=127.0.0.1," + SqlPort + ";Initial Catalog=FI;User ID=sa;Password=password"; }
        }

        /// <summary>A folder under the installation, made if missing; its absolute path.</summary>
        public string Folder(string name)
        {
            string path = Path.Combine(Dir, name);
            Directory.CreateDirectory(path);
            return path;
        }

        /// <summary>
        /// Starts the mail server stand-in and points the settings XML's SMTP values at it; the
        /// folder it writes each message to.
        /// </summary>
        public string StartMailServer()
        {
            string mails = Folder("mails");
            int port = FreePort();
            // SMTP_CERT_DIR, when set, replaces the certificate folder handed to the mail script.
            string certDir = Environment.GetEnvironmentVariable("SMTP_CERT_DIR") ?? "/var/tmp/fileinspection-smtp-cert";
            mailServer = Start("/usr/bin/python3", Quote(Path.Combine(Root, "stubs", "smtp", "smtp_standin.py")) + " " + port + " "
                + Quote(mails) + " " + Quote(certDir), Dir, null);
            WaitForPort(port, mailServer);
            // These change only SettingsXml, so StartMailServer must be called before Run for the
            // program to see them.
            Xml("SMTPSERVER", "localhost");
            Xml("SMTPSERVERPORT", port.ToString());
            Xml("SMTPUSERID", "inspection@example.com");
            Xml("SMTPPASSWORD", "secret");
            return mails;
        }

        /// <summary>Runs a statement on the database with @p0, @p1... for the values.</summary>
        public int Sql(string sql, params object[] values)
        {
            // Each call opens its own connection, so separate Sql calls share no session or
            // transaction.
            using (SqlConnection connection = new SqlConnection(SqlConnectionString))
            using (SqlCommand command = Command(connection, sql, values))
            {
                connection.Open();
                return command.ExecuteNonQuery();
            }
        }

        public DataTable Query(string sql, params object[] values)
        {
            using (SqlConnection connection = new SqlConnection(SqlConnectionString))
            using (SqlCommand command = Command(connection, sql, values))
            {
                DataTable table = new DataTable();
                // Fill opens and closes the connection itself, which is why Query, unlike Sql,
                // never calls Open.
                new SqlDataAdapter(command).Fill(table);
                return table;
            }
        }

        static SqlCommand Command(SqlConnection connection, string sql, object[] values)
        {
            SqlCommand command = new SqlCommand(sql, connection);
            // Values bind by position: Sql("... where ID = @p0", "IMPORTPATH") sets @p0 to
            // "IMPORTPATH"; a null value is sent as DBNull.Value, that is SQL NULL.
            for (int i = 0; i < values.Length; i++)
            {
                command.Parameters.AddWithValue("@p" + i, values[i] ?? DBNull.Value);
            }
            return command;
        }

        public void Setting(string id, string name)
        {
            // Delete before insert turns Setting into an upsert: whatever rows the key had, one
            // row with the new value remains.
            Sql("delete from SETTINGS where ID = @p0", id);
            Sql("insert into SETTINGS (ID, NAME) values (@p0, @p1)", id, name);
        }

        /// <summary>
        /// AllSettings turns each key into a folder of the same name under Dir and stores its
        /// absolute path as the key's value.
        /// </summary>
        public static readonly string[] FolderSettings =
        {
            "IMPORTPATH", "NONFWHCPATH", "RECEIVEFOLDERPATH", "InspectedFilePath", "PeriodRejectedDiffPath",
            "PeriodRejectedOldPath", "RECEIVEPATH", "SAPLMAILERPATH", "RejectedFilePath", "TemplateImportPath",
            "InactiveDistributorPath", "MovedReceiveIncompleteSets", "MovedClosingStockFiles", "MovedOtherFiles",
            "MovedBlankFiles", "CLOSINGFILEPATH", "MailUploadedData",
        };

        /// <summary>
        /// Every SETTINGS key the start reads, each folder key naming a folder of its own name, and
        /// the settings XML's folders made too: a SERVER pass with nothing turned on.
        /// </summary>
        public void AllSettings()
        {
            foreach (string key in FolderSettings)
            {
                Setting(key, Folder(key));
            }
            string[,] values =
            {
                { "FIRSTSPLITIMP", "False" }, { "ApplyCutOffDateDiffImport", "False" }, { "IFIToolEXEPath", AppDir },
                { "LOGFILEMAILID", "log@example.com" }, { "ADUNKLimit", "0" }, { "PRUNKLimit", "0" },
                { "DateFormat", "dd/MMM/yyyy" }, { "ApprovalRequired", "False" }, { "IsDifferentialImport", "False" },
                { "CMP_PRIMARYFILE", "" }, { "CALLREJECTEDFILEMAILPROC", "FALSE" }, { "ClosingStockFileFormat", "1" },
                { "COMPANYALIAS", Alias }, { "IsTemplateImporting", "False" }, { "InactiveDistributors", "False" },
                { "IsCreateZipForMailData", "False" }, { "IsCustomerLinkWithoutLocation", "False" },
                { "IsAlertSystem", "False" }, { "FITBulkImport", "FALSE" }, { "IMPORTINGPROCESS", "0" },
                { "ExecuteProcedureForFITBulkImport", "False" },
            };
            // GetLength(0) counts the pairs, the rows of the two-dimensional array.
            for (int i = 0; i < values.GetLength(0); i++)
            {
                Setting(values[i, 0], values[i, 1]);
            }
            // Reads RECEIVEFOLDERPATH back from the database, so the XML's FOLDERPATH and that
            // setting name the same folder.
            Xml("FOLDERPATH", Setting("RECEIVEFOLDERPATH"));
            Xml("VERIFIEDFOLDERPATH", Folder("Verified"));
            Xml("WHOLEFILEFOLDERPATH", Folder("WholeFile"));
        }

        public string Setting(string id)
        {
            // Rows[0] throws when the key has no row; with several rows the first returned is
            // used.
            return Query("select NAME from SETTINGS where ID = @p0", id).Rows[0][0].ToString();
        }

        /// <summary>Sets a value of the Settings table (row 0) of the settings XML.</summary>
        public void Xml(string column, string value)
        {
            DataTable settings = SettingsXml.Tables["Settings"];
            // Missing columns are added so a test can set keys the shipped XML lacks, such as the
            // SMTP values.
            if (!settings.Columns.Contains(column))
            {
                settings.Columns.Add(column);
            }
            settings.Rows[0][column] = value;
        }

        /// <summary>
        /// Starts the program as its users do and waits for the pass to end; the exit code.
        /// </summary>
        public int Run()
        {
            // The config is rebuilt from AppSettings on every Run, so changes between runs take
            // effect; values are escaped for XML with SecurityElement.Escape, keys are written as
            // they are.
            StringBuilder config = new StringBuilder("<?xml version=\"1.0\" encoding=\"utf-8\"?>\n<configuration>\n  <appSettings>\n");
            foreach (KeyValuePair<string, string> setting in AppSettings)
            {
                config.AppendFormat("    <add key=\"{0}\" value=\"{1}\" />\n", setting.Key, System.Security.SecurityElement.Escape(setting.Value));
            }
            config.Append("  </appSettings>\n</configuration>\n");
            // The name mono looks for beside FileInspection.exe when reading appSettings.
            File.WriteAllText(Path.Combine(AppDir, "FileInspection.exe.config"), config.ToString());
            SettingsXml.WriteXml(Path.Combine(AppDir, Alias + "_Settings.xml"));

            // The program runs from AppDir, so its Log folder and relative paths land there;
            // LC_ALL is set only when Locale is not null.
            Process program = Start("mono", Quote(Path.Combine(AppDir, "FileInspection.exe")), AppDir, "all", Locale);
            // 180000 ms is three minutes; on timeout the program is killed and the exception
            // carries all log text so far.
            if (!program.WaitForExit(180000))
            {
                program.Kill();
                throw new TimeoutException("The pass did not end: " + Log);
            }
            return program.ExitCode;
        }

        /// <summary>All that the pass wrote to the program's log files.</summary>
        public string Log
        {
            get
            {
                string logDir = Path.Combine(AppDir, "Log");
                if (!Directory.Exists(logDir))
                {
                    return "";
                }
                // Log files are read in order of their sorted paths and joined with newlines into
                // one string.
                return string.Join("\n", Directory.GetFiles(logDir).OrderBy(f => f).Select(File.ReadAllText));
            }
        }

        /// <summary>One line of a data file: the fields qualified with '"', joined by ','.</summary>
        public static string Line(params string[] fields)
        {
            // Line("a", "b") gives "a","b" with each field in quotes, ending in CR LF.
            return "\"" + string.Join("\",\"", fields) + "\"\r\n";
        }

        /// <summary>The MD5 of the text as the day files' names carry it.</summary>
        public static string Md5(string text)
        {
            using (MD5 md5 = MD5.Create())
            {
                // Each hash byte becomes two lowercase hex digits, giving 32 characters computed
                // over the UTF-8 bytes of the text.
                return string.Concat(md5.ComputeHash(Encoding.UTF8.GetBytes(text)).Select(b => b.ToString("x2")));
            }
        }

        public string[] Files(string folder, string pattern = "*")
        {
            // Returns sorted file names without folders, so tests can compare them with an
            // expected array.
            return Directory.GetFiles(folder, pattern).Select(Path.GetFileName).OrderBy(f => f).ToArray();
        }

        public void Dispose()
        {
            // Each server is killed and given up to 5 seconds to exit before the folder is
            // deleted; an InvalidOperationException from a process that is already gone is
            // ignored.
            foreach (Process server in new[] { sqlServer, mailServer })
            {
                try
                {
                    if (server != null && !server.HasExited)
                    {
                        server.Kill();
                        server.WaitForExit(5000);
                    }
                }
                catch (InvalidOperationException)
                {
                }
            }
            try
            {
                // Recursive delete; an IOException, such as from a file still held open, leaves
                // the folder behind instead of failing the test.
                Directory.Delete(Dir, true);
            }
            catch (IOException)
            {
            }
        }

        static Process Start(string fileName, string arguments, string workingDirectory, string ioMap, string locale = null)
        {
            ProcessStartInfo info = new ProcessStartInfo(fileName, arguments)
            {
                UseShellExecute = false,
                WorkingDirectory = workingDirectory,
                RedirectStandardOutput = true,
                RedirectStandardError = true,
            };
            if (ioMap != null)
            {
                info.EnvironmentVariables["MONO_IOMAP"] = ioMap;
            }
            // Set for every process started here, dotnet or not.
            info.EnvironmentVariables["DOTNET_EnableDiagnostics"] = "0";
            if (locale != null)
            {
                info.EnvironmentVariables["LC_ALL"] = locale;
            }
            Process process = Process.Start(info);
            // Output and error are redirected and drained with empty handlers, so a child that
            // writes a lot never blocks on a full pipe.
            process.OutputDataReceived += (s, e) => { };
            process.ErrorDataReceived += (s, e) => { };
            process.BeginOutputReadLine();
            process.BeginErrorReadLine();
            return process;
        }

        static void WaitForPort(int port, Process server)
        {
            for (int i = 0; i < 300; i++)
            {
                // A server that exits before listening fails at once rather than after all 300
                // tries.
                if (server.HasExited)
                {
                    throw new InvalidOperationException("A stand-in ended at its start.");
                }
                try
                {
                    using (TcpClient client = new TcpClient())
                    {
                        // A successful connect means the server listens; the using closes the
                        // probe connection at once.
                        client.Connect(IPAddress.Loopback, port);
                        return;
                    }
                }
                catch (SocketException)
                {
                    Thread.Sleep(100);
                }
            }
            throw new TimeoutException("A stand-in did not listen on " + port);
        }

        public static int FreePort()
        {
            // Port 0 lets the system pick a free port, and the listener is stopped so the server
            // started next can bind it.
            TcpListener listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            int port = ((IPEndPoint)listener.LocalEndpoint).Port;
            listener.Stop();
            return port;
        }

        static string Quote(string path)
        {
            return "\"" + path + "\"";
        }

        static string FindRoot()
        {
            string dir = AppDomain.CurrentDomain.BaseDirectory;
            // TrimEnd drops a trailing separator so GetDirectoryName yields the parent:
            // "/r/tests/bin/Debug/net48/" becomes "/r/tests/bin/Debug".
            while (dir != null && !File.Exists(Path.Combine(dir, "db", "schema.sql")))
            {
                dir = Path.GetDirectoryName(dir.TrimEnd(Path.DirectorySeparatorChar));
            }
            return dir;
        }
    }
}
