/*
 * Validates a distributor's master and transaction data before import. validateADPRFileCSV reads a
 * retailer (AD) or product (PR) CSV and checks its column count, required cells, integer columns
 * and duplicate codes; only a file that passes is stored in dtRETAILER or dtPRODUCT.
 * validateAndCreateCSV then looks up each dtSALES row's product and retailer code in those tables,
 * writes rows with unknown codes to CSV reports under UNKNOWNCODES, and checks for repeated
 * voucher numbers. validateForUniqueInvoice and validateForUniqueBILL count repeated keys in
 * dtSALES and dtBILL, and validateINOTDNFile derives the sales period used for the
 * differential-import cut-off. Each failure is logged through txtToDt and appended to the shared
 * MailErrorBody with an HTML line break.
 */
using System;
using System.Collections;
using System.Data;
using System.IO;
using System.Net.Mail;
using System.Text;
using System.Windows.Forms;
using System.Reflection;
using System.Data.OleDb;
using System.Security;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;

using Ionic.Zip;
using System.Data.SqlClient;

namespace FileInspection
{
    public partial class MainForm : Form
    { 

        /// <summary>
        /// Returns true when dtSALES is null, or when the distinct unknown codes are within
        /// intPRUNKLimit and intADUNKLimit and no voucher repeats. Product codes are read from
        /// column 3 and retailer codes from column 2 of dtSALES. A null dtPRODUCT or dtRETAILER
        /// throws when all three flags are set, because Select is called on them. The selection
        /// text is part of each report file name and log entry.
        /// </summary>
        public bool validateAndCreateCSV(string selection)
        {

            FileStream fsMissingItems, fsMissingRetailer;
            StreamWriter swMissingRetailer;

            // Collects one text line per row that is part of a repeated voucher, for the log entry
            // and the mail body.
            string duplicate_record = "";
            // The two Missing counts hold distinct codes; prodCount and retailCount hold sales
            // rows. Three rows with unknown product X and one with unknown Y give prodCount 4 and
            // intProductMissingCount 2.
            int intProductMissingCount = 0;
            int intRetailerMissingCount = 0;
            int prodCount = 0;
            int retailCount = 0;
            int duplicateCount = 0;
            // With no ImportPath configured, the reports go beside the running assembly, and
            // ImportPath keeps that value for later calls.
            if (ImportPath == "")
                ImportPath = Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location);
            if (!Directory.Exists(ImportPath + "\\UNKNOWNCODES"))
            {
                Directory.CreateDirectory(ImportPath + "\\UNKNOWNCODES");

            }

            // Earlier reports are deleted first because a report is only written when this run
            // finds a missing code. Without this, a stale report could remain after a clean run.
            if (File.Exists(ImportPath + "\\UNKNOWNCODES\\" + DIST_ERPCODE + "_" + distName + "_" + selection + "_MissingItemCode.csv"))
            {
                File.Delete(ImportPath + "\\UNKNOWNCODES\\" + DIST_ERPCODE + "_" + distName + "_" + selection + "_MissingItemCode.csv");

            }

            if (File.Exists(ImportPath + "\\UNKNOWNCODES\\" + DIST_ERPCODE + "_" + distName + "_" + selection + "_MissingRetailerCode.csv"))
            {
                File.Delete(ImportPath + "\\UNKNOWNCODES\\" + DIST_ERPCODE + "_" + distName + "_" + selection + "_MissingRetailerCode.csv");

            }
            // "Missing" holds the sales row as CSV text for the report; the code column is kept
            // separately so that distinct codes can be counted.
            DataTable dtMissingRetailer = new DataTable();
            dtMissingRetailer.Columns.Add("Missing");
            dtMissingRetailer.Columns.Add("vendorcode");
            DataTable dtMissingItems = new DataTable();
            dtMissingItems.Columns.Add("Missing");
            dtMissingItems.Columns.Add("productcode");

