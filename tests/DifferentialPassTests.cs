/*
 * Runs one differential pass over the NONFWHCPATH folder and checks where each distributor's SALE
 * file ends up. Distributor, Write and Sale come from OtherFileTypesTests through the static
 * import. Each distributor gets a cut-off date relative to today, and every file holds the same
 * sales.
 */
using System;
using System.IO;
using Xunit;
using static FileInspection.Tests.OtherFileTypesTests;

namespace FileInspection.Tests
{
    /// <summary>
    /// The differential pass over NONFWHCPATH: distributors with IsDifferentialImport,
    /// their sales files against DiffCutOffDate.
    /// </summary>
    public class DifferentialPassTests
    {
        [Fact]
        public void SalesFilesAreImportedOrSetAsideByTheCutOffDate()
        {
            using (Installation fi = new Installation())
            {
                fi.AllSettings();
                fi.Setting("IsDifferentialImport", "True");
                fi.Setting("ApplyCutOffDateDiffImport", "True");
                fi.Xml("CHECKFILESEQUENCE", "SALE,BILL");
                DateTime today = DateTime.Today;
                // Sales 10 and 6 days ago: a cut-off on the first day imports, one inside the
                // range or the day after the last sale is differential, a later one is old.
                Distributor(fi, 1, "D001", "SALE", differential: true, cutOff: today.AddDays(-10));
                Distributor(fi, 2, "D002", "SALE", differential: true, cutOff: today.AddDays(-8));
                Distributor(fi, 3, "D003", "SALE", differential: true, cutOff: today.AddDays(-5));
                Distributor(fi, 4, "D004", "SALE", differential: true, cutOff: today.AddDays(-1));
                // D005 expects SALE and BILL but receives only SALE, so its set is incomplete and
                // goes to MovedReceiveIncompleteSets.
                Distributor(fi, 5, "D005", "SALE,BILL", differential: true);
                string folder = fi.Setting("NONFWHCPATH");
                foreach (string erpCode in new[] { "D001", "D002", "D003", "D004", "D005" })
                {
                    Write(folder, "DEMO_" + erpCode + "_SALE.txt", Sale(10, 6));
                }

                Assert.Equal(0, fi.Run());

                // Only D001 is imported: its file reaches WholeFile with five IN_1 day files, one
                // for each day counted inclusively from ten days ago to six days ago.
                Assert.Equal(new[] { "DEMO_D001_SALE.txt" }, fi.Files(fi.Folder("WholeFile")));
                Assert.Equal(5, fi.Files(fi.Folder("Verified"), "IN_1_*").Length);
                Assert.Equal(new[] { "DEMO_D002_SALE.txt", "DEMO_D003_SALE.txt" }, fi.Files(fi.Setting("PeriodRejectedDiffPath")));
                Assert.Equal(new[] { "DEMO_D004_SALE.txt" }, fi.Files(fi.Setting("PeriodRejectedOldPath")));
                // The expected text has no space between the ERP code and "File", and it formats
                // the cut-off date as dd/MMM/yyyy.
                Assert.Contains("Dist D004File is not valid for differential import, as data is invalid as per DiffCutOffDate " + today.AddDays(-1).ToString("dd/MMM/yyyy"), fi.Log);
                Assert.Contains("DEMO_D005_BILL.txt file not present", fi.Log);
                Assert.Equal(new[] { "DEMO_D005_SALE.txt" }, fi.Files(fi.Setting("MovedReceiveIncompleteSets")));
                // No FileWiseHashCode rows are written in this pass.
                Assert.Empty(fi.Query("select * from FileWiseHashCode").Rows);
            }
        }
    }
}
