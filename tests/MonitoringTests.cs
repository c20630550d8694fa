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
                    SqliteCommand command = new SqliteCommand("select EntryType, Message, EndTime is not null, CompanyAlias from MonitoringEntry order by ID", connection);
                    using (SqliteDataReader reader = command.ExecuteReader())
                    {
                        while (reader.Read())
                        {
                            entries.Add(reader.GetString(0) + "|" + reader.GetValue(1) + "|" + reader.GetValue(2) + "|" + reader.GetString(3));
                        }
                    }
                }
                Assert.Equal(new[] { "Info|Started|0|DEMO", "Alert||1|DEMO", "Info|No. of files in Receive 0|0|DEMO", "Info|Ended|0|DEMO" }, entries);
            }
        }
    }
}
