/*
 * Records each inspected file in the FileWiseHashCode table by a hash of its content, then moves
 * the file out of FOLDERPATH. EntryInFileWiseHashCode reads the file and hashes it, then compares
 * the hash with today's latest stored hash for the same name and type. An invalid file gets a row
 * and goes to RejectedFilePath. A changed file gets a new row with date range, month sale totals
 * and size, and may be split by day. An unchanged file has its row refreshed or copied. All
 * database work runs over conn1 and ends with OnApplicationExit, and every move keeps the shared
 * list in step.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.IO;
using System.Text.RegularExpressions;
using System.Linq;
using System.Net.NetworkInformation;
using System.Text;
using Ionic.Zip;
using System.Windows.Forms;
using System.Data.SqlClient;
using System.Security.Cryptography;
using System.Globalization;
using System.Data.Sql;
using System.Data.Odbc;
using Label = System.Windows.Forms.Label;
using FileInspectionLibrary;
using System.Timers;
using CLImport;
using Microsoft.Win32;
using System.Security.Cryptography.X509Certificates;
using System.Runtime.InteropServices;

namespace FileInspection
{
    public partial class MainForm : Form
    {
        /// <summary>
        /// Doubles every single quote so the value can sit between single quotes in the SQL built
        /// below, e.g. a'b becomes a''b. Null comes back as null, which concatenates as an empty
        /// segment.
        /// </summary>
        private static string SqlText(string value)
        {
            return value == null ? null : value.Replace("'", "''");
        }

        /// <summary>
        /// Writes the hash row or rows for one file and then moves it. distId may carry an
        /// underscore suffix, selection is the file type code, dtData holds the parsed rows used
        /// for dates and sale totals, and flagValidFile chooses the rejection path.
        /// </summary>
        private void EntryInFileWiseHashCode(string distId, string filename, string selection, DataTable dtData, bool flagValidFile)
        {
            OdbcCommand dCmd;
            OdbcCommand cmd;
            // Stays empty unless distId has a suffix. While it is empty the file is moved out of
            // FOLDERPATH at the end. A suffix leaves the file in place.
            string strMachAddr = "";
            string strMonthFilter;

            // Takes the name part after the last underscore, up to its first dot. For
            // "SALE_ABC.txt" this gives "ABC.txt", then "ABC". A name with no underscore uses the
            // whole name. A part with no dot makes IndexOf return -1, and Substring then throws
            // outside any try.
            string fYear = filename.Substring(filename.LastIndexOf('_') + 1);
            fYear = fYear.Substring(0, fYear.IndexOf('.'));
            var containsDigit = Regex.IsMatch(fYear, @"\d");


            // Only a part with no digit goes on. Any digit skips all table work and file moves and
            // only logs "File not allowed".
            if (!containsDigit)
            {
                // A distId such as "123_ABCD" splits into distId "123" and strMachAddr "ABCD" at
                // the first underscore.
                if (distId.Contains("_"))
                {
                    strMachAddr = distId.Substring(distId.IndexOf("_") + 1);
                    distId = distId.Substring(0, distId.IndexOf("_"));
                }


                // When isNonFWHCImportStart is true, no table work is done and the file is only
                // moved, in the else branch below.
                if (isNonFWHCImportStart == false)
                {

                    try
                    {

                        // Only a Closed connection is opened here. Any other state is used as it
                        // is.
                        if (conn1.State == ConnectionState.Closed)
                            conn1.Open();

                        // Pads with leading zeros to 15 characters, so "123" becomes
                        // "000000000000123". Longer ids stay as they are. Every query and insert
                        // below uses the padded id.
                        distId = distId.PadLeft(15, '0');

                        string strDistFileData = "";
                        string sqlExc = "";
                        string strLastHashCode = "";
                        string strFileSize = "";
                        // These stay 0 unless the sale block below computes them, and are written
                        // as the file's last-month and current-month totals.
                        double CMFileSale = 0, LMFileSale = 0;
                        // Only its Length is used, to build the size text stored later. Like the
                        // reader below, it uses the ReceivePath copy, while every move acts on
                        // FOLDERPATH.
                        FileInfo fInfo = new FileInfo(Path.Combine(ReceivePath, filename));

                        // Decodes the whole file with code page 1252 into one string.
                        using (r = new StreamReader(Path.Combine(ReceivePath, filename), Encoding.GetEncoding(1252)))
                        {
                            strDistFileData = r.ReadToEnd();
                            _Detected = r.CurrentEncoding;
                        }
                        r.Close();
                        r.Dispose();

                        // Every lookup, insert and update below matches on this hash of the whole
                        // file text.
                        String strCurFileHash = getMd5Hash(strDistFileData);

                        // Finds the latest hash stored today for this name and type. Dates are
                        // compared as yyyy-mm-dd text through style 120, and the distributor is
                        // not part of the filter. ExecuteScalar returns the first column of the
                        // first row, so this is the newest row, or empty when none exists.
                        dCmd = new OdbcCommand("SELECT HASHCODE FROM FileWiseHashCode WHERE FileName = '" + SqlText(filename) + "' and FileType='" + SqlText(selection) + "' and CONVERT(varchar(10),lastimportdate,120) = CONVERT(varchar(10),getdate(),120) order by LastImportDate desc", conn1);
                        Object objScalar = dCmd.ExecuteScalar();
                        if (objScalar == null || objScalar == System.DBNull.Value)
                        {
                            strLastHashCode = "";
                        }
                        else
                        {
                            strLastHashCode = objScalar.ToString();
                        }

                        // An invalid file still gets a row. It has no dates or size, and its two
                        // flags after the dates are 'false','true', where valid rows get 'true' or
                        // 'false' followed by 'false'.
                        if (flagValidFile == false)
                        {
                            //Invalid file
                            if (!strNotificationMessage.Contains(distName))
                                strNotificationMessage = strNotificationMessage + distName + ":";


                            // Values are positional, so their order must follow the table's column
                            // order. IsPostDatedData is written as True or False, and the last
                            // three values come from txtToDt's date range members.
                            sqlExc = "insert into FileWiseHashCode values('" + SqlText(filename) + "','" + strCurFileHash + "','" + SqlText(distId) + "',getdate(),'" + SqlText(selection) + "',null,null,null,null,null,null,null,'false','true',null,null,'false','" + IsPostDatedData.ToString() + "',null,'" + txtToDt.strDateRangeFromDate + "','" + txtToDt.strDateRangeToDate + "','" + txtToDt.isDateRange.ToString() + "')";
                            OdbcCommand cmd1 = new OdbcCommand();
                            cmd1.Connection = conn1;
                            cmd1.CommandText = sqlExc;
                            cmd1.ExecuteNonQuery();

                            // With "YES" in any case, the rejected copy is named as the text
                            // before the first dot, then "_", then a yyyyMMddHHmmss stamp, then
                            // "." and FILEEXTENSION. A name such as "a.b.txt" therefore loses
                            // ".b".
                            if (POSTFIXTIMESTAMP.ToUpper() == "YES")
                            {
                                string stampFileName = filename.Substring(0, filename.IndexOf('.')) + "_" + DateTime.Now.ToString("yyyyMMddHHmmss") + "." + FILEEXTENSION;
                                System.IO.File.Copy(FOLDERPATH + "\\" + filename, RejectedFilePath + "\\" + stampFileName, true);
                            }
                            else
                                System.IO.File.Copy(FOLDERPATH + "\\" + filename, RejectedFilePath + "\\" + filename, true);

                            // The file is deleted only after the copy succeeds, and its path is
                            // then dropped from list so the two stay in step.
                            File.Delete(FOLDERPATH + "\\" + filename);
                            list.Remove(FOLDERPATH + "\\" + filename);
                            // The message gets the distributor name once, followed by ':', and
                            // then each rejected type followed by ',', e.g. "Name:SALE,PR,".
                            strNotificationMessage = strNotificationMessage + selection + ",";
                        }
                        else
                        {
                            cmd = new OdbcCommand();
                            // Content differs from today's latest hash. An empty strLastHashCode,
                            // meaning no row today, always takes this branch.
                            if (strLastHashCode != strCurFileHash)
                            {
                                // Reads the newest stored size for this name, distributor and type
                                // and keeps the part after its first dash. "12KB" gives " - 12KB",
                                // and "15KB - 12KB" also gives " - 12KB".
                                dCmd = new OdbcCommand("SELECT top 1 FileSize FROM FileWiseHashCode where filename='" + SqlText(filename) + "' and distributorid='" + SqlText(distId) + "' and FileType='" + SqlText(selection) + "' order by LastImportDate desc ", conn1);
                                objScalar = dCmd.ExecuteScalar();
                                if (objScalar == null || objScalar == System.DBNull.Value)
                                {
                                    strFileSize = "";
                                }
                                else
                                {
                                    strFileSize = objScalar.ToString();
                                    if (!strFileSize.Contains("-"))
                                    {
                                        strFileSize = " - " + strFileSize;
                                    }
                                    else
                                    {
                                        strFileSize = " - " + strFileSize.Substring(strFileSize.IndexOf('-') + 1).Trim();
                                    }
                                }
                                string strCMFileSale = "0";
                                string strLMFileSale = "0";


                                // These hold SQL literal text, not dates: "''", "NULL" or a quoted
                                // formatted date, pasted unquoted into the insert. A null dtData,
                                // or a type outside the list below, leaves "''".
                                String strMinDate = "''";
                                String strMaxDate = "''";

                                // An empty file, or a table with no rows, writes NULL for both
                                // dates.
                                if (strDistFileData != "")
                                {
                                    if (dtData != null)
                                    {
                                        if (dtData.Rows.Count > 0)
                                        {
                                            try
                                            {
                                                // StartsWith admits IN, OT and DN with any suffix,
                                                // while SALE, PURCHASE and ADJUSTMENT must match
                                                // exactly. These tables need voucherdate and
                                                // salequantity columns.
                                                if (selection.StartsWith("IN") || selection.StartsWith("OT") || selection == "SALE" || selection.StartsWith("DN") || selection == "PURCHASE" || selection == "ADJUSTMENT")
                                                {
                                                    // The three helper columns are added, filled, read
                                                    // by Compute and removed at the end of this block.
                                                    dtData.Columns.Add("DateStr", typeof(DateTime));
                                                    dtData.Columns.Add("DateStrMonth", typeof(string));
                                                    dtData.Columns.Add("SQty", typeof(decimal));
                                                    foreach (DataRow row in dtData.Rows)
                                                    {
                                                        // Each voucherdate must match DISTDATEFORMAT or
                                                        // strCommonDateFormat exactly. Otherwise ParseExact
                                                        // throws, the catch below logs it and the rest of
                                                        // this block is skipped.
                                                        DateTime dt = DateTime.ParseExact(row["voucherdate"].ToString(), new[] { DISTDATEFORMAT, strCommonDateFormat }, CultureInfo.InvariantCulture, DateTimeStyles.None);
                                                        row["DateStr"] = dt;
                                                        // The month key is MM/yyyy, so any March date gives
                                                        // "03/" and its four-digit year.
                                                        row["DateStrMonth"] = dt.ToString("MM/yyyy", CultureInfo.InvariantCulture);
                                                        row["SQty"] = decimal.Parse(row["salequantity"].ToString());
                                                    }

                                                    // MIN and MAX run over the DateTime column. Each
                                                    // result goes to text and back through
                                                    // Convert.ToDateTime in the current culture, then is
                                                    // formatted in strCommonDateFormat.
                                                    strMinDate = Convert.ToDateTime(dtData.Compute("MIN(DateStr)", "").ToString()).ToString(strCommonDateFormat, CultureInfo.InvariantCulture);
                                                    strMaxDate = Convert.ToDateTime(dtData.Compute("MAX(DateStr)", "").ToString()).ToString(strCommonDateFormat, CultureInfo.InvariantCulture);


                                                    DateTime dtMinDate = DateTime.ParseExact(strMinDate, strCommonDateFormat, CultureInfo.InvariantCulture);
                                                    DateTime dtMaxDate = DateTime.ParseExact(strMaxDate, strCommonDateFormat, CultureInfo.InvariantCulture);

                                                    // The parse and re-format keep the same text, which
                                                    // is then wrapped in single quotes for the insert.
                                                    strMinDate = "'" + dtMinDate.ToString(strCommonDateFormat, CultureInfo.InvariantCulture) + "'";
                                                    strMaxDate = "'" + dtMaxDate.ToString(strCommonDateFormat, CultureInfo.InvariantCulture) + "'";

                                                    DateTime dtCM = new DateTime(DateTime.Today.Year, DateTime.Today.Month, 1);
                                                    DateTime dtCMEnd = dtCM.AddMonths(1).AddDays(-1);

                                                    // The month number is padded to two digits so the
                                                    // filter equals the MM/yyyy key, e.g. month 3 gives
                                                    // "03/" plus the year.
                                                    strMonthFilter = "DateStrMonth = '" + DateTime.Today.Month.ToString().PadLeft(2, '0') + "/" + DateTime.Today.Year.ToString() + "' ";

                                                    // Compute returns DBNull when no row matches, and
                                                    // its text is empty, which is why an empty result
                                                    // means 0.
                                                    strCMFileSale = (dtData.Compute("sum(SQty)", strMonthFilter)).ToString();

                                                    if (strCMFileSale != "")
                                                        CMFileSale = double.Parse(strCMFileSale);
                                                    else
                                                        CMFileSale = 0;
                                                    // AddMonths(-1) crosses the year boundary, so in
                                                    // January the filter is December of the year before.
                                                    DateTime month = DateTime.Today.AddMonths(-1);
                                                    strMonthFilter = "DateStrMonth = '" + month.ToString("MM/yyyy", CultureInfo.InvariantCulture) + "'  ";
                                                    strLMFileSale = (dtData.Compute("sum(SQty)", strMonthFilter)).ToString();

                                                    if (strLMFileSale != "")
                                                        LMFileSale = double.Parse(strLMFileSale);
                                                    else
                                                        LMFileSale = 0;

                                                    dtData.Columns.Remove("DateStr");
                                                    dtData.Columns.Remove("DateStrMonth");
                                                    dtData.Columns.Remove("SQty");
                                                }
                                            }
                                            catch (Exception e)
                                            {
                                                // Failures are only logged. Values set before the
                                                // failure are kept, and the insert below still runs.
                                                txtToDt.WriteToLogFile("Exception ", e.Message);
                                            }
                                        }
                                        else
                                        {
                                            strMinDate = "NULL";
                                            strMaxDate = "NULL";
                                        }
                                    }
                                }
                                else
                                {
                                    strMinDate = "NULL";
                                    strMaxDate = "NULL";
                                }

                                string sqlExc1 = "";

                                // With approval required the new row's first flag is 'false',
                                // otherwise 'true'. Both branches then clear Approved on earlier
                                // rows that have the previous hash and no WinAppImportTime. An
                                // empty strLastHashCode matches only rows whose hash is empty.
                                if (IsApprovalRequired)
                                {
                                    sqlExc1 = "insert into FileWiseHashCode values('" + SqlText(filename) + "','" + strCurFileHash + "','" + SqlText(distId) + "',getdate(),'" + SqlText(selection) + "',null,null,null,null,null," + strMinDate + "," + strMaxDate + ",'false','false',null,null,'false','" + IsPostDatedData.ToString() + "',null,'" + txtToDt.strDateRangeFromDate + "','" + txtToDt.strDateRangeToDate + "','" + txtToDt.isDateRange.ToString() + "')";

                                    cmd.Connection = conn1;
                                    cmd.CommandText = sqlExc1;
                                    cmd.ExecuteNonQuery();

                                    sqlExc1 = "update FileWiseHashCode set  Approved='false' where  distributorid='" + SqlText(distId) + "' and FileType='" + SqlText(selection) + "'  and filename='" + SqlText(filename) + "' and Hashcode = '" + SqlText(strLastHashCode) + "' and WinAppImportTime is null";

                                    cmd.Connection = conn1;
                                    cmd.CommandText = sqlExc1;
                                    cmd.ExecuteNonQuery();
                                }
                                else
                                {
                                    sqlExc1 = "insert into FileWiseHashCode values('" + SqlText(filename) + "','" + strCurFileHash + "','" + SqlText(distId) + "',getdate(),'" + SqlText(selection) + "',null,null,null,null,null," + strMinDate + "," + strMaxDate + ",'true','false',null,null,'false','" + IsPostDatedData.ToString() + "',null,'" + txtToDt.strDateRangeFromDate + "','" + txtToDt.strDateRangeToDate + "','" + txtToDt.isDateRange.ToString() + "')";

                                    cmd.Connection = conn1;
                                    cmd.CommandText = sqlExc1;
                                    cmd.ExecuteNonQuery();

                                    sqlExc1 = "update FileWiseHashCode set  Approved='false' where  distributorid='" + SqlText(distId) + "' and FileType='" + SqlText(selection) + "'  and filename='" + SqlText(filename) + "' and Hashcode = '" + SqlText(strLastHashCode) + "' and WinAppImportTime is null";

                                    cmd.Connection = conn1;
                                    cmd.CommandText = sqlExc1;
                                    cmd.ExecuteNonQuery();
                                }

                                // The procedure gets distributor, type, hash and name.
                                // CommandTimeout 0 removes the time limit, and cmd keeps that
                                // setting for every later statement.
                                sqlExc1 = "exec [prUpdateFileImportApproval]  '" + SqlText(distId) + "','" + SqlText(selection) + "','" + strCurFileHash + "','" + SqlText(filename) + "'";
                                cmd.CommandText = sqlExc1;
                                cmd.CommandTimeout = 0;
                                cmd.ExecuteNonQuery();


                                // Divides by 1024 with integer division until the value is under
                                // 1024. 1,500,000 bytes gives 1464, then 1 at order 2, so the text
                                // is "1MB". Fractions are dropped, and YB is the top unit.
                                string[] sizes = { "B", "KB", "MB", "GB", "TB", "PB", "EB", "ZB", "YB" };
                                int order = 0;
                                long len = fInfo.Length;

                                while (len >= 1024 && order < sizes.Length - 1)
                                {
                                    order++;
                                    len = len / 1024;
                                }



                                string sqlExcNew1 = "";

                                // The update finds the row just inserted by its hash and its flag
                                // pair. The pair must therefore match the insert: 'false','false'
                                // with approval and 'true','false' without. The stored size reads
                                // like "1MB - 12KB".
                                if (IsApprovalRequired)
                                {
                                    sqlExcNew1 = "update FileWiseHashCode set fileSize='" + len.ToString() + "" + sizes[order] + "" + SqlText(strFileSize) + "', LM_FileSale= " + LMFileSale.ToString() + ", CM_FileSale= " + CMFileSale.ToString() + " where filename='" + SqlText(filename) + "' and hashcode='" + strCurFileHash + "' and distributorid='" + SqlText(distId) + "' and FileType='" + SqlText(selection) + "' and Approved='false' and Rejected='false' and WinAppImportTime is null";
                                }
                                else
                                {
                                    sqlExcNew1 = "update FileWiseHashCode set fileSize='" + len.ToString() + "" + sizes[order] + "" + SqlText(strFileSize) + "', LM_FileSale= " + LMFileSale.ToString() + ", CM_FileSale= " + CMFileSale.ToString() + " where filename='" + SqlText(filename) + "' and hashcode='" + strCurFileHash + "' and distributorid='" + SqlText(distId) + "' and FileType='" + SqlText(selection) + "' and Approved='true' and Rejected='false' and WinAppImportTime is null";

                                }

                                cmd.Connection = conn1;
                                cmd.CommandText = sqlExcNew1;
                                cmd.ExecuteNonQuery();

                                // Compares with the newest row from an earlier day that has
                                // WinAppImportTime set. Only content that differs from that row is
                                // split.
                                dCmd = new OdbcCommand("SELECT top 1 HASHCODE FROM FileWiseHashCode WHERE FileName = '" + SqlText(filename) + "' and FileType='" + SqlText(selection) + "' and CONVERT(varchar(10),lastimportdate,120) < CONVERT(varchar(10),getdate(),120) and WinAppImportTime is not null order by LastImportDate desc", conn1);
                                objScalar = dCmd.ExecuteScalar();
                                if (objScalar == null || objScalar == System.DBNull.Value)
                                {
                                    strLastHashCode = "";
                                }
                                else
                                {
                                    strLastHashCode = objScalar.ToString();
                                }
                                
                                if (strLastHashCode != strCurFileHash)
                                {
                                    // Splitting needs returnPeriodFlag, IsDifferentialImport and
                                    // SPLITFILEPERIOD "DAY". Each type code picks its own dtXML
                                    // table. Only exact "IN" and "OT" match here, and codes not
                                    // listed are not split.
                                    if (returnPeriodFlag == true)
                                    {
                                        if (IsDifferentialImport)
                                        {
                                            if (SPLITFILEPERIOD == "DAY")
                                            {
                                                if (selection == "AD")
                                                    splitFileDaywiseNewNaming(FOLDERPATH, filename, validName, dtXMLRetailer, selection);
                                                if (selection == "PR")
                                                    splitFileDaywiseNewNaming(FOLDERPATH, filename, validName, dtXMLProduct, selection);
                                                if (selection == "IN" || selection == "OT")
                                                    splitFileDaywiseNewNaming(FOLDERPATH, filename, validName, dtXMLSales, selection);
                                                if (selection == "DN")
                                                    splitFileDaywiseNewNaming(FOLDERPATH, filename, validName, dtXMLPurchase, selection);
                                                if (selection == "OS")
                                                    splitFileDaywiseNewNaming(FOLDERPATH, filename, validName, dtXMLOutstanding, selection);

                                                if (selection == "CL")
                                                    splitFileDaywiseNewNaming(FOLDERPATH, filename, validName, dtXMLClosingStock, selection);

                                                if (selection == "RT")
                                                    splitFileDaywiseNewNaming(FOLDERPATH, filename, validName, dtXMLReturn, selection);
                                                if (selection == "CP")
                                                    splitFileDaywiseNewNaming(FOLDERPATH, filename, validName, dtXMLCompanyPurchase, selection);



                                            }
                                        }
                                    }
                                }

                                // Without approval and with differential import, CL files go
                                // through CLFileBackup and all others to WHOLEFILEFOLDERPATH. Any
                                // other setting moves the file to InspectedFilePath. Each move
                                // copies with overwrite, deletes the file and then removes its
                                // path from list, except the CL path, which does not touch list.
                                if (strMachAddr == "")
                                {
                                    if (IsApprovalRequired == false && IsDifferentialImport == true)
                                    {

                                        if (System.IO.File.Exists(FOLDERPATH + "\\" + filename))
                                        {
                                            if (selection.Equals("CL"))
                                            {
                                                CLFileBackup(FOLDERPATH + "\\" + filename);
                                            }
                                            else
                                            {
                                                System.IO.File.Copy(FOLDERPATH + "\\" + filename, WHOLEFILEFOLDERPATH + "\\" + filename, true);
                                                File.Delete(FOLDERPATH + "\\" + filename);
                                                list.Remove(FOLDERPATH + "\\" + filename);
                                            }
                                        }
                                    }
                                    else
                                    {
                                        if (System.IO.File.Exists(FOLDERPATH + "\\" + filename))
                                        {
                                            System.IO.File.Copy(FOLDERPATH + "\\" + filename, InspectedFilePath + "\\" + filename, true);
                                            File.Delete(FOLDERPATH + "\\" + filename);
                                            list.Remove(FOLDERPATH + "\\" + filename);
                                        }
                                    }
                                }
                            }
                            else
                            {
                                // Same hash as today's latest row. WinAppImportTime on the newest
                                // row with that hash picks the path, and null means that row was
                                // not yet imported.
                                dCmd = new OdbcCommand("SELECT WinAppImportTime FROM FileWiseHashCode WHERE distributorid='" + SqlText(distId) + "' and FileType='" + SqlText(selection) + "'  and filename='" + SqlText(filename) + "' and HashCode='" + SqlText(strLastHashCode) + "' order by LastImportDate desc", conn1);
                                objScalar = dCmd.ExecuteScalar();

                                if (objScalar == null || objScalar == System.DBNull.Value)
                                {
                                    string sqlExcNew = "";

                                    // A rejected row is copied as a fresh row stamped now, with
                                    // its flags reset by approval mode. A row that is not rejected
                                    // has its LastImportDate bumped only while it is under a day
                                    // old, since getdate()-1 is one day back. Without approval,
                                    // that row is also set Approved.
                                    OdbcCommand dCmd1 = new OdbcCommand("SELECT Rejected FROM FileWiseHashCode WHERE distributorid='" + SqlText(distId) + "' and FileType='" + SqlText(selection) + "'  and filename='" + SqlText(filename) + "' and HashCode='" + SqlText(strLastHashCode) + "' order by LastImportDate desc", conn1);
                                    Object objFlag = dCmd1.ExecuteScalar();
                                    if (objFlag != null && objFlag != System.DBNull.Value)
                                    {
                                        // bool.Parse needs the text True or False in any case.
                                        // Other text throws to the outer catch.
                                        if (bool.Parse(objFlag.ToString()) == true)
                                        {
                                            if (IsApprovalRequired)
                                            {
                                                sqlExcNew = "insert into FileWiseHashCode select top 1 Filename, HashCode, Distributorid, getdate(), FileType, FileSize, LM_DBSale, CM_DBSale, LM_FileSale, CM_FileSale, MinDate, MaxDate, 'false', 'false', null,null,'false','" + IsPostDatedData.ToString() + "' ,null,null,null,null from FilewiseHashCode where filename='" + SqlText(filename) + "' and hashcode='" + strCurFileHash + "' and Distributorid='" + SqlText(distId) + "' and FileType='" + SqlText(selection) + "' and Rejected='true' and WinAppImportTime is null order by LastImportDate desc";

                                            }
                                            else
                                            {
                                                sqlExcNew = "insert into FileWiseHashCode select top 1 Filename, HashCode, Distributorid, getdate(), FileType, FileSize, LM_DBSale, CM_DBSale, LM_FileSale, CM_FileSale, MinDate, MaxDate, 'true', 'false', null,null,'false','" + IsPostDatedData.ToString() + "' ,null,null,null,null from FilewiseHashCode where filename='" + SqlText(filename) + "' and hashcode='" + strCurFileHash + "' and Distributorid='" + SqlText(distId) + "' and FileType='" + SqlText(selection) + "'  and Rejected='true' and WinAppImportTime is null order by LastImportDate desc";

                                            }
                                        }
                                        else
                                        {
                                            if (IsApprovalRequired)
                                            {
                                                sqlExcNew = "update FileWiseHashCode set LastImportDate = getdate() where  distributorid='" + SqlText(distId) + "' and FileType='" + SqlText(selection) + "'  and filename='" + SqlText(filename) + "' and Hashcode = '" + SqlText(strLastHashCode) + "' and WinAppImportTime is null and LastImportDate > getdate()-1";
                                            }
                                            else
                                            {
                                                sqlExcNew = "update FileWiseHashCode set LastImportDate = getdate(), Approved='true' where  distributorid='" + SqlText(distId) + "' and FileType='" + SqlText(selection) + "'  and filename='" + SqlText(filename) + "' and Hashcode = '" + SqlText(strLastHashCode) + "' and WinAppImportTime is null and LastImportDate > getdate()-1";
                                            }
                                        }
                                        cmd.Connection = conn1;
                                        cmd.CommandText = sqlExcNew;
                                        cmd.ExecuteNonQuery();
                                    }
                                }
                                else
                                {
                                    string sqlExcNew = "";

                                    // Already imported. HasPostDatedData on the newest row with
                                    // this hash picks the copy's flags. When it is true, the pair
                                    // is set by approval mode and the flag after the two nulls is
                                    // 'false'. When it is false, both modes write 'true','false'
                                    // and 'true'.
                                    OdbcCommand dCmd1 = new OdbcCommand("SELECT HasPostDatedData FROM FileWiseHashCode WHERE distributorid='" + SqlText(distId) + "' and FileType='" + SqlText(selection) + "'  and filename='" + SqlText(filename) + "' and HashCode='" + SqlText(strLastHashCode) + "' order by LastImportDate desc", conn1);
                                    Object objFlag = dCmd1.ExecuteScalar();
                                    if (objFlag != null && objFlag != System.DBNull.Value)
                                    {
                                        if (bool.Parse(objFlag.ToString()) == true)
                                        {
                                            if (IsApprovalRequired)
                                            {
                                                sqlExcNew = "insert into FileWiseHashCode select top 1 Filename, HashCode, Distributorid, getdate(), FileType, FileSize, LM_DBSale, CM_DBSale, LM_FileSale, CM_FileSale, MinDate, MaxDate, 'false', 'false', null,null,'false','" + IsPostDatedData.ToString() + "' ,null,null,null,null from FilewiseHashCode where filename='" + SqlText(filename) + "' and hashcode='" + strCurFileHash + "' and Distributorid='" + SqlText(distId) + "' and FileType='" + SqlText(selection) + "' and WinAppImportTime is not null order by LastImportDate desc";
                                            }
                                            else
                                            {
                                                sqlExcNew = "insert into FileWiseHashCode select top 1 Filename, HashCode, Distributorid, getdate(), FileType, FileSize, LM_DBSale, CM_DBSale, LM_FileSale, CM_FileSale, MinDate, MaxDate, 'true', 'false', null,null,'false','" + IsPostDatedData.ToString() + "' ,null,null,null,null from FilewiseHashCode where filename='" + SqlText(filename) + "' and hashcode='" + strCurFileHash + "' and Distributorid='" + SqlText(distId) + "' and FileType='" + SqlText(selection) + "' and WinAppImportTime is not null order by LastImportDate desc";
                                            }
                                            cmd.Connection = conn1;
                                            cmd.CommandText = sqlExcNew;
                                            cmd.ExecuteNonQuery();
                                        }
                                        else
                                        {
                                            if (IsApprovalRequired)
                                            {
                                                sqlExcNew = "insert into FileWiseHashCode select top 1 Filename, HashCode, Distributorid, getdate(), FileType, FileSize, LM_DBSale, CM_DBSale, LM_FileSale, CM_FileSale, MinDate, MaxDate, 'true', 'false', null,null,'true','" + IsPostDatedData.ToString() + "' ,null,null,null,null from FilewiseHashCode where filename='" + SqlText(filename) + "' and hashcode='" + strCurFileHash + "' and Distributorid='" + SqlText(distId) + "' and FileType='" + SqlText(selection) + "' and WinAppImportTime is not null order by LastImportDate desc";
                                            }
                                            else
                                            {
                                                sqlExcNew = "insert into FileWiseHashCode select top 1 Filename, HashCode, Distributorid, getdate(), FileType, FileSize, LM_DBSale, CM_DBSale, LM_FileSale, CM_FileSale, MinDate, MaxDate, 'true', 'false', null,null,'true','" + IsPostDatedData.ToString() + "' ,null,null,null,null from FilewiseHashCode where filename='" + SqlText(filename) + "' and hashcode='" + strCurFileHash + "' and Distributorid='" + SqlText(distId) + "' and FileType='" + SqlText(selection) + "' and WinAppImportTime is not null order by LastImportDate desc";
                                            }
                                            cmd.Connection = conn1;
                                            cmd.CommandText = sqlExcNew;
                                            cmd.ExecuteNonQuery();
                                        }
                                    }
                                }

                                // Same move rules as at the end of the changed-content branch.
                                if (strMachAddr == "")
                                {
                                    if (IsApprovalRequired == false && IsDifferentialImport == true)
                                    {

                                        if (System.IO.File.Exists(FOLDERPATH + "\\" + filename))
                                        {
                                            if (selection.Equals("CL"))
                                            {
                                                CLFileBackup(FOLDERPATH + "\\" + filename);
                                            }
                                            else
                                            {
                                                System.IO.File.Copy(FOLDERPATH + "\\" + filename, WHOLEFILEFOLDERPATH + "\\" + filename, true);
                                                File.Delete(FOLDERPATH + "\\" + filename);
                                                list.Remove(FOLDERPATH + "\\" + filename);
                                            }
                                        }
                                    }
                                    else
                                    {
                                        if (System.IO.File.Exists(FOLDERPATH + "\\" + filename))
                                        {
                                            System.IO.File.Copy(FOLDERPATH + "\\" + filename, InspectedFilePath + "\\" + filename, true);
                                            File.Delete(FOLDERPATH + "\\" + filename);
                                            list.Remove(FOLDERPATH + "\\" + filename);
                                        }
                                    }
                                }
                            }
                        }

                    }
                    catch (Exception e)
                    {
                        // Only the message is logged. The file stays wherever it was when the
                        // failure occurred.
                        txtToDt.WriteToLogFile("EntryInFileWiseHashCode Error ", e.Message);
                    }
                    finally
                    {
                        // Runs after every attempt at table work, whether it succeeded or not.
                        OnApplicationExit(null, null);
                    }
                }
                else
                {
                    // The file is moved by the same rules, but OnApplicationExit is not called on
                    // this path.
                    if (strMachAddr == "")
                    {
                        if (IsApprovalRequired == false && IsDifferentialImport == true)
                        {

                            if (System.IO.File.Exists(FOLDERPATH + "\\" + filename))
                            {
                                if (selection.Equals("CL"))
                                {
                                    CLFileBackup(FOLDERPATH + "\\" + filename);
                                }
                                else
                                {
                                    System.IO.File.Copy(FOLDERPATH + "\\" + filename, WHOLEFILEFOLDERPATH + "\\" + filename, true);
                                    File.Delete(FOLDERPATH + "\\" + filename);
                                    list.Remove(FOLDERPATH + "\\" + filename);
                                }
                            }
                        }
                        else
                        {
                            if (System.IO.File.Exists(FOLDERPATH + "\\" + filename))
                            {
                                System.IO.File.Copy(FOLDERPATH + "\\" + filename, InspectedFilePath + "\\" + filename, true);
                                File.Delete(FOLDERPATH + "\\" + filename);
                                list.Remove(FOLDERPATH + "\\" + filename);
                            }
                        }
                    }
                }

            }
            else
                txtToDt.WriteToLogFile("EntryInFileWiseHashCode Error ", fYear + " File not allowed");
        }

        /// <summary>
        /// Moves a closing stock file into CLOSINGFILEPATH\BACKUP and a folder named for today's
        /// date, creating that folder on first use. The date uses ddMMMyyyy, so the month
        /// abbreviation follows the current culture.
        /// </summary>
        public void CLFileBackup(string filePath)    // Closing stock backup path
        {
            //Backup file for Closing stock
            DateTime dt = DateTime.Now.Date;
            string dtPath = dt.ToString("ddMMMyyyy");
            if (!Directory.Exists(CLOSINGFILEPATH + "\\BACKUP\\" + dtPath))
            {
                Directory.CreateDirectory(CLOSINGFILEPATH + "\\BACKUP\\" + dtPath);
            }
            // Drops the last four characters and always appends .txt. "C:\in\CL_ABC.txt" becomes
            // "CL_ABC_" plus a yyyyMMddHHmm stamp plus ".txt". A name shorter than four characters
            // makes Substring throw.
            string name = filePath.Substring(0, filePath.Length - 4);
            string strSeparator = "_";

            string newFilename = name + strSeparator + DateTime.Now.ToString("yyyyMMddHHmm") + ".txt";
            // Keeps only the text after the last backslash, so the copy lands in the backup folder
            // and not beside the source.
            newFilename = newFilename.Substring(newFilename.LastIndexOf("\\") + 1);
            // Overwrite is on, so two backups of one name within the same minute leave only the
            // later file.
            System.IO.File.Copy(filePath, CLOSINGFILEPATH + "\\BACKUP\\" + dtPath + "\\" + newFilename, true);

            // The source is deleted only after the copy. list is not changed here.
            File.Delete(filePath);
        }

    }
}
