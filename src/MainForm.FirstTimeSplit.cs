/*
 * Exports a year of sales, purchase and other-transaction rows from the database into one CSV file
 * per day, renames each day file to carry a hash of its records, and moves the matching source
 * files from the input folder to the whole-file folder. Settings.xml is read first because it
 * supplies the folders, separators, financial-year start and per-type column tables used by every
 * later step. A reader over the active distributors' file-type settings then drives the work. Each
 * row's FileSequence selects sales, purchase, other-transaction, retailer or product handling.
 * Retailer and product files are not built from the database: existing source files are validated
 * and split daywise by other MainForm methods. Exports run on conn1 while conn stays busy with
 * that reader, and form fields such as streamWriter, di and DIST_ID are shared across the steps.
 * RunningInstance separately looks for another process of the same program that counts as the same
 * installation.
 */
using System;
using System.Data;
using System.Linq;
using System.Windows.Forms;
using System.Security.Cryptography;
using System.IO;
using System.Data.Odbc;
using System.Diagnostics;
using System.Security.Principal;
using System.Security.AccessControl;
using FileInspectionLibrary;
using System.Runtime.InteropServices;
using System.Media;
using CLImport;
using MonitoringProcess;
using Ionic.Zip;


namespace FileInspection
{
    public partial class MainForm : Form
    {