            if (dtSALES != null)
            {
                // Unless flagAD, flagPR and flagIN are all true, no lookup runs, both counts stay
                // 0, and the checks below see no missing codes.
                if ((flagAD == true) && (flagPR == true) && (flagIN == true))
                {
                    for (int m = 0; m < dtSALES.Rows.Count; m++)
                    {
                        // Single quotes are doubled for DataTable.Select filter syntax, so a code
                        // O'K becomes the filter code = 'O''K'.
                        string strProductFilter = "code = '" + dtSALES.Rows[m][3].ToString().Replace("'", "''") + "'";
                        DataRow[] drProductRows = dtPRODUCT.Select(strProductFilter);

                        if (drProductRows.Length == 0)
                        {
                            prodCount++;
                            string missingRow="";
                            // The last two columns of dtSALES are left out. Each value is followed
                            // by a comma, so every report line ends with one.
                            for (int n = 0; n < dtSALES.Columns.Count - 2; n++)
                            {
                                missingRow = missingRow + dtSALES.Rows[m][n].ToString() + ",";
                            }
                            dtMissingItems.Rows.Add(missingRow, dtSALES.Rows[m][3].ToString());
                        }

                        // For PURCHASE data the retailer check is skipped entirely, so retailCount
                        // and the retailer report stay empty.
                        if (selection != "PURCHASE")
                        {
                            string strRetailerFilter = "code = '" + dtSALES.Rows[m][2].ToString().Replace("'", "''") + "'";
                            DataRow[] drRetailerRows = dtRETAILER.Select(strRetailerFilter);

                            if (drRetailerRows.Length == 0)
                            {
                                retailCount++;
                                string missingRow = "";
                                for (int o = 0; o < dtSALES.Columns.Count - 2; o++)
                                {
                                    missingRow = missingRow + dtSALES.Rows[m][o].ToString() + ",";
                                }
                                dtMissingRetailer.Rows.Add(missingRow, dtSALES.Rows[m][2].ToString());
                            }
                        }
                    }
                    // ToTable(true, ...) keeps distinct values only, which turns row counts into
                    // code counts.
                    DataTable dtMissingRetailerCount = dtMissingRetailer.DefaultView.ToTable(true, new string[] { "vendorcode" });
                    DataTable dtMissingItemsCount = dtMissingItems.DefaultView.ToTable(true, new string[] { "productcode" });
                    intProductMissingCount = dtMissingItemsCount.Rows.Count;
                    intRetailerMissingCount = dtMissingRetailerCount.Rows.Count;
                    // The header uses the same column range as the row lines, including the
                    // trailing comma, so the two line up.
                    string header = "";
                    for (int y = 0; y < dtSALES.Columns.Count - 2; y++)
                    {
                        header = header + dtSALES.Columns[y].ToString() + ",";
                    }
                    // Each report file is created only if at least one row was found.
                    if (prodCount > 0)
                    {

                        fsMissingItems = File.Create(ImportPath + "\\UNKNOWNCODES\\" + DIST_ERPCODE + "_" + distName + "_" + selection + "_MissingItemCode.csv");
                        streamWriter = new StreamWriter(fsMissingItems);
                        streamWriter.WriteLine(header);
                        for (int k = 0; k < dtMissingItems.Rows.Count; k++)
                        {
                            streamWriter.WriteLine(dtMissingItems.Rows[k]["Missing"].ToString());
                        }
                        streamWriter.Close();
                        fsMissingItems.Close();
                    }
                    if (retailCount > 0)
                    {
                        fsMissingRetailer = File.Create(ImportPath + "\\UNKNOWNCODES\\" + DIST_ERPCODE + "_" + distName + "_" + selection + "_MissingRetailerCode.csv");
                        swMissingRetailer = new StreamWriter(fsMissingRetailer);
                        swMissingRetailer.WriteLine(header);
                        for (int l = 0; l < dtMissingRetailer.Rows.Count; l++)
                        {
                            swMissingRetailer.WriteLine(dtMissingRetailer.Rows[l]["Missing"].ToString());
                        }
                        swMissingRetailer.Close();
                        fsMissingRetailer.Close();
                    }
                }
                // The limits are exceeded only when a count is strictly greater. With
                // intPRUNKLimit 5, five distinct missing items pass and six fail. When either
                // limit is exceeded, both kinds of missing code are reported if present, and the
                // method returns false without checking for duplicates.
                if (intRetailerMissingCount > intADUNKLimit || intProductMissingCount > intPRUNKLimit)
                {
                    if (intProductMissingCount > 0)
                    {
                        txtToDt.WriteToLogFile(selection + " file validation ", prodCount.ToString() + " Invoices with missing " + intProductMissingCount.ToString() + " ItemCode in Product file");
                        MailErrorBody = MailErrorBody + distName + ": " + prodCount.ToString() + " Invoices with missing " + intProductMissingCount.ToString() + " ItemCode in Product file <br/>";
                    }
                    if (intRetailerMissingCount > 0)
                    {
                        txtToDt.WriteToLogFile(selection + " file validation ", retailCount.ToString() + " Invoices with missing " + intRetailerMissingCount.ToString() + " CustomerCode in Retailer file");
                        MailErrorBody = MailErrorBody + distName + ": " + retailCount.ToString() + " Invoices with missing " + intRetailerMissingCount.ToString() + " CustomerCode in Retailer file <br/>";
                    }
                    return false;
                }
                else
                {
                    // The comparison is exact and case-sensitive, so "Yes" does not enable the
                    // check.
                    if (DUPLICATEVOUCHERCHECK.Equals("YES"))
                    {
                        // After this distinct projection, rows that share a voucher number but
                        // differ in vendorcode or voucherdate remain as separate rows.
                        DataTable dtCheck = dtSALES.DefaultView.ToTable(true, new string[] { "vouchernumber", "voucherdate","vendorcode" });
                        for (int x = 0; x <= dtCheck.Rows.Count - 1; x++)
                        {
                            dtCheck.Rows[x]["voucherdate"] = dtCheck.Rows[x]["voucherdate"].ToString().Substring(3);
                        }
                        // Each row is counted when another row has the same number and month.
                        // Voucher 101 in one month with vendors A and B gives two rows, each
                        // matching twice, so duplicateCount becomes 2 and two lines are recorded.
                        for (int i = 0; i < dtCheck.Rows.Count; i++)
                        {
                            string strDuplicateFilter = "vouchernumber = '" + dtCheck.Rows[i][0]?.ToString().Replace("'", "''") + "' and voucherdate = '" + dtCheck.Rows[i][1]?.ToString().Replace("'", "''") + "'";
                            DataRow[] check = dtCheck.Select(strDuplicateFilter);
                            if (check.Length > 1)
                            {
                                duplicateCount++;
                                duplicate_record = duplicate_record + "vouchernumber = '" + dtCheck.Rows[i][0]?.ToString() + "' and MonthYear = '" + dtCheck.Rows[i][1]?.ToString() + "' and vendorcode = '" + dtCheck.Rows[i][2]?.ToString() + "'" + Environment.NewLine;
                            }
                        }
                    }
                    // With no repeats, codes within the limits are reported as ones to be created
                    // during import, and validation passes.
                    if (duplicateCount == 0)
                    {
                        if (intProductMissingCount > 0)
                        {
                            txtToDt.WriteToLogFile(selection + " file validation ", intProductMissingCount.ToString() + " ItemCode will internally get created while importing");
                            MailErrorBody = MailErrorBody + distName + ": " + intProductMissingCount.ToString() + " ItemCode will internally get created  while importing <br/>";
                        }
                        if (intRetailerMissingCount > 0)
                        {
                            txtToDt.WriteToLogFile(selection + " file validation ", intRetailerMissingCount.ToString() + " CustomerCode will internally get created while importing");
                            MailErrorBody = MailErrorBody + distName + ": " + intRetailerMissingCount.ToString() + " CustomerCode will internally get created while importing <br/>";
                        }

                        return true;
                    }
                    else
                    {
                        // With repeats, any missing codes are reported as plain missing codes, and
                        // validation fails.
                        if (intProductMissingCount > 0)
                        {
                            txtToDt.WriteToLogFile(selection + " file validation ", intProductMissingCount.ToString() + " ItemCode from Sales File are missing in Product file");
                            MailErrorBody = MailErrorBody + distName + ": " + intProductMissingCount.ToString() + " ItemCode from Sales File are missing in Product file <br/>";
                        }
                        if (intRetailerMissingCount > 0)
                        {
                            txtToDt.WriteToLogFile(selection + " file validation ", intRetailerMissingCount.ToString() + " CustomerCode from Sales File are missing in Retailer file");
                            MailErrorBody = MailErrorBody + distName + ": " + intRetailerMissingCount.ToString() + " CustomerCode from Sales File are missing in Retailer file <br/>";
                        }
                        txtToDt.WriteToLogFile(selection + " file validation ", " Same Invoice Number with different Party or different dates in a month, " + Environment.NewLine + duplicate_record);
                        MailErrorBody = MailErrorBody + distName + " SALE file validation: Same Invoice Number with different Party or different dates in a month, " + Environment.NewLine + duplicate_record;
                        return false;
                    }
                }
            }
            else
            {
                // With no sales data loaded, nothing is checked and validation passes.
                return true;
            }


        }


