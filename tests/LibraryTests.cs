/*
 * Tests the library classes directly, without a whole pass. Each test instance gets its own
 * temporary folder from the constructor, which Dispose deletes. Input files are written there in
 * code page 1252 unless a test passes another encoding. The tests then drive MainForm or
 * TxtToDataTable. MainForm keeps its settings in private fields, so Set fills them by reflection
 * before a validator call and Get reads results back afterwards. Column layouts are read from the
 * installation's settings XML by Layout, so files are checked against the same tables a pass uses.
 */
using System;
using System.Data;
using System.IO;
using System.Reflection;
using System.Text;
using FileInspectionLibrary;
using Xunit;

namespace FileInspection.Tests
{
    /// <summary>
    /// The text-file reader through the validators that call it, the DATERANGE header, and the
    /// DistSettings.xml encryption.
    /// </summary>
    public class LibraryTests : IDisposable
    {
        /// <summary>
        /// xUnit builds a new instance for every test, so each test gets its own folder, named with
        /// the first 8 hex digits of a new GUID. Repeated or parallel runs therefore never share a
        /// schema.ini or a data file.
        /// </summary>
        readonly string dir = Path.Combine(Path.GetTempPath(), "fi-lib-" + Guid.NewGuid().ToString("N").Substring(0, 8));

        public LibraryTests()
        {
            Directory.CreateDirectory(dir);
        }

        public void Dispose()
        {
            // The recursive delete also removes what the code under test writes beside the inputs,
            // such as schema.ini.
            Directory.Delete(dir, true);
        }

        internal static void Set(object form, string field, object value)
        {
            // GetField finds only a non-public instance field with this exact name. A misspelled
            // or public field gives null, and the call then fails with a NullReferenceException
            // instead of setting nothing.
            form.GetType().GetField(field, BindingFlags.Instance | BindingFlags.NonPublic).SetValue(form, value);
        }

        internal static object Get(object form, string field)
        {
            // Same lookup as Set. A wrong field name fails here and does not return null.
            return form.GetType().GetField(field, BindingFlags.Instance | BindingFlags.NonPublic).GetValue(form);
        }

        static DataTable Layout(string tableName)
        {
            DataSet settings = new DataSet();
            // The settings XML is read again on every call, and the named table is returned. The
            // DataTableCollection name indexer gives null for a table the XML lacks.
            settings.ReadXml(Path.Combine(Installation.Root, "src", Installation.Alias + "_Settings.xml"));
            return settings.Tables[tableName];
        }

        MainForm RetailerValidator()
        {
            // This mirrors a distributor's settings: a comma between fields, a double quote around
            // values, and dd/MM/yyyy dates. distName prefixes each error message, as in "Dist One:
            // Invalid no. of Columns ..." below.
            MainForm form = new MainForm();
            Set(form, "FIELDSEPARATOR", ",");
            Set(form, "COLUMNSEPARATOR", "\"");
            Set(form, "DISTDATEFORMAT", "dd/MM/yyyy");
            Set(form, "distName", "Dist One");
            return form;
        }

        void Write(string name, string text, Encoding encoding = null)
        {
            // Code page 1252 stores é as one byte and writes no byte order mark. The BOM test
            // passes UTF8Encoding(true) to get one.
            File.WriteAllText(Path.Combine(dir, name), text, encoding ?? Encoding.GetEncoding(1252));
        }

