/*
 * Checks three paths: CLIENT mode, the first-time split of a distributor's year from the database,
 * and the day-wise transaction check. The helpers Client, FirstSplit and Daywise prepare settings
 * on an Installation; the test then writes files and calls Run. Line and Sale build the quoted,
 * comma-separated rows used in distributor files. Split output is named
 * type_distributorId_yyyyMMdd_hash, and the tests rebuild the hash with Installation.Md5 over the
 * day's lines, which the split writes with dates in dd/MMM/yyyy form.
 */
using System;
using System.Data;
using System.IO;
using System.Linq;
using FileInspectionLibrary;
using Xunit;

namespace FileInspection.Tests
{
    /// <summary>
    /// CLIENT mode, the first-time split from the database and the day-wise transaction check.
    /// </summary>
    public class ClientAndSplitTests
    {
        /// <summary>
        /// The 15-character distributor id; its numeric value 7 appears in the split file names.
        /// </summary>
        const string Dist = "000000000000007";
        /// <summary>
        /// The hash part expected in the names of day files that have no rows.
        /// </summary>
        const string Empty = "d41d8cd98f00b204e9800998ecf8427e";

        static string Line(params string[] fields)
        {
            // Each field is wrapped in double quotes and joined with commas, with no line end
            // added; two fields a and b give "a","b".
            return "\"" + string.Join("\",\"", fields) + "\"";
        }

        static string Sale(string number, string date, string customer, string quantity)
        {
            // Ten fields: voucher, date, customer, item P1, quantity, free quantity 0, two empty
            // fields, 12 and 10.00, the same layout the split writes, so expected day lines
            // compare directly.
            return Line(number, date, customer, "P1", quantity, "0", "", "", "12", "10.00");
        }

        /// <summary>A CLIENT pass for distributor D001 (id 7) reading its files from the folder Dist.</summary>
        static string Client(Installation fi, string naming, string totalFiles)
        {
            fi.AllSettings();
            fi.Xml("IMPORTAT", "CLIENT");
            fi.Xml("DIST_ERPCODE", "D001");
            fi.Xml("DIST_ID", "7");
            fi.Xml("FILENAMING", naming);
            DataSet dist = new DataSet();
            dist.ReadXml(Path.Combine(fi.AppDir, "DistSettings.xml"));
            // The first DistSettings row is rewritten with the test's folders and file count; the
            // test writes it readable, and the pass stores it encrypted again.
            DataRow row = dist.Tables["DistSettings"].Rows[0];
            row["FOLDERPATH"] = fi.Folder("Dist");
            row["VERIFIEDFOLDERPATH"] = Path.Combine(fi.Dir, "DistVerified");
            row["TOTALFILES"] = totalFiles;
            dist.WriteXml(Path.Combine(fi.AppDir, "DistSettings.xml"));
            return fi.Folder("Dist");
        }

        [Fact]
        public void ClientPassSplitsTheDistributorsFileByDay()
        {
            using (Installation fi = new Installation())
            {
                // Naming "3" is used with a single file named client_ERP, and TOTALFILES "0".
                string dist = Client(fi, "3", "0");
                // The lines are out of day order; the split writes one file per day regardless.
                File.WriteAllText(Path.Combine(dist, "DEMO_D001.txt"), "DATERANGE,\"01/04/2026\",\"02/04/2026\"\r\n"
                    + Sale("V2", "02/04/2026", "C2", "3") + "\r\n" + Sale("V1", "01/04/2026", "C1", "5") + "\r\n");

                fi.Run();

                string verified = Path.Combine(fi.Dir, "DistVerified");
                // Expected lines have their dates in dd/MMM/yyyy; a file name hashes the line
                // without its line end, while the file content ends with Environment.NewLine.
                string day1 = Sale("V1", "01/Apr/2026", "C1", "5"), day2 = Sale("V2", "02/Apr/2026", "C2", "3");
                Assert.Equal(new[] { "CP_7_20260401_" + Installation.Md5(day1) + ".txt", "CP_7_20260402_" + Installation.Md5(day2) + ".txt" }, fi.Files(verified));
                Assert.Equal(day1 + Environment.NewLine, File.ReadAllText(Path.Combine(verified, fi.Files(verified)[0])));
                // The source file moves to the WholeFile folder and leaves Dist.
                Assert.Equal(new[] { "DEMO_D001.txt" }, fi.Files(fi.Folder("WholeFile")));
                Assert.False(File.Exists(Path.Combine(dist, "DEMO_D001.txt")));

                // DistSettings.xml is stored encrypted again, and decrypts to what the test wrote.
                string settings = Path.Combine(fi.AppDir, "DistSettings.xml");
                // Without FOLDERPATH visible, the file is no longer plain XML; SetDecryptSchedular
                // decrypts it in place so its content can be read.
                Assert.DoesNotContain("FOLDERPATH", File.ReadAllText(settings));
                new EncryptDecrypt().SetDecryptSchedular(settings);
                Assert.Contains("<FOLDERPATH>" + dist + "</FOLDERPATH>", File.ReadAllText(settings));
            }
        }

