/*
 * Tests a SERVER pass over distributors' sets of CSV files named DEMO_<code>_<TYPE>.csv, naming
 * convention 2. Distributor registers an active distributor whose file count equals its sequence
 * length. ValidSet writes a consistent five-file set in which the three transaction files share
 * one DATERANGE line. Each test then changes one file or one registration. It checks the
 * FileWiseHashCode rows (Row fetches the single row of a file), the WholeFile, Verified,
 * inspected, rejected and moved-aside folders, and the log.
 */
using System;
using System.Data;
using System.IO;
using System.Linq;
using System.Text;
using Xunit;
using static FileInspection.Tests.Installation;

namespace FileInspection.Tests
{
    /// <summary>
    /// The receive-folder inspection of a SERVER pass: a distributor's set of FILENAMING 2
    /// files, counted, its DATERANGE lines compared, validated, recorded and moved.
    /// </summary>
    public class ReceiveInspectionTests
    {
        /// <summary>
        /// The default sequence has five types, so NoOfFiles is 5.
        /// </summary>
        const string Sequence = "PRODUCT,RETAILER,SALE,PURCHASE,ADJUSTMENT";
        /// <summary>
        /// Today is read once, when the class is first used.
        /// </summary>
        static readonly DateTime Today = DateTime.Today;

        internal static string Trans(string number, DateTime day, string customer, string quantity, string product = "P1")
        {
            // Ten fields: number, date, customer, product, quantity, free quantity 0, two blanks,
            // 12 and 10.5.
            return Line(number, day.ToString("dd/MM/yyyy"), customer, product, quantity, "0", "", "", "12", "10.5");
        }

        static string Range(DateTime from, DateTime to)
        {
            // One header line with both dates quoted and the literal DATERANGE unquoted, ended by
            // CRLF.
            return "DATERANGE,\"" + from.ToString("dd/MM/yyyy") + "\",\"" + to.ToString("dd/MM/yyyy") + "\"\r\n";
        }

        /// <summary>An active distributor sending CSV files named *.csv, dates as dd/MM/yyyy.</summary>
        internal static void Distributor(Installation fi, int id, string erpCode, string sequence = Sequence)
        {
            // Seeds FileTypeMaster on first use. Id 3 ('csv') is the extension every distributor
            // here uses.
            if (fi.Query("select Id from FileTypeMaster").Rows.Count == 0)
            {
                fi.Sql("insert into FileTypeMaster (Id, ControlId) values (1, 'CSV')");
                fi.Sql("insert into FileTypeMaster (Id, ControlId) values (3, 'csv')");
            }
            string distributorId = id.ToString().PadLeft(15, '0');
            // IsActive is always 1 here.
            fi.Sql("insert into PDistributor (DistributorId, Distributor, ERPCode, IsActive) values (@p0, @p1, @p2, 1)", distributorId, "Dist " + erpCode, erpCode);
            // The file count is the number of types in the sequence, dates are dd/MM/yyyy, and
            // differential import is off.
            fi.Sql("insert into DistributorFileTypeSettings (DistributorId, FileType, FileExtension, FileSequence, NamingConvension, NoOfFiles, DateFormat, IsDifferentialImport) values (@p0, 1, 3, @p1, 2, @p2, 'dd/MM/yyyy', 0)",
                distributorId, sequence, sequence.Split(',').Length);
        }

        internal static void Write(Installation fi, string erpCode, string type, string text)
        {
            File.WriteAllText(Path.Combine(fi.Setting("RECEIVEFOLDERPATH"), "DEMO_" + erpCode + "_" + type + ".csv"), text, Encoding.GetEncoding(1252));
        }