        /// <summary>
        /// Two dtSALES rows count as the same entry only if their first ten columns match exactly
        /// as text. The hashtable records the first sighting of each key. dtCount gets a row on the
        /// second sighting with Count 2, which then rises by one for each later sighting, so a key
        /// seen three times ends with Count 3. The filename is used only in the log text.
        /// </summary>
        public bool validateForUniqueInvoice(string filename, string selection)
        {
            Hashtable hshtblINVOICES = new Hashtable();
            DataTable dtCount = new DataTable();
            dtCount.Columns.Add("Invoice");
            dtCount.Columns.Add("Count", typeof(int));
            if (dtSALES != null)
            {
                for (int i = 0; i < dtSALES.Rows.Count; i++)
                {
                    string strInvoiceKey = "\"" + dtSALES.Rows[i][0]?.ToString() + "\",\"" + dtSALES.Rows[i][1]?.ToString() + "\",\"" + dtSALES.Rows[i][2]?.ToString() + "\",\"" + dtSALES.Rows[i][3]?.ToString() + "\",\"" + dtSALES.Rows[i][4]?.ToString() + "\",\"" + dtSALES.Rows[i][5]?.ToString() + "\",\"" + dtSALES.Rows[i][6]?.ToString() + "\",\"" + dtSALES.Rows[i][7]?.ToString() + "\",\"" + dtSALES.Rows[i][8]?.ToString() + "\",\"" + dtSALES.Rows[i][9]?.ToString() + "\"";
                    if (hshtblINVOICES.Contains(strInvoiceKey))
                    {


                        // The key can contain apostrophes from the data, so they are doubled for
                        // the Select filter.
                        string strInvoiceFilter = "Invoice = '" + strInvoiceKey.Replace("'", "''") + "'";
                        DataRow[] drInvoiceRows = dtCount.Select(strInvoiceFilter);
                        if (drInvoiceRows.Length == 0)
                            dtCount.Rows.Add(strInvoiceKey, 2);
                        else
                            drInvoiceRows[0]["Count"] = Convert.ToInt32(drInvoiceRows[0]["Count"]) + 1;
                    }
                    else
                    {
                        hshtblINVOICES.Add(strInvoiceKey, string.Empty);
                    }
                }

                // An empty dtCount means no key repeated. Otherwise each repeated key is logged
                // with its count, but the mail lists the keys without counts.
                if (dtCount.Rows.Count == 0)
                    return true;
                else
                {
                    txtToDt.WriteToLogFile(selection + " file validation ", "Duplicate Item Entry in Invoice in file " + filename);
                    MailErrorBody = MailErrorBody + distName + ": Duplicate Item Entry in Invoice :-  <br/> ";
                    for (int i = 0; i < dtCount.Rows.Count; i++)
                    {
                        txtToDt.WriteToLogFile(" ", dtCount.Rows[i]["Invoice"].ToString() + " - Count " + dtCount.Rows[i]["Count"].ToString());
                        MailErrorBody = MailErrorBody + dtCount.Rows[i]["Invoice"].ToString() + " <br/> ";
                    }

                    return false;
                }
            }
            else
            {
                return true;
            }

            
        }