        [Fact]
        public void ClientPassImportsNothingFromAnIncompleteSetOrDifferentDateRanges()
        {
            using (Installation fi = new Installation())
            {
                // Naming "2" with TOTALFILES "2", and CHECKFILESEQUENCE names the two file types
                // expected in the set.
                string dist = Client(fi, "2", "2");
                fi.Xml("CHECKFILESEQUENCE", "SALE,PURCHASE");
                File.WriteAllText(Path.Combine(dist, "DEMO_D001_SALE.txt"), "DATERANGE,\"01/04/2026\",\"02/04/2026\"\r\n" + Sale("V1", "01/04/2026", "C1", "5") + "\r\n");

                fi.Run();

                // With only SALE present, the pass logs both the count mismatch and the missing
                // PURCHASE file, and leaves SALE in place.
                Assert.Contains("No. of Files does not match requirement of 2 files", fi.Log);
                Assert.Contains("DEMO_D001_PURCHASE.txt file not present", fi.Log);

                // PURCHASE's range ends a day later than SALE's, so the set is complete but
                // refused; both files stay, and nothing reaches WholeFile.
                File.WriteAllText(Path.Combine(dist, "DEMO_D001_PURCHASE.txt"), "DATERANGE,\"01/04/2026\",\"03/04/2026\"\r\n" + Sale("B1", "03/04/2026", "S1", "5") + "\r\n");
                fi.Run();

                Assert.Contains("DATERANGE does not match in all files", fi.Log);
                Assert.Equal(new[] { "DEMO_D001_PURCHASE.txt", "DEMO_D001_SALE.txt" }, fi.Files(dist));
                Assert.Empty(fi.Files(fi.Folder("WholeFile")));
            }
        }

        /// <summary>
        /// A first-time split over the year from 01/Apr/2025 for distributor D007 (id 7, files CSV
        /// and txt, item P1 and competition item Q1) with the given file sequence.
        /// </summary>
        static void FirstSplit(Installation fi, string fileSequence)
        {
            fi.AllSettings();
            // FIRSTSPLITIMP together with FINYEARMONTH makes Run split database rows over a whole
            // year from that day.
            fi.Setting("FIRSTSPLITIMP", "True");
            fi.Xml("FINYEARMONTH", "2025-04-01");
            // Settings.xml is written again from fi.SettingsXml after the FINYEARMONTH change.
            fi.SettingsXml.WriteXml(Path.Combine(fi.AppDir, "Settings.xml"));
            fi.Sql("insert into FileTypeMaster (Id, ControlId) values (1, 'CSV'), (2, 'txt')");
            Distributor(fi, Dist, "D007", 1, fileSequence);
            // Item 1 has BPC 12 and price 10; competition item 2 has BPC 6 and price 4.5, which
            // appears as 4.50 in its split line.
            fi.Sql("insert into PItem (ItemId, BPC, Volume, PriceToStockiest) values (1, 12, 1, 10)");
            fi.Sql("insert into PItemCompetition (ItemId, BPC, Volume, PriceToStockiest) values (2, 6, 1, 4.5)");
            // ItemLink maps codes P1 and Q1 of distributor Dist to items 1 and 2.
            fi.Sql("insert into ItemLink (DistributorId, Code, TargetId, Status, UnitFromVolume, QuantityInCase) values (@p0, 'P1', 1, 1, 0, 0), (@p0, 'Q1', 2, 1, 0, 0)", Dist);
        }

        static void Distributor(Installation fi, string id, string erpCode, int active, string fileSequence)
        {
            // The ERP code serves as both name and ERP code; active is 1 or 0, and an inactive
            // distributor's rows are left out of the split.
            fi.Sql("insert into PDistributor (DistributorId, Distributor, ERPCode, IsActive, UnitFromVolume, UPCFromTextFile) values (@p0, @p1, @p1, @p2, 0, 0)", id, erpCode, active);
            fi.Sql("insert into DistributorFileTypeSettings (DistributorId, FileType, FileExtension, FileSequence, NamingConvension, NoOfFiles, DateFormat) values (@p0, 1, 2, @p1, 2, 2, 'dd/MM/yyyy')", id, fileSequence);
        }

