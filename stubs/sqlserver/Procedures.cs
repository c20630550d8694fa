// These are the stand-in's versions of the database's procedures. Each one works on the
// tables of db/schema.sql, as the stand-in keeps them in SQLite (dates as
// 'yyyy-MM-dd HH:mm:ss' text, bit as 0/1).
using System;
using System.Collections.Generic;
using System.Globalization;
using Microsoft.Data.Sqlite;

namespace SqlServerStandIn
{
    public static class Procedures
    {
        // Names of the procedures the stand-in knows (for sys.procedures / sys.objects / OBJECT_ID).
        public static readonly string[] Names =
        {
            "prUpdateFileImportApproval",
            "prInsertRejectedEntriesInFWHC",
            "PrIMP_GetDistributorsListForImport",
            "PrIMP_IFI1_TransferData_StagingToWorkingTable",
            "PrIMP_IFI2_PrepareDataForIFIBulkImport",
            "PrIMP_IFI3_IFIValidation",
            "PrIMP_IFI4_MoveValidatedData"
        };

        // Runs procedure `name` (case-insensitive, without [] or dbo.) with its positional argument values
        // (string, long, double, DateTime, bool or null). Does its work on db and returns the SQLite SELECT
        // (with its parameters set) whose rows are the procedure's result set, or null when it returns none.
        // Throws InvalidOperationException("Could not find stored procedure '<name>'.") for an unknown name.
        public static SqliteCommand Run(SqliteConnection db, string name, IList<object> args)
        {
            switch (name.ToLowerInvariant())
            {
                case "prupdatefileimportapproval":
                    UpdateFileImportApproval(db, Arg(args, 0), Arg(args, 1), Arg(args, 2), Arg(args, 3));
                    return null;
                case "prinsertrejectedentriesinfwhc":
                    InsertRejectedEntriesInFWHC(db);
                    return null;
                case "primp_getdistributorslistforimport":
                    return GetDistributorsListForImport(db, Arg(args, 0), Arg(args, 1));
                case "primp_ifi1_transferdata_stagingtoworkingtable":
                    Execute(db, TransferStagingToWorkingTable);
                    return null;
                case "primp_ifi2_preparedataforifibulkimport":
                    Execute(db, PrepareDataForIFIBulkImport);
                    return null;
                case "primp_ifi3_ifivalidation":
                    Execute(db, IFIValidation);
                    return null;
                case "primp_ifi4_movevalidateddata":
                    Execute(db, MoveValidatedData);
                    return null;
                default:
                    throw new InvalidOperationException("Could not find stored procedure '" + name + "'.");
            }
        }

        // The newest file (@HashCode) of a distributor, file type and file name keeps the approval:
        // its older entries that were approved but not imported lose it, and the new entry, when
        // approved, gets the approval time.
        private static void UpdateFileImportApproval(SqliteConnection db, string distributorId, string fileType, string hashCode, string fileName)
        {
            Execute(db, @"UPDATE FileWiseHashCode SET Approved = 0
                WHERE DistributorId = @DistributorId AND FileType = @FileType AND FileName = @FileName
                AND HashCode <> @HashCode AND Approved = 1 AND WinAppImportTime IS NULL;
                UPDATE FileWiseHashCode SET ApprovalDate = @Now
                WHERE DistributorId = @DistributorId AND FileType = @FileType AND FileName = @FileName
                AND HashCode = @HashCode AND Approved = 1 AND ApprovalDate IS NULL",
                "@DistributorId", distributorId, "@FileType", fileType, "@FileName", fileName,
                "@HashCode", hashCode, "@Now", Now());
        }

        // A file entry that was never approved, rejected or imported, and that a newer file of the
        // same distributor, type and name has replaced, gets a rejected entry (once).
        private static void InsertRejectedEntriesInFWHC(SqliteConnection db)
        {
            Execute(db, @"INSERT INTO FileWiseHashCode (FileName, HashCode, DistributorId, LastImportDate, FileType,
                    Approved, Rejected, IsAlreadyImported, Remark)
                SELECT DISTINCT o.FileName, o.HashCode, o.DistributorId, @Now, o.FileType, 0, 1, 0, 'Replaced by a newer file before import'
                FROM FileWiseHashCode o
                WHERE o.Approved = 0 AND o.Rejected = 0 AND o.WinAppImportTime IS NULL
                AND EXISTS (SELECT 1 FROM FileWiseHashCode n
                    WHERE n.DistributorId = o.DistributorId AND n.FileType = o.FileType AND n.FileName = o.FileName
                    AND n.HashCode <> o.HashCode AND n.LastImportDate > o.LastImportDate)
                AND NOT EXISTS (SELECT 1 FROM FileWiseHashCode r
                    WHERE r.DistributorId = o.DistributorId AND r.FileType = o.FileType AND r.FileName = o.FileName
                    AND r.HashCode = o.HashCode AND r.Rejected = 1)",
                "@Now", Now());
        }

