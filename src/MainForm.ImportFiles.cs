/*
 * Validates one distributor's batch of export files type by type and decides, for each file,
 * whether it is recorded for server import, split by day or month, moved to a period-rejection
 * folder or left in place. A sequence loop picks each configured type, a switch applies that
 * type's validator and its dependencies, and one repeated routing pattern keyed on
 * IsApprovalRequired, IsDifferentialImport, SPLITFILEPERIOD and IMPORTAT sends the result on.
 * Result flags and DataFlagIN and DataFlagOT are form members, so earlier types gate later ones. A
 * passed-file count then decides whether the whole batch moves.
 */
using System;
using System.Collections.Generic;
using System.Collections.Concurrent;
using System.Configuration;
using System.Data;
using System.IO;
using System.Linq;
using System.Security.Cryptography;
using System.Net.Mail;
using System.Windows.Forms;
using FileInspectionLibrary;
using Ionic.Zip;
using Microsoft.Win32;
using MonitoringProcess;
using CLImport;

namespace FileInspection
{
    public partial class MainForm : Form
    {
        #region Initialization

        /// <summary>
        /// Checks the distributor's files in FOLDERPATH one type at a time and records each result
        /// for server import. It splits or sets aside files as configured and moves a complete set
        /// to WHOLEFILEFOLDERPATH. FILENAMING "2" means one file per type, "3" means company
        /// purchase files, and any other value processes nothing before the finally block.
        /// </summary>
        private void importFiles(string FOLDERPATH)
        {
            // Declared outside the try so the catch can name the type being processed when an
            // exception occurs. After the loop ends it equals strArrFileSequenceDist.Length, which
            // is why the catch checks the bound before indexing.
            int sequenceIndex = 0;
            // Counts each passing file, not each type, so two passing PRODUCT files add 2. With
            // TOTALFILES "4", passing PRODUCT, SALE, PURCHASE and OUTSTANDING files give 4 and
            // release the whole batch. Under FILENAMING "3" the count rises but is never compared.
            int countFiles = 0;
            try
            {
                // Logged once per call, before FILENAMING is read, so every distributor pass
                // leaves a start entry even when no file matches.
                txtToDt.WriteToLogFile("Without OLEDB importFiles start ", " called ");
                // Collects the types that passed, in run order and with a trailing comma, such as
                // "PRODUCT,SALE,PURCHASE,".
                string csvPassedTypes = "";

                // An exact ordinal string comparison: a value such as " 2" selects neither branch,
                // and then only the finally block does any work.
                if (FILENAMING == "2")
                {
                    // The array index, not the file list, drives this loop. A type listed twice is
                    // searched and processed twice, so its files are validated again and can be
                    // counted twice toward TOTALFILES.
                    while (sequenceIndex < strArrFileSequenceDist.Length)
                    {
                        // The outer loop takes each entry of strArrFileSequenceDist in turn, and
                        // this inner search finds the files of that type. The entries are
                        // processed in that order, so the order of the sequence array decides
                        // which flags each later type sees. Other files that match the
                        // distributor pattern, or a missing file of one type, change nothing.
                        foreach (FileSystemInfo fsiNew in di.GetFileSystemInfos(COMPANYALIAS + "_" + DIST_ERPCODE + "_" + strArrFileSequenceDist[sequenceIndex] + "*." + FILEEXTENSION))
                        {
                            // The wildcard search ignores letter case but Contains does not. The
                            // ToUpper test accepts a name whose prefix differs only in case,
                            // provided the configured prefix is upper case.
                            if ((fsiNew.Name.ToUpper().Contains(COMPANYALIAS + "_" + DIST_ERPCODE + "_" +
                                strArrFileSequenceDist[sequenceIndex]))
                            || (fsiNew.Name.Contains(COMPANYALIAS + "_" + DIST_ERPCODE + "_" +
                                strArrFileSequenceDist[sequenceIndex])))
                            {
                                // Type names must match these cases exactly. An entry in
                                // strArrFileSequenceDist with no case is passed over with no log
                                // and no record.
                                switch (strArrFileSequenceDist[sequenceIndex])
                                {
                                    // flagAD is not declared in this method, so when the RETAILER
                                    // file is skipped below, the flag keeps the value it held
                                    // before this file.
                                    case "RETAILER":
                                        // RETAILER is validated directly only once SALE or BILL
                                        // has set DataFlagIN, or ADJUSTMENT has set DataFlagOT.
                                        // Those flags come only from cases that already ran, so a
                                        // RETAILER entry placed before them in the sequence falls
                                        // to the CHECKBYPRODUCT rule below.
                                        if (DataFlagIN || DataFlagOT)
                                            flagAD = validateADPRFile(FOLDERPATH, CUSTOMER, fsiNew.Name, dtXMLRetailer, "AD");
                                        else
                                        {
                                            // With CHECKBYPRODUCT set to YES the file is skipped
                                            // and flagAD keeps the value it already had. The skip
                                            // goes into the alert mail body and no server record
                                            // is written.
                                            if (CHECKBYPRODUCT == "YES")
                                            {
                                                // Every log entry in this switch uses the
                                                // "MainForm_Load " tag, so the message text, not the
                                                // tag, tells which type and outcome produced it.
                                                txtToDt.WriteToLogFile("MainForm_Load ", "RETAILER file not checked because SALE or ADJUSTMENT file not valid");
                                                // Each entry is prefixed with distName and ends with
                                                // an HTML line break, so several skips in one run
                                                // appear as separate lines of the alert body.
                                                MailErrorBody += distName + ": RETAILER file not checked because SALE or ADJUSTMENT file not valid <br/> ";
                                            }
                                            else
                                            {
                                                // This is the same validator with the same arguments
                                                // as the flag-gated call above. Only the route to it
                                                // differs, so a RETAILER file is judged by the same
                                                // rules either way.
                                                flagAD = validateADPRFile(FOLDERPATH, CUSTOMER, fsiNew.Name, dtXMLRetailer, "AD");
                                                // On this path the file is counted but "RETAILER,"
                                                // is never appended to csvPassedTypes, unlike on the
                                                // DataFlagIN path below.
                                                if (flagAD)
                                                {
                                                    txtToDt.WriteToLogFile("MainForm_Load ", "Perfect RETAILER file");
                                                    // This increment is what lets a RETAILER file that
                                                    // was validated with neither data flag set still
                                                    // contribute to TOTALFILES.
                                                    countFiles++;
                                                    // This routing repeats in every case. With approval
                                                    // required, or without differential import, the
                                                    // result is always recorded when importing at
                                                    // SERVER. With differential import and no approval,
                                                    // the record (and the day split when
                                                    // isNonFWHCImportStart is set) happens only for DAY
                                                    // splitting, and any other SPLITFILEPERIOD writes no
                                                    // record here.
                                                    if (!IsApprovalRequired)
                                                    {
                                                        if (IsDifferentialImport)
                                                        {
                                                            if (SPLITFILEPERIOD == "DAY")
                                                            {
                                                            // The split reads the file from FOLDERPATH, so it
                                                            // runs before the record is written and before
                                                            // anything moves the file.
                                                            if (isNonFWHCImportStart)
                                                            { splitFileDaywiseNewNaming(FOLDERPATH, fsiNew.Name, validName, dtXMLRetailer, "AD"); }
                                                            // The record carries validName, the file name, the
                                                            // type code, that type's table and the validation
                                                            // result, which is always true at this point.
                                                            if (IMPORTAT == "SERVER")
                                                                EntryInFileWiseHashCode(validName, fsiNew.Name, "AD", dtRETAILER, flagAD);
                                                            }
                                                        }
                                                        else
                                                        {
                                                            if (IMPORTAT == "SERVER")
                                                                EntryInFileWiseHashCode(validName, fsiNew.Name, "AD", dtRETAILER, flagAD);
                                                        }
                                                    }
                                                    else
                                                    {
                                                        if (IMPORTAT == "SERVER")
                                                            EntryInFileWiseHashCode(validName, fsiNew.Name, "AD", dtRETAILER, flagAD);
                                                    }
                                                }
                                                else
                                                {
                                                    // A failed RETAILER file on this path is still
                                                    // recorded when importing at SERVER, with flagAD
                                                    // false as the result.
                                                    if (IMPORTAT == "SERVER")
                                                        EntryInFileWiseHashCode(validName, fsiNew.Name, "AD", dtRETAILER, flagAD);
                                                }
                                            }
                                        }
                                        // This block does work only when a data flag is set. A
                                        // file validated on the path above with neither flag set
                                        // passes through here without being counted or recorded a
                                        // second time.
                                        if (flagAD)
                                        {
                                            // DataFlagIN is tested first. When both data flags are
                                            // set, the file follows this branch and is counted and
                                            // listed. The DataFlagOT branch runs only when
                                            // DataFlagIN is false.
                                            if (DataFlagIN)
                                            {
                                                var fileLines = System.IO.File.ReadAllLines(FOLDERPATH + "/" + fsiNew.Name);
                                                txtToDt.WriteToLogFile("MainForm_Load ", "Perfect RETAILER file");
                                                countFiles++;
                                                // The type is appended after whichever earlier types
                                                // set DataFlagIN, so the list follows run order, for
                                                // example "PRODUCT,SALE,RETAILER,".
                                                csvPassedTypes += "RETAILER,";
                                                if (!IsApprovalRequired)
                                                {
                                                    // The file reached this block through the flag-gated
                                                    // validation, not the path above, so it is split and
                                                    // recorded once, here.
                                                    if (IsDifferentialImport)
                                                    {
                                                        if (SPLITFILEPERIOD == "DAY")
                                                        {
                                                            if (isNonFWHCImportStart)
                                                            { splitFileDaywiseNewNaming(FOLDERPATH, fsiNew.Name, validName, dtXMLRetailer, "AD"); }
                                                            if (IMPORTAT == "SERVER")
                                                                EntryInFileWiseHashCode(validName, fsiNew.Name, "AD", dtRETAILER, flagAD);
                                                        }
                                                    }
                                                    else
                                                    {
                                                        if (IMPORTAT == "SERVER")
                                                            EntryInFileWiseHashCode(validName, fsiNew.Name, "AD", dtRETAILER, flagAD);
                                                    }
                                                }
                                                else
                                                {
                                                    if (IMPORTAT == "SERVER")
                                                        EntryInFileWiseHashCode(validName, fsiNew.Name, "AD", dtRETAILER, flagAD);
                                                }
                                            }
                                            else if (DataFlagOT)
                                            {
                                                // A RETAILER file accepted under DataFlagOT alone is
                                                // recorded but adds nothing to countFiles or
                                                // csvPassedTypes, so on its own it cannot help reach
                                                // TOTALFILES.
                                                txtToDt.WriteToLogFile("MainForm_Load ", "Perfect RETAILER file");
                                                // The routing matches the DataFlagIN branch, so the
                                                // file can still be split and recorded even though
                                                // it is not counted.
                                                if (!IsApprovalRequired)
                                                {
                                                    if (IsDifferentialImport)
                                                    {
                                                        if (SPLITFILEPERIOD == "DAY")
                                                        {
                                                            if (isNonFWHCImportStart)
                                                            { splitFileDaywiseNewNaming(FOLDERPATH, fsiNew.Name, validName, dtXMLRetailer, "AD"); }
                                                            if (IMPORTAT == "SERVER")
                                                                EntryInFileWiseHashCode(validName, fsiNew.Name, "AD", dtRETAILER, flagAD);
                                                        }
                                                    }
                                                    else
                                                    {
                                                        if (IMPORTAT == "SERVER")
                                                            EntryInFileWiseHashCode(validName, fsiNew.Name, "AD", dtRETAILER, flagAD);
                                                    }
                                                }
                                                else
                                                {
                                                    if (IMPORTAT == "SERVER")
                                                        EntryInFileWiseHashCode(validName, fsiNew.Name, "AD", dtRETAILER, flagAD);
                                                }
                                            }
                                        }
                                        else
                                        {
                                            // Reached for a failed RETAILER file on either path.
                                            // It is also reached when CHECKBYPRODUCT skipped the
                                            // file and flagAD was already false.
                                            txtToDt.WriteToLogFile("MainForm_Load ", "RETAILER file not present or invalid");
                                        }
                                        // Leaving the switch reaches the flag reset that every
                                        // type shares.
                                        break;

                                    case "PRODUCT":
                                        // PRODUCT depends on no other type. Its result gates SALE,
                                        // PURCHASE, ADJUSTMENT and RETURNS, so it must come before
                                        // them in the sequence to have any effect on them.
                                        flagPR = validateADPRFile(FOLDERPATH, ITEM, fsiNew.Name, dtXMLProduct, "PR");
                                        // flagPR is overwritten by each PRODUCT file, so with two
                                        // files the last one decides. If the first passes and the
                                        // second fails, later SALE, PURCHASE, ADJUSTMENT and
                                        // RETURNS files see PRODUCT as invalid, even though
                                        // countFiles already includes the first.
                                        if (flagPR)
                                        {
                                            txtToDt.WriteToLogFile("MainForm_Load ", "Perfect PRODUCT file");
                                            countFiles++;
                                            // PRODUCT is listed and counted together. In SALE, by
                                            // contrast, the listing comes before the extra checks.
                                            csvPassedTypes += "PRODUCT,";
                                            if (!IsApprovalRequired)
                                            {
                                                if (IsDifferentialImport)
                                                {
                                                    if (SPLITFILEPERIOD == "DAY")
                                                    {
                                                        if (isNonFWHCImportStart)
                                                        { splitFileDaywiseNewNaming(FOLDERPATH, fsiNew.Name, validName, dtXMLProduct, "PR"); }
                                                        if (IMPORTAT == "SERVER")
                                                            EntryInFileWiseHashCode(validName, fsiNew.Name, "PR", dtPRODUCT, flagPR);
                                                    }
                                                }
                                                else
                                                {
                                                    // Without differential import the record is written
                                                    // with no split, whatever SPLITFILEPERIOD holds.
                                                    if (IMPORTAT == "SERVER")
                                                        EntryInFileWiseHashCode(validName, fsiNew.Name, "PR", dtPRODUCT, flagPR);
                                                }
                                            }
                                            else
                                            {
                                                if (IMPORTAT == "SERVER")
                                                    EntryInFileWiseHashCode(validName, fsiNew.Name, "PR", dtPRODUCT, flagPR);
                                            }
                                        }
                                        else
                                        {
                                            // A failed PRODUCT file is recorded with flagPR false
                                            // before the log entry. No CSV or uniqueness check is
                                            // involved for this type.
                                            if (IMPORTAT == "SERVER")
                                                EntryInFileWiseHashCode(validName, fsiNew.Name, "PR", dtPRODUCT, flagPR);
                                            txtToDt.WriteToLogFile("MainForm_Load ", "PRODUCT file not present or invalid");
                                        }
                                        break;

                                    case "SALE":
                                        // SALE, PURCHASE and ADJUSTMENT need a valid PRODUCT only
                                        // when CHECKBYPRODUCT is YES; otherwise they are validated
                                        // regardless. A skipped file keeps the flag value it
                                        // already had and gets no server record.
                                        if (flagPR)
                                            flagIN = validateINOTDNFile(FOLDERPATH, SALES, fsiNew.Name, dtXMLSales, "IN");
                                        else
                                        {
                                            // Skipping here leaves flagIN as it was before this
                                            // file, and the test below then acts on that earlier
                                            // value.
                                            if (CHECKBYPRODUCT == "YES")
                                            {
                                                // Unlike the RETAILER skip, this one is only logged
                                                // and adds nothing to MailErrorBody.
                                                txtToDt.WriteToLogFile("MainForm_Load ", "SALE file not checked because PRODUCT file not valid");
                                            }
                                            else
                                            {
                                                // With CHECKBYPRODUCT other than YES, an invalid
                                                // PRODUCT does not stop SALE from being validated,
                                                // counted or recorded.
                                                flagIN = validateINOTDNFile(FOLDERPATH, SALES, fsiNew.Name, dtXMLSales, "IN");
                                            }
                                        }
                                        // If the skip above applied while flagIN was already true,
                                        // the skipped file still enters this block and is read,
                                        // checked and routed. If flagIN was false, the file
                                        // reaches the record at the end of this case instead.
                                        if (flagIN)
                                        {
                                            // "SALE," is appended before the CSV and
                                            // unique-invoice checks, so a sale file that fails
                                            // them still appears in csvPassedTypes but is not
                                            // counted. For example, if PRODUCT passes and SALE
                                            // fails the invoice check, the list reads
                                            // "PRODUCT,SALE," and countFiles is 1.
                                            csvPassedTypes += "SALE,";
                                            // The whole file is read only to count its lines. On
                                            // Windows, the "/" and "\\" separators used across
                                            // this method address the same file.
                                            var fileLines = System.IO.File.ReadAllLines(FOLDERPATH + "/" + fsiNew.Name);
                                            // Three or more lines mark the sale file as carrying
                                            // data. DataFlagIN is set before the CSV and
                                            // unique-invoice checks, so it stays true even if
                                            // those checks then fail.
                                            if (fileLines.Length >= 3)
                                                DataFlagIN = true;
                                            // Both results are taken before the test, so the CSV
                                            // step and the invoice check each run even when the
                                            // other one fails.
                                            bool flagCSV = validateAndCreateCSV("SALE");
                                            // validateAndCreateCSV receives only the type name,
                                            // and validateForUniqueInvoice receives only the file
                                            // name and "IN". Neither is given FOLDERPATH by this
                                            // call.
                                            bool flagUniqueInvoice = validateForUniqueInvoice(fsiNew.Name.ToString(), "IN");
                                            if (flagCSV && (flagUniqueInvoice))
                                            {
                                                // countFiles rises only after both checks pass,
                                                // whereas csvPassedTypes was already extended above.
                                                countFiles++;
                                                txtToDt.WriteToLogFile("MainForm_Load ", "Perfect SALE file");
                                                if (!IsApprovalRequired)
                                                {
                                                    if (IsDifferentialImport)
                                                    {
                                                        // DAY is the only SPLITFILEPERIOD value with a
                                                        // period-rejection branch. MONTH is tested
                                                        // separately below, and any other value matches
                                                        // neither test.
                                                        if (SPLITFILEPERIOD == "DAY")
                                                        {
                                                            // returnPeriodFlag, isFileForDiff and isFileForOld
                                                            // are not set in this method. They describe the file
                                                            // just validated and only hold until the reset after
                                                            // the switch.
                                                            if (returnPeriodFlag)
                                                            {
                                                                // An in-period file is split first, when
                                                                // isNonFWHCImportStart is set, and then recorded
                                                                // under its plain validName.
                                                                if (isNonFWHCImportStart)
                                                                { splitFileDaywiseNewNaming(FOLDERPATH, fsiNew.Name, validName, dtXMLSales, "IN"); }
                                                                // The record follows the split, so it is written
                                                                // only after the split has returned without
                                                                // throwing.
                                                                if (IMPORTAT == "SERVER")
                                                                    EntryInFileWiseHashCode(validName, fsiNew.Name, "IN", dtSALES, flagIN);
                                                            }
                                                            else
                                                            {
                                                                // An out-of-period file goes to the differential or
                                                                // the old rejection folder. Only the differential
                                                                // one gets a server record, under validName with
                                                                // "_PeriodRejected" appended. If neither flag is set
                                                                // the file stays in FOLDERPATH, but it is still
                                                                // logged and reported as rejected.
                                                                if (isFileForDiff)
                                                                {
                                                                    // The server record is written before the copy. If
                                                                    // the copy or delete then throws, the record exists
                                                                    // while the file is still in FOLDERPATH.
                                                                    if (IMPORTAT == "SERVER")
                                                                        EntryInFileWiseHashCode(validName + "_PeriodRejected", fsiNew.Name, "IN", dtSALES, flagIN);
                                                                    // Copy with overwrite followed by Delete acts as a
                                                                    // move that replaces any file of the same name
                                                                    // already in the rejection folder. File.Move on .NET
                                                                    // Framework throws when the target exists.
                                                                    System.IO.File.Copy(FOLDERPATH + "\\" + fsiNew.Name.ToString(), PeriodRejectedDiffPath + "\\" + fsiNew.Name.ToString(), true);
                                                                    // The delete runs only after a successful copy. If
                                                                    // the copy throws, the exception reaches the catch
                                                                    // and the source file stays where it was.
                                                                    System.IO.File.Delete(FOLDERPATH + "\\" + fsiNew.Name.ToString());
                                                                    // Keeps list from holding a path that has just left
                                                                    // FOLDERPATH.
                                                                    list.Remove(FOLDERPATH + "\\" + fsiNew.Name);
                                                                }
                                                                else if (isFileForOld)
                                                                {
                                                                    // Old-period rejects get no server record at all,
                                                                    // only the move, the log entry and the mail entry.
                                                                    System.IO.File.Copy(FOLDERPATH + "\\" + fsiNew.Name.ToString(), PeriodRejectedOldPath + "\\" + fsiNew.Name.ToString(), true);
                                                                    System.IO.File.Delete(FOLDERPATH + "\\" + fsiNew.Name.ToString());
                                                                    list.Remove(FOLDERPATH + "\\" + fsiNew.Name);
                                                                }
                                                                txtToDt.WriteToLogFile("MainForm_Load ", "Period Rejected File " + fsiNew.Name + " ");
                                                                // These entries carry neither the distName prefix
                                                                // nor a "<br/>" separator, so consecutive rejected
                                                                // names follow one another on the same line of the
                                                                // mail body.
                                                                MailErrorBody += " Period Rejected File " + fsiNew.Name;
                                                            }
                                                        }
                                                        // For MONTH, a sale file outside the period is
                                                        // neither split nor moved, and this branch writes no
                                                        // server record.
                                                        if (SPLITFILEPERIOD == "MONTH")
                                                        {
                                                            // Month splitting writes no server record in this
                                                            // branch, whatever the period result.
                                                            if (returnPeriodFlag)
                                                                splitFileMonthwise(FOLDERPATH, fsiNew.Name, validName, dtXMLSales, "IN");
                                                        }
                                                    }
                                                    else
                                                    {
                                                        // Without differential import the period result is
                                                        // not consulted. An out-of-period sale file is
                                                        // recorded normally and is not moved to a rejection
                                                        // folder.
                                                        if (IMPORTAT == "SERVER")
                                                            EntryInFileWiseHashCode(validName, fsiNew.Name, "IN", dtSALES, flagIN);
                                                    }
                                                }
                                                else
                                                {
                                                    // With approval required, the period result is also
                                                    // ignored and the file is simply recorded.
                                                    if (IMPORTAT == "SERVER")
                                                        EntryInFileWiseHashCode(validName, fsiNew.Name, "IN", dtSALES, flagIN);
                                                }
                                            }
                                            else
                                            {
                                                // A sale file that fails the CSV or unique-invoice
                                                // check also clears flagPR and flagAD. Later
                                                // PURCHASE, ADJUSTMENT and RETURNS files then see
                                                // PRODUCT as invalid, and BILL, CLOSINGSTOCK and
                                                // RETURNS see SALE as invalid.
                                                flagIN = false;
                                                flagPR = false;
                                                flagAD = false;
                                                // The record is written after flagIN is cleared. It
                                                // therefore carries a false result for a sale file
                                                // that passed its validator but failed a later
                                                // check.
                                                if (IMPORTAT == "SERVER")
                                                    EntryInFileWiseHashCode(validName, fsiNew.Name, "IN", dtSALES, flagIN);
                                            }
                                        }
                                        else
                                        {
                                            // Reached when validation failed, and also when the
                                            // CHECKBYPRODUCT skip left flagIN false. Such a
                                            // skipped file is recorded here with a false result.
                                            if (IMPORTAT == "SERVER")
                                                EntryInFileWiseHashCode(validName, fsiNew.Name, "IN", dtSALES, flagIN);
                                        }
                                        break;

                                    // PURCHASE follows SALE's pattern with two differences.
                                    // "PURCHASE," is added only after the CSV and uniqueness
                                    // checks both pass, and DataFlagIN is never touched.
                                    case "PURCHASE":
                                        if (flagPR)
                                            flagDN = validateINOTDNFile(FOLDERPATH, PURCHASE, fsiNew.Name, dtXMLPurchase, "DN");
                                        else
                                        {
                                            // As with SALE, the skip leaves flagDN at its earlier
                                            // value, and the test below acts on that value.
                                            if (CHECKBYPRODUCT == "YES")
                                            {
                                                // This skip is only logged, with no MailErrorBody
                                                // entry.
                                                txtToDt.WriteToLogFile("MainForm_Load ", "PURCHASE file not checked because PRODUCT file not valid");
                                            }
                                            else
                                            {
                                                flagDN = validateINOTDNFile(FOLDERPATH, PURCHASE, fsiNew.Name, dtXMLPurchase, "DN");
                                            }
                                        }
                                        if (flagDN)
                                        {
                                            bool flagCSV = validateAndCreateCSV("PURCHASE");
                                            bool flagUniqueInvoice = validateForUniqueInvoice(fsiNew.Name.ToString(), "DN");
                                            if (flagCSV && (flagUniqueInvoice))
                                            {
                                                txtToDt.WriteToLogFile("MainForm_Load ", "Perfect PURCHASE file");
                                                csvPassedTypes += "PURCHASE,";
                                                countFiles++;
                                                if (!IsApprovalRequired)
                                                {
                                                    if (IsDifferentialImport)
                                                    {
                                                        if (SPLITFILEPERIOD == "DAY")
                                                        {
                                                            if (returnPeriodFlag)
                                                            {
                                                                if (isNonFWHCImportStart)
                                                                { splitFileDaywiseNewNaming(FOLDERPATH, fsiNew.Name, validName, dtXMLPurchase, "DN"); }
                                                                if (IMPORTAT == "SERVER")
                                                                    EntryInFileWiseHashCode(validName, fsiNew.Name, "DN", dtSALES, flagDN);
                                                            }
                                                            else
                                                            {
                                                                if (isFileForDiff)
                                                                {
                                                                    if (IMPORTAT == "SERVER")
                                                                        EntryInFileWiseHashCode(validName + "_PeriodRejected", fsiNew.Name, "DN", dtSALES, flagDN);
                                                                    System.IO.File.Copy(FOLDERPATH + "\\" + fsiNew.Name.ToString(), PeriodRejectedDiffPath + "\\" + fsiNew.Name.ToString(), true);
                                                                    System.IO.File.Delete(FOLDERPATH + "\\" + fsiNew.Name.ToString());
                                                                    list.Remove(FOLDERPATH + "\\" + fsiNew.Name.ToString());
                                                                }
                                                                else if (isFileForOld)
                                                                {
                                                                    System.IO.File.Copy(FOLDERPATH + "\\" + fsiNew.Name.ToString(), PeriodRejectedOldPath + "\\" + fsiNew.Name.ToString(), true);
                                                                    System.IO.File.Delete(FOLDERPATH + "\\" + fsiNew.Name.ToString());
                                                                    list.Remove(FOLDERPATH + "\\" + fsiNew.Name.ToString());
                                                                }
                                                                txtToDt.WriteToLogFile("MainForm_Load ", "Period Rejected File " + fsiNew.Name + " ");
                                                                MailErrorBody += " Period Rejected File " + fsiNew.Name;
                                                            }
                                                        }
                                                        // Purchase month splitting runs whatever
                                                        // returnPeriodFlag says.
                                                        if (SPLITFILEPERIOD == "MONTH")
                                                            splitFileMonthwise(FOLDERPATH, fsiNew.Name, validName, dtXMLPurchase, "DN");
                                                    }
                                                    else
                                                    {
                                                        if (IMPORTAT == "SERVER")
                                                            EntryInFileWiseHashCode(validName, fsiNew.Name, "DN", dtSALES, flagDN);
                                                    }
                                                }
                                                else
                                                {
                                                    if (IMPORTAT == "SERVER")
                                                        EntryInFileWiseHashCode(validName, fsiNew.Name, "DN", dtSALES, flagDN);
                                                }
                                            }
                                            else
                                            {
                                                // A purchase failure clears only flagDN; unlike the
                                                // sale case, PRODUCT and RETAILER results stand.
                                                flagDN = false;
                                                // The record carries flagDN false, so the
                                                // validator's earlier true result does not reach it.
                                                if (IMPORTAT == "SERVER")
                                                    EntryInFileWiseHashCode(validName, fsiNew.Name, "DN", dtSALES, flagDN);
                                            }
                                        }
                                        else
                                        {
                                            // As in SALE, a file skipped for CHECKBYPRODUCT while
                                            // flagDN is false is recorded here with a false
                                            // result.
                                            if (IMPORTAT == "SERVER")
                                                EntryInFileWiseHashCode(validName, fsiNew.Name, "DN", dtSALES, flagDN);
                                        }
                                        break;

                                    // ADJUSTMENT is the only type whose row content is inspected
                                    // here. That content decides DataFlagOT for a RETAILER file
                                    // later in the sequence.
                                    case "ADJUSTMENT":
                                        if (flagPR)
                                            flagOT = validateINOTDNFile(FOLDERPATH, OTHERTRNS, fsiNew.Name, dtXMLOtherTrans, "OT");
                                        else
                                        {
                                            if (CHECKBYPRODUCT == "YES")
                                            {
                                                // This skip is only logged, with no MailErrorBody
                                                // entry.
                                                txtToDt.WriteToLogFile("MainForm_Load ", "ADJUSTMENT file not checked because PRODUCT file not valid");
                                            }
                                            else
                                                flagOT = validateINOTDNFile(FOLDERPATH, OTHERTRNS, fsiNew.Name, dtXMLOtherTrans, "OT");
                                        }
                                        if (flagOT)
                                        {
                                            // As with PURCHASE, csvPassedTypes and countFiles
                                            // change only after both checks pass.
                                            bool flagCSV = validateAndCreateCSV("ADJUSTMENT");
                                            bool flagUniqueInvoice = validateForUniqueInvoice(fsiNew.Name.ToString(), "OT");
                                            if (flagCSV && (flagUniqueInvoice))
                                            {
                                                txtToDt.WriteToLogFile("MainForm_Load ", "Perfect ADJUSTMENT file");
                                                csvPassedTypes += "ADJUSTMENT,";
                                                countFiles++;
                                                // The file is read only after the checks pass, so a
                                                // file that failed them never reaches the DataFlagOT
                                                // logic.
                                                var fileLines = System.IO.File.ReadAllLines(FOLDERPATH + "/" + fsiNew.Name);
                                                // Only a file of three or more lines is converted. A
                                                // shorter file leaves DataFlagOT as it was.
                                                if (fileLines.Length >= 3)
                                                {
                                                    // Conversion according to distributor's format
                                                    txtToDt.iniFileCreationIN(FOLDERPATH, fsiNew.Name);
                                                    DataTable dt = new DataTable();
                                                    // The table stays empty unless FILETYPE is CSV. In
                                                    // that case the loop below does not touch
                                                    // DataFlagOT.
                                                    if (FILETYPE == "CSV")
                                                    {
                                                        txtToDt.iniFileCreationINCSV(FOLDERPATH, fsiNew.Name, FIELDSEPARATOR);
                                                        // ReadCSVToTable is called with the "IN" code and
                                                        // DISTDATEFORMAT. The table it returns must contain
                                                        // a "vendorcode" column for the loop below.
                                                        dt = txtToDt.ReadCSVToTable(FOLDERPATH, fsiNew.Name, "IN", DISTDATEFORMAT);
                                                    }
                                                    // DataFlagOT is overwritten on every row, so only
                                                    // the last row decides. Vendor codes "V1", "", "V2"
                                                    // give true, while "V1", "V2", "" give false. An
                                                    // adjustment file whose last row has a vendor code
                                                    // is what lets a later RETAILER file be validated.
                                                    for (int ctr = 0; ctr < dt.Rows.Count; ctr++)
                                                    {
                                                        // DataRow's string indexer throws ArgumentException
                                                        // when the table has no "vendorcode" column, and
                                                        // that exception ends this distributor's import
                                                        // through the catch. A DBNull cell turns into ""
                                                        // through ToString, so it counts as an empty vendor
                                                        // code.
                                                        if (dt.Rows[ctr]["vendorcode"].ToString() == "")
                                                        {
                                                            DataFlagOT = false;
                                                        }
                                                        else
                                                        {
                                                            DataFlagOT = true;
                                                        }
                                                    }
                                                }
                                                // DataFlagOT is settled before the routing below, so
                                                // even an out-of-period adjustment file can enable a
                                                // later RETAILER check.
                                                if (!IsApprovalRequired)
                                                {
                                                    if (IsDifferentialImport)
                                                    {
                                                        if (SPLITFILEPERIOD == "DAY")
                                                        {
                                                            if (returnPeriodFlag)
                                                            {
                                                                if (isNonFWHCImportStart)
                                                                { splitFileDaywiseNewNaming(FOLDERPATH, fsiNew.Name, validName, dtXMLOtherTrans, "OT"); }
                                                                if (IMPORTAT == "SERVER")
                                                                    EntryInFileWiseHashCode(validName, fsiNew.Name, "OT", dtSALES, flagOT);
                                                            }
                                                            else
                                                            {
                                                                if (isFileForDiff)
                                                                {
                                                                    if (IMPORTAT == "SERVER")
                                                                        EntryInFileWiseHashCode(validName + "_PeriodRejected", fsiNew.Name, "OT", dtSALES, flagOT);
                                                                    System.IO.File.Copy(FOLDERPATH + "\\" + fsiNew.Name.ToString(), PeriodRejectedDiffPath + "\\" + fsiNew.Name.ToString(), true);
                                                                    System.IO.File.Delete(FOLDERPATH + "\\" + fsiNew.Name.ToString());
                                                                    list.Remove(FOLDERPATH + "\\" + fsiNew.Name.ToString());
                                                                }
                                                                else if (isFileForOld)
                                                                {
                                                                    System.IO.File.Copy(FOLDERPATH + "\\" + fsiNew.Name.ToString(), PeriodRejectedOldPath + "\\" + fsiNew.Name.ToString(), true);
                                                                    System.IO.File.Delete(FOLDERPATH + "\\" + fsiNew.Name.ToString());
                                                                    list.Remove(FOLDERPATH + "\\" + fsiNew.Name.ToString());
                                                                }
                                                                txtToDt.WriteToLogFile("MainForm_Load ", "Period Rejected File " + fsiNew.Name + " ");
                                                                MailErrorBody += " Period Rejected File " + fsiNew.Name;
                                                            }
                                                        }
                                                        // As with PURCHASE, month splitting here ignores
                                                        // returnPeriodFlag.
                                                        if (SPLITFILEPERIOD == "MONTH")
                                                            splitFileMonthwise(FOLDERPATH, fsiNew.Name, validName, dtXMLOtherTrans, "OT");
                                                    }
                                                    else
                                                    {
                                                        if (IMPORTAT == "SERVER")
                                                            EntryInFileWiseHashCode(validName, fsiNew.Name, "OT", dtSALES, flagOT);
                                                    }
                                                }
                                                else
                                                {
                                                    if (IMPORTAT == "SERVER")
                                                        EntryInFileWiseHashCode(validName, fsiNew.Name, "OT", dtSALES, flagOT);
                                                }
                                            }
                                            else
                                            {
                                                // An adjustment failure clears only flagOT;
                                                // DataFlagOT is left as it was.
                                                flagOT = false;
                                                // The record carries flagOT false after the failed
                                                // checks.
                                                if (IMPORTAT == "SERVER")
                                                    EntryInFileWiseHashCode(validName, fsiNew.Name, "OT", dtSALES, flagOT);
                                            }
                                        }
                                        else
                                        {
                                            // A CHECKBYPRODUCT skip with flagOT already false is
                                            // recorded here with a false result. If flagOT was
                                            // true from before, the skipped file goes through the
                                            // checks above instead.
                                            if (IMPORTAT == "SERVER")
                                                EntryInFileWiseHashCode(validName, fsiNew.Name, "OT", dtSALES, flagOT);
                                        }
                                        break;

                                    case "OUTSTANDING":
                                        // OUTSTANDING depends on no other type and is never split
                                        // here. In differential import without approval it is
                                        // recorded only for DAY splitting.
                                        flagOS = validateOSFile(FOLDERPATH, ITEM, fsiNew.Name, dtXMLOutstanding, "OS");
                                        // OUTSTANDING is counted and listed as soon as its
                                        // validator passes. There is no CSV or uniqueness step for
                                        // this type.
                                        if (flagOS)
                                        {
                                            txtToDt.WriteToLogFile("MainForm_Load ", "Perfect OUTSTANDING file");
                                            countFiles++;
                                            csvPassedTypes += "OUTSTANDING,";
                                            if (!IsApprovalRequired)
                                            {
                                                if (IsDifferentialImport)
                                                {
                                                    if (SPLITFILEPERIOD == "DAY")
                                                    {
                                                        if (IMPORTAT == "SERVER")
                                                            EntryInFileWiseHashCode(validName, fsiNew.Name, "OS", dtOUTSTANDING, flagOS);
                                                    }
                                                }
                                                else
                                                {
                                                    if (IMPORTAT == "SERVER")
                                                        EntryInFileWiseHashCode(validName, fsiNew.Name, "OS", dtOUTSTANDING, flagOS);
                                                }
                                            }
                                            else
                                            {
                                                if (IMPORTAT == "SERVER")
                                                    EntryInFileWiseHashCode(validName, fsiNew.Name, "OS", dtOUTSTANDING, flagOS);
                                            }
                                        }
                                        else
                                        {
                                            if (IMPORTAT == "SERVER")
                                                EntryInFileWiseHashCode(validName, fsiNew.Name, "OS", dtOUTSTANDING, flagOS);
                                            // The failure is recorded before the log entry,
                                            // matching the order used for PRODUCT.
                                            txtToDt.WriteToLogFile("MainForm_Load ", "OS file not present or invalid");
                                        }
                                        break;

                                    case "BILL":
                                        // BILL is validated on its own but counted only when SALE
                                        // passed. A valid bill with an invalid sale is recorded
                                        // and logged, not counted.
                                        flagBL = validateBILLFile(FOLDERPATH, SALES, fsiNew.Name, dtXMLBill, "BL");
                                        // flagBL is tested before flagIN, so an invalid bill is
                                        // recorded without regard to the SALE result.
                                        if (flagBL)
                                        {
                                            // flagIN reflects the last SALE file processed,
                                            // including a clear after a failed sale check.
                                            if (flagIN)
                                            {
                                                // "BILL," is appended before the unique-bill check,
                                                // so a bill that fails that check is listed but not
                                                // counted.
                                                txtToDt.WriteToLogFile("MainForm_Load ", "Perfect BILL file");
                                                csvPassedTypes += "BILL,";
                                                var fileLines = System.IO.File.ReadAllLines(FOLDERPATH + "/" + fsiNew.Name);
                                                // A bill of three or more lines also sets
                                                // DataFlagIN, even when the unique-bill check below
                                                // fails, and that lets a later RETAILER file be
                                                // validated.
                                                if (fileLines.Length >= 3)
                                                    DataFlagIN = true;
                                                // Only the file name is passed. The result gates
                                                // countFiles but leaves flagBL unchanged.
                                                bool flagUniqueBill = validateForUniqueBILL(fsiNew.Name.ToString());
                                                if (flagUniqueBill)
                                                {
                                                    countFiles++;
                                                    if (!IsApprovalRequired)
                                                    {
                                                        if (IsDifferentialImport)
                                                        {
                                                            if (SPLITFILEPERIOD == "DAY")
                                                            {
                                                                // With differential import a bill is never
                                                                // day-split. DAY only writes the record.
                                                                if (IMPORTAT == "SERVER")
                                                                    EntryInFileWiseHashCode(validName, fsiNew.Name, "BL", dtBILL, flagBL);
                                                            }
                                                            // MONTH splits the bill without writing a server
                                                            // record here, and the split ignores
                                                            // returnPeriodFlag.
                                                            if (SPLITFILEPERIOD == "MONTH")
                                                                splitFileMonthwise(FOLDERPATH, fsiNew.Name, validName, dtXMLBill, "BL");
                                                        }
                                                        else
                                                        {
                                                            if (IMPORTAT == "SERVER")
                                                                EntryInFileWiseHashCode(validName, fsiNew.Name, "BL", dtBILL, flagBL);
                                                        }
                                                    }
                                                    else
                                                    {
                                                        if (IMPORTAT == "SERVER")
                                                            EntryInFileWiseHashCode(validName, fsiNew.Name, "BL", dtBILL, flagBL);
                                                    }
                                                }
                                                else
                                                {
                                                    // flagBL is still true at this point, so a bill that
                                                    // failed the unique-bill check is recorded with a
                                                    // true result.
                                                    if (IMPORTAT == "SERVER")
                                                        EntryInFileWiseHashCode(validName, fsiNew.Name, "BL", dtBILL, flagBL);
                                                }
                                            }
                                            else
                                            {
                                                // This record also carries flagBL true, although the
                                                // file is neither counted nor listed.
                                                if (IMPORTAT == "SERVER")
                                                    EntryInFileWiseHashCode(validName, fsiNew.Name, "BL", dtBILL, flagBL);
                                                txtToDt.WriteToLogFile("MainForm_Load ", "Perfect BILL file, but SALE file invalid ");
                                            }
                                        }
                                        else
                                        {
                                            // The record carries flagBL false.
                                            if (IMPORTAT == "SERVER")
                                                EntryInFileWiseHashCode(validName, fsiNew.Name, "BL", dtBILL, flagBL);
                                        }
                                        break;

                                    // CLOSINGSTOCK's validator runs regardless of PRODUCT or
                                    // CHECKBYPRODUCT. Only counting depends on SALE.
                                    case "CLOSINGSTOCK":
                                        flagCL = validateCLFile(FOLDERPATH, ITEM, fsiNew.Name, dtXMLClosingStock, "CL");
                                        if (flagCL)
                                        {
                                            // As with BILL, a valid closing stock file counts
                                            // toward TOTALFILES only when SALE passed.
                                            if (flagIN)
                                            {
                                                txtToDt.WriteToLogFile("MainForm_Load ", "Perfect CLOSINGSTOCK file");
                                                countFiles++;
                                                csvPassedTypes += "CLOSINGSTOCK,";
                                                if (!IsApprovalRequired)
                                                {
                                                    // Closing stock is never split here. With
                                                    // differential import it is recorded only for DAY.
                                                    if (IsDifferentialImport)
                                                    {
                                                        if (SPLITFILEPERIOD == "DAY")
                                                        {
                                                            if (IMPORTAT == "SERVER")
                                                                EntryInFileWiseHashCode(validName, fsiNew.Name, "CL", dtCLOSINGS, flagCL);
                                                        }
                                                    }
                                                    else
                                                    {
                                                        if (IMPORTAT == "SERVER")
                                                            EntryInFileWiseHashCode(validName, fsiNew.Name, "CL", dtCLOSINGS, flagCL);
                                                    }
                                                }
                                                else
                                                {
                                                    if (IMPORTAT == "SERVER")
                                                        EntryInFileWiseHashCode(validName, fsiNew.Name, "CL", dtCLOSINGS, flagCL);
                                                }
                                            }
                                            else
                                            {
                                                if (IMPORTAT == "SERVER")
                                                    EntryInFileWiseHashCode(validName, fsiNew.Name, "CL", dtCLOSINGS, flagCL);
                                                // The record carries flagCL true even though the
                                                // file is not counted.
                                                txtToDt.WriteToLogFile("MainForm_Load ", "Perfect CLOSINGSTOCK file, but SALE file invalid ");
                                            }
                                        }
                                        else
                                        {
                                            if (IMPORTAT == "SERVER")
                                                EntryInFileWiseHashCode(validName, fsiNew.Name, "CL", dtCLOSINGS, flagCL);
                                            txtToDt.WriteToLogFile("MainForm_Load ", "CL file not present or invalid");
                                        }
                                        break;

                                    case "RETURNS":
                                        // RETURNS has no CHECKBYPRODUCT fallback. With PRODUCT
                                        // invalid the file is not validated, and flagINReturn
                                        // keeps whatever value it already had.
                                        if (flagPR)
                                            flagINReturn = validateINOTDNFile(FOLDERPATH, PURCHASE, fsiNew.Name, dtXMLReturn, "RT");
                                        // When flagPR is false and flagINReturn is already true,
                                        // the unvalidated file still enters this block.
                                        if (flagINReturn)
                                        {
                                            // The file is counted only while flagIN is true, so a
                                            // sale failure earlier in the sequence blocks it.
                                            if (flagIN)
                                            {
                                                txtToDt.WriteToLogFile("MainForm_Load ", "Perfect RETURNS file");
                                                csvPassedTypes += "RETURNS,";
                                                countFiles++;
                                                if (!IsApprovalRequired)
                                                {
                                                    if (IsDifferentialImport)
                                                    {
                                                        if (SPLITFILEPERIOD == "DAY")
                                                        {
                                                            // The day split applies only when
                                                            // isNonFWHCImportStart is set. Unlike SALE, PURCHASE
                                                            // and ADJUSTMENT, returns files have no
                                                            // period-rejection branch.
                                                            if (isNonFWHCImportStart)
                                                            { splitFileDaywiseNewNaming(FOLDERPATH, fsiNew.Name, validName, dtXMLReturn, "RT"); }
                                                            if (IMPORTAT == "SERVER")
                                                                EntryInFileWiseHashCode(validName, fsiNew.Name, "RT", dtRETURN, flagINReturn);
                                                        }
                                                        // MONTH splits the file without a server record or a
                                                        // period test.
                                                        if (SPLITFILEPERIOD == "MONTH")
                                                            splitFileMonthwise(FOLDERPATH, fsiNew.Name, validName, dtXMLReturn, "RT");
                                                    }
                                                    else
                                                    {
                                                        if (IMPORTAT == "SERVER")
                                                            EntryInFileWiseHashCode(validName, fsiNew.Name, "RT", dtRETURN, flagINReturn);
                                                    }
                                                }
                                                else
                                                {
                                                    if (IMPORTAT == "SERVER")
                                                        EntryInFileWiseHashCode(validName, fsiNew.Name, "RT", dtRETURN, flagINReturn);
                                                }
                                            }
                                            else
                                            {
                                                if (IMPORTAT == "SERVER")
                                                    EntryInFileWiseHashCode(validName, fsiNew.Name, "RT", dtRETURN, flagINReturn);
                                                // Logged after the record, which carries
                                                // flagINReturn true.
                                                txtToDt.WriteToLogFile("MainForm_Load ", "Perfect RETURNS file, but SALE file invalid ");
                                            }
                                        }
                                        else
                                        {
                                            // A validation failure, or a skip while flagINReturn
                                            // was false, ends here with a false record.
                                            if (IMPORTAT == "SERVER")
                                                EntryInFileWiseHashCode(validName, fsiNew.Name, "RT", dtRETURN, flagINReturn);
                                        }
                                        break;
                                }
                               // These are reset after every file, including one whose type
                               // matches no case, so a period result never carries into the next
                               // file.
                               returnPeriodFlag = true;
                                isFileForDiff = false;
                                isFileForOld = false;
                                IsPostDatedData = false;
                            }
                            else
                            {
                                // A name that fails both prefix tests is logged and added to the
                                // alert mail body without any validation.
                                txtToDt.WriteToLogFile("MainForm_Load ", "Invalid file name");
                                // The file is not validated, counted or recorded. It still matches
                                // the final wildcard below, so it moves with the batch when the
                                // count reaches TOTALFILES.
                                MailErrorBody += distName + ": Invalid file name of " + fsiNew.Name + " <br/> ";
                            }
                        }
                        // Advanced only after every file of the current type has been handled. An
                        // exception before this line leaves it pointing at the failing type for
                        // the catch log.
                        sequenceIndex++;
                    }
                    // This search repeats the prefix without a type. It therefore also finds files
                    // of types not in the sequence and files that failed the name test. Files
                    // already moved to a period-rejection folder are no longer in FOLDERPATH and
                    // are not found.
                    foreach (FileSystemInfo fsi in di.GetFileSystemInfos(COMPANYALIAS + "_" + DIST_ERPCODE + "_*." + FILEEXTENSION))
                    {
                        // TOTALFILES is compared as text, so it must be a plain decimal count:
                        // "09" never equals "9". countFiles does not change inside this loop, so
                        // either every matching file moves to WHOLEFILEFOLDERPATH or none does.
                        // Otherwise they all stay in FOLDERPATH.
                        if (countFiles.ToString() == TOTALFILES)
                        {
                            // Overwrite is true, so a file of the same name already in
                            // WHOLEFILEFOLDERPATH is replaced.
                            System.IO.File.Copy(FOLDERPATH + "/" + fsi.Name, WHOLEFILEFOLDERPATH + "/" + fsi.Name, true);
                            // Runs only after the copy succeeds. A copy failure sends control to
                            // the catch with the remaining files still in FOLDERPATH.
                            System.IO.File.Delete(FOLDERPATH + "/" + fsi.Name);
                            list.Remove(FOLDERPATH + "/" + fsi.Name);
                        }
                    }
                    if (!(flagAD && flagDN && flagPR && flagIN) || !flagOT)
                    {
                        if (SENDMAILFLAG == "YES")
                        {
                            if ((TOEMAILID != ""))
                            {
                            }
                        }
                    }
                }
                else if (FILENAMING == "3")
                {
                    // This naming has no underscore after DIST_ERPCODE, and every matching file is
                    // treated as a company purchase file. The day split runs whatever the
                    // approval, differential or isNonFWHCImportStart settings are.
                    foreach (FileSystemInfo fsi in di.GetFileSystemInfos(COMPANYALIAS + "_" +
                                        DIST_ERPCODE + "*." + FILEEXTENSION))
                    {
                        // Each company purchase file overwrites flagCOMDN, so after the loop the
                        // flag holds only the last file's result.
                        flagCOMDN = validateINOTDNFile(FOLDERPATH, PURCHASE, fsi.Name, dtXMLCompanyPurchase, "CP");
                        if (flagCOMDN)
                        {
                            txtToDt.WriteToLogFile("MainForm_Load ", "Perfect COMPANY PURCHASE file");
                            // countFiles is incremented here, but no TOTALFILES comparison follows
                            // in this branch.
                            countFiles++;
                            // Only DAY is handled. Any other SPLITFILEPERIOD leaves a passing file
                            // unsplit.
                            if (SPLITFILEPERIOD == "DAY")
                                splitFileDaywiseNewNaming(FOLDERPATH, fsi.Name, validName, dtXMLCompanyPurchase, "CP");
                        }
                        // Every file moves to WHOLEFILEFOLDERPATH whether it passed or not, and no
                        // server record is written for this naming.
                        System.IO.File.Copy(FOLDERPATH + "/" + fsi.Name, WHOLEFILEFOLDERPATH + "/" + fsi.Name, true);
                        // Each file moves right after its own check, so an exception on a later
                        // file leaves the earlier ones already in WHOLEFILEFOLDERPATH.
                        System.IO.File.Delete(FOLDERPATH + "/" + fsi.Name);
                        list.Remove(FOLDERPATH + "/" + fsi.Name);
                    }
                }
            }
            catch (Exception ex)
            {
                // An exception from any file ends this distributor's import, and the pass goes on
                // with the next distributor. Files already moved stay moved and the rest remain in
                // FOLDERPATH.
                txtToDt.WriteToAppLogFile("importFiles " + (sequenceIndex < strArrFileSequenceDist.Length ? strArrFileSequenceDist[sequenceIndex] : "") + " : " + DIST_ERPCODE + " ", ex.Message);

                // The exception message has already been written to the application log, whether
                // or not this alert is raised.
                if (IsAlertSystem)
                {
                    // A new ProcessDML is created for each failure and used only for this one
                    // entry.
                    ProcessDML notificationpro = new ProcessDML();
                    // If ReceivePath does not exist, GetFiles throws DirectoryNotFoundException
                    // inside the catch. That exception then leaves the method after the finally
                    // block runs.
                    DirectoryInfo DIRreceive = new DirectoryInfo(ReceivePath);
                    // Only *.txt files in ReceivePath are counted for the alert, whatever
                    // FILEEXTENSION is.
                    int nooffilesinreceive = DIRreceive.GetFiles("*.txt").Length;
                    // AppSettings returns null for a missing "ProjectForAlert" key, and the
                    // ToString call would then throw from within the catch, with the finally block
                    // still running first. The entry reports the receive-folder count at "Info"
                    // level and uses the Log folder under IFIToolEXEPath.
                    notificationpro.AddEntryInMonitoringDatabase(strSQLiteConn, COMPANYALIAS, 0, IFIToolEXEPath + "\\Log\\", logFile, "Info", "No. of files in Receive " + nooffilesinreceive.ToString(), "0", 0, "FileInspection_IFI", "", "", System.Configuration.ConfigurationSettings.AppSettings["ProjectForAlert"].ToString());
                }
            }
            finally
            {
                // Runs after both success and failure, and is passed null for the sender and the
                // event arguments.
                OnApplicationExit(null, null);
            }
        }
        #endregion
    }
}