        static void Sold(Installation fi, string table, string item, string number, string date, string customer, decimal quantity)
        {
            // The table name is placed in the SQL text, so callers pass Sales, CompetitionSales or
            // OtherTransaction; item P1 maps to id 1 and any other item to 2.
            fi.Sql("insert into " + table + " (DistributorId, ItemId, VoucherNumber, VoucherDate, CustomerCode, ItemCode, SaleQuantity, FreeQuantity, txtBPC) values (@p0, @p1, @p2, @p3, @p4, @p5, @p6, 0, 12)",
                Dist, item == "P1" ? 1 : 2, number, date, customer, item, quantity);
        }

        [Fact]
        public void FirstSplitWritesADayFileForEveryDayOfTheYear()
        {
            using (Installation fi = new Installation())
            {
                FirstSplit(fi, "PRODUCT,SALE");
                // Two sales on the same day are inserted as V2 then V1; the day file lists V1
                // first.
                Sold(fi, "Sales", "P1", "V2", "2025-06-10", "C1", 5);
                Sold(fi, "Sales", "P1", "V1", "2025-06-10", "C2", 2);
                Sold(fi, "Sales", "P1", "V3", "2025-06-11", "C1", 4);
                Sold(fi, "CompetitionSales", "Q1", "V4", "2025-06-11", "C1", 1);
                // This sale falls one day after the last day file of the year, so it appears in no
                // day file.
                Sold(fi, "Sales", "P1", "V9", "2026-04-01", "C1", 7);
                string verified = fi.Folder("Verified"), receive = fi.Setting("RECEIVEFOLDERPATH");
                // An old day file with another hash; since the IN count is still 365 afterwards,
                // it does not survive the pass.
                File.WriteAllText(Path.Combine(verified, "IN_7_20250610_0123.TXT"), "old");
                // The whole-year file's content is not split; the day files come from the database
                // rows, and the file itself only moves to WholeFile.
                File.WriteAllText(Path.Combine(receive, "DEMO_D007_SALE.TXT"), "whole year");
                File.WriteAllText(Path.Combine(receive, "DEMO_D007_PRODUCT.TXT"), Line("P1", "Soap", "", "") + "\r\n");

                fi.Run();

                string[] days = fi.Files(verified, "IN_*");
                // There are 365 day files, one per day from the year's first day to the day before
                // the next year starts.
                Assert.Equal(365, days.Length);
                // Quantities come back with four decimals, and the rate field holds the linked
                // item's price.
                string[] june10 = { Line("V1", "10/Jun/2025", "C2", "P1", "2.0000", "0.0000", "", "", "12", "10.00"), Line("V2", "10/Jun/2025", "C1", "P1", "5.0000", "0.0000", "", "", "12", "10.00") };
                string[] june11 = { Line("V3", "11/Jun/2025", "C1", "P1", "4.0000", "0.0000", "", "", "12", "10.00"), Line("V4", "11/Jun/2025", "C1", "Q1", "1.0000", "0.0000", "", "", "12", "4.50") };
                Assert.Equal(june10, File.ReadAllLines(Path.Combine(verified, "IN_7_20250610_" + Installation.Md5(string.Concat(june10)) + ".TXT")));
                Assert.Equal(june11, File.ReadAllLines(Path.Combine(verified, "IN_7_20250611_" + Installation.Md5(string.Concat(june11)) + ".TXT")));
                // 363 is 365 minus the two days with sales; each of these files is empty and named
                // with Empty.
                Assert.Equal(363, days.Count(d => d.EndsWith("_" + Empty + ".TXT") && new FileInfo(Path.Combine(verified, d)).Length == 0));
                Assert.Equal("IN_7_20250401_" + Empty + ".TXT", days[0]);
                Assert.Equal("IN_7_20260331_" + Empty + ".TXT", days[364]);

                string product = Line("P1", "Soap", "", "");
                // The PRODUCT file is not split by day: it gives one PR file named with today's
                // date and the hash of its line.
                Assert.Equal(new[] { "PR_7_" + DateTime.Today.ToString("yyyyMMdd") + "_" + Installation.Md5(product) + ".TXT" }, fi.Files(verified, "PR_*"));
                Assert.Equal(new[] { "DEMO_D007_PRODUCT.TXT", "DEMO_D007_SALE.TXT" }, fi.Files(fi.Folder("WholeFile")));
            }
        }

