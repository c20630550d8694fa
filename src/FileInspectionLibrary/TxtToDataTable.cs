using System;
using System.Collections.Generic;
using System.Data;
using System.Globalization;
using System.IO;
using System.Text;

namespace FileInspectionLibrary
{
    /// <summary>
    /// Reads the distributors' delimited text files into DataTables and writes the program's log
    /// files. An iniFileCreation... call writes the layout of a file type into schema.ini beside
    /// the file and remembers that layout and the field separator for the reads of that file.
    /// Every column of a read table is a string column named by the layout; a row with more fields
    /// than the layout adds columns COL11, COL12 and so on, so the table's column count shows it.
    /// </summary>
    public class TxtToDataTable
    {
        // The text qualifier around field values (COLUMNSEPARATOR of the settings).
        public string delimiter = "\"";
        public bool IsCustomerLinkWithoutLocation;

        // Set by each read from a first line DATERANGE,"<from>","<to>". The DateRange pair keeps
        // the dates as written; the File pair holds them as dd/MMM/yyyy. Without that line all four
        // are empty and isDateRange is false.
        public string strDateRangeFromDate = "";
        public string strDateRangeToDate = "";
        public string strFileFromDate = "";
        public string strFileToDate = "";
        public bool isDateRange;

        private const string CommonDateFormat = "dd/MMM/yyyy";
        private static readonly object logLock = new object();

        private static readonly string[] TransactionLayout = { "vouchernumber", "voucherdate", "vendorcode", "productcode", "salequantity", "freequantity", "chalannumber", "chalandate", "packing", "prst" };
        private static readonly string[] MasterLayout = { "CODE", "NAME", "COL3", "COL4" };
        // Format 2 closing stock carries the date the stock was taken, after NAME.
        private static readonly string[] ClosingStockFormat2Layout = { "CODE", "NAME", "STOCKDATE", "COL4", "COL5" };
        private static readonly string[] BillLayout = { "vouchernumber", "voucherdate", "COL3", "COL4" };

        // Layout and field separator of each file, by its full path.
        private Dictionary<string, string[]> fileLayouts = new Dictionary<string, string[]>();
        private Dictionary<string, string> fileSeparators = new Dictionary<string, string>();
        private string lastFieldSeparator = ",";
        private bool lastFileBlankWithDateRange;

        #region Logs

        public void WriteToLogFile(string caption, string text)
        {
            AppendToLog("Log", caption.Trim() + " " + text);
        }

        public void WriteToAppLogFile(string caption, string text)
        {
            AppendToLog("AppLog", caption.Trim() + " " + text);
        }

        public void WriteToConsolidatedLogFile(string caption, string text)
        {
            AppendToLog("ConsolidatedLog", caption.Trim() + " " + text);
        }

        /// <summary>
        /// Appends a timestamped line to Log/&lt;prefix&gt;_&lt;yyyyMMdd&gt;.txt in the program's
        /// folder. A failure to write is ignored.
        /// </summary>
        internal static void AppendToLog(string prefix, string text)
        {
            try
            {
                string logFolder = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Log");
                string logPath = Path.Combine(logFolder, prefix + "_" + DateTime.Now.ToString("yyyyMMdd") + ".txt");
                string line = DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss", CultureInfo.InvariantCulture) + " " + text + Environment.NewLine;
                lock (logLock)
                {
                    Directory.CreateDirectory(logFolder);
                    File.AppendAllText(logPath, line);
                }
            }
            catch (Exception)
            {
            }
        }

        #endregion

        #region schema.ini

        public void iniFileCreationADCSV(string folderPath, string fileName, string fieldSeparator)
        {
            WriteSchema(folderPath, fileName, fieldSeparator, MasterLayout);
        }

        public void iniFileCreationPRCSV(string folderPath, string fileName, string fieldSeparator)
        {
            WriteSchema(folderPath, fileName, fieldSeparator, MasterLayout);
        }

        public void iniFileCreationOSCSV(string folderPath, string fileName, string fieldSeparator)
        {
            WriteSchema(folderPath, fileName, fieldSeparator, MasterLayout);
        }

        public void iniFileCreationINCSV(string folderPath, string fileName, string fieldSeparator)
        {
            WriteSchema(folderPath, fileName, fieldSeparator, TransactionLayout);
        }

        public void iniFileCreationDNCSV(string folderPath, string fileName, string fieldSeparator)
        {
            WriteSchema(folderPath, fileName, fieldSeparator, TransactionLayout);
        }

