/*
 * Tests the settings check that opens each pass: each test fills every setting, breaks one piece,
 * runs a pass and reads the log. Run still returns 0 when the check fails, so a missing
 * FITBulkImport line is what shows the pass stopped.
 */
using System.IO;
using Xunit;

namespace FileInspection.Tests
{
    /// <summary>The settings check at the start of each pass.</summary>
    public class StartTests
    {
        [Fact]
        public void MissingSettingAndFolderStopThePass()
        {
            using (Installation fi = new Installation())
            {
                fi.AllSettings();
                // Two separate faults show that both are logged in one pass, not only the first.
                fi.Sql("delete from SETTINGS where ID = 'CMP_PRIMARYFILE'");
                string missing = Path.Combine(fi.Dir, "NoSuchFolder");
                fi.Setting("NONFWHCPATH", missing);
                string receive = fi.Setting("RECEIVEFOLDERPATH");
                // This file must still be there afterwards, which shows the stopped pass took no
                // input.
                File.WriteAllText(Path.Combine(receive, "DEMO_D001_RETAILER.csv"), "\"C1\",\"Shop\"\r\n");

                Assert.Equal(0, fi.Run());

                Assert.Contains("Settings does not Exist :CMP_PRIMARYFILE, ", fi.Log);
                Assert.Contains("Folder does not Exist :," + missing, fi.Log);
                Assert.DoesNotContain("FITBulkImport", fi.Log);
                Assert.True(File.Exists(Path.Combine(receive, "DEMO_D001_RETAILER.csv")));
            }
        }

        [Fact]
        public void AllSettingsPresentLetThePassGoOn()
        {
            using (Installation fi = new Installation())
            {
                fi.AllSettings();

                Assert.Equal(0, fi.Run());

                Assert.DoesNotContain("does not Exist", fi.Log);
                Assert.Contains("Value of setting FITBulkImport - FALSE", fi.Log);
            }
        }

        [Fact]
        public void MissingTableOrProcedureCountsAsMissingSetting()
        {
            using (Installation fi = new Installation())
            {
                fi.AllSettings();
                // A dropped table is reported under a Table: prefix and stops the pass like a
                // missing setting.
                fi.Sql("drop table SPLITFILEINFO");

                fi.Run();

                Assert.Contains("Table:SPLITFILEINFO, ", fi.Log);
                Assert.DoesNotContain("FITBulkImport", fi.Log);
            }
        }
    }
}