        /// <summary>A whole set: retailers C1, C2, products P1, P2, the given sales, and a purchase and an adjustment on the first and last day.</summary>
        internal static void ValidSet(Installation fi, string erpCode, DateTime from, DateTime to, string sales)
        {
            Write(fi, erpCode, "PRODUCT", Line("P1", "Soap", "", "") + Line("P2", "Oil", "", ""));
            Write(fi, erpCode, "RETAILER", Line("C1", "Shop One", "Town", "") + Line("C2", "Caf\u00e9 Two", "", ""));
            Write(fi, erpCode, "SALE", Range(from, to) + sales);
            // PRODUCT and RETAILER have no range line. PURCHASE and ADJUSTMENT carry the same
            // range as SALE.
            Write(fi, erpCode, "PURCHASE", Range(from, to) + Trans("B1", from, "S1", "40") + Trans("B2", to, "S1", "4"));
            Write(fi, erpCode, "ADJUSTMENT", Range(from, to) + Trans("A1", from, "C1", "1") + Trans("A2", to, "C2", "1"));
        }

        static DataRow Row(Installation fi, string fileName)
        {
            return fi.Query("select * from FileWiseHashCode where FileName = @p0", fileName).Rows.Cast<DataRow>().Single();
        }

        [Fact]
        public void ValidSetsOfTwoDistributorsAreRecordedSplitByDayAndMoved()
        {
            using (Installation fi = new Installation())
            {
                fi.AllSettings();
                fi.Setting("IsDifferentialImport", "True");
                Distributor(fi, 1, "D001");
                Distributor(fi, 2, "D002");
                // This is the 28th of the previous month, a day every month has, so the range
                // always spans two months.
                DateTime first = new DateTime(Today.Year, Today.Month, 28).AddMonths(-1);
                // V2 has two lines, P1 with 7 and P2 with 2.
                string sales = Trans("V1", first, "C1", "5") + Trans("V2", Today, "C2", "7") + Trans("V2", Today, "C2", "2", "P2");
                ValidSet(fi, "D001", first, Today, sales);
                ValidSet(fi, "D002", Today, Today, Trans("V9", Today, "C1", "3") + Trans("V8", Today, "C1", "4"));

                Assert.Equal(0, fi.Run());

                Assert.Empty(fi.Files(fi.Setting("RECEIVEFOLDERPATH"), "DEMO_*"));
                // All ten originals are kept in WholeFile.
                Assert.Equal(10, fi.Files(fi.Folder("WholeFile"), "DEMO_D00?_*.csv").Length);
                DataTable rows = fi.Query("select FileType, Approved, Rejected from FileWiseHashCode");
                // Five file-type codes, each recorded once for each distributor.
                Assert.Equal("AD AD DN DN IN IN OT OT PR PR", string.Join(" ", rows.Rows.Cast<DataRow>().Select(r => r[0]).OrderBy(t => t)));
                Assert.All(rows.Rows.Cast<DataRow>(), r => Assert.Equal("True False", r[1] + " " + r[2]));

                // The sale file's row: its hash, its first and last day, and the quantities of
                // the last and the current month.
                DataRow sale = Row(fi, "DEMO_D001_SALE.csv");
                // HashCode is the MD5 of the file's text as it lies in WholeFile.
                Assert.Equal(Md5(File.ReadAllText(Path.Combine(fi.Folder("WholeFile"), "DEMO_D001_SALE.csv"))), sale["HashCode"]);
                Assert.Equal("000000000000001", sale["DistributorId"]);
                Assert.Equal(first, Convert.ToDateTime(sale["MinDate"]));
                Assert.Equal(Today, Convert.ToDateTime(sale["MaxDate"]));
                // The last month's quantity is 5 (V1 on the 28th). The current month's is 7 + 2 =
                // 9.
                Assert.Equal(5m, sale["LM_FileSale"]);
                Assert.Equal(9m, sale["CM_FileSale"]);

                // One day file for each day of the range, empty on days without sales.
                string verified = fi.Folder("Verified");
                // One day file for each day of the range, both ends included.
                Assert.Equal((Today - first).Days + 1, fi.Files(verified, "IN_1_*.csv").Length);
                // In day files the date is rewritten as dd/MMM/yyyy and every field is quoted. The
                // name is IN_<id>_<yyyyMMdd>_<MD5 of the line>.csv.
                string firstDay = "\"V1\",\"" + first.ToString("dd/MMM/yyyy") + "\",\"C1\",\"P1\",\"5\",\"0\",\"\",\"\",\"12\",\"10.5\"";
                string dayFile = "IN_1_" + first.ToString("yyyyMMdd") + "_" + Md5(firstDay) + ".csv";
                Assert.Equal(firstDay + Environment.NewLine, File.ReadAllText(Path.Combine(verified, dayFile)));
                string[] d002 = fi.Files(verified, "IN_2_*.csv");
                // D002's two sales share one day, so they go to a single file. The file starts
                // with V8 although V9 came first in the input.
                Assert.Equal("IN_2_" + Today.ToString("yyyyMMdd") + "_", Assert.Single(d002).Substring(0, 14));
                Assert.StartsWith("\"V8\"", File.ReadAllText(Path.Combine(verified, d002[0])));
                Assert.Single(fi.Files(verified, "PR_2_*.csv"));
                Assert.Single(fi.Files(verified, "DN_1_" + first.ToString("yyyyMMdd") + "_*.csv"));
            }
        }