        #region splitFileDaywiseFromDBaseFirstTime
        /// <summary>
        /// Needs conn and conn1 to be usable ODBC connections. Any exception ends the whole run:
        /// later distributor rows are skipped and the day already in progress keeps its unhashed
        /// name. Both connections are closed on exit.
        /// </summary>
        private void splitFileDaywiseFromDBaseFirstTime()
        {
            try
            {
                txtToDt.WriteToLogFile("splitFileDaywiseFromDBaseFirstTime ", "Create daywise files from database Started");

                // A non-empty IFIToolEXEPath means Settings.xml is read from that folder;
                // otherwise the path in settingsFilePath is used.
                if (IFIToolEXEPath != "")
                    dsXML.ReadXml(IFIToolEXEPath + "\\Settings.xml");
                else
                    dsXML.ReadXml(settingsFilePath);
                // Each table is fetched by name, so a table missing from the XML leaves its field
                // null. The SALES, PURCHASE and OTHERTRANSACTION tables are used later only for
                // their row counts, which set how many query columns go into each record.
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

                // Only the first row of Settings is read. An empty table throws here, and the
                // catch block ends the run.
                IMPORTAT = dtXML.Rows[0]["IMPORTAT"].ToString();

                txtToDt.WriteToLogFile("IMPORTAT =  ", IMPORTAT);

                FINYEARMONTH = dtXML.Rows[0]["FINYEARMONTH"].ToString();
                VERIFIEDFOLDERPATH = dtXML.Rows[0]["VERIFIEDFOLDERPATH"].ToString();
                FOLDERPATH = dtXML.Rows[0]["FOLDERPATH"].ToString();
                YEAREXTENSION = dtXML.Rows[0]["YEAREXTENSION"].ToString();
                SPLITFILEPERIOD = dtXML.Rows[0]["SPLITFILEPERIOD"].ToString();
                COLUMNSEPARATOR = dtXML.Rows[0]["COLUMNSEPARATOR"].ToString();
                FIELDSEPARATOR = dtXML.Rows[0]["FIELDSEPARATOR"].ToString();
                WHOLEFILEFOLDERPATH = dtXML.Rows[0]["WHOLEFILEFOLDERPATH"].ToString();

                // The end date is the start plus twelve months minus one day. A start on the first
                // of a month ends on the last day of the eleventh month after it, and a start on
                // the 15th ends on the 14th a year later. FINYEARMONTH is parsed with the current
                // culture.
                DateTime dPreviousYearStartDate = DateTime.Parse(FINYEARMONTH);
                DateTime dPreviousYearEndDate = dPreviousYearStartDate.AddMonths(12).AddDays(-1);

                // di points at the input folder. The copy-and-delete loops below search it for
                // source files by name pattern.
                di = new DirectoryInfo(FOLDERPATH);

                // fs and the string buffers below are reused for every day file and record. They
                // are emptied after each use, so no text carries into the next file.
                FileStream fs;

                string strOfRec = "";
                string strFileTypeCode = "";
                string strFileContent = "";
                string strFileHash = "";
                string strExportQuery = "";
                string strExportQueryComp = "";

                // conn carries the file-type reader for the whole loop. The export queries
                // therefore run on conn1 rather than on this connection.
                if (conn.State == ConnectionState.Closed)
                    conn.Open();

                 

                OdbcCommand myCommandCompanyAlias = new OdbcCommand(@"SELECT NAME FROM SETTINGS WHERE ID = 'COMPANYALIAS'", conn);
                // ExecuteScalar gives null when no SETTINGS row matches and DBNull when NAME is
                // null. In both cases COMPANYALIAS keeps whatever value it already had.
                object oResCompAlias = myCommandCompanyAlias.ExecuteScalar();

                if (oResCompAlias != null && oResCompAlias != DBNull.Value)
                {
                    COMPANYALIAS = oResCompAlias.ToString();
                }



                 

                // FileTypeMaster is joined twice, once for the file type and once for the
                // extension. The result has one row per file-type setting of each active
                // distributor, ordered by distributor and then by FileSequence.
                OdbcCommand myCommandFileType = new OdbcCommand(@"select PDistributor.DistributorId as DistributorId,FileSequence,UPCFromTextFile,UnitFromVolume,ERPCODE,NamingConvension, " +
                    " a.controlid as FileType, b.ControlId as FileExtension, DateFormat " +
                    " from DistributorFileTypeSettings,PDistributor, FileTypemaster a, FileTypeMaster b where PDistributor.DistributorId=DistributorFileTypeSettings.Distributorid " +
                    " and a.id=DistributorFileTypeSettings.filetype and b.id=DistributorFileTypeSettings.FileExtension and pdistributor.IsActive=1  " +
                    " order by pdistributor.DISTRIBUTORid,FileSequence  ", conn);

                // The reader holds conn open until conn.Close after the loop.
                OdbcDataReader oDRFileType = myCommandFileType.ExecuteReader();
                 

                // Each row overwrites the shared fields FILETYPE, FILEEXTENSION, DISTDATEFORMAT
                // and DIST_ID, so everything below works on the current row's distributor.
                while (oDRFileType.Read())
                {
                    FILETYPE = oDRFileType["FileType"].ToString().ToUpper();
                    FILEEXTENSION = oDRFileType["FileExtension"].ToString().ToUpper();
                    DISTDATEFORMAT = oDRFileType["DateFormat"].ToString();
                    DirectoryInfo diVerified = new DirectoryInfo(VERIFIEDFOLDERPATH);
                    DIST_ID = oDRFileType["DistributorId"].ToString();

                    // The tests use substring matching, so one FileSequence value can pass several
                    // of the checks below. For example, "ADJUSTMENT" also contains "AD", so such a
                    // row runs the other-transaction block and also the retailer block.
                    if (oDRFileType["FileSequence"].ToString().Contains("IN") || oDRFileType["FileSequence"].ToString().Contains("SALE"))
                    {
                        // This code is the file-name prefix for the day files, for example
                        // IN_7_<yyyyMMdd>_<hash>.CSV.
                        strFileTypeCode = "IN"; //Sales
                        txtToDt.WriteToLogFile("Files Creation Started " + oDRFileType["ERPCODE"].ToString(), strFileTypeCode);

                        string sUpc = "";
                        string sFreeUpc = "";
                        // The CASE converts SaleQuantity into units. With UPCFromTextFile = 1 the
                        // quantity is scaled by txtBPC/bpc, so 2 cases with txtBPC 12 and bpc 6
                        // give 4. Otherwise the distributor's UNITFROMVOLUME multiplies by the
                        // item volume. Failing that, QuantityInCase rescales as before, then the
                        // item link's UNITFROMVOLUME multiplies by volume, and otherwise the raw
                        // quantity is kept. A UPCFromTextFile value other than 0 or 1 yields NULL.
                        sUpc = "case when UPCFromTextFile = 1 then (SaleQuantity*sales.txtBPC) / bpc " +
                            " when UPCFromTextFile =0 then " +
                            " case when Pdistributor.UNITFROMVOLUME = 1 then SaleQuantity*PItem.Volume " +
                            " when Pdistributor.UNITFROMVOLUME = 0 then " +
                            " case when QuantityInCase=1 then (SaleQuantity*sales.txtBPC) / bpc " +
                            " when ItemLink.UNITFROMVOLUME=1 then SaleQuantity*PItem.Volume else SaleQuantity end " +
                            " end end ";

                        // Applies the same unit conversion to FreeQuantity.
                        sFreeUpc = "case when UPCFromTextFile = 1 then (FreeQuantity*sales.txtBPC) / bpc " +
                            " when UPCFromTextFile =0 then " +
                            " case when Pdistributor.UNITFROMVOLUME = 1 then FreeQuantity*PItem.Volume " +
                            " when Pdistributor.UNITFROMVOLUME = 0 then " +
                            " case when QuantityInCase=1 then (FreeQuantity*sales.txtBPC) / bpc " +
                            " when ItemLink.UNITFROMVOLUME=1 then FreeQuantity*PItem.Volume else FreeQuantity end " +
                            " end end ";


                        // conn1 is the second connection, needed because conn is occupied by the
                        // open reader.
                        if (conn1.State == ConnectionState.Closed)
                        conn1.Open();

                        if (FILETYPE == "CSV")
                        {
                            // Quotes in text columns become two backticks, and each date is
                            // converted and then has its spaces replaced by '/'. The ten output
                            // columns are written by position later, so their order is the file
                            // layout. The year bounds are written into the text with an invariant
                            // culture, while the distributor id is bound through the ?
                            // placeholder.
                            strExportQuery = "SELECT distinct replace(Vouchernumber,'''','``') as Vouchernumber,REPLACE(CONVERT(CHAR(15), voucherdate, 106),' ','/') as voucherdate,replace(customercode,'''','``') as vendorcode,replace(itemcode,'''','``') as productcode, cast(cast(" + sUpc + " as numeric(18,4)) as varchar) as salequantity, cast(cast(" + sFreeUpc + " as numeric(18,4)) as varchar) as freequantity,replace(chalannumber,'''','``') as chalannumber,REPLACE(CONVERT(CHAR(15), chalandate, 106),' ','/') as chalandate,cast(txtBPC as varchar) as packing,cast(PriceToStockiest as numeric(18,2)) as prst " +
                                " FROM sales, pitem, itemlink, Pdistributor where voucherdate>='" + dPreviousYearStartDate.ToString("dd/MMM/yyyy", System.Globalization.CultureInfo.InvariantCulture) +
                                "' and  voucherdate<='" + dPreviousYearEndDate.ToString("dd/MMM/yyyy", System.Globalization.CultureInfo.InvariantCulture) +
                                "' and sales.Distributorid=?" +
                                " and pitem.ItemId=itemlink.TargetId and SALES.ItemId=itemlink.TargetId and sales.DistributorId=itemlink.distributorid " +
                                " and sales.ItemId= pitem.ItemId " +
                                " and sales.ItemCode=itemlink.Code " +
                                " and PDistributor.DistributorId=sales.DistributorId " +
                                " and itemlink.DistributorId=PDistributor.DistributorId " +
                                " and itemlink.Status = '1' ";

                            // The competition copy lowercases the whole statement before swapping
                            // table names, so every "sales" and "pitem" reference, including those
                            // inside the unit CASE, points at the competition tables. The copy
                            // keeps its own ? placeholder.
                            strExportQueryComp = strExportQuery.ToLower().Replace("sales", "CompetitionSales").Replace("pitem", "PItemCompetition");

                            // UNION removes rows that appear in both the own and competition
                            // results, and the ORDER BY applies to the combined set.
                            strExportQuery += " union " + strExportQueryComp + " order by voucherdate, vouchernumber, vendorcode, productcode, SaleQuantity ";
                        }
                        OdbcDataAdapter oDAExport = new OdbcDataAdapter(strExportQuery, conn1);
                        // A timeout of 0 lets the full-year query run without a time limit.
                        oDAExport.SelectCommand.CommandTimeout = 0;
                        // ODBC parameters are positional. The first value fills the ? in the
                        // own-table half and the second fills the ? in the competition half, which
                        // is why the same id is added twice.
                        oDAExport.SelectCommand.Parameters.AddWithValue("@DistributorId", DIST_ID);
                        oDAExport.SelectCommand.Parameters.AddWithValue("@CompDistributorId", DIST_ID);
                        DataTable dtExport = new DataTable("Customer");

                        // The whole year is loaded once and split per day in memory below. Only a
                        // CSV row has an export query.
                        if (FILETYPE == "CSV")
                            oDAExport.Fill(dtExport);
                        if (oDRFileType["FileType"].ToString().ToUpper() == "CSV")
                        {
                            // Each date that EachDay yields over the year gets a file, even a day
                            // with no rows.
                            foreach (DateTime day in EachDay(dPreviousYearStartDate, dPreviousYearEndDate))
                            {
                                // int.Parse removes leading zeros from the id, so "007" becomes 7
                                // in file names. A non-numeric DIST_ID throws and ends the run.
                                string strDayFilePattern = strFileTypeCode + "_" + int.Parse(DIST_ID).ToString() + "_" + day.Date.ToString("yyyyMMdd") + "_*." + FILEEXTENSION;
                                FileInfo[] dFiles = diVerified.GetFiles(strDayFilePattern);
                                // A hashed file left from an earlier run for this day is found by
                                // the wildcard. Only the first match is deleted before the
                                // unhashed file is created again.
                                if (dFiles.Length == 0)
                                    fs = File.Create(VERIFIEDFOLDERPATH + "\\" + strFileTypeCode + "_" + int.Parse(DIST_ID).ToString() + "_" + day.Date.ToString("yyyyMMdd") + "." + FILEEXTENSION);
                                else
                                {
                                    File.Delete(VERIFIEDFOLDERPATH + "\\" + dFiles[0].Name);
                                    fs = File.Create(VERIFIEDFOLDERPATH + "\\" + strFileTypeCode + "_" + int.Parse(DIST_ID).ToString() + "_" + day.Date.ToString("yyyyMMdd") + "." + FILEEXTENSION);
                                }

                                // streamWriter is a form field so the catch block can close a file
                                // that an exception left open.
                                streamWriter = new StreamWriter(fs);

                                DataRow[] foundRows;
                                // The filter compares the text voucherdate column with the day
                                // formatted by strCommonDateFormat. That format must produce
                                // exactly the text the query generates; otherwise no rows match
                                // and the day file stays empty.
                                foundRows = dtExport.Select(" voucherdate = '" + day.Date.ToString(strCommonDateFormat, System.Globalization.CultureInfo.InvariantCulture) + "'", "vouchernumber ASC,voucherdate ASC,vendorcode ASC,productcode ASC,salequantity ASC");
                                foreach (DataRow drSales in foundRows)
                                {
                                    // Every field is wrapped in COLUMNSEPARATOR on both sides and
                                    // followed by FIELDSEPARATOR. With a quote and a comma, values
                                    // A and B become "A","B", before the trim that follows. The
                                    // SALES settings table must not have more rows than the query
                                    // has columns, or the index goes out of range.
                                    for (int i = 0; i < dtXMLSales.Rows.Count; i++)
                                    {
                                        strOfRec = strOfRec + COLUMNSEPARATOR + drSales[i].ToString() + COLUMNSEPARATOR + FIELDSEPARATOR;
                                    }
                                    // Removing one character drops the trailing FIELDSEPARATOR
                                    // only when that separator is a single character.
                                    strOfRec = strOfRec.Substring(0, strOfRec.Length - 1);
                                    streamWriter.WriteLine(strOfRec);
                                    // The hashed text is the records joined without line breaks,
                                    // so the hash is not computed over the file's bytes.
                                    strFileContent += strOfRec;
                                    strOfRec = "";
                                }
                                // Closing the writer flushes it and also closes fs.
                                streamWriter.Close();
                                fs.Close();


                                strFileHash = getMd5Hash(strFileContent);
                                // The hash is added to the name only after the file is closed. The
                                // later wildcard search then finds this file on a rerun for the
                                // same day.
                                File.Move(VERIFIEDFOLDERPATH + "\\" + strFileTypeCode + "_" + int.Parse(DIST_ID).ToString() + "_" + day.Date.ToString("yyyyMMdd") + "." + FILEEXTENSION, VERIFIEDFOLDERPATH + "\\" + strFileTypeCode + "_" + int.Parse(DIST_ID).ToString() + "_" + day.Date.ToString("yyyyMMdd") + "_" + strFileHash + "." + FILEEXTENSION);
                                strFileContent = "";
                            }
                        }

                        //Copying source files


                        foreach (System.IO.FileInfo filesCopy in di.GetFileSystemInfos(COMPANYALIAS + "_" + oDRFileType["ERPCODE"].ToString() + "_SALE." + FILEEXTENSION))
                        {
                            // Copying with overwrite and then deleting moves the source file into
                            // WHOLEFILEFOLDERPATH, replacing any file of the same name there.
                            if (File.Exists(FOLDERPATH + "/" + filesCopy.Name))
                            {
                                File.Copy(FOLDERPATH + "/" + filesCopy.Name, WHOLEFILEFOLDERPATH + "/" + filesCopy.Name, true);
                                File.Delete(FOLDERPATH + "/" + filesCopy.Name);
                            }
                        }

                        

                        // Closing conn1 lets the next block that runs reopen it.
                        conn1.Close();

                    }

                    // Mirrors the sales block for PURCHASES, with SupplierCode, billnumber and
                    // billdate in place of the sales columns, and dtXMLPurchase setting the column
                    // count.
                    if (oDRFileType["FileSequence"].ToString().Contains("DN") || oDRFileType["FileSequence"].ToString().Contains("PURCHASE"))
                    {
                        strFileTypeCode = "DN"; //Purchase
                        txtToDt.WriteToLogFile("Files Creation Started " + oDRFileType["ERPCODE"].ToString(), strFileTypeCode);

                        string sUpc = "";
                        string sFreeUpc = "";
                        // The same unit conversion as for sales, applied to PurchaseQuantity and
                        // the purchase txtBPC.
                        sUpc = "case when UPCFromTextFile = 1 then (PurchaseQuantity*PURCHASES.txtBPC) / bpc " +
                         " when UPCFromTextFile =0 then " +
                         " case when Pdistributor.UNITFROMVOLUME = 1 then PurchaseQuantity*PItem.Volume " +
                         " when Pdistributor.UNITFROMVOLUME = 0 then " +
                         " case when QuantityInCase=1 then (PurchaseQuantity*PURCHASES.txtBPC) / bpc " +
                         " when ItemLink.UNITFROMVOLUME=1 then PurchaseQuantity*PItem.Volume else PurchaseQuantity end " +
                         " end end ";

                        sFreeUpc = "case when UPCFromTextFile = 1 then (FreeQuantity*PURCHASES.txtBPC) / bpc " +
                            " when UPCFromTextFile =0 then " +
                            " case when Pdistributor.UNITFROMVOLUME = 1 then FreeQuantity*PItem.Volume " +
                            " when Pdistributor.UNITFROMVOLUME = 0 then " +
                            " case when QuantityInCase=1 then (FreeQuantity*PURCHASES.txtBPC) / bpc " +
                            " when ItemLink.UNITFROMVOLUME=1 then FreeQuantity*PItem.Volume else FreeQuantity end " +
                            " end end ";

                        if (conn.State == ConnectionState.Closed)
                        conn1.Open();

                        if (FILETYPE == "CSV")
                        {
                            // The aliases reuse the sales names, such as salequantity and
                            // chalannumber, so the day filter and positional writing below work
                            // unchanged.
                            strExportQuery = "SELECT distinct replace(Vouchernumber,'''','``') as Vouchernumber,REPLACE(CONVERT(CHAR(15), voucherdate, 106),' ','/') as voucherdate,replace(SupplierCode,'''','``') as vendorcode,replace(itemcode,'''','``') as productcode, cast(cast(" + sUpc + " as numeric(18,4)) as varchar) as salequantity, cast(cast(" + sFreeUpc + " as numeric(18,4)) as varchar) as freequantity,replace(billnumber,'''','``') as chalannumber,REPLACE(CONVERT(CHAR(15), billdate, 106),' ','/') as chalandate,cast(txtBPC as varchar) as packing,cast(PriceToStockiest as numeric(18,2)) as prst" +
                           " FROM PURCHASES, pitem, itemlink, Pdistributor where voucherdate>='" + dPreviousYearStartDate.ToString("dd/MMM/yyyy", System.Globalization.CultureInfo.InvariantCulture) +
                               "' and  voucherdate<='" + dPreviousYearEndDate.ToString("dd/MMM/yyyy", System.Globalization.CultureInfo.InvariantCulture) +
                               "' and PURCHASES.Distributorid=?" +
                               " and pitem.ItemId=itemlink.TargetId and PURCHASES.ItemId=itemlink.TargetId and PURCHASES.DistributorId=itemlink.distributorid " +
                               " and PURCHASES.ItemId= pitem.ItemId" +
                               " and PURCHASES.ItemCode=itemlink.Code " +
                               " and PDistributor.DistributorId=PURCHASES.DistributorId" +
                               " and itemlink.DistributorId=PDistributor.DistributorId " +
                               " and itemlink.Status = '1' ";

                            // Lowercasing first makes "PURCHASES" match "purchases", so every
                            // reference points at the competition tables.
                            strExportQueryComp = strExportQuery.ToLower().Replace("purchases", "CompetitionPURCHASES").Replace("pitem", "PItemCompetition");

                            strExportQuery += " union " + strExportQueryComp + " order by voucherdate, vouchernumber, vendorcode, productcode, SaleQuantity ";
                        }

                        OdbcDataAdapter oDAExport = new OdbcDataAdapter(strExportQuery, conn1);
                        oDAExport.SelectCommand.CommandTimeout = 0;
                        oDAExport.SelectCommand.Parameters.AddWithValue("@DistributorId", DIST_ID);
                        oDAExport.SelectCommand.Parameters.AddWithValue("@CompDistributorId", DIST_ID);
                        DataTable dtExport = new DataTable("Customer");

                        if (FILETYPE == "CSV")
                            oDAExport.Fill(dtExport);
                        if (oDRFileType["FileType"].ToString().ToUpper() == "CSV")
                        {
                            // Builds one file per day exactly as in the sales block.
                            foreach (DateTime day in EachDay(dPreviousYearStartDate, dPreviousYearEndDate))
                            {
                                string strDayFilePattern = strFileTypeCode + "_" + int.Parse(DIST_ID).ToString() + "_" + day.Date.ToString("yyyyMMdd") + "_*." + FILEEXTENSION;
                                FileInfo[] dFiles = diVerified.GetFiles(strDayFilePattern);
                                if (dFiles.Length == 0)
                                    fs = File.Create(VERIFIEDFOLDERPATH + "\\" + strFileTypeCode + "_" + int.Parse(DIST_ID).ToString() + "_" + day.Date.ToString("yyyyMMdd") + "." + FILEEXTENSION);
                                else
                                {
                                    File.Delete(VERIFIEDFOLDERPATH + "\\" + dFiles[0].Name);
                                    fs = File.Create(VERIFIEDFOLDERPATH + "\\" + strFileTypeCode + "_" + int.Parse(DIST_ID).ToString() + "_" + day.Date.ToString("yyyyMMdd") + "." + FILEEXTENSION);
                                }
                                streamWriter = new StreamWriter(fs);

                                DataRow[] foundRows;
                                foundRows = dtExport.Select(" voucherdate = '" + day.Date.ToString(strCommonDateFormat, System.Globalization.CultureInfo.InvariantCulture) + "'", "vouchernumber ASC,voucherdate ASC,vendorcode ASC,productcode ASC,salequantity ASC");
                                foreach (DataRow drSales in foundRows)
                                {
                                    // The purchase settings table's row count decides how many of
                                    // the ten columns are written.
                                    for (int i = 0; i < dtXMLPurchase.Rows.Count; i++)
                                    {
                                        strOfRec = strOfRec + COLUMNSEPARATOR + drSales[i].ToString() + COLUMNSEPARATOR + FIELDSEPARATOR;
                                    }
                                    strOfRec = strOfRec.Substring(0, strOfRec.Length - 1);
                                    streamWriter.WriteLine(strOfRec);
                                    strFileContent += strOfRec;
                                    strOfRec = "";
                                }
                                streamWriter.Close();
                                fs.Close();


                                // Produces the same hash and rename steps as for sales, with the
                                // DN prefix.
                                strFileHash = getMd5Hash(strFileContent);
                                File.Move(VERIFIEDFOLDERPATH + "\\" + strFileTypeCode + "_" + int.Parse(DIST_ID).ToString() + "_" + day.Date.ToString("yyyyMMdd") + "." + FILEEXTENSION, VERIFIEDFOLDERPATH + "\\" + strFileTypeCode + "_" + int.Parse(DIST_ID).ToString() + "_" + day.Date.ToString("yyyyMMdd") + "_" + strFileHash + "." + FILEEXTENSION);
                                strFileContent = "";

                            }
                        }
                        // There is no File.Exists test here, unlike the sales copy. conn1 is also
                        // not closed at the end of this block.
                        foreach (System.IO.FileInfo filesCopy in di.GetFileSystemInfos(COMPANYALIAS + "_" + oDRFileType["ERPCODE"].ToString() + "_PURCHASE." + FILEEXTENSION))
                        {
                            File.Copy(FOLDERPATH + "/" + filesCopy.Name, WHOLEFILEFOLDERPATH + "/" + filesCopy.Name, true);
                            File.Delete(FOLDERPATH + "/" + filesCopy.Name);
                        }
                    }


                    // Mirrors the sales block for OTHERTRANSACTION, and the source files matched
                    // carry the _ADJUSTMENT suffix.
                    if (oDRFileType["FileSequence"].ToString().Contains("OT") || oDRFileType["FileSequence"].ToString().Contains("ADJUSTMENT"))
                    {
                        strFileTypeCode = "OT"; //Other transaction
                        txtToDt.WriteToLogFile("Files Creation Started " + oDRFileType["ERPCODE"].ToString(), strFileTypeCode);

                        string sUpc = "";
                        string sFreeUpc = "";
                        // The same unit conversion as for sales, applied to the other-transaction
                        // txtBPC.
                        sUpc = "case when UPCFromTextFile = 1 then (SaleQuantity*OTHERTRANSACTION.txtBPC) / bpc " +
                            " when UPCFromTextFile =0 then " +
                            " case when Pdistributor.UNITFROMVOLUME = 1 then SaleQuantity*PItem.Volume " +
                            " when Pdistributor.UNITFROMVOLUME = 0 then " +
                            " case when QuantityInCase=1 then (SaleQuantity*OTHERTRANSACTION.txtBPC) / bpc " +
                            " when ItemLink.UNITFROMVOLUME=1 then SaleQuantity*PItem.Volume else SaleQuantity end " +
                            " end end ";

                        sFreeUpc = "case when UPCFromTextFile = 1 then (FreeQuantity*OTHERTRANSACTION.txtBPC) / bpc " +
                            " when UPCFromTextFile =0 then " +
                            " case when Pdistributor.UNITFROMVOLUME = 1 then FreeQuantity*PItem.Volume " +
                            " when Pdistributor.UNITFROMVOLUME = 0 then " +
                            " case when QuantityInCase=1 then (FreeQuantity*OTHERTRANSACTION.txtBPC) / bpc " +
                            " when ItemLink.UNITFROMVOLUME=1 then FreeQuantity*PItem.Volume else FreeQuantity end " +
                            " end end ";


                        if (conn.State == ConnectionState.Closed)
                        conn1.Open();

                        if (FILETYPE == "CSV")
                        {
                            strExportQuery = "SELECT distinct replace(Vouchernumber,'''','``') as Vouchernumber,REPLACE(CONVERT(CHAR(15), voucherdate, 106),' ','/') as voucherdate,replace(customercode,'''','``') as vendorcode,replace(itemcode,'''','``') as productcode,cast(cast(" + sUpc + " as numeric(18,4)) as varchar) as salequantity, cast(cast(" + sFreeUpc + " as numeric(18,4)) as varchar) as freequantity,replace(chalannumber,'''','``') as chalannumber,REPLACE(CONVERT(CHAR(15), chalandate, 106),' ','/') as  chalandate,cast(txtBPC as varchar) as packing,cast(PriceToStockiest as numeric(18,2)) as prst" +
                           " FROM OTHERTRANSACTION, pitem, itemlink, Pdistributor where voucherdate>='" + dPreviousYearStartDate.ToString("dd/MMM/yyyy", System.Globalization.CultureInfo.InvariantCulture) +
                               "' and  voucherdate<='" + dPreviousYearEndDate.ToString("dd/MMM/yyyy", System.Globalization.CultureInfo.InvariantCulture) +
                               "' and OTHERTRANSACTION.Distributorid=?" +
                               " and pitem.ItemId=itemlink.TargetId and OTHERTRANSACTION.ItemId=itemlink.TargetId and OTHERTRANSACTION.DistributorId=itemlink.distributorid " +
                               " and OTHERTRANSACTION.ItemId= pitem.ItemId" +
                               " and OTHERTRANSACTION.ItemCode=itemlink.Code " +
                               " and PDistributor.DistributorId=OTHERTRANSACTION.DistributorId" +
                               " and itemlink.DistributorId=PDistributor.DistributorId " +
                               " and itemlink.Status = '1' ";

                            // The lowercase table name becomes the competition table, and pitem
                            // becomes the competition item table.
                            strExportQueryComp = strExportQuery.ToLower().Replace("othertransaction", "CompetitionOTHERTRANSACTION").Replace("pitem", "PItemCompetition");

                            strExportQuery += " union " + strExportQueryComp + " order by voucherdate, vouchernumber, vendorcode, productcode, SaleQuantity ";

                        }

                        // Bound positionally to the two ? placeholders, as in the sales block.
                        OdbcDataAdapter oDAExport = new OdbcDataAdapter(strExportQuery, conn1);
                        oDAExport.SelectCommand.CommandTimeout = 0;
                        oDAExport.SelectCommand.Parameters.AddWithValue("@DistributorId", DIST_ID);
                        oDAExport.SelectCommand.Parameters.AddWithValue("@CompDistributorId", DIST_ID);
                        DataTable dtExport = new DataTable("Customer");

                        if (FILETYPE == "CSV")
                            oDAExport.Fill(dtExport);
                        if (oDRFileType["FileType"].ToString().ToUpper() == "CSV")
                        {
                            // The day loop, hashing and renaming work as in the sales block, with
                            // the OT prefix.
                            foreach (DateTime day in EachDay(dPreviousYearStartDate, dPreviousYearEndDate))
                            {
                                string strDayFilePattern = strFileTypeCode + "_" + int.Parse(DIST_ID).ToString() + "_" + day.Date.ToString("yyyyMMdd") + "_*." + FILEEXTENSION;
                                FileInfo[] dFiles = diVerified.GetFiles(strDayFilePattern);
                                if (dFiles.Length == 0)
                                    fs = File.Create(VERIFIEDFOLDERPATH + "\\" + strFileTypeCode + "_" + int.Parse(DIST_ID).ToString() + "_" + day.Date.ToString("yyyyMMdd") + "." + FILEEXTENSION);
                                else
                                {
                                    File.Delete(VERIFIEDFOLDERPATH + "\\" + dFiles[0].Name);
                                    fs = File.Create(VERIFIEDFOLDERPATH + "\\" + strFileTypeCode + "_" + int.Parse(DIST_ID).ToString() + "_" + day.Date.ToString("yyyyMMdd") + "." + FILEEXTENSION);
                                }
                                streamWriter = new StreamWriter(fs);

                                DataRow[] foundRows;
                                foundRows = dtExport.Select(" voucherdate = '" + day.Date.ToString(strCommonDateFormat, System.Globalization.CultureInfo.InvariantCulture) + "'", "vouchernumber ASC,voucherdate ASC,vendorcode ASC,productcode ASC,salequantity ASC");
                                foreach (DataRow drSales in foundRows)
                                {
                                    // The other-transaction settings table's row count decides how
                                    // many columns are written.
                                    for (int i = 0; i < dtXMLOtherTrans.Rows.Count; i++)
                                    {
                                        strOfRec = strOfRec + COLUMNSEPARATOR + drSales[i].ToString() + COLUMNSEPARATOR + FIELDSEPARATOR;
                                    }
                                    strOfRec = strOfRec.Substring(0, strOfRec.Length - 1);
                                    streamWriter.WriteLine(strOfRec);
                                    strFileContent += strOfRec;
                                    strOfRec = "";
                                }
                                streamWriter.Close();
                                fs.Close();


                                strFileHash = getMd5Hash(strFileContent);
                                File.Move(VERIFIEDFOLDERPATH + "\\" + strFileTypeCode + "_" + int.Parse(DIST_ID).ToString() + "_" + day.Date.ToString("yyyyMMdd") + "." + FILEEXTENSION, VERIFIEDFOLDERPATH + "\\" + strFileTypeCode + "_" + int.Parse(DIST_ID).ToString() + "_" + day.Date.ToString("yyyyMMdd") + "_" + strFileHash + "." + FILEEXTENSION);
                                strFileContent = "";
                            }
                        }

                        // Moves the distributor's adjustment source files into the whole-file
                        // folder.
                        foreach (System.IO.FileInfo filesCopy in di.GetFileSystemInfos(COMPANYALIAS + "_" + oDRFileType["ERPCODE"].ToString() + "_ADJUSTMENT." + FILEEXTENSION))
                        {
                            File.Copy(FOLDERPATH + "/" + filesCopy.Name, WHOLEFILEFOLDERPATH + "/" + filesCopy.Name, true);
                            File.Delete(FOLDERPATH + "/" + filesCopy.Name);
                        }
                        conn1.Close();
                    }

                    // Retailer data comes from a source file, not the database, and is handled
                    // only for NamingConvension "2" with CSV. strFileTypeCode is not changed here.
                    if (oDRFileType["FileSequence"].ToString().Contains("AD") || oDRFileType["FileSequence"].ToString().Contains("RETAILER"))
                    {
                        txtToDt.WriteToLogFile("Files Creation Started " + oDRFileType["ERPCODE"].ToString(), "AD");

                        if (oDRFileType["NamingConvension"].ToString() == "2")
                        {
                            if (oDRFileType["FileType"].ToString().ToUpper() == "CSV")
                            {



                                // The pattern COMPANYALIAS_ERPCODE_RETAILER.ext is matched in the
                                // input folder.
                                foreach (System.IO.FileInfo fil in di.GetFileSystemInfos(COMPANYALIAS + "_" + oDRFileType["ERPCODE"].ToString() + "_RETAILER." + FILEEXTENSION))
                                {

                                    // The file is moved only when validation succeeds. A file that
                                    // fails stays in the input folder.
                                    bool bVal = validateADPRFileCSV(FOLDERPATH, CUSTOMER, fil.Name, dtXMLRetailer, "AD");
                                    if (bVal)
                                    {
                                        // When SPLITFILEPERIOD is "DAY" the id is padded to two
                                        // digits, so "7" becomes "07" while "123" is unchanged.
                                        txtToDt.WriteToLogFile("MainForm_Load ", "Perfect AD file");
                                        //Distributor and Company splitting
                                        if (SPLITFILEPERIOD == "DAY")
                                            splitFileDaywiseNewNaming(FOLDERPATH, fil.Name, int.Parse(DIST_ID).ToString().PadLeft(2, '0'), dtXMLRetailer, "AD");

                                        // The move happens whether or not a daywise split ran.
                                        File.Copy(FOLDERPATH + "/" + fil.Name, WHOLEFILEFOLDERPATH + "/" + fil.Name, true);
                                        File.Delete(FOLDERPATH + "/" + fil.Name);
                                    }

                                }
                            }
                        }

                    }

                    // Product files follow the same path as retailer files, using the PRODUCT
                    // table and suffix.
                    if (oDRFileType["FileSequence"].ToString().Contains("PR") || oDRFileType["FileSequence"].ToString().Contains("PRODUCT"))
                    {
                        txtToDt.WriteToLogFile("Files Creation Started " + oDRFileType["ERPCODE"].ToString(), "PR");
                        if (oDRFileType["NamingConvension"].ToString() == "2")
                        {
                            if (oDRFileType["FileType"].ToString().ToUpper() == "CSV")
                            {


                                // The pattern COMPANYALIAS_ERPCODE_PRODUCT.ext is matched in the
                                // input folder.
                                foreach (System.IO.FileInfo fil in di.GetFileSystemInfos(COMPANYALIAS + "_" + oDRFileType["ERPCODE"].ToString() + "_PRODUCT." + FILEEXTENSION))
                                {
                                    // A product file that fails validation stays in the input
                                    // folder.
                                    bool bVal = validateADPRFileCSV(FOLDERPATH, CUSTOMER, fil.Name, dtXMLProduct, "PR");
                                    if (bVal)
                                    {
                                        txtToDt.WriteToLogFile("MainForm_Load ", "Perfect PR file");
                                        //Distributor and Company splitting
                                        if (SPLITFILEPERIOD == "DAY")
                                            splitFileDaywiseNewNaming(FOLDERPATH, fil.Name, int.Parse(DIST_ID).ToString().PadLeft(2, '0'), dtXMLProduct, "PR");

                                        // A validated product file is moved out of the input
                                        // folder whatever the split period is.
                                        File.Copy(FOLDERPATH + "/" + fil.Name, WHOLEFILEFOLDERPATH + "/" + fil.Name, true);
                                        File.Delete(FOLDERPATH + "/" + fil.Name);
                                    }
                                }
                            }
                        }
                    }
                }
                txtToDt.WriteToLogFile("splitFileDaywiseFromDBaseFirstTime ", "Ended");
                // Closing conn also ends the use of the reader. The finally block checks the state
                // again, so a second close is skipped.
                conn.Close();
            }

            catch (Exception ex)
            {
                // Only the message is logged, and the remaining rows of the loop are skipped. A day
                // file left open by the exception is closed.
                txtToDt.WriteToAppLogFile("importFiles ", ex.Message);
                if (streamWriter != null)
                    streamWriter.Close();
            }
            finally
            {
                // conn and conn1 may still be open when an exception left the loop early.
                if (conn.State == ConnectionState.Open)
                    conn.Close();
                // conn1 can still be open here because the purchase block does not close it.
                if (conn1.State == ConnectionState.Open)
                    conn1.Close();
            }
        }
        #endregion

