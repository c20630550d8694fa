/*
 * Splits a distributor's input file into output files under VERIFIEDFOLDERPATH and gives each
 * output a name ending in the MD5 hash of what was written to it. For CSV input, the selection
 * code picks an ini-file creator on txtToDt. The file is read once to sniff its encoding and then
 * loaded into a DataTable by the matching reader. Transaction selections are written as one file
 * per day across the data's date range, which can be widened by the header dates; other selections
 * go to a single file dated today. splitFileMonthwise writes fixed-width files per month of a
 * financial year. Zip bundles matching files, and form fields such as streamWriter, MailErrorBody
 * and the header dates are shared across these steps.
 */
using MonitoringProcess;
using System;
using System.Collections.Generic;
using System.Data;
using System.Globalization;
using System.IO;
using System.Security.Cryptography;
using System.Text;
using System.Windows.Forms;
using System.Linq;
using System.Net.NetworkInformation;
using System.Net.Security;
using System.Security.Cryptography.X509Certificates;

namespace FileInspection
{
    public partial class MainForm : Form
    {
        /// <summary>
        /// Does anything only when FILETYPE is CSV; for any other type only the finally call runs.
        /// dtCommon supplies just a count: each output line takes the first dtCommon.Rows.Count
        /// columns of a data row, by position. DIST_ID must parse as an int, and
        /// int.Parse(DIST_ID).ToString() drops leading zeros, so 007 appears as 7 in every output
        /// name.
        /// </summary>
        private void splitFileDaywiseNewNaming(string FOLDERPATH, string filename, string DIST_ID, DataTable dtCommon, string selection)
        {
            try
            {
                // ToUpper makes the match ignore case, so csv and Csv pass too.
                if (FILETYPE.ToUpper() == "CSV")
                {
                    FileStream fs;
                    // row builds one output line, and content collects every line of the current
                    // output file without line breaks. Both are emptied after each line and each
                    // file, so the hash covers one file only.
                    string row = "";
                    string fileMD5Hashname = "";
                    string content = "";
                    txtToDt.WriteToLogFile("splitFileDaywiseNewNaming ", " called ");

                    // The ini-file creator is chosen by selection alone. IN and OT share one
                    // creator, and an unknown code calls none but still goes on to read and split
                    // the file.
                    if (selection == "AD") txtToDt.iniFileCreationADCSV(FOLDERPATH, filename, FIELDSEPARATOR);
                    if (selection == "PR") txtToDt.iniFileCreationPRCSV(FOLDERPATH, filename, FIELDSEPARATOR);
                    if (selection == "IN" || selection == "OT") txtToDt.iniFileCreationINCSV(FOLDERPATH, filename, FIELDSEPARATOR);
                    if (selection == "DN") txtToDt.iniFileCreationDNCSV(FOLDERPATH, filename, FIELDSEPARATOR);
                    if (selection == "OS") txtToDt.iniFileCreationOSCSV(FOLDERPATH, filename, FIELDSEPARATOR);
                    if (selection == "CL")
                    {
                        // ClosingStockFileFormat picks between two creators for CL, and the
                        // comparison ignores case. Any value other than FORMAT2 takes the default
                        // creator.
                        if (ClosingStockFileFormat.ToUpper().Equals("FORMAT2"))
                            txtToDt.iniFileCreationCLCSVFormat2(FOLDERPATH, filename, FIELDSEPARATOR);
                        else
                            txtToDt.iniFileCreationCLCSV(FOLDERPATH, filename, FIELDSEPARATOR);
                    }
                    if (selection == "RT") txtToDt.iniFileCreationRTCSV(FOLDERPATH, filename, FIELDSEPARATOR);
                    if (selection == "CP") txtToDt.iniFileCreationCOMDNCSV(FOLDERPATH, filename, FIELDSEPARATOR);

                    DataTable dtble;

                    string strFileEncoding = "";
                    // The whole file is read once only to learn its encoding. StreamReader reports
                    // the encoding from a byte-order mark only after reading; without one it keeps
                    // code page 1252. The reader chosen below depends on this.
                    using (r = new StreamReader(FOLDERPATH + "/" + filename, Encoding.GetEncoding(1252)))
                    {
                        // ReadToEnd is needed because CurrentEncoding only reflects a byte-order
                        // mark after the reader has consumed data.
                        r.ReadToEnd();
                        // r and _Detected are form fields rather than locals, so the detected
                        // encoding stays on the form after this method returns.
                        _Detected = r.CurrentEncoding;
                        strFileEncoding = _Detected.WebName;
                    }
                    r.Close();
                    r.Dispose();

                    // Windows-1252 means no byte-order mark was found. Every other result,
                    // including a BOM-marked UTF-8 or UTF-16 file, goes to the Unicode reader.
                    if (strFileEncoding == "Windows-1252")
                    {
                        dtble = txtToDt.ReadCSVToTable(FOLDERPATH, filename, selection, DISTDATEFORMAT);
                    }
                    else
                    {
                        
                        dtble = txtToDt.ReadCSVToTableUNICODE(FOLDERPATH, filename, selection, DISTDATEFORMAT);
                    }




                    // Selections IN, DN, OT, RT and CP are split by voucher date. Every other
                    // selection is written to one file in the else branch further down.
                    if (selection == "IN" || selection == "DN" || selection == "OT" || selection == "RT" || selection == "CP")
                    {
                        // Everything from the first dot on is dropped, so a.b.csv becomes a. A
                        // name without a dot makes IndexOf return -1 and Substring throw, and the
                        // catch only logs that.
                        filename = filename.Substring(0, filename.IndexOf('.'));
                        if (!Directory.Exists(VERIFIEDFOLDERPATH))
                        {
                            Directory.CreateDirectory(@VERIFIEDFOLDERPATH);
                        }

                        // An empty table goes to the blank-file branch below, and no day files are
                        // written for it.
                        if (dtble.Rows.Count > 0)
                        {
                            // This is a typed helper column so that MIN and MAX below compare
                            // real dates. voucherdate is text and is rewritten below. A
                            // voucherdate that does not fit DISTDATEFORMAT throws here, and the
                            // catch ends the whole split for this file.
                            dtble.Columns.Add("DateStr", typeof(DateTime));

                            foreach (DataRow dr in dtble.Rows)
                            {
                                DateTime dVoucherDate = DateTime.ParseExact(dr["voucherdate"].ToString(), DISTDATEFORMAT, CultureInfo.InvariantCulture);
                                dr["DateStr"] = dVoucherDate;
                                // Each single quote in vendorcode is replaced by two backticks
                                // before output, so A'B is written as A``B.
                                if (dr["vendorcode"].ToString().Contains("'"))
                                {
                                    dr["vendorcode"] = dr["vendorcode"].ToString().Replace("'", "``");
                                }

                                // Voucherdate is rewritten into strCommonDateFormat because the
                                // per-day Select below matches it as text against day formatted
                                // the same way. Values that fail to parse are left as they are and
                                // so match no day.
                                DateTime dTransDate;
                                // The column is named Voucherdate here and voucherdate elsewhere.
                                // DataRow lookup by name ignores case when only one column
                                // matches, so both refer to the same column. This parse uses
                                // strDistDateFormat, while the parse just above used
                                // DISTDATEFORMAT.
                                if (DateTime.TryParseExact(dr["Voucherdate"].ToString(), strDistDateFormat,
                                    System.Globalization.CultureInfo.InvariantCulture, DateTimeStyles.None,
                                    out dTransDate))
                                    dr["Voucherdate"] = dTransDate.ToString(strCommonDateFormat, CultureInfo.InvariantCulture);

                                // chalandate is only reformatted for output. It takes no part in
                                // choosing days.
                                if (DateTime.TryParseExact(dr["chalandate"].ToString(), strDistDateFormat,
                                    System.Globalization.CultureInfo.InvariantCulture, DateTimeStyles.None,
                                    out dTransDate))
                                    dr["chalandate"] = dTransDate.ToString(strCommonDateFormat, CultureInfo.InvariantCulture);
                            }



                            // The minimum and maximum are formatted to strCommonDateFormat and
                            // parsed back below. This drops any part of the date that the
                            // format does not carry.
                            string MinDateRange = (Convert.ToDateTime(dtble.Compute("MIN(DateStr)", "").ToString())).ToString(strCommonDateFormat, CultureInfo.InvariantCulture);
                            // Compute returns an object whose ToString uses the current culture,
                            // and Convert.ToDateTime parses it back under that same culture.
                            string MaxDateRange = (Convert.ToDateTime(dtble.Compute("MAX(DateStr)", "").ToString())).ToString(strCommonDateFormat, CultureInfo.InvariantCulture);
                            // The helper column is dropped before writing, so it never reaches the
                            // output lines.
                            dtble.Columns.Remove("DateStr");



                            // Both bounds start as DateTime.MinValue and keep it if their range
                            // string is empty.
                            DateTime vMinDate = new DateTime();
                            DateTime vMaxDate = new DateTime();

                            if (MinDateRange != "")
                            {
                                vMinDate = DateTime.ParseExact(MinDateRange, strCommonDateFormat, CultureInfo.InvariantCulture);
                            }

                            if (MaxDateRange != "")
                            {
                                vMaxDate = DateTime.ParseExact(MaxDateRange, strCommonDateFormat, CultureInfo.InvariantCulture);
                                // When POSTDATECHECK is YES, a maximum date in the future is kept.
                                // The next branch caps it for any other value.
                                if (POSTDATECHECK.ToUpper().Equals("YES"))
                                {
                                    vMaxDate = DateTime.ParseExact(MaxDateRange, strCommonDateFormat, CultureInfo.InvariantCulture);
                                }
                                else
                                {
                                    // A maximum of today or later is capped at today. For example,
                                    // if today is 10-05 and the data runs to 12-05, days stop at
                                    // 10-05, and rows dated 11-05 and 12-05 are written to no day
                                    // file.
                                    if (vMaxDate >= DateTime.Today.Date)
                                    {
                                        // Formatting and parsing again gives today at midnight
                                        // with the same precision that strCommonDateFormat gives
                                        // the other bounds.
                                        vMaxDate = DateTime.ParseExact(DateTime.Today.Date.ToString(strCommonDateFormat, CultureInfo.InvariantCulture), strCommonDateFormat, CultureInfo.InvariantCulture);
                                    }
                                }
                            }
                            // An empty header date becomes DateTime.MinValue. The checks below
                            // treat that value as no header date. FileStartDate and FileToDate are
                            // form fields.
                            if (!string.IsNullOrEmpty(txtToDt.strFileFromDate))
                                FileStartDate = DateTime.ParseExact(txtToDt.strFileFromDate, strCommonDateFormat, CultureInfo.InvariantCulture);
                            else
                                FileStartDate = DateTime.MinValue;
                            if (!string.IsNullOrEmpty(txtToDt.strFileToDate))
                                FileToDate = DateTime.ParseExact(txtToDt.strFileToDate, strCommonDateFormat, CultureInfo.InvariantCulture);
                            else
                                FileToDate = DateTime.MinValue;

                            // Month-year keys carry no zero padding, for example 5-2024. They are
                            // only compared for equality.
                            string FileRangeMonthYear = FileStartDate.Month.ToString() + "-" + FileStartDate.Year.ToString();
                            string FileDataMonthYear = vMinDate.Month.ToString() + "-" + vMinDate.Year.ToString();
                            // When the header from-date falls in the same month and year as the
                            // earliest data date, the range is widened back to the header date.
                            // With a header from-date of 01-05-2024 and data starting 03-05-2024,
                            // vMinDate becomes 01-05-2024, and days 01 and 02 get files with no
                            // rows. A different month is only logged and added to MailErrorBody,
                            // and vMinDate stays as the data gave it.
                            if (FileStartDate > DateTime.MinValue)
                            {
                                if (FileRangeMonthYear == FileDataMonthYear)
                                {
                                    if (FileStartDate < vMinDate)
                                        vMinDate = FileStartDate;
                                }
                                else
                                {
                                    txtToDt.WriteToAppLogFile("splitFileDaywiseNewNaming", "In If case FileStartDate : " + FileStartDate + " > DateTime.MinValue : " + DateTime.MinValue);
                                    txtToDt.WriteToLogFile("splitFileDaywiseNewNaming ", "FileRangeMonthYear = '" + FileRangeMonthYear + "' and FileDataMonthYear= '" + FileDataMonthYear + "' of MinDate mismatched in " + filename);
                                    MailErrorBody += distName + " : " + DIST_ERPCODE + " FileRangeMonthYear = '" + FileRangeMonthYear + "' and FileDataMonthYear= '" + FileDataMonthYear + "' of MinDate mismatched <br/> ";
                                }
                            }
                            string FileRangeToMonthYear = FileToDate.Month.ToString() + "-" + FileToDate.Year.ToString();
                            string FileDataToMonthYear = vMaxDate.Month.ToString() + "-" + vMaxDate.Year.ToString();
                            // Works like the from-date check, but widens vMaxDate forward. It runs
                            // after the today cap, so a header to-date later than today can still
                            // push vMaxDate past today.
                            if (FileToDate > DateTime.MinValue)
                            {
                                if (FileRangeToMonthYear == FileDataToMonthYear)
                                {
                                    if (FileToDate > vMaxDate)
                                        vMaxDate = FileToDate;
                                }
                                else
                                {
                                    txtToDt.WriteToAppLogFile("splitFileDaywiseNewNaming", "In If case FileToDate : " + FileToDate + " > DateTime.MinValue : " + DateTime.MinValue);
                                    txtToDt.WriteToLogFile("splitFileDaywiseNewNaming ", "FileRangeToMonthYear = '" + FileRangeToMonthYear + "' and FileDataToMonthYear= '" + FileDataToMonthYear + "' of MinDate mismatched in " + filename);
                                    MailErrorBody += distName + " : " + DIST_ERPCODE + " FileRangeToMonthYear = '" + FileRangeToMonthYear + "' and FileDataToMonthYear= '" + FileDataToMonthYear + "' of MinDate mismatched <br/> ";
                                }
                            }
                            // A file is created for each day that EachDay returns, even when no
                            // row matches that day.
                            foreach (DateTime day in EachDay(vMinDate, vMaxDate))
                            {
                                DirectoryInfo TargetFolder = new DirectoryInfo(VERIFIEDFOLDERPATH);
                                // The wildcard matches a previous hashed output for the same
                                // selection, distributor and day, such as
                                // IN_7_20240503_<hash>.<FILEEXTENSION>.
                                string strPattern = selection + "_" + int.Parse(DIST_ID).ToString() + "_" + day.Date.ToString("yyyyMMdd") + "_*." + FILEEXTENSION;
                                FileInfo[] MatchFiles = TargetFolder.GetFiles(strPattern);
                                // Only the first match is deleted. The new file is first created
                                // under the name without a hash and renamed once its hash is
                                // known.
                                if (MatchFiles.Length == 0)
                                {
                                    fs = File.Create(VERIFIEDFOLDERPATH + "\\" + selection + "_" + int.Parse(DIST_ID).ToString() + "_" + day.Date.ToString("yyyyMMdd") + "." + FILEEXTENSION);
                                }
                                else
                                {
                                    File.Delete(VERIFIEDFOLDERPATH + "\\" + MatchFiles[0].Name);
                                    fs = File.Create(VERIFIEDFOLDERPATH + "\\" + selection + "_" + int.Parse(DIST_ID).ToString() + "_" + day.Date.ToString("yyyyMMdd") + "." + FILEEXTENSION);
                                }

                                // streamWriter is a form field so the catch can close it. A
                                // StreamWriter built without an encoding writes UTF-8 without a
                                // byte-order mark, whatever the input encoding was.
                                streamWriter = new StreamWriter(fs);

                                // Rows are matched on voucherdate text, which is why voucherdate
                                // was rewritten into strCommonDateFormat earlier. The sort string
                                // orders each day's rows by voucher number first.
                                DataRow[] resultRows = dtble.Select(" voucherdate = '" + day.Date.ToString(strCommonDateFormat, CultureInfo.InvariantCulture) + "'", "vouchernumber ASC,voucherdate ASC,vendorcode ASC,productcode ASC,salequantity ASC");


                                foreach (DataRow dataRow in resultRows)
                                {
                                    // Each field is wrapped in COLUMNSEPARATOR on both sides and
                                    // followed by FIELDSEPARATOR. The Substring then cuts one
                                    // character, which removes the trailing separator only if
                                    // FIELDSEPARATOR is one character long. With a double quote as
                                    // COLUMNSEPARATOR and a comma as FIELDSEPARATOR, values A and
                                    // B give "A","B".
                                    for (int i = 0; i < (dtCommon.Rows.Count); i++)
                                    {
                                        row = row + COLUMNSEPARATOR + dataRow[i].ToString() + COLUMNSEPARATOR + FIELDSEPARATOR;
                                    }
                                    row = row.Substring(0, row.Length - 1);
                                    streamWriter.WriteLine(row);
                                    content += row;
                                    row = "";
                                }
                                streamWriter.Close();
                                fs.Close();
                                // The hash is taken over the lines joined without line breaks, not
                                // over the bytes on disk.
                                fileMD5Hashname = getMd5Hash(content);

                                File.Move(VERIFIEDFOLDERPATH + "\\" + selection + "_" + int.Parse(DIST_ID).ToString() + "_" + day.Date.ToString("yyyyMMdd") + "." + FILEEXTENSION, VERIFIEDFOLDERPATH + "\\" + selection + "_" + int.Parse(DIST_ID).ToString() + "_" + day.Date.ToString("yyyyMMdd") + "_" + fileMD5Hashname + "." + FILEEXTENSION);

                                content = "";
                            }
                        }

                        else
                        {
                            // Blank-file handling is skipped for the distributor code equal to
                            // strCMP_PRIMARYFILE.
                            if (DIST_ERPCODE != strCMP_PRIMARYFILE)
                            {
                                string stFromDate = txtToDt.GetBlankFileFromDate();
                                string stToDate = txtToDt.GetBlankFileToDate();
                                // A blank file is reported only when txtToDt supplies both a
                                // from-date and a to-date.
                                if (stFromDate != "" && stToDate != "")
                                {
                                    txtToDt.WriteToLogFile("splitFileDaywiseNewNaming ", "Blank File with DATERANGE '" + stFromDate + "' To '" + stToDate + "' in " + filename + ".txt ");
                                    MailErrorBody += " " + distName + ": " + DIST_ERPCODE + " Blank File with DATERANGE '" + stFromDate + "' To '" + stToDate + "' in " + filename + ".txt <br/> ";
                                    // The source is looked up as filename plus .txt in FOLDERPATH,
                                    // whatever extension the input had.
                                    if (File.Exists(FOLDERPATH + "\\" + filename + ".txt"))
                                    {
                                        // A non-empty strDiffCutOffDate sends the copy to
                                        // MovedBlankFiles; otherwise it goes to
                                        // PeriodRejectedDiffPath. The copy overwrites any file
                                        // already at the target, then the source is deleted and
                                        // its path removed from the shared list field.
                                        if (strDiffCutOffDate != "")
                                        {
                                            File.Copy(FOLDERPATH + "\\" + filename + ".txt", MovedBlankFiles + "\\" + filename + ".txt", true);
                                        }
                                        else
                                        {
                                            File.Copy(FOLDERPATH + "\\" + filename + ".txt", PeriodRejectedDiffPath + "\\" + filename + ".txt", true);
                                        }
                                        File.Delete(FOLDERPATH + "\\" + filename + ".txt");
                                        list.Remove(FOLDERPATH + "\\" + filename + ".txt");
                                    }
                                }
                            }
                        }
                    }
                    else
                    {
                        // Non-daily selections write all rows into one file named with today's
                        // date, not a date taken from the data.
                        filename = filename.Substring(0, filename.IndexOf('.'));
                        if (!Directory.Exists(VERIFIEDFOLDERPATH))
                        {
                            Directory.CreateDirectory(@VERIFIEDFOLDERPATH);
                        }
                        if (dtble.Rows.Count > 0)
                        {
                            DirectoryInfo TargetFolder = new DirectoryInfo(VERIFIEDFOLDERPATH);
                            // This pattern has no date part, so the first earlier file for this
                            // selection and distributor is deleted whatever day it carries.
                            string strPattern = selection + "_" + int.Parse(DIST_ID).ToString() + "_*." + FILEEXTENSION;
                            FileInfo[] MatchFiles = TargetFolder.GetFiles(strPattern);
                            if (MatchFiles.Length == 0)
                            {
                                fs = File.Create(VERIFIEDFOLDERPATH + "\\" + selection + "_" + int.Parse(DIST_ID).ToString() + "_" + System.DateTime.Today.Date.ToString("yyyyMMdd") + "." + FILEEXTENSION);
                            }
                            else
                            {
                                File.Delete(VERIFIEDFOLDERPATH + "\\" + MatchFiles[0].Name);
                                fs = File.Create(VERIFIEDFOLDERPATH + "\\" + selection + "_" + int.Parse(DIST_ID).ToString() + "_" + System.DateTime.Today.Date.ToString("yyyyMMdd") +  "." + FILEEXTENSION);
                            }

                            streamWriter = new StreamWriter(fs);

                            // Rows are written in load order, without the sort used in the daily
                            // branch.
                            foreach (DataRow dataRow in dtble.Rows)
                            {

                                for (int i = 0; i < (dtCommon.Rows.Count); i++)
                                {
                                    row = row + COLUMNSEPARATOR + dataRow[i].ToString() + COLUMNSEPARATOR + FIELDSEPARATOR;
                                }
                                row = row.Substring(0, row.Length - 1);
                                streamWriter.WriteLine(row);
                                content += row;
                                row = "";
                            }
                            streamWriter.Close();
                            fs.Close();
                            fileMD5Hashname = getMd5Hash(content);

                            File.Move(VERIFIEDFOLDERPATH + "\\" + selection + "_" + int.Parse(DIST_ID).ToString() + "_" + System.DateTime.Today.Date.ToString("yyyyMMdd") + "." + FILEEXTENSION, VERIFIEDFOLDERPATH + "\\" + selection + "_" + int.Parse(DIST_ID).ToString() + "_" + System.DateTime.Today.Date.ToString("yyyyMMdd") + "_" + fileMD5Hashname + "." + FILEEXTENSION);
                            content = "";


                        }



                    }
                }
            }
            catch (Exception ex)
            {
                // Any failure is only logged. Files created before the failure stay on disk, and
                // the caller is not told. A day file left open by the failure is closed.
                txtToDt.WriteToLogFile("splitFileDaywiseNewNaming ", ex.Message);
                // streamWriter can be null only if no file was opened since the form started.
                // Otherwise it may be a writer that is already closed, and closing it again does
                // no harm.
                if (streamWriter != null)
                    streamWriter.Close();
            }
            finally
            {
                // OnApplicationExit has an empty body, so this call has no effect.
                OnApplicationExit(null, null);
            }
        }
        /// <summary>
        /// Returns the MD5 of input as 32 lowercase hex characters. The bytes come from
        /// Encoding.Default, so the same text can hash differently where the default encoding
        /// differs, for example between .NET Framework and .NET Core.
        /// </summary>
        private static string getMd5Hash(string input)
        {
            // Use input string to calculate MD5 hash
            MD5 md5 = System.Security.Cryptography.MD5.Create();
            byte[] inputBytes = System.Text.Encoding.Default.GetBytes(input);
            byte[] hash = md5.ComputeHash(inputBytes);
            // Convert the byte array to hexadecimal string
            StringBuilder sb = new StringBuilder();
            for (int i = 0; i < hash.Length; i++)
            {
                sb.Append(hash[i].ToString("x2"));
            }
            return sb.ToString();
        }
        /// <summary>
        /// Writes one fixed-width .txt file per month of the financial year that starts at
        /// FINYEARMONTH. There is no try/catch here, so a date that fails to parse or an I/O error
        /// goes to the caller.
        /// </summary>
        private void splitFileMonthwise(string FOLDERPATH, string filename, string DIST_ID, DataTable dtCommon, string selection)
        {
            FileStream fs;
            string row = "";
            string fileMD5Hashname = "";
            string content = "";
            txtToDt.WriteToLogFile("splitFileDaywise ", " called ");
            // returnTable loads the rows. voucherdate must match DISTDATEFORMAT for the parse
            // below.
            DataTable dtble = txtToDt.returnTable(FOLDERPATH, filename, DIST_ID, selection, DISTDATEFORMAT);
            // voucherdate is text in DISTDATEFORMAT. DateStr holds it as a date so the month
            // filter below compares dates, not text.
            dtble.Columns.Add("DateStr", typeof(DateTime));
            foreach (DataRow dateRow in dtble.Rows)
                dateRow["DateStr"] = DateTime.ParseExact(dateRow["voucherdate"].ToString(), DISTDATEFORMAT, CultureInfo.InvariantCulture);
            // DateTime.Parse uses the current culture. If FINYEARMONTH parses to 1 April 2024,
            // EndDate is 31 March 2025, and the loop runs twelve times, April 2024 through March
            // 2025.
            DateTime StartDate = DateTime.Parse(FINYEARMONTH);
            DateTime EndDate = StartDate.AddMonths(12).AddDays(-1);
            filename = filename.Substring(0, filename.IndexOf('.'));
            if (!Directory.Exists(VERIFIEDFOLDERPATH))
            {
                Directory.CreateDirectory(@VERIFIEDFOLDERPATH);
            }
            for (DateTime day = StartDate; day < EndDate; day = day.AddMonths(1))
            {
                // MonthEnd is the last day of the month that starts at day. For 01-02-2024 it is
                // 29-02-2024.
                DateTime MonthEnd = day.AddMonths(1).AddDays(-1);
                // An existing file for the month under the name without a hash is replaced. Files
                // already renamed with a hash do not match this name and stay in place.
                if (!File.Exists(VERIFIEDFOLDERPATH + "\\" + filename + "_" + MonthEnd.Date.ToString("dd-MM-yyyy") + ".txt"))
                    fs = File.Create(VERIFIEDFOLDERPATH + "\\" + filename + "_" + MonthEnd.Date.ToString("dd-MM-yyyy") + ".txt");
                else
                {
                    File.Delete(VERIFIEDFOLDERPATH + "\\" + filename + "_" + MonthEnd.Date.ToString("dd-MM-yyyy") + ".txt");
                    fs = File.Create(VERIFIEDFOLDERPATH + "\\" + filename + "_" + MonthEnd.Date.ToString("dd-MM-yyyy") + ".txt");
                }

                streamWriter = new StreamWriter(fs);
                // DataColumn expressions need dates between # signs in MM/dd/yyyy, hence the
                // invariant format. The upper bound is midnight of the last day, so a DateStr with
                // a time later that day falls outside the month.
                string filter = " DateStr >= #" + day.Date.ToString("MM/dd/yyyy", CultureInfo.InvariantCulture) + "# and  DateStr <= #" + MonthEnd.Date.ToString("MM/dd/yyyy", CultureInfo.InvariantCulture) + "#";
                // The sort is on voucherdate as text, which follows date order only when
                // DISTDATEFORMAT puts the year first.
                DataTable dt_copy = new DataView(dtble, filter, "voucherdate", DataViewRowState.CurrentRows).ToTable();
                DataRow[] result = dt_copy.Select();
                foreach (DataRow dataRow in result)
                {
                    for (int i = 0; i < dtCommon.Rows.Count; i++)
                    {
                        // PadRight pads each value to the WIDTH of the matching dtCommon row. A
                        // longer value is not cut, and that shifts the later columns.
                        row += dataRow[i].ToString().PadRight(int.Parse(dtCommon.Rows[i]["WIDTH"].ToString()));
                    }
                    streamWriter.WriteLine(row);
                    content += row;
                    row = "";
                }

                streamWriter.Close();
                fs.Close();
                fileMD5Hashname = getMd5Hash(content);
                // The month file is renamed to include the hash of its lines joined without line
                // breaks. For example, filename_31-05-2024.txt becomes
                // filename_31-05-2024_<hash>.txt.
                File.Move(VERIFIEDFOLDERPATH + "\\" + filename + "_" + MonthEnd.Date.ToString("dd-MM-yyyy") + ".txt", VERIFIEDFOLDERPATH + "\\" + filename + "_" + MonthEnd.Date.ToString("dd-MM-yyyy") + "_" + fileMD5Hashname + ".txt");
                content = "";
                row = "";
                StreamReader rd = File.OpenText(VERIFIEDFOLDERPATH + "\\" + filename + "_" + MonthEnd.Date.ToString("dd-MM-yyyy") + "_" + fileMD5Hashname + ".txt");
                while ((row = rd.ReadLine()) != null)
                {
                    content += row;
                }
                rd.Close();
                fileMD5Hashname = getMd5Hash(content);
                content = "";
            }
        }
        /// <summary>
        /// Adds every file in sourcePath named COMPANYALIAS_strPrefix_ followed by anything to one
        /// DotNetZip archive at zipPath\strPrefix.zip. The empty directory argument stores files
        /// without folders. No archive is made when nothing matches, and errors are only logged.
        /// </summary>
        public void Zip(string sourcePath, string zipPath, string strPrefix)
        {
            string baseName = strPrefix;
            try
            {
                DirectoryInfo sourceFolder = new DirectoryInfo(sourcePath);
                string strPattern = COMPANYALIAS + "_" + strPrefix + "_*.*";
                FileInfo[] MatchFiles = sourceFolder.GetFiles(strPattern);
                if (MatchFiles.Length != 0)
                {
                    using (Ionic.Zip.ZipFile Zip = new Ionic.Zip.ZipFile())
                    {
                        foreach (var fileInfo in MatchFiles)
                        {
                            Zip.AddFile(fileInfo.FullName, "");
                        }
                        Zip.Save(zipPath + "\\" + baseName + ".zip");
                    }
                }
                txtToDt.WriteToLogFile("Zip() ", "End");
            }
            catch (Exception ex)
            {
                txtToDt.WriteToLogFile("Zipping ", ex.Message);
            }
        }

