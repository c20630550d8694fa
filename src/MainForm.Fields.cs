using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Data;
using System.Data.Odbc;
using System.IO;
using System.Text;
using System.Windows.Forms;
using FileInspectionLibrary;

namespace FileInspection
{
    /// <summary>
    /// The form's fields, its constructor and its Load event. The other parts of the class run
    /// the inspection pass that Load starts.
    /// </summary>
    public partial class MainForm : Form
    {
        private IContainer components = null;
        private FolderBrowserDialog folderBrowserDialog1;

        // Library objects: the text-file reader and logs, the error log, the day-wise check helpers
        // and the DistSettings.xml encryption.
        TxtToDataTable txtToDt = new TxtToDataTable();
        GenericLogger genericLogger = new GenericLogger();
        IFICommon ifiCommonClass = new IFICommon();
        EncryptDecrypt enden = new EncryptDecrypt();

        // Connections, settings and folders read at the start of each pass.
        string ConString, sqlConString, ClientAlias, strSQLiteConn, workingDirectory, settingsFilePath, distFilePath;
        string IFIToolEXEPath = "", logFile, emailIdFromSettings, ImportPath, NONFWHCPATH, ReceivePath, InspectedFilePath;
        string PeriodRejectedDiffPath, PeriodRejectedOldPath, ReceiveFinalPath, SAPLMAILERPATH, strServerdateFormat;
        string RejectedFilePath, strCMP_PRIMARYFILE, CALLREJECTEDFILEMAILPROC = "", ClosingStockFileFormat, COMPANYALIAS;
        string TemplateImportPath, InactiveDistributorPath, MovedReceiveIncompleteSets, MovedClosingStockFiles;
        string MovedOtherFiles, MovedBlankFiles, CLOSINGFILEPATH, MailUploadedData, IMPORTAT;
        string strMissingSettings = "", strMissingFolders = "", strDateWiseInspectedFileBackupPath;
        string FOLDERPATH, strIMPORTINGPROCESS, strDiffCutOffDate;

        // The distributor in hand and its file settings.
        string distName, DIST_ERPCODE, DIST_ID, TOTALFILES, FILENAMING, CHECKFILESEQUENCE = "", CHECKFILESEQUENCEDIST;
        string FILETYPE, FILEEXTENSION, DISTDATEFORMAT, strDistDateFormat;
        // Dates in the files and in the SQL are compared as SQL Server's style 106 with '/' for spaces.
        string strCommonDateFormat = "dd/MMM/yyyy";
        string FINYEARMONTH, VERIFIEDFOLDERPATH, WHOLEFILEFOLDERPATH, COLUMNSEPARATOR, FIELDSEPARATOR, YEAREXTENSION;
        string SPLITFILEPERIOD, POSTFIXTIMESTAMP, CHECKBYPRODUCT, DATEPERIOD, SENDMAILFLAG = "", TOEMAILID;
        string SMTPSERVER, SMTPSERVERPORT, SMTPUSERID, SMTPPWD, DUPLICATEVOUCHERCHECK, POSTDATECHECK;
        string MailErrorBody = "", validName, test_string, strNotificationMessage = "";
        string VERIFYINTEGER, VERIFYNUMERIC, VERIFYDECIMAL, DATEVERIFY, DATEFORMATVERIFY;
        string CUSTOMER, ITEM, SALES, PURCHASE, OTHERTRNS;

        string[] strArrValidDates, strArrFileSequence, strArrFileSequenceDist, fileList;
        string[] strArrVERIFYINTEGER, strArrVERIFYNUMERIC, strArrVERIFYDECIMAL, strArrDATEVERIFY, strArrDATEFORMATVERIFY;

        bool isDebugMode, firstSplitImport, flagAllSettings = true, flagAllFoldersExist = true, flagApplyCutOffDateDiff;
        bool IsApprovalRequired, IsDifferentialImport, IsTemplateImporting, InactiveDistributors, IsCreateZipForMailData;
        bool IsCustomerLinkWithoutLocation, IsAlertSystem, isExecuteProcedureForFITBulkImport, isNonFWHCImportStart;
        bool returnPeriodFlag, isDiffImportDist, isFileForDiff, isFileForOld, IsPostDatedData, isDateRangeInTransFile;
        bool flagAllFiles, flagAD, flagPR, flagIN, flagDN, flagOT, flagOS, flagBL, flagCL, flagINReturn, flagCOMDN;
        bool DataFlagIN, DataFlagOT;

        int intADUNKLimit, intPRUNKLimit, intSessionIdActivityLog, noOfFiles;
        DateTime FileStartDate, FileToDate;

        OdbcConnection conn, conn1;
        DirectoryInfo di;
        List<string> list;
        StreamReader r;
        StreamWriter streamWriter;
        Encoding _Detected;

        // The settings XML, DistSettings.xml and their layout tables.
        DataSet dsXML = new DataSet(), dsDistXML = new DataSet();
        DataTable dtXML, dtDistXML, dtXMLRetailer, dtXMLProduct, dtXMLPurchase, dtXMLSales, dtXMLOtherTrans;
        DataTable dtXMLOutstanding, dtXMLBill, dtXMLClosingStock, dtXMLReturn, dtXMLCompanyPurchase;
        // The validated files of the set in hand.
        DataTable dtSALES, dtPRODUCT, dtRETAILER, dtBILL, dtOUTSTANDING, dtCLOSINGS, dtRETURN;

        public MainForm()
        {
            InitializeComponent();
        }

        private void MainForm_Load(object sender, EventArgs e)
        {
            sqlConString = System.Configuration.ConfigurationSettings.AppSettings["SqlConnectionString"].ToString();
            logFile = "Log_" + DateTime.Now.ToString("yyyyMMdd") + ".txt";
            startProcess();
        }
    }
}