        [Fact]
        public void SaleFileIsRecordedAndSplitByDayOnAFrenchMachine()
        {
            using (Installation fi = new Installation())
            {
                // Under a French locale a culture-dependent dd/MMM/yyyy would give French month
                // names. The expected line below uses InvariantCulture month names.
                fi.Locale = "fr_FR.UTF-8";
                fi.AllSettings();
                fi.Setting("IsDifferentialImport", "True");
                Distributor(fi, 1, "D001", "SALE");
                Write(fi, "D001", "SALE", Range(Today, Today) + Line("V1", Today.ToString("dd/MM/yyyy"), "C1", "P1", "5", "0", "", "", "12", "10"));

                Assert.Equal(0, fi.Run());

                DataRow sale = Row(fi, "DEMO_D001_SALE.csv");
                // MinDate is compared as yyyy-MM-dd, so the comparison does not depend on the
                // culture.
                Assert.Equal("True " + Today.ToString("yyyy-MM-dd"), sale["Approved"] + " " + Convert.ToDateTime(sale["MinDate"]).ToString("yyyy-MM-dd"));
                // The line is trimmed so that the hash in the file name covers the line's text
                // alone.
                string day = Line("V1", Today.ToString("dd/MMM/yyyy", System.Globalization.CultureInfo.InvariantCulture), "C1", "P1", "5", "0", "", "", "12", "10").TrimEnd();
                Assert.Equal(day + Environment.NewLine, File.ReadAllText(Path.Combine(fi.Folder("Verified"), "IN_1_" + Today.ToString("yyyyMMdd") + "_" + Md5(day) + ".csv")));
            }
        }

