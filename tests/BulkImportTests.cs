/*
 * Runs the FIT bulk import against a scratch Installation and checks where each file ends up and
 * what the pass writes to the staging, import, exception, activity-log and HelpDesk tables. Each
 * test first calls Bulk to write the settings, distributors and HelpDesk row, drops files into the
 * receive folder it returns, and then runs one pass with fi.Run. Results are read back through
 * Rows, which turns each row into one "|"-joined string, so a whole row is compared at once. The
 * order is fixed: the setup must exist before Run, and the assertions only read state after it.
 */
using System;
using System.Data;
using System.IO;
using System.Linq;
using Xunit;
using static FileInspection.Tests.Installation;

namespace FileInspection.Tests
{
    /// <summary>The FIT bulk import: receive files staged into the database.</summary>
    public class BulkImportTests
    {
        /// <summary>
        /// A SERVER pass with FITBulkImport on, the folders of its settings made, distributors D001
        /// and D002 active and the tool's HelpDesk row; the receive folder.
        /// </summary>
        static string Bulk(Installation fi, string executeProcedures)
        {
            fi.AllSettings();
            fi.Setting("FITBulkImport", "TRUE");
            // executeProcedures is the text "True" or "False"; the END row of
            // IMP_ProjectActivityLog echoes it in its Remark, as the tests assert.
            fi.Setting("ExecuteProcedureForFITBulkImport", executeProcedures);
            fi.Setting("IsCreateZipForMailData", "True");
            // Only .txt files are treated as distributor files; the first test shows an .xls file
            // going to the exception folder and to IMP_ExceptionFilesDetails instead.
            fi.Setting("FileExtensionApplicableForIFIBulkImport", "txt");
            foreach (string key in new[] { "ReadyFilesForInspectionPath", "InspectedFilesPath", "ExceptionFilesPath",
                "Selsalix80FileBackupPath", "Selsalix80HistoricalFileBackupPath" })
            {
                // Each of these settings points at a fresh folder from fi.Folder, used as is, with
                // no trailing separator.
                fi.Setting(key, fi.Folder(key));
            }
            // These three are joined to names without a separator.
            foreach (string key in new[] { "DateWiseInspectedFileBackupPath", "RejectedOldImportPath", "WholeFileBackupPath" })
            {
                fi.Setting(key, fi.Folder(key) + "/");
            }
            fi.Sql("insert into FileTypeMaster (Id, ControlId) values (1, 'CSV'), (2, 'TXT')");
            foreach (string code in new[] { "D001", "D002" })
            {
                // The distributor id is the ERP code without its first letter, zero-padded to 15
                // characters: "D001" gives "001" and then "000000000000001".
                string id = code.Substring(1).PadLeft(15, '0');
                fi.Sql("insert into PDistributor (DistributorId, Distributor, ERPCode, IsActive) values (@p0, @p1, @p2, 1)", id, "Dist " + code, code);
                // FileType 1 and FileExtension 2 refer to the CSV and TXT rows of FileTypeMaster
                // inserted above; each distributor expects one file, with dates read as
                // dd/MM/yyyy.
                fi.Sql("insert into DistributorFileTypeSettings (DistributorId, FileType, FileExtension, NoOfFiles, DateFormat) values (@p0, 1, 2, 1, 'dd/MM/yyyy')", id);
            }
            // Running_Status starts at 0; the first test expects it to read False after a pass,
            // with both LastRun times filled.
            fi.Sql("insert into HelpDesk_ProjectInformation (Info_Key, Running_Status) values ('SelsalixFileInspectionTool', 0)");
            // The receive folder is not made here; it is read back from the value AllSettings
            // wrote.
            return fi.Setting("RECEIVEFOLDERPATH");
        }

        static string[] Rows(Installation fi, string sql)
        {
            // string.Join calls ToString on each value, and DBNull gives an empty string, so null
            // columns show as empty fields, like the trailing "|" of the staging rows.
            return fi.Query(sql).Rows.Cast<DataRow>().Select(r => string.Join("|", r.ItemArray)).ToArray();
        }