        [Fact]
        public void RetailerFileWithQuotedSeparatorsIsValid()
        {
            // Row 1 has a comma inside a quoted NAME and an empty last field. Row 2 has doubled
            // quotes, which must come back as literal quotes in Café "Two". Both rows have four
            // fields.
            Write("DEMO_D1_RETAILER.csv", "\"C1\",\"Shop, Main Road\",\"Town\",\"\"\r\n\"C2\",\"Caf\u00e9 \"\"Two\"\"\",\"\",\"x\"\r\n");
            MainForm form = RetailerValidator();

            // Besides returning true, the validator fills the private dtRETAILER table and writes
            // schema.ini into dir.
            Assert.True(form.validateADPRFileCSV(dir, "", "DEMO_D1_RETAILER.csv", Layout("RETAILER"), "AD"));

            DataTable retailers = (DataTable)Get(form, "dtRETAILER");
            Assert.Equal("Shop, Main Road", retailers.Rows[0]["NAME"]);
            Assert.Equal("Caf\u00e9 \"Two\"", retailers.Rows[1]["NAME"]);
            // The schema.ini gets a section headed by the file's name.
            Assert.Contains("[DEMO_D1_RETAILER.csv]", File.ReadAllText(Path.Combine(dir, "schema.ini")));
        }

        [Fact]
        public void RetailerFileWithAnExtraColumnOrABlankCodeIsInvalid()
        {
            // Five fields, one more than the RETAILER layout.
            Write("DEMO_D1_RETAILER.csv", "\"C1\",\"Shop\",\"Town\",\"\",\"extra\"\r\n");
            MainForm form = RetailerValidator();

            Assert.False(form.validateADPRFileCSV(dir, "", "DEMO_D1_RETAILER.csv", Layout("RETAILER"), "AD"));
            // The reason is collected in MailErrorBody, prefixed by distName.
            Assert.Contains("Dist One: Invalid no. of Columns in DEMO_D1_RETAILER.csv", (string)Get(form, "MailErrorBody"));

            // Only row 2 is faulty: its first field, the code, is blank. The file is checked as
            // type PR against the PRODUCT layout, using the same form.
            Write("DEMO_D1_PRODUCT.csv", "\"P1\",\"Soap\",\"\",\"\"\r\n\"\",\"Oil\",\"\",\"\"\r\n\"P3\",\"Tea\",\"\",\"\"\r\n");
            Assert.False(form.validateADPRFileCSV(dir, "", "DEMO_D1_PRODUCT.csv", Layout("PRODUCT"), "PR"));
        }

        [Fact]
        public void FileWithAByteOrderMarkIsRejectedAsUnicode()
        {
            // UTF8Encoding(true) puts the UTF-8 byte order mark before otherwise plain ASCII text,
            // and that alone makes the file fail.
            Write("DEMO_D1_RETAILER.csv", "\"C1\",\"Shop\",\"\",\"\"\r\n", new UTF8Encoding(true));
            MainForm form = RetailerValidator();

            Assert.False(form.validateADPRFileCSV(dir, "", "DEMO_D1_RETAILER.csv", Layout("RETAILER"), "AD"));
        }

