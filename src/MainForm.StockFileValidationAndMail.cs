/*
 * Checks delimited stock files against a column layout table, writes verified copies of them into
 * a separate folder, and sends or queues HTML error mail. Each method first runs txtToDt's ini
 * setup for the file type, then opens the file with a Windows-1252 reader; the encoding left after
 * reading decides whether and how txtToDt parses the file into a DataTable. The layout table
 * dtCommon is read by position: its row j describes column j of the parsed data through DATATYPE,
 * REQUIRED and WIDTH. Problems are written to txtToDt's log, and the outstanding-stock check also
 * adds HTML lines to MailErrorBody, which sendMail or AddEntryInPendingXMLFile can deliver or
 * queue. The shared members r, _Detected, streamWriter and txtToDt.delimiter are overwritten by
 * these methods.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Data;
using System.Linq;
using System.Text;
using System.Windows.Forms;
using Microsoft.Win32;
using Ionic.Zip;
using System.Net;
using System.Security.Cryptography;
using FileInspectionLibrary;
using CLImport;
using System.Net.Mail;
using System.Reflection;
using System.Globalization;
using System.Security.Principal;
namespace FileInspection
{
    public partial class MainForm : Form
    {
        /// <summary>
        /// Returns false after any logged problem or any exception, but keeps scanning after a
        /// failure, so one call can log several problems. The file is opened through the FOLDERPATH
        /// member, not the folderpath argument.
        /// </summary>
        public bool validateCLFile(string folderpath, string customer, string filename, DataTable dtCommon, string strFileType)
        {

            bool blIsValid = true;
            try
            {


                // Each list is a comma-terminated string of column indexes. For example, DATATYPE
                // values TEXT, DECIMAL, DATE, DECIMAL give the decimal list "1,3," and the date
                // list "2,".
                string strVERIFYINTEGER = "";
                string strVERIFYDECIMAL = "";
                string strVERIFYDATE = "";
                for (int i = 0; i < dtCommon.Rows.Count; i++)
                {
                    if (dtCommon.Rows[i]["DATATYPE"].ToString() == "INTEGER") strVERIFYINTEGER = strVERIFYINTEGER + Convert.ToString(i) + ",";
                    if (dtCommon.Rows[i]["DATATYPE"].ToString() == "DECIMAL") strVERIFYDECIMAL = strVERIFYDECIMAL + Convert.ToString(i) + ",";
                    if (dtCommon.Rows[i]["DATATYPE"].ToString() == "DATE") strVERIFYDATE = strVERIFYDATE + Convert.ToString(i) + ",";
                }


                // Splitting a comma-terminated list leaves an empty last element ("1,3," gives
                // "1", "3", ""), so the check loops below stop at Length - 1. An empty list gives
                // one empty element and no iterations.
                string[] arrayVERYFYINTEGER = strVERIFYINTEGER.Split(',');
                string[] arrayVERYFYDECIMAL = strVERIFYDECIMAL.Split(',');
                string[] arrayVERYFYDATE = strVERIFYDATE.Split(',');

                // FORMAT2 (in any case) selects the Format2 ini setup; every other closing stock
                // format uses the default one.
                if (ClosingStockFileFormat.ToUpper().Equals("FORMAT2"))
                    txtToDt.iniFileCreationCLCSVFormat2(FOLDERPATH, filename, FIELDSEPARATOR);
                else
                    txtToDt.iniFileCreationCLCSV(FOLDERPATH, filename, FIELDSEPARATOR);

                DataTable dtNewTable;

                string strOSDates = "";
                string _Encoding = "";

                // With this constructor the reader starts as Windows-1252 but switches to the
                // encoding named by a byte order mark, if the file has one. CurrentEncoding after
                // ReadToEnd therefore shows whether the file carries such a mark.
                using (r = new StreamReader(FOLDERPATH + "/" + filename, Encoding.GetEncoding(1252)))
                {
                    r.ReadToEnd();
                    _Detected = r.CurrentEncoding;
                    _Encoding = _Detected.WebName;
                }
                r.Close();
                r.Dispose();
                // This method sets the parser delimiter to the double quote character, whereas
                // validateOSFileCSV uses COLUMNSEPARATOR.
                txtToDt.delimiter = "\"";
                // The file is parsed only if WebName matches exactly (the comparison is
                // case-sensitive); otherwise the table stays null and the file is rejected below.
                if (_Encoding == "Windows-1252")
                {

                    dtNewTable = txtToDt.ReadCSVToTable(FOLDERPATH, filename, strFileType, DISTDATEFORMAT);
                }
                else
                {

                    dtNewTable = null;

                }
                if (dtNewTable != null)
                {
                    // The scan runs column by column and then row by row. A break ends only the
                    // current column, and the next column starts again at the first row.
                    for (int j = 0; j < dtCommon.Rows.Count; j++)
                    {
                        for (int i = 0; i < dtNewTable.Rows.Count; i++)
                        {
                            bool blCheckRequired = true;

                            string strValue = dtNewTable.Rows[i][j].ToString().Trim();



                            // A blank CODE ends the current column's scan at that row. Every
                            // column reaches that row, so the same blank CODE is logged once per
                            // column.
                            if (dtNewTable.Rows[i]["CODE"].ToString() == "")
                            {
                                blCheckRequired = false;
                                blIsValid = false;
                                txtToDt.WriteToLogFile("validate File ", "CODE is blank at row= " + Convert.ToString(i + 1));
                                break;
                            }


                            if (blCheckRequired)
                            {

                                // A blank value in a column whose REQUIRED is YES ends that
                                // column's scan, so only the first such row per column is logged.
                                // Row numbers in these messages are i + 1.
                                if (dtNewTable.Rows[i][j].ToString().Trim() == "" && dtCommon.Rows[j]["REQUIRED"].ToString() == "YES")
                                {
                                    txtToDt.WriteToLogFile("validate File ", "Required data is blank at column=" + dtNewTable.Columns[j].ColumnName + " : row= " + Convert.ToString(i + 1));
                                    blIsValid = false;
                                    break;
                                }

                                /* Decimal validation*/
                                for (int k = 0; k < arrayVERYFYDECIMAL.Length - 1; k++)
                                {

                                    // A match in the decimal index list means the value must parse
                                    // as a float in the current culture, so a blank value also
                                    // fails. A failure breaks only this index search, and later
                                    // rows of the column are still checked.
                                    if (arrayVERYFYDECIMAL[k] == j.ToString())
                                    {

                                        float fileDecimal;
                                        if (!float.TryParse(dtNewTable.Rows[i][j].ToString(), out fileDecimal))
                                        {
                                            txtToDt.WriteToLogFile("validate File ", "Invalid Decimal Number is at column=" + dtNewTable.Columns[int.Parse(arrayVERYFYDECIMAL[k])].ColumnName + " : row= " + Convert.ToString(i + 1));
                                            blIsValid = false;
                                            break;
                                        }
                                    }

                                }

                                /* Date validation */
                                for (int k = 0; k < arrayVERYFYDATE.Length - 1; k++)
                                {

                                    if (arrayVERYFYDATE[k] == j.ToString())
                                    {

                                        // Blank dates are skipped here; whether a blank is allowed
                                        // depends only on the REQUIRED check above.
                                        if (dtNewTable.Rows[i][j].ToString().Trim() != "")
                                        {
                                            // strOSDates collects the distinct date strings as
                                            // comma-separated text. The test uses Contains, so a
                                            // value that appears inside an earlier entry is not
                                            // added again.
                                            if (!strOSDates.Contains(dtNewTable.Rows[i][j].ToString()))
                                                strOSDates = strOSDates + dtNewTable.Rows[i][j].ToString() + ",";

                                            // The exact text 01/01/1900 is accepted without any
                                            // format check.
                                            if (dtNewTable.Rows[i][j].ToString() != "01/01/1900")
                                            {
                                                // A value is parsed only if its length equals the
                                                // pattern's length. For example, with dd/MM/yyyy (10
                                                // characters) a 9-character value is logged as
                                                // Invalid Date 6 without being parsed.
                                                if (dtNewTable.Rows[i][j].ToString().Length == DISTDATEFORMAT.Length)
                                                {

                                                    DateTime fileDate;

                                                    // Parsing is exact against DISTDATEFORMAT in the
                                                    // invariant culture, so separators and field order
                                                    // must match the pattern.
                                                    if (!DateTime.TryParseExact(dtNewTable.Rows[i][j].ToString(), DISTDATEFORMAT, CultureInfo.InvariantCulture, DateTimeStyles.None, out fileDate))
                                                    {
                                                        txtToDt.WriteToLogFile("validate File ", "Invalid Date 5 in " + filename + "  at column=" + dtNewTable.Columns[j].ColumnName + " : row= " + Convert.ToString(i + 1));
                                                        blIsValid = false;
                                                        break;
                                                    }
                                                }
                                                else
                                                {
                                                    txtToDt.WriteToLogFile("validate File ", "Invalid Date 6, not in expected format " + DISTDATEFORMAT + " in " + filename + "  at column=" + dtNewTable.Columns[j].ColumnName + " : row= " + Convert.ToString(i + 1));
                                                    blIsValid = false;
                                                    break;
                                                }

                                            }
                                        }
                                    }
                                }

                            }
                        }
                    }

                }

                else
                {
                    // A null table with a Windows-1252 encoding means the parser itself returned
                    // null. Otherwise a byte order mark changed the encoding and the file was
                    // never parsed.
                    if (_Encoding == "Windows-1252")
                    {
                        txtToDt.WriteToLogFile("validate File ", "Invalid file " + filename + " ");
                        blIsValid = false;
                    }
                    else
                    {
                        txtToDt.WriteToLogFile("validate File ", "Invalid file " + filename + ", with Unicode characters and encoding = " + _Encoding);
                        blIsValid = false;
                    }




                }

            }

            catch (Exception ex)
            {
                // Any exception, from the ini setup, the reader or the parser, is logged by
                // message only and makes the result false.
                txtToDt.WriteToLogFile("validateCLFileCSV Exception: ", ex.Message + Environment.NewLine);
                blIsValid = false;
            }
            return blIsValid;
        }

        /// <summary>
        /// Only files whose FILETYPE is CSV (in any case) are checked; for any other type this
        /// returns true without reading the file.
        /// </summary>
        public bool validateOSFile(string folderpath, string customer, string filename, DataTable dtCommon, string strFileType)
        {

            bool blIsValid = true;

            if (FILETYPE.ToUpper() == "CSV")
            {
                blIsValid = validateOSFileCSV(folderpath, customer, filename, dtCommon, strFileType);
            }
            return blIsValid;
        }

        /// <summary>
        /// Checks only for blank CODE and blank required values. There is no try/catch, so an
        /// exception from parsing WIDTH, the ini setup or the reader reaches the caller. A fully
        /// valid table is stored in dtOUTSTANDING.
        /// </summary>
        public bool validateOSFileCSV(string FOLDERPATH, string customer, string filename, DataTable dtCommon, string strFileType)
        {
            // The loop sums WIDTH over all layout rows; int.Parse throws on a blank or non-numeric
            // WIDTH.
            int wLength = 0;
            bool blIsValid = true;
            // VERIFYINTEGER and strArrVERIFYINTEGER are shared members rebuilt on each call. For
            // example, INTEGER columns at positions 0 and 2 give "0,2," and the array "0", "2",
            // "".
            VERIFYINTEGER = "";

            DataTable dtNewTable;

            string _Encoding;
            for (int i = 0; i < dtCommon.Rows.Count; i++)
            {
                wLength = wLength + int.Parse(dtCommon.Rows[i]["WIDTH"].ToString());
                if (dtCommon.Rows[i]["DATATYPE"].ToString() == "INTEGER") VERIFYINTEGER = VERIFYINTEGER + Convert.ToString(i) + ",";
            }


            strArrVERIFYINTEGER = VERIFYINTEGER.Split(',');

            // Only OS and CL get an ini setup; any other strFileType goes straight to reading the
            // file.
            if (strFileType == "OS") txtToDt.iniFileCreationOSCSV(FOLDERPATH, filename, FIELDSEPARATOR);
            else if (strFileType == "CL")
            {
                if (ClosingStockFileFormat.ToUpper().Equals("FORMAT2"))
                    txtToDt.iniFileCreationCLCSVFormat2(FOLDERPATH, filename, FIELDSEPARATOR);
                else
                    txtToDt.iniFileCreationCLCSV(FOLDERPATH, filename, FIELDSEPARATOR);
            }

            _Encoding = "";

            using (r = new StreamReader(FOLDERPATH + "/" + filename, Encoding.GetEncoding(1252)))
            {

                r.ReadToEnd();

                _Detected = r.CurrentEncoding;
                _Encoding = _Detected.WebName;
            }
            r.Close();
            r.Dispose();

            // The delimiter for this parse comes from the COLUMNSEPARATOR setting.
            txtToDt.delimiter = COLUMNSEPARATOR;
            if (_Encoding == "Windows-1252")
            {
                dtNewTable = txtToDt.ReadCSVToTable(FOLDERPATH, filename, strFileType, DISTDATEFORMAT);
            }
            else
            {
                dtNewTable = null;

            }
            if (dtNewTable != null)
            {
                for (int j = 0; j < dtCommon.Rows.Count; j++)
                {
                    for (int i = 0; i < dtNewTable.Rows.Count; i++)
                    {
                        bool blCheckRequired = true;

                        string strRequired = dtCommon.Rows[j]["REQUIRED"].ToString();
                        string strValue = dtNewTable.Rows[i][j].ToString().Trim();

                        if (dtNewTable.Rows[i]["CODE"].ToString() == "")
                        {
                            blCheckRequired = false;
                            blIsValid = false;
                            txtToDt.WriteToLogFile("validate" + strFileType + "File ", "CODE is blank at row= " + Convert.ToString(i + 1));
                            break;
                        }


                        if (blCheckRequired)
                        {

                            // A blank required value is logged and also added to MailErrorBody as
                            // an HTML line prefixed with distName, so it can go into the error
                            // mail. Row numbers here are i + 2, one more than in validateCLFile.
                            if (dtNewTable.Rows[i][j].ToString().Trim() == "" && dtCommon.Rows[j]["REQUIRED"].ToString() == "YES")
                            {
                                txtToDt.WriteToLogFile("validate" + strFileType + "File ", "Required data in " + filename + " is blank at column=" + dtNewTable.Columns[j].ColumnName + " : row= " + Convert.ToString(i + 2));
                                MailErrorBody = MailErrorBody + distName + ": Required data in " + filename + " is blank at column=" + dtNewTable.Columns[j].ColumnName + " : row= " + Convert.ToString(i + 2) + " <br/> ";
                                blIsValid = false;
                                break;
                            }
                        }

                        // Once the file is invalid, each later column breaks after its first row.
                        // From then on only row 0 of each column is checked, so each column can
                        // add at most one more message.
                        if (!blIsValid)
                        {
                            break;
                        }
                    }
                }

                // dtOUTSTANDING is replaced only by a fully valid table; a failed file leaves its
                // previous value in place.
                if (blIsValid)
                {
                    dtOUTSTANDING = dtNewTable;
                }
            }
            else
            {
                // As in validateCLFile, a 1252 encoding here means the parser returned null; any
                // other encoding means the file was rejected without being parsed.
                if (_Encoding == "Windows-1252")
                {
                    txtToDt.WriteToLogFile("validate" + strFileType + "File ", "Invalid file " + filename + " ");
                    blIsValid = false;
                }
                else
                {
                    txtToDt.WriteToLogFile("validate" + strFileType + "File ", "Invalid file " + filename + ", with Unicode characters and encoding = " + _Encoding);
                    blIsValid = false;
                }

            }
            return blIsValid;
        }

        /// <summary>
        /// Returns false for null or for any string that contains a character of category Control,
        /// such as a tab or a line break, and logs a snippet around each one. An empty string
        /// returns true; all other characters, letters or not, pass.
        /// </summary>
        public bool isAlpha(string str, string filename)
        {
            int intControlChars = 0;
            if (str == null)
            {
                return false;
            }
            else
            {
                int strLength = str.Length;
                for (int i = 0; i < strLength; i++)
                {
                    UnicodeCategory uc = char.GetUnicodeCategory(str, i);
                    if (uc.ToString() == "Control")
                    {
                        intControlChars++;
                        // The snippet starts up to 5 characters before the control character and
                        // is at most 20 characters long. In a 30-character string, a control
                        // character at index 12 logs indexes 7 to 26, and one at index 2 logs from
                        // index 0.
                        int start = Math.Max(0, i - 5);
                        txtToDt.WriteToLogFile("Invalid Character in " + filename, " " + str.Substring(start, Math.Min(20, strLength - start)));

                    }
                }

                if (intControlChars > 0) return false;
                else return true;
            }
        }

        /// <summary>
        /// Joins each row's trimmed values with no separator between fields and adds a comma after
        /// every row. For example, rows ("A ", "1") and ("B", "2") give "A1,B2,". A null or empty
        /// table gives an empty string.
        /// </summary>
        public static string ConvertDataTableToString(DataTable dt)
        {
            var output = new StringBuilder();
            if (dt != null && dt.Rows.Count > 0)
            {


                for (int i = 0; i < dt.Rows.Count; i++)
                {
                    for (int x = 0; x < dt.Columns.Count; x++)
                    {
                        if (x < dt.Columns.Count - 1)
                        {
                            output.Append(dt.Rows[i][x].ToString().Trim());
                        }
                        else if (x == dt.Columns.Count - 1)
                        {
                            output.Append(dt.Rows[i][x].ToString().Trim());
                        }

                    }

                    output.Append(",");

                }
                return output.ToString();
            }
            else
            { return ""; }
        }




        /// <summary>
        /// Returns true when the body is empty and nothing is sent, when credentials are missing
        /// and only a log line is written, and also when Send fails, because that failure is caught
        /// inside. False comes only from exceptions outside that inner block, such as a rejected
        /// address or a non-numeric port.
        /// </summary>
        public bool sendMail(string emailId, string fullFilePath, string reportTitle, string body)
        {

            string smtp_userid = "";
            string smtp_password = "";

            try
            {


                if (body != "")
                {


                    if (reportTitle == "") reportTitle = "Error Report";
                    smtp_userid = SMTPUSERID;
                    smtp_password = SMTPPWD;



                    txtToDt.WriteToLogFile("LOG File Mail Body - ", body);

                    // Both SMTPUSERID and SMTPPWD must be non-empty; otherwise only a Credentials
                    // Missing line is logged.
                    if (smtp_userid != "" && smtp_password != "")
                    {

                        MailMessage mail = new MailMessage();
                        // Recipients are split on commas and used as they are, without trimming. A
                        // trailing comma leaves an empty entry, which MailAddress rejects with an
                        // exception that the outer catch turns into false.
                        if (emailId.Contains(","))
                        {
                            string[] mail_list = emailId.Split(',');

                            for (int i = 0; i < mail_list.Length; i++)
                            {
                                mail.To.Add(new MailAddress(mail_list[i], ""));
                            }
                        }
                        else
                            mail.To.Add(new MailAddress(emailId, ""));

                        // The sender is the SMTP user id, and the body is sent as HTML, which
                        // matches the <br/> breaks built into MailErrorBody.
                        mail.From = new MailAddress(SMTPUSERID, "");
                        mail.Subject = reportTitle;
                        mail.Body = body;
                        mail.IsBodyHtml = true;



                        // The client sends through the configured host and port with SSL, using
                        // only the explicit credentials; Int32.Parse throws if SMTPSERVERPORT is
                        // not a number.
                        SmtpClient smtp = new SmtpClient();
                        smtp.UseDefaultCredentials = false;
                        smtp.Credentials = new NetworkCredential(smtp_userid, smtp_password);
                        smtp.Port = Int32.Parse(SMTPSERVERPORT);
                        smtp.Host = SMTPSERVER;
                        smtp.DeliveryMethod = SmtpDeliveryMethod.Network;
                        smtp.EnableSsl = true;


                        // A send failure is logged with the full exception but does not change the
                        // return value. The finally block disposes the message and the client on
                        // both paths.
                        try
                        {
                            smtp.Send ( mail);
                            txtToDt.WriteToLogFile("LOG File Mail Sent Succesufully to ", emailId + " at " + DateTime.Now.ToString());
                        }
                        catch (Exception ex)
                        {
                            txtToDt.WriteToLogFile(ex.ToString(), emailId + " at " + DateTime.Now.ToString());
                        }
                        finally
                        {
                            mail.Dispose();
                            smtp.Dispose();
                        }
                    }
                    else
                    {
                        txtToDt.WriteToLogFile("Credentials Missing ", DateTime.Now.ToString());
                    }

                }
                return true;

            }
            catch (Exception ex)
            {
                // The inner exception, if there is one, is logged in full to the log file and by
                // message to the app log.
                txtToDt.WriteToLogFile("Error Mail Not Sent to " + emailId + " at " + DateTime.Now.ToString(), (ex.InnerException ?? ex).ToString());
                txtToDt.WriteToAppLogFile("Error  Mail Not Sent to " + emailId + " at " + DateTime.Now.ToString(), (ex.InnerException ?? ex).Message);
                return false;
            }

        }



        /// <summary>
        /// Instead of sending, builds a PendingMailXML record from the same arguments and hands it
        /// to insertXmlNodePendingMail at SAPLMAILERPATH; the log lines call the target
        /// Pending.xml. An empty body adds nothing and still returns true. False means building or
        /// inserting the record threw.
        /// </summary>
        public bool AddEntryInPendingXMLFile(string emailId, string fullFilePath, string reportTitle, string body)
        {


            try
            {


                if (body != "")
                {



                    if (reportTitle == "") reportTitle = "Error Report";

                    TestMailImport cl = new TestMailImport();
                    ImportXmlData.PendingMailXML pendingMailXML = new ImportXmlData.PendingMailXML();
                    ImportXmlData importXmlData = new ImportXmlData();
                    // ID and ScheduledDateTime get the same text: the current local time in the
                    // current culture's default format.
                    pendingMailXML.ID = DateTime.Now.ToString();
                    pendingMailXML.ScheduledDateTime = DateTime.Now.ToString();
                    pendingMailXML.MailFrom = SMTPUSERID;
                    pendingMailXML.MailTo = emailId;
                    pendingMailXML.MailCC = "";
                    pendingMailXML.MailBCC = "";
                    pendingMailXML.MailImportance = "NORMAL";
                    pendingMailXML.MailSubjet = reportTitle;
                    pendingMailXML.MailBody = body;
                    // The record asks for HTML body delivery with no CC, BCC, attachments or zip,
                    // and SentOn is left empty.
                    pendingMailXML.MailAs = "BODY";
                    pendingMailXML.MailBodyFormat = "HTML";
                    pendingMailXML.MailAttachmentsPath = "";
                    pendingMailXML.SentOn = "";
                    pendingMailXML.ZipAttachement = "";

                    txtToDt.WriteToLogFile("LOG File Mail Body - ", body);
                    txtToDt.WriteToLogFile("Befor write mail details in Pending.xml file - ", "");
                    importXmlData.insertXmlNodePendingMail(SAPLMAILERPATH, pendingMailXML);
                    txtToDt.WriteToLogFile("After write mail details in Pending.xml file - ", "");
                }
                return true;
            }
            catch (Exception ex)
            {
                txtToDt.WriteToLogFile("Error Mail Not Sent to " + emailId + " at " + DateTime.Now.ToString(), (ex.InnerException ?? ex).ToString());
                txtToDt.WriteToAppLogFile("Error  Mail Not Sent to " + emailId + " at " + DateTime.Now.ToString(), (ex.InnerException ?? ex).Message);
                return false;
            }

        }



        /// <summary>
        /// Yields each calendar date from from to thru, both included, at midnight and ignoring the
        /// time of day. A range that spans four calendar days yields four values; a from later than
        /// thru yields nothing.
        /// </summary>
        public IEnumerable<DateTime> EachDay(DateTime from, DateTime thru)
        {
            for (var day = from.Date; day.Date <= thru.Date; day = day.AddDays(1))
                yield return day;
        }
        /// <summary>
        /// For CSV files only, parses the file and writes verified copies into VERIFIEDFOLDERPATH,
        /// named selection_id_yyyyMMdd_hash.txt. Bill files (BL) are split into one fixed-width
        /// file per voucher date; other selections are copied whole under today's date. For any
        /// other FILETYPE the method does nothing.
        /// </summary>
        private void splitFileDaywiseNewNamingBILL(string FOLDERPATH, string filename, string DIST_ID, DataTable dtCommon, string selection)
        {

            if (FILETYPE.ToUpper() == "CSV")
            {

                string recordString = "";
                string md5Hashcode = "";
                string allRows = "";
                txtToDt.WriteToLogFile("splitFileDaywiseNewNamingBILL ", " called ");
                // Only OS and CL get an ini setup; BL goes straight to reading.
                if (selection == "OS") txtToDt.iniFileCreationOSCSV(FOLDERPATH, filename, FIELDSEPARATOR);
                else if (selection == "CL")
                {
                    if (ClosingStockFileFormat.ToUpper().Equals("FORMAT2"))
                        txtToDt.iniFileCreationCLCSVFormat2(FOLDERPATH, filename, FIELDSEPARATOR);
                    else
                        txtToDt.iniFileCreationCLCSV(FOLDERPATH, filename, FIELDSEPARATOR);
                }
                DataTable dtNewTable;

                string _Encoding = "";
                using (r = new StreamReader(FOLDERPATH + "/" + filename, Encoding.GetEncoding(1252)))
                {
                    r.ReadToEnd();

                    _Detected = r.CurrentEncoding;
                    _Encoding = _Detected.WebName;
                }
                r.Close();
                r.Dispose();

                // Unlike the validators, a file whose byte order mark changed the encoding is
                // still read, using the Unicode variant of the parser.
                if (_Encoding == "Windows-1252")
                {
                    dtNewTable = txtToDt.ReadCSVToTable(FOLDERPATH, filename, selection, DISTDATEFORMAT);
                }
                else
                {
                    dtNewTable = txtToDt.ReadCSVToTableUNICODE(FOLDERPATH, filename, selection, DISTDATEFORMAT);
                }

                if (selection == "BL")
                {



                    // Drops up to three leading rows that lack a voucher number or date, but only
                    // when the table has more than two rows. Each pass checks whichever row is now
                    // first.
                    if (dtNewTable.Rows.Count > 2)
                    {

                        for (int j = 0; j <= 2; j++)
                        {
                            if (dtNewTable.Rows.Count > 0)
                                if (dtNewTable.Rows[0]["Vouchernumber"].ToString() == "" || dtNewTable.Rows[0]["VoucherDate"].ToString() == "")
                                    dtNewTable.Rows.Remove(dtNewTable.Rows[0]);
                        }
                    }
                    // Likewise drops up to three trailing rows without a voucher number or date,
                    // whatever the row count.
                    if (dtNewTable.Rows.Count > 0)
                    {
                        for (int j = 0; j <= 2; j++)
                        {
                            if (dtNewTable.Rows.Count > 0)
                                if (dtNewTable.Rows[dtNewTable.Rows.Count - 1]["Vouchernumber"].ToString() == "" || dtNewTable.Rows[dtNewTable.Rows.Count - 1]["VoucherDate"].ToString() == "")
                                    dtNewTable.Rows.Remove(dtNewTable.Rows[dtNewTable.Rows.Count - 1]);
                        }
                    }
                    filename = filename.Substring(0, filename.IndexOf('.'));
                    if (!Directory.Exists(VERIFIEDFOLDERPATH))
                    {
                        Directory.CreateDirectory(VERIFIEDFOLDERPATH);
                    }

                    if (dtNewTable.Rows.Count > 0)
                    {
                        // The temporary DateStr column holds each voucherdate as a DateTime so
                        // Compute can find the range. It is removed before any row is written, so
                        // column positions still match dtCommon.
                        dtNewTable.Columns.Add("DateStr", typeof(DateTime));


                        foreach (DataRow dr in dtNewTable.Rows)
                        {

                            // voucherdate is read by position as dd/MM/yyyy: characters 0-1 are
                            // the day, 3-4 the month and 6-9 the year. A shorter value throws
                            // here.
                            DateTime tDate = new DateTime(Convert.ToInt32(dr["voucherdate"].ToString().Substring(6, 4), 10),
                                Convert.ToInt32(dr["voucherdate"].ToString().Substring(3, 2), 10), Convert.ToInt32(dr["voucherdate"].ToString().Substring(0, 2), 10));

                            dr["DateStr"] = tDate;

                        }
                        // The earliest and latest dates are formatted as dd/MMM/yyyy text and
                        // parsed back below. That text is never empty, so both Parse calls always
                        // run.
                        DateTime dFromDate = Convert.ToDateTime(dtNewTable.Compute("MIN(DateStr)", "").ToString());
                        string strFromDate = dFromDate.ToString("dd/MMM/yyyy");
                        DateTime dToDate = Convert.ToDateTime(dtNewTable.Compute("MAX(DateStr)", "").ToString());
                        string strToDate = dToDate.ToString("dd/MMM/yyyy");
                        dtNewTable.Columns.Remove("DateStr");

                        DateTime FromDate = new DateTime();
                        DateTime ToDate = new DateTime();

                        if (strFromDate != "")
                        {
                            FromDate = DateTime.Parse(strFromDate);
                        }
                        if (strToDate != "")
                        {
                            ToDate = DateTime.Parse(strToDate);
                        }

                        // Every date from the earliest to the latest voucher date gets a file; a
                        // date with no vouchers gets an empty one.
                        foreach (DateTime day in EachDay(FromDate, ToDate))
                        {

                            DirectoryInfo TargetFolder = new DirectoryInfo(VERIFIEDFOLDERPATH);
                            // The id goes through int.Parse, so leading zeros are dropped (007
                            // becomes 7) and a non-numeric DIST_ID throws.
                            FileInfo[] MatchFiles = TargetFolder.GetFiles(selection + "_" + (int.Parse(DIST_ID).ToString()) + "_" + day.Date.ToString("yyyyMMdd") + "_*" + ".txt");

                            // If hashed files already exist for the same type, id and date, only
                            // the first match is deleted before the unhashed file is created
                            // again.
                            if (MatchFiles.Length == 0)
                            {
                                streamWriter = new StreamWriter(new FileStream(VERIFIEDFOLDERPATH + "\\" + selection + "_" + (int.Parse(DIST_ID).ToString()) + "_" + day.Date.ToString("yyyyMMdd") + ".txt", FileMode.Create));
                            }
                            else
                            {
                                File.Delete(VERIFIEDFOLDERPATH + "\\" + MatchFiles[0].Name);
                                streamWriter = new StreamWriter(new FileStream(VERIFIEDFOLDERPATH + "\\" + selection + "_" + (int.Parse(DIST_ID).ToString()) + "_" + day.Date.ToString("yyyyMMdd") + ".txt", FileMode.Create));
                            }

                            // Rows are chosen by comparing the voucherdate text with the day
                            // formatted as dd/MM/yyyy, so only values laid out exactly that way
                            // match. They are ordered by voucher number.
                            DataRow[] rows = dtNewTable.Select(" voucherdate = '" + day.Date.ToString("dd/MM/yyyy", CultureInfo.InvariantCulture) + "'", "vouchernumber ASC,voucherdate ASC");

                            foreach (DataRow rw in rows)
                            {

                                for (int j = 0; j < dtCommon.Rows.Count; j++)
                                {
                                    // Each field is padded to its dtCommon WIDTH to form a
                                    // fixed-width record. PadRight does not cut longer values, so
                                    // these push later fields to the right.
                                    recordString = recordString + rw[j].ToString().PadRight((int.Parse(dtCommon.Rows[j]["WIDTH"].ToString())));
                                }
                                streamWriter.WriteLine(recordString);
                                // allRows collects the records without line breaks, so the hash
                                // covers the joined records rather than the written file text.
                                allRows = allRows + recordString;
                                recordString = "";
                            }

                            streamWriter.Close();
                            // The writer is closed before the file is renamed. The MD5 of the
                            // day's records, from getMd5Hash, becomes the last part of the final
                            // name.
                            md5Hashcode = getMd5Hash(allRows);
                            File.Move(VERIFIEDFOLDERPATH + "\\" + selection + "_" + (int.Parse(DIST_ID).ToString()) + "_" + day.Date.ToString("yyyyMMdd") + ".txt", VERIFIEDFOLDERPATH + "\\" + selection + "_" + (int.Parse(DIST_ID).ToString()) + "_" + day.Date.ToString("yyyyMMdd") + "_" + md5Hashcode + ".txt");
                            allRows = "";
                        }
                      
                    }
                   
                }
                else
                {

                    // Other selections drop up to three leading rows with a blank CODE (only when
                    // there are more than two rows) and up to three trailing ones.
                    if (dtNewTable.Rows.Count > 2)
                    {
                        for (int j = 0; j <= 2; j++)
                        {
                            if (dtNewTable.Rows.Count > 0)
                                if (dtNewTable.Rows[0]["CODE"].ToString() == "") dtNewTable.Rows.Remove(dtNewTable.Rows[0]);
                        }
                    }
                    if (dtNewTable.Rows.Count > 0)
                    {
                        for (int j = 0; j <= 2; j++)
                        {
                            if (dtNewTable.Rows.Count > 0)
                                if (dtNewTable.Rows[dtNewTable.Rows.Count - 1]["CODE"].ToString() == "") dtNewTable.Rows.Remove(dtNewTable.Rows[dtNewTable.Rows.Count - 1]);
                        }
                    }

                    filename = filename.Substring(0, filename.IndexOf('.'));
                    if (!Directory.Exists(VERIFIEDFOLDERPATH))
                    {
                        Directory.CreateDirectory(VERIFIEDFOLDERPATH);
                    }

                    // The cleaned table only decides whether a copy is made. The copied file is
                    // the .txt file in FOLDERPATH with the same base name, hashed over its whole
                    // text, and it overwrites any same-named file under today's date.
                    if (dtNewTable.Rows.Count > 0)
                    {

                        StreamReader rd = File.OpenText(FOLDERPATH + "\\" + filename + ".txt");
                        recordString = rd.ReadToEnd();
                        rd.Close();
                        md5Hashcode = getMd5Hash(recordString);
                        File.Copy(FOLDERPATH + "\\" + filename + ".txt", VERIFIEDFOLDERPATH + "\\" + selection + "_" + (int.Parse(DIST_ID).ToString()) + "_" + DateTime.Today.Date.ToString("yyyyMMdd") + "_" + md5Hashcode + ".txt", true);
                        allRows = "";
                    }


                }

            }
        }
    }
}
