/*
 * Moves distributor files between folders according to import status lists from a SQL Server
 * stored procedure, and reconciles each day's transaction data in an ODBC database against the
 * files in a receive-final folder and a backup folder. MoveFilesFromReadyFilesForInspection reads
 * three status tables, moves the matching files, and batches one parameterised UPDATE per status
 * row. DaywiseTransactionCheck reads the backup folder path from SETTINGS. For each parseable file
 * it gathers flags from SPLITFILEINFO rows, backup file names and transaction row counts, then
 * runs the first matching case of an else-if chain. Each helper it calls returns a status string
 * that is empty on success, and that string goes to the matching LogOf method.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.Odbc;
using System.Data.SqlClient;
using System.Diagnostics;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Windows.Forms;

namespace FileInspection
{
    public partial class MainForm : Form
    {
        /// <summary>
        /// Moves file from Ready Files For Inspection to Inspection Files Path, Rejected Path or Whole File Backup Path,
        /// depending on the Inspection status of the Files in each.
        /// </summary>
        /// <param name="strReadyFilesForInspectionPath"></param>
        /// <param name="strInspectionFilesPath"></param>
        /// <param name="strRejectedPath"></param>
        /// <param name="strWholeFileBackupPath"></param>
        private void MoveFilesFromReadyFilesForInspection(string strReadyFilesForInspectionPath, string strInspectionFilesPath, string strRejectedPath, string strWholeFileBackupPath)
        {
            string strQuery = string.Empty;
            DataSet dsIFIFiles = new DataSet();
            string strFileName = string.Empty;

            try
            {
                // The procedure is called with a mode argument of '1', '2' or '3' and an empty
                // second argument, so the finished text reads Exec
                // PrIMP_GetDistributorsListForImport '1',''. The three results fill named tables
                // in fill order, and they are read back by index further down.
                strQuery = @"Exec PrIMP_GetDistributorsListForImport '1','" + "'";
                // SqlDataAdapter.Fill opens a closed connection itself and closes it again
                // afterwards, so this one connection serves all three fills without an explicit
                // Open.
                using (var sqlConn = new SqlConnection(sqlConString))
                {
                    SqlDataAdapter da = new SqlDataAdapter(strQuery, sqlConn);
                    // A CommandTimeout of 0 lets the procedure run with no time limit.
                    da.SelectCommand.CommandTimeout = 0;
                    da.Fill(dsIFIFiles, "IFIValidated");

                    strQuery = @"Exec PrIMP_GetDistributorsListForImport '2','" + "'";
                    da = new SqlDataAdapter(strQuery, sqlConn);
                    da.SelectCommand.CommandTimeout = 0;
                    da.Fill(dsIFIFiles, "IFIRejected");

                    strQuery = @"Exec PrIMP_GetDistributorsListForImport '3','" + "'";
                    da = new SqlDataAdapter(strQuery, sqlConn);
                    da.SelectCommand.CommandTimeout = 0;
                    da.Fill(dsIFIFiles, "ImportingCompleted");
                }

                // Tables are read by position, so index 0 is the mode '1' result (named
                // IFIValidated), index 1 is mode '2' and index 2 is mode '3'. Reordering the fills
                // above changes which rows drive each move.
                DataTable dtIFIAccepted = dsIFIFiles.Tables[0];
                DataTable dtIFIRejected = dsIFIFiles.Tables[1];
                DataTable dtWholeFileBackupStatus = dsIFIFiles.Tables[2];

                DirectoryInfo dir = new DirectoryInfo(strReadyFilesForInspectionPath);

                if (dtIFIAccepted.Rows.Count > 0)
                {
                    for (int i = 0; i < dtIFIAccepted.Rows.Count; i++)
                    {
                        // Each row yields a ClientAlias_ERPCode prefix. For alias ABC and code 101
                        // the search pattern is ABC_101_*.*, which matches ABC_101_x.txt but not
                        // ABC_1010_x.txt, because an underscore must follow the code.
                        strFileName = dtIFIAccepted.Rows[i]["ClientAlias"].ToString() + "_" + dtIFIAccepted.Rows[i]["ERPCode"].ToString();
                        // GetFileSystemInfos can also return subdirectories that match the
                        // pattern. The File.Exists check below is false for a directory, so only
                        // plain files are moved.
                        foreach (var fi in dir.GetFileSystemInfos(strFileName + "_*.*"))
                        {
                            if (File.Exists(strReadyFilesForInspectionPath + "/" + fi.Name))
                            {
                                // The move is done as delete-target, copy with overwrite, then
                                // delete-source. If the copy throws, the source file stays where
                                // it was and the outer catch ends the method.
                                if (File.Exists(strInspectionFilesPath + "/" + fi.Name))
                                {
                                    File.Delete(strInspectionFilesPath + "/" + fi.Name);
                                }
                                File.Copy(strReadyFilesForInspectionPath + "/" + fi.Name, strInspectionFilesPath + "/" + fi.Name, true);
                                File.Delete(strReadyFilesForInspectionPath + "/" + fi.Name);
                            }
                        }
                    }
                }

                if (dtIFIRejected.Rows.Count > 0)
                {
                    txtToDt.WriteToLogFile("MainForm.cs : MoveFilesFromReadyFilesForInspection() method INFO -> dtIFIRejected.Rows.Count : ", dtIFIRejected.Rows.Count.ToString());
                    // Parameter names carry the row index so that every row's UPDATE can share one
                    // command. Row 0 uses @ClientAlias0 and @ERPCode0, row 1 uses @ClientAlias1
                    // and @ERPCode1, and so on.
                    List<SqlParameter> rejectedParameters = new List<SqlParameter>();
                    strQuery = string.Empty;
                    for (int j = 0; j < dtIFIRejected.Rows.Count; j++)
                    {
                        strFileName = dtIFIRejected.Rows[j]["ClientAlias"].ToString() + "_" + dtIFIRejected.Rows[j]["ERPCode"].ToString();
                        txtToDt.WriteToLogFile("MainForm.cs : MoveFilesFromReadyFilesForInspection() strFileName: ", strFileName);
                        foreach (var fi in dir.GetFileSystemInfos(strFileName + "_*.*"))
                        {
                            txtToDt.WriteToLogFile("MainForm.cs : MoveFilesFromReadyFilesForInspection() before if condition value fi : ", fi.FullName);
                            if (File.Exists(strReadyFilesForInspectionPath + "/" + fi.Name))
                            {
                                // The file name is appended to strRejectedPath with no separator,
                                // so the path passed in must already end in one for the file to
                                // land inside that folder.
                                if (File.Exists(strRejectedPath + fi.Name))
                                {
                                    File.Delete(strRejectedPath + fi.Name);
                                }
                                txtToDt.WriteToLogFile("MainForm.cs : MoveFilesFromReadyFilesForInspection() After if condition value str ReadyFilesForInspectionPath : ", strReadyFilesForInspectionPath + "/" + fi.Name);
                                txtToDt.WriteToLogFile("MainForm.cs : MoveFilesFromReadyFilesForInspection() method INFO  strRejectedPath : ", strRejectedPath + fi.Name);
                                File.Copy(strReadyFilesForInspectionPath + "/" + fi.Name, strRejectedPath + fi.Name, true);
                                File.Delete(strReadyFilesForInspectionPath + "/" + fi.Name);
                            }
                            else
                            {
                                // Reached when a pattern match is not a plain file, such as a
                                // matching subdirectory. Such an entry is only logged and left in
                                // place.
                                txtToDt.WriteToLogFile("MainForm.cs : MoveFilesFromReadyFilesForInspection() else condition File not exist  ReadyFilesForInspectionPath : ", strReadyFilesForInspectionPath + "/" + fi.Name);
                            }
                            
                        }
                        // One UPDATE is added per rejected row whether or not any file matched
                        // that row. The batch sets IsFilesMovedInWholeFileBackup = 1 for each
                        // ClientAlias and ERPCode pair.
                        strQuery = strQuery + " Update IMP_IFI_BulkImportingLogCompleted set IsFilesMovedInWholeFileBackup = 1 where ClientAlias = @ClientAlias" + j + " and ERPCode = @ERPCode" + j + ";";
                        rejectedParameters.Add(new SqlParameter("@ClientAlias" + j, dtIFIRejected.Rows[j]["ClientAlias"].ToString()));
                        rejectedParameters.Add(new SqlParameter("@ERPCode" + j, dtIFIRejected.Rows[j]["ERPCode"].ToString()));
                    }
                    // All rejected-row updates run as a single ExecuteNonQuery on a fresh
                    // connection. This happens only after every rejected row's files have been
                    // handled.
                    using (var sqlConn = new SqlConnection(sqlConString))
                    {
                        sqlConn.Open();
                        SqlCommand cmd = new SqlCommand(strQuery, sqlConn);
                        cmd.Parameters.AddRange(rejectedParameters.ToArray());
                        txtToDt.WriteToLogFile("MainForm.cs : MoveFilesFromReadyFilesForInspection() method Info -> update if file is rejected  strQuery : ", strQuery );
                        cmd.CommandTimeout = 0;
                        cmd.ExecuteNonQuery();
                    }
                }

                // Mode '3' rows move files out of the inspection folder, not the ready folder.
                // Files moved there by the first loop during this call can therefore be moved on
                // again straight away.
                if (dtWholeFileBackupStatus.Rows.Count > 0)
                {
                    strQuery = string.Empty;
                    List<SqlParameter> backupParameters = new List<SqlParameter>();
                    // dir is re-pointed at the inspection folder; until now it listed the ready
                    // folder.
                    dir = new DirectoryInfo(strInspectionFilesPath);
                    for (int j = 0; j < dtWholeFileBackupStatus.Rows.Count; j++)
                    {
                        strFileName = dtWholeFileBackupStatus.Rows[j]["ClientAlias"].ToString() + "_" + dtWholeFileBackupStatus.Rows[j]["ERPCode"].ToString();
                        foreach (var fi in dir.GetFileSystemInfos(strFileName + "_*.*"))
                        {
                            if (File.Exists(strInspectionFilesPath + "/" + fi.Name))
                            {
                                // As with the rejected path, the file name is joined to
                                // strWholeFileBackupPath with no separator.
                                if (File.Exists(strWholeFileBackupPath + fi.Name))
                                {
                                    File.Delete(strWholeFileBackupPath + fi.Name);
                                }
                                File.Copy(strInspectionFilesPath + "/" + fi.Name, strWholeFileBackupPath + fi.Name, true);
                                File.Delete(strInspectionFilesPath + "/" + fi.Name);
                            }
                        }
                        // Same batching scheme as the rejected updates. The parameter names
                        // restart at 0 because this is a separate command with its own parameter
                        // list.
                        strQuery = strQuery + " Update IMP_IFI_BulkImportingLogCompleted set IsFilesMovedInWholeFileBackup = 1 where ClientAlias = @ClientAlias" + j + " and ERPCode = @ERPCode" + j + ";";
                        backupParameters.Add(new SqlParameter("@ClientAlias" + j, dtWholeFileBackupStatus.Rows[j]["ClientAlias"].ToString()));
                        backupParameters.Add(new SqlParameter("@ERPCode" + j, dtWholeFileBackupStatus.Rows[j]["ERPCode"].ToString()));
                    }
                    using (var sqlConn = new SqlConnection(sqlConString))
                    {
                        sqlConn.Open();
                        SqlCommand cmd = new SqlCommand(strQuery, sqlConn);
                        cmd.Parameters.AddRange(backupParameters.ToArray());
                        txtToDt.WriteToLogFile("MainForm.cs : MoveFilesFromReadyFilesForInspection() method INFO -> strQuery : ", strQuery);
                        cmd.CommandTimeout = 0;
                        cmd.ExecuteNonQuery();
                    }
                }
            }
            catch (Exception ex)
            {
                // Any exception stops the remaining steps, and work already done stays in effect.
                // For example, if a copy fails in the rejected loop, the rejected UPDATE batch and
                // the whole backup step are skipped.
                txtToDt.WriteToAppLogFile("MainForm.cs : MoveFilesFromReadyFilesForInspection() method ", ex.Message);
                txtToDt.WriteToAppLogFile("MainForm.cs : MoveFilesFromReadyFilesForInspection() method :Details - " , ex.StackTrace);
            }
        }

        /// <summary>
        /// Check Day Entry in AppDatabase using Files in ReceiveFinal Folder
        /// Deletes data from AppDatabase for particular Day, if txt files are not in Backup Folder.
        /// </summary>
        /// <param name="strReceiveFinalPath"></param>
        public void DaywiseTransactionCheck(string strReceiveFinalPath)
        {
            string sFileName = string.Empty;
            string sFiletype = string.Empty;
            
            string sFiledistributor = string.Empty;
            string sFiledate = string.Empty;
            string sFileHashcode = string.Empty;
            string fileHashcode = string.Empty;
            string fileType = string.Empty;
            string backupTxtFilePath = string.Empty;

            string strQuery = string.Empty;

            // Starts true and is cleared only when the backup folder named in SETTINGS does not
            // exist. When cleared, no receive-final file is examined.
            bool txtFilesExistFlag = true;
            bool isSplitFileInfoExist = false;
            bool isHashcodeExistInSplitFileInfo = false;
            bool isReceiveFinalFileExistInBackupTxtFile = false;
            bool isDataExistInTransactionTables = false;
            
            // These four check flags mirror the DQ columns of the SPLITFILEINFO rows read for the
            // current file. They gate cases 2B, 2C, 2E/2G and 3D/3F.
            bool checkDeleteDataColumn = false;
            bool checkSplitFileInfoEntryColumn = false;
            bool checkBackupTxtFilePathColumn = false;
            bool isBackupTxtFilePathExist = false;
            bool checkCopyFileToBackupTxtPathColumn = false;

            int count = 0;

            try
            {

                genericLogger.GenericError("DayWise Transaction check Started", "Info", "DaywiseTransactionCheck()",null);

                // conn is a shared ODBC connection field. It must be closed on entry, because Open
                // on an already open connection throws.
                conn.Open();
                OdbcCommand cmd = new OdbcCommand("SELECT NAME FROM SETTINGS WHERE ID = 'BACKUPTXTPATH'", conn);
                // ExecuteScalar returns null when SETTINGS has no BACKUPTXTPATH row. In that case,
                // or on DBNull, backupTxtFilePath stays empty, Directory.Exists returns false and
                // the per-file pass is skipped.
                object outputBackupTXTPath = cmd.ExecuteScalar();
                if (outputBackupTXTPath != null && outputBackupTXTPath != DBNull.Value)
                {
                    backupTxtFilePath = outputBackupTXTPath.ToString();
                }
                conn.Close();

                if (!Directory.Exists(backupTxtFilePath))
                {
                    txtFilesExistFlag = false;
                    genericLogger.GenericError("Folder does not Exist :" + backupTxtFilePath, "Caution", "DaywiseTransactionCheck()", null);
                    genericLogger.GenericError("Settings does not Exist :" + backupTxtFilePath, "Caution", "DaywiseTransactionCheck()", null);
                }

                if (txtFilesExistFlag)
                {
                    DirectoryInfo backupTxtFilePathdir = new DirectoryInfo(backupTxtFilePath);
                    // The backup folder is listed once for the whole run. A file deleted from it
                    // by DelFileFromFolder for one receive-final file therefore still appears in
                    // this array when later files are checked.
                    FileInfo[] backupTxtFilePathFiles = backupTxtFilePathdir.GetFiles("*.*");

                    DirectoryInfo receiveFinaldir = new DirectoryInfo(strReceiveFinalPath);
                    FileInfo[] receiveFinalFiles = receiveFinaldir.GetFiles("*.*");

                    //working for new Entry
                    //assigning values for
                    //distributor, Date, HashCode, Itemstype
                    foreach (FileInfo fi in receiveFinalFiles)
                    {
                        // Both loops leave out schema.ini and any name without four underscore
                        // parts, so neither is parsed as a data file name.
                        if (fi.Name.ToString().ToUpper() != "SCHEMA.INI" && fi.Name.Split('_').Length >= 4)
                        {
                            // Every flag is reset per file, so a result found for one file cannot
                            // carry into the case choice for the next.
                            isSplitFileInfoExist = false;
                            isHashcodeExistInSplitFileInfo = false;
                            isReceiveFinalFileExistInBackupTxtFile = false;
                            isDataExistInTransactionTables = false;

                            checkDeleteDataColumn = false;
                            checkSplitFileInfoEntryColumn = false;
                            checkBackupTxtFilePathColumn = false;
                            isBackupTxtFilePathExist = false;
                            checkCopyFileToBackupTxtPathColumn = false;

                            sFileName = fi.Name.ToString();
                            //IN_INHOUSE00139_20190704_0a28e1017f5428280e902d0f89372acf.txt
                            string[] fileNameData = sFileName.Split('_');
                            // For a name such as IN_D1_20190704_abc.txt the parts are type IN,
                            // distributor D1, date 20190704 and hashcode abc. The hashcode is the
                            // fourth part up to its first period, and any parts after the fourth
                            // are ignored.
                            sFiletype = fileNameData[0];
                            sFiledistributor = fileNameData[1];
                            sFiledate = fileNameData[2];
                            sFileHashcode = fileNameData[3].Split('.')[0];

                            // This type check is case-sensitive, so a receive-final file named
                            // in_... is skipped. Backup file names, by contrast, are upper-cased
                            // before their check.
                            if (sFiletype == "IN" || sFiletype == "DN" || sFiletype == "OT")
                            {
                                // The padded distributor is used for database lookups and
                                // deletions. For example, D1 becomes 0000000000000D1, and a value
                                // already 15 or more characters long is unchanged. File operations
                                // keep the unpadded sFiledistributor.
                                string distributor = sFiledistributor.PadLeft(15, '0');
                                // 20190704 becomes 2019-07-04. A date part that does not fit
                                // yyyyMMdd throws FormatException, and the outer catch then ends
                                // the check for every remaining file.
                                string date = DateTime.ParseExact(sFiledate, "yyyyMMdd", null).ToString("yyyy-MM-dd");

                                conn.Open();
                                DataTable dt = new DataTable();
                                // ODBC binds ? placeholders by position and ignores parameter
                                // names, so the AddWithValue calls must stay in distributor, file
                                // type, date order.
                                OdbcCommand spliFileInfocmd = new OdbcCommand("SELECT * FROM SPLITFILEINFO WHERE DISTRIBUTOR = ? and FILETYPE = ? and	DATE = ?", conn);
                                spliFileInfocmd.Parameters.AddWithValue("@DISTRIBUTOR", distributor);
                                spliFileInfocmd.Parameters.AddWithValue("@FILETYPE", sFiletype);
                                spliFileInfocmd.Parameters.AddWithValue("@DATE", date);
                                OdbcDataAdapter adap = new OdbcDataAdapter();
                                adap.SelectCommand = spliFileInfocmd;
                                adap.Fill(dt);
                                if (dt.Rows.Count > 0)
                                {
                                    isSplitFileInfoExist = true;
                                    for (int c = 0; c < dt.Rows.Count; c++)
                                    {
                                        // Convert.ToBoolean on a string accepts True or False in
                                        // any letter case. An empty or DBNull column reads as
                                        // false. Any other text throws and ends the whole run
                                        // through the outer catch.
                                        if (!string.IsNullOrEmpty(dt.Rows[c]["DQDeleteData"].ToString()) && Convert.ToBoolean(dt.Rows[c]["DQDeleteData"].ToString()))
                                        {
                                            checkDeleteDataColumn = true;
                                        }
                                        if (!string.IsNullOrEmpty(dt.Rows[c]["DQSpliteFileInfoEntry"].ToString()) && Convert.ToBoolean(dt.Rows[c]["DQSpliteFileInfoEntry"].ToString()))
                                        {
                                            checkSplitFileInfoEntryColumn = true;
                                        }
                                        if (!string.IsNullOrEmpty(dt.Rows[c]["DQBackupTXTPathFile"].ToString()) && Convert.ToBoolean(dt.Rows[c]["DQBackupTXTPathFile"].ToString()))
                                        {
                                            checkBackupTxtFilePathColumn = true;
                                        }
                                        if (!string.IsNullOrEmpty(dt.Rows[c]["DQCopyFileToBackupTxtPath"].ToString()) && Convert.ToBoolean(dt.Rows[c]["DQCopyFileToBackupTxtPath"].ToString()))
                                        {
                                            checkCopyFileToBackupTxtPathColumn = true;
                                        }
                                        // The scan stops at the first row whose HASHCODE equals
                                        // the file's hashcode. DQ flags are therefore gathered
                                        // only from rows up to and including that match. With no
                                        // match, every row's flags count.
                                        if (dt.Rows[c]["HASHCODE"].ToString() == sFileHashcode)
                                        {
                                            isHashcodeExistInSplitFileInfo = true;
                                            break;
                                        }
                                    }
                                }
                                conn.Close();

                                //working for check backup txt file path

                                string strbackupFileName = sFiletype + "_" + sFiledistributor + "_" + sFiledate;

                                fileHashcode = string.Empty;
                                fileType = string.Empty;
                                string[] backupFileNameData;

                                // Two independent tests run over every backup file.
                                // isBackupTxtFilePathExist is set if any name starts with the
                                // type_distributor_date prefix, and the StartsWith comparison is
                                // case-sensitive on the original name.
                                // isReceiveFinalFileExistInBackupTxtFile is set if any backup file
                                // has the same hashcode, whatever its distributor or date.
                                foreach (FileInfo fiGetFiles in backupTxtFilePathFiles)
                                {
                                    if (fiGetFiles.Name.ToString().ToUpper() != "SCHEMA.INI")
                                    {
                                        backupFileNameData = fiGetFiles.Name.ToString().Split('_');
                                        // Backup file names are upper-cased before the type check,
                                        // so lower-case prefixes in the backup folder still
                                        // qualify. A name without four underscore parts is passed
                                        // over.
                                        fileType = backupFileNameData[0].ToString().ToUpper();
                                        if ((fileType == "IN" || fileType == "DN" || fileType == "OT") && backupFileNameData.Length >= 4)
                                        {
                                            fileHashcode = backupFileNameData[3].Split('.')[0];
                                            if (fiGetFiles.Name.ToString().StartsWith(strbackupFileName))
                                            {
                                                isBackupTxtFilePathExist = true;
                                            }
                                            if (fileHashcode == sFileHashcode)
                                            {
                                                isReceiveFinalFileExistInBackupTxtFile = true;
                                            }
                                        }
                                    }

                                }



                                //CHECKED VALUES
                                //if split file info is Exist
                                //If Transaction Data Exist
                                conn.Open();
                                
                                 
                                // Only the branch for the file's type runs. Each counts the rows
                                // of the UNION of the main table and its competition table for the
                                // padded distributor and formatted date. UNION removes duplicates,
                                // so a row identical in both tables counts once.
                                strQuery = string.Empty;

                                if (sFiletype.ToString().ToUpper() == "IN")
                                {
                                    strQuery = " Select count(*) from (select * from Sales where DistributorId = ? and VoucherDate = ? UNION select * from CompetitionSALES where DistributorId = ? and VoucherDate = ?) as a ";

                                    spliFileInfocmd = new OdbcCommand(strQuery, conn);
                                    spliFileInfocmd.Parameters.AddWithValue("@DistributorId1", distributor);
                                    spliFileInfocmd.Parameters.AddWithValue("@VoucherDate1", date);
                                    spliFileInfocmd.Parameters.AddWithValue("@DistributorId2", distributor);
                                    spliFileInfocmd.Parameters.AddWithValue("@VoucherDate2", date);
                                    spliFileInfocmd.CommandTimeout = 0;
                                    
                                    object outputCount = spliFileInfocmd.ExecuteScalar();
                                    count = Convert.ToInt32(outputCount.ToString());

                                    // isDataExistInTransactionTables is set only when the count is
                                    // above zero.
                                    if (outputCount != null && outputCount != DBNull.Value && count > 0)
                                    {
                                        isDataExistInTransactionTables = true;
                                    }
                                }

                                if (sFiletype.ToString().ToUpper() == "DN")
                                {
                                    strQuery = " Select count(*) from (select * from Purchases where DistributorId = ? and VoucherDate = ? UNION select * from CompetitionPurchases where DistributorId = ? and VoucherDate = ?) as a ";


                                    spliFileInfocmd = new OdbcCommand(strQuery, conn);
                                    spliFileInfocmd.Parameters.AddWithValue("@DistributorId1", distributor);
                                    spliFileInfocmd.Parameters.AddWithValue("@VoucherDate1", date);
                                    spliFileInfocmd.Parameters.AddWithValue("@DistributorId2", distributor);
                                    spliFileInfocmd.Parameters.AddWithValue("@VoucherDate2", date);
                                    spliFileInfocmd.CommandTimeout = 0;
                                    
                                    object outputCount = spliFileInfocmd.ExecuteScalar();
                                    count = Convert.ToInt32(outputCount.ToString());

                                    if (outputCount != null && outputCount != DBNull.Value && count > 0)
                                    {
                                        isDataExistInTransactionTables = true;
                                    }
                                }

                                if (sFiletype.ToString().ToUpper() == "OT")
                                {
                                    strQuery = " Select count(*) from (select * from OtherTransaction where DistributorId = ? and VoucherDate = ? UNION select * from competitionOtherTransaction where DistributorId = ? and VoucherDate = ?) as a ";

                                    spliFileInfocmd = new OdbcCommand(strQuery, conn);
                                    spliFileInfocmd.Parameters.AddWithValue("@DistributorId1", distributor);
                                    spliFileInfocmd.Parameters.AddWithValue("@VoucherDate1", date);
                                    spliFileInfocmd.Parameters.AddWithValue("@DistributorId2", distributor);
                                    spliFileInfocmd.Parameters.AddWithValue("@VoucherDate2", date);
                                    spliFileInfocmd.CommandTimeout = 0;
                                    
                                    object outputCount = spliFileInfocmd.ExecuteScalar();
                                    count = Convert.ToInt32(outputCount.ToString());

                                    if (outputCount != null && outputCount != DBNull.Value && count > 0)
                                    {
                                        isDataExistInTransactionTables = true;
                                    }
                                }
                                // conn is closed before the case chain. Helpers receive it as an
                                // argument, and case 2B reopens it only when its state is Closed.
                                conn.Close();

                                // Only the first matching branch runs. Case 1B applies when there
                                // are no SPLITFILEINFO rows and no backup file for this type,
                                // distributor and date, yet transactions exist. It then deletes
                                // that day's transactions for the padded distributor.
                                if (!isSplitFileInfoExist && !isHashcodeExistInSplitFileInfo && !isBackupTxtFilePathExist && isDataExistInTransactionTables)
                                {
                                    genericLogger.GenericError("Case 1B", "Info", "DaywiseTransactionCheck()", null);
                                    string delTransOfDistributorLogStatus = ifiCommonClass.DelTransOfDistributor(distributor, sFiletype, date, conn, sqlConString);
                                    LogOfDelTransOfDistributor(delTransOfDistributorLogStatus, distributor, sFiletype, date);
                                }
                                else if (!isSplitFileInfoExist && !isHashcodeExistInSplitFileInfo && isBackupTxtFilePathExist != false && !isDataExistInTransactionTables)
                                {
                                    // Case 1E applies when there are no SPLITFILEINFO rows and no
                                    // transactions, but a backup file with this prefix exists. It
                                    // clears the hashcode before calling DelFileFromFolder, so
                                    // both the call and its log line receive an empty hashcode.
                                    genericLogger.GenericError("Case 1E", "Info", "DaywiseTransactionCheck()", null);
                                    //Delete File                              
                                    //no file
                                    sFileHashcode = string.Empty;
                                    string delFileFromFolderLogStatus = ifiCommonClass.DelFileFromFolder(sFiledistributor, sFiletype, sFiledate, sFileHashcode, backupTxtFilePath);
                                    LogOfDelFileFromFolder(delFileFromFolderLogStatus, sFiledistributor, sFiletype, sFiledate, sFileHashcode, backupTxtFilePath);
                                }
                                else if (isSplitFileInfoExist && isHashcodeExistInSplitFileInfo != false && !isBackupTxtFilePathExist && !isDataExistInTransactionTables)
                                {
                                    // Case 2A applies when a SPLITFILEINFO row matches the
                                    // hashcode but there is no backup file and no transaction
                                    // data. It removes that SPLITFILEINFO entry, passing ConString
                                    // where the transaction deletions pass sqlConString.
                                    genericLogger.GenericError("Case 2A", "Info", "DaywiseTransactionCheck()", null);
                                    //Delete Data From Split File Info
                                    string delFromSplitFileInfoLogStatus = ifiCommonClass.DelFromSplitFileInfo(distributor, sFiletype, date, sFileHashcode, conn, ConString);
                                    LogOfDelFromSplitFileInfo(delFromSplitFileInfoLogStatus, distributor, sFiletype, date, sFileHashcode);
                                    
                                }
                                else if (isSplitFileInfoExist && isHashcodeExistInSplitFileInfo && !isBackupTxtFilePathExist && isDataExistInTransactionTables && checkCopyFileToBackupTxtPathColumn)
                                {
                                    // Case 2B applies when the hashcode row exists, there is no
                                    // backup file, transactions exist and a scanned row had
                                    // DQCopyFileToBackupTxtPath true. It copies the receive-final
                                    // file into the backup folder. Because this branch is tested
                                    // first, it wins over 2C even when 2C's flags are also set.
                                    genericLogger.GenericError("Case 2B", "Info", "DaywiseTransactionCheck()", null);
                                    //CopyFileFromFolder
                                    string copyFileFromFolderLogStatus = ifiCommonClass.CopyFileFromFolder(sFiledistributor, sFiletype, sFiledate, sFileHashcode, backupTxtFilePath, strReceiveFinalPath, sFileName);
                                    LogOfCopyFileFromFolder(copyFileFromFolderLogStatus, sFiledistributor, sFiletype, sFiledate, sFileHashcode, backupTxtFilePath, strReceiveFinalPath, sFileName);

                                    //update Split File Info DQCopyFileToBackupTxtPath  to False

                                    if (string.IsNullOrEmpty(copyFileFromFolderLogStatus))
                                    {
                                        if (conn.State == ConnectionState.Closed)
                                        {
                                            conn.Open();
                                        }
                                        // The literal 'False' is text that Convert.ToBoolean reads
                                        // as false on the next run. That keeps this row from
                                        // setting checkCopyFileToBackupTxtPathColumn again.
                                        strQuery = "update SPLITFILEINFO set  DQCopyFileToBackupTxtPath = 'False' where  distributor=? and FileType=?  and Date=? and Hashcode = ?";
                                        spliFileInfocmd = new OdbcCommand(strQuery, conn);
                                        spliFileInfocmd.Parameters.AddWithValue("@distributor", distributor);
                                        spliFileInfocmd.Parameters.AddWithValue("@FileType", sFiletype);
                                        spliFileInfocmd.Parameters.AddWithValue("@Date", date);
                                        spliFileInfocmd.Parameters.AddWithValue("@Hashcode", sFileHashcode);
                                        spliFileInfocmd.ExecuteNonQuery();
                                        conn.Close();
                                    }

                                }
                                else if (isSplitFileInfoExist && isHashcodeExistInSplitFileInfo && !isBackupTxtFilePathExist && isDataExistInTransactionTables && checkSplitFileInfoEntryColumn && checkDeleteDataColumn)
                                {
                                    // Case 2C covers the 2B situation without the copy flag but
                                    // with both the SPLITFILEINFO-entry and delete-data flags. It
                                    // deletes the SPLITFILEINFO entry for the hashcode and then
                                    // the day's transactions.
                                    genericLogger.GenericError("Case 2C", "Info", "DaywiseTransactionCheck()", null);
                                    
                                    string delFromSplitFileInfoLogStatus = ifiCommonClass.DelFromSplitFileInfo(distributor, sFiletype, date, sFileHashcode, conn, ConString);                                    
                                    LogOfDelFromSplitFileInfo(delFromSplitFileInfoLogStatus, distributor, sFiletype, date, sFileHashcode);
                                    
                                    string delTransOfDistributorLogStatus = ifiCommonClass.DelTransOfDistributor(distributor, sFiletype, date, conn, sqlConString);
                                    LogOfDelTransOfDistributor(delTransOfDistributorLogStatus, distributor, sFiletype, date);
                                    
                                }
                                else if (isSplitFileInfoExist && isHashcodeExistInSplitFileInfo && isBackupTxtFilePathExist && isDataExistInTransactionTables && checkSplitFileInfoEntryColumn && checkDeleteDataColumn && checkBackupTxtFilePathColumn)
                                {
                                    // Case 2E/2G needs every existence flag true plus all three DQ
                                    // flags, excluding the copy flag. It deletes the SPLITFILEINFO
                                    // entry and the day's transactions, then the backup files with
                                    // an empty hashcode.
                                    genericLogger.GenericError("Case 2E or 2G", "Info", "DaywiseTransactionCheck()", null);
                                    
                                    string delFromSplitFileInfoLogStatus = ifiCommonClass.DelFromSplitFileInfo(distributor, sFiletype, date, sFileHashcode, conn, ConString);                                  
                                    LogOfDelFromSplitFileInfo(delFromSplitFileInfoLogStatus, distributor, sFiletype, date, sFileHashcode);
                                    
                                    string delTransOfDistributorLogStatus = ifiCommonClass.DelTransOfDistributor(distributor, sFiletype, date, conn, sqlConString);
                                    LogOfDelTransOfDistributor(delTransOfDistributorLogStatus, distributor, sFiletype, date);
                                    
                                    sFileHashcode = string.Empty;
                                    string delFileFromFolderLogStatus = ifiCommonClass.DelFileFromFolder(sFiledistributor, sFiletype, sFiledate, sFileHashcode, backupTxtFilePath);                                   
                                    LogOfDelFileFromFolder(delFileFromFolderLogStatus, sFiledistributor, sFiletype, sFiledate, sFileHashcode, backupTxtFilePath);
                                }
                                else if (isSplitFileInfoExist && isHashcodeExistInSplitFileInfo != false && isBackupTxtFilePathExist != false && !isDataExistInTransactionTables)
                                {
                                    // Case 2H applies when the hashcode row and a backup file
                                    // exist but there are no transactions. A hashcode equal to
                                    // this fixed value takes no action at all, and since the chain
                                    // has already matched here, no later case runs for that file.
                                    if (sFileHashcode != "d41d8cd98f00b204e9800998ecf8427e")
                                    {
                                        genericLogger.GenericError("Case 2H", "Info", "DaywiseTransactionCheck()", null);
                                        
                                        string delFromSplitFileInfoLogStatus = ifiCommonClass.DelFromSplitFileInfo(distributor, sFiletype, date, sFileHashcode, conn, ConString);                                        
                                        LogOfDelFromSplitFileInfo(delFromSplitFileInfoLogStatus, distributor, sFiletype, date, sFileHashcode);
                                        
                                        // Unlike 1E and 2E/2G, the hashcode is not cleared here,
                                        // so DelFileFromFolder receives the file's own hashcode.
                                        string delFileFromFolderLogStatus = ifiCommonClass.DelFileFromFolder(sFiledistributor, sFiletype, sFiledate, sFileHashcode, backupTxtFilePath);
                                        LogOfDelFileFromFolder(delFileFromFolderLogStatus, sFiledistributor, sFiletype, sFiledate, sFileHashcode, backupTxtFilePath);
                                    }
                                    
                                }
                                else if (isSplitFileInfoExist && !isHashcodeExistInSplitFileInfo && !isBackupTxtFilePathExist && !isReceiveFinalFileExistInBackupTxtFile && !isDataExistInTransactionTables)
                                {
                                    // The 3-series cases cover SPLITFILEINFO rows that exist for
                                    // the day without this hashcode. Each one requires the
                                    // hashcode to be absent from the backup folder, so nothing
                                    // happens when a backup file carries it. Case 3A, with no
                                    // backup file and no transactions, deletes with an empty
                                    // hashcode.
                                    genericLogger.GenericError("Case 3A", "Info", "DaywiseTransactionCheck()", null);
                                    sFileHashcode = string.Empty;
                                    string delFromSplitFileInfoLogStatus = ifiCommonClass.DelFromSplitFileInfo(distributor, sFiletype, date, sFileHashcode, conn, ConString);                                  
                                    LogOfDelFromSplitFileInfo(delFromSplitFileInfoLogStatus, distributor, sFiletype, date, sFileHashcode);
                                    
                                }
                                else if (isSplitFileInfoExist && !isHashcodeExistInSplitFileInfo && !isReceiveFinalFileExistInBackupTxtFile && !isBackupTxtFilePathExist && isDataExistInTransactionTables)
                                {
                                    // Case 3B is like 3A but transactions exist. It deletes
                                    // SPLITFILEINFO with an empty hashcode and then the day's
                                    // transactions.
                                    genericLogger.GenericError("Case 3B", "Info", "DaywiseTransactionCheck()", null);
                                    sFileHashcode = string.Empty;
                                    string delFromSplitFileInfoLogStatus = ifiCommonClass.DelFromSplitFileInfo(distributor, sFiletype, date, sFileHashcode, conn, ConString);                                    
                                    LogOfDelFromSplitFileInfo(delFromSplitFileInfoLogStatus, distributor, sFiletype, date, sFileHashcode);
                                    
                                    string delTransOfDistributorLogStatus = ifiCommonClass.DelTransOfDistributor(distributor, sFiletype, date, conn, sqlConString);
                                    LogOfDelTransOfDistributor(delTransOfDistributorLogStatus, distributor, sFiletype, date);
                                    
                                }
                                else if (isSplitFileInfoExist && !isHashcodeExistInSplitFileInfo && isBackupTxtFilePathExist != false && !isReceiveFinalFileExistInBackupTxtFile && isDataExistInTransactionTables && checkSplitFileInfoEntryColumn && checkDeleteDataColumn && checkBackupTxtFilePathColumn)
                                {
                                    // Case 3D/3F applies when a backup file with the prefix
                                    // exists, transactions exist and all three DQ flags are set.
                                    // It performs all three deletions, each with an empty
                                    // hashcode.
                                    genericLogger.GenericError("Case 3D or 3F", "Info", "DaywiseTransactionCheck()", null);
                                    sFileHashcode = string.Empty;
                                    string delFromSplitFileInfoLogStatus = ifiCommonClass.DelFromSplitFileInfo(distributor, sFiletype, date, sFileHashcode, conn, ConString);                                  
                                    LogOfDelFromSplitFileInfo(delFromSplitFileInfoLogStatus, distributor, sFiletype, date, sFileHashcode);
                                    
                                    string delTransOfDistributorLogStatus = ifiCommonClass.DelTransOfDistributor(distributor, sFiletype, date, conn, sqlConString);
                                    LogOfDelTransOfDistributor(delTransOfDistributorLogStatus, distributor, sFiletype, date);
                                    
                                    sFileHashcode = string.Empty;
                                    string delFileFromFolderLogStatus = ifiCommonClass.DelFileFromFolder(sFiledistributor, sFiletype, sFiledate, sFileHashcode, backupTxtFilePath);                                   
                                    LogOfDelFileFromFolder(delFileFromFolderLogStatus, sFiledistributor, sFiletype, sFiledate, sFileHashcode, backupTxtFilePath);
                                }
                                else if (isSplitFileInfoExist && !isHashcodeExistInSplitFileInfo)
                                {
                                    // Any remaining state with SPLITFILEINFO rows but no hashcode
                                    // match lands here. Only case 3G acts, when a backup file with
                                    // the prefix exists but carries a different hashcode and there
                                    // are no transactions. Every other combination leaves the file
                                    // untouched.
                                    if (isBackupTxtFilePathExist != false && !isReceiveFinalFileExistInBackupTxtFile && !isDataExistInTransactionTables)
                                    {
                                        genericLogger.GenericError("Case 3G", "Info", "DaywiseTransactionCheck()", null);
                                        sFileHashcode = string.Empty;
                                        string delFromSplitFileInfoLogStatus = ifiCommonClass.DelFromSplitFileInfo(distributor, sFiletype, date, sFileHashcode, conn, ConString);                                     
                                        LogOfDelFromSplitFileInfo(delFromSplitFileInfoLogStatus, distributor, sFiletype, date, sFileHashcode);
                                        
                                        string delFileFromFolderLogStatus = ifiCommonClass.DelFileFromFolder(sFiledistributor, sFiletype, sFiledate, sFileHashcode, backupTxtFilePath);                                       
                                        LogOfDelFileFromFolder(delFileFromFolderLogStatus, sFiledistributor, sFiletype, sFiledate, sFileHashcode, backupTxtFilePath);
                                    }
                                }

                            }
                        }
                    }
                }
                // Logged only when the run finishes without an exception, including when the
                // backup folder was missing.
                genericLogger.GenericError("DayWise Transaction check Ended", "Info", "DaywiseTransactionCheck()",null);
            }
            catch (Exception e)
            {
                // Any exception ends the check for every remaining file. Actions already taken for
                // earlier files stay in effect, and the shared connection is closed for later use.
                genericLogger.GenericError("", "Error", "DaywiseTransactionCheck()", e);
                conn.Close();
            }
        }
        /// <summary>
        /// Turns a status from CopyFileFromFolder into a log entry. An empty status logs the source
        /// and destination paths as Info, built with backslash separators. Otherwise the status is
        /// split on periods: part 0 becomes the message and part 1 becomes the wrapped exception's
        /// text.
        /// </summary>
        private void LogOfCopyFileFromFolder(String logStatus, string strFileDistId, string strFileType, string strFileDate, string strFileHashCode, string backupTxtFilePath, string strReceiveFinalPath, string strFullFileName)
        {
            try
            {
                if (String.IsNullOrEmpty(logStatus))
                {
                    genericLogger.GenericError("source file path " + strReceiveFinalPath + "\\" + strFullFileName + " - Destination path - " + backupTxtFilePath + "\\" + strFullFileName + ". DistributorId = \'" + strFileDistId + "\' AND FileType = \'" + strFileType + "\' AND Date = \'" + strFileDate + "\' AND HashCode = \'" + strFileHashCode + "\' ", "Info", "CopyFileFromFolder()", null);
                }
                else
                {
                    // For "Copy failed. Access denied" the message is "Copy failed" and the
                    // exception text is " Access denied". Text after a second period is dropped. A
                    // status with no period gives one part, so reading index 1 throws and the
                    // catch below logs that instead.
                    Exception exception = new Exception(logStatus.Split('.')[1].ToString());
                    genericLogger.GenericError(logStatus.Split('.')[0] + ". DistributorId = \'" + strFileDistId + "\' AND FileType = \'" + strFileType + "\' AND Date = \'" + strFileDate + "\' AND HashCode = \'" + strFileHashCode + "\'", "Error", "CopyFileFromFolder()", exception);
                }
            }
            catch (Exception e)
            {
                genericLogger.GenericError("", "Error", "LogOfCopyFileFromFolder()", e);
            }
        }
        /// <summary>
        /// Same status handling as LogOfCopyFileFromFolder, for SPLITFILEINFO deletions. The
        /// hashcode logged is whatever the caller passed, which is empty in the cases that cleared
        /// it.
        /// </summary>
        private void LogOfDelFromSplitFileInfo(String logStatus, string strdistId, string strFileType, string fileNamedate, string strFileHashCode)
        {
            try
            {
                if (String.IsNullOrEmpty(logStatus))
                {
                    genericLogger.GenericError("Delete record from SPLITFILEINFO table. DistributorId = \'" + strdistId + "\' AND FileType = \'" + strFileType + "\' AND Date = \'" + fileNamedate + "\' AND HashCode = \'" + strFileHashCode + "\'", "Info", "DelFromSplitFileInfo()", null);
                }
                else
                {
                    // Only the first two period-separated parts of the status are used. A status
                    // without a period throws here, and the exception is logged by this method's
                    // own catch.
                    Exception exception = new Exception(logStatus.Split('.')[1].ToString());
                    genericLogger.GenericError(logStatus.Split('.')[0] + ". DistributorId = \'" + strdistId + "\' AND FileType = \'" + strFileType + "\' AND Date = \'" + fileNamedate + "\' AND HashCode = \'" + strFileHashCode + "\'", "Error", "DelFromSplitFileInfo()", exception);
                }
            }
            catch (Exception e)
            {
                genericLogger.GenericError("", "Error", "LogOfDelFromSplitFileInfo()", e);
            }
        }
        /// <summary>
        /// Same status handling, for backup folder deletions. The logged path is the folder, not a
        /// single file, since the helper receives only the folder and name parts.
        /// </summary>
        private void LogOfDelFileFromFolder(String logStatus, string strFileDistId, string strFileType, string strFileDate, string strFileHashCode, string backupTxtFilePath)
        {
            try
            {
                if (String.IsNullOrEmpty(logStatus))
                {
                    genericLogger.GenericError("Delete file from path " + backupTxtFilePath + ". DistributorId = \'" + strFileDistId + "\' AND FileType = \'" + strFileType + "\' AND Date = \'" + strFileDate + "\' AND HashCode = \'" + strFileHashCode + "\'", "Info", "DelFileFromFolder()", null);
                }
                else
                {
                    Exception exception = new Exception(logStatus.Split('.')[1].ToString());
                    genericLogger.GenericError(logStatus.Split('.')[0] + ". DistributorId = \'" + strFileDistId + "\' AND FileType = \'" + strFileType + "\' AND Date = \'" + strFileDate + "\' AND HashCode = \'" + strFileHashCode + "\'", "Error", "DelFileFromFolder()", exception);
                }
            }
            catch (Exception e)
            {
                genericLogger.GenericError("", "Error", "LogOfDelFileFromFolder()", e);
            }
        }
        /// <summary>
        /// An empty status logs which table family was cleared, chosen by upper-cased file type.
        /// For a type other than IN, DN or OT, an empty status logs nothing.
        /// </summary>
        private void LogOfDelTransOfDistributor(String logStatus, string strdistId, string strFileType, string fileNamedate)
        {
            try
            {
                if (String.IsNullOrEmpty(logStatus))
                {
                    if (strFileType.ToUpper() == "IN")
                        genericLogger.GenericError("Delete record from Sales table. DistributorId = \'" + strdistId + "\' AND FileType = \'" + strFileType + "\' AND Date = \'" + fileNamedate + "\'", "Info", "DelTransOfDistributor()", null);
                    if (strFileType.ToUpper() == "DN")
                        genericLogger.GenericError("Delete record from Purchase table. DistributorId = \'" + strdistId + "\' AND FileType = \'" + strFileType + "\' AND Date = \'" + fileNamedate + "\'", "Info", "DelTransOfDistributor()", null);
                    if (strFileType.ToUpper() == "OT")
                        genericLogger.GenericError("Delete record from OtherTransaction table. DistributorId = \'" + strdistId + "\' AND FileType = \'" + strFileType + "\' AND Date = \'" + fileNamedate + "\'", "Info", "DelTransOfDistributor()", null);
                }
                else
                {
                    // As in the other LogOf methods, part 0 of the status is the message and part
                    // 1 the exception text. A status with no period is handled by the catch below.
                    Exception exception = new Exception(logStatus.Split('.')[1].ToString());
                    genericLogger.GenericError(logStatus.Split('.')[0] + ". DistributorId = \'" + strdistId + "\' AND FileType = \'" + strFileType + "\' AND Date = \'" + fileNamedate + "\'", "Error", "DelTransOfDistributor()", exception);
                }
            }
            catch (Exception e)
            {
                genericLogger.GenericError("", "Error", "LogOfDelTransOfDistributor()", e);
            }
        }
    }
}