        /// <summary>
        /// Same counting scheme as validateForUniqueInvoice, keyed on the first two columns of
        /// dtBILL. A null dtBILL throws here, and the exception is not caught in this method.
        /// </summary>
        public bool validateForUniqueBILL(string filename)
        {
            DataTable dtDstCount = dtBILL.DefaultView.ToTable(true, new string[] { "vouchernumber", "voucherdate" });
            Hashtable hshtblINVOICES = new Hashtable();
            DataTable dtCount = new DataTable();
            dtCount.Columns.Add("Invoice");
            dtCount.Columns.Add("Count", typeof(int));
            // If the distinct vouchernumber and voucherdate pairs match the row count, the scan is
            // skipped, dtCount stays empty, and the method returns true.
            if (dtDstCount.Rows.Count != dtBILL.Rows.Count)
            {
                for (int i = 0; i < dtBILL.Rows.Count; i++)
                {
                    string strInvoiceKey = "\"" + dtBILL.Rows[i][0]?.ToString() + "\",\"" + dtBILL.Rows[i][1]?.ToString() + "\"";
                    if (hshtblINVOICES.Contains(strInvoiceKey))
                    {
                        string strInvoiceFilter = "Invoice = '" + strInvoiceKey.Replace("'", "''") + "'";
                        DataRow[] drInvoiceRows = dtCount.Select(strInvoiceFilter);
                        if (drInvoiceRows.Length == 0)
                            dtCount.Rows.Add(strInvoiceKey, 2);
                        else
                            drInvoiceRows[0]["Count"] = Convert.ToInt32(drInvoiceRows[0]["Count"]) + 1;
                    }
                    else
                    {
                        hshtblINVOICES.Add(strInvoiceKey, string.Empty);
                    }
                }
            }
            if (dtCount.Rows.Count == 0)
                return true;
            else
            {
                txtToDt.WriteToLogFile("BILL file validation ", "Duplicate Item Entry in Invoice in file " + filename);
                MailErrorBody = MailErrorBody + distName + ": Duplicate Item Entry in Invoice :-  <br/> ";
                for (int i = 0; i < dtCount.Rows.Count; i++)
                {
                    txtToDt.WriteToLogFile(" ", dtCount.Rows[i]["Invoice"].ToString() + " - Count " + dtCount.Rows[i]["Count"].ToString());
                    MailErrorBody = MailErrorBody + dtCount.Rows[i]["Invoice"].ToString() + " <br/> ";
                }
                return false;
            }
        }

        /// <summary>
        /// Only CSV is handled, and FILETYPE is compared without regard to case. For any other file
        /// type the file is not checked and the method returns true. An exception raised here is
        /// logged and also leaves the result true.
        /// </summary>
        public bool validateADPRFile(string folderpath, string customer, string filename, DataTable dtCommon, string strFileType)
        {
            bool flag = true;
            try
            {
                int colWidthMax = 0;
                DataTable dt = new DataTable();
                if (FILETYPE.ToUpper() == "CSV")
                {
                    flag = validateADPRFileCSV(folderpath, customer, filename, dtCommon, strFileType);
                }
            }
            catch (Exception err)
            {
                txtToDt.WriteToLogFile("validateADPRFile Error ", err.Message);
            }
            return flag;
        }