        static string DateWiseFolder(Installation fi)
        {
            DateTime now = DateTime.Now;
            // The date-wise backup path for today has three levels: a yyyy folder, an MMM
            // month-name folder and a ddMMMyyyy folder.
            return Path.Combine(fi.Folder("DateWiseInspectedFileBackupPath"), now.ToString("yyyy"), now.ToString("MMM"), now.ToString("ddMMMyyyy"));
        }

        [Fact]
        public void ReceiveFilesAreStagedRecordedAndMoved()
        {
            using (Installation fi = new Installation())
            {
                string receive = Bulk(fi, "False");
                // The first line declares a date range; the SALES import row records
                // IsApplicableDateRange True with its two dates, and the range line itself is not
                // staged.
                File.WriteAllText(Path.Combine(receive, "DEMO_D001_SALES.txt"), "DATERANGE,\"01/04/2026\",\"02/04/2026\"\r\n"
                    + Line("V1", "01/04/2026", "C1", "P1", "5") + Line("V2", "02/04/2026", "C2", "P1", "3"));
                // RETAILER has no range line, so its import row has IsApplicableDateRange False
                // and empty dates; empty fields are staged as empty columns.
                File.WriteAllText(Path.Combine(receive, "DEMO_D002_RETAILER.txt"), Line("C1", "Shop", "Town", "") + Line("C2", "Cafe", "", "x"));
                // The .xls extension is not in FileExtensionApplicableForIFIBulkImport, so the
                // file is recorded as an exception with its extension upper-cased and moved with a
                // suffix added after its name.
                File.WriteAllText(Path.Combine(receive, "DEMO_D001_NOTES.xls"), "notes");
                // A subfolder of the receive folder is left where it is; only files are processed.
                Directory.CreateDirectory(Path.Combine(receive, "archive"));

                Assert.Equal(0, fi.Run());

                // SessionId 1, ClientAlias, ERP code and file type come from the file name split
                // on "_"; Column1 to Column5 hold the line's fields, and Column6 is empty because
                // every line has five fields.
                Assert.Equal(new[]
                {
                    "1|DEMO|D001|SALES|V1|01/04/2026|C1|P1|5|", "1|DEMO|D001|SALES|V2|02/04/2026|C2|P1|3|",
                    "1|DEMO|D002|RETAILER|C1|Shop|Town|||", "1|DEMO|D002|RETAILER|C2|Cafe||x||",
                }, Rows(fi, "select SessionId, ClientAlias, DistributorErpCode, FileName, Column1, Column2, Column3, Column4, Column5, Column6 from IMP_StagingData order by DistributorErpCode, Column1"));
                // TextFileRecordCount counts data lines only, 2 in each file; FileColumnCount is 5
                // for SALES and 4 for RETAILER, matching the fields written.
                Assert.Equal(new[]
                {
                    "DEMO|D001|SALES|.txt|True|01/04/2026|02/04/2026|2|1||5",
                    "DEMO|D002|RETAILER|.txt|False|||2|1||4",
                }, Rows(fi, "select ClientAlias, DistributorErpCode, FileName, FileExtension, IsApplicableDateRange, DateRangeMinDate, DateRangeMaxDate, TextFileRecordCount, SessionId, IsAnyException, FileColumnCount from IMP_DistributorFilesForImport order by DistributorErpCode"));
                Assert.Equal(new[] { "DEMO|D001|DEMO_D001_NOTES|.XLS" }, Rows(fi, "select ClientAlias, DistributorERPCode, FileName, FileExtension from IMP_ExceptionFilesDetails"));
                // One pass writes a START row and an END row under the same session.
                Assert.Equal(new[] { "1|1|START|", "1|2|END|ExecuteProcedureForFITBulkImport=False" },
                    Rows(fi, "select SessionId, SrNo, Status, Remark from IMP_ProjectActivityLog order by SrNo"));

                // Every file leaves the receive folder; only the subfolder remains.
                Assert.Equal(new[] { "archive" }, Directory.GetFileSystemEntries(receive).Select(Path.GetFileName));
                string[] staged = { "DEMO_D001_SALES.txt", "DEMO_D002_RETAILER.txt" };
                Assert.Equal(staged, fi.Files(fi.Folder("ReadyFilesForInspectionPath")));
                // Staged files end up both in the ready folder and in today's date-wise folder,
                // under their own names.
                Assert.Equal(staged, fi.Files(DateWiseFolder(fi)));
                Assert.Single(fi.Files(fi.Folder("ExceptionFilesPath"), "DEMO_D001_NOTES_*.XLS"));
                // With IsCreateZipForMailData on, one zip per distributor ERP code is written to
                // the MailUploadedData folder.
                Assert.Equal(new[] { "D001.zip", "D002.zip" }, fi.Files(fi.Setting("MailUploadedData")));
                Assert.Equal(new[] { "False|1|1" }, Rows(fi, "select Running_Status, case when LastRun_StartDateTime is null then 0 else 1 end, case when LastRun_EndDateTime is null then 0 else 1 end from HelpDesk_ProjectInformation"));
                Assert.Contains("FIT Tool run for FITBulkImport - ***Start***", fi.Log);
                Assert.Contains("FIT Tool run for FITBulkImport - ***End***", fi.Log);

                // A second pass while an import is running stages nothing and leaves the file.
                fi.Setting("IMPORTINGPROCESS", "1");
                // Because IMPORTINGPROCESS is 1, this pass stops early: staging still holds only
                // the first pass's four rows, and the new file stays in the receive folder.
                File.WriteAllText(Path.Combine(receive, "DEMO_D002_SALES.txt"), Line("V9", "03/04/2026", "C1", "P1", "1"));

                fi.Run();

                Assert.Contains("Stopped as Importing Running", fi.Log);
                Assert.Equal(4, fi.Query("select Id from IMP_StagingData").Rows.Count);
                Assert.Equal(new[] { "DEMO_D002_SALES.txt" }, fi.Files(receive));
            }
        }