        public void iniFileCreationRTCSV(string folderPath, string fileName, string fieldSeparator)
        {
            WriteSchema(folderPath, fileName, fieldSeparator, TransactionLayout);
        }

        public void iniFileCreationCOMDNCSV(string folderPath, string fileName, string fieldSeparator)
        {
            WriteSchema(folderPath, fileName, fieldSeparator, TransactionLayout);
        }

        public void iniFileCreationCLCSV(string folderPath, string fileName, string fieldSeparator)
        {
            WriteSchema(folderPath, fileName, fieldSeparator, MasterLayout);
        }

        public void iniFileCreationCLCSVFormat2(string folderPath, string fileName, string fieldSeparator)
        {
            WriteSchema(folderPath, fileName, fieldSeparator, ClosingStockFormat2Layout);
        }

        public void iniFileCreationBILLCSV(string folderPath, string fileName, string fieldSeparator)
        {
            WriteSchema(folderPath, fileName, fieldSeparator, BillLayout);
        }

        /// <summary>
        /// The sales layout with the comma separator.
        /// </summary>
        public void iniFileCreationIN(string folderPath, string fileName)
        {
            WriteSchema(folderPath, fileName, ",", TransactionLayout);
        }

        private void WriteSchema(string folderPath, string fileName, string fieldSeparator, string[] columns)
        {
            if (string.IsNullOrEmpty(fieldSeparator))
                fieldSeparator = ",";
            string filePath = Path.Combine(folderPath, fileName);
            fileLayouts[filePath] = columns;
            fileSeparators[filePath] = fieldSeparator;
            lastFieldSeparator = fieldSeparator;

            StringBuilder schema = new StringBuilder();
            schema.AppendLine("[" + fileName + "]");
            schema.AppendLine("ColNameHeader=False");
            schema.AppendLine("Format=Delimited(" + fieldSeparator + ")");
            schema.AppendLine("MaxScanRows=0");
            schema.AppendLine("CharacterSet=ANSI");
            for (int i = 0; i < columns.Length; i++)
            {
                schema.AppendLine("Col" + (i + 1) + "=" + columns[i] + " Text");
            }
            try
            {
                File.WriteAllText(Path.Combine(folderPath, "schema.ini"), schema.ToString());
            }
            catch (Exception ex)
            {
                WriteToLogFile("iniFileCreation ", fileName + " : " + ex.Message);
            }
        }

        private static string[] LayoutOf(string typeCode)
        {
            switch (typeCode)
            {
                case "AD":
                case "PR":
                case "OS":
                case "CL":
                    return MasterLayout;
                case "BL":
                    return BillLayout;
                default:
                    return TransactionLayout;
            }
        }

        #endregion

        #region Reading

        /// <summary>
        /// Reads a file without a byte-order mark as code page 1252. Returns null when the file
        /// cannot be read.
        /// </summary>
        public DataTable ReadCSVToTable(string folderPath, string fileName, string typeCode, string dateFormat)
        {
            return ReadDelimitedFile(folderPath, fileName, typeCode, dateFormat, Encoding.GetEncoding(1252));
        }

        /// <summary>
        /// Reads a file by its byte-order mark (UTF-8, UTF-16); a file without one is read as
        /// UTF-16. Returns null when the file cannot be read.
        /// </summary>
        public DataTable ReadCSVToTableUNICODE(string folderPath, string fileName, string typeCode, string dateFormat)
        {
            return ReadDelimitedFile(folderPath, fileName, typeCode, dateFormat, Encoding.Unicode);
        }

        /// <summary>
        /// Reads a file by its byte-order mark, or as code page 1252 without one. Returns null when
        /// the file cannot be read.
        /// </summary>
        public DataTable returnTable(string folderPath, string fileName, string distId, string typeCode, string dateFormat)
        {
            return ReadDelimitedFile(folderPath, fileName, typeCode, dateFormat, Encoding.GetEncoding(1252));
        }

        /// <summary>
        /// The DATERANGE "from" date, as written, of the last file read when that file held the
        /// DATERANGE line and no data rows; otherwise "".
        /// </summary>
        public string GetBlankFileFromDate()
        {
            return lastFileBlankWithDateRange ? strDateRangeFromDate : "";
        }

        /// <summary>
        /// The DATERANGE "to" date, as written, of the last file read when that file held the
        /// DATERANGE line and no data rows; otherwise "".
        /// </summary>
        public string GetBlankFileToDate()
        {
            return lastFileBlankWithDateRange ? strDateRangeToDate : "";
        }