        [Fact]
        public void DateRangeLineIsTheHeaderOfATransactionFile()
        {
            // s.csv has a DATERANGE header and one ten-field row. blank.csv has the header only.
            Write("s.csv", "DATERANGE,\"01/03/2026\",\"31/03/2026\"\r\n\"V1\",\"05/03/2026\",\"C1\",\"P1\",\"5\",\"0\",\"CH1\",\"05/03/2026\",\"12\",\"100.5\"\r\n");
            Write("blank.csv", "DATERANGE,\"02/03/2026\",\"03/03/2026\"\r\n");
            TxtToDataTable reader = new TxtToDataTable();
            // delimiter is the quote character. The field separator goes to iniFileCreationINCSV
            // instead.
            reader.delimiter = "\"";

            // The test writes schema.ini for each file before reading it, and does the same for
            // blank.csv below.
            reader.iniFileCreationINCSV(dir, "s.csv", ",");
            DataTable sales = reader.ReadCSVToTable(dir, "s.csv", "IN", "dd/MM/yyyy");
            // The DATERANGE line is kept out of the rows. The one data row has ten columns, and
            // the last one is named prst.
            Assert.Equal(1, sales.Rows.Count);
            Assert.Equal(10, sales.Columns.Count);
            Assert.Equal("100.5", sales.Rows[0]["prst"]);
            Assert.True(reader.isDateRange);
            // The range dates come back in dd/MMM/yyyy form, so 01/03/2026 becomes 01/Mar/2026.
            // The blank-file from-date stays empty because the file has rows.
            Assert.Equal("01/Mar/2026", reader.strFileFromDate);
            Assert.Equal("31/Mar/2026", reader.strFileToDate);
            Assert.Equal("", reader.GetBlankFileFromDate());

            // A header-only file gives zero rows. Its range is kept exactly as written
            // (02/03/2026, not 02/Mar/2026) in the blank-file getters.
            reader.iniFileCreationINCSV(dir, "blank.csv", ",");
            Assert.Equal(0, reader.ReadCSVToTable(dir, "blank.csv", "IN", "dd/MM/yyyy").Rows.Count);
            Assert.Equal("02/03/2026", reader.GetBlankFileFromDate());
            Assert.Equal("03/03/2026", reader.GetBlankFileToDate());

            // A missing file gives null and also clears the isDateRange flag that earlier reads
            // set.
            Assert.Null(reader.ReadCSVToTable(dir, "missing.csv", "IN", "dd/MM/yyyy"));
            Assert.False(reader.isDateRange);
        }

        [Fact]
        public void DistSettingsEncryptionRoundTrip()
        {
            // The file keeps its XML declaration and CRLF, so the round trip is checked byte for
            // byte.
            string path = Path.Combine(dir, "DistSettings.xml");
            string plain = "<?xml version=\"1.0\"?>\r\n<NewDataSet><DistSettings><FOLDERPATH>/data/in</FOLDERPATH></DistSettings></NewDataSet>";
            File.WriteAllText(path, plain);
            EncryptDecrypt enden = new EncryptDecrypt();

            // Decrypting a file that is not encrypted leaves it as it is.
            enden.SetDecryptSchedular(path);
            Assert.Equal(plain, File.ReadAllText(path));

            // After encryption even the tag names can't be read in the text.
            enden.SetEncryptSchedular(path);
            string secret = File.ReadAllText(path);
            Assert.DoesNotContain("FOLDERPATH", secret);
            // A second encryption leaves the file unchanged, so it never encrypts twice.
            enden.SetEncryptSchedular(path);
            Assert.Equal(secret, File.ReadAllText(path));

            // Decrypting restores the exact original text.
            enden.SetDecryptSchedular(path);
            Assert.Equal(plain, File.ReadAllText(path));
        }

        [Fact]
        public void PendingMailIsQueuedInThePendingXml()
        {
            // Pending.xml is written into SAPLMAILERPATH, and SMTPUSERID becomes the sender of
            // each queued mail.
            MainForm form = new MainForm();
            Set(form, "SAPLMAILERPATH", dir);
            Set(form, "SMTPUSERID", "inspection@example.com");

            // An empty subject is stored as "Error Report".
            Assert.True(form.AddEntryInPendingXMLFile("a@example.com", "", "", "<b>Invalid file</b>"));
            // A call with an empty body still returns true, but the count below shows nothing was
            // queued for it.
            Assert.True(form.AddEntryInPendingXMLFile("b@example.com", "", "Nothing", ""));

            DataSet pending = new DataSet();
            pending.ReadXml(Path.Combine(dir, "Pending.xml"));
            DataTable mails = pending.Tables["PendingMail"];
            Assert.Equal(1, mails.Rows.Count);
            Assert.Equal("a@example.com", mails.Rows[0]["MailTo"]);
            // The column name MailSubjet is used as the program writes it.
            Assert.Equal("Error Report", mails.Rows[0]["MailSubjet"]);
            Assert.Equal("<b>Invalid file</b>", mails.Rows[0]["MailBody"]);
            Assert.Equal("inspection@example.com", mails.Rows[0]["MailFrom"]);
        }
    }
}
