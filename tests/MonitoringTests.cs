/*
 * Runs one pass with IsAlertSystem on and an empty receive folder. It then reads every
 * MonitoringEntry row, in insertion order, from the SQLite database named by the
 * SQLiteConnectionString app setting. Each row is flattened into one text of the form
 * type|message|end-time-set|alias|log file, so all four rows can be compared with a single array.
 */
using System.Collections.Generic;
using Mono.Data.Sqlite;
using Xunit;

namespace FileInspection.Tests
{
    /// <summary>The alert system's entries in the SQLite monitoring database.</summary>
    public class MonitoringTests
    {
        [Fact]
        public void PassWithAlertSystemWritesItsMonitoringEntries()
        {
            using (Installation fi = new Installation())
            {
                fi.AllSettings();
                fi.Setting("IsAlertSystem", "True");

                Assert.Equal(0, fi.Run());

                List<string> entries = new List<string>();
                using (SqliteConnection connection = new SqliteConnection(fi.AppSettings["SQLiteConnectionString"]))
                {
                    connection.Open();
                    // In SQLite, "EndTime is not null" yields 1 or 0. Ordering by ID gives the
                    // rows in the order they were written.
                    SqliteCommand command = new SqliteCommand("select EntryType, Message, EndTime is not null, CompanyAlias, LogFile from MonitoringEntry order by ID", connection);
                    using (SqliteDataReader reader = command.ExecuteReader())
                    {
                        while (reader.Read())
                        {
                            // GetValue is used for columns that may be null. A null Message reads
                            // as DBNull, which joins as empty text, so the alert row becomes
                            // "Alert||1|...".
                            entries.Add(reader.GetString(0) + "|" + reader.GetValue(1) + "|" + reader.GetValue(2) + "|" + reader.GetString(3) + "|" + reader.GetValue(4));
                        }
                    }
                }
                // The log file name is Log_ plus the local date as yyyyMMdd, which the pass also
                // uses.
                string log = "|Log_" + System.DateTime.Now.ToString("yyyyMMdd") + ".txt";
                // Only the alert entry has an end time. The receive count is 0 because the test
                // writes no files.
                Assert.Equal(new[] { "Info|Started|0|DEMO" + log, "Alert||1|DEMO" + log, "Info|No. of files in Receive 0|0|DEMO" + log, "Info|Ended|0|DEMO" + log }, entries);
            }
        }
    }
}
