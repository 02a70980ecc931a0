/*
 * Pulls delivery documents from a web-service call and upserts them into ICSSDN rows, creating
 * LANTAVIAExtension rows when their Colspan and work-point pair is not yet stored. The Quartz
 * entry point serializes runs through a static lock, then the parameterless Execute reads
 * configuration, opens one transaction and calls the service once per row of the table returned by
 * GetERPDB. Each header's items take one of three paths: items not marked ZS01, ZS01 items with no
 * serial entries for their document, and ZS01 items with entries, which get one row per entry.
 * Every record is submitted at once, but everything commits only at the end, and any exception
 * rolls the whole run back and is logged rather than rethrown.
 */
using BrilaTro.Base.Config.AppConfig;
using BrilaTro.Frame.Data.Entity;
using Quartz;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Data;
using log4net;
using BrilaTro.FromERP.SAPDispatchGetZS;
using Newtonsoft.Json;

namespace BrilaTro.FromERP
{
    /// <summary>
    /// Quartz job entry point. It pulls delivery orders from the ERP service and writes them as
    /// ICSSDN lines plus any missing LANTAVIAExtension records, all inside one database transaction.
    /// </summary>
    public class LANTAVIADispatchDoc : IJob
    {
        /// <summary>
        /// Static, so the lock is shared by every instance; runs stay serialized even when each
        /// trigger firing builds a fresh job object.
        /// </summary>
        static object key = new object();
        /// <summary>
        /// Logger named after the declaring type, so log lines carry this class name.
        /// </summary>
        private static readonly ILog log = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);
        /// <summary>
        /// Called by Quartz on each trigger firing. Exceptions are caught and logged here, so the
        /// scheduler never sees a failed run and keeps the trigger going.
        /// </summary>
        public void Execute(IJobExecutionContext context)
        {
            try
            {
                // Lock blocks instead of skipping: a firing that overlaps a running import waits
                // for it to finish and then runs its own full import.
                lock (key)
                {
                    log.Info("开始……………………………………………………………………");
                    this.Execute();
                    log.Info("结束……………………………………………………………………");
                }
            }
            catch (Exception ex)
            {
                log.Error(ex.ToString());
            }
        }
        /// <summary>
        /// Public parameterless constructor, which the default Quartz job factory needs to create
        /// the job.
        /// </summary>
        public LANTAVIADispatchDoc()
        {
        }