        [Fact]
        public void FirstSplitWritesPurchasesAndAdjustmentsOfActiveDistributorsOnly()
        {
            using (Installation fi = new Installation())
            {
                // On a French machine, over a year from 15/Apr/2025.
                fi.Locale = "fr_FR.UTF-8";
                // Month names in the written lines stay Jul and Jun under the French locale, as
                // the expected lines show.
                FirstSplit(fi, "RETAILER,PURCHASE,ADJUSTMENT");
                // The start day is changed after FirstSplit and Settings.xml is rewritten, so the
                // year starts mid-month yet still yields 365 day files.
                fi.Xml("FINYEARMONTH", "2025-04-15");
                fi.SettingsXml.WriteXml(Path.Combine(fi.AppDir, "Settings.xml"));
                // Inactive D008 has its own purchase row, B2, which appears in no file.
                Distributor(fi, "000000000000008", "D008", 0, "PURCHASE");
                // A purchase also carries a bill number and bill date, which fill the two fields
                // left empty in sale lines.
                fi.Sql("insert into Purchases (DistributorId, ItemId, VoucherNumber, VoucherDate, SupplierCode, ItemCode, PurchaseQuantity, FreeQuantity, BillNumber, BillDate, txtBPC) values (@p0, 1, 'B1', '2025-07-01', 'S1', 'P1', 6, 0, 'BL1', '2025-06-30', 12), ('000000000000008', 1, 'B2', '2025-07-01', 'S1', 'P1', 6, 0, 'BL2', '2025-06-30', 12)", Dist);
                Sold(fi, "OtherTransaction", "P1", "V7", "2025-07-02", "C1", 3);
                string verified = fi.Folder("Verified"), receive = fi.Setting("RECEIVEFOLDERPATH");
                foreach (string type in new[] { "PURCHASE", "ADJUSTMENT" })
                {
                    File.WriteAllText(Path.Combine(receive, "DEMO_D007_" + type + ".TXT"), "whole year");
                }
                // The retailer line's second field, NAME, is empty.
                File.WriteAllText(Path.Combine(receive, "DEMO_D007_RETAILER.TXT"), Line("C1", "", "", "") + "\r\n");

                fi.Run();

                string purchase = Line("B1", "01/Jul/2025", "S1", "P1", "6.0000", "0.0000", "BL1", "30/Jun/2025", "12", "10.00");
                string adjustment = Line("V7", "02/Jul/2025", "C1", "P1", "3.0000", "0.0000", "", "", "12", "10.00");
                Assert.Equal(purchase + Environment.NewLine, File.ReadAllText(Path.Combine(verified, "DN_7_20250701_" + Installation.Md5(purchase) + ".TXT")));
                Assert.Equal(adjustment + Environment.NewLine, File.ReadAllText(Path.Combine(verified, "OT_7_20250702_" + Installation.Md5(adjustment) + ".TXT")));
                Assert.Equal(365, fi.Files(verified, "DN_7_*").Length);
                Assert.Equal(365, fi.Files(verified, "OT_7_*").Length);
                // 365 DN plus 365 OT files make all 730: no IN files are written and nothing for
                // D008.
                Assert.Equal(730, fi.Files(verified).Length);
                // The retailer file fails validation and stays; the transaction files are kept whole.
                Assert.Equal(new[] { "DEMO_D007_ADJUSTMENT.TXT", "DEMO_D007_PURCHASE.TXT" }, fi.Files(fi.Folder("WholeFile")));
                // The log names the file and the blank column.
                Assert.Contains("Required data in DEMO_D007_RETAILER.TXT is blank at column=NAME", fi.Log);
                Assert.True(File.Exists(Path.Combine(receive, "DEMO_D007_RETAILER.TXT")));
            }
        }

        /// <summary>A SERVER pass with the day-wise check on; its BACKUPTXTPATH folder.</summary>
        static string Daywise(Installation fi)
        {
            fi.AllSettings();
            // The day-wise check is switched on through AppSettings, with BACKUPTXTPATH pointing
            // at a new Backup folder.
            fi.AppSettings["DaywiseTransactionCheck"] = "YES";
            fi.Setting("BACKUPTXTPATH", fi.Folder("Backup"));
            return fi.Folder("Backup");
        }