        /// <summary>
        /// Subscribed to Application.ApplicationExit in InitializeComponent and also called from
        /// the finally block of splitFileDaywiseNewNaming.
        /// </summary>
        private void OnApplicationExit(object sender, EventArgs e)
        {
        }

        /// <summary>
        /// Moves the named columns to positions 0, 1, 2 and so on, in the given order, and the rest
        /// keep their relative order after them. With columns A, B, C and names C, A the result is
        /// C, A, B. An unknown name makes Columns return null and throw. The catch logs it, and the
        /// moves already made remain, on the same table that is returned.
        /// </summary>
        public DataTable SetColumnsOrder(DataTable dataTable, string[] columnNames)
        {

            Int32 columnIndex = 0;
            try
            {
                foreach (var columnName in columnNames)
                {

                    dataTable.Columns[columnName].SetOrdinal(columnIndex);
                    columnIndex++;
                }
            }
            catch (Exception ex)
            {
                txtToDt.WriteToLogFile("SetColumnsOrder ", ex.Message);
            }

            return dataTable;
        }

        /// <summary>
        /// Clean up any resources being used.
        /// </summary>
        /// <param name="disposing">true if managed resources should be disposed; otherwise, false.</param>
        protected override void Dispose(bool disposing)
        {
            // components is created only by designer-added parts, so it can be null.
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        #region Windows Form Designer generated code

        /// <summary>
        /// Hooks MainForm_Load and the application-exit handler. Because ApplicationExit is a
        /// static event, the subscription lasts until the application exits.
        /// </summary>
        private void InitializeComponent()
        {

            folderBrowserDialog1 = new System.Windows.Forms.FolderBrowserDialog();
            SuspendLayout();
            // 
            // MainForm
            // 
            AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            AutoScaleMode = AutoScaleMode.Font;
            ClientSize = new System.Drawing.Size(540, 234);
            Name = "MainForm";
            Load += MainForm_Load;
            ResumeLayout(false);
            Application.ApplicationExit += OnApplicationExit;

        }

        #endregion
    }

}
