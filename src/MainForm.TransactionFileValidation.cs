/*
 * Validates delimited transaction files (type DN, RT, CP or any other) and bill files against a
 * column spec table, where spec row i gives column i's WIDTH, DATATYPE, REQUIRED and DEFAULTVALUE.
 * Each validator first turns the spec into comma-terminated lists of column positions held in
 * shared form fields. It then reads the raw file once with code page 1252 to learn its encoding
 * and, for transaction files, the DATERANGE header, and lets txtToDt.ReadCSVToTable build the
 * DataTable. The table is scanned column by column and row by row; failures go to
 * txtToDt.WriteToLogFile and, for most checks, to MailErrorBody as HTML lines. A passing table is
 * stored in dtSALES or dtBILL for later use.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using System.Windows.Forms;
using System.Data;
using FileInspectionLibrary;
using System.Security.Cryptography;
using System.Globalization;
using System.Data.OleDb;
using CLImport;
using MonitoringProcess;

namespace FileInspection
{
    public partial class MainForm : Form
    {
        /// <summary>
        /// Returns true when the file passes every check, and in that case publishes the parsed
        /// table in dtSALES. The order is spec preparation, the iniFileCreation call, encoding and
        /// DATERANGE checks, parsing, trimming blank rows, then per-cell checks. A null table still
        /// returns true when the file is code page 1252, no DATERANGE rule failed, and the parser
        /// simply returned null; dtSALES is then null.
        /// </summary>
        public bool validateINOTDNFileCSV(string folderpath, string sales, string filename, DataTable dtCommon, string strFileType)
        {
            // flag starts true and is cleared by a failed check; its final value is the return
            // value.
            bool flag = true;
            string getEncoding = "";
            DateTime salesdate = new DateTime(1900, 01, 01);
            string allTextInFile = "";
            string defaultValueColumns = string.Empty;
            string defaultValue = string.Empty;
            try
            {

                int iWidth = 0;
                // These index strings are form fields shared with the bill validator, so they are
                // reset before being rebuilt from this spec.
                VERIFYNUMERIC = "";
                DATEFORMATVERIFY = "";
                VERIFYINTEGER = "";
                DATEVERIFY = "";
                VERIFYDECIMAL = "";
                // Builds one comma-terminated position list per DATATYPE. For example, a spec
                // whose rows 2 and 5 are NUMERIC yields VERIFYNUMERIC = "2,5,". DATATYPE is
                // compared case-sensitively, so a lower-case "numeric" joins no list and its
                // column gets no type check.
                for (int i = 0; i < dtCommon.Rows.Count; i++)
                {
                    // int.Parse throws on a blank or non-numeric WIDTH; the catch at the end turns
                    // that into a false result.
                    iWidth += int.Parse(dtCommon.Rows[i]["WIDTH"].ToString());
                    if (dtCommon.Rows[i]["DATATYPE"].ToString() == "NUMERIC") VERIFYNUMERIC = VERIFYNUMERIC + Convert.ToString(i) + ",";
                    if (dtCommon.Rows[i]["DATATYPE"].ToString() == "DATE") DATEVERIFY = DATEVERIFY + Convert.ToString(i) + ",";
                    if (dtCommon.Rows[i]["DATATYPE"].ToString() == "DATEPERIOD") DATEFORMATVERIFY = DATEFORMATVERIFY + Convert.ToString(i) + ",";
                    if (dtCommon.Rows[i]["DATATYPE"].ToString() == "INTEGER") VERIFYINTEGER = VERIFYINTEGER + Convert.ToString(i) + ",";
                    if (dtCommon.Rows[i]["DATATYPE"].ToString() == "DECIMAL") VERIFYDECIMAL = VERIFYDECIMAL + Convert.ToString(i) + ",";
                    // Every column that has a DEFAULTVALUE is listed, and each listed column is
                    // later compared against its own value.
                    if (!string.IsNullOrEmpty(dtCommon.Rows[i]["DEFAULTVALUE"].ToString()))
                    {
                        // defaultValue keeps only the last non-empty default. Below it serves only
                        // to show that at least one column has a default.
                        defaultValue = dtCommon.Rows[i]["DEFAULTVALUE"].ToString();
                        defaultValueColumns = defaultValueColumns + Convert.ToString(i) + ",";

                    }
                }
                // The trailing comma leaves an empty last element ("2,5," splits to "2", "5", ""),
                // which is why every check loop below stops at Length - 1. An empty list splits to
                // a single empty element, so its loop never runs.
                strArrVERIFYINTEGER = VERIFYINTEGER.Split(',');
                strArrVERIFYNUMERIC = VERIFYNUMERIC.Split(',');
                strArrDATEFORMATVERIFY = DATEFORMATVERIFY.Split(',');
                strArrDATEVERIFY = DATEVERIFY.Split(',');
                strArrVERIFYDECIMAL = VERIFYDECIMAL.Split(',');
                if (!string.IsNullOrEmpty(defaultValue))
                {
                    string[] strArrDefaultValueColumn = defaultValueColumns.Split(',');
                }
                DataTable dtSales = new DataTable();
                DataView dv = new DataView();

                if (flag)
                {

                    // Picks the iniFileCreation variant by file type. Any type other than DN, RT
                    // or CP, including an empty one, uses the IN variant. This runs before the
                    // file is read and parsed below.
                    if (strFileType == "DN")
                        txtToDt.iniFileCreationDNCSV(folderpath, filename, FIELDSEPARATOR);
                    else if (strFileType == "RT")
                        txtToDt.iniFileCreationRTCSV(folderpath, filename, FIELDSEPARATOR);
                    else if (strFileType == "CP")
                        txtToDt.iniFileCreationCOMDNCSV(folderpath, filename, FIELDSEPARATOR);
                    else
                        txtToDt.iniFileCreationINCSV(folderpath, filename, FIELDSEPARATOR);

                    string csvFormat = "";
                    // The reader is given code page 1252, but this constructor still detects
                    // byte-order marks. A file that starts with a UTF-8 or UTF-16 mark therefore
                    // reports a different CurrentEncoding. The WebName captured after the reads
                    // decides between parsing the file and rejecting it as Unicode.
                    using (r = new StreamReader(folderpath + "/" + filename, Encoding.GetEncoding(1252)))
                    {
                        csvFormat = r.ReadLine();
                        allTextInFile = csvFormat + r.ReadToEnd();
                        _Detected = r.CurrentEncoding;
                        getEncoding = _Detected.WebName;
                    }
                    r.Close();
                    r.Dispose();
                    // ReadLine returns null on an empty file; turning that into "" keeps Split
                    // from throwing, and "" splits into one field, so an empty file takes the
                    // no-header path.
                    if (string.IsNullOrEmpty(csvFormat)) csvFormat = "";
                    // A first line of exactly three comma-separated fields, such as
                    // "DATERANGE,from,to", is treated as a date-range header. The split uses a
                    // literal comma, not COLUMNSEPARATOR.
                    if (csvFormat.Split(',').Length == 3)
                    {

                        if (allTextInFile.ToUpper().Contains("DATERANGE"))
                        {

                            // From here on allTextInFile is only a status marker: "" means a parse
                            // was attempted and "INVALID_DATERANGE" means the date-range rule
                            // failed. The null-table branch at the end reads it.
                            allTextInFile = "";
                            // The parser's delimiter is set to COLUMNSEPARATOR just before
                            // parsing, while the iniFileCreation call above received
                            // FIELDSEPARATOR.
                            txtToDt.delimiter = COLUMNSEPARATOR;
                            if (getEncoding == "Windows-1252")
                            {
                               
                                dtSales = txtToDt.ReadCSVToTable(folderpath, filename, strFileType, DISTDATEFORMAT);
                            }
                            else
                            {

                                dtSales = null;
                            }
                        }
                        else
                        {
                            // The only DATERANGE failure that writes log and mail entries; the
                            // marker also keeps the null-table branch from resetting flag to true.
                            allTextInFile = "INVALID_DATERANGE";
                            dtSales = null;
                            flag = false;
                            txtToDt.WriteToLogFile("validate" + strFileType + "File ", "Required data with keyword DATERANGE not provided at line 1");
                            MailErrorBody = MailErrorBody + distName + ": Required data with keyword DATERANGE not provided at line 1 <br/> ";

                        }
                    }
                    else
                    {
                        // Without a three-field header, the file is refused only when
                        // isDateRangeInTransFile is false and IMPORTAT is CLIENT. This path writes
                        // no log or mail entry; flag is cleared later by the marker when the
                        // encoding is 1252, or by the Unicode rejection otherwise.
                        if (!isDateRangeInTransFile && IMPORTAT == "CLIENT")
                        {
                            allTextInFile = "INVALID_DATERANGE";
                            dtSales = null;
                        }
                        else
                        {
                            allTextInFile = "";
                            txtToDt.delimiter = COLUMNSEPARATOR;
                            if (getEncoding == "Windows-1252")
                            {

                                dtSales = txtToDt.ReadCSVToTable(folderpath, filename, strFileType, DISTDATEFORMAT);
                            }
                            else
                            {

                                dtSales = null;
                            }
                        }
                    }
                }
                // A null table means the encoding or date-range checks skipped the parse, or
                // ReadCSVToTable returned null; the final else branch separates these cases.
                if (dtSales != null)
                {
                    // Every check below addresses a cell by spec position, so the parsed table
                    // must have exactly one column per spec row. For example, 12 spec rows against
                    // 11 parsed columns fail before any row is read.
                    if (dtSales.Columns.Count == dtCommon.Rows.Count)
                    {
                        // Removes up to three leading rows whose Vouchernumber and VoucherDate are
                        // both empty. Each pass re-tests row 0, so a non-blank first row stays and
                        // the remaining passes do nothing. A table of one or two rows keeps its
                        // leading blanks because of the Count > 2 guard.
                        if (dtSales.Rows.Count > 2)
                        {
                            for (int i = 0; i <= 2; i++)
                            {
                                if (dtSales.Rows.Count > 0)
                                    if (dtSales.Rows[0]["Vouchernumber"].ToString() == "" && dtSales.Rows[0]["VoucherDate"].ToString() == "")
                                        dtSales.Rows.Remove(dtSales.Rows[0]);
                            }

                        }
                        // Trailing rows are dropped when either field is empty (OR here, AND for
                        // leading rows), at most three. A file ending in two empty lines loses
                        // both, and a last row with a number but no date is also dropped silently
                        // instead of being reported.
                        if (dtSales.Rows.Count > 0)
                        {
                            for (int i = 0; i <= 2; i++)
                            {
                                if (dtSales.Rows.Count > 0)
                                    if (dtSales.Rows[dtSales.Rows.Count - 1]["Vouchernumber"].ToString() == "" || dtSales.Rows[dtSales.Rows.Count - 1]["VoucherDate"].ToString() == "")
                                        dtSales.Rows.Remove(dtSales.Rows[dtSales.Rows.Count - 1]);
                            }
                        }

                        // Checks run column-major: every row is checked for one spec column before
                        // the next column starts, so the first error logged is the first failing
                        // row of the lowest failing column.
                        for (int COLUMNCOUNT = 0; COLUMNCOUNT < dtCommon.Rows.Count; COLUMNCOUNT++)
                        {
                            for (int DATAROWCONT = 0; DATAROWCONT < dtSales.Rows.Count; DATAROWCONT++)
                            {
                                // Cleared when the blank-voucher rule fires, so the remaining
                                // checks are skipped for that cell.
                                bool flagBlankMandatory = true;
                                string required = dtCommon.Rows[COLUMNCOUNT]["REQUIRED"].ToString();
                                string strCellValue = dtSales.Rows[DATAROWCONT][COLUMNCOUNT].ToString().Trim();
                                // A row with an empty VOUCHERNUMBER whose current cell is blank or
                                // equals test_string fails only if this column is required. Here
                                // REQUIRED is compared case-insensitively; the check below
                                // compares it case-sensitively. "VOUCHERNUMBER" and
                                // "Vouchernumber" find the same column because DataTable column
                                // lookup falls back to a case-insensitive match. This failure is
                                // logged but not mailed.
                                if (dtSales.Rows[DATAROWCONT]["VOUCHERNUMBER"].ToString() == "" && (strCellValue == "" || strCellValue == test_string))
                                {
                                    if (required.ToUpper() == "YES")
                                    {
                                        flagBlankMandatory = false;
                                        flag = false;
                                        txtToDt.WriteToLogFile("validate" + strFileType + "File ", "Voucher Number is blank at row= " + Convert.ToString(DATAROWCONT + 1));
                                        break;
                                    }
                                }
                                if (flagBlankMandatory)
                                {
                                    // A blank required cell fails only when REQUIRED is exactly
                                    // "YES". The break leaves the row loop at once.
                                    if (dtSales.Rows[DATAROWCONT][COLUMNCOUNT].ToString().Trim() == "" && dtCommon.Rows[COLUMNCOUNT]["REQUIRED"].ToString() == "YES")
                                    {
                                        txtToDt.WriteToLogFile("validate" + strFileType + "File ", "Required data blank in " + filename + " is at column=" + dtSales.Columns[COLUMNCOUNT].ColumnName + " : row= " + Convert.ToString(DATAROWCONT + 1));
                                        MailErrorBody = MailErrorBody + distName + ": Required data blank in " + filename + " is at column=" + dtSales.Columns[COLUMNCOUNT].ColumnName + " : row= " + Convert.ToString(DATAROWCONT + 1) + " <br/> ";
                                        flag = false;
                                        break;
                                    }

                                    // Runs once per row, when the column loop reaches the column
                                    // named exactly "salequantity". It reads freequantity and prst
                                    // from the same row by name, so a missing column of either
                                    // name throws into the catch.
                                    if (dtSales.Columns[COLUMNCOUNT].ColumnName == "salequantity")
                                    {
                                        double dTemp;
                                        // Both quantities must parse before their sum is tested.
                                        // Sale 5 with free -5 sums to 0 and the row is rejected;
                                        // sale 5 with free 0 passes. An empty freequantity fails
                                        // TryParse, so it goes to the else branch and not to the
                                        // IsNullOrEmpty case in the sum.
                                        if (double.TryParse(dtSales.Rows[DATAROWCONT]["salequantity"].ToString(), out dTemp) && double.TryParse(dtSales.Rows[DATAROWCONT]["freequantity"].ToString(), out dTemp))
                                        {
                                            double SalFre = double.Parse(dtSales.Rows[DATAROWCONT]["salequantity"].ToString()) + (string.IsNullOrEmpty(dtSales.Rows[DATAROWCONT]["freequantity"].ToString()) ? 0 : double.Parse(dtSales.Rows[DATAROWCONT]["freequantity"].ToString()));
                                            if (SalFre == 0)
                                            {
                                                txtToDt.WriteToLogFile("validate" + strFileType + "File ", "Sale & Free is 0 at row= " + Convert.ToString(DATAROWCONT + 1));
                                                MailErrorBody = MailErrorBody + distName + " (" + strFileType + "): Sale & Free is 0 at row= " + Convert.ToString(DATAROWCONT + 1) + " <br/> ";
                                                flag = false;
                                                break;
                                            }
                                        }
                                        else
                                        {
                                            // This is a warning only: flag stays true and the row
                                            // continues to the remaining checks.
                                            txtToDt.WriteToLogFile("validate" + strFileType + "File ", "Sale or Free is not Numeric at row= " + Convert.ToString(DATAROWCONT + 1));
                                            MailErrorBody = MailErrorBody + distName + " (" + strFileType + "): Sale or Free is not Numeric at row= " + Convert.ToString(DATAROWCONT + 1) + " <br/> ";
                                        }
                                        // Applies a sign rule between quantity and prst: quantity
                                        // -2 with prst 10 fails, while quantity -2 with prst -10
                                        // or 0 passes. A non-numeric prst makes double.Parse
                                        // throw, which the catch turns into a false result.
                                        if (double.TryParse(dtSales.Rows[DATAROWCONT]["salequantity"].ToString(), out dTemp))
                                        {
                                            double SaleQuantityValue = double.Parse(dtSales.Rows[DATAROWCONT]["salequantity"].ToString());
                                            if (!string.IsNullOrEmpty(dtSales.Rows[DATAROWCONT]["prst"].ToString()))
                                            {
                                                double PRSTValue = double.Parse(dtSales.Rows[DATAROWCONT]["prst"].ToString());
                                                if (SaleQuantityValue < 0 && PRSTValue > 0)
                                                {
                                                    txtToDt.WriteToLogFile("validate" + strFileType + "File ", "When Qty < 0, Amount must be < 0 at row= " + Convert.ToString(DATAROWCONT + 1));
                                                    MailErrorBody = MailErrorBody + distName + " (" + strFileType + "): When Qty < 0, Amount must be < 0 at row= " + Convert.ToString(DATAROWCONT + 1) + " <br/> ";
                                                    flag = false;
                                                    break;
                                                }
                                            }
                                            else
                                            {
                                                // An empty prst is reported as a required blank
                                                // whenever salequantity is numeric, whatever the
                                                // spec says for that column.
                                                txtToDt.WriteToLogFile("validate" + strFileType + "File ", "Required data blank in " + filename + " is at column=PRST : row= " + Convert.ToString(DATAROWCONT + 1));
                                                MailErrorBody = MailErrorBody + distName + ": Required data blank in " + filename + " is at column=PRST : row= " + Convert.ToString(DATAROWCONT + 1) + " <br/> ";
                                                flag = false;
                                                break;
                                            }


                                        }
                                    }

                                    // Each type loop looks for the current column's position in
                                    // its list. Its break leaves only the inner loop, so the
                                    // remaining type checks still run for this row before the flag
                                    // test at the end of the row stops the scan.
                                    for (int IntvariableToLoopCount = 0; IntvariableToLoopCount < strArrVERIFYNUMERIC.Length - 1; IntvariableToLoopCount++)
                                    {
                                        double TestNumeric = 0;
                                        if (strArrVERIFYNUMERIC[IntvariableToLoopCount] == COLUMNCOUNT.ToString())
                                        {
                                            // double.TryParse uses the current culture's number
                                            // format, so which decimal and group separators are
                                            // accepted depends on machine settings.
                                            if (!double.TryParse(dtSales.Rows[DATAROWCONT][COLUMNCOUNT].ToString(), out TestNumeric))
                                            {
                                                txtToDt.WriteToLogFile("validate" + strFileType + "File ", "Invalid Number in " + filename + " is at column=" + dtSales.Columns[int.Parse(strArrVERIFYNUMERIC[IntvariableToLoopCount])].ColumnName + " : row= " + Convert.ToString(DATAROWCONT + 1));
                                                MailErrorBody = MailErrorBody + distName + ": Invalid Number in " + filename + " is at column=" + dtSales.Columns[int.Parse(strArrVERIFYNUMERIC[IntvariableToLoopCount])].ColumnName + " : row= " + Convert.ToString(DATAROWCONT + 1) + " <br/> ";
                                                flag = false;
                                                break;
                                            }
                                        }
                                    }
                                    // int.TryParse rejects fractions such as "2.5" and values
                                    // outside the Int32 range, which a NUMERIC column would
                                    // accept.
                                    for (int IntvariableToLoopCount = 0; IntvariableToLoopCount < strArrVERIFYINTEGER.Length - 1; IntvariableToLoopCount++)
                                    {
                                        if (strArrVERIFYINTEGER[IntvariableToLoopCount] == COLUMNCOUNT.ToString())
                                        {
                                            int TestNumeric = 0;

                                            if (!int.TryParse(dtSales.Rows[DATAROWCONT][COLUMNCOUNT].ToString(), out TestNumeric))
                                            {
                                                txtToDt.WriteToLogFile("validate" + strFileType + "File ", "Invalid Number in " + filename + " is at column=" + dtSales.Columns[int.Parse(strArrVERIFYINTEGER[IntvariableToLoopCount])].ColumnName + " : row= " + Convert.ToString(DATAROWCONT + 1));
                                                MailErrorBody = MailErrorBody + distName + ": Invalid Number in " + filename + " is at column=" + dtSales.Columns[int.Parse(strArrVERIFYINTEGER[IntvariableToLoopCount])].ColumnName + " : row= " + Convert.ToString(DATAROWCONT + 1) + " <br/> ";
                                                flag = false;
                                                break;
                                            }
                                        }
                                    }
                                    // A DECIMAL column accepts any text float.TryParse accepts,
                                    // such as "12.5" or "-3".
                                    for (int IntvariableToLoopCount = 0; IntvariableToLoopCount < strArrVERIFYDECIMAL.Length - 1; IntvariableToLoopCount++)
                                    {
                                        if (strArrVERIFYDECIMAL[IntvariableToLoopCount] == COLUMNCOUNT.ToString())
                                        {
                                            float TestNumeric = 0;
                                            if (!float.TryParse(dtSales.Rows[DATAROWCONT][COLUMNCOUNT].ToString(), out TestNumeric))
                                            {
                                                txtToDt.WriteToLogFile("validate" + strFileType + "File ", "Invalid Decimal Number in " + filename + " is at column=" + dtSales.Columns[int.Parse(strArrVERIFYDECIMAL[IntvariableToLoopCount])].ColumnName + " : row= " + Convert.ToString(DATAROWCONT + 1));
                                                MailErrorBody = MailErrorBody + distName + ": Invalid Decimal Number in " + filename + " is at column=" + dtSales.Columns[int.Parse(strArrVERIFYDECIMAL[IntvariableToLoopCount])].ColumnName + " : row= " + Convert.ToString(DATAROWCONT + 1) + " <br/> ";
                                                flag = false;
                                                break;
                                            }

                                        }
                                    }

                                    if (!string.IsNullOrEmpty(defaultValue))
                                    {
                                        string[] strColumnWithDefaultValue = defaultValueColumns.Split(',');
                                        for (int IntvariableToLoopCount = 0; IntvariableToLoopCount < strColumnWithDefaultValue.Length - 1; IntvariableToLoopCount++)
                                        {
                                            if (strColumnWithDefaultValue[IntvariableToLoopCount] == COLUMNCOUNT.ToString())
                                            {
                                                if (Convert.ToDouble(dtSales.Rows[DATAROWCONT][COLUMNCOUNT].ToString()) != Convert.ToDouble(dtCommon.Rows[COLUMNCOUNT]["DEFAULTVALUE"].ToString()))
                                                {
                                                    txtToDt.WriteToLogFile("validate" + strFileType + "File ", "Value of PriceToStockiest is not equal to 0 in " + filename + " is at column=" + dtSales.Columns[int.Parse(strColumnWithDefaultValue[IntvariableToLoopCount])].ColumnName + " : row= " + Convert.ToString(DATAROWCONT + 1));
                                                    flag = false;
                                                    break;
                                                }
                                            }
                                        }
                                    }


                                    // DATEPERIOD columns must match DISTDATEFORMAT exactly, fall
                                    // on or after the earliest valid date, and lie within the
                                    // file's date range when that range is known.
                                    for (int IntvariableToLoopCount = 0; IntvariableToLoopCount < strArrDATEFORMATVERIFY.Length - 1; IntvariableToLoopCount++)
                                    {
                                        if (strArrDATEFORMATVERIFY[IntvariableToLoopCount] == COLUMNCOUNT.ToString())
                                        {
                                            DateTime salesDate;

                                            // strArrValidDates[0] is the earliest accepted date.
                                            // DateTime.Parse uses the current culture and throws
                                            // on a non-date entry, which the catch turns into
                                            // false. The value is parsed again for every
                                            // DATEPERIOD cell.
                                            var dtMinValidDate = DateTime.Parse(strArrValidDates[0]);

                                            // Length is checked before parsing. With
                                            // DISTDATEFORMAT "dd/MM/yyyy" (10 characters), a cell
                                            // written without leading zeros is shorter and is
                                            // reported as Invalid Date 3 without a parse attempt.
                                            if (dtSales.Rows[DATAROWCONT][COLUMNCOUNT].ToString().Length == DISTDATEFORMAT.Length)
                                            {
                                                string strCellDate = dtSales.Rows[DATAROWCONT][COLUMNCOUNT].ToString();
                                                // An exact parse with the invariant culture, so
                                                // month names and separators must match the format
                                                // literally.
                                                if (!DateTime.TryParseExact(dtSales.Rows[DATAROWCONT][COLUMNCOUNT].ToString(), DISTDATEFORMAT, System.Globalization.CultureInfo.InvariantCulture, DateTimeStyles.None, out salesDate))
                                                {
                                                    txtToDt.WriteToLogFile("validate" + strFileType + "File ", "Invalid Date 1 in " + filename + " is at column=" + dtSales.Columns[COLUMNCOUNT].ColumnName + " : row= " + Convert.ToString(DATAROWCONT + 1));
                                                    MailErrorBody = MailErrorBody + distName + ": Invalid Date 1 in " + filename + " is at column=" + dtSales.Columns[COLUMNCOUNT].ColumnName + " : row= " + Convert.ToString(DATAROWCONT + 1) + " <br/> ";
                                                    flag = false;
                                                    break;
                                                }
                                                else if (POSTDATECHECK.ToUpper().Equals("YES"))
                                                {
                                                    // With POSTDATECHECK "YES" (any case), a date after
                                                    // today fails and also sets IsPostDatedData.
                                                    // Otherwise a future date passes and only sets
                                                    // IsPostDatedData, a form field this method never
                                                    // clears.
                                                    if (salesDate > DateTime.Today)
                                                    {
                                                        txtToDt.WriteToLogFile("validate" + strFileType + "File ", "Invalid Date 2 in " + filename + " can not be greater than today at column=" + dtSales.Columns[COLUMNCOUNT].ColumnName + " : row= " + Convert.ToString(DATAROWCONT + 1));
                                                        MailErrorBody = MailErrorBody + distName + ": Invalid Date 2 in " + filename + " can not be greater than today at column=" + dtSales.Columns[COLUMNCOUNT].ColumnName + " : row= " + Convert.ToString(DATAROWCONT + 1) + " <br/> ";
                                                        IsPostDatedData = true;
                                                        flag = false;
                                                        break;
                                                    }
                                                }
                                                else
                                                {
                                                    if (salesDate > DateTime.Today)
                                                    {
                                                        IsPostDatedData = true;
                                                    }
                                                }

                                                // TryParseExact can yield years before 1900. Those
                                                // fail as Invalid Date 5; later dates are compared
                                                // with the earliest valid date.
                                                DateTime dtTest = new DateTime(1900, 01, 01);
                                                if (salesDate.Date >= dtTest)
                                                {
                                                    if (salesDate.Date < dtMinValidDate.Date)
                                                    {
                                                        txtToDt.WriteToLogFile("validate" + strFileType + "File ", "Invalid Date 4, Not allowed date " + salesDate.ToString("dd/MMM/yyyy") + " Less than " + dtMinValidDate.ToString("dd/MMM/yyyy") + " in " + filename + "  at column=" + dtSales.Columns[COLUMNCOUNT].ColumnName + " : row= " + Convert.ToString(DATAROWCONT + 1));
                                                        MailErrorBody = MailErrorBody + distName + ": Invalid Date 4, Not allowed date " + salesDate.ToString("dd/MMM/yyyy") + " Less than " + dtMinValidDate.ToString("dd/MMM/yyyy") + " in " + filename + "  at column=" + dtSales.Columns[COLUMNCOUNT].ColumnName + " : row= " + Convert.ToString(DATAROWCONT + 1) + " <br/> ";
                                                        flag = false;
                                                        break;
                                                    }
                                                }
                                                else
                                                {
                                                    txtToDt.WriteToLogFile("validate" + strFileType + "File ", "Invalid Date 5, " + strCellDate + " less than 01/Jan/1900 in " + filename + "  at column=" + dtSales.Columns[COLUMNCOUNT].ColumnName + " : row= " + Convert.ToString(DATAROWCONT + 1));
                                                    MailErrorBody = MailErrorBody + distName + ": Invalid Date 5," + strCellDate + " less than 01/Jan/1900 in " + filename + "  at column=" + dtSales.Columns[COLUMNCOUNT].ColumnName + " : row= " + Convert.ToString(DATAROWCONT + 1) + " <br/> ";
                                                    flag = false;
                                                    break;
                                                }

                                            }
                                            else
                                            {
                                                txtToDt.WriteToLogFile("validate" + strFileType + "File ", "Invalid Date 3, not in expected format " + DISTDATEFORMAT + " in " + filename + "  at column=" + dtSales.Columns[COLUMNCOUNT].ColumnName + " : row= " + Convert.ToString(DATAROWCONT + 1));
                                                MailErrorBody = MailErrorBody + distName + ": Invalid Date 3, not in expected format " + DISTDATEFORMAT + " in " + filename + "  at column=" + dtSales.Columns[COLUMNCOUNT].ColumnName + " : row= " + Convert.ToString(DATAROWCONT + 1) + " <br/> ";
                                                flag = false;
                                                break;
                                            }

                                            // The file's own from/to dates come from txtToDt and
                                            // are parsed with strCommonDateFormat. A missing value
                                            // becomes DateTime.MinValue, which turns the range
                                            // test off, and ParseExact throws into the catch on a
                                            // mismatch. FileStartDate and FileToDate are form
                                            // fields, so they keep the last values parsed here.
                                            if (!String.IsNullOrEmpty(txtToDt.strFileFromDate))
                                                FileStartDate = DateTime.ParseExact(txtToDt.strFileFromDate, strCommonDateFormat, CultureInfo.InvariantCulture);
                                            else
                                                FileStartDate = DateTime.MinValue;
                                            if (!String.IsNullOrEmpty(txtToDt.strFileToDate))
                                                FileToDate = DateTime.ParseExact(txtToDt.strFileToDate, strCommonDateFormat, CultureInfo.InvariantCulture);
                                            else
                                                FileToDate = DateTime.MinValue;

                                            // The range is inclusive: a date equal to either bound
                                            // passes, one day outside it fails. Both bounds must
                                            // be present for the test to run.
                                            if (FileStartDate > DateTime.MinValue && FileToDate > DateTime.MinValue)
                                            {
                                                if (salesDate.Date < FileStartDate.Date || salesDate.Date > FileToDate.Date)
                                                {
                                                    txtToDt.WriteToLogFile("validate" + strFileType + "File ", "Invalid Date 5, Not allowed date " + salesDate.ToString("dd/MMM/yyyy") + " Less than " + FileStartDate.ToString("dd/MMM/yyyy") + " or greater than " + FileToDate.ToString("dd/MMM/yyyy") + " in " + filename + "  at column=" + dtSales.Columns[COLUMNCOUNT].ColumnName + " : row= " + Convert.ToString(DATAROWCONT + 1));
                                                    MailErrorBody = MailErrorBody + distName + ": Invalid Date 5, Not allowed date " + salesDate.ToString("dd/MMM/yyyy") + " Less than " + FileStartDate.ToString("dd/MMM/yyyy") + " or greater than " + FileToDate.ToString("dd/MMM/yyyy") + " in " + filename + "  at column=" + dtSales.Columns[COLUMNCOUNT].ColumnName + " : row= " + Convert.ToString(DATAROWCONT + 1) + " <br/> ";
                                                    flag = false;
                                                    break;
                                                }
                                            }


                                        }
                                    }


                                    // DATE columns allow blanks; REQUIRED is checked separately.
                                    // The exact text "01/01/1900" is accepted without parsing;
                                    // "1/1/1900" goes through the length and format checks.
                                    for (int IntvariableToLoopCount = 0; IntvariableToLoopCount < strArrDATEVERIFY.Length - 1; IntvariableToLoopCount++)
                                    {
                                        if (strArrDATEVERIFY[IntvariableToLoopCount] == COLUMNCOUNT.ToString())
                                        {
                                            if (dtSales.Rows[DATAROWCONT][COLUMNCOUNT].ToString().Trim() != "")
                                            {
                                                DateTime salesDate;
                                                string strCellDate = dtSales.Rows[DATAROWCONT][COLUMNCOUNT].ToString();
                                                if (dtSales.Rows[DATAROWCONT][COLUMNCOUNT].ToString() != "01/01/1900")
                                                {
                                                    if (dtSales.Rows[DATAROWCONT][COLUMNCOUNT].ToString().Length == DISTDATEFORMAT.Length)
                                                    {
                                                        if (!DateTime.TryParseExact(dtSales.Rows[DATAROWCONT][COLUMNCOUNT].ToString(), DISTDATEFORMAT, System.Globalization.CultureInfo.InvariantCulture, DateTimeStyles.None, out salesDate))
                                                        {
                                                            txtToDt.WriteToLogFile("validate" + strFileType + "File ", "Invalid Date 5 in " + filename + "  at column=" + dtSales.Columns[COLUMNCOUNT].ColumnName + " : row= " + Convert.ToString(DATAROWCONT + 1));
                                                            MailErrorBody = MailErrorBody + distName + ": Invalid Date 5 in " + filename + "  at column=" + dtSales.Columns[COLUMNCOUNT].ColumnName + " : row= " + Convert.ToString(DATAROWCONT + 1) + " <br/> ";
                                                            flag = false;
                                                            break;
                                                        }
                                                        // Applies the same 1900 floor as for DATEPERIOD
                                                        // columns, but there is no minimum-valid-date or
                                                        // file-range test for DATE columns.
                                                        DateTime dtTest = new DateTime(1900, 01, 01);
                                                        if (salesDate.Date < dtTest)
                                                        {
                                                            txtToDt.WriteToLogFile("validate" + strFileType + "File ", "Invalid Date 5, " + strCellDate + " less than 01/Jan/1900 in " + filename + "  at column=" + dtSales.Columns[COLUMNCOUNT].ColumnName + " : row= " + Convert.ToString(DATAROWCONT + 1));
                                                            MailErrorBody = MailErrorBody + distName + ": Invalid Date 5," + strCellDate + " less than 01/Jan/1900 in " + filename + "  at column=" + dtSales.Columns[COLUMNCOUNT].ColumnName + " : row= " + Convert.ToString(DATAROWCONT + 1) + " <br/> ";
                                                            flag = false;
                                                            break;
                                                        }
                                                    }
                                                    else
                                                    {
                                                        txtToDt.WriteToLogFile("validate" + strFileType + "File ", "Invalid Date 6, not in expected format " + DISTDATEFORMAT + " in " + filename + "  at column=" + dtSales.Columns[COLUMNCOUNT].ColumnName + " : row= " + Convert.ToString(DATAROWCONT + 1));
                                                        MailErrorBody = MailErrorBody + distName + ": Invalid Date 6, not in expected format " + DISTDATEFORMAT + " in " + filename + "  at column=" + dtSales.Columns[COLUMNCOUNT].ColumnName + " : row= " + Convert.ToString(DATAROWCONT + 1) + " <br/> ";
                                                        flag = false;
                                                        break;
                                                    }
                                                }
                                            }
                                        }
                                    }
                                }

                                // Ends this column's row scan after any failure. The column loop
                                // goes on, so each later column still checks its first row, and
                                // may log more errors, before reaching this break again.
                                if (flag == false)
                                {
                                    break;
                                }
                            }

                        }

                        // dtSALES is replaced only on success, so after a failure it keeps
                        // whatever it held before.
                        if (flag)
                        {
                            dtSALES = dtSales;
                        }
                    }
                    else
                    {
                        // Fails on a column-count mismatch without checking any cells.
                        txtToDt.WriteToLogFile("validate" + strFileType + "File ", "Invalid no. of Columns in " + filename + " ");
                        MailErrorBody = MailErrorBody + distName + ": Invalid no. of Columns in " + filename + " <br/> ";
                        flag = false;
                    }
                }
                else
                {
                    // With a null table and code page 1252, the marker decides:
                    // "INVALID_DATERANGE" fails, and anything else passes with dtSALES cleared.
                    // Any other encoding is rejected as Unicode; this is logged but not mailed,
                    // and dtSALES is left unchanged.
                    if (getEncoding == "Windows-1252")
                    {
                        if (allTextInFile == "INVALID_DATERANGE")
                        {
                            flag = false;
                            dtSALES = null;
                        }
                        else
                        {
                            flag = true;
                            dtSALES = null;
                        }
                    }
                    else
                    {
                        txtToDt.WriteToLogFile("validate" + strFileType + "File ", "Invalid file " + filename + ", with Unicode characters and encoding = " + getEncoding);
                        flag = false;
                    }

                }

            }
            catch (Exception ex)
            {
                // Any exception ends validation with false. Sources include spec parsing, file
                // access, a missing named column and the Parse or Convert calls. Only the
                // exception message is logged; nothing is added to MailErrorBody.
                txtToDt.WriteToLogFile("validateINDNOTFileCSV Error " + strFileType + ": ", ex.Message);
                flag = false;
            }
            return flag;
        }

        /// <summary>
        /// Dispatches on the form's FILETYPE, case-insensitively. Only CSV is validated; for any
        /// other FILETYPE the method returns true without opening the file.
        /// </summary>
        public bool validateBILLFile(string folderpath, string sales, string filename, DataTable dtCommon, string strFileType)
        {
            bool flag = true;
            DataTable dt = new DataTable();

            if (FILETYPE.ToUpper() == "CSV")
            {
                flag = validateBILLFileCSV(folderpath, sales, filename, dtCommon, strFileType);
            }
            return flag;


        }
        /// <summary>
        /// Bill files get the same spec preparation and encoding test as transaction files, but no
        /// DATERANGE logic, no blank-row trimming and no column-count check. The cells are checked
        /// only for blanks. There is no try/catch here, so exceptions reach the caller.
        /// </summary>
        public bool validateBILLFileCSV(string folderpath, string sales, string filename, DataTable dtCommon, string strFileType)
        {
            bool flag = true;
            string getEncoding = "";
            int iWidth = 0;
            // Resets four of the shared index fields. VERIFYDECIMAL is not reset, so it keeps the
            // value set by the last transaction validation.
            VERIFYNUMERIC = "";
            DATEFORMATVERIFY = "";
            VERIFYINTEGER = "";
            DATEVERIFY = "";
            for (int i = 0; i < dtCommon.Rows.Count; i++)
            {
                iWidth += int.Parse(dtCommon.Rows[i]["WIDTH"].ToString());
                if (dtCommon.Rows[i]["DATATYPE"].ToString() == "NUMERIC") VERIFYNUMERIC = VERIFYNUMERIC + Convert.ToString(i) + ",";
                if (dtCommon.Rows[i]["DATATYPE"].ToString() == "DATE") DATEVERIFY = DATEVERIFY + Convert.ToString(i) + ",";
                if (dtCommon.Rows[i]["DATATYPE"].ToString() == "DATEPERIOD") DATEFORMATVERIFY = DATEFORMATVERIFY + Convert.ToString(i) + ",";
                if (dtCommon.Rows[i]["DATATYPE"].ToString() == "INTEGER") VERIFYINTEGER = VERIFYINTEGER + Convert.ToString(i) + ",";
            }
            strArrVERIFYINTEGER = VERIFYINTEGER.Split(',');
            strArrVERIFYNUMERIC = VERIFYNUMERIC.Split(',');
            strArrDATEFORMATVERIFY = DATEFORMATVERIFY.Split(',');
            strArrDATEVERIFY = DATEVERIFY.Split(',');
            DataTable dtBill = new DataTable();

            if (flag)
            {
                txtToDt.iniFileCreationBILLCSV(folderpath, filename, FIELDSEPARATOR);

                string allTextInFile = "";
                // The file is read in full only to learn its encoding; the text is discarded right
                // after.
                using (r = new StreamReader(folderpath + "/" + filename, Encoding.GetEncoding(1252)))
                {
                    allTextInFile = r.ReadToEnd();
                    _Detected = r.CurrentEncoding;
                    getEncoding = _Detected.WebName;
                }
                r.Close();
                r.Dispose();

                allTextInFile = "";

                // A file whose byte-order mark changed the detected encoding is not parsed at all
                // and goes to the null-table branch.
                if (getEncoding == "Windows-1252")
                {
                    dtBill = txtToDt.ReadCSVToTable(folderpath, filename, strFileType, DISTDATEFORMAT);
                }
                else
                {
                    dtBill = null;
                }

            }

            if (dtBill != null)
            {
                // A table with fewer columns than spec rows makes the cell access below throw, and
                // that exception reaches the caller.
                for (int COLUMNCOUNT = 0; COLUMNCOUNT < dtCommon.Rows.Count; COLUMNCOUNT++)
                {
                    for (int DATAROWCONT = 0; DATAROWCONT < dtBill.Rows.Count; DATAROWCONT++)
                    {
                        bool flagBlankMandatory = true;
                        string required = dtCommon.Rows[COLUMNCOUNT]["REQUIRED"].ToString();
                        string strCellValue = dtBill.Rows[DATAROWCONT][COLUMNCOUNT].ToString().Trim();

                        // Unlike the transaction validator, an empty VOUCHERNUMBER with a blank or
                        // test_string cell fails whatever REQUIRED says. It is logged but not
                        // mailed, and a table with no VOUCHERNUMBER column throws here.
                        if (dtBill.Rows[DATAROWCONT]["VOUCHERNUMBER"].ToString() == "" && (strCellValue == "" || strCellValue == test_string))
                        {
                            flagBlankMandatory = false;
                            flag = false;
                            txtToDt.WriteToLogFile("validate" + strFileType + "File ", "Voucher Number is blank at row= " + Convert.ToString(DATAROWCONT + 1));
                            break;
                        }
                        if (flagBlankMandatory)
                        {
                            // A required blank needs REQUIRED to be exactly "YES"; this failure is
                            // both logged and mailed.
                            if (dtBill.Rows[DATAROWCONT][COLUMNCOUNT].ToString().Trim() == "" && dtCommon.Rows[COLUMNCOUNT]["REQUIRED"].ToString() == "YES")
                            {
                                txtToDt.WriteToLogFile("validate" + strFileType + "File ", "Required data blank in " + filename + " is at column=" + dtBill.Columns[COLUMNCOUNT].ColumnName + " : row= " + Convert.ToString(DATAROWCONT + 1));
                                MailErrorBody = MailErrorBody + distName + ": Required data blank in " + filename + " is at column=" + dtBill.Columns[COLUMNCOUNT].ColumnName + " : row= " + Convert.ToString(DATAROWCONT + 1) + " <br/> ";
                                flag = false;
                                break;
                            }

                        }
                        // As in the transaction validator, this ends only the current column's row
                        // scan; each later column still checks its first row.
                        if (flag == false)
                        {
                            break;
                        }
                    }

                }

                // dtBILL is replaced only on success; after a failure it keeps its earlier value.
                if (flag)
                {
                    dtBILL = dtBill;
                }
            }
            else
            {
                // Both null-table cases fail. With code page 1252 the null came from
                // ReadCSVToTable; otherwise the file was refused for its encoding. Neither case
                // adds a MailErrorBody line.
                if (getEncoding == "Windows-1252")
                {
                    txtToDt.WriteToLogFile("validate" + strFileType + "File ", "Invalid file " + filename + " ");
                    flag = false;
                }
                else
                {
                    txtToDt.WriteToLogFile("validate" + strFileType + "File ", "Invalid file " + filename + ", with Unicode characters and encoding = " + getEncoding);
                    flag = false;
                }
            }

            return flag;
        }

    }
}