        [Fact]
        public void DaywiseCheckDeletesADayWithoutItsFileAndLeavesAMatchedDay()
        {
            using (Installation fi = new Installation())
            {
                string backup = Daywise(fi), verified = fi.Folder("Verified");
                // Day file names need a 32-character hash part; different letters let each day
                // match or miss its record.
                File.WriteAllText(Path.Combine(verified, "IN_7_20250610_" + new string('a', 32) + ".txt"), "");
                File.WriteAllText(Path.Combine(verified, "IN_7_20250611_" + new string('b', 32) + ".txt"), "");
                File.WriteAllText(Path.Combine(backup, "IN_7_20250611_" + new string('b', 32) + ".txt"), "");
                // Files whose names are not day-file names are passed over in both folders.
                File.WriteAllText(Path.Combine(verified, "readme.txt"), "");
                File.WriteAllText(Path.Combine(backup, "IN_7_copy.txt"), "");
                // The first day's recorded hash matches no file in either folder; the second day's
                // hash matches the file in both folders.
                fi.Sql("insert into SPLITFILEINFO (Distributor, FileType, Date, HashCode) values (@p0, 'IN', '2025-06-10', @p1), (@p0, 'IN', '2025-06-11', @p2)", Dist, new string('c', 32), new string('b', 32));
                Sold(fi, "Sales", "P1", "V1", "2025-06-10", "C1", 5);
                Sold(fi, "CompetitionSales", "Q1", "V2", "2025-06-10", "C1", 1);
                Sold(fi, "Sales", "P1", "V3", "2025-06-11", "C1", 4);

                fi.Run();

                Assert.Contains("Case 3B", fi.Log);
                Assert.DoesNotContain("[Error]", fi.Log);
                // Case 3B removes the first day's SPLITFILEINFO record and its sales from both
                // Sales and CompetitionSales, leaving only V3.
                Assert.Equal("2025-06-11", Convert.ToDateTime(fi.Query("select Date from SPLITFILEINFO").Rows.Cast<DataRow>().Single()[0]).ToString("yyyy-MM-dd"));
                Assert.Equal(new object[] { "V3" }, fi.Query("select VoucherNumber from Sales union all select VoucherNumber from CompetitionSales").Rows.Cast<DataRow>().Select(r => r[0]));
                // The day files stay: three in Verified, readme included, and two in the backup
                // folder, IN_7_copy included.
                Assert.Equal(3, fi.Files(verified).Length);
                Assert.Equal(2, fi.Files(backup).Length);
            }
        }

        [Fact]
        public void DaywiseCheckCopiesAMissingBackupAndDeletesABackupWithoutData()
        {
            using (Installation fi = new Installation())
            {
                string backup = Daywise(fi), verified = fi.Folder("Verified");
                // This day file's hash matches its record, and DQCopyFileToBackupTxtPath 1 asks
                // for a copy to the backup folder.
                string copied = "IN_7_20250612_" + new string('d', 32) + ".txt";
                File.WriteAllText(Path.Combine(verified, copied), "rows");
                // The OT day has differently hashed files in the two folders and no SPLITFILEINFO
                // record.
                File.WriteAllText(Path.Combine(verified, "OT_7_20250613_" + new string('e', 32) + ".txt"), "");
                File.WriteAllText(Path.Combine(backup, "OT_7_20250613_" + new string('f', 32) + ".txt"), "");
                fi.Sql("insert into SPLITFILEINFO (Distributor, FileType, Date, HashCode, DQCopyFileToBackupTxtPath) values (@p0, 'IN', '2025-06-12', @p1, 1)", Dist, new string('d', 32));
                Sold(fi, "Sales", "P1", "V1", "2025-06-12", "C1", 5);

                fi.Run();

                Assert.Contains("Case 2B", fi.Log);
                Assert.Contains("Case 1E", fi.Log);
                // Only the copied file remains in the backup, carrying the verified file's
                // content; the OT backup file is deleted.
                Assert.Equal(new[] { copied }, fi.Files(backup));
                Assert.Equal("rows", File.ReadAllText(Path.Combine(backup, copied)));
                // The copy flag is cleared once the file has been copied.
                Assert.False(Convert.ToBoolean(fi.Query("select DQCopyFileToBackupTxtPath from SPLITFILEINFO").Rows[0][0]));
                Assert.Equal(2, fi.Files(verified).Length);
            }
        }
    }
}
