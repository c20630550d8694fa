/*
 * Runs one unattended inspection pass. It reads App.config keys and a long list of SETTINGS rows
 * into form fields, checks that every configured folder exists, and marks the tool as running in
 * HelpDesk_ProjectInformation. It then takes one of two paths. With FITBulkImport true,
 * receive-folder files are parsed line by line into IMP_StagingData through SqlBulkCopy, recorded
 * per file, backed up and handed to four stored procedures. Otherwise XML settings drive a
 * file-set inspection per distributor, followed by importFiles, cleanup of leftover files and an
 * error mail. Two ODBC connections, conn and conn1, are opened and closed around nearly every
 * query, and the pass always ends in Application.Exit.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Windows.Forms;
using System.IO;
using MonitoringProcess;
using FileInspectionLibrary;
using Ionic.Zip;
using System.Reflection;
using System.Data.SqlClient;
using System.Data.OleDb;
using System.Data.Odbc;
using System.Configuration;
using System.Diagnostics;

namespace FileInspection
{
    public partial class MainForm : Form
    {
        
        /// <summary>
        /// Runs one full inspection pass and always ends the process through Application.Exit in
        /// the finally block. When IMPORTAT ends as "SERVER", or a missing setting or folder
        /// stopped the pass, the finally block also writes Running_Status = 0. An early return
        /// from the bulk-import branch still passes through that finally block, so the status is
        /// cleared even when a folder setting is missing.
        /// </summary>
        public void startProcess()
        {
            // The form is hidden because this pass runs without user interaction, and the method
            // ends by calling Application.Exit.
            this.Visible = false;
                      
            // currentErpCode follows the distributor being handled, so the outer catch can name it
            // in the application log. It stays empty when the failure happens before any
            // distributor row is read, for example while the SETTINGS rows are loading.
            string currentErpCode = "";

            // strQuery always holds the most recent SQL text built in this method. The outer catch
            // writes it to the application log and, on the bulk path, binds it into
            // IsAnyException. Assigning it before each command is what makes that diagnostic point
            // at the failing statement.
            string strQuery = string.Empty;
            // Kept as text rather than bool, because it is filled straight from the FITBulkImport
            // row. Starting at "False" keeps the ToUpper calls in the catch and finally blocks
            // from meeting null, even when the ODBC string is empty and the row is never read.
            string isExecuteFITDataToDBTransfer = "False";
            // Holds the upper-cased extension of the file in hand in the bulk loop, dot included,
            // for example ".TXT". The per-file catch reuses it to repeat the staging test and
            // decide whether a failure record is written.
            var strReceiveFileExt = string.Empty;
            string[] arrSqlConnString = null;
            string serverName = string.Empty;
            // Destination of the most recent copy in the bulk loop. It is reset at the start of
            // each file, so a failure before the copy does not point at the previous file's
            // target.
            string strDestinationFilePath = string.Empty;
            // This and the next four locals are filled only on the bulk path, from the
            // InspectedFilesPath, ReadyFilesForInspectionPath, ExceptionFilesPath,
            // RejectedOldImportPath and WholeFileBackupPath rows. Four of them are passed together
            // to MoveFilesFromReadyFilesForInspection, both before staging and after the
            // procedures.
            string strInspectedFileLocation = string.Empty; 
            string strReadyFilesForInspection = string.Empty; 
            string strExceptionFilesLocation = string.Empty;
            string strOldImportedFilesLocation = string.Empty;
            string strWholeFileBackupLocation = string.Empty;
            // Holds one bracketed ERP code, such as [D001], while the non-bulk path builds its
            // distributor list and looks up closing-stock distributors.
            string strDistrErpCode = string.Empty;
            // Collects quoted, comma-separated ERP codes for a SQL IN list, for example
            // 'D001','D002'. Both paths build it from file names in the receive folder, and an
            // empty result means no file matched the naming pattern.
            string strErpCodeList = string.Empty;
            // These two locals hold the folders from the two backup-path rows read on the bulk
            // path. After the procedures run, each file in the first folder gets a history row and
            // is then moved to the second with a timestamp added to its name.
            string strSelsalix80FileBackupLocation = string.Empty;
            string strSelsalix80HistoricalFileBackupLocation = string.Empty;
            // The outer try exists only for its finally block. The inner try catches and logs any
            // unhandled exception, then control falls through to the finally block.
            try
            {
            // The inner try covers everything except the final status handling. Its catch logs the
            // error and may write an END activity row, and the outer finally then always exits the
            // application.
            try
            {
                // The version line is written first, so every run's log begins with it, even when
                // a later setting read or connection fails.
                txtToDt.WriteToLogFile("FileInspectionTool Version ", "IFI 21.0.3 ### Release Date 27-Nov-2024");

                // sqlConString is a field separate from the ConnectionString key. It is used
                // through SqlClient for the running-status updates, the staging schema fill and
                // SqlBulkCopy. The ODBC string from ConnectionString serves every other query.
                if (!string.IsNullOrEmpty(sqlConString))
                {
                    // This takes the second ';'-separated segment of sqlConString as the server
                    // name. A connection string with a single segment throws
                    // IndexOutOfRangeException here, and the outer catch handles it.
                    arrSqlConnString = sqlConString.Split(';');
                    serverName = arrSqlConnString[1].ToString();
                }                

                // Each AppSettings key read here must exist, because ToString on a missing key
                // throws NullReferenceException before any database work starts.
                ConString = System.Configuration.ConfigurationSettings.AppSettings["ConnectionString"].ToString();
                // ClientAlias comes from App.config and names the XML settings file. COMPANYALIAS
                // is a different field, read from SETTINGS, and it prefixes the file-name
                // patterns. The two can hold different text.
                ClientAlias = System.Configuration.ConfigurationSettings.AppSettings["COMPANYALIAS"].ToString();
                // strSQLiteConn is passed to the monitoring calls that run only when IsAlertSystem
                // is on.
                strSQLiteConn = System.Configuration.ConfigurationSettings.AppSettings["SQLiteConnectionString"].ToString();
                // workingDirectory is the folder of the running assembly, so the fallback XML
                // paths below do not depend on the process's current directory.
                workingDirectory = System.IO.Path.GetDirectoryName(System.Reflection.Assembly.GetExecutingAssembly().Location);
                // settingsFilePath is used only when IFIToolEXEPath is empty. For alias ABC it is
                // <assembly folder>\ABC_Settings.xml.
                settingsFilePath = System.IO.Path.Combine(workingDirectory, ClientAlias + "_Settings.xml");
                // distFilePath is read only on the CLIENT branch, where the file is decrypted,
                // loaded and encrypted again.
                distFilePath = System.IO.Path.Combine(workingDirectory, "DistSettings.xml");
                txtToDt.WriteToAppLogFile("workingDirectory: ", workingDirectory);
                    string filePath = AppDomain.CurrentDomain.BaseDirectory;
                txtToDt.WriteToAppLogFile("filePath: ", filePath);
                // DaywiseTransactionCheck is read here but consulted only after inspection on the
                // SERVER path, where "YES" in any letter case runs DaywiseTransactionCheck.
                string strDaywiseTransactionCheck = System.Configuration.ConfigurationSettings.AppSettings["DaywiseTransactionCheck"].ToString();

                // DebugMode must be "true" or "false" in any letter case, because
                // Convert.ToBoolean throws on any other text.
                isDebugMode = System.Convert.ToBoolean(System.Configuration.ConfigurationSettings.AppSettings["DebugMode"].ToString());

                // When ConnectionString is empty, none of the SETTINGS values are loaded. The
                // flags then keep whatever values they already had, and the run continues to the
                // RunningInstance check.
                if (ConString != "")
                {
                    // Two ODBC connections are opened on the same string. This lets an outer
                    // reader stay open on conn while lookups for each row run on conn1.
                    conn = new OdbcConnection(ConString);
                    // conn1 is opened and closed around single queries. It also serves the lookups
                    // that run for each row while a reader on conn is still open, which a single
                    // ODBC connection could not do at the same time.
                    conn1 = new OdbcConnection(ConString);
                    txtToDt.WriteToAppLogFile("Without OLEDB startProcess latest ", " called ");
                    // If the database cannot be reached, Open throws and the catch ends the run
                    // before any setting is loaded. The finally block still runs, and because
                    // IMPORTAT is not "SERVER" yet, the status reset there depends on the setting
                    // and folder flags.
                    conn.Open();

                    // Every setting read below has the same shape. SELECT NAME FROM SETTINGS for
                    // one ID, ExecuteScalar for the first column of the first row, then a null and
                    // DBNull test. Extra rows with the same ID are ignored.
                    OdbcCommand cmd = new OdbcCommand("SELECT NAME FROM SETTINGS WHERE ID = 'FIRSTSPLITIMP'", conn);
                    object qresult = cmd.ExecuteScalar();
                    // For settings, a missing row or NULL counts as missing. The key is added to
                    // strMissingSettings, and flagAllSettings goes false, which blocks all
                    // inspection further down.
                    if (qresult != null && qresult != System.DBNull.Value)
                    {
                        // Boolean.Parse accepts only "True" or "False", in any case and with
                        // surrounding whitespace. Any other stored text throws here and aborts the
                        // run through the catch.
                        firstSplitImport = Boolean.Parse(qresult.ToString());
                    }
                    else
                    {
                        // flagAllSettings and strMissingSettings are fields, so their starting
                        // values come from outside this method. Here the flag is only ever cleared
                        // and the list only ever appended to, in the form "KEY, ".
                        flagAllSettings = false;
                        strMissingSettings += "FIRSTSPLITIMP, ";
                    }
                    if(isDebugMode)
                    {
                        // The debug line shows the value in force after the read. That is the
                        // field's earlier value when the row was missing.
                        txtToDt.WriteToAppLogFile("startProcess ", " Value of setting FIRSTSPLITIMP - " + firstSplitImport.ToString());
                    }
                    

                    // ApplyCutOffDateDiffImport, when true, limits both distributor queries and
                    // the inactive-distributor query to rows whose
                    // DistributorFileTypeSettings.IsDifferentialImport is 'true'.
                    cmd = new OdbcCommand("SELECT NAME FROM SETTINGS WHERE ID = 'ApplyCutOffDateDiffImport'", conn);
                    qresult = cmd.ExecuteScalar();
                    if (qresult != null && qresult != System.DBNull.Value)
                    {
                        // Boolean.Parse rejects anything but True or False, so a value such as "1"
                        // or "Y" throws and ends the whole pass in the outer catch.
                        flagApplyCutOffDateDiff = Boolean.Parse(qresult.ToString());
                    }
                    else
                    {
                        // ApplyCutOffDateDiffImport is also reported as missing, but unlike the
                        // others it does not clear flagAllSettings. If it is absent, the run
                        // continues with the distributor filter switched off.
                        flagApplyCutOffDateDiff = false;
                        strMissingSettings += "ApplyCutOffDateDiffImport, ";
                    }
                    if(isDebugMode) txtToDt.WriteToAppLogFile("startProcess ", " Value of settings ApplyCutOffDateDiffImport - " + flagApplyCutOffDateDiff.ToString());

                    // IFIToolEXEPath locates the XML settings file on the non-bulk path and the
                    // Log folder passed to the monitoring calls.
                    cmd = new OdbcCommand("SELECT NAME FROM SETTINGS WHERE ID = 'IFIToolEXEPath'", conn);
                    qresult = cmd.ExecuteScalar();
                    if (qresult != null && qresult != System.DBNull.Value)
                    {
                        IFIToolEXEPath = qresult.ToString();
                    }
                    else
                    {
                        flagAllSettings = false;
                        strMissingSettings += "IFIToolEXEPath, ";
                    }
                    if(isDebugMode) txtToDt.WriteToAppLogFile("startProcess ", " Value of settings IFIToolEXEPath - " + IFIToolEXEPath); 

                    // LOGFILEMAILID becomes TOEMAILID for the error mail when it is not empty.
                    // When it is empty, the SMTP user id from the XML is used as the recipient.
                    cmd = new OdbcCommand("SELECT NAME FROM SETTINGS WHERE ID = 'LOGFILEMAILID'", conn);
                    qresult = cmd.ExecuteScalar();
                    if (qresult != null && qresult != System.DBNull.Value)
                    {
                        emailIdFromSettings = qresult.ToString();
                    }
                    else
                    {
                        flagAllSettings = false;
                        strMissingSettings += "LOGFILEMAILID, ";
                    }
                    if(isDebugMode) txtToDt.WriteToAppLogFile("startProcess ", " Value of settings emailIdFromSettings - " + emailIdFromSettings);

                    // A row that exists with empty text counts as present here, so it does not
                    // clear flagAllSettings even though the limit is not parsed.
                    cmd = new OdbcCommand("SELECT NAME FROM SETTINGS WHERE ID = 'ADUNKLimit'", conn);
                    qresult = cmd.ExecuteScalar();
                    if (qresult != null && qresult != System.DBNull.Value)
                    {
                        // An empty ADUNKLimit or PRUNKLimit leaves the integer at its current
                        // value. Any non-empty text that is not a number throws FormatException.
                        if (qresult.ToString() != string.Empty)
                        {
                            intADUNKLimit = int.Parse(qresult.ToString());
                        }
                    }
                    else
                    {
                        flagAllSettings = false;
                        strMissingSettings += "ADUNKLimit, ";
                    }
                    if(isDebugMode)  txtToDt.WriteToAppLogFile("startProcess ", " Value of settings ADUNKLimit - " + intADUNKLimit.ToString());

                    // PRUNKLimit follows the same rule as ADUNKLimit. A missing row blocks
                    // inspection, an empty value is tolerated and a non-numeric value throws.
                    cmd = new OdbcCommand("SELECT NAME FROM SETTINGS WHERE ID = 'PRUNKLimit'", conn);
                    qresult = cmd.ExecuteScalar();
                    if (qresult != null && qresult != System.DBNull.Value)
                    {
                        if (qresult.ToString() != string.Empty)
                        {
                            intPRUNKLimit = int.Parse(qresult.ToString()); 
                        }
                    }
                    else
                    {
                        flagAllSettings = false;
                        strMissingSettings += "PRUNKLimit, ";
                    }
                    if(isDebugMode) txtToDt.WriteToAppLogFile("startProcess ", " Value of settings PRUNKLimit - " + intPRUNKLimit.ToString());

                    cmd = new OdbcCommand("SELECT NAME FROM SETTINGS WHERE ID = 'IMPORTPATH'", conn);
                    qresult = cmd.ExecuteScalar();
                    if (qresult != null && qresult != System.DBNull.Value)
                    {
                        ImportPath = qresult.ToString();
                    }
                    else
                    {
                        flagAllSettings = false;
                        strMissingSettings += "IMPORTPATH, ";
                    }
                    if(isDebugMode) txtToDt.WriteToAppLogFile("startProcess ", " Value of settings IMPORTPATH - " + ImportPath);
                    // Every path setting that is loaded is also checked for existence. Missing
                    // folders pile up in strMissingFolders, starting with a ",", and
                    // flagAllFoldersExist goes false, which stops the main branch.
                    if (!Directory.Exists(ImportPath))
                    {
                        flagAllFoldersExist = false;
                        // With two missing folders, for example, the list becomes ",C:\A,C:\B".
                        // The leading comma comes from the first append and is logged as it is.
                        strMissingFolders = strMissingFolders + "," + ImportPath;
                    }

                    // NONFWHCPATH is the folder inspected in the second pass of the SERVER branch,
                    // after the receive folder has been handled.
                    cmd = new OdbcCommand("SELECT NAME FROM SETTINGS WHERE ID = 'NONFWHCPATH'", conn);
                    qresult = cmd.ExecuteScalar();
                    if (qresult != null && qresult != System.DBNull.Value)
                    {
                        NONFWHCPATH = qresult.ToString();
                    }
                    else
                    {
                        flagAllSettings = false;
                        strMissingSettings += "NONFWHCPATH, ";
                    }
                    if (isDebugMode) txtToDt.WriteToAppLogFile("startProcess ", " Value of settings NONFWHCPATH - " + NONFWHCPATH);
                    // Directory.Exists returns false for a null or empty path. A missing setting
                    // therefore also marks the folders as missing and adds just a "," to the list.
                    if (!Directory.Exists(NONFWHCPATH))
                    {
                        flagAllFoldersExist = false;
                        strMissingFolders = strMissingFolders + "," + NONFWHCPATH;
                    }

                    // RECEIVEFOLDERPATH fills ReceivePath, the folder scanned for incoming files
                    // on the bulk path and the source of several moves on the other path. It is a
                    // different row from RECEIVEPATH, which fills ReceiveFinalPath below.
                    cmd = new OdbcCommand("SELECT NAME FROM SETTINGS WHERE ID = 'RECEIVEFOLDERPATH'", conn);
                    qresult = cmd.ExecuteScalar();
                    if (qresult != null && qresult != System.DBNull.Value)
                    {
                        ReceivePath = qresult.ToString();
                    }
                    else
                    {
                        flagAllSettings = false;
                        strMissingSettings += "RECEIVEFOLDERPATH, ";
                    }
                    if (isDebugMode) txtToDt.WriteToAppLogFile("startProcess ", " Value of settings RECEIVEFOLDERPATH - " + ReceivePath);
                    if (!Directory.Exists(ReceivePath))
                    {
                        flagAllFoldersExist = false;
                        strMissingFolders = strMissingFolders + "," + ReceivePath;
                    }

                    // InspectedFilePath, without the s, is only tested for existence in this
                    // method. The bulk path later reads a differently named row,
                    // InspectedFilesPath, for its own inspected folder.
                    cmd = new OdbcCommand("SELECT NAME FROM SETTINGS WHERE ID = 'InspectedFilePath'", conn);
                    qresult = cmd.ExecuteScalar();
                    if (qresult != null && qresult != System.DBNull.Value)
                    {
                        InspectedFilePath = qresult.ToString();
                    }
                    else
                    {
                        flagAllSettings = false;
                        strMissingSettings += "InspectedFilePath, ";
                    }
                    if (!Directory.Exists(InspectedFilePath))
                    {
                        flagAllFoldersExist = false;
                        strMissingFolders = strMissingFolders + "," + InspectedFilePath;
                    }
                    if (isDebugMode) txtToDt.WriteToAppLogFile("startProcess ", " Value of settings InspectedFilePath - " + InspectedFilePath);

                    // Both period-rejected folders must exist for inspection to start on either
                    // path, even though the bulk path never moves files into them here.
                    cmd = new OdbcCommand("SELECT NAME FROM SETTINGS WHERE ID = 'PeriodRejectedDiffPath'", conn);
                    qresult = cmd.ExecuteScalar();
                    if (qresult != null && qresult != System.DBNull.Value)
                    {
                        PeriodRejectedDiffPath = qresult.ToString();
                    }
                    else
                    {
                        flagAllSettings = false;
                        strMissingSettings += "PeriodRejectedDiffPath, ";
                    }
                    if (!Directory.Exists(PeriodRejectedDiffPath))
                    {
                        flagAllFoldersExist = false;
                        strMissingFolders = strMissingFolders + "," + PeriodRejectedDiffPath;
                    }
                    if (isDebugMode) txtToDt.WriteToAppLogFile("startProcess ", " Value of settings PeriodRejectedDiffPath - " + PeriodRejectedDiffPath);

                    cmd = new OdbcCommand("SELECT NAME FROM SETTINGS WHERE ID = 'PeriodRejectedOldPath'", conn);
                    qresult = cmd.ExecuteScalar();
                    if (qresult != null && qresult != System.DBNull.Value)
                    {
                        PeriodRejectedOldPath = qresult.ToString();
                    }
                    else
                    {
                        flagAllSettings = false;
                        strMissingSettings += "PeriodRejectedOldPath, ";
                    }
                    if (!Directory.Exists(PeriodRejectedOldPath))
                    {
                        flagAllFoldersExist = false;
                        strMissingFolders = strMissingFolders + "," + PeriodRejectedOldPath;
                    }
                    if (isDebugMode) txtToDt.WriteToAppLogFile("startProcess ", " Value of settings PeriodRejectedOldPath - " + PeriodRejectedOldPath);

                    // RECEIVEPATH fills ReceiveFinalPath. Its folder must exist, or the whole
                    // inspection is skipped and the missing folder is logged.
                    cmd = new OdbcCommand("SELECT NAME FROM SETTINGS WHERE ID = 'RECEIVEPATH'", conn);
                    qresult = cmd.ExecuteScalar();
                    if (qresult != null && qresult != System.DBNull.Value)
                    {
                        ReceiveFinalPath = qresult.ToString();
                    }
                    else
                    {
                        flagAllSettings = false;
                        strMissingSettings += "RECEIVEPATH, ";
                    }
                    if (!Directory.Exists(ReceiveFinalPath))
                    {
                        flagAllFoldersExist = false;
                        strMissingFolders = strMissingFolders + "," + ReceiveFinalPath;
                    }
                    if (isDebugMode) txtToDt.WriteToAppLogFile("startProcess ", " Value of settings RECEIVEPATH - " + ReceiveFinalPath);

                    // SAPLMAILERPATH must point at an existing folder, or flagAllFoldersExist goes
                    // false and nothing is inspected.
                    cmd = new OdbcCommand("SELECT NAME FROM SETTINGS WHERE ID = 'SAPLMAILERPATH'", conn);
                    qresult = cmd.ExecuteScalar();
                    if (qresult != null && qresult != System.DBNull.Value)
                    {
                        SAPLMAILERPATH = qresult.ToString();
                    }
                    else
                    {
                        flagAllSettings = false;
                        strMissingSettings += "SAPLMAILERPATH, ";
                    }
                    if (!Directory.Exists(SAPLMAILERPATH))
                    {
                        flagAllFoldersExist = false;
                        strMissingFolders = strMissingFolders + "," + SAPLMAILERPATH;
                    }
                    if (isDebugMode) txtToDt.WriteToAppLogFile("startProcess ", " Value of settings SAPLMAILERPATH - " + SAPLMAILERPATH);

                    // DateFormat fills strServerdateFormat. A missing row blocks inspection like
                    // every other required setting.
                    cmd = new OdbcCommand("SELECT NAME FROM SETTINGS WHERE ID = 'DateFormat'", conn);
                    qresult = cmd.ExecuteScalar();
                    if (qresult != null && qresult != System.DBNull.Value)
                    {
                        strServerdateFormat = qresult.ToString();
                    }
                    else
                    {
                        flagAllSettings = false;
                        // Unlike the other entries, this one has no space after the comma, so the
                        // logged list reads "DateFormat,Next".
                        strMissingSettings += "DateFormat,";
                    }
                    if (isDebugMode) txtToDt.WriteToAppLogFile("startProcess ", " Value of settings DateFormat - " + strServerdateFormat);

                    // ApprovalRequired is parsed with Boolean.Parse, so the stored text must be
                    // True or False in some letter case, or the run ends in the outer catch.
                    cmd = new OdbcCommand("SELECT NAME FROM SETTINGS WHERE ID = 'ApprovalRequired'", conn);
                    qresult = cmd.ExecuteScalar();
                    if (qresult != null && qresult != System.DBNull.Value)
                    {
                        IsApprovalRequired = Boolean.Parse(qresult.ToString());
                    }
                    else
                    {
                        flagAllSettings = false;
                        strMissingSettings += "ApprovalRequired, ";
                    }
                    if (isDebugMode) txtToDt.WriteToAppLogFile("startProcess ", " Value of settings ApprovalRequired - " + IsApprovalRequired.ToString());

                    // This is the global IsDifferentialImport flag. Each distributor's own
                    // IsDifferentialImport column later sets isDiffImportDist separately.
                    cmd = new OdbcCommand("SELECT NAME FROM SETTINGS WHERE ID = 'IsDifferentialImport'", conn);
                    qresult = cmd.ExecuteScalar();
                    if (qresult != null && qresult != System.DBNull.Value)
                    {
                        IsDifferentialImport = Boolean.Parse(qresult.ToString());
                    }
                    else
                    {
                        flagAllSettings = false;
                        strMissingSettings += "IsDifferentialImport, ";
                    }
                    if (isDebugMode) txtToDt.WriteToAppLogFile("startProcess ", " Value of settings IsDifferentialImport - " + IsDifferentialImport.ToString());

                    // RejectedFilePath receives whole file sets whose DATERANGE lines disagree on
                    // the SERVER inspection path.
                    cmd = new OdbcCommand("SELECT NAME FROM SETTINGS WHERE ID = 'RejectedFilePath'", conn);
                    qresult = cmd.ExecuteScalar();
                    if (qresult != null && qresult != System.DBNull.Value)
                    {
                        RejectedFilePath = qresult.ToString();
                    }
                    else
                    {
                        flagAllSettings = false;
                        strMissingSettings += "RejectedFilePath, ";
                    }
                    if (!Directory.Exists(RejectedFilePath))
                    {
                        flagAllFoldersExist = false;
                        strMissingFolders = strMissingFolders + "," + RejectedFilePath;
                    }
                    if (isDebugMode) txtToDt.WriteToAppLogFile("startProcess ", " Value of settings RejectedFilePath - " + RejectedFilePath);

                    // CMP_PRIMARYFILE names the primary file type. It appears in file names as
                    // <alias>_<value>..., and it also serves as the ERP code and name of a
                    // pseudo-distributor added to the distributor queries.
                    cmd = new OdbcCommand("SELECT NAME FROM SETTINGS WHERE ID = 'CMP_PRIMARYFILE'", conn);
                    qresult = cmd.ExecuteScalar();
                    if (qresult != null && qresult != System.DBNull.Value)
                    {
                        strCMP_PRIMARYFILE = qresult.ToString();
                    }
                    else
                    {
                        flagAllSettings = false;
                        strMissingSettings += "CMP_PRIMARYFILE, ";
                    }
                    if (isDebugMode) txtToDt.WriteToAppLogFile("startProcess ", " Value of settings CMP_PRIMARYFILE - " + strCMP_PRIMARYFILE);

                    // CALLREJECTEDFILEMAILPROC is compared with "TRUE" at the end of the SERVER
                    // path to decide whether prInsertRejectedEntriesInFWHC runs.
                    cmd = new OdbcCommand("SELECT NAME FROM SETTINGS WHERE ID = 'CALLREJECTEDFILEMAILPROC'", conn);
                    qresult = cmd.ExecuteScalar();
                    if (qresult != null && qresult != System.DBNull.Value)
                    {
                        CALLREJECTEDFILEMAILPROC = qresult.ToString();
                    }
                    else
                    {
                        flagAllSettings = false;
                        strMissingSettings += "CALLREJECTEDFILEMAILPROC, ";
                    }
                    if (isDebugMode) txtToDt.WriteToAppLogFile("startProcess ", " Value of settings CALLREJECTEDFILEMAILPROC - " + CALLREJECTEDFILEMAILPROC);

                    // ClosingStockFileFormat only needs to exist as a row to let inspection start.
                    // In this method its value is only logged.
                    cmd = new OdbcCommand("SELECT NAME FROM SETTINGS WHERE ID = 'ClosingStockFileFormat'", conn);
                    qresult = cmd.ExecuteScalar();
                    if (qresult != null && qresult != System.DBNull.Value)
                    {
                        ClosingStockFileFormat = qresult.ToString();
                    }
                    else
                    {
                        flagAllSettings = false;
                        strMissingSettings += "ClosingStockFileFormat, ";
                    }
                    if (isDebugMode) txtToDt.WriteToAppLogFile("startProcess ", " Value of settings ClosingStockFileFormat - " + ClosingStockFileFormat);

                    // These INFORMATION_SCHEMA and sys.procedures checks mark a missing table or
                    // procedure as a missing setting. That stops the run before any query that
                    // depends on them.
                    cmd = new OdbcCommand("SELECT COUNT(*) FROM INFORMATION_SCHEMA.TABLES WHERE  TABLE_NAME = 'FileTypeMaster'", conn);
                    // COUNT(*) always returns a row, so the null test is only a guard. A count of
                    // 0 means the table is absent and inspection is blocked.
                    qresult = cmd.ExecuteScalar();
                    if (qresult != null && qresult != System.DBNull.Value)
                    {
                        if (int.Parse(qresult.ToString()) == 0)
                        {
                            flagAllSettings = false;
                            strMissingSettings += "Table:FileTypeMaster, ";
                        }
                    }

                    cmd = new OdbcCommand("SELECT COUNT(*) FROM INFORMATION_SCHEMA.TABLES WHERE  TABLE_NAME = 'DistributorFileTypeSettings'", conn);
                    qresult = cmd.ExecuteScalar();
                    if (qresult != null && qresult != System.DBNull.Value)
                    {
                        if (int.Parse(qresult.ToString()) == 0)
                        {
                            flagAllSettings = false;
                            strMissingSettings += "Table:DistributorFileTypeSettings, ";
                        }
                    }

                    cmd = new OdbcCommand("SELECT COUNT(*) FROM INFORMATION_SCHEMA.TABLES WHERE  TABLE_NAME = 'FileWiseHashCode'", conn);
                    qresult = cmd.ExecuteScalar();
                    if (qresult != null && qresult != System.DBNull.Value)
                    {
                        if (int.Parse(qresult.ToString()) == 0)
                        {
                            flagAllSettings = false;
                            strMissingSettings += "Table:FileWiseHashCode, ";
                        }
                    }

                    cmd = new OdbcCommand("SELECT COUNT(*) FROM INFORMATION_SCHEMA.TABLES WHERE  TABLE_NAME = 'SPLITFILEINFO'", conn);
                    qresult = cmd.ExecuteScalar();
                    if (qresult != null && qresult != System.DBNull.Value)
                    {
                        if (int.Parse(qresult.ToString()) == 0)
                        {
                            flagAllSettings = false;
                            strMissingSettings += "Table:SPLITFILEINFO, ";
                        }
                    }

                    // sys.procedures lists stored procedures of the connected database, so a count
                    // of 0 means the approval procedure is missing there.
                    cmd = new OdbcCommand("select COUNT(*) from sys.procedures where NAME='prUpdateFileImportApproval'", conn);
                    qresult = cmd.ExecuteScalar();
                    if (qresult != null && qresult != System.DBNull.Value)
                    {
                        if (int.Parse(qresult.ToString()) == 0)
                        {
                            flagAllSettings = false;
                            strMissingSettings += "Proceudre:prUpdateFileImportApproval, ";
                        }
                    }

                    // COMPANYALIAS is optional, because a missing row does not clear
                    // flagAllSettings. It still prefixes every file-name pattern below, so if it
                    // stays empty those patterns match far more loosely.
                    cmd = new OdbcCommand("SELECT NAME FROM SETTINGS WHERE ID = 'COMPANYALIAS'", conn);
                    // ExecuteScalar overwrites COMPANYALIAS only when a value comes back.
                    // Otherwise the field keeps whatever value it already had.
                    qresult = cmd.ExecuteScalar();
                    if (qresult != null && qresult != System.DBNull.Value)
                    {
                        COMPANYALIAS = qresult.ToString();
                    }
                    if (isDebugMode) txtToDt.WriteToAppLogFile("startProcess ", " Value of settings COMPANYALIAS - " + COMPANYALIAS);

                    // When true, IsTemplateImporting makes the non-bulk SERVER path move
                    // <alias>_*_TEMPLATE*.txt files to TemplateImportPath before any file count is
                    // taken.
                    cmd = new OdbcCommand("SELECT NAME FROM SETTINGS WHERE ID = 'IsTemplateImporting'", conn);
                    qresult = cmd.ExecuteScalar();
                    if (qresult != null && qresult != System.DBNull.Value)
                    {
                        IsTemplateImporting = Boolean.Parse(qresult.ToString());
                    }
                    else
                    {
                        flagAllSettings = false;
                        strMissingSettings += "IsTemplateImporting, ";
                    }
                    if (isDebugMode) txtToDt.WriteToAppLogFile("startProcess ", " Value of settings IsTemplateImporting - " + IsTemplateImporting.ToString());


                    // When true, InactiveDistributors lets inactive distributors be inspected.
                    // When false, the distributor queries add IsActive='true', and the files of
                    // inactive distributors are later moved to InactiveDistributorPath.
                    cmd = new OdbcCommand("SELECT NAME FROM SETTINGS WHERE ID = 'InactiveDistributors'", conn);
                    qresult = cmd.ExecuteScalar();
                    if (qresult != null && qresult != System.DBNull.Value)
                    {
                        InactiveDistributors = Boolean.Parse(qresult.ToString());
                    }
                    else
                    {
                        flagAllSettings = false;
                        strMissingSettings += "InactiveDistributors, ";
                    }
                    if (isDebugMode) txtToDt.WriteToAppLogFile("startProcess ", " Value of settings InactiveDistributors - " + InactiveDistributors.ToString());


                    // TemplateImportPath must exist even when IsTemplateImporting is false,
                    // because the folder test runs regardless of that flag.
                    cmd = new OdbcCommand("SELECT NAME FROM SETTINGS WHERE ID = 'TemplateImportPath'", conn);
                    qresult = cmd.ExecuteScalar();
                    if (qresult != null && qresult != System.DBNull.Value)
                    {
                        TemplateImportPath = qresult.ToString();
                    }
                    else
                    {
                        flagAllSettings = false;
                        strMissingSettings += "TemplateImportPath, ";
                    }
                    if (!Directory.Exists(TemplateImportPath))
                    {
                        flagAllFoldersExist = false;
                        strMissingFolders = strMissingFolders + "," + TemplateImportPath;
                    }
                    if (isDebugMode) txtToDt.WriteToAppLogFile("startProcess ", " Value of settings TemplateImportPath - " + TemplateImportPath);


                    // InactiveDistributorPath receives files of inactive distributors when
                    // InactiveDistributors is false.
                    cmd = new OdbcCommand("SELECT NAME FROM SETTINGS WHERE ID = 'InactiveDistributorPath'", conn);
                    qresult = cmd.ExecuteScalar();
                    if (qresult != null && qresult != System.DBNull.Value)
                    {
                        InactiveDistributorPath = qresult.ToString();
                    }
                    else
                    {
                        flagAllSettings = false;
                        strMissingSettings += "InactiveDistributorPath, ";
                    }
                    if (!Directory.Exists(InactiveDistributorPath))
                    {
                        flagAllFoldersExist = false;
                        strMissingFolders = strMissingFolders + "," + InactiveDistributorPath;
                    }
                    if (isDebugMode) txtToDt.WriteToAppLogFile("startProcess ", " Value of settings InactiveDistributorPath - " + InactiveDistributorPath);


                    // MovedReceiveIncompleteSets receives files of sets whose counts do not match
                    // NoOfFiles, or whose expected names are not all present.
                    cmd = new OdbcCommand("SELECT NAME FROM SETTINGS WHERE ID = 'MovedReceiveIncompleteSets'", conn);
                    qresult = cmd.ExecuteScalar();
                    if (qresult != null && qresult != System.DBNull.Value)
                    {
                        MovedReceiveIncompleteSets = qresult.ToString();
                    }
                    else
                    {
                        flagAllSettings = false;
                        strMissingSettings += "MovedReceiveIncompleteSets, ";
                    }
                    if (!Directory.Exists(MovedReceiveIncompleteSets))
                    {
                        flagAllFoldersExist = false;
                        strMissingFolders = strMissingFolders + "," + MovedReceiveIncompleteSets;
                    }
                    if (isDebugMode) txtToDt.WriteToAppLogFile("startProcess ", " Value of settings MovedReceiveIncompleteSets - " + MovedReceiveIncompleteSets);

                    // MovedClosingStockFiles receives every *_CLOSINGSTOCK.txt still in the
                    // receive folder when the SERVER inspection ends.
                    cmd = new OdbcCommand("SELECT NAME FROM SETTINGS WHERE ID = 'MovedClosingStockFiles'", conn);
                    qresult = cmd.ExecuteScalar();
                    if (qresult != null && qresult != System.DBNull.Value)
                    {
                        MovedClosingStockFiles = qresult.ToString();
                    }
                    else
                    {
                        flagAllSettings = false;
                        strMissingSettings += "MovedClosingStockFiles, ";
                    }
                    if (!Directory.Exists(MovedClosingStockFiles))
                    {
                        flagAllFoldersExist = false;
                        strMissingFolders = strMissingFolders + "," + MovedClosingStockFiles;
                    }
                    if (isDebugMode) txtToDt.WriteToAppLogFile("startProcess ", " Value of settings MovedClosingStockFiles - " + MovedClosingStockFiles);

                    // MovedOtherFiles receives any file from the snapshot list that is still on
                    // disk when the SERVER inspection ends.
                    cmd = new OdbcCommand("SELECT NAME FROM SETTINGS WHERE ID = 'MovedOtherFiles'", conn);
                    qresult = cmd.ExecuteScalar();
                    if (qresult != null && qresult != System.DBNull.Value)
                    {
                        MovedOtherFiles = qresult.ToString();
                    }
                    else
                    {
                        flagAllSettings = false;
                        strMissingSettings += "MovedOtherFiles, ";
                    }
                    if (!Directory.Exists(MovedOtherFiles))
                    {
                        flagAllFoldersExist = false;
                        strMissingFolders = strMissingFolders + "," + MovedOtherFiles;
                    }
                    if (isDebugMode) txtToDt.WriteToAppLogFile("startProcess ", " Value of settings MovedOtherFiles - " + MovedOtherFiles);

                    // MovedBlankFiles must exist for inspection to start on either path.
                    cmd = new OdbcCommand("SELECT NAME FROM SETTINGS WHERE ID = 'MovedBlankFiles'", conn);
                    qresult = cmd.ExecuteScalar();
                    if (qresult != null && qresult != System.DBNull.Value)
                    {
                        MovedBlankFiles = qresult.ToString();
                    }
                    else
                    {
                        flagAllSettings = false;
                        strMissingSettings += "MovedBlankFiles, ";
                    }
                    if (!Directory.Exists(MovedBlankFiles))
                    {
                        flagAllFoldersExist = false;
                        strMissingFolders = strMissingFolders + "," + MovedBlankFiles;
                    }
                    if (isDebugMode) txtToDt.WriteToAppLogFile("startProcess ", " Value of settings MovedBlankFiles - " + MovedBlankFiles);

                    // CLOSINGFILEPATH must also exist for inspection to start on either path.
                    cmd = new OdbcCommand("SELECT NAME FROM SETTINGS WHERE ID = 'CLOSINGFILEPATH'", conn);
                    qresult = cmd.ExecuteScalar();
                    if (qresult != null && qresult != System.DBNull.Value)
                    {
                        CLOSINGFILEPATH = qresult.ToString();
                    }
                    else
                    {
                        flagAllSettings = false;
                        strMissingSettings += "CLOSINGFILEPATH, ";
                    }
                    if (!Directory.Exists(CLOSINGFILEPATH))
                    {
                        flagAllFoldersExist = false;
                        strMissingFolders = strMissingFolders + "," + CLOSINGFILEPATH;
                    }
                    if (isDebugMode) txtToDt.WriteToAppLogFile("startProcess ", " Value of settings CLOSINGFILEPATH - " + CLOSINGFILEPATH);

                    // When true, IsCreateZipForMailData makes each accepted distributor's files be
                    // passed to Zip with MailUploadedData as the target before import.
                    cmd = new OdbcCommand("SELECT NAME FROM SETTINGS WHERE ID = 'IsCreateZipForMailData'", conn);
                    qresult = cmd.ExecuteScalar();
                    if (qresult != null && qresult != System.DBNull.Value)
                    {
                        IsCreateZipForMailData = Boolean.Parse(qresult.ToString());
                    }
                    else
                    {
                        flagAllSettings = false;
                        strMissingSettings += "IsCreateZipForMailData, ";
                    }
                    if (isDebugMode) txtToDt.WriteToAppLogFile("startProcess ", " Value of settings IsCreateZipForMailData - " + IsCreateZipForMailData.ToString());

                    cmd = new OdbcCommand("SELECT NAME FROM SETTINGS WHERE ID = 'IsCustomerLinkWithoutLocation'", conn);
                    qresult = cmd.ExecuteScalar();
                    if (qresult != null && qresult != System.DBNull.Value)
                    {
                        IsCustomerLinkWithoutLocation = Boolean.Parse(qresult.ToString());
                        // The same flag is copied onto txtToDt, so code inside that helper sees
                        // the value loaded here.
                        txtToDt.IsCustomerLinkWithoutLocation = IsCustomerLinkWithoutLocation;
                    }
                    else
                    {
                        flagAllSettings = false;
                        strMissingSettings += "IsCustomerLinkWithoutLocation, ";
                    }
                    if (isDebugMode) txtToDt.WriteToAppLogFile("startProcess ", " Value of settings IsCustomerLinkWithoutLocation - " + IsCustomerLinkWithoutLocation.ToString());

                    // MailUploadedData is the Zip target. It must exist even when zipping is off,
                    // because the folder test does not depend on IsCreateZipForMailData.
                    cmd = new OdbcCommand("SELECT NAME FROM SETTINGS WHERE ID = 'MailUploadedData'", conn);
                    qresult = cmd.ExecuteScalar();
                    if (qresult != null && qresult != System.DBNull.Value)
                    {
                        MailUploadedData = qresult.ToString();
                    }
                    else
                    {
                        flagAllSettings = false;
                        strMissingSettings += "MailUploadedData, ";
                    }
                    if (!Directory.Exists(MailUploadedData))
                    {
                        flagAllFoldersExist = false;
                        strMissingFolders = strMissingFolders + "," + MailUploadedData;
                    }
                    if (isDebugMode) txtToDt.WriteToAppLogFile("startProcess ", " Value of settings MailUploadedData - " + MailUploadedData);

                    // When true, IsAlertSystem adds monitoring entries through ProcessDML at the
                    // start and end of the SERVER inspection and in the outer catch.
                    cmd = new OdbcCommand("SELECT NAME FROM SETTINGS WHERE ID = 'IsAlertSystem'", conn);
                    qresult = cmd.ExecuteScalar();
                    if (qresult != null && qresult != System.DBNull.Value)
                    {
                        IsAlertSystem = Boolean.Parse(qresult.ToString());
                    }
                    else
                    {
                        flagAllSettings = false;
                        strMissingSettings += "IsAlertSystem, ";
                    }
                    // conn is closed once all settings are read. Later blocks reopen it only when
                    // they need it.
                    conn.Close();
                    if (isDebugMode) txtToDt.WriteToAppLogFile("startProcess ", " Value of settings IsAlertSystem - " + IsAlertSystem.ToString());

                }

                // The main work runs only when RunningInstance returns null. Otherwise the pass
                // just logs "Application Already Running".
                if (RunningInstance() == null)
                {
                    // Update IsRunning flag
                    if (!string.IsNullOrEmpty(sqlConString))
                    {
                        // This marks the tool as running in HelpDesk_ProjectInformation. The
                        // matching reset to 0 is in the SERVER branch below and again in the
                        // finally block.
                        strQuery = "Update HelpDesk_ProjectInformation set Running_Status = 1,LastRun_StartDateTime=Getdate(),LastRun_EndDateTime=NULL where Info_Key = 'SelsalixFileInspectionTool'";
                        // The using block disposes the connection, which closes it, even when the
                        // update throws.
                        using (SqlConnection sqlConn = new SqlConnection(sqlConString))
                        {
                            sqlConn.Open();
                            SqlCommand sqlCmdIsrunning = new SqlCommand(strQuery, sqlConn);
                            txtToDt.WriteToLogFile("MainForm.cs : StartProcess() Running_Status and LastRun_StartDateTime of SelsalixFileInspectionTool   : ", strQuery);
                            // CommandTimeout = 0 means wait forever. A blocked table stalls the
                            // run instead of failing it.
                            sqlCmdIsrunning.CommandTimeout = 0;
                            sqlCmdIsrunning.ExecuteNonQuery();
                        }
                    }

                    // Reset here so that when ConnectionString is empty and FITBulkImport is never
                    // read, the non-bulk branch is chosen.
                    isExecuteFITDataToDBTransfer = "False";
                    OdbcCommand cmd1;
                    object qresult1;
                    // strFileExt starts at "txt", so files are still filtered by extension when
                    // FileExtensionApplicableForIFIBulkImport has no row.
                    string strFileExt = "txt";

                    // Inspection runs only if every required setting was found and every checked
                    // folder exists. Otherwise the missing lists are logged and nothing is moved.
                    if (flagAllFoldersExist && flagAllSettings)
                    {
                        // IMPORTAT is set to "SERVER" first, so the finally block resets the
                        // running status even on the bulk-import path. The non-bulk path may
                        // overwrite it from the XML.
                        IMPORTAT = "SERVER";

                        // strDateWiseInspectedFileBackupPath is a field. It is cleared so that a
                        // path built by an earlier call is not extended with another date level.
                        strDateWiseInspectedFileBackupPath = string.Empty;
                        
                        if (!string.IsNullOrEmpty(ConString))
                        {
                            // conn1 is opened only when ConnectionString is set. With no ODBC
                            // string, FITBulkImport keeps "False" and the non-bulk branch runs.
                            conn1.Open();

                            cmd1 = new OdbcCommand("SELECT NAME FROM SETTINGS WHERE ID = 'FITBulkImport'", conn1);
                            qresult1 = cmd1.ExecuteScalar();
                            if (qresult1 != null && qresult1 != System.DBNull.Value)
                            {
                                // The raw text is stored. The test below upper-cases it, so
                                // "true", "TRUE" and "True" all select the bulk path, and anything
                                // else, including an empty value, selects the other one.
                                isExecuteFITDataToDBTransfer = qresult1.ToString();
                            }
                            conn1.Close();
                            if (isDebugMode)
                            {
                                txtToDt.WriteToLogFile("startProcess() ", " Value of setting FITBulkImport - " + isExecuteFITDataToDBTransfer);
                            }
                        }

                        // FITBulkImport chooses the branch. If it is "TRUE" in any case, files are
                        // staged into IMP_StagingData and the stored procedures run. Any other
                        // value uses the older file-set inspection in the else branch.
                        if (!string.IsNullOrEmpty(isExecuteFITDataToDBTransfer) && isExecuteFITDataToDBTransfer.ToUpper() == "TRUE")
                        {
                            conn1.Open();
                            // DateWiseInspectedFileBackupPath is the root of the dated backup tree
                            // built below, where every successfully staged file is copied.
                            OdbcCommand cmd = new OdbcCommand("SELECT NAME FROM SETTINGS WHERE ID = 'DateWiseInspectedFileBackupPath'", conn1);
                            object qresult = cmd.ExecuteScalar();
                            conn1.Close();
                            if (qresult != null && qresult != System.DBNull.Value)
                            {
                                strDateWiseInspectedFileBackupPath = qresult.ToString();
                            }
                            else
                            {
                                txtToDt.WriteToLogFile("startProcess() ", "Settings does not Exist for key - DateWiseInspectedFileBackupPath :" + strDateWiseInspectedFileBackupPath);                                
                                // This return skips the rest of the pass, but the finally block
                                // still runs and exits the application.
                                return;
                            }
                            if (!string.IsNullOrEmpty(strDateWiseInspectedFileBackupPath) && !Directory.Exists(strDateWiseInspectedFileBackupPath))
                            {
                                txtToDt.WriteToLogFile("startProcess() ", " DateWiseInspectedFileBackup Folder does not Exist on :" + strDateWiseInspectedFileBackupPath);
                                return;
                            }

                            if (isDebugMode) txtToDt.WriteToAppLogFile("startProcess() ", " Value of settings MailUploadedData - " + MailUploadedData);

                            // The date parts come from the local clock. MMM gives the abbreviated
                            // month name of the current culture, so the folder names depend on the
                            // machine's culture settings.
                            DateTime CurrentSystemDate = DateTime.Now;
                            int CurrentYear = CurrentSystemDate.Year;
                            string yearInWordName = CurrentYear.ToString();
                            string monthInWordName = CurrentSystemDate.ToString("MMM");
                            string dateInWordName = CurrentSystemDate.ToString("ddMMMyyyy");
                            // The backup path is built as <root><yyyy>\<MMM>\<ddMMMyyyy>, for
                            // example root + "2024\Nov\27Nov2024". Because the year is appended
                            // without a separator, the stored root must end with a path separator.
                            strDateWiseInspectedFileBackupPath = strDateWiseInspectedFileBackupPath + yearInWordName;
                            if (!Directory.Exists(strDateWiseInspectedFileBackupPath))
                            {
                                // CreateDirectory also creates any missing parent and does nothing
                                // when the folder already exists, so each level needs only its own
                                // test.
                                Directory.CreateDirectory(strDateWiseInspectedFileBackupPath);
                            }
                            strDateWiseInspectedFileBackupPath = strDateWiseInspectedFileBackupPath + "\\" + monthInWordName;
                            if (!Directory.Exists(strDateWiseInspectedFileBackupPath))
                            {
                                Directory.CreateDirectory(strDateWiseInspectedFileBackupPath);
                            }
                            strDateWiseInspectedFileBackupPath = strDateWiseInspectedFileBackupPath + "\\" + dateInWordName;
                            if (!Directory.Exists(strDateWiseInspectedFileBackupPath))
                            {
                                Directory.CreateDirectory(strDateWiseInspectedFileBackupPath);
                            }
                            
                            // On the bulk path the folder scanned is always ReceivePath, not the
                            // XML FOLDERPATH used by the other branch.
                            FOLDERPATH = ReceivePath;
                            di = new DirectoryInfo(FOLDERPATH);
                            
                            conn1.Open();
                            cmd1 = new OdbcCommand("SELECT NAME FROM SETTINGS WHERE ID = 'IMPORTINGPROCESS'", conn1);
                            qresult1 = cmd1.ExecuteScalar();
                            if (qresult1 != null && qresult1 != System.DBNull.Value)
                            {
                                strIMPORTINGPROCESS = qresult1.ToString();
                            }
                            conn1.Close();
                            
                            // IMPORTINGPROCESS "0" means no import is in progress. Any other
                            // value, or a missing setting that leaves the previous value, skips
                            // this run's work.
                            if (strIMPORTINGPROCESS == "0")
                            {
                                // The matching ***End*** line is written by the finally block,
                                // which runs even after one of the early returns below.
                                txtToDt.WriteToLogFile("startProcess ", " FIT Tool run for FITBulkImport - ***Start***");

                                conn1.Open();
                                // ExecuteProcedureForFITBulkImport decides whether the four PrIMP
                                // procedures and the history move run after staging. A missing row
                                // leaves the field's earlier value, and an empty string throws in
                                // Convert.ToBoolean.
                                cmd1 = new OdbcCommand("SELECT NAME FROM SETTINGS WHERE ID = 'ExecuteProcedureForFITBulkImport'", conn1);
                                qresult1 = cmd1.ExecuteScalar();
                                if (qresult1 != null && qresult1 != System.DBNull.Value)
                                {
                                    // ExecuteProcedureForFITBulkImport is trimmed before parsing.
                                    // It must be "true" or "false", or Convert.ToBoolean throws.
                                    isExecuteProcedureForFITBulkImport = Convert.ToBoolean(qresult1.ToString().Trim());
                                }
                                conn1.Close(); 

                                // Each setting is read on a freshly opened conn1 that is closed
                                // right after, so no read leaves the connection open for the next
                                // one.
                                if (conn1.State == ConnectionState.Closed)
                                {
                                    conn1.Open();
                                }
                                strFileExt = "txt";
                                // The extension list defaults to "txt". It is tested with
                                // Contains, so a setting such as "txt,csv" accepts both
                                // extensions, and it also accepts any extension that is a
                                // substring of the list.
                                strQuery = "Select Name from Settings where Id = 'FileExtensionApplicableForIFIBulkImport'";
                                cmd1 = new OdbcCommand(strQuery, conn1);
                                qresult1 = cmd1.ExecuteScalar();
                                if (qresult1 != null && qresult1 != System.DBNull.Value)
                                {
                                    strFileExt = qresult1.ToString();
                                }
                                conn1.Close();
                                if (conn1.State == ConnectionState.Closed)
                                {
                                    conn1.Open();
                                }
                                // ReadyFilesForInspectionPath is where each staged file is copied,
                                // and it is the first folder given to
                                // MoveFilesFromReadyFilesForInspection.
                                strQuery = "Select Name from Settings where Id = 'ReadyFilesForInspectionPath'";
                                cmd1 = new OdbcCommand(strQuery, conn1);
                                qresult1 = cmd1.ExecuteScalar();
                                conn1.Close();

                                if (qresult1 != null && qresult1 != System.DBNull.Value)
                                {
                                    strReadyFilesForInspection = qresult1.ToString();
                                }
                                else
                                {
                                    txtToDt.WriteToLogFile("startProcess() ", "Settings does not Exist for key - ReadyFilesForInspectionPath :" + strReadyFilesForInspection);                                    
                                    // Returning here skips all staging. Because IMPORTAT was set
                                    // to "SERVER" earlier, the finally block still resets the
                                    // running status before exiting.
                                    return;
                                }
                                // An empty folder value gets past this check. Later Path.Combine
                                // or string concatenation then resolves against the current
                                // directory.
                                if (!string.IsNullOrEmpty(strReadyFilesForInspection) && !Directory.Exists(strReadyFilesForInspection))
                                {
                                    txtToDt.WriteToLogFile("startProcess() ", " ReadyFilesForInspection Folder does not Exist on :" + strReadyFilesForInspection);                                    
                                    return;
                                }

                                if (conn1.State == ConnectionState.Closed)
                                {
                                    conn1.Open();
                                }
                                // InspectedFilesPath, with an s, is a separate row from the
                                // InspectedFilePath loaded earlier. This one is passed to
                                // MoveFilesFromReadyFilesForInspection.
                                strQuery = "Select Name from Settings where Id = 'InspectedFilesPath'";
                                cmd1 = new OdbcCommand(strQuery, conn1);
                                qresult1 = cmd1.ExecuteScalar();
                                conn1.Close();

                                if (qresult1 != null && qresult1 != System.DBNull.Value)
                                {
                                    strInspectedFileLocation = qresult1.ToString();
                                }
                                else
                                {
                                    txtToDt.WriteToLogFile("startProcess() ", "Settings does not Exist for key - InspectedFilesPath :" + strInspectedFileLocation);                                    
                                    return;
                                }
                                if (!string.IsNullOrEmpty(strInspectedFileLocation) && !Directory.Exists(strInspectedFileLocation))
                                {
                                    txtToDt.WriteToLogFile("startProcess() ", " InspectedFilesPath Folder does not Exist on :" + strInspectedFileLocation);                                    
                                    return;
                                }

                                if (conn1.State == ConnectionState.Closed)
                                {
                                    conn1.Open();
                                }
                                // ExceptionFilesPath receives every file that fails the staging
                                // test, and every file that throws while being staged.
                                strQuery = "Select Name from Settings where Id = 'ExceptionFilesPath'";
                                cmd1 = new OdbcCommand(strQuery, conn1);
                                qresult1 = cmd1.ExecuteScalar();
                                conn1.Close();
                                if (qresult1 != null && qresult1 != System.DBNull.Value)
                                {
                                    strExceptionFilesLocation = qresult1.ToString();
                                }
                                else
                                {
                                    txtToDt.WriteToLogFile("startProcess() ", "Settings does not Exist for key - ExceptionFilesPath :" + strExceptionFilesLocation);                                    
                                    return;
                                }
                                if (!string.IsNullOrEmpty(strExceptionFilesLocation) && !Directory.Exists(strExceptionFilesLocation))
                                {
                                    txtToDt.WriteToLogFile("startProcess() ", " ExceptionFilesPath Folder does not Exist on :" + strExceptionFilesLocation);
                                    return;
                                }

                                if (conn1.State == ConnectionState.Closed)
                                {
                                    conn1.Open();
                                }
                                // RejectedOldImportPath is passed to
                                // MoveFilesFromReadyFilesForInspection together with the ready,
                                // inspected and whole-file folders.
                                strQuery = "Select Name from Settings where Id = 'RejectedOldImportPath'";
                                cmd1 = new OdbcCommand(strQuery, conn1);
                                qresult1 = cmd1.ExecuteScalar();
                                conn1.Close();
                                if (qresult1 != null && qresult1 != System.DBNull.Value)
                                {
                                    strOldImportedFilesLocation = qresult1.ToString();
                                }
                                else
                                {
                                    txtToDt.WriteToLogFile("startProcess() ", "Settings does not Exist for key - RejectedOldImportPath :" + strOldImportedFilesLocation);                                    
                                    return;
                                }
                                if (!string.IsNullOrEmpty(strOldImportedFilesLocation) && !Directory.Exists(strOldImportedFilesLocation))
                                {
                                    txtToDt.WriteToLogFile("startProcess() ", " RejectedOldImportPath Folder does not Exist on :" + strOldImportedFilesLocation);
                                    return;
                                }

                                if (conn1.State == ConnectionState.Closed)
                                {
                                    conn1.Open();
                                }
                                // WholeFileBackupPath is the last of the four folders given to
                                // MoveFilesFromReadyFilesForInspection.
                                strQuery = "Select Name from Settings where Id = 'WholeFileBackupPath'";
                                cmd1 = new OdbcCommand(strQuery, conn1);
                                qresult1 = cmd1.ExecuteScalar();
                                conn1.Close();
                                if (qresult1 != null && qresult1 != System.DBNull.Value)
                                {
                                    strWholeFileBackupLocation = qresult1.ToString();
                                }
                                else
                                {
                                    txtToDt.WriteToLogFile("startProcess() ", "Settings does not Exist for key - WholeFileBackupPath :" + strWholeFileBackupLocation);                                    
                                    return;
                                }

                                if (!string.IsNullOrEmpty(strWholeFileBackupLocation) && !Directory.Exists(strWholeFileBackupLocation))
                                {
                                    txtToDt.WriteToLogFile("startProcess() ", " WholeFileBackupPath Folder does not Exist on :" + strWholeFileBackupLocation);
                                    return;
                                }

                                if (conn1.State == ConnectionState.Closed)
                                {
                                    conn1.Open();
                                }
                                // The folder from this row is the source of the history step after
                                // the procedures. Each file there gets an
                                // IMP_DistributorDataUploadHistory row and is then moved on.
                                strQuery = "Select Name from Settings where Id = 'Selsalix80FileBackupPath'";
                                cmd1 = new OdbcCommand(strQuery, conn1);
                                qresult1 = cmd1.ExecuteScalar();
                                conn1.Close();
                                if (qresult1 != null && qresult1 != System.DBNull.Value)
                                {
                                    strSelsalix80FileBackupLocation = qresult1.ToString();
                                }
                                else
                                {
                                    txtToDt.WriteToLogFile("startProcess() ", "Settings does not Exist for key - Selsalix80FileBackupPath :" + strQuery);                                    
                                    return;
                                }
                                if (!string.IsNullOrEmpty(strSelsalix80FileBackupLocation) && !Directory.Exists(strSelsalix80FileBackupLocation))
                                {
                                    txtToDt.WriteToLogFile("startProcess() ", " Selsalix80FileBackupPath Folder does not Exist on :" + strSelsalix80FileBackupLocation);
                                    return;
                                }

                                if (conn1.State == ConnectionState.Closed)
                                {
                                    conn1.Open();
                                }
                                // The historical folder receives each file from the previous
                                // folder after its history row is written, renamed with a
                                // yyyyMMddHHmmss suffix before the extension.
                                strQuery = "Select Name from Settings where Id = 'Selsalix80HistoricalFileBackupPath'";
                                cmd1 = new OdbcCommand(strQuery, conn1);
                                qresult1 = cmd1.ExecuteScalar();
                                conn1.Close();
                                if (qresult1 != null && qresult1 != System.DBNull.Value)
                                {
                                    strSelsalix80HistoricalFileBackupLocation = qresult1.ToString();
                                }
                                else
                                {
                                    txtToDt.WriteToLogFile("startProcess() ", "Settings does not Exist for key - Selsalix80HistoricalFileBackupPath :" + strQuery);                                    
                                    return;
                                }
                                if (!string.IsNullOrEmpty(strSelsalix80HistoricalFileBackupLocation) && !Directory.Exists(strSelsalix80HistoricalFileBackupLocation))
                                {
                                    txtToDt.WriteToLogFile("startProcess() ", " Selsalix80HistoricalFileBackupPath Folder does not Exist on :" + strSelsalix80HistoricalFileBackupLocation);
                                    return;
                                }

                                strQuery = string.Empty;
                                var strTextFileName = string.Empty;
                                var strInsert = string.Empty;
                                var strFileSize = string.Empty;
                                var strClientAlias = string.Empty;
                                var strDistributorErpCode = string.Empty;
                                var strFileErpCode = string.Empty;
                                // dsIMP_StagingData ends up holding two tables. The first is the
                                // empty IMP_StagingData schema, and the second is the rows of
                                // VW_IMP_IFIDistributorList.
                                DataSet dsIMP_StagingData = new DataSet();
                                DataTable dtStagingData = new DataTable();
                                DataTable dtIFIDistributorList = new DataTable();
                                DataRow[] drDistributorFound = null;
                                // iSessionIdStagingData groups all staging rows and file records
                                // written in this run under one session id, computed from the
                                // table's current maximum.
                                int iSessionIdStagingData = 0;
                                // intSessionIdActivityLog is a field, so the outer catch can write
                                // its END row under the same session id as the START row written
                                // here.
                                intSessionIdActivityLog = 0;
                                // isRow records whether the current file's first line is a
                                // DATERANGE line. It decides how the range columns of the file
                                // record are filled.
                                bool isRow = false;
                                
                                // The search pattern is <alias>_*_*.* and the middle token becomes
                                // the ERP code. For example, "ABC_D001_SALES.txt" gives D001.
                                // Codes are wrapped in [ ] so that Contains matches whole codes
                                // instead of prefixes.
                                foreach (FileInfo item in di.GetFileSystemInfos(COMPANYALIAS + "_*_*.*"))
                                {
                                    // For ABC_D001_SALES.txt, the first Substring leaves
                                    // D001_SALES.txt and the second leaves D001, the text between
                                    // the first two underscores.
                                    strFileErpCode = item.Name.Substring(item.Name.IndexOf('_') + 1);
                                    strFileErpCode = strFileErpCode.Substring(0, strFileErpCode.IndexOf('_'));
                                    strFileErpCode = "[" + strFileErpCode + "]";
                                    // Without the brackets, a code such as D00 would be found
                                    // inside 'D001' and skipped. With them, [D00] is not a
                                    // substring of '[D001]', so both codes are listed.
                                    if (!strErpCodeList.Contains(strFileErpCode))
                                    {
                                        // Quotes are doubled because the list is pasted directly
                                        // into the SQL IN clause below.
                                        strErpCodeList = strErpCodeList + "'" + strFileErpCode.Replace("'", "''") + "',";
                                    }
                                }

                                // The [ ] markers were needed only for the duplicate test. After
                                // they are removed, the list reads like 'D001','D002',.
                                strErpCodeList = strErpCodeList.Replace("[", "");
                                strErpCodeList = strErpCodeList.Replace("]", "");

                                // For each file of the primary type, the code appends its value
                                // again with no duplicate check. Repeated IN entries do not change
                                // the result.
                                foreach (FileInfo item in di.GetFileSystemInfos(COMPANYALIAS + "_" + strCMP_PRIMARYFILE + "*.*"))
                                {
                                    // Each primary-type file adds the setting value itself, such
                                    // as 'PRIMARY'. The IN clause then matches it against
                                    // pdistributor.ERPCode like a distributor code.
                                    strErpCodeList = strErpCodeList + "'" + strCMP_PRIMARYFILE + "',";
                                }

                                if (!string.IsNullOrEmpty(strErpCodeList))
                                {
                                    // This drops the trailing comma so the IN list is valid SQL.
                                    strErpCodeList = strErpCodeList.Substring(0, strErpCodeList.Length - 1);
                                }

                                // An empty list means no file in the receive folder matched the
                                // naming pattern. The else branch then logs a START and END
                                // activity pair noting zero files.
                                if (strErpCodeList != "")
                                {
                                    // Both connections must be open. conn carries the distributor
                                    // reader, and conn1 carries the settings query run for each
                                    // distributor while that reader is open.
                                    if (conn1.State == ConnectionState.Closed)
                                    {
                                        conn1.Open();
                                    }

                                    if (conn.State == ConnectionState.Closed)
                                    {
                                        conn.Open();
                                    }
                                    // The base query joins pdistributor to
                                    // DistributorFileTypeSettings, so only distributors that have
                                    // a file-type settings row are returned. The optional filters
                                    // below narrow it further.
                                    string strDist = "select pdistributor.distributorid,erpcode,distributor from pdistributor,DistributorFileTypeSettings  where  DistributorFileTypeSettings.distributorid= pdistributor.distributorid  ";
                                    if (flagApplyCutOffDateDiff)
                                        strDist += " and DistributorFileTypeSettings.IsDifferentialImport = 'true' ";
                                    if (!InactiveDistributors)
                                        strDist += " and  pdistributor.IsActive='true' ";
                                    
                                        // The IN list comes from file names in the receive folder,
                                        // so only distributors that actually sent files are
                                        // listed.
                                        strDist = strDist + " and pdistributor.ERPCode in (" + strErpCodeList + ")";

                                    // The UNION adds a pseudo-distributor with id 000000000000000,
                                    // whose code and name are both strCMP_PRIMARYFILE. Its
                                    // settings are then looked up under that padded id.
                                    strDist = strDist + " union select '000000000000000' ,'" + strCMP_PRIMARYFILE + "','" + strCMP_PRIMARYFILE + "' from pdistributor,DistributorFileTypeSettings  where DistributorFileTypeSettings.distributorid='000000000000000'  order by pdistributor.distributorid";

                                    cmd = new OdbcCommand(strDist, conn);
                                    txtToDt.WriteToLogFile("startProcess() ", "Info -> Check required Distributor exist in database:" + strDist);
                                    // Each row is either a distributor that sent files and has a
                                    // settings row, or the primary-file pseudo-distributor added
                                    // by the union.
                                    OdbcDataReader reader = cmd.ExecuteReader();
                                    while (reader.Read())
                                    {
                                        // The per-distributor fields are reset for every row, so
                                        // values from the previous distributor do not carry over.
                                        isNonFWHCImportStart = false;
                                        strDiffCutOffDate = "";
                                        returnPeriodFlag = true;
                                        isDiffImportDist = false;
                                        isFileForDiff = false;
                                        isFileForOld = false;
                                        distName = reader["distributor"].ToString();
                                        DIST_ERPCODE = reader["erpcode"].ToString();
                                        currentErpCode = DIST_ERPCODE;
                                        // The id goes through int.Parse to strip leading zeros,
                                        // and PadLeft(15,'0') restores the 15-digit form that
                                        // DistributorFileTypeSettings uses.
                                        DIST_ID = int.Parse(reader["distributorid"].ToString()).ToString();

                                        strDist = "select FileSequence,NamingConvension,NoOfFiles, a.controlid as FileType, b.ControlId as FileExtension,DateFormat,DiffCutOffDate,IsDifferentialImport from DistributorFileTypeSettings, FileTypemaster a, FileTypeMaster b where  a.id=DistributorFileTypeSettings.filetype and b.id=DistributorFileTypeSettings.FileExtension and distributorid ='" + DIST_ID.PadLeft(15, '0') + "'";
                                        cmd1 = new OdbcCommand(strDist, conn1);
                                        OdbcDataReader reader1 = cmd1.ExecuteReader();
                                        txtToDt.WriteToLogFile("startProcess() ", "Info -> Check required Distributor exist in database DistributorFileTypeSettings : " + strDist);
                                        // If there are several settings rows, the last row read
                                        // wins. If there are none, FILETYPE and the other fields
                                        // keep the previous distributor's values.
                                        while (reader1.Read())
                                        {
                                            // On this path NoOfFiles, NamingConvension and
                                            // FileSequence are only copied into fields. The
                                            // counting that uses them belongs to the non-bulk
                                            // branch.
                                            TOTALFILES = reader1["NoOfFiles"].ToString();
                                            FILENAMING = reader1["NamingConvension"].ToString();
                                            if (reader1["DiffCutOffDate"].ToString() != "")
                                                strDiffCutOffDate = reader1["DiffCutOffDate"].ToString();
                                            // Boolean.Parse throws on text other than True or
                                            // False, which ends the whole run in the outer catch
                                            // rather than skipping one distributor.
                                            if (reader1["IsDifferentialImport"].ToString() != "")
                                                isDiffImportDist = Boolean.Parse(reader1["IsDifferentialImport"].ToString());
                                            CHECKFILESEQUENCEDIST = reader1["FileSequence"].ToString();
                                            FILETYPE = reader1["FileType"].ToString();
                                            FILEEXTENSION = reader1["FileExtension"].ToString();
                                            DISTDATEFORMAT = reader1["DateFormat"].ToString();
                                            strDistDateFormat = reader1["DateFormat"].ToString();
                                        }

                                        // On this path, a distributor with a known file type only
                                        // has its files zipped for mail. Staging into the database
                                        // happens in the loop over all files below.
                                        if (FILETYPE != "" && FILETYPE != null && FILETYPE != "UNKNOWN")
                                        {
                                            if (IsCreateZipForMailData)
                                            {
                                                // Zip is given the receive folder, the
                                                // MailUploadedData folder and this distributor's ERP
                                                // code.
                                                Zip(FOLDERPATH, MailUploadedData, DIST_ERPCODE);
                                                txtToDt.WriteToLogFile("startProcess() ", distName + " : " + DIST_ERPCODE + " Zip file created on path - " + MailUploadedData);
                                            }
                                        }
                                        else
                                        {
                                           txtToDt.WriteToLogFile("startProcess() ", "FILETYPE not specified for " + DIST_ERPCODE + ", Can Not Inspect File" + Environment.NewLine);
                                        }
                                    }

                                    // Both connections are closed once the distributor loop ends,
                                    // before the ready folder is emptied and staging begins.
                                    conn1.Close();
                                    conn.Close();

                                    // Files left in the ready folder by an earlier run are moved
                                    // on before new files are staged into it.
                                    MoveFilesFromReadyFilesForInspection(strReadyFilesForInspection, strInspectedFileLocation, strOldImportedFilesLocation, strWholeFileBackupLocation);

                                    //[START] Importing file into DB Table and File backup
                                    using (SqlConnection sqlconn = new SqlConnection(sqlConString))
                                    {
                                        // id = 0 returns no rows. This only fetches the schema of
                                        // IMP_StagingData, so the DataTable columns match the
                                        // bulk-copy target.
                                        strQuery = "select * from IMP_StagingData where id = 0";
                                        if(isDebugMode)
                                        {
                                            txtToDt.WriteToLogFile("startProcess ", " Raw table Schema - " + strQuery);
                                        }
                                        
                                        // The adapter opens and closes sqlconn by itself for each
                                        // Fill, so the connection is never opened explicitly in
                                        // this block.
                                        SqlDataAdapter sqlDataAdapter = new SqlDataAdapter(strQuery, sqlconn);
                                        sqlDataAdapter.SelectCommand.CommandTimeout = 0;
                                        // Without a table name, Fill adds the schema as the
                                        // dataset's first table, which is why Tables[0] is used
                                        // for it below.
                                        sqlDataAdapter.Fill(dsIMP_StagingData);

                                        strQuery = "select ClientAlias, DistributorErpCode from VW_IMP_IFIDistributorList";
                                        if (isDebugMode)
                                        {
                                            txtToDt.WriteToLogFile("startProcess ", " Get Data from table - " + strQuery);
                                        }
                                        sqlDataAdapter = new SqlDataAdapter(strQuery, sqlconn);
                                        sqlDataAdapter.SelectCommand.CommandTimeout = 0;                                        
                                        // The view rows land in a table named IFIDistributorList,
                                        // and they are looked up by that name below.
                                        sqlDataAdapter.Fill(dsIMP_StagingData, "IFIDistributorList");
                                    }
                                    // The new session id is max(SessionId) + 1. On an empty table
                                    // the result is NULL, the value stays 0, and the session
                                    // becomes 1. Two concurrent runs could compute the same id.
                                    strQuery = "select max(SessionId) from IMP_StagingData";
                                    if (conn1.State == ConnectionState.Closed)
                                    {
                                        conn1.Open();
                                    }
                                    cmd1 = new OdbcCommand(strQuery, conn1);
                                    qresult1 = cmd1.ExecuteScalar();
                                    if (qresult1 != null && qresult1 != System.DBNull.Value)
                                    {
                                        // With a current maximum of 41, for example, the new
                                        // staging session becomes 42.
                                        iSessionIdStagingData = Convert.ToInt32(qresult1.ToString());
                                    }
                                    conn1.Close();

                                    iSessionIdStagingData = iSessionIdStagingData + 1;
                                    
                                    // ISNULL inside MAX only replaces NULL values in rows. An
                                    // empty table still yields NULL, which leaves the counter at 0
                                    // and makes the session 1.
                                    strQuery = "select max(ISnull(SessionId,0)) from IMP_ProjectActivityLog";
                                    conn1.Open();
                                    cmd1 = new OdbcCommand(strQuery, conn1);
                                    qresult1 = cmd1.ExecuteScalar();
                                    if (qresult1 != null && qresult1 != System.DBNull.Value)
                                    {
                                        intSessionIdActivityLog = Convert.ToInt32(qresult1.ToString());
                                    }
                                    conn1.Close();
                                    intSessionIdActivityLog = intSessionIdActivityLog + 1;


                                    // More than one table means both the staging schema and
                                    // IFIDistributorList were loaded. Only then is the START
                                    // activity row written and staging begun.
                                    if (dsIMP_StagingData != null && dsIMP_StagingData.Tables.Count > 1)
                                    {
                                        // This START row has SrNo 1 and ProjectId 23. The END row
                                        // later uses the same SessionId with SrNo 2 or 10, or the
                                        // catch writes one with SrNo 10.
                                        strQuery = "Insert into IMP_ProjectActivityLog(SessionId,ActivityDate,ExecutedFrom,ProjectId,SrNo,ActivityName,ActivityTime,Status,Remark,InsertedDateTime) values('" + intSessionIdActivityLog.ToString() + "',CONVERT(date, GETDATE()),'DesktopApplication','23','1','IFI Data Posting',GETDATE(),'START',null,getdate())";
                                        if (conn1.State == ConnectionState.Closed) { conn1.Open(); }
                                        OdbcCommand cmdActivityLog = new OdbcCommand();
                                        cmdActivityLog.Connection = conn1;
                                        // CommandTimeout 0 lets the insert wait without limit
                                        // instead of failing on a busy table.
                                        cmdActivityLog.CommandTimeout = 0;
                                        cmdActivityLog.CommandText = strQuery;
                                        cmdActivityLog.ExecuteNonQuery();
                                        conn1.Close();
                                        dtStagingData = dsIMP_StagingData.Tables[0];
                                        dtIFIDistributorList = dsIMP_StagingData.Tables["IFIDistributorList"];
                                        // Id and SessionId are removed and added back as int and
                                        // long at positions 0 and 1. Every parsed line fills
                                        // ItemArray by position, so the order of these columns
                                        // must stay fixed.
                                        dtStagingData.Columns.Remove("Id");
                                        dtStagingData.Columns.Remove("SessionId");
                                        dtStagingData.AcceptChanges();
                                        // After the two SetOrdinal calls, the columns read Id,
                                        // SessionId, then the rest of the schema in table order.
                                        // The next four must take alias, ERP code, file name and
                                        // start time, in the order the header fields are built.
                                        dtStagingData.Columns.Add("Id", typeof(int));
                                        dtStagingData.Columns.Add("SessionId", typeof(long));
                                        dtStagingData.Columns["Id"].SetOrdinal(0);
                                        dtStagingData.Columns["SessionId"].SetOrdinal(1);
                                        dtStagingData.AcceptChanges();

                                        // This list holds size unit names. The loops below divide
                                        // the file length by 1024 while it is at least 1024. For
                                        // example, 5,000,000 bytes becomes 4882 KB and then 4 MB.
                                        string[] Suffix = { "B", "KB", "MB", "GB", "TB", "PB", "EB", "ZB", "YB" };
                                        // i counts the divisions by 1024 and indexes Suffix. It is
                                        // reset before each size calculation.
                                        int i = 0;
                                        // iTotalLineCount ends as the data-column count of the
                                        // last line staged, and it is stored as FileColumnCount in
                                        // the file record.
                                        int iTotalLineCount = 0;
                                        long len = 0;
                                        // isFileImport tells the per-file catch whether the
                                        // success record was already written, so that no failure
                                        // record is added for the same file.
                                        bool isFileImport = false;
                                        string startTime = string.Empty;
                                        string quote = "\"";

                                        // This snapshot of the folder is kept in list. Entries are
                                        // removed as files are handled, and anything left over is
                                        // treated as an unknown file in the non-bulk path.
                                        fileList = Directory.GetFiles(FOLDERPATH, "*.*", SearchOption.TopDirectoryOnly);
                                        // list is a field also used by the non-bulk path. Here it
                                        // is refilled with full paths from the receive folder.
                                        list = new List<string>(fileList);

                                        // GetFiles takes a snapshot of the receive folder, so
                                        // files moved or deleted inside the loop do not change the
                                        // set being walked.
                                        foreach (FileInfo file in di.GetFiles("*.*"))
                                        {
                                            iTotalLineCount = 0; strDestinationFilePath = string.Empty; strReceiveFileExt = string.Empty;
                                            string[] strArrFields = null;
                                            // Each file has its own try, so one bad file is moved
                                            // aside and the loop continues with the next file.
                                            try
                                            {
                                                // Extension includes the dot, for example ".TXT". A
                                                // file with no extension gives an empty string and
                                                // fails the length test below, so it goes to the
                                                // exception folder.
                                                strReceiveFileExt = file.Extension.ToUpper();
                                                DateTime date = DateTime.Now;
                                                // The round-trip through ToString and back drops
                                                // sub-second precision, so startTime ends in .000.
                                                // The same value is written to the staging rows and
                                                // to the file record.
                                                date = Convert.ToDateTime(date.ToString());
                                                startTime = date.ToString("yyyy-MM-dd HH:mm:ss.fff");

                                                isRow = false;
                                                // Only the rows are cleared, not the columns, so the
                                                // reordered schema is kept for the next file.
                                                dtStagingData.Clear();
                                                strClientAlias = string.Empty; strTextFileName = string.Empty; strFileSize = string.Empty;
                                                strDistributorErpCode = string.Empty; strQuery = string.Empty;
                                                isFileImport = false;
                                                // A file is staged only if its extension, without
                                                // the dot, is found in the extension list and its
                                                // name starts with "<alias>_". Any other file goes
                                                // to the exception folder.
                                                if (strReceiveFileExt.Length > 0 && strFileExt.ToUpper().Contains(strReceiveFileExt.Substring(1, strReceiveFileExt.Length - 1)) && file.Name.ToString().StartsWith(COMPANYALIAS + "_"))
                                                {
                                                    // The ERP code is the second '_' token, found the
                                                    // same way as when the code list was built.
                                                    strDistributorErpCode = file.Name.Substring(file.Name.IndexOf('_') + 1);
                                                    strDistributorErpCode = strDistributorErpCode.Substring(0, strDistributorErpCode.IndexOf('_'));

                                                    if (isDebugMode)
                                                    {
                                                        txtToDt.WriteToLogFile("startProcess ", " File path - " + file.FullName.ToString());
                                                    }

                                                    // The alias is the first '_' token. It equals
                                                    // COMPANYALIAS because the name passed the
                                                    // StartsWith test.
                                                    strClientAlias = file.Name.ToString().Split('_')[0];
                                                    // The third '_' token up to the first '.' is the
                                                    // file name. For example, "ABC_D001_SALES.txt" gives
                                                    // SALES.
                                                    strTextFileName = file.Name.ToString().Split('_')[2].Split(new char[] { '.' })[0].ToString().Trim();

                                                    if (isDebugMode)
                                                    {
                                                        txtToDt.WriteToLogFile("startProcess ", " FileName - " + strTextFileName);
                                                    }

                                                    // A file whose alias and ERP code appear in
                                                    // VW_IMP_IFIDistributorList is left where it is and
                                                    // not staged. drDistributorFound is not reset for each file, so a
                                                    // match from an earlier file carries over when the
                                                    // list is empty.
                                                    if (dtIFIDistributorList.Rows.Count > 0)
                                                    {
                                                        // Quotes are doubled because DataTable.Select takes
                                                        // a filter expression where text literals are
                                                        // single-quoted.
                                                        drDistributorFound = dtIFIDistributorList.Select("ClientAlias = '" + strClientAlias.Replace("'", "''") + "' AND DistributorErpCode = '" + strDistributorErpCode.Replace("'", "''") + "'");
                                                    }
                                                    if (drDistributorFound != null && drDistributorFound.Length > 0)
                                                    {
                                                        if (isDebugMode)
                                                        {
                                                            txtToDt.WriteToLogFile("startProcess ", "ClientAlias - " + strClientAlias + " DistributorErpCode - " + strDistributorErpCode + " Exist in IMP_DistributorFilesForImport table");
                                                        }
                                                    }
                                                    else
                                                    {
                                                        i = 0;
                                                        len = file.Length;
                                                        // For example, 1,500 bytes gives one division, len 1
                                                        // and Suffix[1], so the size is stored as 1KB. The
                                                        // remainder is dropped by integer division.
                                                        while (len >= 1024)
                                                        {
                                                            i++;
                                                            len = len / 1024;
                                                        }

                                                        // read the file in text
                                                        string[] lines = File.ReadAllLines(file.FullName);
                                                        // An empty file skips parsing, but it still reaches
                                                        // the bulk copy and gets a file record with a record
                                                        // count of 0.
                                                        if (lines.Length != 0)
                                                        {
                                                            strInsert = string.Empty;
                                                            // This builds the six leading columns. "0" goes in
                                                            // the Id placeholder, then come the session, alias,
                                                            // code, file name and start time, separated by ",".
                                                            // The surrounding quotes are then trimmed, so each
                                                            // data line can be appended after a closing quote.
                                                            strQuery = "\"0\",\"" + iSessionIdStagingData.ToString() + "\",\"" + strClientAlias + "\",\"" + strDistributorErpCode + "\",\"" + strTextFileName + "\",\"" + startTime + "\"";
                                                            // Only the first and last characters are removed,
                                                            // which leaves 0","<session>",...,"<time>.
                                                            strQuery = strQuery.Substring(1, (strQuery.Length - 2));
                                                            // A first line containing DATERANGE is metadata. It
                                                            // is not staged, but it sets isRow so the range is
                                                            // stored with the file record.
                                                            if (lines[0].Contains("DATERANGE") && lines.Length == 1)
                                                            {
                                                                // With only the range line there is nothing to
                                                                // stage, but isRow still makes the file record carry
                                                                // the range.
                                                                isRow = true;
                                                                txtToDt.WriteToLogFile("startProcess ", file.Name + " file contains only Date range row");
                                                            }
                                                            else if (lines[0].Contains("DATERANGE") && lines.Length > 1)
                                                            {
                                                                isRow = true;
                                                                // j starts at 1, so the DATERANGE line itself is
                                                                // never staged.
                                                                for (int j = 1; j < lines.Length; j++)
                                                                {
                                                                    iTotalLineCount = 0;
                                                                    // Lines that are empty or contain a NUL character
                                                                    // are skipped.
                                                                    if (!string.IsNullOrEmpty(lines[j]) && !lines[j].ToString().Contains('\0'))
                                                                    {
                                                                        // For the line "A","B","C", the last quote is
                                                                        // dropped. Joining then gives
                                                                        // 0","<session>",...,"<time>","A","B","C, which
                                                                        // splits into the six header fields plus A, B and C.
                                                                        strInsert = lines[j];
                                                                        // The last character of each line is dropped, which
                                                                        // assumes the line ends with a closing quote. The
                                                                        // field split on "," then works for the final field
                                                                        // too.
                                                                        strInsert = strInsert.Remove(strInsert.Length - 1);
                                                                        strInsert = strQuery + quote + "," + strInsert;
                                                                        // The line is split on "," and each piece becomes
                                                                        // one column. A line with more pieces than the
                                                                        // staging table has columns makes the ItemArray
                                                                        // assignment throw, which sends the whole file to
                                                                        // the exception path.
                                                                        strArrFields = strInsert.Split(new[] { quote + "," + quote }, StringSplitOptions.None);
                                                                        if (strArrFields.Length > 0)
                                                                        {
                                                                            // In that example the split gives nine fields, so
                                                                            // iTotalLineCount becomes 3.
                                                                            if (strArrFields.Length > 6)
                                                                            {
                                                                                // The six header fields are subtracted, so
                                                                                // iTotalLineCount holds the data-column count of the
                                                                                // last staged line. It is reset to 0 before each
                                                                                // line.
                                                                                iTotalLineCount = strArrFields.Length - 6;
                                                                            }
                                                                            DataRow dr = dtStagingData.NewRow();
                                                                            // Each string is converted to its column's type on
                                                                            // assignment. "0" fills the int Id and the session
                                                                            // text fills the long SessionId, and text that does
                                                                            // not convert throws and sends the file to the
                                                                            // catch.
                                                                            dr.ItemArray = strArrFields;
                                                                            dtStagingData.Rows.Add(dr);
                                                                        }
                                                                    }
                                                                }
                                                            }
                                                            else
                                                            {
                                                                // Without a DATERANGE line every line is a
                                                                // candidate, including the first.
                                                                for (int l = 0; l < lines.Length; l++)
                                                                {
                                                                    iTotalLineCount = 0;
                                                                    // A non-empty line with no comma is skipped as not
                                                                    // being a data row. An empty line is still staged,
                                                                    // with only the header fields.
                                                                    if (!string.IsNullOrEmpty(lines[l]) && !lines[l].ToString().Contains(','))
                                                                    {
                                                                        continue;
                                                                    }
                                                                    else
                                                                    {
                                                                        strInsert = lines[l];
                                                                        if (!string.IsNullOrEmpty(strInsert))
                                                                        {
                                                                            // A line such as A","B" that lacks only its opening
                                                                            // quote becomes "A","B" and then splits into A and B
                                                                            // like a fully quoted line.
                                                                            if (!strInsert.StartsWith(quote))
                                                                            {
                                                                                // A line that does not start with a quote gets one
                                                                                // added, so it splits the same way as a quoted line.
                                                                                strInsert = quote + strInsert;
                                                                            }
                                                                            strInsert = strInsert.Remove(strInsert.Length - 1);
                                                                            strInsert = strQuery + quote + "," + strInsert;
                                                                        }
                                                                        else
                                                                        {
                                                                            strInsert = strQuery + quote;
                                                                            strInsert = strInsert.Remove(strInsert.Length - 1);
                                                                        }
                                                                    }

                                                                    if (!string.IsNullOrEmpty(strInsert))
                                                                    {
                                                                        strArrFields = strInsert.Split(new[] { quote + "," + quote }, StringSplitOptions.None);
                                                                        if (strArrFields.Length > 0)
                                                                        {
                                                                            if (strArrFields.Length > 6)
                                                                            {
                                                                                iTotalLineCount = strArrFields.Length - 6;
                                                                            }

                                                                            DataRow dr = dtStagingData.NewRow();
                                                                            dr.ItemArray = strArrFields;
                                                                            dtStagingData.Rows.Add(dr);
                                                                        }
                                                                    }
                                                                }
                                                            }

                                                        }
                                                        // This runs even when the file produced no rows. In
                                                        // that case BatchSize is 0, which means one batch,
                                                        // and WriteToServer sends nothing.
                                                        SqlBulkCopy objbulk = new SqlBulkCopy(sqlConString, SqlBulkCopyOptions.Default);
                                                        objbulk.BatchSize = dtStagingData.Rows.Count;
                                                        objbulk.DestinationTableName = "dbo.IMP_StagingData";
                                                        // Without column mappings, SqlBulkCopy matches
                                                        // columns by ordinal. That is another reason the Id
                                                        // and SessionId positions set above must not change.
                                                        objbulk.WriteToServer(dtStagingData);
                                                        // The bulk copy was created from a connection
                                                        // string, so it opened its own connection, and Close
                                                        // releases it after this one file.
                                                        objbulk.Close();

                                                        txtToDt.WriteToLogFile("startProcess ", " FileName - " + strTextFileName + " import DateTime -" + DateTime.Now.ToString());
                                                        // FileSize is text such as 4MB, built from len and
                                                        // Suffix[i] computed above. FileCreatedDate is the
                                                        // last write time formatted by the current culture.
                                                        List<string> insertValues = new List<string> { strClientAlias, strDistributorErpCode, strTextFileName, len.ToString() + Suffix[i], file.Extension, file.LastWriteTime.ToString() };
                                                        // Values are bound through '?' markers. The three
                                                        // range columns in the middle are written inline as
                                                        // 1 or 0, followed by markers or null.
                                                        strQuery = "Insert into IMP_DistributorFilesForImport(ClientAlias,DistributorErpCode,FileName,FileSize,FileExtension,FileCreatedDate,IsApplicableDateRange,DateRangeMinDate,DateRangeMaxDate,TextFileRecordCount,InsertedDateTime,SessionId,FileColumnCount)";
                                                        strQuery = strQuery + " Values(?,?,?,?,?,?";
                                                        if (isRow)
                                                        {
                                                            // A range line with at least three comma parts
                                                            // stores parts 1 and 2 without their outer quotes as
                                                            // the minimum and maximum dates. For example,
                                                            // DATERANGE,"01/11/2024","30/11/2024" gives
                                                            // 01/11/2024 and 30/11/2024.
                                                            if (lines[0].Contains(',') && lines[0].Split(',').Length >= 3)
                                                            {
                                                                strQuery = strQuery + ",1,?,? ";
                                                                insertValues.Add(lines[0].Split(',')[1].Substring(1, lines[0].Split(',')[1].Length - 2));
                                                                insertValues.Add(lines[0].Split(',')[2].Substring(1, lines[0].Split(',')[2].Length - 2));
                                                            }
                                                            else
                                                            {
                                                                // Otherwise the whole first line is stored as the
                                                                // minimum date, and the maximum is null.
                                                                strQuery = strQuery + ",1,?,null ";
                                                                insertValues.Add(lines[0].ToString());
                                                            }
                                                        }
                                                        else
                                                        {
                                                            strQuery = strQuery + ",0,null,null ";
                                                        }

                                                        // The four trailing markers take record count,
                                                        // insert time, session id and column count, matching
                                                        // the order in which they are added below.
                                                        strQuery = strQuery + ",?,?,?,?)";
                                                        // TextFileRecordCount is the number of rows staged.
                                                        // It excludes skipped lines and the range line.
                                                        insertValues.Add(dtStagingData.Rows.Count.ToString());
                                                        insertValues.Add(startTime);
                                                        insertValues.Add(iSessionIdStagingData.ToString());
                                                        insertValues.Add(iTotalLineCount.ToString());
                                                        if (conn1.State == ConnectionState.Closed)
                                                        {
                                                            conn1.Open();
                                                        }
                                                        cmd = new OdbcCommand();
                                                        cmd.Connection = conn1;
                                                        cmd.CommandText = strQuery;
                                                        foreach (string insertValue in insertValues)
                                                        {
                                                            // ODBC binds '?' markers by position, so values must
                                                            // be added in the same order as the column list. The
                                                            // "@p" names have no effect.
                                                            cmd.Parameters.AddWithValue("@p" + cmd.Parameters.Count, insertValue);
                                                        }
                                                        cmd.ExecuteNonQuery();
                                                        conn1.Close();

                                                        // This is set before the file is moved, so a failure
                                                        // while copying does not write a second, exception
                                                        // record for a file already recorded.
                                                        isFileImport = true;
                                                        // The dated folder was built at the start of this
                                                        // branch, so each run's backups land under the
                                                        // current day's folder.
                                                        strDestinationFilePath = System.IO.Path.Combine(strDateWiseInspectedFileBackupPath, file.Name);                                                        
                                                        // The target is deleted first, even though Copy
                                                        // overwrites anyway. File.Delete does nothing when
                                                        // the file is absent.
                                                        File.Delete(strDestinationFilePath);
                                                        File.Copy(file.FullName, strDestinationFilePath, true);
                                                        // The copy into the ready folder is what
                                                        // MoveFilesFromReadyFilesForInspection later
                                                        // handles. The original in the receive folder is
                                                        // deleted only after both copies succeed.
                                                        File.Copy(file.FullName, strReadyFilesForInspection + "/" + file.Name, true);
                                                        // The original is deleted last. A failed copy
                                                        // therefore leaves the file in the receive folder,
                                                        // and the catch then moves it to the exception
                                                        // folder without a second record.
                                                        File.Delete(file.FullName);
                                                    }
                                                }
                                                else
                                                {
                                                    // Files that do not qualify are logged in
                                                    // IMP_ExceptionFilesDetails and moved to the
                                                    // exception folder with a timestamp added.
                                                    i = 0;
                                                    len = file.Length;
                                                    while (len >= 1024)
                                                    {
                                                        i++;
                                                        len = len / 1024;
                                                    }

                                                    List<string> exceptionValues;
                                                    // A name with an underscore is split by position
                                                    // into alias and ERP code. A name without one gets
                                                    // null in both columns.
                                                    if (file.Name.ToString().Contains('_'))
                                                    {
                                                        // nameParts is reused, first for the '_' tokens and
                                                        // then for the '.' tokens, so its Length in the test
                                                        // below counts the dots plus one.
                                                        string[] nameParts = file.Name.ToString().Split('_');
                                                        strClientAlias = nameParts[0];
                                                        strDistributorErpCode = nameParts[1];
                                                        nameParts = file.Name.ToString().Split('.');
                                                        // For ABC_D001_SALES.pdf the '.' split gives two
                                                        // parts, so FileName is ABC_D001_SALES.
                                                        strTextFileName = nameParts[0];
                                                        // The third '_' token is used only when the name has
                                                        // more than one '.'. Otherwise FileName is
                                                        // everything before the first dot, alias and code
                                                        // included. A name with exactly one '_' makes
                                                        // nameParts[1] hold the rest of the name.
                                                        if (nameParts.Length > 2)
                                                        {
                                                            strTextFileName = file.Name.ToString().Split('_')[2].Split(new char[] { '.' })[0].ToString().Trim();
                                                        }

                                                        strQuery = "Insert into IMP_ExceptionFilesDetails(ClientAlias,DistributorERPCode,FileName,FileSize,FileExtension,FileCreatedDate,Remark,InsertedDatetime) values(?,?,?,?,?,?,null,?)";
                                                        // FileExtension here is the upper-cased extension
                                                        // with its dot, while the success record stores
                                                        // file.Extension as it is on disk.
                                                        exceptionValues = new List<string> { strClientAlias, strDistributorErpCode, strTextFileName, len.ToString() + Suffix[i], strReceiveFileExt, file.LastWriteTime.ToString(), startTime };
                                                    }
                                                    else
                                                    {
                                                        strTextFileName = file.Name.ToString().Split('.')[0];
                                                        // With no underscore, the alias and code columns are
                                                        // written as null and five values are bound.
                                                        strQuery = "Insert into IMP_ExceptionFilesDetails(ClientAlias,DistributorERPCode,FileName,FileSize,FileExtension,FileCreatedDate,Remark,InsertedDatetime) values(null,null,?,?,?,?,null,?)";
                                                        exceptionValues = new List<string> { strTextFileName, len.ToString() + Suffix[i], strReceiveFileExt, file.LastWriteTime.ToString(), startTime };
                                                    }

                                                    if (conn1.State == ConnectionState.Closed)
                                                    {
                                                        conn1.Open();
                                                    }
                                                    cmd = new OdbcCommand();
                                                    cmd.Connection = conn1;
                                                    cmd.CommandTimeout = 0;
                                                    cmd.CommandText = strQuery;
                                                    foreach (string exceptionValue in exceptionValues)
                                                    {
                                                        cmd.Parameters.AddWithValue("@p" + cmd.Parameters.Count, exceptionValue);
                                                    }
                                                    cmd.ExecuteNonQuery();
                                                    conn1.Close();

                                                    // Two files with the same name within a second map
                                                    // to the same target, and the later one replaces
                                                    // the earlier.
                                                    strDestinationFilePath = System.IO.Path.Combine(strExceptionFilesLocation, strTextFileName + "_" + DateTime.Now.ToString("yyyyMMddHHmmss") + strReceiveFileExt);
                                                    File.Delete(strDestinationFilePath);
                                                    File.Copy(file.FullName, strDestinationFilePath, true);
                                                    File.Delete(file.FullName);
                                                }
                                            }
                                            catch (Exception e2)
                                            {
                                                // The message and stack trace go to the application
                                                // log together with the full path of the failing
                                                // file.
                                                txtToDt.WriteToAppLogFile("startProcess : " + file.FullName.ToString() + " ", e2.Message);
                                                txtToDt.WriteToAppLogFile("startProcess :Details - ", e2.StackTrace);

                                                // A failure here, such as a file that cannot be read
                                                // again, is logged and the loop goes on with the next
                                                // file.
                                                try
                                                {
                                                    // A file that fails after passing the staging test
                                                    // is recorded with IsAnyException set to the error
                                                    // message, unless its import record was already
                                                    // written.
                                                    if (!isFileImport && strReceiveFileExt.Length > 0 && strFileExt.ToUpper().Contains(strReceiveFileExt.Substring(1, strReceiveFileExt.Length - 1)) && file.Name.ToString().StartsWith(COMPANYALIAS + "_"))
                                                    {
                                                        // The file is read again to get its range line. If
                                                        // it cannot be read, the inner catch only logs the
                                                        // error and the file stays in the receive folder.
                                                        string[] linesException = File.ReadAllLines(file.FullName);
                                                        // These values mirror the success record and use
                                                        // whatever alias, code and name were parsed before
                                                        // the failure.
                                                        List<string> insertValues = new List<string> { strClientAlias, strDistributorErpCode, strTextFileName, len.ToString() + Suffix[i], file.Extension, file.LastWriteTime.ToString() };
                                                        strQuery = "Insert into IMP_DistributorFilesForImport(ClientAlias,DistributorErpCode,FileName,FileSize,FileExtension,FileCreatedDate,IsApplicableDateRange,DateRangeMinDate,DateRangeMaxDate,TextFileRecordCount,InsertedDateTime,SessionId,IsAnyException,FileColumnCount)";
                                                        strQuery = strQuery + " Values(?,?,?,?,?,?";
                                                        if (isRow)
                                                        {
                                                            // The range is stored as in the import record
                                                            // above: a line with fewer than three comma parts
                                                            // is stored whole as the minimum date.
                                                            if (linesException[0].Split(',').Length >= 3)
                                                            {
                                                                strQuery = strQuery + ",1,?,? ";
                                                                insertValues.Add(linesException[0].Split(',')[1].Substring(1, linesException[0].Split(',')[1].Length - 2));
                                                                insertValues.Add(linesException[0].Split(',')[2].Substring(1, linesException[0].Split(',')[2].Length - 2));
                                                            }
                                                            else
                                                            {
                                                                strQuery = strQuery + ",1,?,null ";
                                                                insertValues.Add(linesException[0]);
                                                            }
                                                        }
                                                        else
                                                        {
                                                            strQuery = strQuery + ",0,null,null ";
                                                        }
                                                        // There is one more marker than in the success
                                                        // insert, for IsAnyException, which takes the
                                                        // exception message.
                                                        strQuery = strQuery + ",?,?,?,?,?)";
                                                        // The record count is the number of rows staged in
                                                        // the DataTable before the failure. They were never
                                                        // bulk-copied, because the failure came before that
                                                        // step or during it.
                                                        insertValues.Add(dtStagingData.Rows.Count.ToString());
                                                        insertValues.Add(startTime);
                                                        insertValues.Add(iSessionIdStagingData.ToString());
                                                        insertValues.Add(e2.Message);
                                                        insertValues.Add(iTotalLineCount.ToString());

                                                        if (conn1.State == ConnectionState.Closed)
                                                        {
                                                            conn1.Open();
                                                        }
                                                        cmd = new OdbcCommand();
                                                        cmd.Connection = conn1;
                                                        cmd.CommandText = strQuery;
                                                        cmd.CommandTimeout = 0;
                                                        foreach (string insertValue in insertValues)
                                                        {
                                                            cmd.Parameters.AddWithValue("@p" + cmd.Parameters.Count, insertValue);
                                                        }
                                                        cmd.ExecuteNonQuery();
                                                        conn1.Close();
                                                    }

                                                    // Any failed file ends up in the exception folder as
                                                    // "<name>.<ext>_<timestamp>", so its original
                                                    // extension is no longer the last one.
                                                    strDestinationFilePath = System.IO.Path.Combine(strExceptionFilesLocation , file.Name + "_" + DateTime.Now.ToString("yyyyMMddHHmmss"));
                                                    File.Delete(strDestinationFilePath);
                                                    File.Copy(file.FullName, strDestinationFilePath, true);
                                                    File.Delete(file.FullName);
                                                }
                                                catch (Exception e3)
                                                {
                                                    // A failure while recording or moving the failed
                                                    // file is only logged, so the file may stay in the
                                                    // receive folder for the next run.
                                                    txtToDt.WriteToAppLogFile("startProcess : " + file.FullName.ToString() + " ", e3.Message);
                                                }
                                            }
                                        }

                                        // This line is reached after every file has been tried,
                                        // whatever happened to each one.
                                        txtToDt.WriteToLogFile("startProcess() ", " Data posting done in IMP_StagingData");
                                        txtToDt.WriteToLogFile("startProcess() ", " Value of isExecuteProcedureForFITBulkImport " + isExecuteProcedureForFITBulkImport.ToString());
                                        if (isExecuteProcedureForFITBulkImport)
                                        {
                                            txtToDt.WriteToLogFile("startProcess() ", " Procedure execution Started ");
                                            // The four procedures run in numbered order, from
                                            // staging to working table, then prepare, validate and
                                            // move. Each step depends on the output of the one
                                            // before.
                                            strQuery = "exec [PrIMP_IFI1_TransferData_StagingToWorkingTable]";
                                            // Each procedure gets its own command on a reopened
                                            // conn1 with no timeout, so a long step blocks until
                                            // it ends. Any error skips the remaining steps and
                                            // goes to the outer catch.
                                            if (conn1.State == ConnectionState.Closed)
                                            {
                                                conn1.Open();
                                            }
                                            cmd = new OdbcCommand();
                                            cmd.CommandText = strQuery;
                                            cmd.CommandTimeout = 0;
                                            cmd.Connection = conn1;
                                            cmd.ExecuteNonQuery();
                                            conn1.Close();

                                            // The steps run strictly in sequence, because
                                            // ExecuteNonQuery returns only after the procedure has
                                            // finished.
                                            strQuery = "exec [PrIMP_IFI2_PrepareDataForIFIBulkImport]";
                                            if (conn1.State == ConnectionState.Closed)
                                            { 
                                                conn1.Open();
                                            }
                                            cmd = new OdbcCommand();
                                            cmd.CommandText = strQuery;
                                            cmd.CommandTimeout = 0;
                                            cmd.Connection = conn1;
                                            cmd.ExecuteNonQuery();
                                            conn1.Close();

                                            strQuery = "exec [PrIMP_IFI3_IFIValidation]";
                                            if (conn1.State == ConnectionState.Closed)
                                            {
                                                conn1.Open();
                                            }
                                            cmd = new OdbcCommand();
                                            cmd.CommandText = strQuery;
                                            cmd.CommandTimeout = 0;
                                            cmd.Connection = conn1;
                                            cmd.ExecuteNonQuery();
                                            conn1.Close();

                                            strQuery = "exec [PrIMP_IFI4_MoveValidatedData]";
                                            if (conn1.State == ConnectionState.Closed)
                                            {
                                                conn1.Open();
                                            }
                                            cmd = new OdbcCommand();
                                            cmd.CommandText = strQuery;
                                            cmd.CommandTimeout = 0;
                                            cmd.Connection = conn1;
                                            cmd.ExecuteNonQuery();
                                            conn1.Close();

                                            txtToDt.WriteToLogFile("startProcess ", " Procedure execution End ");

                                            // A second move runs after the procedures to handle
                                            // files they have just marked or placed in the ready
                                            // folder.
                                            MoveFilesFromReadyFilesForInspection(strReadyFilesForInspection, strInspectedFileLocation, strOldImportedFilesLocation, strWholeFileBackupLocation);

                                            //************************** Moving Files to History and Activity Log Table - Start ****************************************
                                            di = new DirectoryInfo(strSelsalix80FileBackupLocation);

                                            string[] subFileName;
                                            DateTime dateTimeOut;
                                            string timestamp = string.Empty;
                                            // The third '_' token of each backup file name must
                                            // use exactly this 14-digit layout to be parsed.
                                            string format = "yyyyMMddHHmmss";
                                            // Each file in the backup folder gets a history row,
                                            // then moves to the historical folder with a
                                            // timestamp. A failure here is logged and the loop
                                            // continues with the next file.
                                            foreach (var item in di.GetFileSystemInfos("*.*"))
                                            {
                                                strTextFileName = string.Empty; strDistributorErpCode = string.Empty; strQuery = string.Empty;
                                                try
                                                {
                                                    // The size counters are reset for each entry, so a
                                                    // skipped entry does not carry the previous file's
                                                    // size.
                                                    i = 0; len = 0;

                                                    // The as cast gives null for a subfolder, which is
                                                    // then skipped without a history row.
                                                    FileInfo backupFile = item as FileInfo;
                                                    if (backupFile != null)
                                                    {
                                                        len = backupFile.Length;
                                                        while (len >= 1024)
                                                        {
                                                            i++;
                                                            len = len / 1024;
                                                        }

                                                        List<string> historyValues;
                                                        if (backupFile.Name.ToString().Contains("_"))
                                                        {
                                                            // For ABC_D001_<timestamp>.txt, the tokens give
                                                            // alias ABC, code D001 and the timestamp before the
                                                            // dot.
                                                            subFileName = backupFile.Name.ToString().Split('_');
                                                            strClientAlias = subFileName[0];
                                                            strDistributorErpCode = subFileName[1];
                                                            timestamp = subFileName[2].ToString().Split(new char[] { '.' })[0].ToString().Trim();
                                                            // The third token must be a 14-digit yyyyMMddHHmmss
                                                            // timestamp. For example,
                                                            // "ABC_D001_20241127093000.txt" gives 27 Nov 2024
                                                            // 09:30:00. Any other form throws, and the file
                                                            // stays in the backup folder.
                                                            dateTimeOut = DateTime.ParseExact(timestamp, format, System.Globalization.CultureInfo.InvariantCulture);
                                                            subFileName = backupFile.Name.ToString().Split('.');
                                                            // FileName in the history row is the text before the
                                                            // first dot, with the timestamp included.
                                                            strTextFileName = subFileName[0].ToString();
                                                            strQuery = "Insert into IMP_DistributorDataUploadHistory(FileName,ClientAlias,ErpCode,FileGeneratedDateTime,UploadedDateTime,FileSize,InsertedDateTime) values(?,?,?,?,?,?,getDate())";
                                                            // Both dates are formatted as yyyy-MM-dd HH:mm:ss
                                                            // text before binding, and the size is text such as
                                                            // 12KB.
                                                            historyValues = new List<string> { strTextFileName, strClientAlias, strDistributorErpCode, dateTimeOut.ToString("yyyy-MM-dd HH:mm:ss"), backupFile.LastWriteTime.ToString("yyyy-MM-dd HH:mm:ss"), len.ToString() + Suffix[i] };
                                                        }
                                                        else
                                                        {
                                                            subFileName = backupFile.Name.ToString().Split('.');
                                                            strTextFileName = subFileName[0];
                                                            // A name without '_' gets empty alias and code and a
                                                            // NULL generated time, and three values are bound.
                                                            strQuery = "Insert into IMP_DistributorDataUploadHistory(FileName,ClientAlias,ErpCode,FileGeneratedDateTime,UploadedDateTime,FileSize,InsertedDateTime) values(?,'','',NULL,?,?,getDate())";
                                                            historyValues = new List<string> { strTextFileName, backupFile.LastWriteTime.ToString("yyyy-MM-dd HH:mm:ss"), len.ToString() + Suffix[i] };
                                                        }

                                                        if (conn1.State == ConnectionState.Closed)
                                                        { 
                                                            conn1.Open();
                                                        }
                                                        cmd = new OdbcCommand();
                                                        cmd.Connection = conn1;
                                                        cmd.CommandTimeout = 0;
                                                        cmd.CommandText = strQuery;
                                                        foreach (string historyValue in historyValues)
                                                        {
                                                            cmd.Parameters.AddWithValue("@p" + cmd.Parameters.Count, historyValue);
                                                        }
                                                        cmd.ExecuteNonQuery();
                                                        conn1.Close();

                                                        // subFileName[1] is the text after the first '.'. A
                                                        // name without a dot throws here and is left in
                                                        // place.
                                                        strDestinationFilePath = System.IO.Path.Combine(strSelsalix80HistoricalFileBackupLocation, strTextFileName + "_" + DateTime.Now.ToString("yyyyMMddHHmmss") + "." + subFileName[1].ToString());
                                                        File.Delete(strDestinationFilePath);
                                                        File.Copy(backupFile.FullName, strDestinationFilePath, true);
                                                        // The original is deleted only after its history row
                                                        // and copy succeed, so a failure leaves it in the
                                                        // backup folder for the next run.
                                                        File.Delete(backupFile.FullName);
                                                    }
                                                }
                                                catch (Exception e3)
                                                {
                                                    // The log includes the last query text, so the
                                                    // failing history insert can be identified.
                                                    txtToDt.WriteToAppLogFile("startProcess :Details - " + strQuery, e3.ToString());
                                                }
                                            }

                                            // SrNo 10 marks the END row when the procedures ran.
                                            // SrNo 2 marks it when only staging was done.
                                            strQuery = "Insert into IMP_ProjectActivityLog       (SessionId,ActivityDate,ExecutedFrom,ProjectId,SrNo,ActivityName,ActivityTime,Status,Remark,InsertedDateTime) values('" + intSessionIdActivityLog.ToString() + "',CONVERT(date,GETDATE()),'DesktopApplication','23','10','IFI Data Posting',getdate(),'END','ExecuteProcedureForFITBulkImport=True',getdate())";
                                            if (conn1.State == ConnectionState.Closed)
                                            {
                                                conn1.Open();
                                            }
                                            cmd = new OdbcCommand();
                                            cmd.Connection = conn1;
                                            cmd.CommandText = strQuery;
                                            cmd.CommandTimeout = 0;
                                            cmd.ExecuteNonQuery();
                                            conn1.Close();
                                        }
                                        else
                                        {
                                            // Without the procedures, the history move is skipped
                                            // as well, and only this END row closes the session.
                                            strQuery = "Insert into IMP_ProjectActivityLog       (SessionId,ActivityDate,ExecutedFrom,ProjectId,SrNo,ActivityName,ActivityTime,Status,Remark,InsertedDateTime) values('" + intSessionIdActivityLog.ToString() + "',CONVERT(date,GETDATE()),'DesktopApplication','23','2','IFI Data Posting',getdate(),'END','ExecuteProcedureForFITBulkImport=False',getdate())";
                                            if (conn1.State == ConnectionState.Closed)
                                            {
                                                conn1.Open();
                                            }
                                            cmd = new OdbcCommand();
                                            cmd.Connection = conn1;
                                            cmd.CommandText = strQuery;
                                            cmd.CommandTimeout = 0;
                                            cmd.ExecuteNonQuery();
                                            conn1.Close();
                                        }
                                    }
                                    //[END] Importing file into DB Table and File backup process                  
                                }
                                else 
                                {
                                    //Project activity table
                                    strQuery = "select max(ISnull(SessionId,0)) from IMP_ProjectActivityLog";
                                    if (conn1.State == ConnectionState.Closed)
                                    {
                                        conn1.Open();
                                    }
                                    cmd = new OdbcCommand(strQuery, conn1);
                                    // cmd and qresult here are the variables declared at the start
                                    // of the bulk branch, reused for this query.
                                    qresult = cmd.ExecuteScalar();
                                    if (qresult != null && qresult != System.DBNull.Value)
                                    {
                                        intSessionIdActivityLog = Convert.ToInt32(qresult.ToString());
                                    }
                                    conn1.Close();
                                    intSessionIdActivityLog = intSessionIdActivityLog + 1;

                                    // The START and END rows share the session id and carry the
                                    // same remark about zero files.
                                    strQuery = "Insert into IMP_ProjectActivityLog(SessionId,ActivityDate,ExecutedFrom,ProjectId,SrNo,ActivityName,ActivityTime,Status,Remark,InsertedDateTime) values('"+ intSessionIdActivityLog.ToString() + "',CONVERT(date, GETDATE()),'DesktopApplication','23','1','IFI Data Posting',GETDATE(),'START','The IFI found 0 file count in the receive folder',getdate())";
                                    if (conn1.State == ConnectionState.Closed)
                                    { 
                                        conn1.Open();
                                    }
                                    OdbcCommand cmdActivityLog = new OdbcCommand();
                                    cmdActivityLog.Connection = conn1;
                                    cmdActivityLog.CommandTimeout = 0;
                                    cmdActivityLog.CommandText = strQuery;
                                    cmdActivityLog.ExecuteNonQuery();
                                    conn1.Close();

                                    //Project activity table
                                    strQuery = "Insert into IMP_ProjectActivityLog       (SessionId,ActivityDate,ExecutedFrom,ProjectId,SrNo,ActivityName,ActivityTime,Status,Remark,InsertedDateTime) values('" + intSessionIdActivityLog.ToString() + "',CONVERT(date,GETDATE()),'DesktopApplication','23','2','IFI Data Posting',getdate(),'END','The IFI found 0 file count in the receive folder',getdate())";
                                    if (conn1.State == ConnectionState.Closed)
                                    { 
                                        conn1.Open();
                                    }
                                    cmdActivityLog = new OdbcCommand();
                                    cmdActivityLog.Connection = conn1;
                                    cmdActivityLog.CommandText = strQuery;
                                    cmdActivityLog.CommandTimeout = 0;
                                    cmdActivityLog.ExecuteNonQuery();
                                    conn1.Close();

                                    txtToDt.WriteToLogFile("startProcess() ", "No files in RECEIVE Folder" + Environment.NewLine);
                                }
                            }
                            else
                            {
                                if(isDebugMode)
                                {
                                    txtToDt.WriteToAppLogFile("startProcess() ", " Value of setting IMPORTINGPROCESS - " + strIMPORTINGPROCESS);
                                }
                                // Nothing is staged or moved in this case. The finally block still
                                // clears the running status, because IMPORTAT is "SERVER".
                                txtToDt.WriteToLogFile("startProcess() ", "Stopped as Importing Running " + Environment.NewLine);
                            }
                        }
                        else
                        {
                            // This branch is the non-bulk path. If firstSplitImport is set, only
                            // the first-time day-wise split runs and file inspection is skipped.
                            if (firstSplitImport)
                            {
                                if (isDebugMode)
                                    txtToDt.WriteToAppLogFile("startProcess ", " In if (firstSplitImport) condition Value of firstSplitImport - " + firstSplitImport.ToString());

                                // Only the first-time split runs on this path. No XML is read, so
                                // IMPORTAT stays "SERVER" and the status is reset at the end.
                                splitFileDaywiseFromDBaseFirstTime();
                            }
                            else
                            {
                                if (isDebugMode)
                                {
                                    txtToDt.WriteToAppLogFile("startProcess ", " In Else condition Value of firstSplitImport - " + firstSplitImport.ToString());
                                }

                                // The XML settings file is named <ClientAlias>_Settings.xml and is
                                // read from IFIToolEXEPath, or from the program folder when that
                                // path is empty. It needs a Settings table with at least one row.
                                if (IFIToolEXEPath != "")
                                    dsXML.ReadXml(IFIToolEXEPath + "\\" + ClientAlias + "_Settings.xml");
                                else
                                    dsXML.ReadXml(settingsFilePath);

                                // A lookup by table name returns null when the XML has no such
                                // table. Only Settings must be present, because its first row is
                                // read right away.
                                dtXML = dsXML.Tables["Settings"];
                                dtXMLRetailer = dsXML.Tables["RETAILER"];
                                dtXMLProduct = dsXML.Tables["PRODUCT"];
                                dtXMLPurchase = dsXML.Tables["PURCHASE"];
                                dtXMLSales = dsXML.Tables["SALES"];
                                dtXMLOtherTrans = dsXML.Tables["OTHERTRANS"];
                                dtXMLOutstanding = dsXML.Tables["OUTSTANDING"];
                                dtXMLBill = dsXML.Tables["BILL"];
                                dtXMLClosingStock = dsXML.Tables["CLOSINGSTOCK"];
                                dtXMLReturn = dsXML.Tables["RETURNS"];
                                dtXMLCompanyPurchase = dsXML.Tables["COMPANYPURCHASE"];
                                // IMPORTAT from the XML replaces the "SERVER" set earlier. Only
                                // "SERVER" and "CLIENT" lead to inspection. Any other value skips
                                // both branches, and neither the end-of-run reset nor the finally
                                // reset of the running status runs.
                                IMPORTAT = dtXML.Rows[0]["IMPORTAT"].ToString();

                                FINYEARMONTH = dtXML.Rows[0]["FINYEARMONTH"].ToString();
                                VERIFIEDFOLDERPATH = dtXML.Rows[0]["VERIFIEDFOLDERPATH"].ToString();
                                WHOLEFILEFOLDERPATH = dtXML.Rows[0]["WHOLEFILEFOLDERPATH"].ToString();
                                COLUMNSEPARATOR = dtXML.Rows[0]["COLUMNSEPARATOR"].ToString();
                                FIELDSEPARATOR = dtXML.Rows[0]["FIELDSEPARATOR"].ToString();
                                FOLDERPATH = dtXML.Rows[0]["FOLDERPATH"].ToString();
                                POSTFIXTIMESTAMP = dtXML.Rows[0]["POSTFIXTIMESTAMP"].ToString();
                                // An empty POSTFIXTIMESTAMP defaults to "YES", so rejected files
                                // get a timestamp added unless the value is set to something else.
                                if (POSTFIXTIMESTAMP == "")
                                    POSTFIXTIMESTAMP = "YES";

                                // di and list now refer to the XML FOLDERPATH. Several later moves
                                // build their source paths from ReceivePath instead.
                                di = new DirectoryInfo(FOLDERPATH);
                                fileList = Directory.GetFiles(FOLDERPATH, "*.*", SearchOption.TopDirectoryOnly);
                                list = new List<string>(fileList);

                                if (IMPORTAT == "SERVER")
                                {
                                    OdbcCommand cmd;
                                    object qresult;
                                    if (IsTemplateImporting)
                                    {
                                        // Template files are copied to the template folder before
                                        // the set checks, so they are never counted as part of a
                                        // distributor's file set.
                                        foreach (FileInfo file in di.GetFileSystemInfos(COMPANYALIAS + "_*_TEMPLATE*.txt"))
                                        {
                                            // Copy with overwrite followed by delete acts as a
                                            // move that replaces any file of the same name in the
                                            // template folder.
                                            File.Copy(FOLDERPATH + "/" + file.Name, TemplateImportPath + "/" + file.Name, true);
                                            File.Delete(FOLDERPATH + "/" + file.Name);
                                            // list holds paths in the form Directory.GetFiles
                                            // returns, joined with the system separator. A path
                                            // joined with "/" like this one may not match, and the
                                            // entry then stays in the list.
                                            list.Remove(FOLDERPATH + "/" + file.Name);
                                        }
                                    }

                                    strErpCodeList = string.Empty;
                                    // The header line is written even when no closing-stock file
                                    // is found.
                                    txtToDt.WriteToLogFile("MainForm_Load ", "For following distributors, Auto Closing Stock is set TRUE, so CLOSINGSTOCK files moved to BACKUP folder ");
                                    foreach (FileInfo file in di.GetFileSystemInfos(COMPANYALIAS + "_*_*.*"))
                                    {
                                        strDistrErpCode = file.Name.Substring(file.Name.IndexOf('_') + 1);
                                        strDistrErpCode = strDistrErpCode.Substring(0, strDistrErpCode.IndexOf('_'));
                                        strDistrErpCode = "[" + strDistrErpCode + "]";
                                        if (!strErpCodeList.Contains(strDistrErpCode))
                                        {
                                            strErpCodeList = strErpCodeList + "'" + strDistrErpCode.Replace("'", "''") + "',";
                                        }

                                        // Closing-stock files for distributors in
                                        // ClosingStockDistributors are handed to CLFileBackup at
                                        // this point, before inspection.
                                        if (file.Name.Contains("CLOSINGSTOCK"))
                                        {
                                            // conn1 is opened for each closing-stock file and
                                            // closed after the lookup.
                                            conn1.Open();
                                            cmd = new OdbcCommand("select pdistributor.Distributor + '(' + pdistributor.ERPCode + ')' from ClosingStockDistributors, pdistributor where ClosingStockDistributors.distributorid=pdistributor.distributorid and pdistributor.erpcode=? ", conn1);
                                            // The brackets added for the duplicate test are
                                            // stripped before the code is bound.
                                            cmd.Parameters.AddWithValue("@erpcode", strDistrErpCode.Replace("[", "").Replace("]", ""));
                                            qresult = cmd.ExecuteScalar();
                                            if (qresult != null && qresult != System.DBNull.Value)
                                            {
                                                string strClosingStockDist = qresult.ToString();
                                                if (!string.IsNullOrEmpty(strClosingStockDist))
                                                {
                                                    // CLFileBackup receives the file's full path in
                                                    // FOLDERPATH.
                                                    CLFileBackup(FOLDERPATH + "\\" + file.Name);
                                                    txtToDt.WriteToLogFile("MainForm_Load ", strClosingStockDist);
                                                }
                                            }
                                            conn1.Close();
                                        }
                                    }

                                    strErpCodeList = strErpCodeList.Replace("[", "");
                                    strErpCodeList = strErpCodeList.Replace("]", "");

                                    foreach (FileInfo item in di.GetFileSystemInfos(COMPANYALIAS + "_" + strCMP_PRIMARYFILE + "*" + ".*"))
                                    {
                                        strErpCodeList = strErpCodeList + "'" + strCMP_PRIMARYFILE + "',";
                                    }

                                    if (!string.IsNullOrEmpty(strErpCodeList))
                                    {
                                        strErpCodeList = strErpCodeList.Substring(0, strErpCodeList.Length - 1);
                                    }


                                    // k numbers the distributors whose sets pass both counts, and
                                    // it is used only in the log.
                                    int k = 0;
                                    conn1.Open();
                                    cmd = new OdbcCommand("SELECT NAME FROM SETTINGS WHERE ID = 'IMPORTINGPROCESS'", conn1);
                                    qresult = cmd.ExecuteScalar();
                                    if (qresult != null && qresult != System.DBNull.Value)
                                    {
                                        strIMPORTINGPROCESS = qresult.ToString();
                                    }
                                    conn1.Close();

                                    // IMPORTINGPROCESS is checked again right before inspection,
                                    // and then again for each distributor. A concurrent import
                                    // that starts partway through stops this pass.
                                    if (strIMPORTINGPROCESS == "0")
                                    {
                                        // forAlertedit receives only an EndTime before the final
                                        // update call.
                                        MonitoringProcess.ProcessEntity monitoringProcess = new MonitoringProcess.ProcessEntity();
                                        MonitoringProcess.ProcessDML monitoringProcessDML = new MonitoringProcess.ProcessDML();
                                        MonitoringProcess.ProcessEntity forAlertedit = new MonitoringProcess.ProcessEntity();
                                        txtToDt.WriteToLogFile("MainForm_Load ", "Started");

                                        if (IsAlertSystem)
                                        {
                                            // ProjectForAlert must exist in App.config when alerts
                                            // are on, or ToString throws and the run ends in the
                                            // outer catch.
                                            monitoringProcessDML.AddEntryInMonitoringDatabase(strSQLiteConn, COMPANYALIAS, 0.0, IFIToolEXEPath + "\\Log\\", logFile, "Info", "Started", "0", 0.0, "FileInspection_IFI", "", "", System.Configuration.ConfigurationSettings.AppSettings["ProjectForAlert"].ToString());
                                        }

                                        if (ConString != "")
                                        {
                                            if (IsAlertSystem)
                                            {
                                                txtToDt.WriteToLogFile("MainForm_Load ", "AlertSystem ON");
                                                // EstimatedTimeStartSpan must parse as a double
                                                // under the current culture.
                                                monitoringProcessDML.AddEntryInMonitoringDatabase(strSQLiteConn, COMPANYALIAS, 0.0, IFIToolEXEPath + "\\Log\\", logFile, "Alert", "", "", double.Parse(System.Configuration.ConfigurationSettings.AppSettings["EstimatedTimeStartSpan"].ToString()), "FileInspection_IFI", FOLDERPATH, ClientAlias, System.Configuration.ConfigurationSettings.AppSettings["ProjectForAlert"].ToString());
                                            }
                                            else
                                                txtToDt.WriteToLogFile("MainForm_Load ", "AlertSystem OFF");

                                            txtToDt.WriteToLogFile("MainForm_Load ", "Inspection Started");

                                            // An empty code list means no file matched
                                            // <alias>_*_*.*, so the receive pass is skipped and
                                            // only the NONFWHCPATH pass runs.
                                            if (!string.IsNullOrEmpty(strErpCodeList))
                                            {
                                                conn1.Open();
                                                conn.Open();
                                                // This is the same distributor query as on the bulk
                                                // path, with the same filters and the same union
                                                // row.
                                                string strDist = "select pdistributor.distributorid,erpcode,distributor from pdistributor,DistributorFileTypeSettings  where  DistributorFileTypeSettings.distributorid= pdistributor.distributorid  ";
                                                if (flagApplyCutOffDateDiff)
                                                    strDist += " and DistributorFileTypeSettings.IsDifferentialImport = 'true' ";
                                                if (!InactiveDistributors)
                                                    strDist += " and  pdistributor.IsActive='true' ";
                                                strDist = strDist + " and pdistributor.ERPCode in (" + strErpCodeList + ")";
                                               
                                                strDist = strDist + " union select '000000000000000' ,'"+strCMP_PRIMARYFILE+"','"+strCMP_PRIMARYFILE+"' from pdistributor,DistributorFileTypeSettings  where DistributorFileTypeSettings.distributorid='000000000000000'  order by pdistributor.distributorid";

                                                cmd = new OdbcCommand(strDist, conn);
                                                OdbcDataReader reader = cmd.ExecuteReader();
                                                while (reader.Read())
                                                {
                                                    // The check runs for each reader row on conn1 while
                                                    // the reader on conn is still open.
                                                    cmd = new OdbcCommand("SELECT NAME FROM SETTINGS WHERE ID = 'IMPORTINGPROCESS'", conn1);
                                                    qresult = cmd.ExecuteScalar();
                                                    if (qresult != null && qresult != System.DBNull.Value)
                                                    {
                                                        strIMPORTINGPROCESS = qresult.ToString();
                                                    }

                                                    if (strIMPORTINGPROCESS == "0")
                                                    {
                                                        // These per-distributor fields are reset before each
                                                        // row, so the previous distributor's cut-off date
                                                        // and flags do not carry over.
                                                        isNonFWHCImportStart = false;
                                                        strDiffCutOffDate = "";
                                                        returnPeriodFlag = true;
                                                        isDiffImportDist = false;
                                                        isFileForDiff = false;
                                                        isFileForOld = false;
                                                        distName = reader["distributor"].ToString();
                                                        DIST_ERPCODE = reader["erpcode"].ToString();

                                                        currentErpCode = DIST_ERPCODE;
                                                        DIST_ID = int.Parse(reader["distributorid"].ToString()).ToString();

                                                        // The XML defaults are reloaded for each
                                                        // distributor, then replaced by that distributor's
                                                        // row in DistributorFileTypeSettings.
                                                        VERIFIEDFOLDERPATH = dtXML.Rows[0]["VERIFIEDFOLDERPATH"].ToString();
                                                        // TOTALFILES, FILENAMING and CHECKFILESEQUENCE start
                                                        // from the XML, and the distributor's settings row
                                                        // then overrides the first two.
                                                        TOTALFILES = dtXML.Rows[0]["TOTALFILES"].ToString();
                                                        FILENAMING = dtXML.Rows[0]["FILENAMING"].ToString();
                                                        CHECKFILESEQUENCE = dtXML.Rows[0]["CHECKFILESEQUENCE"].ToString();

                                                        //now from distributor Table
                                                        cmd1 = new OdbcCommand("select FileSequence,NamingConvension,NoOfFiles, a.controlid as FileType, b.ControlId as FileExtension,DateFormat,DiffCutOffDate,IsDifferentialImport from DistributorFileTypeSettings, FileTypemaster a, FileTypeMaster b where  a.id=DistributorFileTypeSettings.filetype and b.id=DistributorFileTypeSettings.FileExtension and distributorid ='" + DIST_ID.PadLeft(15, '0') + "'", conn1);
                                                        OdbcDataReader reader1 = cmd1.ExecuteReader();
                                                        while (reader1.Read())
                                                        {
                                                            TOTALFILES = reader1["NoOfFiles"].ToString();
                                                            FILENAMING = reader1["NamingConvension"].ToString();
                                                            if (reader1["DiffCutOffDate"].ToString() != "")
                                                                strDiffCutOffDate = reader1["DiffCutOffDate"].ToString();
                                                            if (reader1["IsDifferentialImport"].ToString() != "")
                                                                isDiffImportDist = Boolean.Parse(reader1["IsDifferentialImport"].ToString());
                                                            CHECKFILESEQUENCEDIST = reader1["FileSequence"].ToString();
                                                            FILETYPE = reader1["FileType"].ToString();
                                                            FILEEXTENSION = reader1["FileExtension"].ToString();
                                                            DISTDATEFORMAT = reader1["DateFormat"].ToString();
                                                            strDistDateFormat = reader1["DateFormat"].ToString();
                                                        }
                                                        // The reader is closed before the next command on
                                                        // conn1 for the following distributor.
                                                        reader1.Close();

                                                        if (FILETYPE != "" && FILETYPE != null && FILETYPE != "UNKNOWN")
                                                        {
                                                            // These XML values are copied into fields again for
                                                            // every accepted distributor.
                                                            CHECKBYPRODUCT = dtXML.Rows[0]["CHECKBYPRODUCT"].ToString();
                                                            DATEPERIOD = dtXML.Rows[0]["DATEPERIOD"].ToString();
                                                            SENDMAILFLAG = dtXML.Rows[0]["SENDMAILFLAG"].ToString();
                                                            SMTPSERVER = dtXML.Rows[0]["SMTPSERVER"].ToString();
                                                            SMTPSERVERPORT = dtXML.Rows[0]["SMTPSERVERPORT"].ToString();
                                                            SMTPUSERID = dtXML.Rows[0]["SMTPUSERID"].ToString();
                                                            SMTPPWD = dtXML.Rows[0]["SMTPPASSWORD"].ToString();
                                                            // A non-empty LOGFILEMAILID takes precedence over
                                                            // the SMTP user id as the recipient.
                                                            if (emailIdFromSettings != "")
                                                                TOEMAILID = emailIdFromSettings;
                                                            else
                                                            TOEMAILID = SMTPUSERID;
                                                            YEAREXTENSION = dtXML.Rows[0]["YEAREXTENSION"].ToString();
                                                            SPLITFILEPERIOD = dtXML.Rows[0]["SPLITFILEPERIOD"].ToString();
                                                            FINYEARMONTH = dtXML.Rows[0]["FINYEARMONTH"].ToString();
                                                            WHOLEFILEFOLDERPATH = dtXML.Rows[0]["WHOLEFILEFOLDERPATH"].ToString();
                                                            DUPLICATEVOUCHERCHECK = dtXML.Rows[0]["DUPLICATEVOUCHERCHECK"].ToString();
                                                            POSTDATECHECK = dtXML.Rows[0]["POSTDATECHECK"].ToString();
                                                            DateTime finYearStartDate = new DateTime();
                                                            if (FINYEARMONTH != "")
                                                            {
                                                                // TryParse uses the current culture, so the accepted
                                                                // FINYEARMONTH layout depends on the machine's
                                                                // settings.
                                                                if (!DateTime.TryParse(FINYEARMONTH, out finYearStartDate))
                                                                {

                                                                    txtToDt.WriteToLogFile("MainForm_Load ", " Financial Year Start date not valid ");
                                                                    // A missing or unparsable FINYEARMONTH breaks out of
                                                                    // the distributor loop, so no later distributor in
                                                                    // this pass is inspected.
                                                                    break;
                                                                }
                                                            }
                                                            else
                                                            {

                                                                txtToDt.WriteToLogFile("MainForm_Load ", " Financial Year Start date not provided ");
                                                                break;
                                                            }
                                                            // DATEPERIOD is split on '-' into strArrValidDates.
                                                            strArrValidDates = DATEPERIOD.Split('-');
                                                            // Two sequences are kept, the XML CHECKFILESEQUENCE
                                                            // and the distributor's FileSequence. Naming 2
                                                            // counts with both.
                                                            strArrFileSequence = CHECKFILESEQUENCE.Split(',');
                                                            strArrFileSequenceDist = CHECKFILESEQUENCEDIST.Split(',');
                                                            // validName pads the id to at least two digits. For
                                                            // example, 7 becomes 07 and 123 stays 123.
                                                            validName = DIST_ID.PadLeft(2, '0');

                                                            txtToDt.WriteToLogFile("MainForm_Load ", distName + " : " + DIST_ERPCODE + " Inspection Started");

                                                            if (!Directory.Exists(VERIFIEDFOLDERPATH))
                                                            {
                                                                Directory.CreateDirectory(VERIFIEDFOLDERPATH);
                                                            }

                                                            if (FILENAMING == "1")
                                                            {
                                                                // With naming 1, the pattern is ??<2-digit id><year
                                                                // extension>??.<ext>. For id 7 and extension "24",
                                                                // that is ??0724??.txt.
                                                                noOfFiles = di.GetFiles("??" + int.Parse(DIST_ID).ToString().PadLeft(2, '0').ToString() + YEAREXTENSION + "??." + FILEEXTENSION).Length;
                                                            }
                                                            else if (FILENAMING == "2")
                                                            {
                                                                // For sequence PRODUCT,RETAILER,SALES and extension
                                                                // txt, this counts ABC_D001_PRODUCT.txt,
                                                                // ABC_D001_RETAILER.txt and ABC_D001_SALES.txt, each
                                                                // adding 0 or 1.
                                                                noOfFiles = 0;
                                                                for (int rr = 0; rr < strArrFileSequence.Length; rr++)
                                                                {
                                                                    noOfFiles += di.GetFiles(COMPANYALIAS + "_" + DIST_ERPCODE + "_" + strArrFileSequence[rr] + "." + FILEEXTENSION).Length;
                                                                }
                                                            }
                                                            else if (FILENAMING == "3")
                                                            {
                                                                // Naming 3 counts every file that starts with
                                                                // <alias>_<code> and has the distributor's
                                                                // extension, so ABC_D0010_X.txt also counts for
                                                                // D001. Any other naming value leaves noOfFiles as
                                                                // it was.
                                                                noOfFiles = di.GetFiles(COMPANYALIAS + "_" + DIST_ERPCODE + "*." + FILEEXTENSION).Length;
                                                            }

                                                            // The set must match exactly. It is counted first
                                                            // with the XML sequence, then again with the
                                                            // distributor's own sequence, and both counts must
                                                            // equal NoOfFiles.
                                                            if (noOfFiles == Convert.ToInt32(TOTALFILES))
                                                            {
                                                                // Only naming 2 recounts. For naming 1 and 3 the
                                                                // second check repeats the first and passes.
                                                                if (FILENAMING == "2")
                                                                {
                                                                    noOfFiles = 0;
                                                                    for (int rr = 0; rr < strArrFileSequenceDist.Length; rr++)
                                                                    {
                                                                        noOfFiles += di.GetFiles(COMPANYALIAS + "_" + DIST_ERPCODE + "_" + strArrFileSequenceDist[rr] + "." + FILEEXTENSION).Length;
                                                                    }
                                                                }
                                                                if (noOfFiles == Convert.ToInt32(TOTALFILES))
                                                                {
                                                                    k++;
                                                                    txtToDt.WriteToLogFile("startprocess ", "Dist loop " + k.ToString());

                                                                    // PRODUCT, RETAILER and CLOSINGSTOCK are removed
                                                                    // from the sequence. Only transaction files are
                                                                    // compared by their DATERANGE line.
                                                                    string dateRangeValue = CHECKFILESEQUENCEDIST.Replace("PRODUCT,RETAILER,", "");
                                                                    dateRangeValue = dateRangeValue.Replace(",CLOSINGSTOCK", "");
                                                                    string[] checkFileType = dateRangeValue.Split(',');
                                                                    // dateRange has one slot per remaining type, while j
                                                                    // counts only the range lines actually found.
                                                                    string[] dateRange = new string[checkFileType.Length];
                                                                    int j = 0;
                                                                    for (int rr = 0; rr < checkFileType.Length; rr++)
                                                                    {
                                                                        foreach (System.IO.FileInfo itemOther in di.GetFileSystemInfos(COMPANYALIAS + "_" + DIST_ERPCODE + "_" + checkFileType[rr] + "." + FILEEXTENSION))
                                                                        {
                                                                            //read the file in text
                                                                            string[] lines = File.ReadAllLines(itemOther.FullName);
                                                                            if (lines.Length != 0)
                                                                            {
                                                                                if (lines[0].Contains("DATERANGE"))
                                                                                {
                                                                                    // Only files whose name contains SALE, PURCHASE or
                                                                                    // ADJUSTMENT count toward the range comparison.
                                                                                    if ((itemOther.Name.Contains("SALE") || itemOther.Name.Contains("PURCHASE") || itemOther.Name.Contains("ADJUSTMENT")))
                                                                                    {
                                                                                        dateRange[j] = lines[0];
                                                                                        j++;
                                                                                    }
                                                                                }
                                                                            }
                                                                        }
                                                                    }
                                                                    // dateRange has one slot per transaction type
                                                                    // whether or not a range was found. Only the j
                                                                    // ranges found are compared, so a type without one,
                                                                    // such as BILL, does not reject the set.
                                                                    if (dateRange.Length > 1)
                                                                    {
                                                                        bool dateRangeFlag = true;
                                                                        // Neighbouring pairs are compared, so a single
                                                                        // differing range clears the flag even when all the
                                                                        // others agree.
                                                                        for (int rr = 0; rr < j - 1; rr++)
                                                                        {
                                                                            // Every first line must be identical text, including
                                                                            // the DATERANGE keyword and the quoting. Matching
                                                                            // dates written differently still count as a
                                                                            // mismatch.
                                                                            if (dateRange[rr] != dateRange[rr + 1])
                                                                            {
                                                                                dateRangeFlag = false;
                                                                            }
                                                                        }
                                                                        if (dateRangeFlag)
                                                                        {
                                                                            // The zip is made before importFiles is called on
                                                                            // the same folder.
                                                                            if (IsCreateZipForMailData)
                                                                                Zip(FOLDERPATH, MailUploadedData, DIST_ERPCODE);
                                                                            importFiles(FOLDERPATH);
                                                                        }
                                                                        else
                                                                        {
                                                                            txtToDt.WriteToLogFile("MainForm_Load ", "DATERANGE does not match in all files" + Environment.NewLine);
                                                                            // MailErrorBody collects HTML lines separated by
                                                                            // <br/>, and it is later sent as the body of the
                                                                            // error mail.
                                                                            MailErrorBody = MailErrorBody + distName + ": " + DIST_ERPCODE + ": DATERANGE does not match in all files <br/>";
                                                                            for (int rr = 0; rr < checkFileType.Length; rr++)
                                                                            {
                                                                                txtToDt.WriteToLogFile("MainForm_Load ", checkFileType[rr] + ": " + dateRange[rr]);
                                                                                MailErrorBody = MailErrorBody + checkFileType[rr] + ": " + dateRange[rr];
                                                                                // For a mismatch, the whole set is moved to the
                                                                                // rejected folder. This happens inside the per-type
                                                                                // loop, so later passes find no files, and only the
                                                                                // log repeats.
                                                                                foreach (System.IO.FileInfo itemOther in di.GetFileSystemInfos(COMPANYALIAS + "_" + DIST_ERPCODE + "_*." + FILEEXTENSION))
                                                                                {
                                                                                    if (POSTFIXTIMESTAMP.ToUpper() == "YES")
                                                                                    {
                                                                                        // The timestamp uses the 24-hour clock, so only a
                                                                                        // rejection of the same name within a second shares
                                                                                        // a target.
                                                                                        string strFileName = itemOther.Name.Substring(0, itemOther.Name.IndexOf('.')) + "_" + DateTime.Now.ToString("yyyyMMddHHmmss") + "." + FILEEXTENSION;
                                                                                        File.Copy(FOLDERPATH + "\\" + itemOther.Name, RejectedFilePath + "\\" + strFileName, true);
                                                                                    }
                                                                                    else File.Copy(FOLDERPATH + "\\" + itemOther.Name, RejectedFilePath + "\\" + itemOther.Name, true);
                                                                                    File.Delete(FOLDERPATH + "\\" + itemOther.Name);
                                                                                    list.Remove(FOLDERPATH + "\\" + itemOther.Name);
                                                                                }
                                                                            }
                                                                            txtToDt.WriteToLogFile("MainForm_Load ", "Files Moved To Rejected Folder");
                                                                        }
                                                                    }
                                                                    else
                                                                    {
                                                                        // With at most one transaction type there is nothing
                                                                        // to compare, so the set is imported directly.
                                                                        if (IsCreateZipForMailData)
                                                                            Zip(FOLDERPATH, MailUploadedData, DIST_ERPCODE);
                                                                        importFiles(FOLDERPATH);
                                                                    }
                                                                    if (MailErrorBody != "")
                                                                        MailErrorBody = MailErrorBody + " <br/> ";
                                                                }
                                                                else
                                                                {
                                                                    // The count matched the XML sequence but not the
                                                                    // distributor's sequence. Files that are present
                                                                    // move to the incomplete-sets folder, and a missing
                                                                    // one is reported.
                                                                    txtToDt.WriteToLogFile("MainForm_Load ", "No. of Files matching but required files missing");
                                                                    // Each expected file is tested on its own, so the
                                                                    // log names every missing one.
                                                                    for (int rr = 0; rr < strArrFileSequenceDist.Length; rr++)
                                                                    {
                                                                        if (FILENAMING == "1")
                                                                        {
                                                                            if (!(di.GetFileSystemInfos(strArrFileSequenceDist[rr] + validName + YEAREXTENSION + "*." + FILEEXTENSION).Length == 1))
                                                                            {
                                                                                txtToDt.WriteToLogFile("MainForm_Load ", strArrFileSequenceDist[rr] + validName + "*." + FILEEXTENSION + " file not present");
                                                                                // flagAD is cleared for each missing file.
                                                                                flagAD = false;
                                                                            }
                                                                        }
                                                                        else if (FILENAMING == "2")
                                                                        {
                                                                            if (!(di.GetFileSystemInfos(COMPANYALIAS + "_" + DIST_ERPCODE + "_" + strArrFileSequenceDist[rr] + "." + FILEEXTENSION).Length == 1))
                                                                            {
                                                                                txtToDt.WriteToLogFile("MainForm_Load ", COMPANYALIAS + "_" + DIST_ERPCODE + "_" + strArrFileSequenceDist[rr] + "." + FILEEXTENSION + " file not present");
                                                                                MailErrorBody = MailErrorBody + COMPANYALIAS + "_" + DIST_ERPCODE + "_" + strArrFileSequenceDist[rr] + "." + FILEEXTENSION + " file not present <br/> ";
                                                                                flagAD = false;
                                                                            }
                                                                            else
                                                                            {
                                                                                // Present files of the incomplete set are moved to
                                                                                // MovedReceiveIncompleteSets, replacing any file of
                                                                                // the same name there.
                                                                                if (File.Exists(ReceivePath + "\\" + COMPANYALIAS + "_" + DIST_ERPCODE + "_" + strArrFileSequenceDist[rr] + "." + FILEEXTENSION))
                                                                                {
                                                                                    File.Copy(ReceivePath + "\\" + COMPANYALIAS + "_" + DIST_ERPCODE + "_" + strArrFileSequenceDist[rr] + "." + FILEEXTENSION, MovedReceiveIncompleteSets + "\\" + COMPANYALIAS + "_" + DIST_ERPCODE + "_" + strArrFileSequenceDist[rr] + "." + FILEEXTENSION, true);
                                                                                    File.Delete(ReceivePath + "\\" + COMPANYALIAS + "_" + DIST_ERPCODE + "_" + strArrFileSequenceDist[rr] + "." + FILEEXTENSION);
                                                                                    // This path has no separator after ReceivePath and
                                                                                    // hardcodes ".txt", so the entry is removed from
                                                                                    // list only when both happen to match.
                                                                                    list.Remove(ReceivePath + COMPANYALIAS + "_" + DIST_ERPCODE + "_" + strArrFileSequenceDist[rr] + ".txt");
                                                                                }
                                                                            }
                                                                        }
                                                                    }
                                                                }
                                                            }
                                                            else
                                                            {
                                                                // With fewer files than required, the distributor is
                                                                // named in the mail error body. The primary-file
                                                                // pseudo-distributor is left out of that report, and
                                                                // present files are moved aside.
                                                                if (noOfFiles < Convert.ToInt32(TOTALFILES))
                                                                {
                                                                    // The primary-file pseudo-distributor goes through
                                                                    // the same checks but is not named in the mail.
                                                                    if (DIST_ERPCODE != strCMP_PRIMARYFILE)
                                                                    {
                                                                        txtToDt.WriteToLogFile("MainForm_Load ", "No. of Files does not match requirement of " + TOTALFILES + " files");
                                                                        MailErrorBody = MailErrorBody + distName + " : " + DIST_ERPCODE + " No. of Files does not match requirement of " + TOTALFILES + " files <br/> ";
                                                                    }

                                                                    // This branch walks the XML sequence, while the
                                                                    // mismatch branch above walks the distributor's own
                                                                    // sequence.
                                                                    for (int rr = 0; rr < strArrFileSequence.Length; rr++)
                                                                    {
                                                                        if (FILENAMING == "1")
                                                                        {
                                                                            if (!(di.GetFileSystemInfos(strArrFileSequence[rr] + validName + YEAREXTENSION + "*." + FILEEXTENSION).Length == 1))
                                                                            {
                                                                                txtToDt.WriteToLogFile("MainForm_Load ", strArrFileSequence[rr] + validName + "*." + FILEEXTENSION + " file not present");
                                                                                flagAD = false;
                                                                            }
                                                                        }
                                                                        else if (FILENAMING == "2")
                                                                        {
                                                                            if (!(di.GetFileSystemInfos(COMPANYALIAS + "_" + DIST_ERPCODE + "_" + strArrFileSequence[rr] + "." + FILEEXTENSION).Length == 1))
                                                                            {
                                                                                txtToDt.WriteToLogFile("MainForm_Load ", COMPANYALIAS + "_" + DIST_ERPCODE + "_" + strArrFileSequence[rr] + "." + FILEEXTENSION + " file not present");
                                                                                flagAD = false;
                                                                            }
                                                                            else
                                                                            {
                                                                                if (File.Exists(ReceivePath + "\\" + COMPANYALIAS + "_" + DIST_ERPCODE + "_" + strArrFileSequence[rr] + "." + FILEEXTENSION))
                                                                                {
                                                                                    File.Copy(ReceivePath + "\\" + COMPANYALIAS + "_" + DIST_ERPCODE + "_" + strArrFileSequence[rr] + "." + FILEEXTENSION, MovedReceiveIncompleteSets + "\\" + COMPANYALIAS + "_" + DIST_ERPCODE + "_" + strArrFileSequence[rr] + "." + FILEEXTENSION, true);
                                                                                    File.Delete(ReceivePath + "\\" + COMPANYALIAS + "_" + DIST_ERPCODE + "_" + strArrFileSequence[rr] + "." + FILEEXTENSION);
                                                                                    list.Remove(ReceivePath + COMPANYALIAS + "_" + DIST_ERPCODE + "_" + strArrFileSequence[rr] + ".txt");
                                                                                }
                                                                            }
                                                                        }
                                                                    }
                                                                }
                                                                else
                                                                {
                                                                    // With more files than required, the distributor's
                                                                    // whole set goes to the incomplete-sets folder.
                                                                    foreach (System.IO.FileInfo itemOther in di.GetFileSystemInfos(COMPANYALIAS + "_" + DIST_ERPCODE + "_*." + FILEEXTENSION))
                                                                    {
                                                                        // Every file of the distributor is moved, whether or
                                                                        // not it appears in the expected sequence.
                                                                        File.Copy(ReceivePath + "\\" + itemOther.Name, MovedReceiveIncompleteSets + "\\" + itemOther.Name, true);
                                                                        File.Delete(ReceivePath + "\\" + itemOther.Name);
                                                                        list.Remove(ReceivePath + "\\" + itemOther.Name);
                                                                    }
                                                                    // With NoOfFiles 5 and seven files present, for
                                                                    // example, the log reads "requirement of 5 files,
                                                                    // received 7 files".
                                                                    txtToDt.WriteToLogFile("MainForm_Load ", " No. of Files does not match requirement of " + TOTALFILES + " files, received " + noOfFiles.ToString() + " files");
                                                                    MailErrorBody = MailErrorBody + distName + " : " + DIST_ERPCODE + ", No. of Files does not match requirement of " + TOTALFILES + " files, received " + noOfFiles.ToString() + " files <br/> ";
                                                                }
                                                            }
                                                            txtToDt.WriteToLogFile("MainForm_Load ", distName + " : " + DIST_ERPCODE + "Inspection Ended " + Environment.NewLine);
                                                        }
                                                        else
                                                        {
                                                            // A distributor without a usable FILETYPE is only
                                                            // logged. Its files stay in the folder and go to
                                                            // MovedOtherFiles with the other leftovers if they
                                                            // are still there at the end.
                                                            txtToDt.WriteToLogFile("MainForm_Load SERVER side ", "FILETYPE not specified for " + DIST_ERPCODE + ", Can Not Inspect File" + Environment.NewLine);
                                                        }
                                                    }
                                                    else
                                                    {
                                                        txtToDt.WriteToLogFile("MainForm_Load ", "Stopped as Importing Running " + Environment.NewLine);
                                                        // Application.Exit only asks the message loop to
                                                        // stop. The break leaves the reader loop, and the
                                                        // rest of the method, including the finally block,
                                                        // still runs.
                                                        Application.Exit();
                                                        break;
                                                    }
                                                }
                                                // The reader on conn is closed before the
                                                // inactive-distributor query reuses conn.
                                                reader.Close();

                                                // When inactive distributors are excluded from
                                                // inspection, their files are moved to the inactive
                                                // folder so they do not land among the other files.
                                                if (!InactiveDistributors)
                                                {
                                                    // conn may still be open from the reader above, so
                                                    // it is opened only when it is closed.
                                                    if (conn.State == ConnectionState.Closed)
                                                        conn.Open();
                                                    strDist = "select pdistributor.distributorid,erpcode,distributor from pdistributor,DistributorFileTypeSettings  where  DistributorFileTypeSettings.distributorid= pdistributor.distributorid  ";
                                                    if (flagApplyCutOffDateDiff)
                                                        strDist += " and DistributorFileTypeSettings.IsDifferentialImport = 'true' ";
                                                    // This mirrors the inspection query with
                                                    // IsActive='false', so it lists distributors that
                                                    // sent files but were left out above.
                                                    strDist += " and  pdistributor.IsActive='false' ";
                                                    strDist = strDist + " and pdistributor.ERPCode in (" + strErpCodeList + ")";
                                                    // The union brings the pseudo-distributor into this
                                                    // loop too, so files named <alias>_<primary>_*.<ext>
                                                    // are also moved.
                                                    strDist = strDist + " union select '000000000000000' ,'" + strCMP_PRIMARYFILE + "','" + strCMP_PRIMARYFILE + "' from pdistributor,DistributorFileTypeSettings  where DistributorFileTypeSettings.distributorid='000000000000000'  order by pdistributor.distributorid";

                                                    cmd = new OdbcCommand(strDist, conn);
                                                    reader = cmd.ExecuteReader();
                                                    while (reader.Read())
                                                    {
                                                        strDiffCutOffDate = "";
                                                        returnPeriodFlag = true;
                                                        isDiffImportDist = false;
                                                        isFileForDiff = false;
                                                        isFileForOld = false;
                                                        distName = reader["distributor"].ToString();
                                                        DIST_ERPCODE = reader["erpcode"].ToString();
                                                        currentErpCode = DIST_ERPCODE;
                                                        DIST_ID = int.Parse(reader["distributorid"].ToString()).ToString();

                                                        // FILEEXTENSION here is the value left by the last
                                                        // distributor read above, because this loop reads no
                                                        // settings row.
                                                        foreach (System.IO.FileInfo item in di.GetFileSystemInfos(COMPANYALIAS + "_" + DIST_ERPCODE + "_*." + FILEEXTENSION))
                                                        {
                                                            File.Copy(FOLDERPATH + "/" + item.Name, InactiveDistributorPath + "/" + item.Name, true);
                                                            File.Delete(FOLDERPATH + "/" + item.Name);
                                                            list.Remove(FOLDERPATH + "/" + item.Name);
                                                        }
                                                    }
                                                }
                                            }
                                            else
                                                txtToDt.WriteToLogFile("MainForm_Load ", "No files in RECEIVE Folder" + Environment.NewLine);

                                            // The second pass inspects the NONFWHCPATH folder.
                                            // From here on, FOLDERPATH and di point there instead
                                            // of the receive folder.
                                            di = new DirectoryInfo(NONFWHCPATH);
                                            // The rejection moves below build source paths from
                                            // FOLDERPATH, so it is switched to NONFWHCPATH as
                                            // well.
                                            FOLDERPATH = NONFWHCPATH;
                                            txtToDt.WriteToLogFile("MainForm_Load ", "Start Non FileWiseHashCode Entry Loop ");
                                            DataTable dtERPCodes = new DataTable();
                                            // dtERPCodes is a one-column table that holds each ERP
                                            // code only once.
                                            dtERPCodes.Columns.Add("ERPCODE");
                                            // Only .txt files are gathered here, whatever
                                            // extension the distributors' settings name.
                                            foreach (System.IO.FileInfo item in di.GetFileSystemInfos(COMPANYALIAS + "_*.txt"))
                                            {
                                                isFileForOld = false;
                                                string strERPCode = item.Name;
                                                strERPCode = strERPCode.Substring(strERPCode.IndexOf("_") + 1);
                                                // The code here runs from after the first '_' to the
                                                // last '_'. For example, "ABC_D001_SALES.txt" gives
                                                // D001. dtERPCodes keeps each code once.
                                                strERPCode = strERPCode.Substring(0, strERPCode.LastIndexOf("_"));

                                                DIST_ERPCODE = strERPCode;
                                                string expression;
                                                expression = "ERPCODE = '" + DIST_ERPCODE.Replace("'", "''") + "'";
                                                DataRow[] foundRows = dtERPCodes.Select(expression);
                                                // Select returns an empty array when the code is
                                                // new, so each code is added once.
                                                if (foundRows != null && foundRows.Length == 0)
                                                {
                                                    dtERPCodes.Rows.Add(new object[] { DIST_ERPCODE });
                                                }
                                            }
                                            foreach (DataRow dr in dtERPCodes.Rows)
                                            {
                                                // isNonFWHCImportStart is true for this pass, while
                                                // the receive pass set it false.
                                                isNonFWHCImportStart = true;
                                                strDiffCutOffDate = "";
                                                returnPeriodFlag = true;
                                                isDiffImportDist = false;
                                                isFileForDiff = false;
                                                isFileForOld = false;
                                                DIST_ERPCODE = dr["ERPCODE"].ToString();
                                                if (conn.State == ConnectionState.Closed)
                                                    conn.Open();
                                                if (conn1.State == ConnectionState.Closed)
                                                    conn1.Open();

                                                // Only the last matching distributor row is kept. If
                                                // no row matches, DIST_ID keeps the previous value.
                                                cmd = new OdbcCommand("SELECT distributorid,Distributor FROM Pdistributor WHERE erpcode = ?", conn);
                                                cmd.Parameters.AddWithValue("@erpcode", DIST_ERPCODE);
                                                OdbcDataReader reader = cmd.ExecuteReader();
                                                while (reader.Read())
                                                {
                                                    DIST_ID = reader["distributorid"].ToString();
                                                    distName = reader["Distributor"].ToString();
                                                }

                                                //from distributor Table
                                                cmd1 = new OdbcCommand("select FileSequence,NamingConvension,NoOfFiles, a.controlid as FileType, b.ControlId as FileExtension,DateFormat,DiffCutOffDate,IsDifferentialImport from DistributorFileTypeSettings, FileTypemaster a, FileTypeMaster b where  a.id=DistributorFileTypeSettings.filetype and b.id=DistributorFileTypeSettings.FileExtension and distributorid ='" + DIST_ID.PadLeft(15, '0') + "' and DistributorFileTypeSettings.IsDifferentialImport='true'", conn1);
                                                OdbcDataReader reader1 = cmd1.ExecuteReader();
                                                // IMPORTINGPROCESS is checked again for each
                                                // settings row, on conn, while the reader on conn1
                                                // is open.
                                                while (reader1.Read())
                                                {
                                                    cmd = new OdbcCommand("SELECT NAME FROM SETTINGS WHERE ID = 'IMPORTINGPROCESS'", conn);
                                                    qresult = cmd.ExecuteScalar();
                                                    if (qresult != null && qresult != System.DBNull.Value)
                                                    {
                                                        strIMPORTINGPROCESS = qresult.ToString();
                                                    }

                                                    if (strIMPORTINGPROCESS == "0")
                                                    {
                                                        TOTALFILES = reader1["NoOfFiles"].ToString();
                                                        FILENAMING = reader1["NamingConvension"].ToString();
                                                        if (reader1["DiffCutOffDate"].ToString() != "")
                                                            strDiffCutOffDate = reader1["DiffCutOffDate"].ToString();
                                                        if (reader1["IsDifferentialImport"].ToString() != "")
                                                            isDiffImportDist = Boolean.Parse(reader1["IsDifferentialImport"].ToString());
                                                        CHECKFILESEQUENCEDIST = reader1["FileSequence"].ToString();
                                                        FILETYPE = reader1["FileType"].ToString();
                                                        FILEEXTENSION = reader1["FileExtension"].ToString();
                                                        DISTDATEFORMAT = reader1["DateFormat"].ToString();
                                                        strDistDateFormat = reader1["DateFormat"].ToString();

                                                        if (FILETYPE != "" && FILETYPE != null && FILETYPE != "UNKNOWN")
                                                        {
                                                            CHECKBYPRODUCT = dtXML.Rows[0]["CHECKBYPRODUCT"].ToString();
                                                            CHECKFILESEQUENCE = dtXML.Rows[0]["CHECKFILESEQUENCE"].ToString();
                                                            DATEPERIOD = dtXML.Rows[0]["DATEPERIOD"].ToString();
                                                            SENDMAILFLAG = dtXML.Rows[0]["SENDMAILFLAG"].ToString();
                                                            SMTPSERVER = dtXML.Rows[0]["SMTPSERVER"].ToString();
                                                            SMTPSERVERPORT = dtXML.Rows[0]["SMTPSERVERPORT"].ToString();
                                                            SMTPUSERID = dtXML.Rows[0]["SMTPUSERID"].ToString();
                                                            SMTPPWD = dtXML.Rows[0]["SMTPPASSWORD"].ToString();
                                                            if (emailIdFromSettings != "")
                                                                TOEMAILID = emailIdFromSettings;
                                                            else
                                                                TOEMAILID = SMTPUSERID;
                                                            YEAREXTENSION = dtXML.Rows[0]["YEAREXTENSION"].ToString();
                                                            SPLITFILEPERIOD = dtXML.Rows[0]["SPLITFILEPERIOD"].ToString();
                                                            FINYEARMONTH = dtXML.Rows[0]["FINYEARMONTH"].ToString();
                                                            WHOLEFILEFOLDERPATH = dtXML.Rows[0]["WHOLEFILEFOLDERPATH"].ToString();
                                                            DUPLICATEVOUCHERCHECK = dtXML.Rows[0]["DUPLICATEVOUCHERCHECK"].ToString();
                                                            POSTDATECHECK = dtXML.Rows[0]["POSTDATECHECK"].ToString();
                                                            DateTime finYearStartDate = new DateTime();
                                                            if (FINYEARMONTH != "")
                                                            {
                                                                if (!DateTime.TryParse(FINYEARMONTH, out finYearStartDate))
                                                                {

                                                                    txtToDt.WriteToLogFile("MainForm_Load ", " Financial Year Start date not valid ");
                                                                    // Here break leaves only the settings-row loop, so
                                                                    // the next ERP code in dtERPCodes is still
                                                                    // processed.
                                                                    break;
                                                                }
                                                            }
                                                            else
                                                            {

                                                                txtToDt.WriteToLogFile("MainForm_Load ", " Financial Year Start date not provided ");
                                                                break;
                                                            }
                                                            strArrValidDates = DATEPERIOD.Split('-');
                                                            strArrFileSequence = CHECKFILESEQUENCE.Split(',');
                                                            strArrFileSequenceDist = CHECKFILESEQUENCEDIST.Split(',');
                                                            validName = DIST_ID.PadLeft(2, '0');

                                                            txtToDt.WriteToLogFile("MainForm_Load ", distName + " : " + DIST_ERPCODE + " Inspection Started");

                                                            if (!Directory.Exists(VERIFIEDFOLDERPATH))
                                                            {
                                                                Directory.CreateDirectory(VERIFIEDFOLDERPATH);
                                                            }

                                                            if (FILENAMING == "1")
                                                            {
                                                                noOfFiles = di.GetFiles("??" + int.Parse(DIST_ID).ToString().PadLeft(2, '0').ToString() + YEAREXTENSION + "??." + FILEEXTENSION).Length;
                                                            }
                                                            else if (FILENAMING == "2")
                                                            {
                                                                noOfFiles = 0;
                                                                for (int rr = 0; rr < strArrFileSequenceDist.Length; rr++)
                                                                {
                                                                    noOfFiles += di.GetFiles(COMPANYALIAS + "_" + DIST_ERPCODE + "_" + strArrFileSequenceDist[rr] + "." + FILEEXTENSION).Length;
                                                                }
                                                            }
                                                            else if (FILENAMING == "3")
                                                            {
                                                                noOfFiles = di.GetFiles(COMPANYALIAS + "_" + DIST_ERPCODE + "*." + FILEEXTENSION).Length;
                                                            }

                                                            // Here the count only has to reach NoOfFiles, so
                                                            // extra files do not reject the set as they do in
                                                            // the receive pass.
                                                            if (noOfFiles >= Convert.ToInt32(TOTALFILES))
                                                            {
                                                                if (FILENAMING == "2")
                                                                {
                                                                    noOfFiles = 0;
                                                                    for (int rr = 0; rr < strArrFileSequenceDist.Length; rr++)
                                                                    {
                                                                        noOfFiles += di.GetFiles(COMPANYALIAS + "_" + DIST_ERPCODE + "_" + strArrFileSequenceDist[rr] + "." + FILEEXTENSION).Length;
                                                                    }
                                                                }
                                                                if (noOfFiles >= Convert.ToInt32(TOTALFILES))
                                                                {
                                                                    k++;
                                                                    txtToDt.WriteToLogFile("startprocess ", "Dist loop " + k.ToString());

                                                                    string dateRangeValue = CHECKFILESEQUENCEDIST.Replace("PRODUCT,RETAILER,", "");
                                                                    dateRangeValue = dateRangeValue.Replace(",CLOSINGSTOCK", "");
                                                                    string[] checkFileType = dateRangeValue.Split(',');
                                                                    string[] dateRange = new string[checkFileType.Length];
                                                                    int j = 0;
                                                                    for (int rr = 0; rr < checkFileType.Length; rr++)
                                                                    {
                                                                        foreach (System.IO.FileInfo itemOther in di.GetFileSystemInfos(COMPANYALIAS + "_" + DIST_ERPCODE + "_" + checkFileType[rr] + "." + FILEEXTENSION))
                                                                        {
                                                                            //read the file in text
                                                                            string[] lines = File.ReadAllLines(itemOther.FullName);
                                                                            if (lines.Length != 0)
                                                                            {
                                                                                if (lines[0].Contains("DATERANGE"))
                                                                                {
                                                                                    if ((itemOther.Name.Contains("SALE") || itemOther.Name.Contains("PURCHASE") || itemOther.Name.Contains("ADJUSTMENT")))
                                                                                    {
                                                                                        dateRange[j] = lines[0];
                                                                                        j++;
                                                                                    }
                                                                                }
                                                                            }
                                                                        }
                                                                    }
                                                                    if (dateRange.Length > 1)
                                                                    {
                                                                        bool dateRangeFlag = true;
                                                                        for (int rr = 0; rr < j - 1; rr++)
                                                                        {
                                                                            if (dateRange[rr] != dateRange[rr + 1])
                                                                            {
                                                                                dateRangeFlag = false;
                                                                            }
                                                                        }
                                                                        if (dateRangeFlag)
                                                                        {
                                                                            // This pass imports from NONFWHCPATH and does not
                                                                            // create a mail zip.
                                                                            importFiles(NONFWHCPATH);
                                                                        }
                                                                        else
                                                                        {
                                                                            txtToDt.WriteToLogFile("MainForm_Load ", "DATERANGE does not match in all files" + Environment.NewLine);
                                                                            MailErrorBody = MailErrorBody + distName + ": " + DIST_ERPCODE + ": DATERANGE does not match in all files <br/>";
                                                                            for (int rr = 0; rr < checkFileType.Length; rr++)
                                                                            {
                                                                                txtToDt.WriteToLogFile("MainForm_Load ", checkFileType[rr] + ": " + dateRange[rr]);
                                                                                MailErrorBody = MailErrorBody + checkFileType[rr] + ": " + dateRange[rr];
                                                                                foreach (System.IO.FileInfo itemOther in di.GetFileSystemInfos(COMPANYALIAS + "_" + DIST_ERPCODE + "_*." + FILEEXTENSION))
                                                                                {
                                                                                    if (POSTFIXTIMESTAMP.ToUpper() == "YES")
                                                                                    {
                                                                                        string strFileName = itemOther.Name.Substring(0, itemOther.Name.IndexOf('.')) + "_" + DateTime.Now.ToString("yyyyMMddHHmmss") + "." + FILEEXTENSION;
                                                                                        File.Copy(FOLDERPATH + "\\" + itemOther.Name, RejectedFilePath + "\\" + strFileName, true);
                                                                                    }
                                                                                    else File.Copy(FOLDERPATH + "\\" + itemOther.Name, RejectedFilePath + "\\" + itemOther.Name, true);
                                                                                    File.Delete(FOLDERPATH + "\\" + itemOther.Name);
                                                                                    list.Remove(FOLDERPATH + "\\" + itemOther.Name);
                                                                                }
                                                                            }
                                                                            txtToDt.WriteToLogFile("MainForm_Load ", "Files Moved To Rejected Folder");
                                                                        }
                                                                    }
                                                                    else
                                                                    {
                                                                        importFiles(NONFWHCPATH);
                                                                    }
                                                                    if (MailErrorBody != "")
                                                                        MailErrorBody = MailErrorBody + " <br/> ";
                                                                }
                                                                else
                                                                {
                                                                    txtToDt.WriteToLogFile("MainForm_Load ", "No. of Files matching but required files missing");
                                                                    for (int rr = 0; rr < strArrFileSequenceDist.Length; rr++)
                                                                    {
                                                                        if (FILENAMING == "1")
                                                                        {
                                                                            if (!(di.GetFileSystemInfos(strArrFileSequenceDist[rr] + validName + YEAREXTENSION + "*." + FILEEXTENSION).Length == 1))
                                                                            {
                                                                                txtToDt.WriteToLogFile("MainForm_Load ", strArrFileSequenceDist[rr] + validName + "*." + FILEEXTENSION + " file not present");
                                                                                flagAD = false;
                                                                            }
                                                                        }
                                                                        else if (FILENAMING == "2")
                                                                        {
                                                                            if (!(di.GetFileSystemInfos(COMPANYALIAS + "_" + DIST_ERPCODE + "_" + strArrFileSequenceDist[rr] + "." + FILEEXTENSION).Length == 1))
                                                                            {
                                                                                txtToDt.WriteToLogFile("MainForm_Load ", COMPANYALIAS + "_" + DIST_ERPCODE + "_" + strArrFileSequenceDist[rr] + "." + FILEEXTENSION + " file not present");
                                                                                flagAD = false;
                                                                            }
                                                                            else
                                                                            {
                                                                                // This test and move use ReceivePath rather than
                                                                                // FOLDERPATH, so they act on a file of the same name
                                                                                // in the receive folder.
                                                                                if (File.Exists(ReceivePath + "\\" + COMPANYALIAS + "_" + DIST_ERPCODE + "_" + strArrFileSequenceDist[rr] + "." + FILEEXTENSION))
                                                                                {
                                                                                    File.Copy(ReceivePath + "\\" + COMPANYALIAS + "_" + DIST_ERPCODE + "_" + strArrFileSequenceDist[rr] + "." + FILEEXTENSION, MovedReceiveIncompleteSets + "\\" + COMPANYALIAS + "_" + DIST_ERPCODE + "_" + strArrFileSequenceDist[rr] + "." + FILEEXTENSION, true);
                                                                                    File.Delete(ReceivePath + "\\" + COMPANYALIAS + "_" + DIST_ERPCODE + "_" + strArrFileSequenceDist[rr] + "." + FILEEXTENSION);
                                                                                    list.Remove(ReceivePath + COMPANYALIAS + "_" + DIST_ERPCODE + "_" + strArrFileSequenceDist[rr] + ".txt");
                                                                                }
                                                                            }
                                                                        }
                                                                    }
                                                                }
                                                            }
                                                            else
                                                            {
                                                                // There is no branch for more files than required
                                                                // here, because a larger count already passed the >=
                                                                // test.
                                                                txtToDt.WriteToLogFile("MainForm_Load ", "No. of Files does not match requirement of " + TOTALFILES + " files");
                                                                for (int rr = 0; rr < strArrFileSequence.Length; rr++)
                                                                {
                                                                    if (FILENAMING == "1")
                                                                    {
                                                                        if (!(di.GetFileSystemInfos(strArrFileSequence[rr] + validName + YEAREXTENSION + "*." + FILEEXTENSION).Length == 1))
                                                                        {
                                                                            txtToDt.WriteToLogFile("MainForm_Load ", strArrFileSequence[rr] + validName + "*." + FILEEXTENSION + " file not present");
                                                                            flagAD = false;
                                                                        }
                                                                    }
                                                                    else if (FILENAMING == "2")
                                                                    {
                                                                        if (!(di.GetFileSystemInfos(COMPANYALIAS + "_" + DIST_ERPCODE + "_" + strArrFileSequence[rr] + "." + FILEEXTENSION).Length == 1))
                                                                        {
                                                                            txtToDt.WriteToLogFile("MainForm_Load ", COMPANYALIAS + "_" + DIST_ERPCODE + "_" + strArrFileSequence[rr] + "." + FILEEXTENSION + " file not present");
                                                                            flagAD = false;
                                                                        }
                                                                        else
                                                                        {
                                                                            // This branch moves from FOLDERPATH, which is
                                                                            // NONFWHCPATH during this pass.
                                                                            if (File.Exists(FOLDERPATH + "\\" + COMPANYALIAS + "_" + DIST_ERPCODE + "_" + strArrFileSequence[rr] + "." + FILEEXTENSION))
                                                                            {
                                                                                File.Copy(FOLDERPATH + "\\" + COMPANYALIAS + "_" + DIST_ERPCODE + "_" + strArrFileSequence[rr] + "." + FILEEXTENSION, MovedReceiveIncompleteSets + "\\" + COMPANYALIAS + "_" + DIST_ERPCODE + "_" + strArrFileSequence[rr] + "." + FILEEXTENSION, true);
                                                                                File.Delete(FOLDERPATH + "\\" + COMPANYALIAS + "_" + DIST_ERPCODE + "_" + strArrFileSequence[rr] + "." + FILEEXTENSION);
                                                                                list.Remove(ReceivePath + COMPANYALIAS + "_" + DIST_ERPCODE + "_" + strArrFileSequence[rr] + ".txt");
                                                                            }
                                                                        }
                                                                    }
                                                                }
                                                            }
                                                            txtToDt.WriteToLogFile("MainForm_Load ", distName + " : " + DIST_ERPCODE + "Inspection Ended " + Environment.NewLine);
                                                        }
                                                    }
                                                    else
                                                    {
                                                        txtToDt.WriteToLogFile("MainForm_Load ", "Stopped as Importing Running " + Environment.NewLine);
                                                        // Unlike the receive pass, this does not break. The
                                                        // loop continues over the remaining settings rows
                                                        // and skips each one while the import is running.
                                                        Application.Exit();
                                                    }
                                                }
                                            }
                                            txtToDt.WriteToLogFile("MainForm_Load ", "End Non FileWiseHashCode Entry Loop " + Environment.NewLine);
                                            if (IsAlertSystem)
                                            {
                                                // The end time uses the invariant culture, so the
                                                // month abbreviation is in English whatever the
                                                // machine's culture.
                                                forAlertedit.EndTime = DateTime.Now.ToString("dd/MMM/yyyy hh:mm tt", System.Globalization.CultureInfo.InvariantCulture);
                                                monitoringProcessDML.executeUpdateNonQuery(strSQLiteConn, forAlertedit);
                                            }
                                        }
                                        else
                                            txtToDt.WriteToAppLogFile("MainForm_Load SERVER side ", "Needs database connection string " + Environment.NewLine);

                                        //move closing stock file to backup folder
                                        //also move other file which doesnt exists
                                        foreach (System.IO.FileInfo item in new DirectoryInfo(ReceivePath).GetFileSystemInfos("*_CLOSINGSTOCK.txt"))
                                        {
                                            if (File.Exists(ReceivePath + "\\" + item.Name))
                                            {
                                                File.Copy(ReceivePath + "\\" + item.Name, MovedClosingStockFiles + "\\" + item.Name, true);
                                                File.Delete(ReceivePath + "\\" + item.Name);
                                                list.Remove(ReceivePath + "\\" + item.Name);
                                            }
                                        }
                                        // A schema.ini left in the receive folder is deleted and
                                        // left out of the unknown-file list.
                                        File.Delete(ReceivePath + "\\schema.ini");
                                        // File.Delete does nothing when schema.ini is absent.
                                        list.Remove(ReceivePath + "\\schema.ini");
                                        // Any file of list still in its folder was not handled by any
                                        // rule above and is moved to MovedOtherFiles.
                                        if (list.Exists(File.Exists))
                                        {
                                            MailErrorBody = MailErrorBody + "Following File Moved to MovedOtherFiles folder <br/> ";
                                            txtToDt.WriteToLogFile("MainForm_Load ", "Following File Moved to MovedOtherFiles folder " + Environment.NewLine);
                                            // Each remaining path is checked again, because many
                                            // entries were already moved by the rules above.
                                            foreach (string file in list)
                                            {
                                                txtToDt.WriteToLogFile("MainForm_Load ", file + " file befor delete from list");

                                                if (File.Exists(file))
                                                {
                                                    string fileName = Path.GetFileName(file);
                                                    // Copy with overwrite followed by delete acts as a
                                                    // move, replacing any file of the same name in
                                                    // MovedOtherFiles.
                                                    File.Copy(file, MovedOtherFiles + "\\" + fileName, true);
                                                    File.Delete(file);
                                                    MailErrorBody = MailErrorBody + fileName + " <br/> ";
                                                    txtToDt.WriteToLogFile("MainForm_Load ", fileName + Environment.NewLine);
                                                }
                                            }
                                        }
                                        // The collected error text goes to the consolidated log
                                        // even when no mail is sent.
                                        txtToDt.WriteToConsolidatedLogFile("MainForm_Load ", MailErrorBody);
                                        // The error mail goes out only when SENDMAILFLAG is "YES"
                                        // and some error text was collected.
                                        if (SENDMAILFLAG.ToUpper() == "YES" && MailErrorBody.Trim() != string.Empty)
                                        {
                                            // sendMail receives the recipient, VERIFIEDFOLDERPATH,
                                            // a subject with the alias and time, and the HTML
                                            // body.
                                            sendMail(TOEMAILID, VERIFIEDFOLDERPATH, COMPANYALIAS + " Error Log " + DateTime.Now.ToString(), MailErrorBody);
                                        }

                                        if (IsAlertSystem)
                                        {
                                            DirectoryInfo dir = new DirectoryInfo(ReceivePath);
                                            // Only .txt files are counted as still waiting in the
                                            // receive folder.
                                            int noOfFilesInReceive = dir.GetFiles("*.txt").Length;
                                            monitoringProcessDML.AddEntryInMonitoringDatabase(strSQLiteConn, COMPANYALIAS, 0.0, IFIToolEXEPath + "\\Log\\", logFile, "Info", "No. of files in Receive " + noOfFilesInReceive.ToString(), "0", 0.0, "FileInspection_IFI", "", "", System.Configuration.ConfigurationSettings.AppSettings["ProjectForAlert"].ToString());
                                            monitoringProcessDML.AddEntryInMonitoringDatabase(strSQLiteConn, COMPANYALIAS, 0.0, IFIToolEXEPath + "\\Log\\", logFile, "Info", "Ended", "0", 0.0, "FileInspection_IFI", "", "", System.Configuration.ConfigurationSettings.AppSettings["ProjectForAlert"].ToString());
                                        }
                                    }
                                    else
                                    {
                                        txtToDt.WriteToLogFile("MainForm_Load ", "Stopped as Importing Running " + Environment.NewLine);
                                        Application.Exit();
                                    }
                                }
                                else if (IMPORTAT == "CLIENT")
                                {
                                    txtToDt.WriteToLogFile("Run At ", "CLIENT");
                                    // The distributor settings file is decrypted to be read, then
                                    // encrypted again. If ReadXml fails between the two calls, the
                                    // file stays decrypted.
                                    enden.SetDecryptSchedular(distFilePath);
                                    // DistSettings.xml must contain a DistSettings table whose
                                    // first row holds the distributor's folder, counts and mail
                                    // options.
                                    dsDistXML.ReadXml(distFilePath);
                                    dtDistXML = dsDistXML.Tables["DistSettings"];
                                    enden.SetEncryptSchedular(distFilePath);

                                    // On the client, COMPANYALIAS, the ERP code and the id come
                                    // from the client XML and replace the values read from
                                    // SETTINGS.
                                    COMPANYALIAS = dtXML.Rows[0]["COMPANYALIAS"].ToString();
                                    DIST_ERPCODE = dtXML.Rows[0]["DIST_ERPCODE"].ToString();
                                    DIST_ID = dtXML.Rows[0]["DIST_ID"].ToString();
                                    FOLDERPATH = dtDistXML.Rows[0]["FOLDERPATH"].ToString();
                                    VERIFIEDFOLDERPATH = dtDistXML.Rows[0]["VERIFIEDFOLDERPATH"].ToString();
                                    TOTALFILES = dtDistXML.Rows[0]["TOTALFILES"].ToString();
                                    FILETYPE = dtDistXML.Rows[0]["FILETYPE"].ToString();
                                    FILEEXTENSION = dtDistXML.Rows[0]["FILEEXTENSION"].ToString();
                                    DISTDATEFORMAT = dtDistXML.Rows[0]["DATEFORMAT"].ToString();
                                    strDistDateFormat = dtDistXML.Rows[0]["DATEFORMAT"].ToString();
                                    FILENAMING = dtXML.Rows[0]["FILENAMING"].ToString();
                                    CHECKFILESEQUENCE = dtXML.Rows[0]["CHECKFILESEQUENCE"].ToString();
                                    CHECKBYPRODUCT = dtDistXML.Rows[0]["CHECKBYPRODUCT"].ToString();
                                    DATEPERIOD = dtXML.Rows[0]["DATEPERIOD"].ToString();
                                    SENDMAILFLAG = dtDistXML.Rows[0]["SENDMAILFLAG"].ToString();
                                    SMTPSERVER = dtXML.Rows[0]["SMTPSERVER"].ToString();
                                    SMTPSERVERPORT = dtXML.Rows[0]["SMTPSERVERPORT"].ToString();
                                    SMTPUSERID = dtXML.Rows[0]["SMTPUSERID"].ToString();
                                    SMTPPWD = dtXML.Rows[0]["SMTPPASSWORD"].ToString();
                                    // ERRORLOGEMAILID, when set, receives the error mail.
                                    // Otherwise the SMTP user id does.
                                    if (dtDistXML.Rows[0]["ERRORLOGEMAILID"].ToString() != "")
                                        TOEMAILID = dtDistXML.Rows[0]["ERRORLOGEMAILID"].ToString();
                                    else
                                        TOEMAILID = SMTPUSERID;
                                    YEAREXTENSION = dtXML.Rows[0]["YEAREXTENSION"].ToString();
                                    SPLITFILEPERIOD = dtXML.Rows[0]["SPLITFILEPERIOD"].ToString();
                                    FINYEARMONTH = dtXML.Rows[0]["FINYEARMONTH"].ToString();
                                    WHOLEFILEFOLDERPATH = dtXML.Rows[0]["WHOLEFILEFOLDERPATH"].ToString();
                                    DUPLICATEVOUCHERCHECK = dtXML.Rows[0]["DUPLICATEVOUCHERCHECK"].ToString();
                                    POSTDATECHECK = dtXML.Rows[0]["POSTDATECHECK"].ToString();

                                    DateTime finYearStartDate = new DateTime();
                                    if (FINYEARMONTH != "")
                                    {
                                        if (!DateTime.TryParse(FINYEARMONTH, out finYearStartDate))
                                        {
                                            MailErrorBody = MailErrorBody + "Financial Year Start date not valid <br/> ";
                                            txtToDt.WriteToLogFile("MainForm_Load ", " Financial Year Start date not valid ");
                                            // flagAllFiles is cleared, but inspection continues
                                            // below. The client path does not stop on a bad
                                            // FINYEARMONTH.
                                            flagAllFiles = false;
                                        }
                                    }
                                    else
                                    {
                                        MailErrorBody = MailErrorBody + "Financial Year Start date not provided <br/> ";
                                        txtToDt.WriteToLogFile("MainForm_Load ", " Financial Year Start date not provided ");
                                        flagAllFiles = false;
                                    }
                                    strArrValidDates = DATEPERIOD.Split('-');
                                    // On the client, the XML CHECKFILESEQUENCE serves as the
                                    // distributor sequence.
                                    strArrFileSequenceDist = CHECKFILESEQUENCE.Split(',');
                                    if (FOLDERPATH != "")
                                        di = new DirectoryInfo(FOLDERPATH);
                                    validName = DIST_ID.PadLeft(2, '0');

                                    txtToDt.WriteToLogFile("MainForm_Load ", DIST_ERPCODE + " Inspection Started");

                                    if (VERIFIEDFOLDERPATH != "")
                                    {
                                        if (!Directory.Exists(VERIFIEDFOLDERPATH))
                                        {
                                            Directory.CreateDirectory(VERIFIEDFOLDERPATH);
                                        }
                                    }
                                    // di was already set from the XML FOLDERPATH, so an empty
                                    // FOLDERPATH in the distributor file keeps that folder.
                                    if (di != null)
                                    {
                                        if (FILENAMING == "1")
                                        {
                                            // Naming 1 uses a looser pattern here, *<id>*.<ext>,
                                            // so any file containing the two-digit id counts.
                                            noOfFiles = di.GetFiles("*" + validName + "*." + FILEEXTENSION).Length;
                                        }
                                        else if (FILENAMING == "2")
                                        {
                                            // noOfFiles is not reset before this sum, so it adds
                                            // onto any earlier value of the field.
                                            for (int r = 0; r < strArrFileSequenceDist.Length; r++)
                                            {
                                                noOfFiles += di.GetFiles(COMPANYALIAS + "_" + DIST_ERPCODE + "_" + strArrFileSequenceDist[r] + "." + FILEEXTENSION).Length;
                                            }
                                        }

                                        // Naming 3 has no count on the client, so noOfFiles keeps
                                        // its earlier value.
                                        if (noOfFiles == Convert.ToInt32(TOTALFILES))
                                        {
                                            string dayWiseValue = CHECKFILESEQUENCE.Replace("PRODUCT,RETAILER,", "");
                                            dayWiseValue = dayWiseValue.Replace(",CLOSINGSTOCK", "");
                                            string[] daywiseFileType = dayWiseValue.Split(',');
                                            string[] dayWiseRange = new string[daywiseFileType.Length];
                                            int j = 0;
                                            for (int rr = 0; rr < daywiseFileType.Length; rr++)
                                            {
                                                foreach (System.IO.FileInfo itemOther in di.GetFileSystemInfos(COMPANYALIAS + "_" + DIST_ERPCODE + "_" + daywiseFileType[rr] + "." + FILEEXTENSION))
                                                {
                                                    //read the file in text
                                                    string[] lines = File.ReadAllLines(itemOther.FullName);
                                                    if (lines.Length != 0)
                                                    {
                                                        if (lines[0].Contains("DATERANGE"))
                                                        {
                                                            if (itemOther.Name.Contains("SALE") || itemOther.Name.Contains("PURCHASE") || itemOther.Name.Contains("ADJUSTMENT"))
                                                            {
                                                                dayWiseRange[j] = lines[0];
                                                                j++;
                                                            }
                                                        }
                                                        else
                                                        {
                                                            // A transaction file without a range line is logged
                                                            // and left out of the comparison, and the set can
                                                            // still be imported.
                                                            isDateRangeInTransFile = false;
                                                            txtToDt.WriteToLogFile("MainForm_Load ", "DATERANGE are missing in " + itemOther.FullName);
                                                            txtToDt.WriteToLogFile("validate" + itemOther.FullName + " File ", "Required data with keyword DATERANGE not provided at line 1");

                                                        }
                                                    }
                                                }
                                            }
                                            // Here only ranges that were actually found are
                                            // compared. Fewer than two means there is nothing to
                                            // compare, and the set is imported.
                                            if (j > 1)
                                            {
                                                bool dateRangeFlag = true;
                                                for (int rr = 0; rr < j - 1; rr++)
                                                {
                                                    if (dayWiseRange[rr] != dayWiseRange[rr + 1])
                                                    {
                                                        dateRangeFlag = false;
                                                    }
                                                }
                                                if (dateRangeFlag)
                                                {
                                                    if (IsCreateZipForMailData)
                                                        Zip(FOLDERPATH, MailUploadedData, DIST_ERPCODE);
                                                    importFiles(FOLDERPATH);
                                                }
                                                else
                                                { 
                                                    // On a mismatch the client only logs the ranges. No
                                                    // file is moved to a rejected folder.
                                                    txtToDt.WriteToLogFile("MainForm_Load ", "DATERANGE does not match in all files");
                                                    for (int rr = 0; rr < daywiseFileType.Length; rr++)
                                                    {
                                                        txtToDt.WriteToLogFile("MainForm_Load ", daywiseFileType[rr] + ": " + dayWiseRange[rr]);
                                                    }
                                                }
                                            }
                                            else
                                            {
                                                if (IsCreateZipForMailData)
                                                    Zip(FOLDERPATH, MailUploadedData, DIST_ERPCODE);
                                                importFiles(FOLDERPATH);
                                            }
                                        }
                                        else
                                        {
                                            // The client logs each missing file but moves nothing.
                                            txtToDt.WriteToLogFile("MainForm_Load ", "No. of Files does not match requirement of " + TOTALFILES + " files");
                                            for (int rr = 0; rr < strArrFileSequenceDist.Length; rr++)
                                            {
                                                if (FILENAMING == "1")
                                                {
                                                    if (!(di.GetFileSystemInfos(strArrFileSequenceDist[rr] + validName + "*." + FILEEXTENSION).Length == 1))
                                                    {
                                                        txtToDt.WriteToLogFile("MainForm_Load ", strArrFileSequenceDist[rr] + validName + "*." + FILEEXTENSION + " file not present");
                                                    }
                                                }
                                                else if (FILENAMING == "2")
                                                {
                                                    if (!(di.GetFileSystemInfos(COMPANYALIAS + "_" + DIST_ERPCODE + "_" + strArrFileSequenceDist[rr] + "." + FILEEXTENSION).Length == 1))
                                                    {
                                                        txtToDt.WriteToLogFile("MainForm_Load ", COMPANYALIAS + "_" + DIST_ERPCODE + "_" + strArrFileSequenceDist[rr] + "." + FILEEXTENSION + " file not present");
                                                    }
                                                }
                                            }
                                        }
                                    }
                                    txtToDt.WriteToLogFile("MainForm_Load ", "Inspection Ended" + Environment.NewLine);
                                }
                            }
                            // Day-wise checking runs after inspection and only when the App.config
                            // key DaywiseTransactionCheck is "YES".
                            if (IMPORTAT == "SERVER")
                            {
                                // conn may still be open from the inspection passes, so it is
                                // closed before the day-wise check.
                                if (conn.State == ConnectionState.Open)
                                { 
                                    conn.Close();
                                }
                                if (!string.IsNullOrEmpty(strDaywiseTransactionCheck) && strDaywiseTransactionCheck.ToUpper() == "YES")
                                {
                                    // DaywiseTransactionCheck receives VERIFIEDFOLDERPATH. On the
                                    // bulk path that field is not set in this method, so it keeps
                                    // whatever value it already held.
                                    DaywiseTransactionCheck(VERIFIEDFOLDERPATH);
                                }
                                else
                                {
                                    txtToDt.WriteToLogFile("MainForm_Load ", "In App config file Value of Key DaywiseTransactionCheck Is NO: ");
                                }
                            }
                        }
                    }
                    else
                    {
                        // With two missing folders and one missing setting, the log shows for
                        // example ",C:\A,C:\B" and "ADUNKLimit, ".
                        txtToDt.WriteToLogFile("MainForm_Load ", "Folder does not Exist :" + strMissingFolders);
                        txtToDt.WriteToLogFile("MainForm_Load ", "Settings does not Exist :" + strMissingSettings);
                    }

                    if (IMPORTAT == "SERVER")
                    {
                        // The rejected-entry procedure runs only on the non-bulk path, and only if
                        // it exists in sys.objects.
                        if (isExecuteFITDataToDBTransfer.ToUpper() != "TRUE")
                        {
                            // After upper-casing, the value must be exactly "TRUE". Values such as
                            // "Yes" or "1" do not call the procedure.
                            if (CALLREJECTEDFILEMAILPROC.ToUpper().Equals("TRUE"))
                            {
                                if (conn1.State == ConnectionState.Closed)
                                    conn1.Open();

                                txtToDt.WriteToLogFile("MainForm_Load ", "Start Calling proc for Rejected Mail :");
                                // OBJECT_ID with type P confirms that the procedure exists before
                                // it is called.
                                var cmdText = @"SELECT count(*) FROM sys.objects WHERE object_id = OBJECT_ID(N'[dbo].[prInsertRejectedEntriesInFWHC]') AND type in (N'P')";
                                OdbcCommand cmdToCheckProc = new OdbcCommand(cmdText, conn1);
                                // The COUNT result becomes 0 or 1, and 0 skips the call.
                                int flagProcExists = Convert.ToInt32(cmdToCheckProc.ExecuteScalar());
                                if (flagProcExists > 0)
                                {
                                    // A failing procedure is only logged and does not end the run,
                                    // unlike errors elsewhere in this method.
                                    try
                                    {
                                        cmd1 = new OdbcCommand();
                                        cmd1.CommandText = "exec [prInsertRejectedEntriesInFWHC] ";
                                        cmd1.CommandTimeout = 0;
                                        cmd1.Connection = conn1;
                                        cmd1.ExecuteNonQuery();
                                    }
                                    catch (Exception ej)
                                    {
                                        txtToDt.WriteToLogFile("FileInspection:EntryInFileWiseHashCode(),Error while executing prInsertRejectedEntriesInFWHC procedure, Error:" + ej.Message, DateTime.Now.ToString());
                                    }
                                }
                                txtToDt.WriteToLogFile("MainForm_Load ", "End Calling proc for Rejected Mail :" + Environment.NewLine);
                            }
                        }
                        // This resets the running status on the normal path. The finally block
                        // resets it again, which does no harm.
                        strQuery = "Update HelpDesk_ProjectInformation set Running_Status = 0,LastRun_EndDateTime=Getdate() where Info_Key = 'SelsalixFileInspectionTool'";
                        using (SqlConnection sqlConn = new SqlConnection(sqlConString))
                        {
                            sqlConn.Open();
                            SqlCommand sqlCmdIsrunning = new SqlCommand(strQuery, sqlConn);
                            txtToDt.WriteToLogFile("MainForm.cs : StartProcess() Running status and LastRun_EndDateTime of SelsalixFileInspectionTool   : ", strQuery);
                            sqlCmdIsrunning.CommandTimeout = 0;
                            sqlCmdIsrunning.ExecuteNonQuery();
                        }
                    }
                }
                else
                {
                    // In this case the finally block resets the status only when IMPORTAT is
                    // already "SERVER", or when a missing setting or folder was found and
                    // sqlConString is set.
                    txtToDt.WriteToLogFile("MainForm_Load ", "Application Already Running " + Environment.NewLine);
                }
            }
            catch (Exception exx)
            {               
                // The catch logs the failure and, on the server path, writes an END activity row.
                // The last query text goes into IsAnyException for diagnosis.
                txtToDt.WriteToLogFile("MainForm_Load ", DIST_ERPCODE + "Inspection Ended " + Environment.NewLine);
                txtToDt.WriteToAppLogFile("startProcess : " + currentErpCode + " ", exx.Message);
                txtToDt.WriteToAppLogFile("startProcess :Details - ", exx.StackTrace);

                #region Register Exception Query in Database Table - Start

                if (IMPORTAT == "SERVER")
                {
                    // The last SQL text assigned before the failure is logged, which narrows down
                    // the failing step.
                    txtToDt.WriteToAppLogFile("startProcess : value of strQuery - ", strQuery);

                    if (isExecuteFITDataToDBTransfer.ToUpper() == "TRUE")
                    { 
                        // On the bulk path this closing row reuses the run's session id and SrNo
                        // 10, the same number as a normal end after the procedures.
                        string strActivityLogQuery = "Insert into IMP_ProjectActivityLog       (SessionId,ActivityDate,ExecutedFrom,ProjectId,SrNo,ActivityName,ActivityTime,Status,Remark,InsertedDateTime,IsAnyException) values('" + intSessionIdActivityLog.ToString() + "',CONVERT(date,GETDATE()),'DesktopApplication','23','10','IFI Data Posting',getdate(),'END','Application closed due to unhandled exception',getdate(),?)";
                        if (conn1.State == ConnectionState.Closed)
                            conn1.Open();
                        OdbcCommand cmdActivityLog = new OdbcCommand();
                        cmdActivityLog.Connection = conn1;
                        cmdActivityLog.CommandText = strActivityLogQuery;
                        cmdActivityLog.CommandTimeout = 0;
                        cmdActivityLog.Parameters.AddWithValue("@exception", strQuery);
                        cmdActivityLog.ExecuteNonQuery();
                        conn1.Close();
                    }

                    // The alert entry records how many .txt files are still waiting. No "Ended"
                    // entry is written in this case.
                    if (IsAlertSystem)
                    {
                        MonitoringProcess.ProcessDML monitoringProcessDML = new MonitoringProcess.ProcessDML();
                        DirectoryInfo dir = new DirectoryInfo(ReceivePath);
                        int noOfFilesInReceive = dir.GetFiles("*.txt").Length;
                        monitoringProcessDML.AddEntryInMonitoringDatabase(strSQLiteConn, COMPANYALIAS, 0.0, IFIToolEXEPath + "\\Log\\", logFile, "Info", "No. of files in Receive " + noOfFilesInReceive.ToString(), "0", 0.0, "FileInspection_IFI", "", "", System.Configuration.ConfigurationSettings.AppSettings["ProjectForAlert"].ToString());                         
                    }
                }
                #endregion
            }
            }
            finally
            {
                // The status is reset here even after an early return or exception, when IMPORTAT
                // is "SERVER" by then or a missing setting or folder stopped the pass.
                if (IMPORTAT == "SERVER" || (!(flagAllFoldersExist && flagAllSettings) && !string.IsNullOrEmpty(sqlConString)))
                {
                    strQuery = "Update HelpDesk_ProjectInformation set Running_Status = 0,LastRun_EndDateTime=Getdate() where Info_Key = 'SelsalixFileInspectionTool'";
                    using (SqlConnection sqlConn = new SqlConnection(sqlConString))
                    {
                        // A newly created connection is always closed, so Open always runs here.
                        if (sqlConn.State == ConnectionState.Closed)
                            sqlConn.Open();
                        SqlCommand sqlCmdIsrunning = new SqlCommand(strQuery, sqlConn);
                        txtToDt.WriteToLogFile("MainForm.cs : StartProcess() Running status and LastRun_EndDateTime of SelsalixFileInspectionTool   : ", strQuery);

                        sqlCmdIsrunning.CommandTimeout = 0;
                        sqlCmdIsrunning.ExecuteNonQuery();
                    }

                    // This line is written whenever FITBulkImport was true, even when the run
                    // returned before the ***Start*** line.
                    if (isExecuteFITDataToDBTransfer.ToUpper() == "TRUE")
                    {
                        txtToDt.WriteToLogFile("startProcess() ", " FIT Tool run for FITBulkImport - ***End***");
                    }
                }
                // The process always exits after one pass, whatever the outcome.
                Application.Exit();
            }

        }

    }
}