        [Fact]
        public void SaleFileWithAnInvalidOrOutOfRangeDateIsRejected()
        {
            using (Installation fi = new Installation())
            {
                fi.AllSettings();
                Distributor(fi, 1, "D001");
                Distributor(fi, 2, "D002");
                Distributor(fi, 3, "D003");
                // D001 is valid and its transaction files hold a day after today: post-dated data.
                ValidSet(fi, "D001", Today, Today.AddDays(1), Trans("V1", Today, "C1", "5") + Trans("V2", Today.AddDays(1), "C1", "5"));
                // 31/11 is not a real date.
                ValidSet(fi, "D002", Today, Today, Trans("V1", Today, "C1", "5") + Line("V2", "31/11/2026", "C1", "P1", "5", "0", "", "", "12", "10.5"));
                // 40 days ago falls below the earliest date allowed, and the log names today as
                // the limit.
                ValidSet(fi, "D003", Today, Today, Trans("V1", Today, "C1", "5") + Trans("V2", Today.AddDays(-40), "C1", "5"));

                Assert.Equal(0, fi.Run());

                Assert.Contains("Invalid Date 1 in DEMO_D002_SALE.csv is at column=voucherdate : row= 2", fi.Log);
                Assert.Contains("Invalid Date 5, Not allowed date " + Today.AddDays(-40).ToString("dd/MMM/yyyy") + " Less than " + Today.ToString("dd/MMM/yyyy"), fi.Log);
                string[] rejected = fi.Files(fi.Setting("RejectedFilePath"));
                // D002's and D003's sale files are rejected, and each gets a 14-digit stamp.
                Assert.Equal(2, rejected.Length);
                Assert.Matches(@"^DEMO_D002_SALE_\d{14}\.csv$", rejected[0]);
                Assert.Matches(@"^DEMO_D003_SALE_\d{14}\.csv$", rejected[1]);
                // 13 of the 15 files are inspected: all but the two rejected sale files. Every one
                // of the 15 still gets a hash row.
                Assert.Equal(13, fi.Files(fi.Setting("InspectedFilePath")).Length);
                Assert.Empty(fi.Files(fi.Setting("RECEIVEFOLDERPATH"), "DEMO_*"));
                Assert.Equal("False True", Row(fi, "DEMO_D002_SALE.csv")["Approved"] + " " + Row(fi, "DEMO_D002_SALE.csv")["Rejected"]);
                Assert.Equal("False True", Row(fi, "DEMO_D003_SALE.csv")["Approved"] + " " + Row(fi, "DEMO_D003_SALE.csv")["Rejected"]);
                DataTable rows = fi.Query("select DistributorId, FileType, HasPostDatedData from FileWiseHashCode order by DistributorId, FileType");
                Assert.Equal(15, rows.Rows.Count);
                // Only D001's three transaction files hold tomorrow's date, so only they are
                // flagged as post-dated.
                Assert.Equal("1 DN,1 IN,1 OT", string.Join(",", rows.Rows.Cast<DataRow>().Where(r => (bool)r[2]).Select(r => int.Parse((string)r[0]) + " " + r[1])));
            }
        }

        [Fact]
        public void SetWhoseDateRangesDifferIsMovedToTheRejectedFolder()
        {
            using (Installation fi = new Installation())
            {
                fi.AllSettings();
                Distributor(fi, 1, "D001");
                ValidSet(fi, "D001", Today, Today, Trans("V1", Today, "C1", "5"));
                // The purchase range starts a day earlier than the others.
                Write(fi, "D001", "PURCHASE", Range(Today.AddDays(-1), Today) + Trans("B1", Today, "S1", "40"));

                Assert.Equal(0, fi.Run());

                Assert.Contains("DATERANGE does not match in all files", fi.Log);
                Assert.Contains("PURCHASE: " + Range(Today.AddDays(-1), Today).TrimEnd(), fi.Log);
                string[] rejected = fi.Files(fi.Setting("RejectedFilePath"));
                // The whole set is rejected and every file gets a 14-digit stamp. The type is the
                // third "_" part of each name.
                Assert.Equal(new[] { "ADJUSTMENT", "PRODUCT", "PURCHASE", "RETAILER", "SALE" }, rejected.Select(f => f.Split('_')[2]));
                Assert.All(rejected, f => Assert.Matches(@"^DEMO_D001_[A-Z]+_\d{14}\.csv$", f));
                Assert.Empty(fi.Files(fi.Setting("RECEIVEFOLDERPATH"), "DEMO_*"));
                // A set rejected for its ranges leaves no hash rows.
                Assert.Equal(0, fi.Query("select * from FileWiseHashCode").Rows.Count);
            }
        }