        // '1' accepted, '2' rejected, '3' import completed: the distributors whose files are not
        // yet moved on. A non-empty second argument keeps only that client alias.
        private static SqliteCommand GetDistributorsListForImport(SqliteConnection db, string listType, string clientAlias)
        {
            string condition;
            switch ((listType ?? "").Trim())
            {
                case "1": condition = "IsValid = 1"; break;
                case "2": condition = "IsValid = 0"; break;
                case "3": condition = "IsValid = 1 AND IsImportCompleted = 1"; break;
                default: condition = "0 = 1"; break;
            }
            SqliteCommand cmd = db.CreateCommand();
            cmd.CommandText = "SELECT DISTINCT ClientAlias, ERPCode FROM IMP_IFI_BulkImportingLogCompleted WHERE "
                + condition + " AND IsFilesMovedInWholeFileBackup = 0"
                + " AND (@ClientAlias = '' OR ClientAlias = @ClientAlias) ORDER BY ClientAlias, ERPCode";
            cmd.Parameters.AddWithValue("@ClientAlias", clientAlias ?? "");
            return cmd;
        }

        // Each staged file that has no exception and is not yet in the import log gets its log row.
        private const string TransferStagingToWorkingTable = @"INSERT INTO IMP_IFI_BulkImportingLogCompleted
                (SessionId, ClientAlias, ERPCode, FileName, IsImportCompleted, IsFilesMovedInWholeFileBackup)
            SELECT f.SessionId, f.ClientAlias, f.DistributorErpCode, f.FileName, 0, 0
            FROM IMP_DistributorFilesForImport f
            WHERE f.IsAnyException IS NULL
            AND NOT EXISTS (SELECT 1 FROM IMP_IFI_BulkImportingLogCompleted l
                WHERE l.SessionId = f.SessionId AND l.ClientAlias = f.ClientAlias
                AND l.ERPCode = f.DistributorErpCode AND l.FileName = f.FileName)";

        // Counts the staged rows of each new log row that carry data (a first column that is not empty).
        private const string PrepareDataForIFIBulkImport = @"UPDATE IMP_IFI_BulkImportingLogCompleted
            SET RecordCount = (SELECT COUNT(*) FROM IMP_StagingData s
                WHERE s.SessionId = IMP_IFI_BulkImportingLogCompleted.SessionId
                AND s.ClientAlias = IMP_IFI_BulkImportingLogCompleted.ClientAlias
                AND s.DistributorErpCode = IMP_IFI_BulkImportingLogCompleted.ERPCode
                AND s.FileName = IMP_IFI_BulkImportingLogCompleted.FileName
                AND s.Column1 IS NOT NULL AND s.Column1 <> '')
            WHERE RecordCount IS NULL";

        // A file is valid when its distributor is an active one (or the primary file's code) and it
        // has data rows.
        private const string IFIValidation = @"UPDATE IMP_IFI_BulkImportingLogCompleted
            SET Remark = CASE
                    WHEN NOT EXISTS (SELECT 1 FROM PDistributor p
                        WHERE p.ERPCode = IMP_IFI_BulkImportingLogCompleted.ERPCode AND p.IsActive = 1)
                    AND NOT EXISTS (SELECT 1 FROM SETTINGS
                        WHERE ID = 'CMP_PRIMARYFILE' AND NAME = IMP_IFI_BulkImportingLogCompleted.ERPCode)
                    THEN 'Unknown or inactive distributor'
                    WHEN IFNULL(RecordCount, 0) = 0 THEN 'No data rows'
                    ELSE NULL END
            WHERE IsValid IS NULL;
            UPDATE IMP_IFI_BulkImportingLogCompleted SET IsValid = CASE WHEN Remark IS NULL THEN 1 ELSE 0 END
            WHERE IsValid IS NULL";

        // Valid files are marked as imported.
        private const string MoveValidatedData = @"UPDATE IMP_IFI_BulkImportingLogCompleted SET IsImportCompleted = 1
            WHERE IsValid = 1 AND IsImportCompleted = 0";

        private static void Execute(SqliteConnection db, string sql, params object[] parameters)
        {
            using (SqliteCommand cmd = db.CreateCommand())
            {
                cmd.CommandText = sql;
                for (int i = 0; i < parameters.Length; i += 2)
                {
                    cmd.Parameters.AddWithValue((string)parameters[i], parameters[i + 1] ?? DBNull.Value);
                }
                cmd.ExecuteNonQuery();
            }
        }

        private static string Arg(IList<object> args, int index)
        {
            if (args == null || index >= args.Count || args[index] == null)
            {
                return null;
            }
            return Convert.ToString(args[index], CultureInfo.InvariantCulture);
        }

        private static string Now()
        {
            return DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss", CultureInfo.InvariantCulture);
        }
    }
}
