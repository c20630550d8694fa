using System;
using System.Globalization;
using Mono.Data.Sqlite;

namespace MonitoringProcess
{
    /// <summary>
    /// Writes the monitoring entries of a process into the SQLite monitoring database. An "Alert"
    /// entry stays open (EndTime empty) until executeUpdateNonQuery closes it; the monitor alerts
    /// when an entry is still open EstimatedTimeSpan minutes after its StartTime.
    /// </summary>
    public class ProcessDML
    {
        public const string MonitoringTableDDL =
            "CREATE TABLE IF NOT EXISTS MonitoringEntry (" +
            "ID INTEGER PRIMARY KEY AUTOINCREMENT, " +
            "CompanyAlias TEXT, " +
            "Value REAL, " +
            "LogFolder TEXT, " +
            "LogFile TEXT, " +
            "EntryType TEXT, " +
            "Message TEXT, " +
            "Code TEXT, " +
            "EstimatedTimeSpan REAL, " +
            "ProcessName TEXT, " +
            "FolderPath TEXT, " +
            "ClientAlias TEXT, " +
            "Project TEXT, " +
            "StartTime TEXT, " +
            "EndTime TEXT)";

        private const string TimeFormat = "dd/MMM/yyyy hh:mm tt";

        // The process whose alert entry this object wrote last; executeUpdateNonQuery closes
        // the open alert entries of that process and company.
        private string alertCompanyAlias;
        private string alertProcessName;

        /// <summary>
        /// Adds one entry. EntryType is "Info" (a message of the run) or "Alert" (an open entry
        /// that executeUpdateNonQuery closes).
        /// </summary>
        public void AddEntryInMonitoringDatabase(string connectionString, string companyAlias, double value, string logFolder, string logFile, string entryType, string message, string code, double estimatedTimeSpan, string processName, string folderPath, string clientAlias, string project)
        {
            using (SqliteConnection connection = OpenConnection(connectionString))
            {
                SqliteCommand cmd = new SqliteCommand("INSERT INTO MonitoringEntry (CompanyAlias, Value, LogFolder, LogFile, EntryType, Message, Code, EstimatedTimeSpan, ProcessName, FolderPath, ClientAlias, Project, StartTime, EndTime) " +
                    "VALUES (@CompanyAlias, @Value, @LogFolder, @LogFile, @EntryType, @Message, @Code, @EstimatedTimeSpan, @ProcessName, @FolderPath, @ClientAlias, @Project, @StartTime, NULL)", connection);
                cmd.Parameters.AddWithValue("@CompanyAlias", companyAlias);
                cmd.Parameters.AddWithValue("@Value", value);
                cmd.Parameters.AddWithValue("@LogFolder", logFolder);
                cmd.Parameters.AddWithValue("@LogFile", logFile);
                cmd.Parameters.AddWithValue("@EntryType", entryType);
                cmd.Parameters.AddWithValue("@Message", message);
                cmd.Parameters.AddWithValue("@Code", code);
                cmd.Parameters.AddWithValue("@EstimatedTimeSpan", estimatedTimeSpan);
                cmd.Parameters.AddWithValue("@ProcessName", processName);
                cmd.Parameters.AddWithValue("@FolderPath", folderPath);
                cmd.Parameters.AddWithValue("@ClientAlias", clientAlias);
                cmd.Parameters.AddWithValue("@Project", project);
                cmd.Parameters.AddWithValue("@StartTime", DateTime.Now.ToString(TimeFormat, CultureInfo.InvariantCulture));
                cmd.ExecuteNonQuery();
            }

            if (entryType == "Alert")
            {
                alertCompanyAlias = companyAlias;
                alertProcessName = processName;
            }
        }

        /// <summary>
        /// Writes the entity's EndTime onto the open alert entries of the process and company of
        /// the alert entry this object added. Returns the number of entries closed.
        /// </summary>
        public int executeUpdateNonQuery(string connectionString, ProcessEntity processEntity)
        {
            if (alertProcessName == null)
            {
                return 0;
            }

            using (SqliteConnection connection = OpenConnection(connectionString))
            {
                SqliteCommand cmd = new SqliteCommand("UPDATE MonitoringEntry SET EndTime = @EndTime " +
                    "WHERE EntryType = 'Alert' AND EndTime IS NULL AND ProcessName = @ProcessName AND CompanyAlias = @CompanyAlias", connection);
                cmd.Parameters.AddWithValue("@EndTime", processEntity.EndTime);
                cmd.Parameters.AddWithValue("@ProcessName", alertProcessName);
                cmd.Parameters.AddWithValue("@CompanyAlias", alertCompanyAlias);
                return cmd.ExecuteNonQuery();
            }
        }

        private SqliteConnection OpenConnection(string connectionString)
        {
            SqliteConnection connection = new SqliteConnection(connectionString);
            connection.Open();
            SqliteCommand cmd = new SqliteCommand(MonitoringTableDDL, connection);
            cmd.ExecuteNonQuery();
            return connection;
        }
    }
}
