/*
 * Extracts email addresses from folders of XML mail items and writes them to per-folder CSV files,
 * running off the main thread. For each folder in inputListFin it counts the .xml files and
 * creates a destination folder under Constants.savingDestPath named from inputListFinRoot1. It
 * then reads each file into a MailMessage, applies any enabled subject, size, date and attachment
 * filters, and writes sender, To, Cc, Bcc and body addresses. Counters and four status lists
 * indexed by iFileCount are shared with UI methods queued through BeginInvokeOnMainThread.
 * bStopFlag ends the run early, as does a 25-address cap when strProductType is "1".
 */
using System;
using System.Threading;
using System.ComponentModel;
using System.IO;
using AppKit;
using Foundation;
using Aspose.Email.Mapi;
using Aspose.Email;

namespace MsgViewer
{
    public partial class ViewController : NSViewController
    {
        /// <summary>
        /// Runs the whole extraction in one call. Its signature matches BackgroundWorker.DoWork, so
        /// it runs off the main thread when hooked to a worker, and every UI change is therefore
        /// queued with BeginInvokeOnMainThread instead of being made directly. Each step sits in
        /// its own try block that logs a tagged message and moves on, so a failure in one step
        /// rarely stops the run. Only an exception outside the inner blocks reaches the final
        /// catch, and that ends the remaining folders.
        /// </summary>
        private void bkThreadSavingOLM(object sender, DoWorkEventArgs eArgs)
        {
            try
            {
                // Writes the start banner for this run, with the local start time formatted by the
                // current culture. It sits in its own try so that a logging failure cannot stop
                // the extraction that follows.
                Log.WriteLog("\n\n");
                Log.WriteLog("----------------------------------------------");
                Log.WriteLog("Start Date & Time : " + DateTime.Now.ToString());
                Log.WriteLog("----------------------------------------------");
                Log.WriteLog("\n");
                Log.WriteLog("Processing type: OLM Email Address Extraction");
                Log.WriteLog("\n");

            }
            catch (Exception ex)
            {
                // The tag after "in" names the block that failed, so a log line can be traced back
                // to its place in this method. ex.ToString() supplies the exception type, message
                // and stack trace.
                string message = ($"{ex} exception caught");
                Log.WriteErrorLog($" {message} in VC.Thread01");
            }

            try
            {
                // Resets every counter and list that the UI methods read, so a second run starts
                // from zero. iFileCount is the shared index into inputListFin, inputListFinRoot1
                // and the four status lists. It must start at 0 because those lists are filled by
                // Insert at that index.
                iFileCount = 0;
                iFileCountForDisplay = 0;
                TotMailCountList.Clear();
                TotEmailAddCountList.Clear();
                TotExportedCountList.Clear();
                ExportedStatusList.Clear();
                iExportedMailCount = 0;
                ProgressValue = 0;
                // Clearing bStopFlag here also drops any stop request made before this point, so a
                // stop can only take effect after the worker has started.
                bStopFlag = false;
                // iTotAttCountGlobal counts addresses written over the whole run. With
                // strProductType "1" it is the value tested against 25 before every write, so if
                // it were not zeroed, a run following one that reached the cap would stop at once.
                iTotAttCountGlobal = 0;
            }
            catch (Exception ex)
            {
                string message = ($"{ex} exception caught");
                Log.WriteErrorLog($" {message} in VC.Thread02");
            }

            try
            {
                // AppKit views may only be touched on the main thread, so the stop button is shown
                // through a queued call. The worker carries on without waiting for that call to
                // run.
                BeginInvokeOnMainThread(() => { ShowStopButton(); });
            }
            catch (Exception ex)
            {
                string message = ($"{ex} exception caught");
                Log.WriteErrorLog($" {message} in VC.Thread03");

            }

            try
            {
                // Folders are taken in list order. iFileCount is not tied to the foreach; it is
                // advanced by hand on every path that finishes a folder, which keeps the parallel
                // lists aligned. Any new exit from the loop body must also advance it, or later
                // folders will read the wrong destination name and the wrong status slot.
                foreach (var inputFolder in inputListFin)
                {
                    // Stop is checked here once per folder and again before each file inside. A
                    // stop request therefore ends the current file loop at the next file, the
                    // folder is marked Aborted, and this test then ends the folder loop.
                    if (bStopFlag == true)
                    {
                        break;
                    }

                    // When strProductType is "1", no further folder is started once
                    // iTotAttCountGlobal has reached 25. The same test is repeated before every
                    // single address write below, and each write adds exactly 1, so in that mode
                    // the run writes at most 25 addresses in total.
                    if ((strProductType == "1") && (iTotAttCountGlobal >= 25))
                    {
                        break;
                    }

                    try
                    {
                        // Per-folder counters restart for each folder. FromListF, ToListF,
                        // CcListF, BccListF and BodyListF collect each address after it is written
                        // for the current folder, and they are emptied here before the next folder
                        // starts.
                        curMsgCount = 0;
                        iTotAttCount = 0;
                        ProgressValue = 1;
                        // iCurMessageCountGlobal is zeroed per folder here, the same as
                        // curMsgCount, so both count only the current folder's files.
                        iCurMessageCountGlobal = 0;
                        iExportedMailCount = 0;
                        FromListF.Clear();
                        ToListF.Clear();
                        CcListF.Clear();
                        BccListF.Clear();
                        BodyListF.Clear();
                    }
                    catch (Exception ex)
                    {
                        string message = ($"{ex} exception caught");
                        Log.WriteErrorLog($" {message} in VC.Thread0301");
                    }

                    // The queued lambda reads ProgressValue and the other fields when it runs on
                    // the main thread, not when it is queued. It may therefore already see the
                    // per-file step that is set further down rather than the 1 set above.
                    BeginInvokeOnMainThread(() => { UpdateProgressBar(); });

                    //Create Destination Folder
                    string destFolderName = "";
                    string destPath = "";
                    try
                    {
                        // The destination name comes from inputListFinRoot1 at the same index as
                        // the current input folder, so both lists must share one order and length.
                        // If the lookup throws, destPath stays empty, CreateDirectory then fails,
                        // and the Exists check below marks the folder Error.
                        destFolderName = inputListFinRoot1[iFileCount];

                        destPath = Constants.savingDestPath;
                        destPath = destPath + "/" + destFolderName;
                    }
                    catch (Exception ex)
                    {
                        string message = ($"{ex} exception caught");
                        Log.WriteErrorLog($" {message} in VC.Thread.04");
                    }
                    // EnumerateFiles is lazy, so files is walked twice: once to count and once to
                    // process, and each pass lists the directory again. Only .xml files directly
                    // in the folder are taken, and subfolders are ignored. An exception thrown by
                    // this call itself lies outside the folder's try blocks and ends the whole run
                    // in the outer catch.
                    var files = Directory.EnumerateFiles(inputFolder, "*.xml", SearchOption.TopDirectoryOnly);
                    int xmlFileCount = 0;
                    try
                    {
                        // The sequence has to be walked to count it because EnumerateFiles gives
                        // no count. The total feeds both the progress step and the folder's total
                        // in TotMailCountList.
                        foreach (string currentFile in files)
                        {
                            xmlFileCount = xmlFileCount + 1;
                        }

                        // A folder with no .xml files is recorded as Complete with zero counts and
                        // skipped without creating its destination folder. As long as every
                        // earlier folder added exactly one entry to each list, Insert at
                        // iFileCount acts as an append.
                        if (xmlFileCount == 0)
                        {
                            TotMailCountList.Insert((iFileCount), 0);
                            ExportedStatusList.Insert((iFileCount), "Complete");
                            TotExportedCountList.Insert((iFileCount), 0);
                            TotEmailAddCountList.Insert((iFileCount), 0);
                            // Both counters are advanced before continue. Without iFileCount++ the
                            // next folder would reuse this index and read this folder's
                            // destination name.
                            iFileCountForDisplay++;
                            iFileCount++;
                            BeginInvokeOnMainThread(() => { UpdateExportStatus(); });
                            continue;
                        }
                    }
                    catch (Exception ex)
                    {
                        string message = ($"{ex} exception caught");
                        Log.WriteErrorLog($" {message} in VC.Thread.0401");
                    }

                    try
                    {
                        // CreateDirectory also creates any missing parent folders and does nothing
                        // if the folder already exists, so a rerun into the same destination
                        // reuses that folder.
                        Directory.CreateDirectory(destPath);
                    }
                    catch (Exception ex)
                    {
                        string message = ($"{ex} exception caught");
                        Log.WriteErrorLog($" {message} in VC.Thread.05");
                    }

                    // Checking existence after the create step catches every way that step can
                    // fail, including an empty destPath from a failed name lookup. Such a folder
                    // is marked Error with zero counts and skipped.
                    if (!Directory.Exists(destPath))
                    {
                        Log.WriteErrorLog(" Error in VC.Thread.0501");
                        //Move to next folder
                        TotMailCountList.Insert((iFileCount), 0);
                        ExportedStatusList.Insert((iFileCount), "Error");
                        TotExportedCountList.Insert((iFileCount), 0);
                        TotEmailAddCountList.Insert((iFileCount), 0);
                        iFileCountForDisplay++;
                        iFileCount++;
                        BeginInvokeOnMainThread(() => { UpdateExportStatus(); });
                    }
                    else
                    {
                        // iFileCountForDisplay goes up before processing, while iFileCount goes up
                        // only after the folder finishes. During processing the display counter is
                        // therefore one ahead of the index; for the first folder it is 1 while
                        // iFileCount is 0.
                        iFileCountForDisplay++;
                        // This is the progress step per file. For example, 4 files gives 25 and 3
                        // files gives 33.33…. xmlFileCount is at least 1 here because empty folders
                        // continued above.
                        ProgressValue = 100 / ((double)xmlFileCount);
                        // The folder's row starts as "In Progress" with its file total. Its
                        // exported and address counts are then overwritten by index as the files
                        // are worked through.
                        TotMailCountList.Insert((iFileCount), xmlFileCount);
                        ExportedStatusList.Insert((iFileCount), "In Progress");
                        TotExportedCountList.Insert((iFileCount), 0);
                        TotEmailAddCountList.Insert((iFileCount), 0);
                        BeginInvokeOnMainThread(() => { UpdateExportStatus(); });

                        curMsgCount = 0;

                        try
                        {
                            // Each file is read, converted, filtered and mined for addresses. The
                            // try around each file's body means one bad file is logged as
                            // VC.Thread34 and the loop moves on to the next file.
                            foreach (string currentFile in files)
                            {
                                bool bExported = false;
                                try
                                {
                                    // A fresh MailMessage per file is passed by ref to the
                                    // readers, so nothing carries over from the previous file.
                                    MailMessage message1 = new MailMessage();

                                    // These checks run before the file is read, so after a stop,
                                    // or once the cap is reached, no further file is opened. break
                                    // leaves only this folder's file loop; the folder loop then
                                    // stops on the same test.
                                    if (bStopFlag == true)
                                    {
                                        break;
                                    }

                                    if ((strProductType == "1") && (iTotAttCountGlobal >= 25))
                                    {
                                        break;
                                    }

                                    // readStatus starts at 0. If ReadXMLFileToMessage throws, the
                                    // file keeps status 0 but is not counted, because the
                                    // increment is skipped. It still goes on to conversion and
                                    // extraction with whatever message1 holds at that point.
                                    int readStatus = 0;
                                    try
                                    {
                                        readStatus = ReadXMLFileToMessage(currentFile, ref message1);
                                        try
                                        {
                                            // Only status 0 files add to curMsgCount and
                                            // iCurMessageCountGlobal. Files read through the other
                                            // statuses are still processed below but are not
                                            // counted here.
                                            if (readStatus == 0)
                                            {
                                                curMsgCount++;
                                                iCurMessageCountGlobal++;
                                            }
                                        }
                                        catch (Exception ex)
                                        {
                                            string message = ($"{ex} exception caught");
                                            Log.WriteErrorLog($" {message} in VC.Thread.06");
                                            // continue inside this catch moves to the next file,
                                            // skipping conversion and extraction for the current
                                            // one.
                                            continue;
                                        }
                                    }
                                    catch (Exception ex)
                                    {
                                        string message = ($"{ex} exception caught");
                                        Log.WriteErrorLog($" {message} in VC.Thread.07");
                                    }

                                    // For status 1 the file is read again into message1 by
                                    // ReadContactToMessage, and for status 2 by
                                    // ReadCalendarToMessage, after ReadXMLFileToMessage has
                                    // returned that status.
                                    if (readStatus == 1)
                                    {
                                        try
                                        {
                                            ReadContactToMessage(currentFile, ref message1);
                                            // stopFlag is a separate field from bStopFlag. When it
                                            // is 1 after the read, this break leaves the whole
                                            // file loop, not just this step, because the enclosing
                                            // try and if blocks are not loops.
                                            if (stopFlag == 1)
                                            {
                                                break;
                                            }

                                        }
                                        catch (Exception ex)
                                        {
                                            string message = ($"{ex} exception caught");
                                            Log.WriteErrorLog($" {message} in VC.Thread.09");
                                        }
                                    }
                                    if (readStatus == 2)
                                    {
                                        try
                                        {
                                            ReadCalendarToMessage(currentFile, ref message1);
                                            if (stopFlag == 1)
                                            {
                                                break;
                                            }

                                        }
                                        catch (Exception ex)
                                        {
                                            string message = ($"{ex} exception caught");
                                            Log.WriteErrorLog($" {message} in VC.Thread.10");
                                        }
                                    }

                                    // The MAPI copy, made in Unicode format, is used below only by
                                    // the attachment filter. A failed conversion still skips the
                                    // file entirely, even when that filter is off.
                                    MapiMessage mapiMessage = null;
                                    try
                                    {
                                        mapiMessage = MapiMessage.FromMailMessage(message1, MapiConversionOptions.UnicodeFormat);
                                    }
                                    catch (Exception ex)
                                    {
                                        string message = ($"{ex} exception caught");
                                        Log.WriteErrorLog($" {message} in VC.Thread11");
                                        continue;
                                    }

                                    // The extraction count is refreshed after every converted file
                                    // and before any filtering, so it rises even for files whose
                                    // addresses are all filtered out or already written.
                                    BeginInvokeOnMainThread(() => { UpdateExtractionCount(); });

                                    // bTagMatched starts true, so with filtering on, each enabled
                                    // filter can only narrow the match. A filter that throws
                                    // leaves the previous value in place, and the message then
                                    // passes that filter.
                                    bool bTagMatched = true;
                                    try
                                    {
                                        // FilterRoot 1 applies the optional message filters and
                                        // the per-field choices below. Any other value takes the
                                        // else branch at the end, which writes every address from
                                        // every field with no filtering.
                                        if (Constants.FilterRoot == 1)
                                        {
                                            if ((Constants.Check5 == 1) && (Constants.Check51 == 1))
                                            {
                                                try
                                                {
                                                    // IndexOf with OrdinalIgnoreCase keeps the message
                                                    // when Check5Text appears anywhere in the subject,
                                                    // in any letter case. A null Subject throws here;
                                                    // the catch logs VC.Thread12 and bTagMatched stays
                                                    // true.
                                                    if (message1.Subject.IndexOf(Constants.Check5Text, StringComparison.OrdinalIgnoreCase) < 0)
                                                    {
                                                        bTagMatched = false;
                                                    }
                                                    else
                                                    {
                                                        bTagMatched = true;
                                                    }
                                                }
                                                catch (Exception ex)
                                                {
                                                    string message = ($"{ex} exception caught");
                                                    Log.WriteErrorLog($" {message} in VC.Thread12");
                                                }
                                            }
                                            // & on two bools gives the same result as && here
                                            // because both operands are plain reads. Each later
                                            // filter runs only while every earlier one has passed;
                                            // for example, a subject miss sets false and Check6,
                                            // Check8 and Check7 are all skipped.
                                            if ((Constants.Check6 == 1) & (bTagMatched == true))
                                            {
                                                try
                                                {
                                                    // CheckSize decides by rules set in its own code. A
                                                    // false result drops the message from all the
                                                    // address writing below.
                                                    if (CheckSize(message1) == true)
                                                    {
                                                        bTagMatched = true;
                                                    }
                                                    else
                                                    {
                                                        bTagMatched = false;
                                                    }
                                                }
                                                catch (Exception ex)
                                                {
                                                    string message = ($"{ex} exception caught");
                                                    Log.WriteErrorLog($" {message} in VC.Thread13");
                                                }
                                            }
                                            if ((Constants.Check8 == 1) & (bTagMatched == true))
                                            {
                                                try
                                                {
                                                    // CheckDate receives only message1.Date, so the date
                                                    // rule cannot depend on any other part of the
                                                    // message.
                                                    if (CheckDate(message1.Date) == true)
                                                    {
                                                        bTagMatched = true;
                                                    }
                                                    else
                                                    {
                                                        bTagMatched = false;
                                                    }
                                                }
                                                catch (Exception ex)
                                                {
                                                    string message = ($"{ex} exception caught");
                                                    Log.WriteErrorLog($" {message} in VC.Thread14");
                                                }
                                            }
                                            if ((Constants.Check7 == 1) & (bTagMatched == true))
                                            {
                                                try
                                                {
                                                    // Attachments are counted on the MAPI copy rather
                                                    // than on message1. An item with none fails this
                                                    // filter.
                                                    if (mapiMessage.Attachments.Count > 0)
                                                    {
                                                        bTagMatched = true;
                                                    }
                                                    else
                                                    {
                                                        bTagMatched = false;
                                                    }
                                                }
                                                catch (Exception ex)
                                                {
                                                    string message = ($"{ex} exception caught");
                                                    Log.WriteErrorLog($" {message} in VC.Thread15");
                                                }
                                            }
                                            // Only a message that passed every enabled filter
                                            // reaches the address steps. Inside, the From, To, Cc,
                                            // Bcc and body steps each run on their own: a field
                                            // filter that finds no match stops that field's writes
                                            // only, and the later steps still run.
                                            if (bTagMatched == true)
                                            {
                                                // Check1 with Check11 keeps only senders whose
                                                // address contains Check1Text, compared
                                                // case-insensitively; an item without a sender keeps
                                                // none. Check1 without Check11, or no Check1, writes
                                                // every sender.
                                                if (Constants.Check1 == 1)//Contain in from
                                                {
                                                    if (Constants.Check11 == 1)
                                                    {
                                                        // The null test comes first, so || short-circuits
                                                        // and From.Address is never read for a message
                                                        // without a sender.
                                                        if (message1.From == null || message1.From.Address.IndexOf(Constants.Check1Text, StringComparison.OrdinalIgnoreCase) < 0)
                                                        {
                                                            bTagMatched = false;
                                                        }
                                                        else
                                                        {
                                                            bTagMatched = true;
                                                            try
                                                            {
                                                                // This break sits inside the file loop's body rather
                                                                // than in any inner loop, so reaching the cap here
                                                                // ends the folder's file loop. The same holds for
                                                                // every cap check that is not inside a foreach over
                                                                // addresses.
                                                                if ((strProductType == "1") && (iTotAttCountGlobal >= 25))
                                                                {
                                                                    break;
                                                                }
                                                                // Every write follows the same pattern. It skips the
                                                                // address if the matching Find check returns true.
                                                                // Otherwise it writes the CSV row, adds the address
                                                                // to the folder's list, raises the folder and run
                                                                // address counts, copies the folder count into
                                                                // TotEmailAddCountList, and marks the message as
                                                                // having exported something.
                                                                if (!FindAddressInFromFList(message1.From.Address))
                                                                {
                                                                    writeEmailAddr(destPath, "From.csv", message1.From);
                                                                    FromListF.Add(message1.From.Address);
                                                                    iTotAttCount = iTotAttCount + 1;
                                                                    iTotAttCountGlobal = iTotAttCountGlobal + 1;
                                                                    // TotEmailAddCountList is set by index. Its slot
                                                                    // exists because the "In Progress" row was inserted
                                                                    // before the file loop began.
                                                                    TotEmailAddCountList[iFileCount] = iTotAttCount;
                                                                    bExported = true;
                                                                }
                                                            }
                                                            catch (Exception ex)
                                                            {
                                                                string message = ($"{ex} exception caught");
                                                                // VC.Thread20 is also logged by every body block, so
                                                                // this tag alone does not tell those places apart.
                                                                Log.WriteErrorLog($" {message} in VC.Thread20");
                                                            }
                                                        }
                                                    }
                                                    else
                                                    {
                                                        try
                                                        {
                                                            if ((strProductType == "1") && (iTotAttCountGlobal >= 25))
                                                            {
                                                                break;
                                                            }
                                                            // In this path a null From throws on .Address. The
                                                            // catch logs VC.Thread21, and the To, Cc, Bcc and
                                                            // body steps still run because they sit in separate
                                                            // try blocks.
                                                            if (!FindAddressInFromFList(message1.From.Address))
                                                            {
                                                                writeEmailAddr(destPath, "From.csv", message1.From);
                                                                FromListF.Add(message1.From.Address);
                                                                iTotAttCount = iTotAttCount + 1;
                                                                iTotAttCountGlobal = iTotAttCountGlobal + 1;
                                                                TotEmailAddCountList[iFileCount] = iTotAttCount;
                                                                bExported = true;
                                                            }
                                                        }
                                                        catch (Exception ex)
                                                        {
                                                            string message = ($"{ex} exception caught");
                                                            Log.WriteErrorLog($" {message} in VC.Thread21");
                                                        }
                                                    }
                                                }
                                                else
                                                {
                                                    try
                                                    {
                                                        if ((strProductType == "1") && (iTotAttCountGlobal >= 25))
                                                        {
                                                            break;
                                                        }
                                                        if (!FindAddressInFromFList(message1.From.Address))
                                                        {
                                                            writeEmailAddr(destPath, "From.csv", message1.From);
                                                            FromListF.Add(message1.From.Address);
                                                            iTotAttCount = iTotAttCount + 1;
                                                            iTotAttCountGlobal = iTotAttCountGlobal + 1;
                                                            TotEmailAddCountList[iFileCount] = iTotAttCount;
                                                            bExported = true;
                                                        }
                                                    }
                                                    catch (Exception ex)
                                                    {
                                                        string message = ($"{ex} exception caught");
                                                        Log.WriteErrorLog($" {message} in VC.Thread16");
                                                    }
                                                }

                                                // Check2 with Check21 keeps To recipients whose text
                                                // contains any entry of Constants.ToList, compared
                                                // case-insensitively. Check2 without Check21, or no
                                                // Check2, writes every To recipient.
                                                if (Constants.Check2 == 1)//Contain in to
                                                {
                                                    if (Constants.Check21 == 1)
                                                    {
                                                        int matchFound = 0;
                                                        MailAddressCollection messageTo1 = new MailAddressCollection();
                                                        messageTo1 = message1.To;
                                                        // Filter entries form the outer loop and recipients
                                                        // the inner one. A recipient containing two entries
                                                        // reaches the FindAddressInToFList check twice, once
                                                        // per matching entry, and is written only when that
                                                        // check returns false.
                                                        foreach (string filterEntry in Constants.ToList)
                                                        {
                                                            if ((strProductType == "1") && (iTotAttCountGlobal >= 25))
                                                            {
                                                                break;
                                                            }
                                                            foreach (MailAddress ma in messageTo1)
                                                            {
                                                                if ((strProductType == "1") && (iTotAttCountGlobal >= 25))
                                                                {
                                                                    // This break leaves only the recipient loop. The
                                                                    // check before the next entry then leaves the entry
                                                                    // loop, so the cap ends this step without ending the
                                                                    // file loop.
                                                                    break;
                                                                }
                                                                // Matching and the duplicate key both use
                                                                // ma.ToString() in this path, while the unfiltered
                                                                // To paths use ma.Address. Both forms go into
                                                                // ToListF, so when ToString() differs from Address,
                                                                // the two paths store different strings for one
                                                                // recipient.
                                                                string maTmp = ma.ToString();
                                                                if (maTmp.Contains(filterEntry, StringComparison.OrdinalIgnoreCase))
                                                                {
                                                                    bTagMatched = true;
                                                                    matchFound = 1;
                                                                    try
                                                                    {
                                                                        if (!FindAddressInToFList(maTmp))
                                                                        {
                                                                            writeEmailAddr(destPath, "To.csv", ma);
                                                                            ToListF.Add(maTmp);
                                                                            iTotAttCount = iTotAttCount + 1;
                                                                            iTotAttCountGlobal = iTotAttCountGlobal + 1;
                                                                            TotEmailAddCountList[iFileCount] = iTotAttCount;
                                                                            bExported = true;
                                                                        }
                                                                    }
                                                                    catch (Exception ex)
                                                                    {
                                                                        string message = ($"{ex} exception caught");
                                                                        Log.WriteErrorLog($" {message} in VC.Thread22");
                                                                    }
                                                                }
                                                            }
                                                        }
                                                        if (matchFound == 0)
                                                        {
                                                            bTagMatched = false;
                                                        }
                                                    }
                                                    else
                                                    {
                                                        // The try wraps the whole loop, so a recipient that
                                                        // throws ends the rest of the To list for this
                                                        // message.
                                                        try
                                                        {
                                                            foreach (MailAddress ma in message1.To)
                                                            {
                                                                if ((strProductType == "1") && (iTotAttCountGlobal >= 25))
                                                                {
                                                                    break;
                                                                }
                                                                if (!FindAddressInToFList(ma.Address))
                                                                {
                                                                    writeEmailAddr(destPath, "To.csv", ma);
                                                                    ToListF.Add(ma.Address);
                                                                    iTotAttCount = iTotAttCount + 1;
                                                                    iTotAttCountGlobal = iTotAttCountGlobal + 1;
                                                                    TotEmailAddCountList[iFileCount] = iTotAttCount;
                                                                    bExported = true;
                                                                }
                                                            }
                                                        }
                                                        catch (Exception ex)
                                                        {
                                                            string message = ($"{ex} exception caught");
                                                            Log.WriteErrorLog($" {message} in VC.Thread23");
                                                        }
                                                    }
                                                }
                                                else
                                                {
                                                    try
                                                    {
                                                        foreach (MailAddress ma in message1.To)
                                                        {
                                                            if ((strProductType == "1") && (iTotAttCountGlobal >= 25))
                                                            {
                                                                break;
                                                            }
                                                            if (!FindAddressInToFList(ma.Address))
                                                            {
                                                                writeEmailAddr(destPath, "To.csv", ma);
                                                                ToListF.Add(ma.Address);
                                                                iTotAttCount = iTotAttCount + 1;
                                                                iTotAttCountGlobal = iTotAttCountGlobal + 1;
                                                                TotEmailAddCountList[iFileCount] = iTotAttCount;
                                                                bExported = true;
                                                            }
                                                        }
                                                    }
                                                    catch (Exception ex)
                                                    {
                                                        string message = ($"{ex} exception caught");
                                                        Log.WriteErrorLog($" {message} in VC.Thread17");
                                                    }
                                                }

                                                // Cc uses the same three-way choice as To, with
                                                // Check3, Check31 and Constants.CcList.
                                                if (Constants.Check3 == 1)
                                                {
                                                    if (Constants.Check31 == 1)
                                                    {
                                                        int matchFound = 0;
                                                        MailAddressCollection messageCc1 = new MailAddressCollection();
                                                        messageCc1 = message1.CC;
                                                        // Each recipient is compared against every CcList
                                                        // entry. Duplicates are held back by
                                                        // FindAddressInCcFList, which is keyed by ma.ToString()
                                                        // in this path.
                                                        foreach (string filterEntry in Constants.CcList)
                                                        {
                                                            if ((strProductType == "1") && (iTotAttCountGlobal >= 25))
                                                            {
                                                                break;
                                                            }
                                                            foreach (MailAddress ma in messageCc1)
                                                            {
                                                                if ((strProductType == "1") && (iTotAttCountGlobal >= 25))
                                                                {
                                                                    break;
                                                                }
                                                                string maTmp = ma.ToString();
                                                                if (maTmp.Contains(filterEntry, StringComparison.OrdinalIgnoreCase))
                                                                {
                                                                    bTagMatched = true;
                                                                    matchFound = 1;
                                                                    try
                                                                    {
                                                                        if (!FindAddressInCcFList(maTmp))
                                                                        {
                                                                            writeEmailAddr(destPath, "Cc.csv", ma);
                                                                            CcListF.Add(maTmp);
                                                                            iTotAttCount = iTotAttCount + 1;
                                                                            iTotAttCountGlobal = iTotAttCountGlobal + 1;
                                                                            TotEmailAddCountList[iFileCount] = iTotAttCount;
                                                                            bExported = true;
                                                                        }

                                                                    }
                                                                    catch (Exception ex)
                                                                    {
                                                                        string message = ($"{ex} exception caught");
                                                                        Log.WriteErrorLog($" {message} in VC.Thread24");
                                                                    }
                                                                }
                                                            }
                                                        }
                                                        if (matchFound == 0)
                                                        {
                                                            bTagMatched = false;
                                                        }
                                                    }
                                                    else
                                                    {
                                                        // Here the try sits inside the loop, so an address
                                                        // that throws is logged as VC.Thread25 and the next
                                                        // Cc address is still tried. The unfiltered Cc path
                                                        // below wraps the whole loop instead.
                                                        foreach (MailAddress ma in message1.CC)
                                                        {
                                                            if ((strProductType == "1") && (iTotAttCountGlobal >= 25))
                                                            {
                                                                break;
                                                            }
                                                            try
                                                            {
                                                                if (!FindAddressInCcFList(ma.Address))
                                                                {
                                                                    writeEmailAddr(destPath, "Cc.csv", ma);
                                                                    CcListF.Add(ma.Address);
                                                                    iTotAttCount = iTotAttCount + 1;
                                                                    iTotAttCountGlobal = iTotAttCountGlobal + 1;
                                                                    TotEmailAddCountList[iFileCount] = iTotAttCount;
                                                                    bExported = true;
                                                                }

                                                            }
                                                            catch (Exception ex)
                                                            {
                                                                string message = ($"{ex} exception caught");
                                                                Log.WriteErrorLog($" {message} in VC.Thread25");
                                                            }
                                                        }
                                                    }
                                                }
                                                else
                                                {
                                                    try
                                                    {
                                                        // Because the try wraps the loop here, one failing
                                                        // Cc address ends the rest of the list for this
                                                        // message.
                                                        foreach (MailAddress ma in message1.CC)
                                                        {
                                                            if ((strProductType == "1") && (iTotAttCountGlobal >= 25))
                                                            {
                                                                break;
                                                            }
                                                            if (!FindAddressInCcFList(ma.Address))
                                                            {
                                                                writeEmailAddr(destPath, "Cc.csv", ma);
                                                                CcListF.Add(ma.Address);
                                                                iTotAttCount = iTotAttCount + 1;
                                                                iTotAttCountGlobal = iTotAttCountGlobal + 1;
                                                                TotEmailAddCountList[iFileCount] = iTotAttCount;
                                                                bExported = true;
                                                            }
                                                        }
                                                    }
                                                    catch (Exception ex)
                                                    {
                                                        string message = ($"{ex} exception caught");
                                                        Log.WriteErrorLog($" {message} in VC.Thread18");
                                                    }
                                                }

                                                // Bcc uses the same choice with Check4, Check41 and
                                                // Constants.BccList. Unlike the To and Cc filters,
                                                // its filter matches and keys on ma.Address rather
                                                // than on ma.ToString().
                                                if (Constants.Check4 == 1)
                                                {
                                                    if (Constants.Check41 == 1)
                                                    {
                                                        int matchFound = 0;
                                                        MailAddressCollection messageBcc1 = new MailAddressCollection();
                                                        messageBcc1 = message1.Bcc;
                                                        foreach (string filterEntry in Constants.BccList)
                                                        {
                                                            if ((strProductType == "1") && (iTotAttCountGlobal >= 25))
                                                            {
                                                                break;
                                                            }
                                                            foreach (MailAddress ma in messageBcc1)
                                                            {
                                                                if ((strProductType == "1") && (iTotAttCountGlobal >= 25))
                                                                {
                                                                    break;
                                                                }
                                                                string maTmp = ma.Address;
                                                                if (maTmp.Contains(filterEntry, StringComparison.OrdinalIgnoreCase))
                                                                {
                                                                    bTagMatched = true;
                                                                    matchFound = 1;
                                                                    try
                                                                    {
                                                                        if (!FindAddressInBccFList(maTmp))
                                                                        {
                                                                            writeEmailAddr(destPath, "Bcc.csv", ma);
                                                                            BccListF.Add(maTmp);
                                                                            iTotAttCount = iTotAttCount + 1;
                                                                            iTotAttCountGlobal = iTotAttCountGlobal + 1;
                                                                            TotEmailAddCountList[iFileCount] = iTotAttCount;
                                                                            bExported = true;
                                                                        }
                                                                    }
                                                                    catch (Exception ex)
                                                                    {
                                                                        string message = ($"{ex} exception caught");
                                                                        Log.WriteErrorLog($" {message} in VC.Thread26");
                                                                    }
                                                                }
                                                            }
                                                        }
                                                        if (matchFound == 0)
                                                        {
                                                            bTagMatched = false;
                                                        }
                                                    }
                                                    else
                                                    {
                                                        // The try is inside the loop, so one Bcc address
                                                        // that throws does not stop the remaining ones.
                                                        foreach (MailAddress ma in message1.Bcc)
                                                        {
                                                            if ((strProductType == "1") && (iTotAttCountGlobal >= 25))
                                                            {
                                                                break;
                                                            }
                                                            try
                                                            {
                                                                if (!FindAddressInBccFList(ma.Address))
                                                                {
                                                                    writeEmailAddr(destPath, "Bcc.csv", ma);
                                                                    BccListF.Add(ma.Address);
                                                                    iTotAttCount = iTotAttCount + 1;
                                                                    iTotAttCountGlobal = iTotAttCountGlobal + 1;
                                                                    TotEmailAddCountList[iFileCount] = iTotAttCount;
                                                                    bExported = true;
                                                                }
                                                            }
                                                            catch (Exception ex)
                                                            {
                                                                string message = ($"{ex} exception caught");
                                                                Log.WriteErrorLog($" {message} in VC.Thread27");
                                                            }
                                                        }
                                                    }
                                                }
                                                else
                                                {
                                                    try
                                                    {
                                                        foreach (MailAddress ma in message1.Bcc)
                                                        {
                                                            if ((strProductType == "1") && (iTotAttCountGlobal >= 25))
                                                            {
                                                                break;
                                                            }
                                                            if (!FindAddressInBccFList(ma.Address))
                                                            {
                                                                writeEmailAddr(destPath, "Bcc.csv", ma);
                                                                BccListF.Add(ma.Address);
                                                                iTotAttCount = iTotAttCount + 1;
                                                                iTotAttCountGlobal = iTotAttCountGlobal + 1;
                                                                TotEmailAddCountList[iFileCount] = iTotAttCount;
                                                                bExported = true;
                                                            }
                                                        }
                                                    }
                                                    catch (Exception ex)
                                                    {
                                                        string message = ($"{ex} exception caught");
                                                        Log.WriteErrorLog($" {message} in VC.Thread19");
                                                    }
                                                }
                                                // GetEmailFromMessageBody runs on the body first,
                                                // and BodyList is read right after it, so that call
                                                // has to fill BodyList; this method never clears
                                                // BodyList itself. With Check91 set, only found
                                                // addresses containing the single text Check9Text
                                                // are kept, compared case-insensitively. The header
                                                // fields use a list of entries instead.
                                                if (Constants.Check9 == 1)
                                                {
                                                    GetEmailFromMessageBody(message1.Body);
                                                    if (Constants.Check91 == 1)
                                                    {
                                                        foreach (string bodyEmail in BodyList)
                                                        {
                                                            if ((strProductType == "1") && (iTotAttCountGlobal >= 25))
                                                            {
                                                                break;
                                                            }
                                                            // Contains with OrdinalIgnoreCase keeps the address
                                                            // when Check9Text appears anywhere in it, in any
                                                            // letter case.
                                                            if (bodyEmail.Contains(Constants.Check9Text, StringComparison.OrdinalIgnoreCase))
                                                            {
                                                                try
                                                                {
                                                                    if (!FindAddressInBodyFList(bodyEmail))
                                                                    {
                                                                        writeEmailAddrBody(destPath, "Body.csv", bodyEmail);
                                                                        BodyListF.Add(bodyEmail);
                                                                        iTotAttCount = iTotAttCount + 1;
                                                                        iTotAttCountGlobal = iTotAttCountGlobal + 1;
                                                                        TotEmailAddCountList[iFileCount] = iTotAttCount;
                                                                        bExported = true;
                                                                    }
                                                                }
                                                                catch (Exception ex)
                                                                {
                                                                    string message = ($"{ex} exception caught");
                                                                    Log.WriteErrorLog($" {message} in VC.Thread20");
                                                                }
                                                            }
                                                        }
                                                    }
                                                    else
                                                    {
                                                        foreach (string bodyEmail in BodyList)
                                                        {
                                                            if ((strProductType == "1") && (iTotAttCountGlobal >= 25))
                                                            {
                                                                break;
                                                            }
                                                            try
                                                            {
                                                                if (!FindAddressInBodyFList(bodyEmail))
                                                                {
                                                                    writeEmailAddrBody(destPath, "Body.csv", bodyEmail);
                                                                    BodyListF.Add(bodyEmail);
                                                                    iTotAttCount = iTotAttCount + 1;
                                                                    iTotAttCountGlobal = iTotAttCountGlobal + 1;
                                                                    TotEmailAddCountList[iFileCount] = iTotAttCount;
                                                                    bExported = true;
                                                                }
                                                            }
                                                            catch (Exception ex)
                                                            {
                                                                string message = ($"{ex} exception caught");
                                                                Log.WriteErrorLog($" {message} in VC.Thread20");
                                                            }
                                                        }
                                                    }
                                                }
                                                else
                                                {
                                                    // With Check9 off, the body is still scanned and
                                                    // every address found is written. This matches how
                                                    // the other fields treat an unchecked option.
                                                    GetEmailFromMessageBody(message1.Body);
                                                    foreach (string bodyEmail in BodyList)
                                                    {
                                                        if ((strProductType == "1") && (iTotAttCountGlobal >= 25))
                                                        {
                                                            break;
                                                        }
                                                        try
                                                        {
                                                            if (!FindAddressInBodyFList(bodyEmail))
                                                            {
                                                                writeEmailAddrBody(destPath, "Body.csv", bodyEmail);
                                                                BodyListF.Add(bodyEmail);
                                                                iTotAttCount = iTotAttCount + 1;
                                                                iTotAttCountGlobal = iTotAttCountGlobal + 1;
                                                                TotEmailAddCountList[iFileCount] = iTotAttCount;
                                                                bExported = true;
                                                            }
                                                        }
                                                        catch (Exception ex)
                                                        {
                                                            string message = ($"{ex} exception caught");
                                                            Log.WriteErrorLog($" {message} in VC.Thread20");
                                                        }
                                                    }
                                                }
                                            }

                                        }
                                        else
                                        {
                                            // With filtering off, all five sources are written
                                            // without any filter. Each sits in its own try, so a
                                            // failure in one, such as a null From at .Address,
                                            // does not stop the others. The cap check here breaks
                                            // the file loop, the same as the one in the From
                                            // filter.
                                            try
                                            {
                                                if ((strProductType == "1") && (iTotAttCountGlobal >= 25))
                                                {
                                                    break;
                                                }
                                                if (!FindAddressInFromFList(message1.From.Address))
                                                {
                                                    writeEmailAddr(destPath, "From.csv", message1.From);
                                                    FromListF.Add(message1.From.Address);
                                                    iTotAttCount = iTotAttCount + 1;
                                                    iTotAttCountGlobal = iTotAttCountGlobal + 1;
                                                    TotEmailAddCountList[iFileCount] = iTotAttCount;
                                                    bExported = true;
                                                }
                                            }
                                            catch (Exception ex)
                                            {
                                                string message = ($"{ex} exception caught");
                                                Log.WriteErrorLog($" {message} in VC.Thread28");
                                            }

                                            try
                                            {
                                                // To, Cc and Bcc in this path are keyed by
                                                // ma.Address, the same as the unfiltered paths
                                                // above.
                                                foreach (MailAddress ma in message1.To)
                                                {
                                                    if ((strProductType == "1") && (iTotAttCountGlobal >= 25))
                                                    {
                                                        break;
                                                    }
                                                    if (!FindAddressInToFList(ma.Address))
                                                    {
                                                        writeEmailAddr(destPath, "To.csv", ma);
                                                        ToListF.Add(ma.Address);
                                                        iTotAttCount = iTotAttCount + 1;
                                                        iTotAttCountGlobal = iTotAttCountGlobal + 1;
                                                        TotEmailAddCountList[iFileCount] = iTotAttCount;
                                                        bExported = true;
                                                    }
                                                }
                                            }
                                            catch (Exception ex)
                                            {
                                                string message = ($"{ex} exception caught");
                                                Log.WriteErrorLog($" {message} in VC.Thread29");
                                            }

                                            try
                                            {
                                                foreach (MailAddress ma in message1.CC)
                                                {
                                                    if ((strProductType == "1") && (iTotAttCountGlobal >= 25))
                                                    {
                                                        break;
                                                    }
                                                    if (!FindAddressInCcFList(ma.Address))
                                                    {
                                                        writeEmailAddr(destPath, "Cc.csv", ma);
                                                        CcListF.Add(ma.Address);
                                                        iTotAttCount = iTotAttCount + 1;
                                                        iTotAttCountGlobal = iTotAttCountGlobal + 1;
                                                        TotEmailAddCountList[iFileCount] = iTotAttCount;
                                                        bExported = true;
                                                    }
                                                }
                                            }
                                            catch (Exception ex)
                                            {
                                                string message = ($"{ex} exception caught");
                                                Log.WriteErrorLog($" {message} in VC.Thread30");
                                            }

                                            try
                                            {
                                                foreach (MailAddress ma in message1.Bcc)
                                                {
                                                    if ((strProductType == "1") && (iTotAttCountGlobal >= 25))
                                                    {
                                                        break;
                                                    }
                                                    if (!FindAddressInBccFList(ma.Address))
                                                    {
                                                        writeEmailAddr(destPath, "Bcc.csv", ma);
                                                        BccListF.Add(ma.Address);
                                                        iTotAttCount = iTotAttCount + 1;
                                                        iTotAttCountGlobal = iTotAttCountGlobal + 1;
                                                        TotEmailAddCountList[iFileCount] = iTotAttCount;
                                                        bExported = true;
                                                    }
                                                }
                                            }
                                            catch (Exception ex)
                                            {
                                                string message = ($"{ex} exception caught");
                                                Log.WriteErrorLog($" {message} in VC.Thread31");
                                            }
                                            // GetEmailFromMessageBody has no try of its own here.
                                            // An exception from it goes to the VC.Thread32 catch,
                                            // which skips the body loop but still reaches the
                                            // exported count below.
                                            GetEmailFromMessageBody(message1.Body);
                                            foreach (string bodyEmail in BodyList)
                                            {
                                                if ((strProductType == "1") && (iTotAttCountGlobal >= 25))
                                                {
                                                    break;
                                                }
                                                try
                                                {
                                                    if (!FindAddressInBodyFList(bodyEmail))
                                                    {
                                                        writeEmailAddrBody(destPath, "Body.csv", bodyEmail);
                                                        BodyListF.Add(bodyEmail);
                                                        iTotAttCount = iTotAttCount + 1;
                                                        iTotAttCountGlobal = iTotAttCountGlobal + 1;
                                                        TotEmailAddCountList[iFileCount] = iTotAttCount;
                                                        bExported = true;
                                                    }
                                                }
                                                catch (Exception ex)
                                                {
                                                    string message = ($"{ex} exception caught");
                                                    Log.WriteErrorLog($" {message} in VC.Thread20");
                                                }
                                            }
                                        }
                                    }
                                    catch (Exception ex)
                                    {
                                        string message = ($"{ex} exception caught");
                                        Log.WriteErrorLog($" {message} in VC.Thread32");
                                    }

                                    try
                                    {
                                        // iExportedMailCount counts messages that produced at
                                        // least one new address, not messages read. A message
                                        // whose addresses were all filtered out or already written
                                        // adds nothing. This count is the first figure in the
                                        // "Total Emails Processed" log line.
                                        if (bExported)
                                        {
                                            iExportedMailCount++;
                                            TotExportedCountList[iFileCount] = iExportedMailCount;

                                            // The status row is refreshed after each message that
                                            // exported something, so the UI sees the exported
                                            // count grow during the folder.
                                            BeginInvokeOnMainThread(() => { UpdateExportStatus(); });
                                        }
                                    }
                                    catch (Exception ex)
                                    {
                                        string message = ($"{ex} exception caught");
                                        Log.WriteErrorLog($" {message} in VC.Thread33");
                                    }
                                }
                                catch (Exception ex)
                                {
                                    string message = ($"{ex} exception caught");
                                    Log.WriteErrorLog($" {message} in VC.Thread34");
                                }
                            }


                        }
                        catch (Exception ex)
                        {
                            // A failure while walking the file list lands here and ends this
                            // folder's file loop. The folder is still logged, marked and counted
                            // below, so iFileCount stays in step.
                            string message = ($"{ex} exception caught");
                            Log.WriteErrorLog($" {message} in VC.Thread.35");
                        }
                        // inputListFin[iFileCount] is still the current folder because iFileCount
                        // has not been advanced yet. Example: 10 files, 7 producing new addresses
                        // and 12 addresses written log "Total Emails Processed : 7/10" and "Email
                        // Addresses Saved : 12".
                        Log.WriteLog("Path : " + inputListFin[iFileCount]);
                        Log.WriteLog("Total Emails Processed : " + TotExportedCountList[iFileCount].ToString() + "/" + TotMailCountList[iFileCount].ToString());
                        Log.WriteLog("Email Addresses Saved : " + iTotAttCount.ToString());
                        Log.WriteLog("\n");
                        Log.WriteLog("----------------------------------------------");
                        Log.WriteLog("\n");

                        // Only bStopFlag decides "Aborted". A folder cut short by the 25-address
                        // cap is marked "Complete".
                        if (bStopFlag == true)
                        {
                            ExportedStatusList[iFileCount] = "Aborted";
                        }
                        else
                        {
                            ExportedStatusList[iFileCount] = "Complete";
                        }
                        BeginInvokeOnMainThread(() => { UpdateExportStatus(); });
                        // The index is advanced only after the log and status lines, so those
                        // lines use this folder's slot. This is the normal path's counterpart to
                        // the increments in the empty-folder and Error paths.
                        iFileCount++;
                    }

                }//BIG FOR LOOP

                // The run summary is written once after the folder loop, whether the loop ended
                // normally, on a stop, or on the cap. The cap case logs "completed successfully"
                // because only bStopFlag is tested.
                Log.WriteLog("Destination Path : " + Constants.savingDestPath);
                Log.WriteLog("Total Email Addresses Saved : " + iTotAttCountGlobal.ToString());
                Log.WriteLog("\n");

                if (bStopFlag == true)
                {
                    Log.WriteLog("Processing was aborted.");
                }
                else
                {
                    Log.WriteLog("Processing completed successfully");
                }

            }
            catch (Exception ex)
            {
                // An exception that escapes the folder-level blocks ends the remaining folders and
                // queues OnExportCompleteInCaseOfError. OnExportComplete is still queued below, so
                // after such an error both calls are queued, in that order.
                string message = ($"{ex} exception caught");
                // VC.Thread18 is also the tag of the unfiltered Cc block, so a log line with it
                // can come from either place.
                Log.WriteErrorLog($" {message} in VC.Thread18");
                BeginInvokeOnMainThread(() => { OnExportCompleteInCaseOfError(); });
            }
            // This call is queued last, after all folders and the summary log, and the main thread
            // receives it after a stop as well as after a normal finish.
            BeginInvokeOnMainThread(() => { OnExportComplete(); });
        }
    }
}