        [Fact]
        public void ProceduresRunAndFilesMoveOnByTheirImportState()
        {
            using (Installation fi = new Installation())
            {
                // "True" makes the pass run its procedures, which move files on according to their
                // rows in IMP_IFI_BulkImportingLogCompleted.
                string receive = Bulk(fi, "True");
                string ready = fi.Folder("ReadyFilesForInspectionPath"), backup80 = fi.Folder("Selsalix80FileBackupPath");
                // Left in the ready folder by an earlier run: D009 accepted, D008 rejected. The
                // accepted files go to the inspected folder, and on to the whole-file backup once
                // the procedures mark them imported.
                File.WriteAllText(Path.Combine(ready, "DEMO_D009_SALES.txt"), "old");
                File.WriteAllText(Path.Combine(ready, "DEMO_D008_SALES.txt"), "old");
                // Both session-7 rows are not yet imported and not yet moved; only IsValid
                // differs.
                fi.Sql("insert into IMP_IFI_BulkImportingLogCompleted (SessionId, ClientAlias, ERPCode, FileName, IsValid, IsImportCompleted, IsFilesMovedInWholeFileBackup)"
                    + " values (7, 'DEMO', 'D009', 'SALES', 1, 0, 0), (7, 'DEMO', 'D008', 'SALES', 0, 0, 0)");
                // D001 is a distributor set up by Bulk but D003 is not; after the pass D003 is
                // logged invalid and its file is rejected, while D001 is valid and moved to the
                // whole-file backup.
                File.WriteAllText(Path.Combine(receive, "DEMO_D001_SALES.txt"), Line("V1", "01/04/2026", "C1", "P1", "5"));
                File.WriteAllText(Path.Combine(receive, "DEMO_D003_SALES.txt"), Line("V1", "01/04/2026", "C1", "P1", "5"));
                // One backup file has a name carrying client, ERP code and a 14-digit stamp; the
                // other has a plain name.
                File.WriteAllText(Path.Combine(backup80, "DEMO_D001_20241127093000.txt"), "data");
                File.WriteAllText(Path.Combine(backup80, "upload.txt"), "data");

                Assert.Equal(0, fi.Run());

                Assert.Empty(fi.Files(ready));
                Assert.Empty(fi.Files(fi.Folder("InspectedFilesPath")));
                // The rejected folder receives the files of invalid rows, from this pass and from
                // the earlier session alike.
                Assert.Equal(new[] { "DEMO_D003_SALES.txt", "DEMO_D008_SALES.txt" }, fi.Files(fi.Folder("RejectedOldImportPath")));
                Assert.Equal(new[] { "DEMO_D001_SALES.txt", "DEMO_D009_SALES.txt" }, fi.Files(fi.Folder("WholeFileBackupPath")));
                // Every log row, valid or not, ends with IsFilesMovedInWholeFileBackup True.
                Assert.Equal(new[] { "D001|True|True", "D003|False|True", "D008|False|True", "D009|True|True" },
                    Rows(fi, "select ERPCode, IsValid, IsFilesMovedInWholeFileBackup from IMP_IFI_BulkImportingLogCompleted order by ERPCode"));

                // Both backup files move to the historical folder with a suffix; the stamped name
                // keeps its stamp before the suffix, and the plain name gets today's yyyyMMdd.
                Assert.Empty(fi.Files(backup80));
                string history = fi.Folder("Selsalix80HistoricalFileBackupPath");
                Assert.Single(fi.Files(history, "DEMO_D001_20241127093000_*.txt"));
                Assert.Single(fi.Files(history, "upload_" + DateTime.Now.ToString("yyyyMMdd") + "*.txt"));
                // Client and ERP code are parsed only from the stamped name, so the plain name
                // leaves them empty; FileSize is the byte count followed by "B", so "data" gives
                // 4B.
                Assert.Equal(new[] { "DEMO_D001_20241127093000|DEMO|D001|4B", "upload|||4B" },
                    Rows(fi, "select FileName, ClientAlias, ErpCode, FileSize from IMP_DistributorDataUploadHistory order by FileName"));
                // The 14-digit stamp in the name is read as yyyyMMddHHmmss into
                // FileGeneratedDateTime.
                Assert.Equal(new DateTime(2024, 11, 27, 9, 30, 0), fi.Query("select FileGeneratedDateTime from IMP_DistributorDataUploadHistory where ErpCode = 'D001'").Rows[0][0]);
                // Only a START and an END row exist, but with procedures on the END row is
                // numbered 10 instead of 2.
                Assert.Equal(new[] { "1|START|", "10|END|ExecuteProcedureForFITBulkImport=True" },
                    Rows(fi, "select SrNo, Status, Remark from IMP_ProjectActivityLog order by SrNo"));
            }
        }