        /// <summary>
        /// Validates one AD or PR master file against dtCommon, which has one row per expected
        /// column giving WIDTH, DATATYPE and REQUIRED. Each problem is logged and most are also
        /// mailed. Checking keeps going after a failure, so flag only goes from true to false. Only
        /// a table that passes every check replaces dtRETAILER or dtPRODUCT.
        /// </summary>
        public bool validateADPRFileCSV(string folderpath, string customer, string filename, DataTable dtCommon, string strFileType)
        {
            bool flag = true;
            try
            {
                int colWidthMax = 0;
                DataTable dt;

                VERIFYINTEGER = "";
                // A WIDTH that is not an integer makes int.Parse throw, which sends control to the
                // catch and fails the file. VERIFYINTEGER lists the indexes of INTEGER columns,
                // each followed by a comma: columns 1 and 3 give "1,3,", which splits into "1",
                // "3" and a trailing empty string.
                for (int j = 0; j < dtCommon.Rows.Count; j++)
                {
                    colWidthMax = colWidthMax + int.Parse(dtCommon.Rows[j]["WIDTH"].ToString());
                    if (dtCommon.Rows[j]["DATATYPE"].ToString() == "INTEGER")
                        VERIFYINTEGER = VERIFYINTEGER + Convert.ToString(j) + ",";
                }
                strArrVERIFYINTEGER = VERIFYINTEGER.Split(',');
                // Only the AD or the PR variant is called, depending on strFileType, and
                // FIELDSEPARATOR is passed to it. Any other type calls neither.
                if (strFileType == "AD")
                    txtToDt.iniFileCreationADCSV(folderpath, filename, FIELDSEPARATOR);
                if (strFileType == "PR")
                    txtToDt.iniFileCreationPRCSV(folderpath, filename, FIELDSEPARATOR);

                string enc = "";
                string allTextInFile = "";
                // The whole file is read only so that StreamReader can detect a byte order mark.
                // Without a BOM, CurrentEncoding stays code page 1252, the ANSI code page the
                // distributors' files are written in. With a UTF-8 or UTF-16 BOM it switches to
                // that encoding, and the file is rejected at the else branch further down.
                using (r = new StreamReader(folderpath + "/" + filename, Encoding.GetEncoding(1252)))
                {
                    
                    allTextInFile = r.ReadToEnd();
                    _Detected = r.CurrentEncoding;
                    enc = _Detected.WebName;
                }
                r.Close(); r.Dispose();
                // Only the detected encoding is needed, so the text read above is dropped before
                // the table is loaded.
                allTextInFile = "";
                // The delimiter must be set before ReadCSVToTable runs, because that call parses
                // the file.
                txtToDt.delimiter = COLUMNSEPARATOR;
                if (enc == "Windows-1252")
                {
                    dt = txtToDt.ReadCSVToTable(folderpath, filename, strFileType, DISTDATEFORMAT);
                }
                else
                {
                    dt = null;
                }
                if (dt != null)
                {
                    // An empty table fails the file but still passes through the checks below,
                    // which find no rows.
                    if(dt.Rows.Count==0)
                    flag = false;
                    // The table must have exactly one column per dtCommon row; any other count is
                    // rejected as a whole.
                    if (dt.Columns.Count == dtCommon.Rows.Count)
                    {
                        // When there are more than two rows, up to three leading rows whose CODE
                        // and NAME are both empty are removed. Row 0 is checked again on each
                        // pass, so two blank rows followed by data lose both blank rows and
                        // nothing else.
                        if (dt.Rows.Count > 2)
                        {
                            for (int i = 0; i <= 2; i++)
                            {
                                if (dt.Rows.Count > 0)
                                    if (dt.Rows[0]["CODE"].ToString() == "" && dt.Rows[0]["NAME"].ToString() == "")
                                        dt.Rows.Remove(dt.Rows[0]);
                            }
                        }

                        // Up to three trailing rows with an empty CODE are removed in the same
                        // way, starting from the last row.
                        if (dt.Rows.Count > 0)
                        {
                            for (int i = 0; i <= 2; i++)
                            {
                                if (dt.Rows.Count > 0)
                                    if (dt.Rows[dt.Rows.Count - 1]["CODE"].ToString() == "")
                                        dt.Rows.Remove(dt.Rows[dt.Rows.Count - 1]);
                            }
                        }

                        for (int c = 0; c < dtCommon.Rows.Count; c++)
                        {
                            for (int k = 0; k < dt.Rows.Count; k++)
                            {
                                bool flagBlankMandatory = true;
                                string strRequired = dtCommon.Rows[c]["REQUIRED"].ToString();

                                // A row with a blank CODE and a NAME that is empty or equal to
                                // test_string is only logged, not mailed. It also skips the
                                // required and integer checks for that row.
                                if (dt.Rows[k]["CODE"].ToString() == "" && (dt.Rows[k]["NAME"].ToString() == "" || dt.Rows[k]["NAME"].ToString() == test_string))
                                {
                                    flagBlankMandatory = false;
                                    flag = false;
                                    txtToDt.WriteToLogFile("validate" + strFileType + "File ", "CODE is blank at row= " + Convert.ToString(k + 1));
                                    break;
                                }
                                if (flagBlankMandatory)
                                {
                                    // A cell counts as blank after trimming, and only columns
                                    // whose REQUIRED is exactly "YES" are enforced.
                                    if (dt.Rows[k][c].ToString().Trim() == "" && dtCommon.Rows[c]["REQUIRED"].ToString() == "YES")
                                    {
                                        txtToDt.WriteToLogFile("validate" + strFileType + "File ", "Required data in " + filename + " is blank at column=" + dt.Columns[c].ColumnName + " : row= " + Convert.ToString(k + 1));
                                        MailErrorBody = MailErrorBody + distName + ": Required data in " + filename + " is blank at column=" + dt.Columns[c].ColumnName + " : row= " + Convert.ToString(k + 1) + " <br/> ";
                                        flag = false;
                                        break;
                                    }
                                    // Length - 1 skips the trailing empty element from the split.
                                    // Spaces are removed first, so "1 200" parses as 1200, while
                                    // "12.5" or "1,200" fails. An empty cell passes here because
                                    // blank cells are left to the REQUIRED check.
                                    for (int i = 0; i < strArrVERIFYINTEGER.Length - 1; i++)
                                    {
                                        if (strArrVERIFYINTEGER[i] == c.ToString())
                                        {
                                            int number = 0;
                                            String strIntegerValue = dt.Rows[k][c].ToString();
                                            if (strIntegerValue.Contains(" "))
                                                strIntegerValue = strIntegerValue.Replace(" ", string.Empty);
                                            if (flagBlankMandatory)
                                            {
                                                if (strIntegerValue != "")
                                                {
                                                    if (!int.TryParse(strIntegerValue, out number))
                                                    {
                                                        txtToDt.WriteToLogFile("validate" + strFileType + "File ", "Invalid Number in " + filename + " is at column=" + dt.Columns[c].ColumnName + " : row= " + Convert.ToString(k + 1));
                                                        MailErrorBody = MailErrorBody + distName + ": Invalid Number in " + filename + " is at column=" + dt.Columns[c].ColumnName + " : row= " + Convert.ToString(k + 1) + " <br/> ";
                                                        flag = false;
                                                        // This break leaves only the index loop. The check
                                                        // below then ends the row loop.
                                                        break;
                                                    }
                                                }
                                            }
                                        }
                                    }
                                }
                                if (!flag)
                                {
                                    break;
                                }
                            }
                        }
                        // Runs even if earlier checks failed, so duplicate codes are always
                        // reported. The comparison ignores case.
                        DataTable dtDuplicateRows=ReturnDuplicateRows(dt, "CODE");
                        if (dtDuplicateRows.Rows.Count > 0)
                        {
                            flag = false;
                            for (int i = 0; i < dtDuplicateRows.Rows.Count; i++)
                            {
                                txtToDt.WriteToLogFile("validate" + strFileType + "File ", "Duplicate code " + dtDuplicateRows.Rows[i]["CODE"].ToString() + " in " + filename + " - Count " + dtDuplicateRows.Rows[i]["Count"].ToString());
                                MailErrorBody = MailErrorBody + distName + ": Duplicate code " + dtDuplicateRows.Rows[i]["CODE"].ToString() + " in " + filename + " <br/> ";
                            }
                        }
                        // If the file fails, the previous dtRETAILER or dtPRODUCT is left as it
                        // was.
                        if (flag)
                        {
                            if (strFileType == "AD")
                                dtRETAILER = dt;
                            if (strFileType == "PR")
                                dtPRODUCT = dt;

                        }
                    }
                    else
                    {
                        txtToDt.WriteToLogFile("validate" + strFileType + "File ", "Invalid no. of Columns in " + filename + " ");
                        MailErrorBody = MailErrorBody + distName + ": Invalid no. of Columns in " + filename + " <br/> ";
                        flag = false;
                    }
                }
                else
                {
                    // A null table is either a failed read of an ANSI file or a file in another
                    // encoding. Both are only logged, not mailed.
                    if (enc == "Windows-1252")
                    {
                        txtToDt.WriteToLogFile("validate" + strFileType + "File ", "Invalid file " + filename + " ");
                        flag = false;
                    }
                    else
                    {
                        txtToDt.WriteToLogFile("validate" + strFileType + "File ", "Invalid file " + filename + ", with Unicode characters and encoding = " + enc);
                        flag = false;
                    }
                }
            }
            catch (Exception err)
            {
                // An exception is logged and the file counts as invalid.
                txtToDt.WriteToLogFile("validateADPRFileCSV Error ", err.Message);
                flag = false;
            }
            return flag;
        }