        /// <summary>
        /// Returns another running process of the same program that counts as the same
        /// installation, or null if there is none. A process counts when its executable path
        /// matches the current one, ignoring case, or when its path differs but its top-level
        /// folder under the drive is the same.
        /// </summary>
        public Process RunningInstance()
        {
            // Processes are matched first by name and then compared by the path of their main
            // module.
            Process current = Process.GetCurrentProcess();
            Process[] processes = Process.GetProcessesByName(current.ProcessName);

            string strrunningMainPath = string.Empty;

            string strcurrentMainPath = current.MainModule.FileName;
            // Removing the first three characters drops a drive prefix such as "D:\". For
            // "D:\ClientA\bin\App.exe" the top folder is "ClientA". An executable at the drive
            // root has no further separator and makes Substring throw.
            string strcurrentSubPath = strcurrentMainPath.Substring(3, strcurrentMainPath.Length - 3);
            string strCurrentClientFolder = strcurrentSubPath.Substring(0, strcurrentSubPath.IndexOf(Path.DirectorySeparatorChar));


            //Loop through the running processes with the same name
            foreach (Process process in processes)
            {
                //Ignore the current process
                if (process.Id != current.Id)
                {
                    // Reading MainModule of another process can throw when access is denied, and
                    // nothing here catches that.
                    strrunningMainPath = process.MainModule.FileName;
                    string strrunningSubPath = strrunningMainPath.Substring(3, strrunningMainPath.Length - 3);

                    string strRunningClientFolder = strrunningSubPath.Substring(0, strrunningSubPath.IndexOf(Path.DirectorySeparatorChar));

                    txtToDt.WriteToLogFile("strRunningClientFolder ", strRunningClientFolder);
                    txtToDt.WriteToLogFile("strCurrentClientFolder ", strCurrentClientFolder);

                    // Paths are compared case-insensitively, while top-level folder names are
                    // compared case-sensitively.
                    if (strcurrentMainPath.ToLower() != strrunningMainPath.ToLower())
                    {
                        if (strRunningClientFolder == strCurrentClientFolder)
                        {
                            txtToDt.WriteToLogFile("Inside process ", "process client same ");
                            // A copy installed elsewhere under the same top-level folder counts as
                            // already running.
                            return process;
                        }
                    }
                    else
                    {
                        txtToDt.WriteToLogFile("Inside process ", "process path same");
                        // The same executable running a second time counts as already running.
                        return process;
                    }
                }
            }
            // null means no other process of this name belongs to this installation.
            return null;
        }
    }
}