        [Fact]
        public void FilesOfAPendingDistributorOrWithTooManyColumnsAreNotStaged()
        {
            using (Installation fi = new Installation())
            {
                string receive = Bulk(fi, "False");
                // D001's files of an earlier session are still waiting for their import.
                fi.Sql("insert into IMP_DistributorFilesForImport (ClientAlias, DistributorErpCode, FileName, SessionId) values ('DEMO', 'D001', 'SALES', 3)");
                // This session-3 staging row is the only staging row left after the pass.
                fi.Sql("insert into IMP_StagingData (SessionId, ClientAlias) values (3, 'DEMO')");
                // D001's new SALES file is not staged and stays in the receive folder, because
                // D001's import row from session 3 is still pending.
                File.WriteAllText(Path.Combine(receive, "DEMO_D001_SALES.txt"), Line("V1", "01/04/2026", "C1", "P1", "5"));
                // A range line without its end date.
                File.WriteAllText(Path.Combine(receive, "DEMO_D002_SALES.txt"), "DATERANGE,\"01/04/2026\"\r\n" + Line("V1", "01/04/2026", "C1", "P1", "5")
                    + Line(Enumerable.Range(1, 21).Select(n => "F" + n).ToArray()));
                // readme has no client_code_type name, so it is recorded as an exception with
                // empty client and ERP code.
                File.WriteAllText(Path.Combine(receive, "readme.txt"), "notes");

                Assert.Equal(0, fi.Run());

                Assert.Equal(new[] { "DEMO_D001_SALES.txt" }, fi.Files(receive));
                Assert.Equal(1, fi.Query("select Id from IMP_StagingData").Rows.Count);
                // D002's import row is written even though none of its lines are staged.
                DataRow failed = fi.Query("select TextFileRecordCount, SessionId, IsAnyException, FileColumnCount, IsApplicableDateRange, DateRangeMinDate, DateRangeMaxDate from IMP_DistributorFilesForImport where DistributorErpCode = 'D002'").Rows[0];
                // The failed file gets session 4, one more than the pending session 3;
                // FileColumnCount is 21, taken from the long line, and because the range line
                // lacks its end date the whole line lands in DateRangeMinDate and DateRangeMaxDate
                // stays empty.
                Assert.Equal("1|4|21|True|DATERANGE,\"01/04/2026\"|", failed[0] + "|" + failed[1] + "|" + failed[3] + "|" + failed[4] + "|" + failed[5] + "|" + failed[6]);
                // IsAnyException holds text here; the test only checks that it is set.
                Assert.NotEmpty(failed[2].ToString());
                // This file's suffix comes after its full name, .txt included, while readme's
                // suffix comes before an upper-cased extension.
                Assert.Single(fi.Files(fi.Folder("ExceptionFilesPath"), "DEMO_D002_SALES.txt_*"));
                Assert.Equal(new[] { "||readme|.TXT" }, Rows(fi, "select ClientAlias, DistributorERPCode, FileName, FileExtension from IMP_ExceptionFilesDetails"));
                Assert.Single(fi.Files(fi.Folder("ExceptionFilesPath"), "readme_*.TXT"));
                Assert.Empty(fi.Files(fi.Folder("ReadyFilesForInspectionPath")));
            }
        }