        /// <summary>
        /// Counts repeated values of colName, comparing them in upper case. Values "ab", "AB" and
        /// "Ab" give one row with Code "AB" and Count 3. The column is named "Code"; the filter's
        /// "code" and callers' "CODE" resolve to it because DataTable column lookup falls back to a
        /// case-insensitive match. If an error occurs, it is logged and the rows found so far are
        /// returned.
        /// </summary>
        public DataTable ReturnDuplicateRows(DataTable dTable, string colName)
        {
            Hashtable hTable = new Hashtable();
            DataTable dDuplicateRows = new DataTable();
            dDuplicateRows.Columns.Add("Code");
            dDuplicateRows.Columns.Add("Count", typeof(int));
            try
            {
                foreach (DataRow drow in dTable.Rows)
                {
                    if (hTable.Contains(drow[colName].ToString().ToUpper()))
                    {
                        string strCodeFilter = "code = '" + drow[colName].ToString().ToUpper().Replace("'", "''") + "'";
                        DataRow[] drCodeRows = dDuplicateRows.Select(strCodeFilter);
                        if (drCodeRows.Length == 0)
                            dDuplicateRows.Rows.Add(drow[colName].ToString().ToUpper(), 2);
                        else
                            drCodeRows[0]["Count"] = Convert.ToInt32(drCodeRows[0]["Count"]) + 1;
                    }
                    else
                        hTable.Add(drow[colName].ToString().ToUpper(), string.Empty);
                }
            }
            catch (Exception e)
            {
                txtToDt.WriteToLogFile("Error in ReturnDuplicateRow ", e.Message);
            }
            return dDuplicateRows;

        }