        /// <summary>
        /// Does the actual import and can be called directly, but without the lock that
        /// Execute(context) takes. Inner failures roll back the transaction; failures before it
        /// opens are caught by the outer handler.
        /// </summary>
        public void Execute()
        {
            try
            {
                // The same connection string feeds both GetERPDB and the data context, so both
                // read the same database.
                string connectString = LANTAVIAHelper.GetConnectString();
                string namespaceInfo = this.GetType().Namespace;
                string WHCode = LANTAVIAHelper.GetConfigString()["WHCode"];
                // Date and DocNo choose the service query mode further down; an empty string means
                // the setting is not used.
                string Date = LANTAVIAHelper.GetConfigString()["Date"];
                string DocNo = LANTAVIAHelper.GetConfigString()["DocNo"];
                // One service call is made per row of this table, so an empty table means no call
                // and an empty commit.
                DataTable dt = LANTAVIAHelper.GetERPDB(connectString);
                using (FramDataContext dc = new FramDataContext(connectString))
                {
                    // The connection is opened by hand and given a transaction, so every
                    // SubmitChanges below runs inside that one transaction instead of committing
                    // on its own.
                    dc.Connection.Open();
                    dc.Transaction = dc.Connection.BeginTransaction();
                    try
                    {
                        foreach (DataRow dr in dt.Rows)
                        { 
                            // A new proxy and request are built for every row of the table.
                            ZWMS_SK_DO_READ doService = new ZWMS_SK_DO_READ();
                            ZWMS_SK_DO_READ1 readInput = new ZWMS_SK_DO_READ1();
                            // DocNo mode: query one document by VBELN with CHG_DATE cleared.
                            if (DocNo != "")
                            {
                                readInput.VBELN = DocNo;
                                readInput.CHG_DATE = "";
                            }
                            // Date mode runs after DocNo mode and overwrites it, so when both
                            // settings are filled the date wins and VBELN is cleared.
                            if (Date != "")
                            {
                                readInput.VBELN = "";
                                readInput.CHG_DATE = Date;
                            }
                            // With neither setting, the query uses today's date.
                            if (DocNo == "" && Date == "")
                            {
                                readInput.VBELN = "";
                                // Built as year-month-day with month and day padded to two digits,
                                // so month 3 and day 7 become "03" and "07".
                                readInput.CHG_DATE = DateTime.Now.Year + "-" + DateTime.Now.Month.ToString().PadLeft(2, '0') + "-" + DateTime.Now.Day.ToString().PadLeft(2, '0');
                            }
                            // Each output table goes out as a one-element array whose element is
                            // null.
                            readInput.T_HEAD = new SAPDispatchGetZS.ZWMS_DO_HEAD[1];
                            readInput.T_ITEM = new SAPDispatchGetZS.ZWMS_DO_ITEM[1];
                            readInput.T_GERNR = new SAPDispatchGetZS.ZWMS_DO_GERNR[1];
                            SAPDispatchGetZS.ZWMS_SK_DO_READResponse readOutput = new ZWMS_SK_DO_READResponse();
                            // Timeout in milliseconds: 300000 is five minutes per call.
                            doService.Timeout = 300000;
                            readOutput = doService.CallZWMS_SK_DO_READ(readInput);
                            // The raw response is logged as JSON before any processing, so the
                            // data stays in the log even if the transaction is later rolled back.
                            log.Info(JsonConvert.SerializeObject(readOutput));
                            List<ZWMS_DO_ITEM> lineInfo = new List<ZWMS_DO_ITEM>();
                            // AddRange throws if T_ITEM or T_GERNR is null. That exception reaches
                            // the inner catch and rolls back everything imported so far in this
                            // run.
                            lineInfo.AddRange(readOutput.T_ITEM);
                            List<ZWMS_DO_GERNR> barcodeInfo = new List<ZWMS_DO_GERNR>();
                            barcodeInfo.AddRange(readOutput.T_GERNR);
                            // Items and serial entries are matched to each header through VBELN.
                            foreach (SAPDispatchGetZS.ZWMS_DO_HEAD HeadInfo in readOutput.T_HEAD)
                            {
                                //获取该单据的明细
                                IEnumerable<SAPDispatchGetZS.ZWMS_DO_ITEM> LineInfoList = lineInfo.Where(a => a.VBELN == HeadInfo.VBELN);
                                // Line numbering restarts at 10 for each header and advances by 10
                                // for every row written. Three plain items get 10, 20 and 30; an
                                // item with two serial entries uses two numbers. Only new rows
                                // take the number; existing rows keep theirs.
                                int sequence = 10;
                                foreach (SAPDispatchGetZS.ZWMS_DO_ITEM Item in LineInfoList)
                                {
                                    //校验该单据工厂是否为空
                                    if (string.IsNullOrWhiteSpace(Item.WERKS))
                                    {
                                        // Items with a blank WERKS are skipped and do not use up a
                                        // sequence number.
                                        continue;
                                    }
                                    // Items not marked ZS01 produce exactly one ICSSDN row each
                                    // and have no serial part in their key.
                                    if (Item.SERAIL != "ZS01")
                                    {
                                        string ExtensionID = "";
                                        bool isNew = false;
                                        // Colspan is the lookup key for the extension: 14 fields
                                        // joined by 13 tildes. The first field holds ProjectCode,
                                        // the second BatchCode and the fourth Brand, matching the
                                        // values stored on a new extension.
                                        string Colspan = "";
                                        if (Item.SOBKZ == "E")
                                        {
                                            // For KDAUF "A1" and KDPOS "10" this gives
                                            // "A1~~~10~~~~~~~~~~"; any other SOBKZ gives 13 bare
                                            // tildes.
                                            Colspan = Item.KDAUF + "~~~" + Item.KDPOS + "~~~~~~~~~~";
                                        }
                                        else
                                        {
                                            Colspan = "~~~~~~~~~~~~~";
                                        }
                                        //判断拓展属性是否存在
                                        LANTAVIAExtension extension = dc.LANTAVIAExtension.SingleOrDefault(a => a.Colspan == Colspan && a.WorkPoint == Item.WERKS);
                                        // SingleOrDefault throws if more than one extension shares
                                        // this Colspan and WorkPoint, so that pair must stay
                                        // unique. Such a throw rolls back the whole run.
                                        if (extension == null)
                                        {
                                            // A missing extension gets a new ID from
                                            // AppConfig.GetGuid, and that ID is then used for the
                                            // ICSSDN row.
                                            ExtensionID = AppConfig.GetGuid();
                                            extension = new LANTAVIAExtension() { ID = ExtensionID };
                                            // Only SOBKZ "E" items carry KDPOS and KDAUF into
                                            // Brand and ProjectCode. Other items store empty
                                            // strings, matching their all-tilde Colspan.
                                            if (Item.SOBKZ == "E")
                                            {
                                                extension.BatchCode = "";
                                                extension.Version = "";
                                                extension.Brand = Item.KDPOS;
                                                extension.ProjectCode = Item.KDAUF;
                                            }
                                            else
                                            {
                                                extension.BatchCode = "";
                                                extension.Version = "";
                                                extension.Brand = "";
                                                extension.ProjectCode = "";
                                            }
                                            extension.cFree1 = "";
                                            extension.cFree2 = "";
                                            extension.cFree3 = "";
                                            extension.cFree4 = "";
                                            extension.cFree5 = "";
                                            extension.cFree6 = "";
                                            extension.cFree7 = "";
                                            extension.cFree8 = "";
                                            extension.cFree9 = "";
                                            extension.cFree10 = "";
                                            extension.Colspan = Colspan;
                                            extension.MTIME = DateTime.Now;
                                            extension.MUSER = "JOB";
                                            extension.MUSERName = "JOB";
                                            extension.WorkPoint = Item.WERKS;
                                            // Submitting at once, inside the transaction, lets a
                                            // later item in this run with the same key find the
                                            // row through the query instead of inserting a
                                            // duplicate. Pending inserts alone would not be
                                            // returned by the query.
                                            dc.LANTAVIAExtension.InsertOnSubmit(extension);
                                            dc.SubmitChanges();
                                        }
                                        else
                                        {
                                            ExtensionID = extension.ID;
                                        }
                                        //判断发货单是否存在
                                        ICSSDN ICSSDN = dc.ICSSDN.SingleOrDefault(a => a.SDNCode == Item.VBELN && a.SAPSequence == Item.POSNR && a.ExtensionID == ExtensionID && a.WorkPoint == Item.WERKS);
                                        // The row key is document, SAP item number, extension and
                                        // work point. A match is updated in place, so rerunning
                                        // the import for the same data updates rows instead of
                                        // adding new ones.
                                        if (ICSSDN == null)
                                        {
                                            // isNew decides below whether the row is registered
                                            // for insert or only updated.
                                            isNew = true;
                                            ICSSDN = new ICSSDN();
                                            ICSSDN.ID = AppConfig.GetGuid();
                                            // ID, SDNQuantity, Sequence, SAPSequence, InvCode and
                                            // the SO fields are set only on creation, so a rerun
                                            // keeps the stored SDNQuantity and line number.
                                            ICSSDN.SDNQuantity = 0;
                                            ICSSDN.SDNCode = Item.VBELN;
                                            ICSSDN.Sequence = sequence.ToString();
                                            ICSSDN.SAPSequence = Item.POSNR;
                                            // Leading zeros are stripped, so "000000000012345"
                                            // becomes "12345" and "000" becomes an empty string. A
                                            // null MATNR throws and rolls back the run.
                                            ICSSDN.InvCode = Item.MATNR.TrimStart('0');
                                            ICSSDN.SOCode = Item.KDAUF;
                                            ICSSDN.SOSequence = Item.KDPOS;
                                        }
                                        // The fields from here on are rewritten on every run, for
                                        // new and existing rows alike, with the latest ERP values.
                                        ICSSDN.CusCode = HeadInfo.KUNNR;
                                        ICSSDN.CusName = HeadInfo.NAME1;
                                        // Convert.ToDateTime parses with the current culture. A
                                        // null LFDAT gives DateTime.MinValue, and unparseable text
                                        // throws and rolls back the run.
                                        ICSSDN.ArriveDate = Convert.ToDateTime(HeadInfo.LFDAT); //预计到货日期
                                        // Trim throws on a null LGORT, which again rolls back the
                                        // whole run.
                                        ICSSDN.WHCode = Item.LGORT.Trim();
                                        // Exact, case-sensitive match. LF, ZLF and ZYB1 map to
                                        // Type "1"; every other value, including "lf" or an empty
                                        // string, maps to "2".
                                        if (HeadInfo.LFART == "LF" || HeadInfo.LFART == "ZLF" || HeadInfo.LFART == "ZYB1")
                                        {
                                            ICSSDN.Type = "1";
                                        }
                                        else
                                        {
                                            ICSSDN.Type = "2";
                                        }
                                        ICSSDN.Quantity = Item.LFIMG;
                                        ICSSDN.Amount = 0;
                                        ICSSDN.CreatePerson = "JOB";
                                        // CreateDateTime is reset on each import, so on an
                                        // existing row it shows the latest import time, not the
                                        // first.
                                        ICSSDN.CreateDateTime = DateTime.Now;
                                        ICSSDN.Status = "1";
                                        // The extension ID is already part of the lookup key, so
                                        // for an existing row this writes back the same value.
                                        ICSSDN.ExtensionID = ExtensionID;
                                        ICSSDN.MUSER = "JOB";
                                        ICSSDN.MUSERName = "JOB";
                                        ICSSDN.MTIME = DateTime.Now;
                                        ICSSDN.WorkPoint = Item.WERKS;
                                        ICSSDN.Points = HeadInfo.VSTEL;
                                        ICSSDN.DeliveryType = HeadInfo.LFART;
                                        ICSSDN.DeliveryDescribe = HeadInfo.VTEXT;
                                        ICSSDN.InvDescribe = Item.MAKTX;
                                        ICSSDN.OtherDescribe = Item.DESCR;
                                        ICSSDN.SalesUnit = Item.VRKME;
                                        ICSSDN.StockIndicator = Item.SOBKZ;
                                        ICSSDN.IsSerialNumber = Item.SERAIL;
                                        // The row is flushed right away so a later lookup in the
                                        // same run sees it. SubmitChanges also writes any changed
                                        // fields of an existing row.
                                        if (isNew)
                                        {
                                            dc.ICSSDN.InsertOnSubmit(ICSSDN);
                                        }
                                        dc.SubmitChanges();
                                        // Advances only after a row is written, so skipped items
                                        // leave no gaps.
                                        sequence += 10;
                                    }
                                    else
                                    {
                                        //获取该单据序列号(系统中如果有一个序列号则生成一行数据)
                                        IEnumerable<SAPDispatchGetZS.ZWMS_DO_GERNR> barInfoList = barcodeInfo.Where(a => a.VBELN == Item.VBELN);
                                        // Serial entries are matched by document only, not by
                                        // item. A ZS01 item therefore goes to the per-entry path
                                        // whenever its document has any entry, and to this
                                        // single-row path only when the document has none.
                                        if (barInfoList.Count() == 0)
                                        {
                                            //开始循环进行导入
                                            string ExtensionID = "";
                                            bool isNew = false;
                                            string Colspan = "";
                                            if (Item.SOBKZ == "E")
                                            {
                                                Colspan = Item.KDAUF + "~~~" + Item.KDPOS + "~~~~~~~~~~";
                                            }
                                            else
                                            {
                                                Colspan = "~~~~~~~~~~~~~";
                                            }
                                            //判断拓展属性是否存在
                                            LANTAVIAExtension extension = dc.LANTAVIAExtension.SingleOrDefault(a => a.Colspan == Colspan && a.WorkPoint == Item.WERKS);
                                            // A lookup that finds several extensions throws here
                                            // just as in the first branch.
                                            if (extension == null)
                                            {
                                                ExtensionID = AppConfig.GetGuid();
                                                extension = new LANTAVIAExtension() { ID = ExtensionID };
                                                if (Item.SOBKZ == "E")
                                                {
                                                    extension.BatchCode = "";
                                                    extension.Version = "";
                                                    extension.Brand = Item.KDPOS;
                                                    extension.ProjectCode = Item.KDAUF;
                                                }
                                                else
                                                {
                                                    extension.BatchCode = "";
                                                    extension.Version = "";
                                                    extension.Brand = "";
                                                    extension.ProjectCode = "";
                                                }
                                                extension.cFree1 = "";
                                                extension.cFree2 = "";
                                                extension.cFree3 = "";
                                                extension.cFree4 = "";
                                                extension.cFree5 = "";
                                                extension.cFree6 = "";
                                                extension.cFree7 = "";
                                                extension.cFree8 = "";
                                                extension.cFree9 = "";
                                                extension.cFree10 = "";
                                                extension.Colspan = Colspan;
                                                extension.MTIME = DateTime.Now;
                                                extension.MUSER = "JOB";
                                                extension.MUSERName = "JOB";
                                                extension.WorkPoint = Item.WERKS;
                                                // Submitted at once so later items in this run with
                                                // the same Colspan reuse this extension.
                                                dc.LANTAVIAExtension.InsertOnSubmit(extension);
                                                dc.SubmitChanges();
                                            }
                                            else
                                            {
                                                ExtensionID = extension.ID;
                                            }
                                            //判断发货单是否存在
                                            ICSSDN ICSSDN = dc.ICSSDN.SingleOrDefault(a => a.SDNCode == Item.VBELN && a.SAPSequence == Item.POSNR && a.ExtensionID == ExtensionID && a.WorkPoint == Item.WERKS);
                                            if (ICSSDN == null)
                                            {
                                                isNew = true;
                                                ICSSDN = new ICSSDN();
                                                ICSSDN.ID = AppConfig.GetGuid();
                                                ICSSDN.SDNQuantity = 0;
                                                ICSSDN.SDNCode = Item.VBELN;
                                                ICSSDN.Sequence = sequence.ToString();
                                                ICSSDN.SAPSequence = Item.POSNR;
                                                ICSSDN.InvCode = Item.MATNR.TrimStart('0');
                                                ICSSDN.SOCode = Item.KDAUF;
                                                ICSSDN.SOSequence = Item.KDPOS;
                                            }
                                            ICSSDN.CusCode = HeadInfo.KUNNR;
                                            ICSSDN.CusName = HeadInfo.NAME1;
                                            // Parsed with the current culture, as in the first
                                            // branch.
                                            ICSSDN.ArriveDate = Convert.ToDateTime(HeadInfo.LFDAT); //预计到货日期
                                            ICSSDN.WHCode = Item.LGORT.Trim();
                                            if (HeadInfo.LFART == "LF" || HeadInfo.LFART == "ZLF" || HeadInfo.LFART == "ZYB1")
                                            {
                                                ICSSDN.Type = "1";
                                            }
                                            else
                                            {
                                                ICSSDN.Type = "2";
                                            }
                                            // The full LFIMG of the item goes on its single row.
                                            ICSSDN.Quantity = Item.LFIMG;
                                            ICSSDN.Amount = 0;
                                            ICSSDN.CreatePerson = "JOB";
                                            ICSSDN.CreateDateTime = DateTime.Now;
                                            ICSSDN.Status = "1";
                                            ICSSDN.ExtensionID = ExtensionID;
                                            ICSSDN.MUSER = "JOB";
                                            ICSSDN.MUSERName = "JOB";
                                            ICSSDN.MTIME = DateTime.Now;
                                            ICSSDN.WorkPoint = Item.WERKS;
                                            ICSSDN.Points = HeadInfo.VSTEL;
                                            ICSSDN.DeliveryType = HeadInfo.LFART;
                                            ICSSDN.DeliveryDescribe = HeadInfo.VTEXT;
                                            ICSSDN.InvDescribe = Item.MAKTX;
                                            ICSSDN.OtherDescribe = Item.DESCR;
                                            ICSSDN.SalesUnit = Item.VRKME;
                                            ICSSDN.StockIndicator = Item.SOBKZ;
                                            ICSSDN.IsSerialNumber = Item.SERAIL;
                                            if (isNew)
                                            {
                                                dc.ICSSDN.InsertOnSubmit(ICSSDN);
                                            }
                                            // Flushes the insert or update before the next item is
                                            // read.
                                            dc.SubmitChanges();
                                            // This path uses one sequence number per item.
                                            sequence += 10;
                                        }
                                        else
                                        {
                                            //开始循环进行导入
                                            foreach (var bar in barInfoList)
                                            {
                                                // Each serial entry gets its own extension and its
                                                // own ICSSDN row for the same document and item,
                                                // because the extension ID in the row key differs
                                                // per entry.
                                                string ExtensionID = "";
                                                bool isNew = false;
                                                string Colspan = "";
                                                if (Item.SOBKZ == "E")
                                                {
                                                    // GERNR fills the second Colspan field. KDAUF "A1",
                                                    // GERNR "S9" and KDPOS "10" give
                                                    // "A1~S9~~10~~~~~~~~~~"; without SOBKZ "E" the same
                                                    // entry gives "~S9" followed by twelve tildes.
                                                    Colspan = Item.KDAUF + "~" + bar.GERNR + "~~" + Item.KDPOS + "~~~~~~~~~~";
                                                }
                                                else
                                                {
                                                    Colspan = "~" + bar.GERNR + "~~~~~~~~~~~~";
                                                }
                                                //判断拓展属性是否存在
                                                LANTAVIAExtension extension = dc.LANTAVIAExtension.SingleOrDefault(a => a.Colspan == Colspan && a.WorkPoint == Item.WERKS);
                                                if (extension == null)
                                                {
                                                    ExtensionID = AppConfig.GetGuid();
                                                    extension = new LANTAVIAExtension() { ID = ExtensionID };
                                                    if (Item.SOBKZ == "E")
                                                    {
                                                        // BatchCode stores the serial value, matching its
                                                        // slot in Colspan, whatever the SOBKZ.
                                                        extension.BatchCode = bar.GERNR;
                                                        extension.Version = "";
                                                        extension.Brand = Item.KDPOS;
                                                        extension.ProjectCode = Item.KDAUF;
                                                    }
                                                    else
                                                    {
                                                        extension.BatchCode = bar.GERNR;
                                                        extension.Version = "";
                                                        extension.Brand = "";
                                                        extension.ProjectCode = "";
                                                    }
                                                    extension.cFree1 = "";
                                                    extension.cFree2 = "";
                                                    extension.cFree3 = "";
                                                    extension.cFree4 = "";
                                                    extension.cFree5 = "";
                                                    extension.cFree6 = "";
                                                    extension.cFree7 = "";
                                                    extension.cFree8 = "";
                                                    extension.cFree9 = "";
                                                    extension.cFree10 = "";
                                                    extension.Colspan = Colspan;
                                                    extension.MTIME = DateTime.Now;
                                                    extension.MUSER = "JOB";
                                                    extension.MUSERName = "JOB";
                                                    extension.WorkPoint = Item.WERKS;
                                                    dc.LANTAVIAExtension.InsertOnSubmit(extension);
                                                    dc.SubmitChanges();
                                                }
                                                else
                                                {
                                                    ExtensionID = extension.ID;
                                                }
                                                //判断发货单是否存在
                                                ICSSDN ICSSDN = dc.ICSSDN.SingleOrDefault(a => a.SDNCode == Item.VBELN && a.SAPSequence == Item.POSNR && a.ExtensionID == ExtensionID && a.WorkPoint == Item.WERKS);
                                                if (ICSSDN == null)
                                                {
                                                    isNew = true;
                                                    ICSSDN = new ICSSDN();
                                                    ICSSDN.ID = AppConfig.GetGuid();
                                                    ICSSDN.SDNQuantity = 0;
                                                    ICSSDN.SDNCode = Item.VBELN;
                                                    ICSSDN.Sequence = sequence.ToString();
                                                    ICSSDN.SAPSequence = Item.POSNR;
                                                    // Leading zeros stripped as in the other branches; a
                                                    // null MATNR throws.
                                                    ICSSDN.InvCode = Item.MATNR.TrimStart('0');
                                                    ICSSDN.SOCode = Item.KDAUF;
                                                    ICSSDN.SOSequence = Item.KDPOS;
                                                }
                                                ICSSDN.CusCode = HeadInfo.KUNNR;
                                                ICSSDN.CusName = HeadInfo.NAME1;
                                                ICSSDN.ArriveDate = Convert.ToDateTime(HeadInfo.LFDAT); //预计到货日期
                                                ICSSDN.WHCode = Item.LGORT.Trim();
                                                if (HeadInfo.LFART == "LF" || HeadInfo.LFART == "ZLF" || HeadInfo.LFART == "ZYB1")
                                                {
                                                    ICSSDN.Type = "1";
                                                }
                                                else
                                                {
                                                    ICSSDN.Type = "2";
                                                }
                                                // Every entry row of the item carries the item's
                                                // full LFIMG, not a share of it.
                                                ICSSDN.Quantity = Item.LFIMG;
                                                ICSSDN.Amount = 0;
                                                ICSSDN.CreatePerson = "JOB";
                                                ICSSDN.CreateDateTime = DateTime.Now;
                                                // Status "1" is written on every run, for new and
                                                // updated rows alike.
                                                ICSSDN.Status = "1";
                                                ICSSDN.ExtensionID = ExtensionID;
                                                ICSSDN.MUSER = "JOB";
                                                ICSSDN.MUSERName = "JOB";
                                                ICSSDN.MTIME = DateTime.Now;
                                                ICSSDN.WorkPoint = Item.WERKS;
                                                ICSSDN.Points = HeadInfo.VSTEL;
                                                ICSSDN.DeliveryType = HeadInfo.LFART;
                                                ICSSDN.DeliveryDescribe = HeadInfo.VTEXT;
                                                ICSSDN.InvDescribe = Item.MAKTX;
                                                ICSSDN.OtherDescribe = Item.DESCR;
                                                ICSSDN.SalesUnit = Item.VRKME;
                                                ICSSDN.StockIndicator = Item.SOBKZ;
                                                ICSSDN.IsSerialNumber = Item.SERAIL;
                                                if (isNew)
                                                {
                                                    dc.ICSSDN.InsertOnSubmit(ICSSDN);
                                                }
                                                // Flushed per entry, so the next entry's extension
                                                // and row lookups see this one.
                                                dc.SubmitChanges();
                                                // Each serial entry uses its own sequence number, so
                                                // an item with three entries takes three numbers
                                                // such as 10, 20 and 30.
                                                sequence += 10;
                                            }
                                        }
                                    }
                                }
                            }
                        }
                        // The commit comes only after every service call and every header has been
                        // processed, so a run is stored in full or not at all.
                        dc.Transaction.Commit();
                    }
                    catch (Exception ex)
                    {
                        // Any failure undoes all extensions and rows written during this run. The
                        // error is only logged, so Execute(context) and Quartz see a normal
                        // finish.
                        dc.Transaction.Rollback();
                        log.Error(ex.ToString());
                    }
                }
            }
            catch (Exception ex)
            {
                // Catches failures outside the transaction, such as reading configuration,
                // GetERPDB or opening the connection, and also any exception thrown by the
                // rollback itself.
                log.Error(ex.ToString());
            }
        }
    }
}