        [Fact]
        public void IncompleteSetsAreMovedAside()
        {
            using (Installation fi = new Installation())
            {
                fi.AllSettings();
                Distributor(fi, 1, "D001");
                // D002 expects four types but receives all five from ValidSet. D003 also expects
                // four, one being CLOSINGSTOCK, which it never sends.
                Distributor(fi, 2, "D002", "PRODUCT,RETAILER,SALE,PURCHASE");
                Distributor(fi, 3, "D003", "PRODUCT,RETAILER,SALE,PURCHASE,CLOSINGSTOCK");
                foreach (string erpCode in new[] { "D001", "D002", "D003" })
                {
                    ValidSet(fi, erpCode, Today, Today, Trans("V1", Today, "C1", "5"));
                }
                // Removing the file leaves D001 with four of its five files.
                File.Delete(Path.Combine(fi.Setting("RECEIVEFOLDERPATH"), "DEMO_D001_ADJUSTMENT.csv"));

                Assert.Equal(0, fi.Run());

                // Fewer files than needed, more files than needed, and the right count of files
                // but not the distributor's own types.
                Assert.Contains("Dist D001 : D001 No. of Files does not match requirement of 5 files", fi.Log);
                Assert.Contains("DEMO_D001_ADJUSTMENT.csv file not present", fi.Log);
                Assert.Contains("Dist D002 : D002, No. of Files does not match requirement of 4 files, received 5 files", fi.Log);
                Assert.Contains("No. of Files matching but required files missing", fi.Log);
                Assert.Contains("DEMO_D003_CLOSINGSTOCK.csv file not present", fi.Log);
                string[] moved = fi.Files(fi.Setting("MovedReceiveIncompleteSets"));
                // Moved aside: D001's four files, D002's five, and the four of D003's files whose
                // types are in its sequence.
                Assert.Equal(4 + 5 + 4, moved.Length);
                Assert.DoesNotContain("DEMO_D003_ADJUSTMENT.csv", moved);
                // D003's ADJUSTMENT file is not in its sequence, so it is moved to
                // MovedOtherFiles.
                Assert.Equal(new[] { "DEMO_D003_ADJUSTMENT.csv" }, fi.Files(fi.Setting("MovedOtherFiles")));
                Assert.Empty(fi.Files(fi.Setting("RECEIVEFOLDERPATH"), "DEMO_*"));
                Assert.Equal(0, fi.Query("select * from FileWiseHashCode").Rows.Count);
            }
        }

        [Fact]
        public void StrayFileOfOneDistributorLeavesTheNextSetInspected()
        {
            using (Installation fi = new Installation())
            {
                fi.AllSettings();
                Distributor(fi, 1, "D001", "SALE");
                Distributor(fi, 2, "D002");
                Write(fi, "D001", "SALE", Range(Today, Today) + Trans("V1", Today, "C1", "5"));
                // REMARKS is not in D001's one-type sequence.
                Write(fi, "D001", "REMARKS", "checked\r\n");
                ValidSet(fi, "D002", Today, Today, Trans("V1", Today, "C1", "3"));
                // D003 sends two files of a three-type sequence; the type after the missing one is inspected too.
                Distributor(fi, 3, "D003", "PRODUCT,RETAILER,SALE");
                // D003 expects two files from a three-type sequence and sends PRODUCT and SALE,
                // without RETAILER.
                fi.Sql("update DistributorFileTypeSettings set NoOfFiles = 2 where DistributorId = '000000000000003'");
                Write(fi, "D003", "PRODUCT", Line("P1", "Soap", "", ""));
                Write(fi, "D003", "SALE", Range(Today, Today) + Trans("V1", Today, "C1", "4"));
                // A file without the DEMO_ naming pattern.
                File.WriteAllText(Path.Combine(fi.Setting("RECEIVEFOLDERPATH"), "memo.csv"), "note");

                Assert.Equal(0, fi.Run());

                // No index error is logged.
                Assert.DoesNotContain("Index was outside", fi.Log);
                // D001's SALE is recorded despite the stray REMARKS file. D002's whole set and
                // both of D003's files are recorded too.
                Assert.Equal("1 IN,2 AD,2 DN,2 IN,2 OT,2 PR,3 IN,3 PR", string.Join(",", fi.Query("select DistributorId, FileType from FileWiseHashCode order by DistributorId, FileType").Rows.Cast<DataRow>().Select(r => int.Parse((string)r[0]) + " " + r[1])));
                // Only memo.csv lands in MovedOtherFiles.
                Assert.Equal(new[] { "memo.csv" }, fi.Files(fi.Setting("MovedOtherFiles")));
            }
        }
    }
}