        /// <summary>
        /// Validates a sales-type file and, when cut-off handling is on and the file passed,
        /// rewrites dtSALES dates into strCommonDateFormat and sets returnPeriodFlag, isFileForDiff
        /// and isFileForOld for differential import. The returned value reflects only the file
        /// validation; the period result is carried in those fields. A date that fails to parse
        /// inside the try is logged and returns the flag as it stood, and OnApplicationExit is
        /// called on every path.
        /// </summary>
        public bool validateINOTDNFile(string folderpath, string sales, string filename, DataTable dtCommon, string strFileType)
        {
            bool flag = true;
            try
            {
                try
                {
                    // The parsed value is not used. If FINYEARMONTH does not parse, the exception
                    // skips everything below, and the method returns true after logging.
                    DateTime dateTime = DateTime.Parse(FINYEARMONTH);

                    int colWidthMax = 0;
                    DataTable dt = new DataTable();
                    if (FILETYPE.ToUpper() == "CSV")
                    {
                        flag = validateINOTDNFileCSV(folderpath, sales, filename, dtCommon, strFileType);
                    }

                    // Period handling runs only when cut-off checking is enabled and the file
                    // validated.
                    if (flagApplyCutOffDateDiff)
                    {
                        if (flag)
                        {
                            if (dtSALES != null)
                            {
                                // dtSale refers to the same object as dtSALES, not a copy, so the
                                // DateStr column and the vendorcode and date rewrites below change
                                // dtSALES itself.
                                DataTable dtSale = dtSALES;

                                if (dtSale.Rows.Count > 0)
                                {
                                    // A DateTime column makes MIN and MAX below compare dates
                                    // rather than strings. A voucherdate that does not match
                                    // DISTDATEFORMAT throws in ParseExact and ends the period
                                    // handling.
                                    dtSale.Columns.Add("DateStr", typeof(DateTime));
                                    foreach (DataRow dr in dtSale.Rows)
                                    {
                                        DateTime dtVoucherDate = DateTime.ParseExact(dr["voucherdate"].ToString(), DISTDATEFORMAT, CultureInfo.InvariantCulture);
                                        dr["DateStr"] = dtVoucherDate;


                                        // Each apostrophe in vendorcode is replaced by two
                                        // backticks in dtSALES itself.
                                        if (dr["vendorcode"].ToString().Contains("'"))
                                        {
                                            dr["vendorcode"] = dr["vendorcode"].ToString().Replace("'", "``");
                                        }

                                        DateTime voucherdate;
                                        // Dates that parse with strDistDateFormat are rewritten in
                                        // strCommonDateFormat; values that do not parse are left
                                        // unchanged. "Voucherdate" resolves to the voucherdate
                                        // column through the case-insensitive lookup.
                                        if (DateTime.TryParseExact(dr["Voucherdate"].ToString(), strDistDateFormat, CultureInfo.InvariantCulture, DateTimeStyles.None, out voucherdate))
                                        {
                                            dr["Voucherdate"] = voucherdate.ToString(strCommonDateFormat, CultureInfo.InvariantCulture);
                                        }
                                        DateTime chalandate;
                                        if (DateTime.TryParseExact(dr["chalandate"].ToString(), strDistDateFormat, CultureInfo.InvariantCulture, DateTimeStyles.None, out chalandate))
                                        {
                                            dr["chalandate"] = chalandate.ToString(strCommonDateFormat, CultureInfo.InvariantCulture);
                                        }

                                    }
                                }
                                string strMinDate = "";
                                string strMaxDate = "";
                                if (dtSale.Rows.Count > 0)
                                {
                                    // The earliest and latest voucher dates become formatted
                                    // strings. DateStr is then removed so that dtSALES keeps its
                                    // original columns.
                                    DateTime dtMin = Convert.ToDateTime(dtSale.Compute("MIN(DateStr)", "").ToString());
                                    strMinDate = dtMin.ToString(strCommonDateFormat, CultureInfo.InvariantCulture);
                                    DateTime dtMax = Convert.ToDateTime(dtSale.Compute("MAX(DateStr)", "").ToString());
                                    strMaxDate = dtMax.ToString(strCommonDateFormat, CultureInfo.InvariantCulture);
                                    dtSale.Columns.Remove("DateStr");

                                }
                                DateTime SalesFrom = new DateTime();
                                DateTime SalesTo = new DateTime();
                                if (strMinDate != "")
                                {
                                    SalesFrom = DateTime.ParseExact(strMinDate, strCommonDateFormat, CultureInfo.InvariantCulture);
                                }
                                if (strMaxDate != "")
                                {
                                    SalesTo = DateTime.ParseExact(strMaxDate, strCommonDateFormat, CultureInfo.InvariantCulture);
                                    // With POSTDATECHECK set to YES, a future latest date is kept.
                                    // Otherwise a latest date of today or later is clipped to
                                    // today, so a file running to tomorrow gets SalesTo equal to
                                    // today.
                                    if (POSTDATECHECK.ToUpper().Equals("YES"))
                                    {
                                        SalesTo = DateTime.ParseExact(strMaxDate, strCommonDateFormat, CultureInfo.InvariantCulture);
                                    }
                                    else
                                    {
                                        if (SalesTo >= DateTime.Today.Date)
                                        {
                                            DateTime dtToday = DateTime.Today.Date;
                                            SalesTo = DateTime.ParseExact(dtToday.ToString(strCommonDateFormat, CultureInfo.InvariantCulture), strCommonDateFormat, CultureInfo.InvariantCulture);
                                        }
                                    }

                                }
                                // A missing file start or end date becomes the default DateTime,
                                // which the greater-than-MinValue tests below treat as absent.
                                if (!string.IsNullOrEmpty(txtToDt.strFileFromDate))
                                    FileStartDate = DateTime.ParseExact(txtToDt.strFileFromDate, strCommonDateFormat, CultureInfo.InvariantCulture);
                                else
                                    FileStartDate = new DateTime();

                                if (!string.IsNullOrEmpty(txtToDt.strFileToDate))
                                    FileToDate = DateTime.ParseExact(txtToDt.strFileToDate, strCommonDateFormat, CultureInfo.InvariantCulture);
                                else
                                    FileToDate = new DateTime();

                                // The dates are compared as month-year text such as "6-2023".
                                // SalesFrom moves back to the file's start date only when both
                                // fall in the same month and the file date is earlier. A file
                                // starting on day 1 with sales from day 3 of that month gives
                                // SalesFrom day 1. The end date widens SalesTo in the same way.
                                string strFileStartDate = FileStartDate.Month.ToString() + "-" + FileStartDate.Year.ToString();
                                string strSaleStartdate = SalesFrom.Month.ToString() + "-" + SalesFrom.Year.ToString();
                                if (FileStartDate > DateTime.MinValue)
                                {
                                    if (strFileStartDate == strSaleStartdate)
                                    {
                                        if (FileStartDate < SalesFrom)
                                            SalesFrom = FileStartDate;
                                    }
                                }
                                string strFileToDate = FileToDate.Month.ToString() + "-" + FileToDate.Year.ToString();
                                string strSaletoDate = SalesTo.Month.ToString() + "-" + SalesTo.Year.ToString();
                                if (FileToDate > DateTime.MinValue)
                                {
                                    if (strFileToDate == strSaletoDate)
                                    {
                                        if (FileToDate > SalesTo)
                                            SalesTo = FileToDate;

                                    }

                                }
                                // Both dates exist only if dtSALES had rows, so an empty table
                                // sets none of the period flags here.
                                if (strMinDate != "" && strMaxDate != "")
                                {
                                    if (isDiffImportDist)
                                    {
                                        if (strDiffCutOffDate != "")
                                        {
                                            DateTime dtDiffCutOffDate = DateTime.Parse(strDiffCutOffDate);
                                            // A cut-off after the first sales day and on or before
                                            // the last one splits the period, so the file is
                                            // marked for differential import. With sales from the
                                            // 1st to the 30th, a cut-off on the 15th lands here. A
                                            // cut-off on or before SalesFrom sets no flag.
                                            if (dtDiffCutOffDate.Date > SalesFrom.Date && dtDiffCutOffDate.Date <= SalesTo.Date)
                                            {
                                                txtToDt.WriteToLogFile("validate" + strFileType + "File ", "File is not valid for differential import, as data is invalid as per DiffCutOffDate " + dtDiffCutOffDate.ToString("dd/MMM/yyyy") + ", Import from frontend ");
                                                MailErrorBody = MailErrorBody + distName + "File is not valid for differential import, as data is invalid as per DiffCutOffDate " + dtDiffCutOffDate.ToString("dd/MMM/yyyy") + ", Import from frontend  <br/> ";
                                                returnPeriodFlag = false;
                                                isFileForDiff = true;
                                            }
                                            // A cut-off after the whole period is marked for
                                            // differential import only when it is the day right
                                            // after SalesTo, and marked old otherwise. With
                                            // SalesTo on the 30th, a cut-off on the 1st of the
                                            // next month gives isFileForDiff, while one on the
                                            // 10th gives isFileForOld.
                                            if (dtDiffCutOffDate.Date > SalesTo.Date)
                                            {
                                                if (SalesTo.AddDays(1).Date == dtDiffCutOffDate.Date)
                                                {
                                                    txtToDt.WriteToLogFile("validate" + strFileType + "File ", "File is not valid for differential import, as data is invalid as per DiffCutOffDate " + dtDiffCutOffDate.ToString("dd/MMM/yyyy") + ", Import from frontend ");
                                                    MailErrorBody = MailErrorBody + distName + "File is not valid for differential import, as data is invalid as per DiffCutOffDate " + dtDiffCutOffDate.ToString("dd/MMM/yyyy") + ", Import from frontend  <br/> ";
                                                    returnPeriodFlag = false;
                                                    isFileForDiff = true;
                                                }
                                                else
                                                {
                                                    txtToDt.WriteToLogFile("validate" + strFileType + "File ", "File is not valid for differential import, as data is invalid as per DiffCutOffDate " + dtDiffCutOffDate.ToString("dd/MMM/yyyy") + ", Import from frontend ");
                                                    MailErrorBody = MailErrorBody + distName + "File is not valid for differential import, as data is invalid as per DiffCutOffDate " + dtDiffCutOffDate.ToString("dd/MMM/yyyy") + ", Import from frontend  <br/> ";
                                                    returnPeriodFlag = false;
                                                    isFileForOld = true;
                                                }
                                            }
                                        }
                                        else
                                        {
                                            // Without a configured cut-off date, the file is
                                            // marked for differential import without any date
                                            // comparison.
                                            returnPeriodFlag = false;
                                            isFileForDiff = true;
                                        }
                                    }

                                }
                            }
                            else
                            {
                                // With no sales table loaded, the file is also marked for
                                // differential import.
                                returnPeriodFlag = false;
                                isFileForDiff = true;
                            }
                        }
                    }

                }
                catch (Exception err)
                {
                    txtToDt.WriteToLogFile("validateINDNOTFile Error ", err.Message);
                }
            }
            finally
            {
                // This runs on every exit from the block, including after a caught exception, so
                // OnApplicationExit is called each time this method is called.
                OnApplicationExit(null, null);
            }
            return flag;
        }
    }
}
