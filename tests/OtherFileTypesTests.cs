/*
 * Each test builds an installation with Server, which writes all settings and a CHECKFILESEQUENCE.
 * It then registers distributors whose files use the txt extension, puts files in the receive
 * folder, runs one pass, and checks the hash rows through Recorded, the folder contents and the
 * log. This Distributor can also set the naming convention, the file count, the active flag,
 * differential import and a cut-off date. With id 0 it writes only the file-type settings, for an
 * ERP code that has no distributor row.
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
    /// The other file types and steps of a SERVER pass: BILL, OUTSTANDING, RETURNS,
    /// CLOSINGSTOCK, COMPANYPURCHASE, the month split, templates, inactive distributors, other
    /// files and the rejected-entries procedure.
    /// </summary>
    public class OtherFileTypesTests
    {
        internal static string Day(DateTime day)
        {
            // In a custom format the "/" stands for the current culture's date separator.
            return day.ToString("dd/MM/yyyy");
        }

        /// <summary>
        /// Sale lines of voucher V&lt;n&gt; on the day n days ago. Without a DATERANGE line: the
        /// range check gives BILL, OUTSTANDING and RETURNS an empty range.
        /// </summary>
        internal static string Sale(params int[] daysAgo)
        {
            // Each day gives a ten-field line. For n = 2 that is voucher V2, the date two days
            // ago, C1, P1, quantity 5, free 0, three blanks and 100 in the tenth field.
            return string.Concat(daysAgo.Select(n => Line("V" + n, Day(DateTime.Today.AddDays(-n)), "C1", "P1", "5", "0", "", "", "", "100")));
        }

        /// <summary>A distributor sending CSV files with the txt extension, dates as dd/MM/yyyy.</summary>
        internal static void Distributor(Installation fi, int id, string erpCode, string sequence, int naming = 2, int files = 0, bool active = true, bool differential = false, DateTime? cutOff = null)
        {
            // FileTypeMaster is seeded only on the first call for a database. The settings row
            // below refers to id 1 (CSV) as FileType and id 2 (txt) as FileExtension.
            if (fi.Query("select Id from FileTypeMaster").Rows.Count == 0)
            {
                fi.Sql("insert into FileTypeMaster (Id, ControlId) values (1, 'CSV')");
                fi.Sql("insert into FileTypeMaster (Id, ControlId) values (2, 'txt')");
            }
            // Ids are padded to 15 characters, so 1 becomes "000000000000001".
            string distributorId = id.ToString().PadLeft(15, '0');
            // With id 0 no PDistributor row is written; the company purchase test registers CMP
            // this way.
            if (id > 0)
            {
                fi.Sql("insert into PDistributor (DistributorId, Distributor, ERPCode, IsActive) values (@p0, @p1, @p2, @p3)", distributorId, "Dist " + erpCode, erpCode, active);
            }
            // NoOfFiles defaults to the number of types in the sequence, so "SALE,BILL" gives 2,
            // unless files is set. A null cutOff is passed as a null parameter.
            fi.Sql("insert into DistributorFileTypeSettings (DistributorId, FileType, FileExtension, FileSequence, NamingConvension, NoOfFiles, DateFormat, DiffCutOffDate, IsDifferentialImport) values (@p0, 1, 2, @p1, @p2, @p3, 'dd/MM/yyyy', @p4, @p5)",
                distributorId, sequence, naming, files > 0 ? files : sequence.Split(',').Length, cutOff, differential);
        }

        internal static void Write(string folder, string name, string text)
        {
            File.WriteAllText(Path.Combine(folder, name), text, Encoding.GetEncoding(1252));
        }

        static Installation Server(string sequence)
        {
            Installation fi = new Installation();
            fi.AllSettings();
            fi.Xml("CHECKFILESEQUENCE", sequence);
            return fi;
        }

        static string[] Recorded(Installation fi)
        {
            // int.Parse drops the padding, so a row reads like "2 BL True".
            return fi.Query("select DistributorId, FileType, Approved from FileWiseHashCode order by DistributorId, FileType").Rows.Cast<DataRow>()
                .Select(r => int.Parse(r[0].ToString()) + " " + r[1] + " " + r[2]).ToArray();
        }

        [Fact]
        public void BillFilesAreRecordedAndARepeatedVoucherIsReported()
        {
            using (Installation fi = Server("SALE,BILL"))
            {
                Distributor(fi, 1, "D001", "SALE,BILL");
                Distributor(fi, 2, "D002", "SALE,BILL");
                string receive = fi.Setting("RECEIVEFOLDERPATH");
                // A DATERANGE line on the sale file alone: the bill file has no range to compare.
                Write(receive, "DEMO_D001_SALE.txt", "DATERANGE,\"" + Day(DateTime.Today.AddDays(-3)) + "\",\"" + Day(DateTime.Today.AddDays(-2)) + "\"\r\n" + Sale(3, 2));
                // D001's bill vouchers V3 and V2 match its sale vouchers and days.
                Write(receive, "DEMO_D001_BILL.txt", Line("V3", Day(DateTime.Today.AddDays(-3)), "C1", "10") + Line("V2", Day(DateTime.Today.AddDays(-2)), "C1", "20"));
                Write(receive, "DEMO_D002_SALE.txt", Sale(3));
                // D002's bill repeats voucher V3 on the same date with another amount.
                Write(receive, "DEMO_D002_BILL.txt", Line("V3", "01/12/2026", "C1", "10") + Line("V3", "01/12/2026", "C1", "12"));

                Assert.Equal(0, fi.Run());

                // Every file is approved, D002's bill too; the repeated voucher is only reported
                // in the log.
                Assert.Equal(new[] { "1 BL True", "1 IN True", "2 BL True", "2 IN True" }, Recorded(fi));
                Assert.Equal(new[] { "DEMO_D001_BILL.txt", "DEMO_D001_SALE.txt", "DEMO_D002_BILL.txt", "DEMO_D002_SALE.txt" }, fi.Files(fi.Setting("InspectedFilePath")));
                Assert.Contains("BILL file validation Duplicate Item Entry in Invoice in file DEMO_D002_BILL.txt", fi.Log);
                Assert.Contains("\"V3\",\"01/12/2026\" - Count 2", fi.Log);
            }
        }

        [Fact]
        public void OutstandingAndReturnsFilesOfASet()
        {
            using (Installation fi = Server("PRODUCT,SALE,OUTSTANDING,RETURNS"))
            {
                string receive = fi.Setting("RECEIVEFOLDERPATH");
                foreach (string erpCode in new[] { "D001", "D002" })
                {
                    Distributor(fi, int.Parse(erpCode.Substring(1)), erpCode, "PRODUCT,SALE,OUTSTANDING,RETURNS");
                    Write(receive, "DEMO_" + erpCode + "_PRODUCT.txt", Line("P1", "Soap", "", ""));
                    Write(receive, "DEMO_" + erpCode + "_SALE.txt", Sale(3, 2));
                    // A returns file is a sale line with quantity -1 and amount -20, so negative
                    // values are accepted.
                    Write(receive, "DEMO_" + erpCode + "_RETURNS.txt", Sale(1).Replace("\"5\"", "\"-1\"").Replace("\"100\"", "\"-20\""));
                }
                Write(receive, "DEMO_D001_OUTSTANDING.txt", Line("C1", "Shop", "10.5", "5") + Line("C2", "Cafe", "1", "0"));
                // D002's second line has a blank NAME, and the log reports it as row 3.
                Write(receive, "DEMO_D002_OUTSTANDING.txt", Line("C1", "Shop", "10.5", "5") + Line("C2", "", "1", "0"));

                Assert.Equal(0, fi.Run());

                // Only D002's OUTSTANDING file fails. The other three files of its set are still
                // approved.
                Assert.Equal(new[] { "1 IN True", "1 OS True", "1 PR True", "1 RT True", "2 IN True", "2 OS False", "2 PR True", "2 RT True" }, Recorded(fi));
                // Seven of the eight files: all but the rejected outstanding file.
                Assert.Equal(7, fi.Files(fi.Setting("InspectedFilePath")).Length);
                // The rejected file keeps its name with a suffix added after the type.
                Assert.StartsWith("DEMO_D002_OUTSTANDING_", fi.Files(fi.Setting("RejectedFilePath")).Single());
                Assert.Contains("Dist D002: Required data in DEMO_D002_OUTSTANDING.txt is blank at column=NAME : row= 3", fi.Log);
                Assert.DoesNotContain("Following File Moved to MovedOtherFiles", fi.Log);
            }
        }

        [Fact]
        public void ClosingStockIsBackedUpInspectedOrMovedAside()
        {
            using (Installation fi = Server("SALE,CLOSINGSTOCK"))
            {
                // D001's sequence lacks CLOSINGSTOCK, but D001 is listed in
                // ClosingStockDistributors. D002 has CLOSINGSTOCK in its sequence. D009 is not
                // registered at all.
                Distributor(fi, 1, "D001", "SALE");
                Distributor(fi, 2, "D002", "SALE,CLOSINGSTOCK");
                fi.Sql("insert into ClosingStockDistributors (DistributorId) values ('000000000000001')");
                string receive = fi.Setting("RECEIVEFOLDERPATH");
                Write(receive, "DEMO_D001_SALE.txt", Sale(2));
                Write(receive, "DEMO_D001_CLOSINGSTOCK.txt", Line("P1", "Soap", "4", "2.5"));
                Write(receive, "DEMO_D002_SALE.txt", Sale(2));
                Write(receive, "DEMO_D002_CLOSINGSTOCK.txt", Line("P1", "Soap", "4", "2.5") + Line("P2", "Oil", "1", "0.5"));
                Write(receive, "DEMO_D009_CLOSINGSTOCK.txt", Line("P1", "Soap", "4", "2.5"));

                Assert.Equal(0, fi.Run());

                // The backup folder is CLOSINGFILEPATH/BACKUP/<today as ddMMMyyyy>.
                string backup = Path.Combine(fi.Setting("CLOSINGFILEPATH"), "BACKUP", DateTime.Today.ToString("ddMMMyyyy"));
                // D001's closing stock file is backed up with a 12-digit stamp. It is not recorded
                // and not moved to the inspected folder.
                Assert.Matches(@"^DEMO_D001_CLOSINGSTOCK_\d{12}\.txt$", fi.Files(backup).Single());
                Assert.Contains("MainForm_Load Dist D001(D001)", fi.Log);
                Assert.Equal(new[] { "1 IN True", "2 CL True", "2 IN True" }, Recorded(fi));
                Assert.Equal(new[] { "DEMO_D001_SALE.txt", "DEMO_D002_CLOSINGSTOCK.txt", "DEMO_D002_SALE.txt" }, fi.Files(fi.Setting("InspectedFilePath")));
                // The closing stock file of the unknown D009 goes to MovedClosingStockFiles and
                // not to MovedOtherFiles.
                Assert.Equal(new[] { "DEMO_D009_CLOSINGSTOCK.txt" }, fi.Files(fi.Setting("MovedClosingStockFiles")));
                Assert.Empty(fi.Files(fi.Setting("MovedOtherFiles")));
            }
        }

        [Fact]
        public void FileThatItsLayoutCannotReadIsInvalid()
        {
            using (Installation fi = Server("PRODUCT,SALE,CLOSINGSTOCK"))
            {
                // A PRODUCT width that is not a number, and a CLOSINGSTOCK layout of five columns
                // for a file of four.
                fi.SettingsXml.Tables["PRODUCT"].Rows[0]["WIDTH"] = "wide";
                // The added COL5 gives the CLOSINGSTOCK layout a fifth column.
                DataTable layout = fi.SettingsXml.Tables["CLOSINGSTOCK"];
                DataRow column = layout.NewRow();
                column["COLUMNNAME"] = "COL5";
                column["WIDTH"] = "12";
                column["DATATYPE"] = "TEXT";
                layout.Rows.Add(column);
                Distributor(fi, 1, "D001", "PRODUCT,SALE,CLOSINGSTOCK");
                string receive = fi.Setting("RECEIVEFOLDERPATH");
                Write(receive, "DEMO_D001_PRODUCT.txt", Line("P1", "Soap", "", ""));
                Write(receive, "DEMO_D001_SALE.txt", Sale(2));
                Write(receive, "DEMO_D001_CLOSINGSTOCK.txt", Line("P1", "Soap", "4", "2.5"));

                Assert.Equal(0, fi.Run());

                // Both files that their layout can't read are recorded as not approved, while the
                // sale file of the same set is approved.
                Assert.Equal(new[] { "1 CL False", "1 IN True", "1 PR False" }, Recorded(fi));
            }
        }

        [Fact]
        public void ClosingStockFormat2CarriesAStockDate()
        {
            using (Installation fi = Server("SALE,CLOSINGSTOCK"))
            {
                // FORMAT2 files have five columns with the stock date third, so the third layout
                // row becomes a DATE column.
                fi.Setting("ClosingStockFileFormat", "FORMAT2");
                DataTable layout = fi.SettingsXml.Tables["CLOSINGSTOCK"];
                layout.Rows[2]["DATATYPE"] = "DATE";
                Distributor(fi, 1, "D001", "SALE,CLOSINGSTOCK");
                Distributor(fi, 2, "D002", "SALE,CLOSINGSTOCK");
                string receive = fi.Setting("RECEIVEFOLDERPATH");
                string today = Day(DateTime.Today);
                Write(receive, "DEMO_D001_SALE.txt", Sale(2));
                Write(receive, "DEMO_D001_CLOSINGSTOCK.txt", Line("P1", "Soap", today, "4", "2.5") + Line("P2", "Oil", today, "1", "0.5"));
                Write(receive, "DEMO_D002_SALE.txt", Sale(2));
                // 1/1/2026 has single-digit day and month, so it does not match dd/MM/yyyy.
                Write(receive, "DEMO_D002_CLOSINGSTOCK.txt", Line("P1", "Soap", today, "4", "2.5") + Line("P2", "Oil", "1/1/2026", "1", "0.5"));

                Assert.Equal(0, fi.Run());

                Assert.Equal(new[] { "1 CL True", "1 IN True", "2 CL False", "2 IN True" }, Recorded(fi));
                // The message is matched with the two spaces before "at", as the program writes
                // it.
                Assert.Contains("Invalid Date 6, not in expected format dd/MM/yyyy in DEMO_D002_CLOSINGSTOCK.txt  at column=STOCKDATE : row= 2", fi.Log);
                Assert.StartsWith("DEMO_D002_CLOSINGSTOCK_", fi.Files(fi.Setting("RejectedFilePath")).Single());
            }
        }

        [Fact]
        public void CompanyPurchaseFilesOfThePrimaryFileAreSplitByDay()
        {
            using (Installation fi = Server("COMPANYPURCHASE"))
            {
                // CMP is the primary company purchase file. It is registered with id 0, naming
                // convention 3 and two files, and they arrive as DEMO_CMP_1 and DEMO_CMP_2.
                fi.Setting("CMP_PRIMARYFILE", "CMP");
                Distributor(fi, 1, "D001", "SALE");
                Distributor(fi, 0, "CMP", "COMPANYPURCHASE", naming: 3, files: 2);
                string receive = fi.Setting("RECEIVEFOLDERPATH");
                Write(receive, "DEMO_CMP_1.txt", Sale(3, 2));
                // Quantity 0 with free 0 gives the logged "Sale & Free is 0 at row= 1".
                Write(receive, "DEMO_CMP_2.txt", Sale(1).Replace("\"5\"", "\"0\""));

                Assert.Equal(0, fi.Run());

                Assert.Equal(new[] { "DEMO_CMP_1.txt", "DEMO_CMP_2.txt" }, fi.Files(fi.Folder("WholeFile")));
                // Verified gets files named CP_0_<yyyyMMdd> only for three and two days ago; the
                // zero-quantity day gets none. The first 13 characters are "CP_0_" plus the
                // 8-digit date.
                Assert.Equal(new[] { 3, 2 }.Select(n => "CP_0_" + DateTime.Today.AddDays(-n).ToString("yyyyMMdd")), fi.Files(fi.Folder("Verified")).Select(f => f.Substring(0, 13)));
                Assert.Contains("CMP (CP): Sale & Free is 0 at row= 1", fi.Log);
                // Company purchase files leave no FileWiseHashCode rows.
                Assert.Empty(Recorded(fi));
            }
        }

        [Fact]
        public void MonthSplitWritesEachMonthsRows()
        {
            using (Installation fi = Server("BILL,SALE"))
            {
                int year = DateTime.Today.Year;
                // Differential import and a MONTH split, with a financial year starting in April
                // of the current year.
                fi.Setting("IsDifferentialImport", "True");
                fi.Xml("SPLITFILEPERIOD", "MONTH");
                fi.Xml("FINYEARMONTH", "01/Apr/" + year);
                Distributor(fi, 1, "D001", "SALE,BILL");
                Distributor(fi, 2, "D002", "SALE,BILL");
                string receive = fi.Setting("RECEIVEFOLDERPATH");
                foreach (string erpCode in new[] { "D001", "D002" })
                {
                    // V1 and V3 fall in December and V2 in November of the current year.
                    Write(receive, "DEMO_" + erpCode + "_SALE.txt", Line("V1", "01/12/" + year, "C1", "P1", "5", "0", "", "", "", "100")
                        + Line("V2", "05/11/" + year, "C1", "P1", "7", "0", "", "", "", "100") + Line("V3", "02/12/" + year, "C1", "P1", "9", "0", "", "", "", "100"));
                }
                Write(receive, "DEMO_D001_BILL.txt", Line("V1", "01/12/" + year, "C1", "10"));
                // D002's bill date 1/12/ does not match dd/MM/yyyy. The log shows "importFiles
                // BILL : D002", and both of D002's files end up in MovedOtherFiles.
                Write(receive, "DEMO_D002_BILL.txt", Line("V1", "1/12/" + year, "C1", "10"));

                Assert.Equal(0, fi.Run());

                string verified = fi.Folder("Verified");
                Func<string, string> month = prefix => File.ReadAllText(Directory.GetFiles(verified, prefix + "_*.txt").Single());
                // 24 files are twelve months times two types for D001. Each file is named by its
                // month-end date as dd-MM-yyyy.
                Assert.Equal(24, fi.Files(verified, "DEMO_D001_*").Length);
                // The December file holds V1 and V3 in input order. The first two characters of
                // each line are the voucher.
                Assert.Equal(new[] { "V1", "V3" }, month("DEMO_D001_SALE_31-12-" + year).Split('\n').Where(l => l.Trim() != "").Select(l => l.Substring(0, 2)));
                // Lines in a month file are fixed-width, with the voucher padded before the date.
                Assert.StartsWith("V2                  05/11/" + year, month("DEMO_D001_SALE_30-11-" + year));
                // A month without rows still gets a file, and it is empty.
                Assert.Equal("", month("DEMO_D001_BILL_30-11-" + year));
                // WholeFile keeps only D001's originals.
                Assert.Equal(new[] { "DEMO_D001_BILL.txt", "DEMO_D001_SALE.txt" }, fi.Files(fi.Folder("WholeFile")));
                Assert.Contains("importFiles BILL : D002 ", fi.Log);
                Assert.Equal(new[] { "DEMO_D002_BILL.txt", "DEMO_D002_SALE.txt" }, fi.Files(fi.Setting("MovedOtherFiles")));
            }
        }

        [Fact]
        public void TemplatesInactiveDistributorsAndOtherFilesAreMovedAside()
        {
            using (Installation fi = Server("SALE"))
            {
                string mails = fi.StartMailServer();
                fi.Xml("SENDMAILFLAG", "YES");
                // Template importing is on, so files named TEMPLATE are moved out before the set
                // checks. schema.ini and the unnamed notes.txt test how stray files are handled.
                fi.Setting("IsTemplateImporting", "True");
                Distributor(fi, 1, "D001", "SALE");
                Distributor(fi, 2, "D002", "SALE", active: false);
                string receive = fi.Setting("RECEIVEFOLDERPATH");
                Write(receive, "DEMO_D001_SALE.txt", Sale(2));
                Write(receive, "DEMO_D002_SALE.txt", Sale(2));
                Write(receive, "DEMO_D001_TEMPLATE1.txt", "x");
                Write(receive, "DEMO_D002_TEMPLATE2.txt", "x");
                Write(receive, "notes.txt", "x");
                Write(receive, "schema.ini", "x");

                Assert.Equal(0, fi.Run());

                // Both templates move, even the inactive D002's.
                Assert.Equal(new[] { "DEMO_D001_TEMPLATE1.txt", "DEMO_D002_TEMPLATE2.txt" }, fi.Files(fi.Setting("TemplateImportPath")));
                // The sale file of inactive D002 goes to InactiveDistributorPath and is not
                // inspected.
                Assert.Equal(new[] { "DEMO_D002_SALE.txt" }, fi.Files(fi.Setting("InactiveDistributorPath")));
                Assert.Equal(new[] { "DEMO_D001_SALE.txt" }, fi.Files(fi.Setting("InspectedFilePath")));
                // Only notes.txt counts as another file. schema.ini is not listed here, yet the
                // receive folder ends empty.
                Assert.Equal(new[] { "notes.txt" }, fi.Files(fi.Setting("MovedOtherFiles")));
                string mail = File.ReadAllText(Assert.Single(Directory.GetFiles(mails, "*.eml")));
                // The mail lists moved files with <br/> between them.
                Assert.Contains("Following File Moved to MovedOtherFiles folder <br/> notes.txt <br/>", mail);
                Assert.Empty(fi.Files(receive));
            }
        }

        [Fact]
        public void RejectedEntriesProcedureRunsAfterThePass()
        {
            using (Installation fi = Server("SALE"))
            {
                fi.Setting("CALLREJECTEDFILEMAILPROC", "TRUE");
                Distributor(fi, 1, "D001", "SALE");
                Distributor(fi, 2, "D002", "SALE");
                // An older, unapproved row for D001's sale file with hash "old" exists before the
                // pass.
                fi.Sql("insert into FileWiseHashCode (FileName, HashCode, DistributorId, LastImportDate, FileType, Approved, Rejected) values ('DEMO_D001_SALE.txt', 'old', '000000000000001', '2020-01-02', 'IN', 0, 0)");
                string receive = fi.Setting("RECEIVEFOLDERPATH");
                Write(receive, "DEMO_D001_SALE.txt", Sale(2));
                Write(receive, "DEMO_D002_SALE.txt", Sale(2));

                Assert.Equal(0, fi.Run());

                DataTable rejected = fi.Query("select DistributorId, HashCode from FileWiseHashCode where Rejected = 1");
                // The procedure marks only that older row as rejected. The new rows for the same
                // file and for D002 stay unrejected.
                Assert.Equal("000000000000001 old", string.Join(" ", rejected.Rows.Cast<DataRow>().Single().ItemArray));
                Assert.Contains("End Calling proc for Rejected Mail", fi.Log);
            }
        }
    }
}