        [Fact]
        public void ReceiveFolderWithoutDistributorFilesLogsZeroFiles()
        {
            using (Installation fi = new Installation())
            {
                string receive = Bulk(fi, "False");
                // The only file present is not named as a distributor file.
                File.WriteAllText(Path.Combine(receive, "readme.txt"), "notes");

                Assert.Equal(0, fi.Run());

                // With no distributor file found, the pass logs a zero count in both rows and
                // stops before handling other files, so readme stays in the receive folder, unlike
                // in the test above.
                Assert.Equal(new[] { "1|1|START|The IFI found 0 file count in the receive folder", "1|2|END|The IFI found 0 file count in the receive folder" },
                    Rows(fi, "select SessionId, SrNo, Status, Remark from IMP_ProjectActivityLog order by SrNo"));
                Assert.Equal(new[] { "readme.txt" }, fi.Files(receive));
                Assert.Contains("No files in RECEIVE Folder", fi.Log);
            }
        }

        [Fact]
        public void MissingBulkFolderSettingStopsThePassAndClearsTheStatus()
        {
            using (Installation fi = new Installation())
            {
                string receive = Bulk(fi, "False");
                // Removing one folder setting after Bulk makes the pass stop before it writes any
                // activity row, yet Run still returns 0.
                fi.Sql("delete from SETTINGS where ID = 'ExceptionFilesPath'");
                File.WriteAllText(Path.Combine(receive, "DEMO_D001_SALES.txt"), Line("V1", "01/04/2026", "C1", "P1", "5"));

                Assert.Equal(0, fi.Run());

                Assert.Contains("Settings does not Exist for key - ExceptionFilesPath", fi.Log);
                Assert.Equal(new[] { "DEMO_D001_SALES.txt" }, fi.Files(receive));
                // Even on this early stop, Running_Status goes back to False and the end time is
                // set.
                Assert.Equal(new[] { "False|1" }, Rows(fi, "select Running_Status, case when LastRun_EndDateTime is null then 0 else 1 end from HelpDesk_ProjectInformation"));
                Assert.Empty(Rows(fi, "select SrNo from IMP_ProjectActivityLog"));
            }
        }
    }
}