        private DataTable ReadDelimitedFile(string folderPath, string fileName, string typeCode, string dateFormat, Encoding encoding)
        {
            strDateRangeFromDate = "";
            strDateRangeToDate = "";
            strFileFromDate = "";
            strFileToDate = "";
            isDateRange = false;
            lastFileBlankWithDateRange = false;

            string filePath = Path.Combine(folderPath, fileName);
            string[] columns;
            string fieldSeparator;
            if (!fileLayouts.TryGetValue(filePath, out columns))
                columns = LayoutOf(typeCode);
            if (!fileSeparators.TryGetValue(filePath, out fieldSeparator))
                fieldSeparator = lastFieldSeparator;

            List<string> lines = new List<string>();
            try
            {
                using (StreamReader reader = new StreamReader(filePath, encoding, true))
                {
                    string line;
                    while ((line = reader.ReadLine()) != null)
                    {
                        lines.Add(line);
                    }
                }
            }
            catch (Exception ex)
            {
                WriteToLogFile("ReadCSVToTable ", fileName + " : " + ex.Message);
                return null;
            }

            DataTable table = new DataTable();
            foreach (string column in columns)
            {
                table.Columns.Add(column, typeof(string));
            }

            for (int i = 0; i < lines.Count; i++)
            {
                if (lines[i].Trim() == "")
                    continue;
                List<string> fields = SplitLine(lines[i], fieldSeparator, delimiter);
                if (i == 0 && fields[0].Trim().ToUpper() == "DATERANGE")
                {
                    SetDateRange(fields, dateFormat);
                    continue;
                }
                while (table.Columns.Count < fields.Count)
                {
                    table.Columns.Add("COL" + (table.Columns.Count + 1), typeof(string));
                }
                DataRow row = table.NewRow();
                for (int c = 0; c < table.Columns.Count; c++)
                {
                    row[c] = c < fields.Count ? fields[c] : "";
                }
                table.Rows.Add(row);
            }

            lastFileBlankWithDateRange = isDateRange && table.Rows.Count == 0;
            return table;
        }

        private void SetDateRange(List<string> fields, string dateFormat)
        {
            isDateRange = true;
            strDateRangeFromDate = fields.Count > 1 ? fields[1].Trim() : "";
            strDateRangeToDate = fields.Count > 2 ? fields[2].Trim() : "";
            strFileFromDate = ToCommonDate(strDateRangeFromDate, dateFormat);
            strFileToDate = ToCommonDate(strDateRangeToDate, dateFormat);
        }

        /// <summary>
        /// The date in dd/MMM/yyyy, or "" when it does not fit dateFormat.
        /// </summary>
        private static string ToCommonDate(string value, string dateFormat)
        {
            DateTime date;
            bool parsed;
            if (string.IsNullOrEmpty(dateFormat))
                parsed = DateTime.TryParse(value, CultureInfo.InvariantCulture, DateTimeStyles.None, out date);
            else
                parsed = DateTime.TryParseExact(value, dateFormat, CultureInfo.InvariantCulture, DateTimeStyles.None, out date);
            return parsed ? date.ToString(CommonDateFormat, CultureInfo.InvariantCulture) : "";
        }

        /// <summary>
        /// Splits a line at the field separator, except inside the text qualifier. A doubled
        /// qualifier inside a qualified value stands for one qualifier character.
        /// </summary>
        private static List<string> SplitLine(string line, string fieldSeparator, string qualifier)
        {
            List<string> fields = new List<string>();
            StringBuilder field = new StringBuilder();
            bool hasQualifier = !string.IsNullOrEmpty(qualifier);
            bool inQualifier = false;
            int i = 0;
            while (i < line.Length)
            {
                if (hasQualifier && IsAt(line, i, qualifier))
                {
                    if (inQualifier && IsAt(line, i + qualifier.Length, qualifier))
                    {
                        field.Append(qualifier);
                        i += qualifier.Length * 2;
                    }
                    else
                    {
                        inQualifier = !inQualifier;
                        i += qualifier.Length;
                    }
                }
                else if (!inQualifier && IsAt(line, i, fieldSeparator))
                {
                    fields.Add(field.ToString());
                    field.Length = 0;
                    i += fieldSeparator.Length;
                }
                else
                {
                    field.Append(line[i]);
                    i++;
                }
            }
            fields.Add(field.ToString());
            return fields;
        }

        private static bool IsAt(string text, int index, string token)
        {
            return index + token.Length <= text.Length && string.CompareOrdinal(text, index, token, 0, token.Length) == 0;
        }

        #endregion
    }
}
