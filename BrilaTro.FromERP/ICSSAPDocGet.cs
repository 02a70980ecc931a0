/*
 * Imports warehouse documents from an ERP web service into local tables, under a static lock so
 * runs in one process never overlap. For each plant, one request returns flat tables of headers,
 * items and serial numbers that are joined only through DANJU, and the headers are split by
 * LEIXING into groups, each writing its own entity type. Every item or serial first finds or
 * creates a shared LANTAVIAExtension row by Colspan key and plant, then updates or inserts its
 * line by document number, ERP item number, extension and plant. One data context serves the whole
 * run, with one transaction per document; a failed document is rolled back, sent back with
 * CLEAR_NOTMODIFY and cleared from the context by DiscardPendingChanges.
 */
using BrilaTro.Base.Config.AppConfig;
using BrilaTro.Frame.Data.Entity;
using log4net;
using Microsoft.Exchange.WebServices.Data;
using Newtonsoft.Json;
using Quartz;
using RestSharp;
using RestSharp.Authenticators;
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.Linq;
using System.Data.SqlClient;
using System.Linq;
using System.Reflection;
using SAPGetDocInfoZS = BrilaTro.FromERP.SAPGetDocInfo;

namespace BrilaTro.FromERP
{
    /// <summary>
    /// Quartz job that pulls warehouse documents from the ERP for each plant and stores them as
    /// local document lines, one local transaction per ERP document.
    /// </summary>
    public class ICSSAPDocGet : IJob
    {
        /// <summary>
        /// Entry point called by the Quartz scheduler. Exceptions are logged here and not rethrown,
        /// so a failed run does not stop later scheduled runs.
        /// </summary>
        public void Execute(IJobExecutionContext context)
        {
            // Execute() below has its own outermost catch, so a failing import is logged there and
            // control still comes back here to write the closing log line. This catch is therefore
            // left for failures in the lock or logging calls themselves, and it logs them with
            // full detail instead of letting them reach the scheduler.
            try
            {
                // The lock uses a static object, so runs in this process never overlap, even if
                // the scheduler fires again while a run is still going.
                lock (key)
                {
                    // Both marker lines are written while the lock is held. Within one process,
                    // the start and end lines of two runs therefore never interleave: a trigger
                    // that has to wait on the lock writes its start line only after the previous
                    // run has written its end line.
                    log.Info("开始……………………………………………………………………");
                    // The whole import runs synchronously on the scheduler's worker thread while
                    // it holds the lock. Each plant's fetch may wait up to its five-minute
                    // timeout, and each failed document makes one more call, so with many plants a
                    // run can outlast the trigger interval. Later triggers then block on the lock
                    // until it is free.
                    Execute();
                    log.Info("结束……………………………………………………………………");
                }
            }
            catch (Exception ex)
            {
                // ToString keeps the exception type, message, stack trace and any inner
                // exceptions, so the log shows where the failure came from and not just its text.
                log.Error(ex.ToString());
            }
        }

        /// <summary>
        /// Fetches documents for every plant, groups their headers by LEIXING and writes each
        /// document in its own transaction. A document that fails is rolled back and flagged back
        /// to the ERP, and the loop moves on to the next document.
        /// </summary>
        public void Execute()
        {
            // This outer try covers the steps taken before the data context exists: the connection
            // string, the configuration lookups and the plant query. A failure in any of them ends
            // the run before a single plant is fetched, and it is logged with its full ToString
            // text by the matching catch at the end of the method.
            try
            {
                // The same connection string feeds both the plant query and the data context, so
                // the list of plants and the imported rows come from one database.
                string connStr = LANTAVIAHelper.GetConnectString();
                var nameSpace = this.GetType().Namespace;
                // WHCode and HGpostUrlStr are read here but are not used later in this method.
                string WHCode = LANTAVIAHelper.GetConfigString()["WHCode"];
                // If Date is set it takes priority over DocNo, because the Date block runs second
                // and clears DANJU.
                string Date = LANTAVIAHelper.GetConfigString()["Date"];
                // The configuration values are copied into locals once, at the start of each run.
                // A change made while a run is in progress therefore only takes effect at the next
                // run. DocNo and Date select the fetch mode below, and each counts as set when it
                // differs from the empty string.
                string DocNo = LANTAVIAHelper.GetConfigString()["DocNo"];
                string HGpostUrlStr = LANTAVIAHelper.GetConfigString()["HGpostUrlStr"];
                // Gives one row per plant. The WorkPointCode column becomes WERKS in every ERP
                // call for that plant.
                DataTable dt = LANTAVIAHelper.GetERPDB(connStr);
                // One data context serves every plant and every document of the run, and it is
                // disposed when the run ends. Entities it loads stay tracked for the rest of the
                // run, so a later lookup that returns an already loaded row gives back the same
                // in-memory object. The same applies to extension rows shared by several documents
                // and groups.
                using (FramDataContext dc = new FramDataContext(connStr))
                {
                    try
                    {
                        // A failure that escapes a document's own catch ends this loop, and any
                        // remaining plants are skipped until the next run.
                        foreach (DataRow dr in dt.Rows)
                        {
                            // A new web-service client is built for each plant and is used for
                            // that plant's single fetch call. The catch blocks below build their
                            // own client for each flag call, so a flag call never reuses this
                            // object.
                            SAPGetDocInfoZS.ZWMS_SK_WS_HEAD ser = new SAPGetDocInfoZS.ZWMS_SK_WS_HEAD();
                            // The request object is also rebuilt for each plant, and the fields
                            // below are assigned again every time, so nothing from the previous
                            // plant's request is carried over into this one.
                            SAPGetDocInfoZS.ZWMS_SK_WS_HEAD1 P_YB = new SAPGetDocInfoZS.ZWMS_SK_WS_HEAD1();
                            // Fetches a single document by number when DocNo is configured.
                            if (DocNo != "")
                            {
                                P_YB.DANJU = DocNo;
                                // CHG_DATE is emptied so the request selects by document number
                                // alone. If Date is also configured, the next block resets both
                                // fields again and the number is dropped.
                                P_YB.CHG_DATE = "";
                            }

                            // Fetches by change date. This overrides DocNo when both are set.
                            if (Date != "")
                            {
                                P_YB.DANJU = "";
                                // The configured Date string is passed through exactly as it was
                                // read. Only the default date below is formatted by this code as
                                // yyyy-MM-dd, so a configured value in another layout is sent to
                                // the ERP unchanged.
                                P_YB.CHG_DATE = Date;
                            }


                            // With neither value set, the job asks for today's changes, formatted
                            // as yyyy-MM-dd. For example, 7 March 2024 becomes "2024-03-07".
                            if (DocNo == "" && Date == "")
                            {
                                // DANJU is emptied so this request selects by change date only and
                                // never by document number.
                                P_YB.DANJU = "";
                                P_YB.CHG_DATE = DateTime.Now.Year + "-" + DateTime.Now.Month.ToString().PadLeft(2, '0') + "-" + DateTime.Now.Day.ToString().PadLeft(2, '0');
                            }
                            // Fetch calls send SET_NOTMODIFY = "X". The failure path below sends
                            // CLEAR_NOTMODIFY = "X" for one document instead.
                            P_YB.SET_NOTMODIFY = "X";
                            P_YB.CLEAR_NOTMODIFY = "";
                            // DataRow's indexer returns DBNull for a missing value, and
                            // DBNull.ToString() gives an empty string, so a plant row without a
                            // code sends an empty WERKS instead of throwing. Each catch block
                            // below reads the same column again, so the fetch call and any flag
                            // calls for this plant send the same plant code.
                            P_YB.WERKS = dr["WorkPointCode"].ToString();
                            // The three table parameters are passed as one-element arrays rather
                            // than left null. The results come back in the response.
                            P_YB.Z_HEAD = new SAPGetDocInfoZS.ZWMS_SK_HEAD[1];
                            P_YB.Z_ITEM = new SAPGetDocInfoZS.ZWEBSERVICE_ITEM[1];
                            P_YB.Z_GERNR = new SAPGetDocInfoZS.ZWEBS_GERNR[1];
                            // A fixed marker written before each plant's fetch. When a run stops
                            // or fails during the ERP call, the log shows this marker without the
                            // response dump that follows a successful call, which points at the
                            // call itself.
                            log.Info("111");
                            SAPGetDocInfoZS.ZWMS_SK_WS_HEADResponse P_DATA1 = new SAPGetDocInfoZS.ZWMS_SK_WS_HEADResponse();
                            // The timeout is 300000 ms, which is 5 minutes, because a whole day's
                            // documents for one plant can be slow to return.
                            ser.Timeout = 300000;
                            // The response holds three flat tables: headers in Z_HEAD, items in
                            // Z_ITEM and serial numbers in Z_GERNR. The code below links items to
                            // a header, and serial numbers to an item, only through DANJU. The
                            // order of rows within each table therefore decides the order in which
                            // lines are written, and so the local sequence numbers that new lines
                            // receive.
                            P_DATA1 = ser.CallZWMS_SK_WS_HEAD(P_YB);
                            // Logs the full response so a failed import can be traced back to the
                            // data that was received.
                            log.Info(JsonConvert.SerializeObject(P_DATA1));

                            //3收货单
                            List<SAPGetDocInfoZS.ZWMS_SK_HEAD> listHead = new List<SAPGetDocInfoZS.ZWMS_SK_HEAD>();
                            // AddRange throws if the response table is null, and that ends the run
                            // for all remaining plants.
                            listHead.AddRange(P_DATA1.Z_HEAD);
                            //6 检验批 
                            List<SAPGetDocInfoZS.ZWEBSERVICE_ITEM> listItem = new List<SAPGetDocInfoZS.ZWEBSERVICE_ITEM>();
                            // listItem holds the items of every document in the response. Each
                            // document below filters it again by DANJU, so the whole list is
                            // scanned once per document.
                            listItem.AddRange(P_DATA1.Z_ITEM);
                            //产品序列号
                            List<SAPGetDocInfoZS.ZWEBS_GERNR> listGERNR = new List<SAPGetDocInfoZS.ZWEBS_GERNR>();
                            // Serial rows are likewise kept in one list for all documents of the
                            // plant and are filtered again for each ZS01 item.
                            listGERNR.AddRange(P_DATA1.Z_GERNR);

                            //7 生产退货单 对应检验批单据类型21
                            IEnumerable<SAPGetDocInfoZS.ZWMS_SK_HEAD> HeadEnumerable = listHead.Where(a => a.LEIXING == "21");
                            // Each header here is one document, and everything from opening the
                            // connection to the commit below is done for that header alone.
                            foreach (var Info in HeadEnumerable)
                            {
                                // The try covers one document only. Its catch rolls the document
                                // back, flags it and then lets the loop go on with the next header
                                // of this group, so one bad document does not stop the others of
                                // the same plant.
                                try
                                {
                                    // Closes any connection left open by the previous document, so
                                    // each document starts with a fresh connection and its own
                                    // transaction.
                                    if (dc.Connection.State == System.Data.ConnectionState.Open)
                                    {
                                        dc.Connection.Close();
                                    }
                                    // The connection is opened explicitly because LINQ to SQL
                                    // leaves a connection that it did not open itself open across
                                    // queries and SubmitChanges calls. This lets the transaction
                                    // begun next cover every lookup and every write made for this
                                    // document, instead of the context opening and closing a
                                    // connection around each operation.
                                    dc.Connection.Open();
                                    // Assigning dc.Transaction makes every SubmitChanges in this
                                    // document run inside this transaction. A rollback therefore
                                    // removes the document's extension rows as well as its lines.
                                    dc.Transaction = dc.Connection.BeginTransaction();
                                    // Items are joined to the header by DANJU only. If no item
                                    // carries this DANJU, the loops below write nothing and the
                                    // empty transaction is still committed, so such a document is
                                    // neither stored nor flagged back to the ERP.
                                    IEnumerable<SAPGetDocInfoZS.ZWEBSERVICE_ITEM> EnumerableChild = (listItem.Where(a => a.DANJU == Info.DANJU));
                                    // Local line numbers start at 10 and go up by 10 for each line
                                    // written, giving 10, 20, 30 and so on.
                                    int Sequence = 10;
                                    // Items are taken in the order the response lists them, and
                                    // that order decides the local sequence number of each new
                                    // line.
                                    foreach (SAPGetDocInfoZS.ZWEBSERVICE_ITEM Item in EnumerableChild)
                                    {
                                        // Items whose SERNP is not "ZS01" become one line carrying
                                        // the full quantity. "ZS01" items become one line per
                                        // serial number, each with quantity 1.
                                        if (Item.SERNP != "ZS01")
                                        {
                                            // These locals are declared inside the item loop, so
                                            // the extension ID and the new-line flag start empty
                                            // for every item and never carry over from the
                                            // previous one.
                                            string ExtensionID = "";
                                            bool IsNew = false;
                                            string Colspan = "";
                                            // Colspan is the lookup key of LANTAVIAExtension. It has 14
                                            // fields separated by 13 tildes. For sales-order stock
                                            // ("E"), field 1 holds VBELN_VA and field 4 holds
                                            // POSNR_VA. Otherwise every field is empty.
                                            if (Item.SOBKZ == "E")
                                            {
                                                // Example: VBELN_VA "S1" and POSNR_VA "10" give
                                                // "S1~~~10~~~~~~~~~~".
                                                Colspan = Item.VBELN_VA + "~~~" + Item.POSNR_VA + "~~~~~~~~~~";
                                            }
                                            else
                                            {
                                                Colspan = "~~~~~~~~~~~~~";
                                            }

                                            // SingleOrDefault throws if two extensions share the
                                            // same Colspan and plant. The throw rolls this
                                            // document back and flags it to the ERP.
                                            var ExtensionSingle = dc.LANTAVIAExtension.SingleOrDefault(a => a.Colspan == Colspan && a.WorkPoint == Info.WERKS);
                                            // An extension row is shared by every document and
                                            // every group of the same plant that produces the same
                                            // Colspan. Once a row exists, this job only reads its
                                            // ID and never changes its fields, so values such as
                                            // Brand and ProjectCode stay as the first importing
                                            // item set them, even if a later document carries
                                            // other values.
                                            if (ExtensionSingle == null)
                                            {
                                                // The generated ID is put both into the new
                                                // extension and into ExtensionID, which is what
                                                // links the line written below to this extension.
                                                ExtensionID = AppConfig.GetGuid();
                                                ExtensionSingle = new LANTAVIAExtension();
                                                ExtensionSingle.ID = ExtensionID;
                                                if (Item.SOBKZ == "E")
                                                {
                                                    ExtensionSingle.BatchCode = "";
                                                    ExtensionSingle.Version = "";
                                                    ExtensionSingle.Brand = Item.POSNR_VA;
                                                    // Brand and ProjectCode repeat fields 4 and 1 of
                                                    // Colspan. For example, VBELN_VA "S1" with POSNR_VA
                                                    // "10" gives ProjectCode "S1" and Brand "10",
                                                    // matching the key "S1~~~10~~~~~~~~~~".
                                                    ExtensionSingle.ProjectCode = Item.VBELN_VA;
                                                }
                                                else
                                                {
                                                    ExtensionSingle.BatchCode = "";
                                                    ExtensionSingle.Version = "";
                                                    ExtensionSingle.Brand = "";
                                                    // Without sales-order stock all four fields are
                                                    // empty, matching the all-empty Colspan, so every
                                                    // such non-serial item of the plant ends up linked
                                                    // to this one extension row.
                                                    ExtensionSingle.ProjectCode = "";
                                                }
                                                // The ten free fields are set to empty strings
                                                // rather than left unset, on every new extension
                                                // created by this job.
                                                ExtensionSingle.cFree1 = "";
                                                ExtensionSingle.cFree2 = "";
                                                ExtensionSingle.cFree3 = "";
                                                ExtensionSingle.cFree4 = "";
                                                ExtensionSingle.cFree5 = "";
                                                ExtensionSingle.cFree6 = "";
                                                ExtensionSingle.cFree7 = "";
                                                ExtensionSingle.cFree8 = "";
                                                ExtensionSingle.cFree9 = "";
                                                ExtensionSingle.cFree10 = "";
                                                ExtensionSingle.Colspan = Colspan;
                                                // MTIME, MUSER and MUSERName record the job as the
                                                // writer. They are set only when the extension is
                                                // created, because existing extensions are never
                                                // updated here.
                                                ExtensionSingle.MTIME = DateTime.Now;
                                                ExtensionSingle.MUSER = "JOB";
                                                ExtensionSingle.MUSERName = "JOB";
                                                // WorkPoint comes from the header's WERKS as
                                                // returned by the ERP, not from the plant code sent
                                                // in the request. It is half of the lookup key used
                                                // above, so a later lookup with the same Colspan
                                                // finds this row only under the same header plant.
                                                ExtensionSingle.WorkPoint = Info.WERKS;
                                                // The new extension is saved at once so that later
                                                // lines in the same document find it, instead of
                                                // inserting a second extension with the same key.
                                                dc.LANTAVIAExtension.InsertOnSubmit(ExtensionSingle);
                                                dc.SubmitChanges();
                                            }
                                            else
                                            {
                                                // For an existing extension only its ID is taken,
                                                // and the line below is linked to it.
                                                ExtensionID = ExtensionSingle.ID;
                                            }

                                            // A line is identified by document number, ERP item
                                            // number, extension and plant. Re-importing the same
                                            // document therefore updates lines instead of
                                            // duplicating them.
                                            var argSingle = dc.LANTAVIADeliveryNotice.SingleOrDefault(a => a.DNCode == Item.DANJU && a.SAPSequence == Item.POSNR && a.ExtensionID == ExtensionID
                                                  && a.WorkPoint == Info.WERKS);
                                            // The line key includes the extension, so items that
                                            // share DANJU and POSNR but produce different Colspan
                                            // values end up as separate lines rather than
                                            // overwriting each other.
                                            if (argSingle == null)
                                            {
                                                // Only new lines get a fresh ID, RCVQuantity 0,
                                                // Sequence and InvCode. Existing lines keep their
                                                // received quantity and local sequence number.
                                                IsNew = true;
                                                argSingle = new BrilaTro.Frame.Data.Entity.LANTAVIADeliveryNotice();
                                                // The line ID is generated only for new lines; an
                                                // updated line keeps the ID it was first stored
                                                // with, so anything referring to it keeps working
                                                // after a re-import.
                                                argSingle.ID = AppConfig.GetGuid();
                                                argSingle.RCVQuantity = 0;
                                                argSingle.DNCode = Item.DANJU;
                                                argSingle.Sequence = Sequence.ToString();
                                                // SAPSequence holds the ERP item number POSNR and is
                                                // part of the lookup key, while Sequence is the
                                                // local 10, 20, 30 numbering; the two values are
                                                // unrelated and can differ.
                                                argSingle.SAPSequence = Item.POSNR;
                                                // Leading zeros are stripped from the material
                                                // number, so "000000000000123456" becomes "123456".
                                                argSingle.InvCode = Item.MATNR.TrimStart(new char[] { '0' });
                                                // MUSER is set on insert only, while MUSERName and
                                                // MTIME below are refreshed on every import of the
                                                // line.
                                                argSingle.MUSER = "JOB";
                                            }

                                            // Everything from here down is written on both insert
                                            // and re-import, so a re-import replaces these fields
                                            // with the current ERP values and the fixed literals
                                            // below. VenCode and DepCode are blanked on every
                                            // import.
                                            argSingle.VenCode = "";
                                            argSingle.DepCode = "";
                                            // DNType is "1" for lines that carry an item's full
                                            // quantity and "2" for the per-serial lines in the
                                            // branch below, so the two kinds can be told apart in
                                            // the stored data.
                                            argSingle.DNType = "1";
                                            argSingle.WorkPoint = Info.WERKS;
                                            // This branch stores the fixed "JOB" as CreatePerson,
                                            // while the other groups take it from the header's
                                            // XINGMING.
                                            argSingle.CreatePerson = "JOB";
                                            // Convert.ToDateTime throws on an empty or unparsable
                                            // DATE_C, and that document is then rolled back and
                                            // flagged.
                                            argSingle.CreateDateTime = Convert.ToDateTime(Info.DATE_C);
                                            // EBELN and EBELP go to POID and PODetailID, and RSNUM
                                            // and RSPOS go to DNID and DNDetailID; all four are
                                            // overwritten on each re-import.
                                            argSingle.POID = Item.EBELN;
                                            argSingle.PODetailID = Item.EBELP;
                                            argSingle.DNID = Item.RSNUM;
                                            argSingle.DNDetailID = Item.RSPOS;
                                            // Quantity is the ERP quantity LINGYSL and is
                                            // refreshed on every re-import. RCVQuantity, set only
                                            // on insert, is left untouched, so a re-import that
                                            // changes LINGYSL keeps whatever has been received
                                            // locally. For example, a line stored with Quantity 50
                                            // and RCVQuantity 20 becomes Quantity 60 with
                                            // RCVQuantity still 20 when the ERP sends 60.
                                            argSingle.Quantity = Item.LINGYSL;
                                            argSingle.Amount = 0;
                                            // WHCode is trimmed, while DepositArea further down
                                            // stores the untrimmed LGORT. If LGORT is null, Trim
                                            // throws and the whole document is rolled back and
                                            // flagged.
                                            argSingle.WHCode = Item.LGORT.Trim();
                                            // Status is reset to "2" on every import, so fetching
                                            // a document again overwrites whatever status its
                                            // lines have reached locally.
                                            argSingle.Status = "2";
                                            // EATTRIBUTE1 keeps the header's LEIXING, which in
                                            // this group is always "21".
                                            argSingle.EATTRIBUTE1 = Info.LEIXING;
                                            argSingle.MUSERName = "JOB";
                                            argSingle.MTIME = DateTime.Now;
                                            argSingle.ExtensionID = ExtensionID;
                                            // InspectionType is a fixed literal written on every
                                            // import of a non-serial line of this group.
                                            argSingle.InspectionType = "免检";
                                            argSingle.InvoDescribe = Item.MAKTX;
                                            argSingle.Unity = Item.MEINS;
                                            argSingle.StockIndicator = Item.SOBKZ;
                                            argSingle.DepositArea = Item.LGORT;
                                            // Only a new entity needs InsertOnSubmit. An entity
                                            // returned by the lookup is already tracked by the
                                            // context, so the property changes above are sent as
                                            // an update by the SubmitChanges below.
                                            if (IsNew)
                                            {
                                                dc.LANTAVIADeliveryNotice.InsertOnSubmit(argSingle);
                                            }
                                            // Each line is submitted on its own, so the lookup for
                                            // the next line sees it inside the same transaction.
                                            dc.SubmitChanges();
                                            // The counter advances for updated lines too. For
                                            // example, if a document's first line already exists
                                            // as "10" and its second line is new, the second is
                                            // inserted as "20". An existing line keeps its stored
                                            // number even if the item order in the ERP has changed
                                            // since.
                                            Sequence += 10;
                                        }
                                        else
                                        {
                                            // Serial numbers are matched to the document by DANJU
                                            // only.
                                            IEnumerable<SAPGetDocInfoZS.ZWEBS_GERNR> EnumerableChildGERNR = (listGERNR.Where(a => a.DANJU == Item.DANJU));
                                            // Each serial of the document becomes its own line
                                            // with its own extension. If a ZS01 item has no serial
                                            // rows for its DANJU, the loop body never runs,
                                            // nothing is written for that item and the sequence
                                            // counter does not move.
                                            foreach (SAPGetDocInfoZS.ZWEBS_GERNR GERNRITEM in EnumerableChildGERNR)
                                            {
                                                string ExtensionID = "";
                                                bool IsNew = false;
                                                string Colspan = "";
                                                // The serial key depends on the item's SOBKZ, so the
                                                // same serial number under sales-order stock and
                                                // without it resolves to two different extensions.
                                                if (Item.SOBKZ == "E")
                                                {
                                                    // Serial keys place GERNR in field 2. Example:
                                                    // VBELN_VA "S1", GERNR "SN9", POSNR_VA "10" gives
                                                    // "S1~SN9~~10~~~~~~~~~~". Without "E", GERNR "SN9"
                                                    // gives "~SN9~~~~~~~~~~~~".
                                                    Colspan = Item.VBELN_VA + "~" + GERNRITEM.GERNR + "~~" + Item.POSNR_VA + "~~~~~~~~~~";
                                                }
                                                else
                                                {
                                                    Colspan = "~" + GERNRITEM.GERNR + "~~~~~~~~~~~~";
                                                }

                                                // Because the serial is part of the key, each serial
                                                // normally resolves to its own extension, which is
                                                // shared with any other document of the plant that
                                                // carries the same serial and the same sales-order
                                                // assignment.
                                                var ExtensionSingle = dc.LANTAVIAExtension.SingleOrDefault(a => a.Colspan == Colspan && a.WorkPoint == Info.WERKS);
                                                if (ExtensionSingle == null)
                                                {
                                                    ExtensionID = AppConfig.GetGuid();
                                                    ExtensionSingle = new LANTAVIAExtension();
                                                    ExtensionSingle.ID = ExtensionID;
                                                    if (Item.SOBKZ == "E")
                                                    {
                                                        // BatchCode stores the serial GERNR, matching field
                                                        // 2 of Colspan; the non-serial branch leaves
                                                        // BatchCode empty.
                                                        ExtensionSingle.BatchCode = GERNRITEM.GERNR;
                                                        ExtensionSingle.Version = "";
                                                        ExtensionSingle.Brand = Item.POSNR_VA;
                                                        ExtensionSingle.ProjectCode = Item.VBELN_VA;
                                                    }
                                                    else
                                                    {
                                                        ExtensionSingle.BatchCode = GERNRITEM.GERNR;
                                                        ExtensionSingle.Version = "";
                                                        ExtensionSingle.Brand = "";
                                                        ExtensionSingle.ProjectCode = "";
                                                    }
                                                    ExtensionSingle.cFree1 = "";
                                                    ExtensionSingle.cFree2 = "";
                                                    ExtensionSingle.cFree3 = "";
                                                    ExtensionSingle.cFree4 = "";
                                                    ExtensionSingle.cFree5 = "";
                                                    ExtensionSingle.cFree6 = "";
                                                    ExtensionSingle.cFree7 = "";
                                                    ExtensionSingle.cFree8 = "";
                                                    ExtensionSingle.cFree9 = "";
                                                    ExtensionSingle.cFree10 = "";
                                                    ExtensionSingle.Colspan = Colspan;
                                                    ExtensionSingle.MTIME = DateTime.Now;
                                                    ExtensionSingle.MUSER = "JOB";
                                                    ExtensionSingle.MUSERName = "JOB";
                                                    ExtensionSingle.WorkPoint = Info.WERKS;
                                                    dc.LANTAVIAExtension.InsertOnSubmit(ExtensionSingle);
                                                    dc.SubmitChanges();
                                                }
                                                else
                                                {
                                                    ExtensionID = ExtensionSingle.ID;
                                                }

                                                // Because the extension carries the serial, each
                                                // serial gets its own row even though all serials
                                                // share the same DANJU and POSNR.
                                                var argSingle = dc.LANTAVIADeliveryNotice.SingleOrDefault(a => a.DNCode == Item.DANJU && a.SAPSequence == Item.POSNR && a.ExtensionID == ExtensionID
                                                                     && a.WorkPoint == Info.WERKS);
                                                // New serial lines start with RCVQuantity 0 like the
                                                // non-serial ones; an existing serial line keeps its
                                                // received quantity, ID and local sequence number on
                                                // re-import.
                                                if (argSingle == null)
                                                {
                                                    IsNew = true;
                                                    argSingle = new BrilaTro.Frame.Data.Entity.LANTAVIADeliveryNotice();
                                                    argSingle.ID = AppConfig.GetGuid();
                                                    argSingle.RCVQuantity = 0;
                                                    argSingle.DNCode = Item.DANJU;
                                                    // Every serial takes its own number from the shared
                                                    // counter. For example, after one non-serial line at
                                                    // 10, an item with serials SN1 and SN2 gets lines
                                                    // "20" and "30".
                                                    argSingle.Sequence = Sequence.ToString();
                                                    argSingle.SAPSequence = Item.POSNR;
                                                    argSingle.InvCode = Item.MATNR.TrimStart(new char[] { '0' });
                                                    argSingle.MUSER = "JOB";
                                                }

                                                argSingle.VenCode = "";
                                                argSingle.DepCode = "";
                                                argSingle.DNType = "2";
                                                argSingle.WorkPoint = Info.WERKS;
                                                // DATE_C is converted again for every serial line; a
                                                // header date that cannot be converted fails on the
                                                // first line written and rolls the whole document
                                                // back.
                                                argSingle.CreateDateTime = Convert.ToDateTime(Info.DATE_C);
                                                argSingle.POID = Item.EBELN;
                                                argSingle.PODetailID = Item.EBELP;
                                                argSingle.DNID = Item.RSNUM;
                                                argSingle.DNDetailID = Item.RSPOS;
                                                // Every serialised row counts as exactly 1 unit.
                                                argSingle.Quantity = 1;
                                                argSingle.Amount = 0;
                                                argSingle.WHCode = Item.LGORT.Trim();
                                                argSingle.Status = "2";
                                                argSingle.EATTRIBUTE1 = Info.LEIXING;
                                                argSingle.MUSERName = "JOB";
                                                argSingle.MTIME = DateTime.Now;
                                                argSingle.ExtensionID = ExtensionID;
                                                // Unlike the non-serial branch, this branch sets no
                                                // CreatePerson, InspectionType, InvoDescribe, Unity,
                                                // StockIndicator or DepositArea, so those keep their
                                                // stored values on an existing row and the entity's
                                                // defaults on a new one.
                                                if (IsNew)
                                                {
                                                    dc.LANTAVIADeliveryNotice.InsertOnSubmit(argSingle);
                                                }
                                                dc.SubmitChanges();
                                                // The counter moves once per serial, not once per
                                                // item, so an item with three serials uses three
                                                // numbers.
                                                Sequence += 10;
                                            }
                                        }
                                    }
                                    // Commits only after all lines of this document have been
                                    // written, so a document is stored either in full or not at
                                    // all.
                                    dc.Transaction.Commit();
                                    // After the commit the connection is closed; the next document
                                    // opens a new one and begins its own transaction on it.
                                    dc.Connection.Close();
                                }
                                catch (Exception ex)
                                {

                                    // Undoes everything written for this document, including
                                    // extensions created for it.
                                    dc.Transaction.Rollback();
                                    // The connection is closed before the flag call, which talks
                                    // to the ERP and does not use the database, so the connection
                                    // is not held open while waiting up to five minutes.
                                    dc.Connection.Close();
                                    // Str holds the failed document's number for the flag request
                                    // built next.
                                    var Str = Info.DANJU;
                                    // A new client and parameter object are used so the failed
                                    // document can be flagged back to the ERP by its own number.
                                    ser = new SAPGetDocInfoZS.ZWMS_SK_WS_HEAD();
                                    // The request object is rebuilt rather than edited, so none of
                                    // the fetch settings, such as CHG_DATE or SET_NOTMODIFY, carry
                                    // over into the flag call.
                                    P_YB = new SAPGetDocInfoZS.ZWMS_SK_WS_HEAD1();
                                    P_YB.DANJU = Str;
                                    // CHG_DATE is empty so the call targets only the document
                                    // named in DANJU.
                                    P_YB.CHG_DATE = "";
                                    P_YB.SET_NOTMODIFY = "";
                                    // CLEAR_NOTMODIFY = "X" is sent only for this DANJU. If this
                                    // call throws, the exception leaves the plant loop, and the
                                    // remaining documents and plants are not processed in this
                                    // run.
                                    P_YB.CLEAR_NOTMODIFY = "X";
                                    // The plant code is read from the plant row, as for the fetch,
                                    // rather than from the header's WERKS.
                                    P_YB.WERKS = dr["WorkPointCode"].ToString();
                                    P_YB.Z_HEAD = new SAPGetDocInfoZS.ZWMS_SK_HEAD[1];
                                    P_YB.Z_ITEM = new SAPGetDocInfoZS.ZWEBSERVICE_ITEM[1];
                                    P_YB.Z_GERNR = new SAPGetDocInfoZS.ZWEBS_GERNR[1];
                                    ser.Timeout = 300000;
                                    // The response of this call is discarded; once it returns
                                    // without throwing, the flag is taken as sent.
                                    ser.CallZWMS_SK_WS_HEAD(P_YB);
                                    // The context is cleared only after the flag call has
                                    // returned, so the next document's first SubmitChanges does
                                    // not resend rows that this document left pending.
                                    DiscardPendingChanges(dc);
                                    // This log line records the exception only; the DANJU of the
                                    // failed document is not added to the text.
                                    log.Error(ex.ToString());
                                }
                            }
                            //8生产领料单 对应检验批单据类型05
                            IEnumerable<SAPGetDocInfoZS.ZWMS_SK_HEAD> shengchanlingliaoenum = listHead.Where(a => a.LEIXING == "05");
                            foreach (var Info in shengchanlingliaoenum)
                            {
                                try
                                {
                                    if (dc.Connection.State == System.Data.ConnectionState.Open)
                                    {
                                        dc.Connection.Close();
                                    }
                                    dc.Connection.Open();
                                    dc.Transaction = dc.Connection.BeginTransaction();

                                    IEnumerable<SAPGetDocInfoZS.ZWEBSERVICE_ITEM> EnumerableChild = (listItem.Where(a => a.DANJU == Info.DANJU));
                                    // The counter restarts at 10 for each document and is shared
                                    // by the non-serial and serial branches, so their lines are
                                    // numbered together in item order.
                                    int Sequence = 10;
                                    foreach (SAPGetDocInfoZS.ZWEBSERVICE_ITEM Item in EnumerableChild)
                                    {
                                        // SERNP decides the branch: any value other than "ZS01"
                                        // gives one ICSOApply line with the full quantity, while
                                        // "ZS01" items give one line per serial with quantity 1.
                                        if (Item.SERNP != "ZS01")
                                        {
                                            string ExtensionID = "";
                                            bool IsNew = false;
                                            string Colspan = "";
                                            if (Item.SOBKZ == "E")
                                            {
                                                // The key uses the same 14-field layout as in the
                                                // other groups, so an extension created while
                                                // storing another group's document is found and
                                                // reused here.
                                                Colspan = Item.VBELN_VA + "~~~" + Item.POSNR_VA + "~~~~~~~~~~";
                                            }
                                            else
                                            {
                                                Colspan = "~~~~~~~~~~~~~";
                                            }

                                            // The lookup queries the database inside this
                                            // document's transaction, so it also sees extensions
                                            // inserted earlier in the same document.
                                            var ExtensionSingle = dc.LANTAVIAExtension.SingleOrDefault(a => a.Colspan == Colspan && a.WorkPoint == Info.WERKS);
                                            if (ExtensionSingle == null)
                                            {
                                                ExtensionID = AppConfig.GetGuid();
                                                ExtensionSingle = new LANTAVIAExtension();
                                                ExtensionSingle.ID = ExtensionID;
                                                if (Item.SOBKZ == "E")
                                                {
                                                    ExtensionSingle.BatchCode = "";
                                                    ExtensionSingle.Version = "";
                                                    ExtensionSingle.Brand = Item.POSNR_VA;
                                                    ExtensionSingle.ProjectCode = Item.VBELN_VA;
                                                }
                                                else
                                                {
                                                    ExtensionSingle.BatchCode = "";
                                                    ExtensionSingle.Version = "";
                                                    ExtensionSingle.Brand = "";
                                                    ExtensionSingle.ProjectCode = "";
                                                }
                                                ExtensionSingle.cFree1 = "";
                                                ExtensionSingle.cFree2 = "";
                                                ExtensionSingle.cFree3 = "";
                                                ExtensionSingle.cFree4 = "";
                                                ExtensionSingle.cFree5 = "";
                                                ExtensionSingle.cFree6 = "";
                                                ExtensionSingle.cFree7 = "";
                                                ExtensionSingle.cFree8 = "";
                                                ExtensionSingle.cFree9 = "";
                                                ExtensionSingle.cFree10 = "";
                                                ExtensionSingle.Colspan = Colspan;
                                                ExtensionSingle.MTIME = DateTime.Now;
                                                ExtensionSingle.MUSER = "JOB";
                                                ExtensionSingle.MUSERName = "JOB";
                                                ExtensionSingle.WorkPoint = Info.WERKS;
                                                dc.LANTAVIAExtension.InsertOnSubmit(ExtensionSingle);
                                                dc.SubmitChanges();
                                            }
                                            else
                                            {
                                                ExtensionID = ExtensionSingle.ID;
                                            }

                                            // Lines are found by ApplyCode, ERP item number,
                                            // extension and plant; a match is updated in place,
                                            // and its IssueQuantity, Sequence and InvCode stay as
                                            // first stored.
                                            var argSingle = dc.ICSOApply.SingleOrDefault(a => a.ApplyCode == Item.DANJU && a.SAPSequence == Item.POSNR && a.ExtensionID == ExtensionID && a.WorkPoint == Info.WERKS);
                                            if (argSingle == null)
                                            {
                                                IsNew = true;
                                                argSingle = new BrilaTro.Frame.Data.Entity.ICSOApply();
                                                argSingle.ID = AppConfig.GetGuid();
                                                // IssueQuantity starts at 0 only for new rows, so a
                                                // re-import does not reset what has been issued
                                                // locally.
                                                argSingle.IssueQuantity = 0;
                                                argSingle.ApplyCode = Item.DANJU;
                                                // Sequence is assigned only on insert; for example,
                                                // the third line written for a new document gets
                                                // "30".
                                                argSingle.Sequence = Sequence.ToString();
                                                argSingle.SAPSequence = Item.POSNR;
                                                // TrimStart removes every leading '0', so a material
                                                // number made only of zeros becomes an empty string.
                                                // A null MATNR throws here, and the document is
                                                // rolled back and flagged.
                                                argSingle.InvCode = Item.MATNR.TrimStart(new char[] { '0' });
                                                argSingle.MUSER = "JOB";
                                            }
                                            // Type is a fixed literal, rewritten on every import
                                            // of the line.
                                            argSingle.Type = "领料";
                                            argSingle.WorkPoint = Info.WERKS;
                                            // For this group, the creator comes from XINGMING, and
                                            // the vendor code and name come from the TEST2 and
                                            // TEST3 header fields.
                                            argSingle.CreatePerson = Info.XINGMING;
                                            argSingle.CreateDateTime = Convert.ToDateTime(Info.DATE_C);
                                            // EBELN and EBELP are stored as SourceCode and
                                            // SourceSequence in this table.
                                            argSingle.SourceCode = Item.EBELN;
                                            argSingle.SourceSequence = Item.EBELP;
                                            // Quantity follows LINGYSL on every re-import,
                                            // independently of IssueQuantity.
                                            argSingle.Quantity = Item.LINGYSL;
                                            argSingle.Amount = 0;
                                            argSingle.WHCode = Item.LGORT.Trim();
                                            // Status is reset to "2" on every import, as in the
                                            // delivery-notice group.
                                            argSingle.Status = "2";
                                            argSingle.MUSERName = "JOB";
                                            argSingle.MTIME = DateTime.Now;
                                            argSingle.ExtensionID = ExtensionID;
                                            // EATTRIBUTE keeps the header LEIXING, which is always
                                            // "05" here.
                                            argSingle.EATTRIBUTE = Info.LEIXING;
                                            argSingle.VenCode = Info.TEST2;
                                            argSingle.VenName = Info.TEST3;
                                            if (IsNew)
                                            {
                                                dc.ICSOApply.InsertOnSubmit(argSingle);
                                            }
                                            dc.SubmitChanges();
                                            Sequence += 10;
                                        }
                                        else
                                        {
                                            // Serial rows are picked by DANJU, and each gives its
                                            // own ICSOApply line with quantity 1.
                                            IEnumerable<SAPGetDocInfoZS.ZWEBS_GERNR> EnumerableChildGERNR = (listGERNR.Where(a => a.DANJU == Item.DANJU));
                                            foreach (SAPGetDocInfoZS.ZWEBS_GERNR GERNRITEM in EnumerableChildGERNR)
                                            {
                                                string ExtensionID = "";
                                                bool IsNew = false;
                                                string Colspan = "";
                                                if (Item.SOBKZ == "E")
                                                {
                                                    // Example: VBELN_VA "S2", GERNR "A1" and POSNR_VA
                                                    // "20" give "S2~A1~~20~~~~~~~~~~".
                                                    Colspan = Item.VBELN_VA + "~" + GERNRITEM.GERNR + "~~" + Item.POSNR_VA + "~~~~~~~~~~";
                                                }
                                                else
                                                {
                                                    Colspan = "~" + GERNRITEM.GERNR + "~~~~~~~~~~~~";
                                                }

                                                var ExtensionSingle = dc.LANTAVIAExtension.SingleOrDefault(a => a.Colspan == Colspan && a.WorkPoint == Info.WERKS);
                                                if (ExtensionSingle == null)
                                                {
                                                    ExtensionID = AppConfig.GetGuid();
                                                    ExtensionSingle = new LANTAVIAExtension();
                                                    ExtensionSingle.ID = ExtensionID;
                                                    if (Item.SOBKZ == "E")
                                                    {
                                                        // The extension's BatchCode carries the serial, and
                                                        // Brand and ProjectCode carry the sales-order line,
                                                        // mirroring fields 2, 4 and 1 of the key.
                                                        ExtensionSingle.BatchCode = GERNRITEM.GERNR;
                                                        ExtensionSingle.Version = "";
                                                        ExtensionSingle.Brand = Item.POSNR_VA;
                                                        ExtensionSingle.ProjectCode = Item.VBELN_VA;
                                                    }
                                                    else
                                                    {
                                                        ExtensionSingle.BatchCode = GERNRITEM.GERNR;
                                                        ExtensionSingle.Version = "";
                                                        ExtensionSingle.Brand = "";
                                                        ExtensionSingle.ProjectCode = "";
                                                    }
                                                    ExtensionSingle.cFree1 = "";
                                                    ExtensionSingle.cFree2 = "";
                                                    ExtensionSingle.cFree3 = "";
                                                    ExtensionSingle.cFree4 = "";
                                                    ExtensionSingle.cFree5 = "";
                                                    ExtensionSingle.cFree6 = "";
                                                    ExtensionSingle.cFree7 = "";
                                                    ExtensionSingle.cFree8 = "";
                                                    ExtensionSingle.cFree9 = "";
                                                    ExtensionSingle.cFree10 = "";
                                                    ExtensionSingle.Colspan = Colspan;
                                                    ExtensionSingle.MTIME = DateTime.Now;
                                                    ExtensionSingle.MUSER = "JOB";
                                                    ExtensionSingle.MUSERName = "JOB";
                                                    ExtensionSingle.WorkPoint = Info.WERKS;
                                                    dc.LANTAVIAExtension.InsertOnSubmit(ExtensionSingle);
                                                    dc.SubmitChanges();
                                                }
                                                else
                                                {
                                                    ExtensionID = ExtensionSingle.ID;
                                                }

                                                // With the serial inside the extension, lines for
                                                // different serials of one ERP item differ only by
                                                // ExtensionID, which keeps each of them separate
                                                // under the same ApplyCode and POSNR.
                                                var argSingle = dc.ICSOApply.SingleOrDefault(a => a.ApplyCode == Item.DANJU && a.SAPSequence == Item.POSNR && a.ExtensionID == ExtensionID && a.WorkPoint == Info.WERKS);
                                                if (argSingle == null)
                                                {
                                                    IsNew = true;
                                                    argSingle = new BrilaTro.Frame.Data.Entity.ICSOApply();
                                                    argSingle.ID = AppConfig.GetGuid();
                                                    argSingle.IssueQuantity = 0;
                                                    argSingle.ApplyCode = Item.DANJU;
                                                    // Each serial line takes the next number; two
                                                    // serials that follow a line at 10 get "20" and
                                                    // "30".
                                                    argSingle.Sequence = Sequence.ToString();
                                                    argSingle.SAPSequence = Item.POSNR;
                                                    argSingle.InvCode = Item.MATNR.TrimStart(new char[] { '0' });
                                                    argSingle.MUSER = "JOB";
                                                }
                                                argSingle.Type = "领料";
                                                argSingle.WorkPoint = Info.WERKS;
                                                // CreatePerson, VenCode and VenName come from the
                                                // header, so every line of the document carries the
                                                // same values.
                                                argSingle.CreatePerson = Info.XINGMING;
                                                argSingle.CreateDateTime = Convert.ToDateTime(Info.DATE_C);
                                                argSingle.SourceCode = Item.EBELN;
                                                argSingle.SourceSequence = Item.EBELP;
                                                // Quantity is fixed at 1 per serial, so the lines of
                                                // one ZS01 item add up to the number of serial rows
                                                // found for its DANJU rather than to LINGYSL.
                                                argSingle.Quantity = 1;
                                                argSingle.Amount = 0;
                                                argSingle.WHCode = Item.LGORT.Trim();
                                                argSingle.Status = "2";
                                                argSingle.MUSERName = "JOB";
                                                argSingle.MTIME = DateTime.Now;
                                                argSingle.ExtensionID = ExtensionID;
                                                argSingle.EATTRIBUTE = Info.LEIXING;
                                                argSingle.VenCode = Info.TEST2;
                                                argSingle.VenName = Info.TEST3;
                                                if (IsNew)
                                                {
                                                    dc.ICSOApply.InsertOnSubmit(argSingle);
                                                }
                                                dc.SubmitChanges();
                                                // The counter moves once per serial line.
                                                Sequence += 10;
                                            }
                                        }
                                    }
                                    // This commit stores the document's new extensions and all its
                                    // lines together.
                                    dc.Transaction.Commit();
                                    dc.Connection.Close();
                                }
                                catch (Exception ex)
                                {

                                    dc.Transaction.Rollback();
                                    dc.Connection.Close();
                                    var Str = Info.DANJU;
                                    ser = new SAPGetDocInfoZS.ZWMS_SK_WS_HEAD();
                                    P_YB = new SAPGetDocInfoZS.ZWMS_SK_WS_HEAD1();
                                    P_YB.DANJU = Str;
                                    P_YB.CHG_DATE = "";
                                    P_YB.SET_NOTMODIFY = "";
                                    P_YB.CLEAR_NOTMODIFY = "X";
                                    P_YB.WERKS = dr["WorkPointCode"].ToString();
                                    P_YB.Z_HEAD = new SAPGetDocInfoZS.ZWMS_SK_HEAD[1];
                                    P_YB.Z_ITEM = new SAPGetDocInfoZS.ZWEBSERVICE_ITEM[1];
                                    P_YB.Z_GERNR = new SAPGetDocInfoZS.ZWEBS_GERNR[1];
                                    ser.Timeout = 300000;
                                    ser.CallZWMS_SK_WS_HEAD(P_YB);
                                    // DiscardPendingChanges also clears dc.Transaction, so the
                                    // next document's BeginTransaction is the only transaction
                                    // attached to the context.
                                    DiscardPendingChanges(dc);
                                    log.Error(ex.ToString());
                                }
                            }
                            //9生产发料单 对应检验批单据类型01
                            IEnumerable<SAPGetDocInfoZS.ZWMS_SK_HEAD> HeadEnumerable1 = listHead.Where(a => a.LEIXING == "01" || a.LEIXING == "03" || a.LEIXING == "17" || a.LEIXING == "20");
                            foreach (var Info in HeadEnumerable1)
                            {
                                try
                                {
                                    if (dc.Connection.State == System.Data.ConnectionState.Open)
                                    {
                                        dc.Connection.Close();
                                    }
                                    dc.Connection.Open();
                                    dc.Transaction = dc.Connection.BeginTransaction();
                                    // Items are matched by DANJU as in the other groups; a
                                    // document with no matching items commits an empty
                                    // transaction.
                                    IEnumerable<SAPGetDocInfoZS.ZWEBSERVICE_ITEM> EnumerableChild = (listItem.Where(a => a.DANJU == Info.DANJU));
                                    // Sequence is counted here, but the stored line number comes
                                    // from SequenceMO, which goes 10, 20, 30 and so on.
                                    int Sequence = 0;
                                    int SequenceMO = 10;
                                    foreach (SAPGetDocInfoZS.ZWEBSERVICE_ITEM Item in EnumerableChild)
                                    {
                                        if (Item.SERNP != "ZS01")
                                        {
                                            Sequence++;
                                            string ExtensionID = "";
                                            bool IsNew = false;
                                            string Colspan = "";
                                            if (Item.SOBKZ == "E")
                                            {
                                                Colspan = Item.VBELN_VA + "~~~" + Item.POSNR_VA + "~~~~~~~~~~";
                                            }
                                            else
                                            {
                                                Colspan = "~~~~~~~~~~~~~";
                                            }

                                            // Extensions follow the same Colspan rules here, so a
                                            // non-serial item of type "17" and one of type "05"
                                            // with the same sales-order line share a single
                                            // extension.
                                            var ExtensionSingle = dc.LANTAVIAExtension.SingleOrDefault(a => a.Colspan == Colspan && a.WorkPoint == Info.WERKS);
                                            if (ExtensionSingle == null)
                                            {
                                                ExtensionID = AppConfig.GetGuid();
                                                ExtensionSingle = new LANTAVIAExtension();
                                                ExtensionSingle.ID = ExtensionID;
                                                if (Item.SOBKZ == "E")
                                                {
                                                    ExtensionSingle.BatchCode = "";
                                                    ExtensionSingle.Version = "";
                                                    ExtensionSingle.Brand = Item.POSNR_VA;
                                                    ExtensionSingle.ProjectCode = Item.VBELN_VA;
                                                }
                                                else
                                                {
                                                    ExtensionSingle.BatchCode = "";
                                                    ExtensionSingle.Version = "";
                                                    ExtensionSingle.Brand = "";
                                                    ExtensionSingle.ProjectCode = "";
                                                }
                                                ExtensionSingle.cFree1 = "";
                                                ExtensionSingle.cFree2 = "";
                                                ExtensionSingle.cFree3 = "";
                                                ExtensionSingle.cFree4 = "";
                                                ExtensionSingle.cFree5 = "";
                                                ExtensionSingle.cFree6 = "";
                                                ExtensionSingle.cFree7 = "";
                                                ExtensionSingle.cFree8 = "";
                                                ExtensionSingle.cFree9 = "";
                                                ExtensionSingle.cFree10 = "";
                                                ExtensionSingle.Colspan = Colspan;
                                                ExtensionSingle.MTIME = DateTime.Now;
                                                ExtensionSingle.MUSER = "JOB";
                                                ExtensionSingle.MUSERName = "JOB";
                                                ExtensionSingle.WorkPoint = Info.WERKS;
                                                dc.LANTAVIAExtension.InsertOnSubmit(ExtensionSingle);
                                                dc.SubmitChanges();
                                            }
                                            else
                                            {
                                                ExtensionID = ExtensionSingle.ID;
                                            }

                                            // The line is matched on ApplyCode, ERP item,
                                            // extension and plant. A re-import updates every
                                            // mapped field below, while ID, ApplyID,
                                            // ApplyDetailID, IssueQuantity, Sequence and InvCode
                                            // stay as first stored.
                                            var argSingle = dc.ICSMOApply.SingleOrDefault(a => a.ApplyCode == Item.DANJU && a.SAPSequence == Item.POSNR && a.ExtensionID == ExtensionID && a.WorkPoint == Info.WERKS);
                                            if (argSingle == null)
                                            {
                                                IsNew = true;
                                                argSingle = new BrilaTro.Frame.Data.Entity.ICSMOApply();
                                                argSingle.ID = AppConfig.GetGuid();
                                                argSingle.IssueQuantity = 0;
                                                // ApplyID and ApplyDetailID are fresh GUIDs on each
                                                // new line and are left unchanged when the document
                                                // is re-imported.
                                                argSingle.ApplyID = AppConfig.GetGuid();
                                                argSingle.ApplyDetailID = AppConfig.GetGuid();
                                                argSingle.ApplyCode = Item.DANJU;
                                                argSingle.SAPSequence = Item.POSNR;
                                                // Sequence comes from SequenceMO; for example, three
                                                // non-serial items of a new document get "10", "20"
                                                // and "30".
                                                argSingle.Sequence = SequenceMO.ToString();
                                                argSingle.InvCode = Item.MATNR.TrimStart(new char[] { '0' });
                                                argSingle.MUSER = "JOB";
                                            }

                                            // Type "1" is written on every import for all four
                                            // header types of this group; the header's own code is
                                            // kept in EATTRIBUTE below.
                                            argSingle.Type = "1";
                                            argSingle.WorkPoint = Info.WERKS;
                                            argSingle.CreatePerson = Info.XINGMING;
                                            argSingle.CreateDateTime = Convert.ToDateTime(Info.DATE_C);
                                            argSingle.SourceCode = Item.EBELN;
                                            argSingle.SourceSequence = Item.EBELP;
                                            // Quantity is refreshed from LINGYSL, while
                                            // IssueQuantity keeps what has been issued locally.
                                            argSingle.Quantity = Item.LINGYSL;
                                            argSingle.Amount = 0;
                                            argSingle.WHCode = Item.LGORT.Trim();
                                            // Status returns to "2" on each re-import.
                                            argSingle.Status = "2";
                                            argSingle.MUSERName = "JOB";
                                            argSingle.MTIME = DateTime.Now;
                                            argSingle.ExtensionID = ExtensionID;
                                            argSingle.EATTRIBUTE = Info.LEIXING;
                                            // CustomerName and Pagination are set only for type
                                            // "17". For other types these fields keep whatever
                                            // values they already had.
                                            if (Info.LEIXING == "17")
                                            {
                                                argSingle.CustomerName = Info.TEST4;
                                                argSingle.Pagination = Info.TEST5;
                                            }
                                            // AUFNR and TAOSHU, stored as OrderNumber and Sets,
                                            // come from the header and are identical on every line
                                            // of the document.
                                            argSingle.OrderNumber = Info.AUFNR;
                                            argSingle.Sets = Info.TAOSHU;
                                            // MATNR_FAT gets the same leading-zero strip as the
                                            // item material.
                                            argSingle.OrderInvCode = Info.MATNR_FAT.TrimStart(new char[] { '0' });
                                            argSingle.OrderInvDescribe = Info.MAKTX_FAT;
                                            // CHURU and BEIZHU go to BillType and Remarks; these,
                                            // like the dispatcher and receiver fields below, are
                                            // overwritten on each re-import.
                                            argSingle.BillType = Info.CHURU;
                                            argSingle.Remarks = Info.BEIZHU;
                                            argSingle.Desks = Info.P_GW;
                                            argSingle.DispatchNumber = Info.P_DD;
                                            argSingle.DispatcherName = Info.P_DDNAME;
                                            argSingle.ReceiverNumber = Info.P_SL;
                                            argSingle.ReceiverName = Info.P_SLNAME;
                                            argSingle.Urgency = Info.P_JJ;
                                            // ZXQRQ is stored as given, while ZXQSJ on the next
                                            // line is turned into a time string.
                                            argSingle.NeedDate = Info.ZXQRQ;
                                            // Only the time of day of ZXQSJ is kept, as HH:mm:ss.
                                            // For example, 14:05:09 becomes "14:05:09".
                                            argSingle.NeedTime = Info.ZXQSJ.ToString("HH:mm:ss");
                                            // ZBEIZ and KTSCH go to RemarksTerm and TextNumber.
                                            argSingle.RemarksTerm = Info.ZBEIZ;
                                            argSingle.TextNumber = Info.KTSCH;
                                            argSingle.InvDescribe = Item.MAKTX;
                                            argSingle.Unit = Item.MEINS;
                                            argSingle.StockIndicator = Item.SOBKZ;
                                            // In this branch IsSerialNumber never holds "ZS01",
                                            // because the branch runs only when SERNP differs from
                                            // it; in the serial branch it always holds "ZS01".
                                            argSingle.IsSerialNumber = Item.SERNP;
                                            if (IsNew)
                                            {
                                                dc.ICSMOApply.InsertOnSubmit(argSingle);
                                            }
                                            dc.SubmitChanges();
                                            // The counter advances after the submit, so
                                            // consecutive new lines differ by 10.
                                            SequenceMO += 10;
                                        }
                                        else
                                        {
                                            // Each serial found for the document's DANJU gives one
                                            // ICSMOApply line with quantity 1.
                                            IEnumerable<SAPGetDocInfoZS.ZWEBS_GERNR> EnumerableChildGERNR = (listGERNR.Where(a => a.DANJU == Item.DANJU));
                                            foreach (SAPGetDocInfoZS.ZWEBS_GERNR GERNRITEM in EnumerableChildGERNR)
                                            {
                                                Sequence++;
                                                string ExtensionID = "";
                                                bool IsNew = false;
                                                string Colspan = "";
                                                if (Item.SOBKZ == "E")
                                                {
                                                    Colspan = Item.VBELN_VA + "~" + GERNRITEM.GERNR + "~~" + Item.POSNR_VA + "~~~~~~~~~~";
                                                }
                                                else
                                                {
                                                    Colspan = "~" + GERNRITEM.GERNR + "~~~~~~~~~~~~";
                                                }

                                                var ExtensionSingle = dc.LANTAVIAExtension.SingleOrDefault(a => a.Colspan == Colspan && a.WorkPoint == Info.WERKS);
                                                if (ExtensionSingle == null)
                                                {
                                                    ExtensionID = AppConfig.GetGuid();
                                                    ExtensionSingle = new LANTAVIAExtension();
                                                    ExtensionSingle.ID = ExtensionID;
                                                    if (Item.SOBKZ == "E")
                                                    {
                                                        ExtensionSingle.BatchCode = GERNRITEM.GERNR;
                                                        ExtensionSingle.Version = "";
                                                        ExtensionSingle.Brand = Item.POSNR_VA;
                                                        ExtensionSingle.ProjectCode = Item.VBELN_VA;
                                                    }
                                                    else
                                                    {
                                                        ExtensionSingle.BatchCode = GERNRITEM.GERNR;
                                                        ExtensionSingle.Version = "";
                                                        ExtensionSingle.Brand = "";
                                                        ExtensionSingle.ProjectCode = "";
                                                    }
                                                    ExtensionSingle.cFree1 = "";
                                                    ExtensionSingle.cFree2 = "";
                                                    ExtensionSingle.cFree3 = "";
                                                    ExtensionSingle.cFree4 = "";
                                                    ExtensionSingle.cFree5 = "";
                                                    ExtensionSingle.cFree6 = "";
                                                    ExtensionSingle.cFree7 = "";
                                                    ExtensionSingle.cFree8 = "";
                                                    ExtensionSingle.cFree9 = "";
                                                    ExtensionSingle.cFree10 = "";
                                                    ExtensionSingle.Colspan = Colspan;
                                                    ExtensionSingle.MTIME = DateTime.Now;
                                                    ExtensionSingle.MUSER = "JOB";
                                                    ExtensionSingle.MUSERName = "JOB";
                                                    ExtensionSingle.WorkPoint = Info.WERKS;
                                                    dc.LANTAVIAExtension.InsertOnSubmit(ExtensionSingle);
                                                    dc.SubmitChanges();
                                                }
                                                else
                                                {
                                                    ExtensionID = ExtensionSingle.ID;
                                                }

                                                // Serial lines share ApplyCode and POSNR with each
                                                // other, so the serial's extension is what tells
                                                // them apart.
                                                var argSingle = dc.ICSMOApply.SingleOrDefault(a => a.ApplyCode == Item.DANJU && a.SAPSequence == Item.POSNR && a.ExtensionID == ExtensionID
                                                    && a.WorkPoint == Info.WERKS);
                                                if (argSingle == null)
                                                {
                                                    IsNew = true;
                                                    argSingle = new BrilaTro.Frame.Data.Entity.ICSMOApply();
                                                    argSingle.ID = AppConfig.GetGuid();
                                                    argSingle.IssueQuantity = 0;
                                                    // Each new serial line gets its own ApplyID and
                                                    // ApplyDetailID, just like a non-serial line.
                                                    argSingle.ApplyID = AppConfig.GetGuid();
                                                    argSingle.ApplyDetailID = AppConfig.GetGuid();
                                                    argSingle.ApplyCode = Item.DANJU;
                                                    argSingle.SAPSequence = Item.POSNR;
                                                    // Numbering continues across the document: a line at
                                                    // 10 followed by two serials gives "20" and "30".
                                                    argSingle.Sequence = SequenceMO.ToString();
                                                    argSingle.InvCode = Item.MATNR.TrimStart(new char[] { '0' });
                                                    argSingle.MUSER = "JOB";
                                                }

                                                argSingle.Type = "1";
                                                argSingle.WorkPoint = Info.WERKS;
                                                argSingle.CreatePerson = Info.XINGMING;
                                                argSingle.CreateDateTime = Convert.ToDateTime(Info.DATE_C);
                                                argSingle.SourceCode = Item.EBELN;
                                                argSingle.SourceSequence = Item.EBELP;
                                                argSingle.Quantity = 1;
                                                argSingle.Amount = 0;
                                                argSingle.WHCode = Item.LGORT.Trim();
                                                argSingle.Status = "2";
                                                argSingle.MUSERName = "JOB";
                                                argSingle.MTIME = DateTime.Now;
                                                argSingle.ExtensionID = ExtensionID;
                                                argSingle.EATTRIBUTE = Info.LEIXING;
                                                // The type "17" fields follow the same rule for
                                                // serial lines: they are written only for that type
                                                // and left as they are otherwise.
                                                if (Info.LEIXING == "17")
                                                {
                                                    argSingle.CustomerName = Info.TEST4;
                                                    argSingle.Pagination = Info.TEST5;
                                                }
                                                argSingle.OrderNumber = Info.AUFNR;
                                                argSingle.Sets = Info.TAOSHU;
                                                argSingle.OrderInvCode = Info.MATNR_FAT.TrimStart(new char[] { '0' });
                                                argSingle.OrderInvDescribe = Info.MAKTX_FAT;
                                                argSingle.BillType = Info.CHURU;
                                                argSingle.Remarks = Info.BEIZHU;
                                                argSingle.Desks = Info.P_GW;
                                                argSingle.DispatchNumber = Info.P_DD;
                                                argSingle.DispatcherName = Info.P_DDNAME;
                                                argSingle.ReceiverNumber = Info.P_SL;
                                                argSingle.ReceiverName = Info.P_SLNAME;
                                                argSingle.Urgency = Info.P_JJ;
                                                argSingle.NeedDate = Info.ZXQRQ;
                                                argSingle.NeedTime = Info.ZXQSJ.ToString("HH:mm:ss");
                                                argSingle.RemarksTerm = Info.ZBEIZ;
                                                argSingle.TextNumber = Info.KTSCH;
                                                argSingle.InvDescribe = Item.MAKTX;
                                                argSingle.Unit = Item.MEINS;
                                                argSingle.StockIndicator = Item.SOBKZ;
                                                argSingle.IsSerialNumber = Item.SERNP;
                                                if (IsNew)
                                                {
                                                    dc.ICSMOApply.InsertOnSubmit(argSingle);
                                                }
                                                dc.SubmitChanges();
                                                SequenceMO += 10;
                                            }
                                        }
                                    }
                                    // All serial and non-serial lines of the document are
                                    // committed in one step.
                                    dc.Transaction.Commit();
                                    dc.Connection.Close();
                                }
                                catch (Exception ex)
                                {

                                    dc.Transaction.Rollback();
                                    dc.Connection.Close();
                                    var Str = Info.DANJU;
                                    ser = new SAPGetDocInfoZS.ZWMS_SK_WS_HEAD();
                                    P_YB = new SAPGetDocInfoZS.ZWMS_SK_WS_HEAD1();
                                    P_YB.DANJU = Str;
                                    P_YB.CHG_DATE = "";
                                    P_YB.SET_NOTMODIFY = "";
                                    P_YB.CLEAR_NOTMODIFY = "X";
                                    P_YB.WERKS = dr["WorkPointCode"].ToString();
                                    P_YB.Z_HEAD = new SAPGetDocInfoZS.ZWMS_SK_HEAD[1];
                                    P_YB.Z_ITEM = new SAPGetDocInfoZS.ZWEBSERVICE_ITEM[1];
                                    P_YB.Z_GERNR = new SAPGetDocInfoZS.ZWEBS_GERNR[1];
                                    ser.Timeout = 300000;
                                    ser.CallZWMS_SK_WS_HEAD(P_YB);
                                    DiscardPendingChanges(dc);
                                    // Only the message is logged here, without the stack trace
                                    // that the other groups' ToString output includes.
                                    log.Error(ex.Message);
                                }
                            }

                            //4生产返库单 对应检验批单据类型02,04,06,18
                            IEnumerable<SAPGetDocInfoZS.ZWMS_SK_HEAD> shengchanfankuenum = listHead.Where(a => a.LEIXING == "02" || a.LEIXING == "04" || a.LEIXING == "06" || a.LEIXING == "18" || a.LEIXING == "19");
                            foreach (var Info in shengchanfankuenum)
                            {
                                try
                                {
                                    if (dc.Connection.State == System.Data.ConnectionState.Open)
                                    {
                                        dc.Connection.Close();
                                    }
                                    dc.Connection.Open();
                                    dc.Transaction = dc.Connection.BeginTransaction();

                                    // IsNewMO tracks whether the document header is inserted or
                                    // updated; IsNew below does the same for each detail.
                                    bool IsNewMO = false;
                                    // Only details are numbered; the header has no sequence of its
                                    // own.
                                    int SequenceMO = 10;

                                    // There is one header per document number and plant. It is
                                    // written before the details, so a failure on a detail line
                                    // rolls the header back too.
                                    ICSMOApplyNeg argSingleMO = dc.ICSMOApplyNeg.SingleOrDefault(a => a.ApplyNegCode == Info.DANJU && a.WorkPoint == Info.WERKS);
                                    // The header is found by ApplyNegCode and plant only, so
                                    // re-importing a document updates the same header row.
                                    if (argSingleMO == null)
                                    {
                                        IsNewMO = true;
                                        argSingleMO = new ICSMOApplyNeg();
                                        argSingleMO.ID = AppConfig.GetGuid();
                                        argSingleMO.ApplyNegCode = Info.DANJU;
                                        // MUSER is set only when the header is created.
                                        argSingleMO.MUSER = "JOB";
                                    }
                                    // The header is re-set to Status "1" and Type "2" on every
                                    // import, including re-imports.
                                    argSingleMO.Status = "1";
                                    argSingleMO.Type = "2";
                                    // Memo, CreatePerson and CreateDateTime are refreshed from the
                                    // header on every import.
                                    argSingleMO.Memo = Info.BEIZHU;
                                    argSingleMO.CreatePerson = Info.XINGMING;
                                    // A DATE_C that cannot be converted fails here, before any
                                    // detail is written, and the document is rolled back and
                                    // flagged.
                                    argSingleMO.CreateDateTime = Convert.ToDateTime(Info.DATE_C);
                                    argSingleMO.MUSERName = "JOB";
                                    argSingleMO.MTIME = DateTime.Now;
                                    argSingleMO.WorkPoint = Info.WERKS;
                                    // EATTRIBUTE1 records which of the five types the document is.
                                    argSingleMO.EATTRIBUTE1 = Info.LEIXING;
                                    if (IsNewMO)
                                    {
                                        dc.ICSMOApplyNeg.InsertOnSubmit(argSingleMO);
                                    }
                                    // The header is saved even when the document turns out to have
                                    // no items, so such a document commits as a header without
                                    // details.
                                    dc.SubmitChanges();
                                    IEnumerable<SAPGetDocInfoZS.ZWEBSERVICE_ITEM> EnumerableChild = (listItem.Where(a => a.DANJU == Info.DANJU));
                                    foreach (SAPGetDocInfoZS.ZWEBSERVICE_ITEM Item in EnumerableChild)
                                    {
                                        if (Item.SERNP != "ZS01")
                                        {
                                            string ExtensionID = "";
                                            bool IsNew = false;
                                            string Colspan = "";
                                            if (Item.SOBKZ == "E")
                                            {
                                                Colspan = Item.VBELN_VA + "~~~" + Item.POSNR_VA + "~~~~~~~~~~";
                                            }
                                            else
                                            {
                                                Colspan = "~~~~~~~~~~~~~";
                                            }

                                            var ExtensionSingle = dc.LANTAVIAExtension.SingleOrDefault(a => a.Colspan == Colspan && a.WorkPoint == Info.WERKS);
                                            if (ExtensionSingle == null)
                                            {
                                                ExtensionID = AppConfig.GetGuid();
                                                ExtensionSingle = new LANTAVIAExtension();
                                                ExtensionSingle.ID = ExtensionID;
                                                if (Item.SOBKZ == "E")
                                                {
                                                    ExtensionSingle.BatchCode = "";
                                                    ExtensionSingle.Version = "";
                                                    ExtensionSingle.Brand = Item.POSNR_VA;
                                                    ExtensionSingle.ProjectCode = Item.VBELN_VA;
                                                }
                                                else
                                                {
                                                    ExtensionSingle.BatchCode = "";
                                                    ExtensionSingle.Version = "";
                                                    ExtensionSingle.Brand = "";
                                                    ExtensionSingle.ProjectCode = "";
                                                }
                                                ExtensionSingle.cFree1 = "";
                                                ExtensionSingle.cFree2 = "";
                                                ExtensionSingle.cFree3 = "";
                                                ExtensionSingle.cFree4 = "";
                                                ExtensionSingle.cFree5 = "";
                                                ExtensionSingle.cFree6 = "";
                                                ExtensionSingle.cFree7 = "";
                                                ExtensionSingle.cFree8 = "";
                                                ExtensionSingle.cFree9 = "";
                                                ExtensionSingle.cFree10 = "";
                                                ExtensionSingle.Colspan = Colspan;
                                                ExtensionSingle.MTIME = DateTime.Now;
                                                ExtensionSingle.MUSER = "JOB";
                                                ExtensionSingle.MUSERName = "JOB";
                                                ExtensionSingle.WorkPoint = Info.WERKS;
                                                dc.LANTAVIAExtension.InsertOnSubmit(ExtensionSingle);
                                                dc.SubmitChanges();
                                            }
                                            else
                                            {
                                                ExtensionID = ExtensionSingle.ID;
                                            }


                                            // Details are keyed by ApplyNegCode, ERP item,
                                            // extension and plant and updated in place on
                                            // re-import; IssueNegQuantity is set only on insert.
                                            var argSingle = dc.ICSMOApplyNegDetail.SingleOrDefault(a => a.ApplyNegCode == Item.DANJU && a.SAPSequence == Item.POSNR && a.ExtensionID == ExtensionID && a.WorkPoint == Info.WERKS);
                                            if (argSingle == null)
                                            {
                                                IsNew = true;
                                                argSingle = new ICSMOApplyNegDetail();
                                                argSingle.ID = AppConfig.GetGuid();
                                                argSingle.IssueNegQuantity = 0;
                                                argSingle.ApplyNegCode = Item.DANJU;
                                                // The number is copied before SequenceMO advances;
                                                // for example, the first new detail gets "10".
                                                argSingle.Sequence = SequenceMO.ToString();
                                                argSingle.SAPSequence = Item.POSNR;
                                                argSingle.InvCode = Item.MATNR.TrimStart(new char[] { '0' });
                                                argSingle.SourceDetailID = "";
                                                argSingle.MUSER = "JOB";
                                            }
                                            // Quantity is refreshed from LINGYSL on each import.
                                            argSingle.Quantity = Item.LINGYSL;
                                            // SourceDetailID holds the untrimmed LGORT, while
                                            // WHCode holds the trimmed value.
                                            argSingle.SourceDetailID = Item.LGORT;
                                            argSingle.WHCode = Item.LGORT.Trim();
                                            argSingle.Amount = 0;
                                            argSingle.ExtensionID = ExtensionID;
                                            argSingle.MUSERName = "JOB";
                                            argSingle.MTIME = DateTime.Now;
                                            argSingle.WorkPoint = Info.WERKS;
                                            // The counter is advanced before the submit, but the
                                            // number has already been copied into Sequence for new
                                            // lines.
                                            SequenceMO += 10;
                                            if (IsNew)
                                            {
                                                dc.ICSMOApplyNegDetail.InsertOnSubmit(argSingle);
                                            }
                                            // The detail is saved only after the counter has
                                            // advanced; if this submit fails, the whole document
                                            // is rolled back, so the advanced counter has no
                                            // further effect.
                                            dc.SubmitChanges();
                                        }
                                        else
                                        {
                                            // Serial details: one per serial row of this DANJU,
                                            // each with quantity 1.
                                            IEnumerable<SAPGetDocInfoZS.ZWEBS_GERNR> EnumerableChildGERNR = (listGERNR.Where(a => a.DANJU == Item.DANJU));
                                            foreach (SAPGetDocInfoZS.ZWEBS_GERNR GERNRITEM in EnumerableChildGERNR)
                                            {
                                                string ExtensionID = "";
                                                bool IsNew = false;
                                                string Colspan = "";
                                                if (Item.SOBKZ == "E")
                                                {
                                                    Colspan = Item.VBELN_VA + "~" + GERNRITEM.GERNR + "~~" + Item.POSNR_VA + "~~~~~~~~~~";
                                                }
                                                else
                                                {
                                                    Colspan = "~" + GERNRITEM.GERNR + "~~~~~~~~~~~~";
                                                }

                                                var ExtensionSingle = dc.LANTAVIAExtension.SingleOrDefault(a => a.Colspan == Colspan && a.WorkPoint == Info.WERKS);
                                                if (ExtensionSingle == null)
                                                {
                                                    ExtensionID = AppConfig.GetGuid();
                                                    ExtensionSingle = new LANTAVIAExtension();
                                                    ExtensionSingle.ID = ExtensionID;
                                                    if (Item.SOBKZ == "E")
                                                    {
                                                        ExtensionSingle.BatchCode = GERNRITEM.GERNR;
                                                        ExtensionSingle.Version = "";
                                                        ExtensionSingle.Brand = Item.POSNR_VA;
                                                        ExtensionSingle.ProjectCode = Item.VBELN_VA;
                                                    }
                                                    else
                                                    {
                                                        ExtensionSingle.BatchCode = GERNRITEM.GERNR;
                                                        ExtensionSingle.Version = "";
                                                        ExtensionSingle.Brand = "";
                                                        ExtensionSingle.ProjectCode = "";
                                                    }
                                                    ExtensionSingle.cFree1 = "";
                                                    ExtensionSingle.cFree2 = "";
                                                    ExtensionSingle.cFree3 = "";
                                                    ExtensionSingle.cFree4 = "";
                                                    ExtensionSingle.cFree5 = "";
                                                    ExtensionSingle.cFree6 = "";
                                                    ExtensionSingle.cFree7 = "";
                                                    ExtensionSingle.cFree8 = "";
                                                    ExtensionSingle.cFree9 = "";
                                                    ExtensionSingle.cFree10 = "";
                                                    ExtensionSingle.Colspan = Colspan;
                                                    ExtensionSingle.MTIME = DateTime.Now;
                                                    ExtensionSingle.MUSER = "JOB";
                                                    ExtensionSingle.MUSERName = "JOB";
                                                    ExtensionSingle.WorkPoint = Info.WERKS;
                                                    dc.LANTAVIAExtension.InsertOnSubmit(ExtensionSingle);
                                                    dc.SubmitChanges();
                                                }
                                                else
                                                {
                                                    ExtensionID = ExtensionSingle.ID;
                                                }


                                                var argSingle = dc.ICSMOApplyNegDetail.SingleOrDefault(a => a.ApplyNegCode == Item.DANJU && a.SAPSequence == Item.POSNR && a.ExtensionID == ExtensionID && a.WorkPoint == Info.WERKS);
                                                if (argSingle == null)
                                                {
                                                    IsNew = true;
                                                    argSingle = new ICSMOApplyNegDetail();
                                                    argSingle.ID = AppConfig.GetGuid();
                                                    argSingle.IssueNegQuantity = 0;
                                                    argSingle.ApplyNegCode = Item.DANJU;
                                                    // For example, after one detail at 10, two serial
                                                    // details of a new document get "20" and "30".
                                                    argSingle.Sequence = SequenceMO.ToString();
                                                    argSingle.SAPSequence = Item.POSNR;
                                                    argSingle.InvCode = Item.MATNR.TrimStart(new char[] { '0' });
                                                    argSingle.SourceDetailID = "";
                                                    argSingle.MUSER = "JOB";
                                                }
                                                argSingle.Quantity = 1;
                                                argSingle.SourceDetailID = Item.LGORT;
                                                argSingle.WHCode = Item.LGORT.Trim();
                                                argSingle.Amount = 0;
                                                argSingle.ExtensionID = ExtensionID;
                                                argSingle.MUSERName = "JOB";
                                                argSingle.MTIME = DateTime.Now;
                                                argSingle.WorkPoint = Info.WERKS;
                                                SequenceMO += 10;
                                                if (IsNew)
                                                {
                                                    dc.ICSMOApplyNegDetail.InsertOnSubmit(argSingle);
                                                }
                                                dc.SubmitChanges();
                                            }
                                        }
                                    }
                                    // The header and every detail commit in one step.
                                    dc.Transaction.Commit();
                                    dc.Connection.Close();
                                }
                                catch (Exception ex)
                                {

                                    dc.Transaction.Rollback();
                                    dc.Connection.Close();
                                    var Str = Info.DANJU;
                                    ser = new SAPGetDocInfoZS.ZWMS_SK_WS_HEAD();
                                    P_YB = new SAPGetDocInfoZS.ZWMS_SK_WS_HEAD1();
                                    P_YB.DANJU = Str;
                                    P_YB.CHG_DATE = "";
                                    P_YB.SET_NOTMODIFY = "";
                                    P_YB.CLEAR_NOTMODIFY = "X";
                                    P_YB.WERKS = dr["WorkPointCode"].ToString();
                                    P_YB.Z_HEAD = new SAPGetDocInfoZS.ZWMS_SK_HEAD[1];
                                    P_YB.Z_ITEM = new SAPGetDocInfoZS.ZWEBSERVICE_ITEM[1];
                                    P_YB.Z_GERNR = new SAPGetDocInfoZS.ZWEBS_GERNR[1];
                                    ser.Timeout = 300000;
                                    ser.CallZWMS_SK_WS_HEAD(P_YB);
                                    DiscardPendingChanges(dc);
                                    log.Error(ex.ToString());
                                }
                            }

                            //5生产入库单 对应检验批单据类型15
                            IEnumerable<SAPGetDocInfoZS.ZWMS_SK_HEAD> shengchanrukuenum = listHead.Where(a => a.LEIXING == "15");
                            foreach (var Info in shengchanrukuenum)
                            {
                                try
                                {
                                    if (dc.Connection.State == System.Data.ConnectionState.Open)
                                    {
                                        dc.Connection.Close();
                                    }
                                    dc.Connection.Open();
                                    dc.Transaction = dc.Connection.BeginTransaction();
                                    IEnumerable<SAPGetDocInfoZS.ZWEBSERVICE_ITEM> EnumerableChild = (listItem.Where(a => a.DANJU == Info.DANJU));
                                    // Local numbering restarts at 10 per document and is shared by
                                    // both branches.
                                    int Sequence = 10;
                                    foreach (SAPGetDocInfoZS.ZWEBSERVICE_ITEM Item in EnumerableChild)
                                    {
                                        if (Item.SERNP != "ZS01")
                                        {
                                            string ExtensionID = "";
                                            bool IsNew = false;
                                            string Colspan = "";
                                            if (Item.SOBKZ == "E")
                                            {
                                                Colspan = Item.VBELN_VA + "~~~" + Item.POSNR_VA + "~~~~~~~~~~";
                                            }
                                            else
                                            {
                                                Colspan = "~~~~~~~~~~~~~";
                                            }

                                            var ExtensionSingle = dc.LANTAVIAExtension.SingleOrDefault(a => a.Colspan == Colspan && a.WorkPoint == Info.WERKS);
                                            if (ExtensionSingle == null)
                                            {
                                                ExtensionID = AppConfig.GetGuid();
                                                ExtensionSingle = new LANTAVIAExtension();
                                                ExtensionSingle.ID = ExtensionID;
                                                if (Item.SOBKZ == "E")
                                                {
                                                    ExtensionSingle.BatchCode = "";
                                                    ExtensionSingle.Version = "";
                                                    ExtensionSingle.Brand = Item.POSNR_VA;
                                                    ExtensionSingle.ProjectCode = Item.VBELN_VA;
                                                }
                                                else
                                                {
                                                    ExtensionSingle.BatchCode = "";
                                                    ExtensionSingle.Version = "";
                                                    ExtensionSingle.Brand = "";
                                                    ExtensionSingle.ProjectCode = "";
                                                }
                                                ExtensionSingle.cFree1 = "";
                                                ExtensionSingle.cFree2 = "";
                                                ExtensionSingle.cFree3 = "";
                                                ExtensionSingle.cFree4 = "";
                                                ExtensionSingle.cFree5 = "";
                                                ExtensionSingle.cFree6 = "";
                                                ExtensionSingle.cFree7 = "";
                                                ExtensionSingle.cFree8 = "";
                                                ExtensionSingle.cFree9 = "";
                                                ExtensionSingle.cFree10 = "";
                                                ExtensionSingle.Colspan = Colspan;
                                                ExtensionSingle.MTIME = DateTime.Now;
                                                ExtensionSingle.MUSER = "JOB";
                                                ExtensionSingle.MUSERName = "JOB";
                                                ExtensionSingle.WorkPoint = Info.WERKS;
                                                dc.LANTAVIAExtension.InsertOnSubmit(ExtensionSingle);
                                                dc.SubmitChanges();
                                            }
                                            else
                                            {
                                                ExtensionID = ExtensionSingle.ID;
                                            }

                                            // Lookup key: RCVCode, ERP item, extension and plant.
                                            // An existing line keeps its ID, RCVQuantity, Sequence
                                            // and InvCode.
                                            var argSingle = dc.LANTAVIAManufactureReceive.SingleOrDefault(a => a.RCVCode == Item.DANJU && a.SAPSequence == Item.POSNR && a.ExtensionID == ExtensionID
                                                && a.WorkPoint == Info.WERKS);
                                            if (argSingle == null)
                                            {
                                                IsNew = true;
                                                argSingle = new BrilaTro.Frame.Data.Entity.LANTAVIAManufactureReceive();
                                                argSingle.ID = AppConfig.GetGuid();
                                                argSingle.RCVQuantity = 0;
                                                argSingle.RCVCode = Item.DANJU;
                                                argSingle.Sequence = Sequence.ToString();
                                                argSingle.SAPSequence = Item.POSNR;
                                                argSingle.InvCode = Item.MATNR.TrimStart(new char[] { '0' });
                                                argSingle.MUSER = "JOB";
                                            }

                                            // Type "1" is written on every import.
                                            argSingle.Type = "1";
                                            argSingle.WorkPoint = Info.WERKS;
                                            argSingle.CreatePerson = Info.XINGMING;
                                            argSingle.CreateDateTime = Convert.ToDateTime(Info.DATE_C);
                                            argSingle.SourceCode = Item.EBELN;
                                            argSingle.SourceSequence = Item.EBELP;
                                            // Quantity follows LINGYSL, while RCVQuantity keeps
                                            // locally received amounts.
                                            argSingle.Quantity = Item.LINGYSL;
                                            argSingle.Amount = 0;
                                            argSingle.WHCode = Item.LGORT.Trim();
                                            // TEST1 "N" gives Status "1", and any other value,
                                            // including empty, gives Status "3". The status is
                                            // re-evaluated on every re-import.
                                            if (Info.TEST1 == "N")
                                            {
                                                // For example, TEST1 "N" stores Status "1", while
                                                // "Y" or an empty TEST1 stores "3".
                                                argSingle.Status = "1";
                                            }
                                            else
                                            {
                                                argSingle.Status = "3";
                                            }
                                            argSingle.MUSERName = "JOB";
                                            argSingle.MTIME = DateTime.Now;
                                            argSingle.ExtensionID = ExtensionID;
                                            // EATTRIBUTE keeps LEIXING, which is "15" here.
                                            argSingle.EATTRIBUTE = Info.LEIXING;
                                            argSingle.InvDescribe = Item.MAKTX;
                                            argSingle.OrderNumber = Info.AUFNR;
                                            // MATNR_FAT loses its leading zeros like the item
                                            // material; a null MATNR_FAT throws and fails the
                                            // document.
                                            argSingle.OrderInvCode = Info.MATNR_FAT.TrimStart(new char[] { '0' });
                                            argSingle.OrderInvDescribe = Info.MAKTX_FAT;
                                            argSingle.BillType = Info.CHURU;
                                            argSingle.Remarks = Info.BEIZHU;
                                            argSingle.Unit = Item.MEINS;
                                            argSingle.StockIndicator = Item.SOBKZ;
                                            argSingle.RemarksTerm = Info.ZBEIZ;
                                            // SERNP is stored as is; in this branch it never
                                            // equals "ZS01".
                                            argSingle.IsSerialNumber = Item.SERNP;
                                            argSingle.Desks = Info.P_GW;
                                            // Only Desks and DispatcherName are taken from the
                                            // dispatch fields; the receiver and urgency fields of
                                            // the ICSMOApply group are not copied into this table.
                                            argSingle.DispatcherName = Info.P_DDNAME;
                                            if (IsNew)
                                            {
                                                dc.LANTAVIAManufactureReceive.InsertOnSubmit(argSingle);
                                            }
                                            dc.SubmitChanges();
                                            Sequence = Sequence + 10;
                                        }
                                        else
                                        {
                                            // Serial lines are filtered by DANJU, and each is
                                            // stored with quantity 1 and the same TEST1-based
                                            // status.
                                            IEnumerable<SAPGetDocInfoZS.ZWEBS_GERNR> EnumerableChildGERNR = (listGERNR.Where(a => a.DANJU == Item.DANJU));
                                            foreach (SAPGetDocInfoZS.ZWEBS_GERNR GERNRITEM in EnumerableChildGERNR)
                                            {
                                                string ExtensionID = "";
                                                bool IsNew = false;
                                                string Colspan = "";
                                                if (Item.SOBKZ == "E")
                                                {
                                                    Colspan = Item.VBELN_VA + "~" + GERNRITEM.GERNR + "~~" + Item.POSNR_VA + "~~~~~~~~~~";
                                                }
                                                else
                                                {
                                                    Colspan = "~" + GERNRITEM.GERNR + "~~~~~~~~~~~~";
                                                }

                                                var ExtensionSingle = dc.LANTAVIAExtension.SingleOrDefault(a => a.Colspan == Colspan && a.WorkPoint == Info.WERKS);
                                                if (ExtensionSingle == null)
                                                {
                                                    ExtensionID = AppConfig.GetGuid();
                                                    ExtensionSingle = new LANTAVIAExtension();
                                                    ExtensionSingle.ID = ExtensionID;
                                                    if (Item.SOBKZ == "E")
                                                    {
                                                        ExtensionSingle.BatchCode = GERNRITEM.GERNR;
                                                        ExtensionSingle.Version = "";
                                                        ExtensionSingle.Brand = Item.POSNR_VA;
                                                        ExtensionSingle.ProjectCode = Item.VBELN_VA;
                                                    }
                                                    else
                                                    {
                                                        ExtensionSingle.BatchCode = GERNRITEM.GERNR;
                                                        ExtensionSingle.Version = "";
                                                        ExtensionSingle.Brand = "";
                                                        ExtensionSingle.ProjectCode = "";
                                                    }
                                                    ExtensionSingle.cFree1 = "";
                                                    ExtensionSingle.cFree2 = "";
                                                    ExtensionSingle.cFree3 = "";
                                                    ExtensionSingle.cFree4 = "";
                                                    ExtensionSingle.cFree5 = "";
                                                    ExtensionSingle.cFree6 = "";
                                                    ExtensionSingle.cFree7 = "";
                                                    ExtensionSingle.cFree8 = "";
                                                    ExtensionSingle.cFree9 = "";
                                                    ExtensionSingle.cFree10 = "";
                                                    ExtensionSingle.Colspan = Colspan;
                                                    ExtensionSingle.MTIME = DateTime.Now;
                                                    ExtensionSingle.MUSER = "JOB";
                                                    ExtensionSingle.MUSERName = "JOB";
                                                    ExtensionSingle.WorkPoint = Info.WERKS;
                                                    dc.LANTAVIAExtension.InsertOnSubmit(ExtensionSingle);
                                                    dc.SubmitChanges();
                                                }
                                                else
                                                {
                                                    ExtensionID = ExtensionSingle.ID;
                                                }

                                                var argSingle = dc.LANTAVIAManufactureReceive.SingleOrDefault(a => a.RCVCode == Item.DANJU && a.SAPSequence == Item.POSNR && a.ExtensionID == ExtensionID
                                                                    && a.WorkPoint == Info.WERKS);
                                                if (argSingle == null)
                                                {
                                                    IsNew = true;
                                                    argSingle = new BrilaTro.Frame.Data.Entity.LANTAVIAManufactureReceive();
                                                    argSingle.ID = AppConfig.GetGuid();
                                                    argSingle.RCVQuantity = 0;
                                                    argSingle.RCVCode = Item.DANJU;
                                                    // This is the same counter as in the non-serial
                                                    // branch, so numbers continue across both kinds of
                                                    // item.
                                                    argSingle.Sequence = Sequence.ToString();
                                                    argSingle.SAPSequence = Item.POSNR;
                                                    argSingle.InvCode = Item.MATNR.TrimStart(new char[] { '0' });
                                                    argSingle.MUSER = "JOB";
                                                }

                                                argSingle.Type = "1";
                                                argSingle.WorkPoint = Info.WERKS;
                                                argSingle.CreatePerson = Info.XINGMING;
                                                argSingle.CreateDateTime = Convert.ToDateTime(Info.DATE_C);
                                                argSingle.SourceCode = Item.EBELN;
                                                argSingle.SourceSequence = Item.EBELP;
                                                argSingle.Quantity = 1;
                                                argSingle.Amount = 0;
                                                argSingle.WHCode = Item.LGORT.Trim();
                                                // Each serial line gets the status that its header's
                                                // TEST1 selects, like the non-serial lines.
                                                if (Info.TEST1 == "N")
                                                {
                                                    argSingle.Status = "1";
                                                }
                                                else
                                                {
                                                    argSingle.Status = "3";
                                                }
                                                argSingle.MUSERName = "JOB";
                                                argSingle.MTIME = DateTime.Now;
                                                argSingle.ExtensionID = ExtensionID;
                                                argSingle.EATTRIBUTE = Info.LEIXING;
                                                argSingle.InvDescribe = Item.MAKTX;
                                                argSingle.OrderNumber = Info.AUFNR;
                                                argSingle.OrderInvCode = Info.MATNR_FAT.TrimStart(new char[] { '0' });
                                                argSingle.OrderInvDescribe = Info.MAKTX_FAT;
                                                argSingle.BillType = Info.CHURU;
                                                argSingle.Remarks = Info.BEIZHU;
                                                argSingle.Unit = Item.MEINS;
                                                argSingle.StockIndicator = Item.SOBKZ;
                                                argSingle.RemarksTerm = Info.ZBEIZ;
                                                argSingle.IsSerialNumber = Item.SERNP;
                                                argSingle.Desks = Info.P_GW;
                                                argSingle.DispatcherName = Info.P_DDNAME;
                                                if (IsNew)
                                                {
                                                    dc.LANTAVIAManufactureReceive.InsertOnSubmit(argSingle);
                                                }
                                                dc.SubmitChanges();
                                                Sequence = Sequence + 10;
                                            }
                                        }
                                    }
                                    // Commits one receipt document with all its lines.
                                    dc.Transaction.Commit();
                                    dc.Connection.Close();
                                }
                                catch (Exception ex)
                                {

                                    dc.Transaction.Rollback();
                                    dc.Connection.Close();
                                    var Str = Info.DANJU;
                                    ser = new SAPGetDocInfoZS.ZWMS_SK_WS_HEAD();
                                    P_YB = new SAPGetDocInfoZS.ZWMS_SK_WS_HEAD1();
                                    P_YB.DANJU = Str;
                                    P_YB.CHG_DATE = "";
                                    P_YB.SET_NOTMODIFY = "";
                                    P_YB.CLEAR_NOTMODIFY = "X";
                                    P_YB.WERKS = dr["WorkPointCode"].ToString();
                                    P_YB.Z_HEAD = new SAPGetDocInfoZS.ZWMS_SK_HEAD[1];
                                    P_YB.Z_ITEM = new SAPGetDocInfoZS.ZWEBSERVICE_ITEM[1];
                                    P_YB.Z_GERNR = new SAPGetDocInfoZS.ZWEBS_GERNR[1];
                                    ser.Timeout = 300000;
                                    ser.CallZWMS_SK_WS_HEAD(P_YB);
                                    DiscardPendingChanges(dc);
                                    log.Error(ex.ToString());
                                }
                            }

                            //2转储单 对应检验批单据类型07,8,11
                            IEnumerable<SAPGetDocInfoZS.ZWMS_SK_HEAD> zhuanchudanenum = listHead.Where(a => a.LEIXING == "07" || a.LEIXING == "08" || a.LEIXING == "11");
                            foreach (var Info in zhuanchudanenum)
                            {
                                try
                                {
                                    if (dc.Connection.State == System.Data.ConnectionState.Open)
                                    {
                                        dc.Connection.Close();
                                    }
                                    dc.Connection.Open();
                                    dc.Transaction = dc.Connection.BeginTransaction();
                                    IEnumerable<SAPGetDocInfoZS.ZWEBSERVICE_ITEM> EnumerableChild = (listItem.Where(a => a.DANJU == Info.DANJU));
                                    int Sequence = 10;
                                    foreach (SAPGetDocInfoZS.ZWEBSERVICE_ITEM Item in EnumerableChild)
                                    {
                                        if (Item.SERNP != "ZS01")
                                        {
                                            string ExtensionID = "";
                                            bool IsNew = false;
                                            string Colspan = "";
                                            if (Item.SOBKZ == "E")
                                            {
                                                Colspan = Item.VBELN_VA + "~~~" + Item.POSNR_VA + "~~~~~~~~~~";
                                            }
                                            else
                                            {
                                                Colspan = "~~~~~~~~~~~~~";
                                            }

                                            var ExtensionSingle = dc.LANTAVIAExtension.SingleOrDefault(a => a.Colspan == Colspan && a.WorkPoint == Info.WERKS);
                                            if (ExtensionSingle == null)
                                            {
                                                ExtensionID = AppConfig.GetGuid();
                                                ExtensionSingle = new LANTAVIAExtension();
                                                ExtensionSingle.ID = ExtensionID;
                                                if (Item.SOBKZ == "E")
                                                {
                                                    ExtensionSingle.BatchCode = "";
                                                    ExtensionSingle.Version = "";
                                                    ExtensionSingle.Brand = Item.POSNR_VA;
                                                    ExtensionSingle.ProjectCode = Item.VBELN_VA;
                                                }
                                                else
                                                {
                                                    ExtensionSingle.BatchCode = "";
                                                    ExtensionSingle.Version = "";
                                                    ExtensionSingle.Brand = "";
                                                    ExtensionSingle.ProjectCode = "";
                                                }
                                                ExtensionSingle.cFree1 = "";
                                                ExtensionSingle.cFree2 = "";
                                                ExtensionSingle.cFree3 = "";
                                                ExtensionSingle.cFree4 = "";
                                                ExtensionSingle.cFree5 = "";
                                                ExtensionSingle.cFree6 = "";
                                                ExtensionSingle.cFree7 = "";
                                                ExtensionSingle.cFree8 = "";
                                                ExtensionSingle.cFree9 = "";
                                                ExtensionSingle.cFree10 = "";
                                                ExtensionSingle.Colspan = Colspan;
                                                ExtensionSingle.MTIME = DateTime.Now;
                                                ExtensionSingle.MUSER = "JOB";
                                                ExtensionSingle.MUSERName = "JOB";
                                                ExtensionSingle.WorkPoint = Info.WERKS;
                                                dc.LANTAVIAExtension.InsertOnSubmit(ExtensionSingle);
                                                dc.SubmitChanges();
                                            }
                                            else
                                            {
                                                ExtensionID = ExtensionSingle.ID;
                                            }

                                            // Lines are keyed by TransferNO, ERP item, extension
                                            // and plant; the extension describes the issuing
                                            // side's stock assignment, built from VBELN_VA and
                                            // POSNR_VA.
                                            var argSingle = dc.LANTAVIATransfer.SingleOrDefault(a => a.TransferNO == Item.DANJU && a.SAPSequence == Item.POSNR && a.ExtensionID == ExtensionID
                                                 && a.WorkPoint == Info.WERKS);
                                            if (argSingle == null)
                                            {
                                                IsNew = true;
                                                argSingle = new BrilaTro.Frame.Data.Entity.LANTAVIATransfer();
                                                argSingle.ID = AppConfig.GetGuid();
                                                // TransferQuantity starts at 0 only for new lines;
                                                // re-imports keep what has been transferred locally.
                                                argSingle.TransferQuantity = 0;
                                                argSingle.TransferNO = Item.DANJU;
                                                argSingle.SAPSequence = Item.POSNR;
                                                argSingle.Sequence = Sequence.ToString();
                                                argSingle.InvCode = Item.MATNR.TrimStart(new char[] { '0' });
                                                argSingle.MUSER = "JOB";
                                            }
                                            // FromWarehouseCode and ToWarehouseCode store LGORT
                                            // and LGORT_JS untrimmed, unlike the trimmed WHCode
                                            // used in other groups; both location codes are
                                            // blanked on each import.
                                            argSingle.FromWarehouseCode = Item.LGORT;
                                            argSingle.FromLocationCode = "";
                                            argSingle.ToWarehouseCode = Item.LGORT_JS;
                                            argSingle.ToLocationCode = "";
                                            // Status "2" and Type "1" are rewritten on every
                                            // import.
                                            argSingle.Status = "2";
                                            argSingle.Quantity = Item.LINGYSL;
                                            argSingle.Amount = 0;
                                            argSingle.Type = "1";
                                            // CreatePerson comes from the header's XINGMING.
                                            argSingle.CreatePerson = Info.XINGMING;
                                            argSingle.CreateDateTime = Convert.ToDateTime(Info.DATE_C);
                                            argSingle.ExtensionID = ExtensionID;
                                            argSingle.MUSERName = "JOB";
                                            argSingle.MTIME = DateTime.Now;
                                            argSingle.WorkPoint = Info.WERKS;
                                            // EATTRIBUTE1 holds the receiving plant WERKS_JS,
                                            // while WorkPoint stays the issuing plant.
                                            argSingle.EATTRIBUTE1 = Item.WERKS_JS;
                                            // The item's BEIZHU2 is written to both Memo and
                                            // Remark2, while the header's BEIZHU goes to Remarks.
                                            argSingle.Memo = Item.BEIZHU2;
                                            // OrderType keeps the header LEIXING, and TypeDescribe
                                            // keeps its MIAOSHU text.
                                            argSingle.OrderType = Info.LEIXING;
                                            argSingle.TypeDescribe = Info.MIAOSHU;
                                            argSingle.Remarks = Info.BEIZHU;
                                            argSingle.PersonNumber = Info.PERNR;
                                            argSingle.InvDescribe = Item.MAKTX;
                                            argSingle.Unit = Item.MEINS;
                                            argSingle.StockIndicator = Item.SOBKZ;
                                            // Receiving material MATNR_JS is zero-stripped the
                                            // same way as MATNR.
                                            argSingle.ReceiveInvCode = Item.MATNR_JS.TrimStart(new char[] { '0' });
                                            // The receiving description, special-stock indicator,
                                            // sales order and item come from the item's _JS
                                            // fields.
                                            argSingle.ReceiveInvDescribe = Item.MAKTX_JS;
                                            argSingle.ReceiveStock = Item.SOBKZ_JS;
                                            argSingle.ReceiveSales = Item.VBELN_JS;
                                            argSingle.ReceiveSequence = Item.POSNR_JS;
                                            argSingle.Remark2 = Item.BEIZHU2;
                                            argSingle.IsSerialNumber = Item.SERNP;
                                            if (IsNew)
                                            {
                                                dc.LANTAVIATransfer.InsertOnSubmit(argSingle);
                                            }
                                            dc.SubmitChanges();
                                            Sequence = Sequence + 10;
                                        }
                                        else
                                        {
                                            // For serialised transfers each serial gets its own
                                            // line; the serial is part of the issuing-side
                                            // extension only.
                                            IEnumerable<SAPGetDocInfoZS.ZWEBS_GERNR> EnumerableChildGERNR = (listGERNR.Where(a => a.DANJU == Item.DANJU));
                                            foreach (SAPGetDocInfoZS.ZWEBS_GERNR GERNRITEM in EnumerableChildGERNR)
                                            {
                                                string ExtensionID = "";
                                                bool IsNew = false;
                                                string Colspan = "";
                                                if (Item.SOBKZ == "E")
                                                {
                                                    // Example: VBELN_VA "S3", GERNR "B7" and POSNR_VA
                                                    // "30" give "S3~B7~~30~~~~~~~~~~".
                                                    Colspan = Item.VBELN_VA + "~" + GERNRITEM.GERNR + "~~" + Item.POSNR_VA + "~~~~~~~~~~";
                                                }
                                                else
                                                {
                                                    Colspan = "~" + GERNRITEM.GERNR + "~~~~~~~~~~~~";
                                                }

                                                var ExtensionSingle = dc.LANTAVIAExtension.SingleOrDefault(a => a.Colspan == Colspan && a.WorkPoint == Info.WERKS);
                                                if (ExtensionSingle == null)
                                                {
                                                    ExtensionID = AppConfig.GetGuid();
                                                    ExtensionSingle = new LANTAVIAExtension();
                                                    ExtensionSingle.ID = ExtensionID;
                                                    if (Item.SOBKZ == "E")
                                                    {
                                                        ExtensionSingle.BatchCode = GERNRITEM.GERNR;
                                                        ExtensionSingle.Version = "";
                                                        ExtensionSingle.Brand = Item.POSNR_VA;
                                                        ExtensionSingle.ProjectCode = Item.VBELN_VA;
                                                    }
                                                    else
                                                    {
                                                        ExtensionSingle.BatchCode = GERNRITEM.GERNR;
                                                        ExtensionSingle.Version = "";
                                                        ExtensionSingle.Brand = "";
                                                        ExtensionSingle.ProjectCode = "";
                                                    }
                                                    ExtensionSingle.cFree1 = "";
                                                    ExtensionSingle.cFree2 = "";
                                                    ExtensionSingle.cFree3 = "";
                                                    ExtensionSingle.cFree4 = "";
                                                    ExtensionSingle.cFree5 = "";
                                                    ExtensionSingle.cFree6 = "";
                                                    ExtensionSingle.cFree7 = "";
                                                    ExtensionSingle.cFree8 = "";
                                                    ExtensionSingle.cFree9 = "";
                                                    ExtensionSingle.cFree10 = "";
                                                    ExtensionSingle.Colspan = Colspan;
                                                    ExtensionSingle.MTIME = DateTime.Now;
                                                    ExtensionSingle.MUSER = "JOB";
                                                    ExtensionSingle.MUSERName = "JOB";
                                                    ExtensionSingle.WorkPoint = Info.WERKS;
                                                    dc.LANTAVIAExtension.InsertOnSubmit(ExtensionSingle);
                                                    dc.SubmitChanges();
                                                }
                                                else
                                                {
                                                    ExtensionID = ExtensionSingle.ID;
                                                }

                                                var argSingle = dc.LANTAVIATransfer.SingleOrDefault(a => a.TransferNO == Item.DANJU && a.SAPSequence == Item.POSNR && a.ExtensionID == ExtensionID
                                                       && a.WorkPoint == Info.WERKS);
                                                if (argSingle == null)
                                                {
                                                    IsNew = true;
                                                    argSingle = new BrilaTro.Frame.Data.Entity.LANTAVIATransfer();
                                                    argSingle.ID = AppConfig.GetGuid();
                                                    argSingle.TransferQuantity = 0;
                                                    argSingle.TransferNO = Item.DANJU;
                                                    argSingle.SAPSequence = Item.POSNR;
                                                    // Serial lines continue the document's numbering,
                                                    // for example "20" and "30" after a first line at
                                                    // 10.
                                                    argSingle.Sequence = Sequence.ToString();
                                                    argSingle.InvCode = Item.MATNR.TrimStart(new char[] { '0' });
                                                    argSingle.MUSER = "JOB";
                                                }
                                                argSingle.FromWarehouseCode = Item.LGORT;
                                                argSingle.FromLocationCode = "";
                                                argSingle.ToWarehouseCode = Item.LGORT_JS;
                                                argSingle.ToLocationCode = "";
                                                argSingle.Status = "2";
                                                // Each serial line is one unit.
                                                argSingle.Quantity = 1;
                                                argSingle.Amount = 0;
                                                argSingle.Type = "1";
                                                argSingle.CreatePerson = Info.XINGMING;
                                                argSingle.CreateDateTime = Convert.ToDateTime(Info.DATE_C);
                                                argSingle.ExtensionID = ExtensionID;
                                                argSingle.MUSERName = "JOB";
                                                argSingle.MTIME = DateTime.Now;
                                                argSingle.WorkPoint = Info.WERKS;
                                                argSingle.EATTRIBUTE1 = Item.WERKS_JS;
                                                argSingle.Memo = Item.BEIZHU2;
                                                argSingle.OrderType = Info.LEIXING;
                                                argSingle.TypeDescribe = Info.MIAOSHU;
                                                argSingle.Remarks = Info.BEIZHU;
                                                argSingle.PersonNumber = Info.PERNR;
                                                argSingle.InvDescribe = Item.MAKTX;
                                                argSingle.Unit = Item.MEINS;
                                                argSingle.StockIndicator = Item.SOBKZ;
                                                argSingle.ReceiveInvCode = Item.MATNR_JS.TrimStart(new char[] { '0' });
                                                argSingle.ReceiveInvDescribe = Item.MAKTX_JS;
                                                argSingle.ReceiveStock = Item.SOBKZ_JS;
                                                argSingle.ReceiveSales = Item.VBELN_JS;
                                                argSingle.ReceiveSequence = Item.POSNR_JS;
                                                argSingle.Remark2 = Item.BEIZHU2;
                                                argSingle.IsSerialNumber = Item.SERNP;
                                                if (IsNew)
                                                {
                                                    dc.LANTAVIATransfer.InsertOnSubmit(argSingle);
                                                }
                                                dc.SubmitChanges();
                                                Sequence = Sequence + 10;
                                            }
                                        }
                                    }
                                    dc.Transaction.Commit();
                                    dc.Connection.Close();
                                }
                                catch (Exception ex)
                                {

                                    dc.Transaction.Rollback();
                                    dc.Connection.Close();
                                    var Str = Info.DANJU;
                                    ser = new SAPGetDocInfoZS.ZWMS_SK_WS_HEAD();
                                    P_YB = new SAPGetDocInfoZS.ZWMS_SK_WS_HEAD1();
                                    P_YB.DANJU = Str;
                                    P_YB.CHG_DATE = "";
                                    P_YB.SET_NOTMODIFY = "";
                                    P_YB.CLEAR_NOTMODIFY = "X";
                                    P_YB.WERKS = dr["WorkPointCode"].ToString();
                                    P_YB.Z_HEAD = new SAPGetDocInfoZS.ZWMS_SK_HEAD[1];
                                    P_YB.Z_ITEM = new SAPGetDocInfoZS.ZWEBSERVICE_ITEM[1];
                                    P_YB.Z_GERNR = new SAPGetDocInfoZS.ZWEBS_GERNR[1];
                                    ser.Timeout = 300000;
                                    ser.CallZWMS_SK_WS_HEAD(P_YB);
                                    DiscardPendingChanges(dc);
                                    log.Error(ex.ToString());
                                }

                            }

                            //2转储单 对应检验批单据类型13
                            IEnumerable<SAPGetDocInfoZS.ZWMS_SK_HEAD> zhuanchudanenum1 = listHead.Where(a => a.LEIXING == "13");
                            foreach (var Info in zhuanchudanenum1)
                            {
                                try
                                {
                                    if (dc.Connection.State == System.Data.ConnectionState.Open)
                                    {
                                        dc.Connection.Close();
                                    }
                                    dc.Connection.Open();
                                    dc.Transaction = dc.Connection.BeginTransaction();
                                    IEnumerable<SAPGetDocInfoZS.ZWEBSERVICE_ITEM> EnumerableChild = (listItem.Where(a => a.DANJU == Info.DANJU));
                                    // MTDOCSequence restarts at 10 for each document and is shared
                                    // by both rows of an item.
                                    int MTDOCSequence = 10;
                                    foreach (SAPGetDocInfoZS.ZWEBSERVICE_ITEM Item in EnumerableChild)
                                    {
                                        if (Item.SERNP != "ZS01")
                                        {
                                            string ExtensionID = "";
                                            bool IsNew = false;
                                            string Colspan = "";
                                            if (Item.SOBKZ == "E")
                                            {
                                                Colspan = Item.VBELN_VA + "~~~" + Item.POSNR_VA + "~~~~~~~~~~";
                                            }
                                            else
                                            {
                                                Colspan = "~~~~~~~~~~~~~";
                                            }

                                            var ExtensionSingle = dc.LANTAVIAExtension.SingleOrDefault(a => a.Colspan == Colspan && a.WorkPoint == Info.WERKS);
                                            if (ExtensionSingle == null)
                                            {
                                                ExtensionID = AppConfig.GetGuid();
                                                ExtensionSingle = new LANTAVIAExtension();
                                                ExtensionSingle.ID = ExtensionID;
                                                if (Item.SOBKZ == "E")
                                                {
                                                    ExtensionSingle.BatchCode = "";
                                                    ExtensionSingle.Version = "";
                                                    ExtensionSingle.Brand = Item.POSNR_VA;
                                                    ExtensionSingle.ProjectCode = Item.VBELN_VA;
                                                }
                                                else
                                                {
                                                    ExtensionSingle.BatchCode = "";
                                                    ExtensionSingle.Version = "";
                                                    ExtensionSingle.Brand = "";
                                                    ExtensionSingle.ProjectCode = "";
                                                }
                                                ExtensionSingle.cFree1 = "";
                                                ExtensionSingle.cFree2 = "";
                                                ExtensionSingle.cFree3 = "";
                                                ExtensionSingle.cFree4 = "";
                                                ExtensionSingle.cFree5 = "";
                                                ExtensionSingle.cFree6 = "";
                                                ExtensionSingle.cFree7 = "";
                                                ExtensionSingle.cFree8 = "";
                                                ExtensionSingle.cFree9 = "";
                                                ExtensionSingle.cFree10 = "";
                                                ExtensionSingle.Colspan = Colspan;
                                                ExtensionSingle.MTIME = DateTime.Now;
                                                ExtensionSingle.MUSER = "JOB";
                                                ExtensionSingle.MUSERName = "JOB";
                                                ExtensionSingle.WorkPoint = Info.WERKS;
                                                dc.LANTAVIAExtension.InsertOnSubmit(ExtensionSingle);
                                                dc.SubmitChanges();
                                            }
                                            else
                                            {
                                                ExtensionID = ExtensionSingle.ID;
                                            }
                                            //调拨单过账
                                            var argSingle = dc.ICSMTDOC.SingleOrDefault(a => a.MTDOCCode == Item.DANJU && a.SAPSequence == Item.POSNR && a.ExtensionID == ExtensionID && a.MTDOCType == "1" && a.WorkPoint == Info.WERKS);
                                            if (argSingle == null)
                                            {
                                                IsNew = true;
                                                argSingle = new ICSMTDOC();
                                                argSingle.ID = AppConfig.GetGuid();
                                                // MTDOCQuantity starts at 0 for new rows and is kept
                                                // on re-import.
                                                argSingle.MTDOCQuantity = 0;
                                                argSingle.MTDOCCode = Item.DANJU;
                                                argSingle.SAPSequence = Item.POSNR;
                                                argSingle.Sequence = MTDOCSequence.ToString();
                                                argSingle.MTDOCType = "1";
                                            }
                                            // DepCode takes the header's cost center KOSTL.
                                            argSingle.DepCode = Info.KOSTL;
                                            argSingle.WHCode = Item.LGORT.Trim();
                                            argSingle.Quantity = Item.LINGYSL;
                                            argSingle.Amount = 0;
                                            // Memo is blanked on both rows in this group; the type
                                            // "12" group stores the stock indicators there
                                            // instead.
                                            argSingle.Memo = "";
                                            argSingle.Status = "2";
                                            // The type "1" row's material is rewritten from MATNR
                                            // on every import, unlike the other groups, which set
                                            // InvCode only on insert.
                                            argSingle.INVCode = Item.MATNR.TrimStart(new char[] { '0' });
                                            argSingle.SOCode = "";
                                            argSingle.SOSequence = "";
                                            argSingle.CreatePerson = Info.XINGMING;
                                            argSingle.CreateDateTime = Convert.ToDateTime(Info.DATE_C);
                                            argSingle.ExtensionID = ExtensionID;
                                            // MUSER is rewritten on every import here, not only on
                                            // insert as in most other groups.
                                            argSingle.MUSER = "JOB";
                                            argSingle.MUSERName = "JOB";
                                            argSingle.MTIME = DateTime.Now;
                                            argSingle.WorkPoint = Info.WERKS;
                                            argSingle.EATTRIBUTE1 = Info.LEIXING;
                                            if (IsNew)
                                            {
                                                dc.ICSMTDOC.InsertOnSubmit(argSingle);
                                            }
                                            // The type "1" row is saved before the type "2"
                                            // lookup; a failure on the second row still rolls back
                                            // the first through the transaction.
                                            dc.SubmitChanges();
                                            //调拨出货过账
                                            IsNew = false;
                                            // IsNew was reset just above; otherwise a new type "1"
                                            // row followed by an existing type "2" row would queue
                                            // an insert for a row that is already stored.
                                            var argSingleout = dc.ICSMTDOC.SingleOrDefault(a => a.MTDOCCode == Item.DANJU && a.SAPSequence == Item.POSNR && a.ExtensionID == ExtensionID && a.MTDOCType == "2" && a.WorkPoint == Info.WERKS);
                                            if (argSingleout == null)
                                            {
                                                IsNew = true;
                                                argSingleout = new ICSMTDOC();
                                                argSingleout.ID = AppConfig.GetGuid();
                                                argSingleout.MTDOCQuantity = 0;
                                                argSingleout.MTDOCCode = Item.DANJU;
                                                // This row gets the same number as the type "1" row;
                                                // the counter moves only after both rows are saved.
                                                argSingleout.Sequence = MTDOCSequence.ToString();
                                                argSingleout.SAPSequence = Item.POSNR;
                                                argSingleout.MTDOCType = "2";
                                            }
                                            argSingleout.DepCode = Info.KOSTL;
                                            // Both rows use the issuing LGORT as warehouse;
                                            // LGORT_JS is not used in this group.
                                            argSingleout.WHCode = Item.LGORT.Trim();
                                            argSingleout.Quantity = Item.LINGYSL;
                                            argSingleout.Amount = 0;
                                            argSingleout.Memo = "";
                                            argSingleout.Status = "2";
                                            // The type "2" row carries the receiving material
                                            // MATNR_JS, while the type "1" row carries MATNR.
                                            argSingleout.INVCode = Item.MATNR_JS.TrimStart(new char[] { '0' });

                                            argSingleout.SOCode = "";
                                            argSingleout.SOSequence = "";
                                            argSingleout.CreatePerson = Info.XINGMING;
                                            argSingleout.CreateDateTime = Convert.ToDateTime(Info.DATE_C);
                                            argSingleout.ExtensionID = ExtensionID;
                                            argSingleout.MUSER = "JOB";
                                            argSingleout.MUSERName = "JOB";
                                            argSingleout.MTIME = DateTime.Now;
                                            argSingleout.WorkPoint = Info.WERKS;
                                            argSingleout.EATTRIBUTE1 = Info.LEIXING;
                                            if (IsNew)
                                            {
                                                dc.ICSMTDOC.InsertOnSubmit(argSingleout);
                                            }
                                            dc.SubmitChanges();
                                            // The counter advances once per item, not once per
                                            // row, so both rows of an item get the same number,
                                            // for example 10 and 10.
                                            MTDOCSequence = MTDOCSequence + 10;
                                        }
                                        else
                                        {
                                            // Serial handling mirrors the non-serial branch,
                                            // writing a type "1" and a type "2" row per serial,
                                            // each with quantity 1.
                                            IEnumerable<SAPGetDocInfoZS.ZWEBS_GERNR> EnumerableChildGERNR = (listGERNR.Where(a => a.DANJU == Item.DANJU));
                                            foreach (SAPGetDocInfoZS.ZWEBS_GERNR GERNRITEM in EnumerableChildGERNR)
                                            {
                                                string ExtensionID = "";
                                                bool IsNew = false;
                                                string Colspan = "";
                                                if (Item.SOBKZ == "E")
                                                {
                                                    Colspan = Item.VBELN_VA + "~" + GERNRITEM.GERNR + "~~" + Item.POSNR_VA + "~~~~~~~~~~";
                                                }
                                                else
                                                {
                                                    Colspan = "~" + GERNRITEM.GERNR + "~~~~~~~~~~~~";
                                                }

                                                var ExtensionSingle = dc.LANTAVIAExtension.SingleOrDefault(a => a.Colspan == Colspan && a.WorkPoint == Info.WERKS);
                                                if (ExtensionSingle == null)
                                                {
                                                    ExtensionID = AppConfig.GetGuid();
                                                    ExtensionSingle = new LANTAVIAExtension();
                                                    ExtensionSingle.ID = ExtensionID;
                                                    if (Item.SOBKZ == "E")
                                                    {
                                                        ExtensionSingle.BatchCode = GERNRITEM.GERNR;
                                                        ExtensionSingle.Version = "";
                                                        ExtensionSingle.Brand = Item.POSNR_VA;
                                                        ExtensionSingle.ProjectCode = Item.VBELN_VA;
                                                    }
                                                    else
                                                    {
                                                        ExtensionSingle.BatchCode = GERNRITEM.GERNR;
                                                        ExtensionSingle.Version = "";
                                                        ExtensionSingle.Brand = "";
                                                        ExtensionSingle.ProjectCode = "";
                                                    }
                                                    ExtensionSingle.cFree1 = "";
                                                    ExtensionSingle.cFree2 = "";
                                                    ExtensionSingle.cFree3 = "";
                                                    ExtensionSingle.cFree4 = "";
                                                    ExtensionSingle.cFree5 = "";
                                                    ExtensionSingle.cFree6 = "";
                                                    ExtensionSingle.cFree7 = "";
                                                    ExtensionSingle.cFree8 = "";
                                                    ExtensionSingle.cFree9 = "";
                                                    ExtensionSingle.cFree10 = "";
                                                    ExtensionSingle.Colspan = Colspan;
                                                    ExtensionSingle.MTIME = DateTime.Now;
                                                    ExtensionSingle.MUSER = "JOB";
                                                    ExtensionSingle.MUSERName = "JOB";
                                                    ExtensionSingle.WorkPoint = Info.WERKS;
                                                    dc.LANTAVIAExtension.InsertOnSubmit(ExtensionSingle);
                                                    dc.SubmitChanges();
                                                }
                                                else
                                                {
                                                    ExtensionID = ExtensionSingle.ID;
                                                }
                                                //调拨单过账
                                                var argSingle = dc.ICSMTDOC.SingleOrDefault(a => a.MTDOCCode == Item.DANJU && a.SAPSequence == Item.POSNR && a.ExtensionID == ExtensionID && a.MTDOCType == "1" && a.WorkPoint == Info.WERKS);
                                                if (argSingle == null)
                                                {
                                                    IsNew = true;
                                                    argSingle = new ICSMTDOC();
                                                    argSingle.ID = AppConfig.GetGuid();
                                                    argSingle.MTDOCQuantity = 0;
                                                    argSingle.MTDOCCode = Item.DANJU;
                                                    argSingle.SAPSequence = Item.POSNR;
                                                    argSingle.Sequence = MTDOCSequence.ToString();
                                                    argSingle.MTDOCType = "1";
                                                }
                                                argSingle.DepCode = Info.KOSTL;
                                                argSingle.WHCode = Item.LGORT.Trim();
                                                argSingle.Quantity = 1;
                                                argSingle.Amount = 0;
                                                argSingle.Memo = "";
                                                argSingle.Status = "2";
                                                argSingle.INVCode = Item.MATNR.TrimStart(new char[] { '0' });
                                                argSingle.SOCode = "";
                                                argSingle.SOSequence = "";
                                                argSingle.CreatePerson = Info.XINGMING;
                                                argSingle.CreateDateTime = Convert.ToDateTime(Info.DATE_C);
                                                argSingle.ExtensionID = ExtensionID;
                                                argSingle.MUSER = "JOB";
                                                argSingle.MUSERName = "JOB";
                                                argSingle.MTIME = DateTime.Now;
                                                argSingle.WorkPoint = Info.WERKS;
                                                argSingle.EATTRIBUTE1 = Info.LEIXING;
                                                if (IsNew)
                                                {
                                                    dc.ICSMTDOC.InsertOnSubmit(argSingle);
                                                }
                                                dc.SubmitChanges();
                                                //调拨出货过账
                                                IsNew = false;
                                                // IsNew is reset before this lookup for the same
                                                // reason as in the non-serial branch.
                                                var argSingleout = dc.ICSMTDOC.SingleOrDefault(a => a.MTDOCCode == Item.DANJU && a.SAPSequence == Item.POSNR && a.ExtensionID == ExtensionID && a.MTDOCType == "2" && a.WorkPoint == Info.WERKS);
                                                if (argSingleout == null)
                                                {
                                                    IsNew = true;
                                                    argSingleout = new ICSMTDOC();
                                                    argSingleout.ID = AppConfig.GetGuid();
                                                    argSingleout.MTDOCQuantity = 0;
                                                    argSingleout.MTDOCCode = Item.DANJU;
                                                    argSingleout.Sequence = MTDOCSequence.ToString();
                                                    argSingleout.SAPSequence = Item.POSNR;
                                                    argSingleout.MTDOCType = "2";
                                                }
                                                argSingleout.DepCode = Info.KOSTL;
                                                argSingleout.WHCode = Item.LGORT.Trim();
                                                argSingleout.Quantity = 1;
                                                argSingleout.Amount = 0;
                                                argSingleout.Memo = "";
                                                argSingleout.Status = "2";
                                                argSingleout.INVCode = Item.MATNR_JS.TrimStart(new char[] { '0' });
                                                argSingleout.SOCode = "";
                                                argSingleout.SOSequence = "";
                                                argSingleout.CreatePerson = Info.XINGMING;
                                                argSingleout.CreateDateTime = Convert.ToDateTime(Info.DATE_C);
                                                argSingleout.ExtensionID = ExtensionID;
                                                argSingleout.MUSER = "JOB";
                                                argSingleout.MUSERName = "JOB";
                                                argSingleout.MTIME = DateTime.Now;
                                                argSingleout.WorkPoint = Info.WERKS;
                                                argSingleout.EATTRIBUTE1 = Info.LEIXING;
                                                if (IsNew)
                                                {
                                                    dc.ICSMTDOC.InsertOnSubmit(argSingleout);
                                                }
                                                dc.SubmitChanges();
                                                // With serials, one number is used per serial pair;
                                                // for example, the first serial after a line at 10
                                                // gets "20" on both rows.
                                                MTDOCSequence = MTDOCSequence + 10;
                                            }
                                        }
                                    }
                                    dc.Transaction.Commit();
                                    dc.Connection.Close();
                                }
                                catch (Exception ex)
                                {

                                    dc.Transaction.Rollback();
                                    dc.Connection.Close();
                                    var Str = Info.DANJU;
                                    ser = new SAPGetDocInfoZS.ZWMS_SK_WS_HEAD();
                                    P_YB = new SAPGetDocInfoZS.ZWMS_SK_WS_HEAD1();
                                    P_YB.DANJU = Str;
                                    P_YB.CHG_DATE = "";
                                    P_YB.SET_NOTMODIFY = "";
                                    P_YB.CLEAR_NOTMODIFY = "X";
                                    P_YB.WERKS = dr["WorkPointCode"].ToString();
                                    P_YB.Z_HEAD = new SAPGetDocInfoZS.ZWMS_SK_HEAD[1];
                                    P_YB.Z_ITEM = new SAPGetDocInfoZS.ZWEBSERVICE_ITEM[1];
                                    P_YB.Z_GERNR = new SAPGetDocInfoZS.ZWEBS_GERNR[1];
                                    ser.Timeout = 300000;
                                    ser.CallZWMS_SK_WS_HEAD(P_YB);
                                    DiscardPendingChanges(dc);
                                    log.Error(ex.ToString());
                                }
                            }

                            //特殊库存转换 对应检验批单据类型12
                            IEnumerable<SAPGetDocInfoZS.ZWMS_SK_HEAD> zhuanhuanenum = listHead.Where(a => a.LEIXING == "12");
                            foreach (var Info in zhuanhuanenum)
                            {
                                try
                                {
                                    if (dc.Connection.State == System.Data.ConnectionState.Open)
                                    {
                                        dc.Connection.Close();
                                    }
                                    dc.Connection.Open();
                                    dc.Transaction = dc.Connection.BeginTransaction();
                                    IEnumerable<SAPGetDocInfoZS.ZWEBSERVICE_ITEM> EnumerableChild = (listItem.Where(a => a.DANJU == Info.DANJU));
                                    int MTDOCSequence = 10;
                                    foreach (SAPGetDocInfoZS.ZWEBSERVICE_ITEM Item in EnumerableChild)
                                    {
                                        if (Item.SERNP != "ZS01")
                                        {
                                            // Colspan and ColspanAfter are declared without a
                                            // value; each is assigned in both branches of its if,
                                            // as C# definite assignment requires before the values
                                            // are read.
                                            string Colspan;
                                            string ColspanAfter;
                                            string ExtensionBefore = "";
                                            string ExtensionAfter = "";
                                            bool IsNew = false;
                                            if (Item.SOBKZ == "E")
                                            {
                                                Colspan = Item.VBELN_VA + "~~~" + Item.POSNR_VA + "~~~~~~~~~~";
                                            }
                                            else
                                            {
                                                Colspan = "~~~~~~~~~~~~~";
                                            }
                                            // The "after" key uses the same 14-field layout, built
                                            // from the receiving sales order fields.
                                            if (Item.SOBKZ_JS == "E")
                                            {
                                                // Example: VBELN_JS "S5" and POSNR_JS "20" give
                                                // "S5~~~20~~~~~~~~~~"; with any other SOBKZ_JS all
                                                // 14 fields of the key are empty.
                                                ColspanAfter = Item.VBELN_JS + "~~~" + Item.POSNR_JS + "~~~~~~~~~~";
                                            }
                                            else
                                            {
                                                ColspanAfter = "~~~~~~~~~~~~~";
                                            }

                                            // The before key is resolved first and saved at once,
                                            // so when the before and after keys are equal, the
                                            // after lookup finds the row created here instead of
                                            // creating a second one.
                                            var ExtensionSingle = dc.LANTAVIAExtension.SingleOrDefault(a => a.Colspan == Colspan && a.WorkPoint == Info.WERKS);
                                            if (ExtensionSingle == null)
                                            {
                                                ExtensionBefore = AppConfig.GetGuid();
                                                ExtensionSingle = new LANTAVIAExtension();
                                                ExtensionSingle.ID = ExtensionBefore;
                                                if (Item.SOBKZ == "E")
                                                {
                                                    ExtensionSingle.BatchCode = "";
                                                    ExtensionSingle.Version = "";
                                                    ExtensionSingle.Brand = Item.POSNR_VA;
                                                    ExtensionSingle.ProjectCode = Item.VBELN_VA;
                                                }
                                                else
                                                {
                                                    ExtensionSingle.BatchCode = "";
                                                    ExtensionSingle.Version = "";
                                                    ExtensionSingle.Brand = "";
                                                    ExtensionSingle.ProjectCode = "";
                                                }
                                                ExtensionSingle.cFree1 = "";
                                                ExtensionSingle.cFree2 = "";
                                                ExtensionSingle.cFree3 = "";
                                                ExtensionSingle.cFree4 = "";
                                                ExtensionSingle.cFree5 = "";
                                                ExtensionSingle.cFree6 = "";
                                                ExtensionSingle.cFree7 = "";
                                                ExtensionSingle.cFree8 = "";
                                                ExtensionSingle.cFree9 = "";
                                                ExtensionSingle.cFree10 = "";
                                                ExtensionSingle.Colspan = Colspan;
                                                ExtensionSingle.MTIME = DateTime.Now;
                                                ExtensionSingle.MUSER = "JOB";
                                                ExtensionSingle.MUSERName = "JOB";
                                                ExtensionSingle.WorkPoint = Info.WERKS;
                                                dc.LANTAVIAExtension.InsertOnSubmit(ExtensionSingle);
                                                dc.SubmitChanges();
                                            }
                                            else
                                            {
                                                ExtensionBefore = ExtensionSingle.ID;
                                            }

                                            // A separate extension is looked up or created for the
                                            // "after" assignment. When both keys are equal, the
                                            // same row is found and reused.
                                            var ExtensionSingleAfter = dc.LANTAVIAExtension.SingleOrDefault(a => a.Colspan == ColspanAfter && a.WorkPoint == Info.WERKS);
                                            if (ExtensionSingleAfter == null)
                                            {
                                                ExtensionAfter = AppConfig.GetGuid();
                                                ExtensionSingleAfter = new LANTAVIAExtension();
                                                ExtensionSingleAfter.ID = ExtensionAfter;
                                                if (Item.SOBKZ_JS == "E")
                                                {
                                                    ExtensionSingleAfter.BatchCode = "";
                                                    ExtensionSingleAfter.Version = "";
                                                    // The after extension stores the receiving sales
                                                    // order, with ProjectCode from VBELN_JS and Brand
                                                    // from POSNR_JS.
                                                    ExtensionSingleAfter.Brand = Item.POSNR_JS;
                                                    ExtensionSingleAfter.ProjectCode = Item.VBELN_JS;
                                                }
                                                else
                                                {
                                                    ExtensionSingleAfter.BatchCode = "";
                                                    ExtensionSingleAfter.Version = "";
                                                    ExtensionSingleAfter.Brand = "";
                                                    ExtensionSingleAfter.ProjectCode = "";
                                                }
                                                ExtensionSingleAfter.cFree1 = "";
                                                ExtensionSingleAfter.cFree2 = "";
                                                ExtensionSingleAfter.cFree3 = "";
                                                ExtensionSingleAfter.cFree4 = "";
                                                ExtensionSingleAfter.cFree5 = "";
                                                ExtensionSingleAfter.cFree6 = "";
                                                ExtensionSingleAfter.cFree7 = "";
                                                ExtensionSingleAfter.cFree8 = "";
                                                ExtensionSingleAfter.cFree9 = "";
                                                ExtensionSingleAfter.cFree10 = "";
                                                ExtensionSingleAfter.Colspan = ColspanAfter;
                                                ExtensionSingleAfter.MTIME = DateTime.Now;
                                                ExtensionSingleAfter.MUSER = "JOB";
                                                ExtensionSingleAfter.MUSERName = "JOB";
                                                ExtensionSingleAfter.WorkPoint = Info.WERKS;
                                                dc.LANTAVIAExtension.InsertOnSubmit(ExtensionSingleAfter);
                                                dc.SubmitChanges();
                                            }
                                            else
                                            {
                                                ExtensionAfter = ExtensionSingleAfter.ID;
                                            }

                                            // The type "1" row is tied to the "before" extension
                                            // and the type "2" row to the "after" extension, so
                                            // each side can be found by its own stock assignment.
                                            var argSingle = dc.ICSMTDOC.SingleOrDefault(a => a.MTDOCCode == Item.DANJU && a.SAPSequence == Item.POSNR && a.ExtensionID == ExtensionBefore && a.MTDOCType == "1" && a.WorkPoint == Info.WERKS);
                                            // The type "1" lookup uses ExtensionBefore, so it
                                            // matches only the row stored for this
                                            // before-assignment.
                                            if (argSingle == null)
                                            {
                                                IsNew = true;
                                                argSingle = new ICSMTDOC();
                                                argSingle.ID = AppConfig.GetGuid();
                                                argSingle.MTDOCQuantity = 0;
                                                argSingle.MTDOCCode = Item.DANJU;
                                                argSingle.SAPSequence = Item.POSNR;
                                                argSingle.Sequence = MTDOCSequence.ToString();
                                                argSingle.MTDOCType = "1";
                                            }
                                            // DepCode takes KOSTL, as in the type "13" group.
                                            argSingle.DepCode = Info.KOSTL;
                                            // Both rows store the same trimmed LGORT as their
                                            // warehouse.
                                            argSingle.WHCode = Item.LGORT.Trim();
                                            argSingle.Quantity = Item.LINGYSL;
                                            argSingle.Amount = 0;
                                            // Memo records the special-stock indicator for that
                                            // side: SOBKZ on type "1" and SOBKZ_JS on type "2".
                                            argSingle.Memo = Item.SOBKZ;
                                            argSingle.Status = "2";
                                            // INVCode is MATNR on both rows here, unlike type
                                            // "13", where the second row takes MATNR_JS.
                                            argSingle.INVCode = Item.MATNR.TrimStart(new char[] { '0' });
                                            argSingle.SOCode = "";
                                            argSingle.SOSequence = "";
                                            argSingle.CreatePerson = Info.XINGMING;
                                            argSingle.CreateDateTime = Convert.ToDateTime(Info.DATE_C);
                                            argSingle.ExtensionID = ExtensionBefore;
                                            argSingle.MUSER = "JOB";
                                            argSingle.MUSERName = "JOB";
                                            argSingle.MTIME = DateTime.Now;
                                            argSingle.WorkPoint = Info.WERKS;
                                            argSingle.EATTRIBUTE1 = Info.LEIXING;
                                            if (IsNew)
                                            {
                                                dc.ICSMTDOC.InsertOnSubmit(argSingle);
                                            }
                                            dc.SubmitChanges();

                                            // Reset before the type "2" lookup so the flag
                                            // reflects only that row.
                                            IsNew = false;
                                            // The type "2" row is found through ExtensionAfter; if
                                            // the before and after assignments match, both rows
                                            // share one extension and are still kept apart by
                                            // MTDOCType.
                                            var argSingleout = dc.ICSMTDOC.SingleOrDefault(a => a.MTDOCCode == Item.DANJU && a.SAPSequence == Item.POSNR && a.ExtensionID == ExtensionAfter && a.MTDOCType == "2" && a.WorkPoint == Info.WERKS);
                                            if (argSingleout == null)
                                            {
                                                IsNew = true;
                                                argSingleout = new ICSMTDOC();
                                                argSingleout.ID = AppConfig.GetGuid();
                                                argSingleout.MTDOCQuantity = 0;
                                                argSingleout.MTDOCCode = Item.DANJU;
                                                argSingleout.SAPSequence = Item.POSNR;
                                                argSingleout.Sequence = MTDOCSequence.ToString();
                                                argSingleout.MTDOCType = "2";
                                            }
                                            argSingleout.DepCode = Info.KOSTL;
                                            argSingleout.WHCode = Item.LGORT.Trim();
                                            // Both rows carry the full LINGYSL quantity.
                                            argSingleout.Quantity = Item.LINGYSL;
                                            argSingleout.Amount = 0;
                                            argSingleout.Memo = Item.SOBKZ_JS;
                                            argSingleout.Status = "2";
                                            argSingleout.INVCode = Item.MATNR.TrimStart(new char[] { '0' });
                                            argSingleout.SOCode = "";
                                            argSingleout.SOSequence = "";
                                            argSingleout.CreatePerson = Info.XINGMING;
                                            argSingleout.CreateDateTime = Convert.ToDateTime(Info.DATE_C);
                                            argSingleout.ExtensionID = ExtensionAfter;
                                            argSingleout.MUSER = "JOB";
                                            argSingleout.MUSERName = "JOB";
                                            argSingleout.MTIME = DateTime.Now;
                                            argSingleout.WorkPoint = Info.WERKS;
                                            argSingleout.EATTRIBUTE1 = Info.LEIXING;
                                            if (IsNew)
                                            {
                                                dc.ICSMTDOC.InsertOnSubmit(argSingleout);
                                            }
                                            dc.SubmitChanges();
                                            // One number per item, shared by its two rows.
                                            MTDOCSequence = MTDOCSequence + 10;
                                        }
                                        else
                                        {
                                            IEnumerable<SAPGetDocInfoZS.ZWEBS_GERNR> EnumerableChildGERNR = (listGERNR.Where(a => a.DANJU == Item.DANJU));
                                            foreach (SAPGetDocInfoZS.ZWEBS_GERNR GERNRITEM in EnumerableChildGERNR)
                                            {
                                                string Colspan;
                                                string ColspanAfter;
                                                string ExtensionBefore = "";
                                                string ExtensionAfter = "";
                                                bool IsNew = false;
                                                if (Item.SOBKZ == "E")
                                                {
                                                    // Example: VBELN_VA "S6", GERNR "C2" and POSNR_VA
                                                    // "40" give the before key "S6~C2~~40~~~~~~~~~~".
                                                    Colspan = Item.VBELN_VA + "~" + GERNRITEM.GERNR + "~~" + Item.POSNR_VA + "~~~~~~~~~~";
                                                }
                                                else
                                                {
                                                    Colspan = "~" + GERNRITEM.GERNR + "~~~~~~~~~~~~";
                                                }
                                                if (Item.SOBKZ_JS == "E")
                                                {
                                                    // Serialised conversions keep the same serial on
                                                    // both sides, and only the sales-order fields
                                                    // change.
                                                    ColspanAfter = Item.VBELN_JS + "~" + GERNRITEM.GERNR + "~~" + Item.POSNR_JS + "~~~~~~~~~~";
                                                }
                                                else
                                                {
                                                    // Without sales-order stock on the receiving side,
                                                    // the after key keeps only the serial; for example,
                                                    // GERNR "C2" gives "~C2~~~~~~~~~~~~".
                                                    ColspanAfter = "~" + GERNRITEM.GERNR + "~~~~~~~~~~~~";
                                                }

                                                var ExtensionSingle = dc.LANTAVIAExtension.SingleOrDefault(a => a.Colspan == Colspan && a.WorkPoint == Info.WERKS);
                                                if (ExtensionSingle == null)
                                                {
                                                    ExtensionBefore = AppConfig.GetGuid();
                                                    ExtensionSingle = new LANTAVIAExtension();
                                                    ExtensionSingle.ID = ExtensionBefore;
                                                    if (Item.SOBKZ == "E")
                                                    {
                                                        ExtensionSingle.BatchCode = GERNRITEM.GERNR;
                                                        ExtensionSingle.Version = "";
                                                        ExtensionSingle.Brand = Item.POSNR_VA;
                                                        ExtensionSingle.ProjectCode = Item.VBELN_VA;
                                                    }
                                                    else
                                                    {
                                                        ExtensionSingle.BatchCode = GERNRITEM.GERNR;
                                                        ExtensionSingle.Version = "";
                                                        ExtensionSingle.Brand = "";
                                                        ExtensionSingle.ProjectCode = "";
                                                    }
                                                    ExtensionSingle.cFree1 = "";
                                                    ExtensionSingle.cFree2 = "";
                                                    ExtensionSingle.cFree3 = "";
                                                    ExtensionSingle.cFree4 = "";
                                                    ExtensionSingle.cFree5 = "";
                                                    ExtensionSingle.cFree6 = "";
                                                    ExtensionSingle.cFree7 = "";
                                                    ExtensionSingle.cFree8 = "";
                                                    ExtensionSingle.cFree9 = "";
                                                    ExtensionSingle.cFree10 = "";
                                                    ExtensionSingle.Colspan = Colspan;
                                                    ExtensionSingle.MTIME = DateTime.Now;
                                                    ExtensionSingle.MUSER = "JOB";
                                                    ExtensionSingle.MUSERName = "JOB";
                                                    ExtensionSingle.WorkPoint = Info.WERKS;
                                                    dc.LANTAVIAExtension.InsertOnSubmit(ExtensionSingle);
                                                    dc.SubmitChanges();
                                                }
                                                else
                                                {
                                                    ExtensionBefore = ExtensionSingle.ID;
                                                }

                                                // The after extension for a serial is resolved only
                                                // after the before one has been saved.
                                                var ExtensionSingleAfter = dc.LANTAVIAExtension.SingleOrDefault(a => a.Colspan == ColspanAfter && a.WorkPoint == Info.WERKS);
                                                if (ExtensionSingleAfter == null)
                                                {
                                                    ExtensionAfter = AppConfig.GetGuid();
                                                    ExtensionSingleAfter = new LANTAVIAExtension();
                                                    ExtensionSingleAfter.ID = ExtensionAfter;
                                                    if (Item.SOBKZ_JS == "E")
                                                    {
                                                        // The serial is written into BatchCode on the after
                                                        // extension too, so both sides carry it.
                                                        ExtensionSingleAfter.BatchCode = GERNRITEM.GERNR;
                                                        ExtensionSingleAfter.Version = "";
                                                        ExtensionSingleAfter.Brand = Item.POSNR_JS;
                                                        ExtensionSingleAfter.ProjectCode = Item.VBELN_JS;
                                                    }
                                                    else
                                                    {
                                                        ExtensionSingleAfter.BatchCode = GERNRITEM.GERNR;
                                                        ExtensionSingleAfter.Version = "";
                                                        ExtensionSingleAfter.Brand = "";
                                                        ExtensionSingleAfter.ProjectCode = "";
                                                    }
                                                    ExtensionSingleAfter.cFree1 = "";
                                                    ExtensionSingleAfter.cFree2 = "";
                                                    ExtensionSingleAfter.cFree3 = "";
                                                    ExtensionSingleAfter.cFree4 = "";
                                                    ExtensionSingleAfter.cFree5 = "";
                                                    ExtensionSingleAfter.cFree6 = "";
                                                    ExtensionSingleAfter.cFree7 = "";
                                                    ExtensionSingleAfter.cFree8 = "";
                                                    ExtensionSingleAfter.cFree9 = "";
                                                    ExtensionSingleAfter.cFree10 = "";
                                                    ExtensionSingleAfter.Colspan = ColspanAfter;
                                                    ExtensionSingleAfter.MTIME = DateTime.Now;
                                                    ExtensionSingleAfter.MUSER = "JOB";
                                                    ExtensionSingleAfter.MUSERName = "JOB";
                                                    ExtensionSingleAfter.WorkPoint = Info.WERKS;
                                                    dc.LANTAVIAExtension.InsertOnSubmit(ExtensionSingleAfter);
                                                    dc.SubmitChanges();
                                                }
                                                else
                                                {
                                                    ExtensionAfter = ExtensionSingleAfter.ID;
                                                }

                                                var argSingle = dc.ICSMTDOC.SingleOrDefault(a => a.MTDOCCode == Item.DANJU && a.SAPSequence == Item.POSNR && a.ExtensionID == ExtensionBefore && a.MTDOCType == "1" && a.WorkPoint == Info.WERKS);
                                                if (argSingle == null)
                                                {
                                                    IsNew = true;
                                                    argSingle = new ICSMTDOC();
                                                    argSingle.ID = AppConfig.GetGuid();
                                                    argSingle.MTDOCQuantity = 0;
                                                    argSingle.MTDOCCode = Item.DANJU;
                                                    argSingle.SAPSequence = Item.POSNR;
                                                    argSingle.Sequence = MTDOCSequence.ToString();
                                                    argSingle.MTDOCType = "1";
                                                }
                                                argSingle.DepCode = Info.KOSTL;
                                                argSingle.WHCode = Item.LGORT.Trim();
                                                // Each serial pair moves one unit.
                                                argSingle.Quantity = 1;
                                                argSingle.Amount = 0;
                                                argSingle.Memo = Item.SOBKZ;
                                                argSingle.Status = "2";
                                                argSingle.INVCode = Item.MATNR.TrimStart(new char[] { '0' });
                                                argSingle.SOCode = "";
                                                argSingle.SOSequence = "";
                                                argSingle.CreatePerson = Info.XINGMING;
                                                argSingle.CreateDateTime = Convert.ToDateTime(Info.DATE_C);
                                                argSingle.ExtensionID = ExtensionBefore;
                                                argSingle.MUSER = "JOB";
                                                argSingle.MUSERName = "JOB";
                                                argSingle.MTIME = DateTime.Now;
                                                argSingle.WorkPoint = Info.WERKS;
                                                argSingle.EATTRIBUTE1 = Info.LEIXING;
                                                if (IsNew)
                                                {
                                                    dc.ICSMTDOC.InsertOnSubmit(argSingle);
                                                }
                                                dc.SubmitChanges();

                                                // Reset so the type "2" row's insert depends only on
                                                // its own lookup.
                                                IsNew = false;
                                                var argSingleout = dc.ICSMTDOC.SingleOrDefault(a => a.MTDOCCode == Item.DANJU && a.SAPSequence == Item.POSNR && a.ExtensionID == ExtensionAfter && a.MTDOCType == "2" && a.WorkPoint == Info.WERKS);
                                                if (argSingleout == null)
                                                {
                                                    IsNew = true;
                                                    argSingleout = new ICSMTDOC();
                                                    argSingleout.ID = AppConfig.GetGuid();
                                                    argSingleout.MTDOCQuantity = 0;
                                                    argSingleout.MTDOCCode = Item.DANJU;
                                                    argSingleout.SAPSequence = Item.POSNR;
                                                    argSingleout.Sequence = MTDOCSequence.ToString();
                                                    argSingleout.MTDOCType = "2";
                                                }
                                                argSingleout.DepCode = Info.KOSTL;
                                                argSingleout.WHCode = Item.LGORT.Trim();
                                                argSingleout.Quantity = 1;
                                                argSingleout.Amount = 0;
                                                argSingleout.Memo = Item.SOBKZ_JS;
                                                argSingleout.Status = "2";
                                                // Material stays MATNR on the after row for serials
                                                // as well.
                                                argSingleout.INVCode = Item.MATNR.TrimStart(new char[] { '0' });
                                                argSingleout.SOCode = "";
                                                argSingleout.SOSequence = "";
                                                argSingleout.CreatePerson = Info.XINGMING;
                                                argSingleout.CreateDateTime = Convert.ToDateTime(Info.DATE_C);
                                                argSingleout.ExtensionID = ExtensionAfter;
                                                argSingleout.MUSER = "JOB";
                                                argSingleout.MUSERName = "JOB";
                                                argSingleout.MTIME = DateTime.Now;
                                                argSingleout.WorkPoint = Info.WERKS;
                                                argSingleout.EATTRIBUTE1 = Info.LEIXING;
                                                if (IsNew)
                                                {
                                                    dc.ICSMTDOC.InsertOnSubmit(argSingleout);
                                                }
                                                dc.SubmitChanges();
                                                MTDOCSequence = MTDOCSequence + 10;
                                            }
                                        }
                                    }
                                    dc.Transaction.Commit();
                                    dc.Connection.Close();
                                }
                                catch (Exception ex)
                                {

                                    dc.Transaction.Rollback();
                                    dc.Connection.Close();
                                    var Str = Info.DANJU;
                                    ser = new SAPGetDocInfoZS.ZWMS_SK_WS_HEAD();
                                    P_YB = new SAPGetDocInfoZS.ZWMS_SK_WS_HEAD1();
                                    P_YB.DANJU = Str;
                                    P_YB.CHG_DATE = "";
                                    P_YB.SET_NOTMODIFY = "";
                                    P_YB.CLEAR_NOTMODIFY = "X";
                                    P_YB.WERKS = dr["WorkPointCode"].ToString();
                                    P_YB.Z_HEAD = new SAPGetDocInfoZS.ZWMS_SK_HEAD[1];
                                    P_YB.Z_ITEM = new SAPGetDocInfoZS.ZWEBSERVICE_ITEM[1];
                                    P_YB.Z_GERNR = new SAPGetDocInfoZS.ZWEBS_GERNR[1];
                                    ser.Timeout = 300000;
                                    ser.CallZWMS_SK_WS_HEAD(P_YB);
                                    DiscardPendingChanges(dc);
                                    log.Error(ex.ToString());
                                }
                            }

                            //2非货物移动（包括其他出入库） 对应检验批单据类型09，10
                            IEnumerable<SAPGetDocInfoZS.ZWMS_SK_HEAD> QITA = listHead.Where(a => a.LEIXING == "09" || a.LEIXING == "10");
                            foreach (var Info in QITA)
                            {
                                try
                                {
                                    if (dc.Connection.State == System.Data.ConnectionState.Open)
                                    {
                                        dc.Connection.Close();
                                    }
                                    dc.Connection.Open();
                                    dc.Transaction = dc.Connection.BeginTransaction();

                                    IEnumerable<SAPGetDocInfoZS.ZWEBSERVICE_ITEM> EnumerableChild = (listItem.Where(a => a.DANJU == Info.DANJU));

                                    // One counter serves both tables and both branches; since a
                                    // document writes to a single table, its lines there are
                                    // numbered in steps of 10 from 10.
                                    int Sequence = 10;
                                    foreach (SAPGetDocInfoZS.ZWEBSERVICE_ITEM Item in EnumerableChild)
                                    {
                                        if (Item.SERNP != "ZS01")
                                        {
                                            string ExtensionID = "";
                                            bool IsNew = false;
                                            string Colspan = "";
                                            if (Item.SOBKZ == "E")
                                            {
                                                Colspan = Item.VBELN_VA + "~~~" + Item.POSNR_VA + "~~~~~~~~~~";
                                            }
                                            else
                                            {
                                                Colspan = "~~~~~~~~~~~~~";
                                            }

                                            var ExtensionSingle = dc.LANTAVIAExtension.SingleOrDefault(a => a.Colspan == Colspan && a.WorkPoint == Info.WERKS);
                                            if (ExtensionSingle == null)
                                            {
                                                ExtensionID = AppConfig.GetGuid();
                                                ExtensionSingle = new LANTAVIAExtension();
                                                ExtensionSingle.ID = ExtensionID;
                                                if (Item.SOBKZ == "E")
                                                {
                                                    ExtensionSingle.BatchCode = "";
                                                    ExtensionSingle.Version = "";
                                                    ExtensionSingle.Brand = Item.POSNR_VA;
                                                    ExtensionSingle.ProjectCode = Item.VBELN_VA;
                                                }
                                                else
                                                {
                                                    ExtensionSingle.BatchCode = "";
                                                    ExtensionSingle.Version = "";
                                                    ExtensionSingle.Brand = "";
                                                    ExtensionSingle.ProjectCode = "";
                                                }
                                                ExtensionSingle.cFree1 = "";
                                                ExtensionSingle.cFree2 = "";
                                                ExtensionSingle.cFree3 = "";
                                                ExtensionSingle.cFree4 = "";
                                                ExtensionSingle.cFree5 = "";
                                                ExtensionSingle.cFree6 = "";
                                                ExtensionSingle.cFree7 = "";
                                                ExtensionSingle.cFree8 = "";
                                                ExtensionSingle.cFree9 = "";
                                                ExtensionSingle.cFree10 = "";
                                                ExtensionSingle.Colspan = Colspan;
                                                ExtensionSingle.MTIME = DateTime.Now;
                                                ExtensionSingle.MUSER = "JOB";
                                                ExtensionSingle.MUSERName = "JOB";
                                                ExtensionSingle.WorkPoint = Info.WERKS;
                                                dc.LANTAVIAExtension.InsertOnSubmit(ExtensionSingle);
                                                dc.SubmitChanges();
                                            }
                                            else
                                            {
                                                ExtensionID = ExtensionSingle.ID;
                                            }
                                            // Any code in this group other than "09" is stored as
                                            // a receipt.
                                            if (Info.LEIXING == "09")
                                            {
                                                // Issue lines are keyed by OutCode, ERP item,
                                                // extension and plant.
                                                var argSingle = dc.LANTAVIAOtherOut.SingleOrDefault(a => a.OutCode == Item.DANJU && a.SAPSequence == Item.POSNR
                                             && a.ExtensionID == ExtensionID && a.WorkPoint == Info.WERKS);
                                                if (argSingle == null)
                                                {
                                                    IsNew = true;
                                                    argSingle = new LANTAVIAOtherOut();
                                                    argSingle.ID = AppConfig.GetGuid();
                                                    // OutQuantity starts at 0 for new lines and is kept
                                                    // on re-import.
                                                    argSingle.OutQuantity = 0;
                                                    argSingle.OutCode = Item.DANJU;
                                                    argSingle.SAPSequence = Item.POSNR;
                                                    argSingle.Sequence = Sequence.ToString();
                                                    argSingle.InvCode = Item.MATNR.TrimStart(new char[] { '0' });
                                                    argSingle.MUSER = "JOB";
                                                }
                                                argSingle.WorkPoint = Info.WERKS;
                                                argSingle.CreatePerson = Info.XINGMING;
                                                argSingle.CreateDateTime = Convert.ToDateTime(Info.DATE_C);
                                                // Quantity is refreshed from LINGYSL on each import.
                                                argSingle.Quantity = Item.LINGYSL;
                                                argSingle.Amount = 0;
                                                argSingle.WHCode = Item.LGORT.Trim();
                                                // Lines from this group are stored with Status "1",
                                                // unlike the "2" used by most of the other groups.
                                                argSingle.Status = "1";
                                                argSingle.MUSERName = "JOB";
                                                argSingle.MTIME = DateTime.Now;
                                                argSingle.ExtensionID = ExtensionID;
                                                // OrderType, TypeDescribe and CostCenter keep the
                                                // header's LEIXING, MIAOSHU and KOSTL.
                                                argSingle.OrderType = Info.LEIXING;
                                                argSingle.TypeDescribe = Info.MIAOSHU;
                                                argSingle.CostCenter = Info.KOSTL;
                                                argSingle.Remarks = Info.BEIZHU;
                                                // PERNR goes to PersonNumber.
                                                argSingle.PersonNumber = Info.PERNR;
                                                argSingle.InvDescribe = Item.MAKTX;
                                                argSingle.Unit = Item.MEINS;
                                                argSingle.StockIndicator = Item.SOBKZ;
                                                argSingle.IsSerialNumber = Item.SERNP;
                                                // Only issues store TEST3 in EATTRIBUTE1.
                                                argSingle.EATTRIBUTE1 = Info.TEST3;
                                                if (IsNew)
                                                {
                                                    dc.LANTAVIAOtherOut.InsertOnSubmit(argSingle);
                                                }
                                                dc.SubmitChanges();
                                                Sequence = Sequence + 10;
                                            }
                                            else
                                            {
                                                // Receipt lines are keyed by InCode, ERP item,
                                                // extension and plant; a type "10" document lands
                                                // here.
                                                var argSingle = dc.LANTAVIAOtherIn.SingleOrDefault(a => a.InCode == Item.DANJU && a.SAPSequence == Item.POSNR
                                           && a.ExtensionID == ExtensionID && a.WorkPoint == Info.WERKS);
                                                if (argSingle == null)
                                                {
                                                    IsNew = true;
                                                    argSingle = new BrilaTro.Frame.Data.Entity.LANTAVIAOtherIn();
                                                    argSingle.ID = AppConfig.GetGuid();
                                                    // InQuantity starts at 0 for new receipt lines only.
                                                    argSingle.InQuantity = 0;
                                                    argSingle.InCode = Item.DANJU;
                                                    argSingle.Sequence = Sequence.ToString();
                                                    argSingle.SAPSequence = Item.POSNR;
                                                    argSingle.InvCode = Item.MATNR.TrimStart(new char[] { '0' });
                                                    argSingle.MUSER = "JOB";
                                                }
                                                argSingle.WorkPoint = Info.WERKS;
                                                argSingle.CreatePerson = Info.XINGMING;
                                                argSingle.CreateDateTime = Convert.ToDateTime(Info.DATE_C);
                                                argSingle.Quantity = Item.LINGYSL;
                                                argSingle.Amount = 0;
                                                argSingle.WHCode = Item.LGORT.Trim();
                                                argSingle.Status = "1";
                                                argSingle.MUSERName = "JOB";
                                                argSingle.MTIME = DateTime.Now;
                                                argSingle.ExtensionID = ExtensionID;
                                                argSingle.OrderType = Info.LEIXING;
                                                argSingle.TypeDescribe = Info.MIAOSHU;
                                                argSingle.CostCenter = Info.KOSTL;
                                                argSingle.Remarks = Info.BEIZHU;
                                                argSingle.PersonNumber = Info.PERNR;
                                                argSingle.InvDescribe = Item.MAKTX;
                                                argSingle.Unit = Item.MEINS;
                                                argSingle.StockIndicator = Item.SOBKZ;
                                                argSingle.IsSerialNumber = Item.SERNP;
                                                if (IsNew)
                                                {
                                                    dc.LANTAVIAOtherIn.InsertOnSubmit(argSingle);
                                                }
                                                dc.SubmitChanges();
                                                Sequence = Sequence + 10;
                                            }
                                        }
                                        else
                                        {
                                            // Each serial row of the document gives one issue or
                                            // receipt line with quantity 1, chosen by the same
                                            // LEIXING test.
                                            IEnumerable<SAPGetDocInfoZS.ZWEBS_GERNR> EnumerableChildGERNR = (listGERNR.Where(a => a.DANJU == Item.DANJU));
                                            foreach (SAPGetDocInfoZS.ZWEBS_GERNR GERNRITEM in EnumerableChildGERNR)
                                            {
                                                string ExtensionID = "";
                                                bool IsNew = false;
                                                string Colspan = "";
                                                if (Item.SOBKZ == "E")
                                                {
                                                    Colspan = Item.VBELN_VA + "~" + GERNRITEM.GERNR + "~~" + Item.POSNR_VA + "~~~~~~~~~~";
                                                }
                                                else
                                                {
                                                    Colspan = "~" + GERNRITEM.GERNR + "~~~~~~~~~~~~";
                                                }

                                                var ExtensionSingle = dc.LANTAVIAExtension.SingleOrDefault(a => a.Colspan == Colspan && a.WorkPoint == Info.WERKS);
                                                if (ExtensionSingle == null)
                                                {
                                                    ExtensionID = AppConfig.GetGuid();
                                                    ExtensionSingle = new LANTAVIAExtension();
                                                    ExtensionSingle.ID = ExtensionID;
                                                    if (Item.SOBKZ == "E")
                                                    {
                                                        ExtensionSingle.BatchCode = GERNRITEM.GERNR;
                                                        ExtensionSingle.Version = "";
                                                        ExtensionSingle.Brand = Item.POSNR_VA;
                                                        ExtensionSingle.ProjectCode = Item.VBELN_VA;
                                                    }
                                                    else
                                                    {
                                                        ExtensionSingle.BatchCode = GERNRITEM.GERNR;
                                                        ExtensionSingle.Version = "";
                                                        ExtensionSingle.Brand = "";
                                                        ExtensionSingle.ProjectCode = "";
                                                    }
                                                    ExtensionSingle.cFree1 = "";
                                                    ExtensionSingle.cFree2 = "";
                                                    ExtensionSingle.cFree3 = "";
                                                    ExtensionSingle.cFree4 = "";
                                                    ExtensionSingle.cFree5 = "";
                                                    ExtensionSingle.cFree6 = "";
                                                    ExtensionSingle.cFree7 = "";
                                                    ExtensionSingle.cFree8 = "";
                                                    ExtensionSingle.cFree9 = "";
                                                    ExtensionSingle.cFree10 = "";
                                                    ExtensionSingle.Colspan = Colspan;
                                                    ExtensionSingle.MTIME = DateTime.Now;
                                                    ExtensionSingle.MUSER = "JOB";
                                                    ExtensionSingle.MUSERName = "JOB";
                                                    ExtensionSingle.WorkPoint = Info.WERKS;
                                                    dc.LANTAVIAExtension.InsertOnSubmit(ExtensionSingle);
                                                    dc.SubmitChanges();
                                                }
                                                else
                                                {
                                                    ExtensionID = ExtensionSingle.ID;
                                                }
                                                // The table is chosen per serial by the header's
                                                // LEIXING, so every serial of the document goes to
                                                // the same table as its non-serial lines.
                                                if (Info.LEIXING == "09")
                                                {
                                                    var argSingle = dc.LANTAVIAOtherOut.SingleOrDefault(a => a.OutCode == Item.DANJU && a.SAPSequence == Item.POSNR
                                                                  && a.ExtensionID == ExtensionID && a.WorkPoint == Info.WERKS);
                                                    if (argSingle == null)
                                                    {
                                                        IsNew = true;
                                                        argSingle = new LANTAVIAOtherOut();
                                                        argSingle.ID = AppConfig.GetGuid();
                                                        argSingle.OutQuantity = 0;
                                                        argSingle.OutCode = Item.DANJU;
                                                        argSingle.SAPSequence = Item.POSNR;
                                                        // Serial issue lines take the next number from the
                                                        // shared counter.
                                                        argSingle.Sequence = Sequence.ToString();
                                                        argSingle.InvCode = Item.MATNR.TrimStart(new char[] { '0' });
                                                        argSingle.MUSER = "JOB";
                                                    }
                                                    argSingle.WorkPoint = Info.WERKS;
                                                    argSingle.CreatePerson = Info.XINGMING;
                                                    argSingle.CreateDateTime = Convert.ToDateTime(Info.DATE_C);
                                                    argSingle.Quantity = 1;
                                                    argSingle.Amount = 0;
                                                    argSingle.WHCode = Item.LGORT.Trim();
                                                    argSingle.Status = "1";
                                                    argSingle.MUSERName = "JOB";
                                                    argSingle.MTIME = DateTime.Now;
                                                    argSingle.ExtensionID = ExtensionID;
                                                    argSingle.OrderType = Info.LEIXING;
                                                    argSingle.TypeDescribe = Info.MIAOSHU;
                                                    argSingle.CostCenter = Info.KOSTL;
                                                    argSingle.Remarks = Info.BEIZHU;
                                                    argSingle.PersonNumber = Info.PERNR;
                                                    argSingle.InvDescribe = Item.MAKTX;
                                                    argSingle.Unit = Item.MEINS;
                                                    argSingle.StockIndicator = Item.SOBKZ;
                                                    argSingle.IsSerialNumber = Item.SERNP;
                                                    // The serial issue line also takes TEST3, as the
                                                    // non-serial one does.
                                                    argSingle.EATTRIBUTE1 = Info.TEST3;
                                                    if (IsNew)
                                                    {
                                                        dc.LANTAVIAOtherOut.InsertOnSubmit(argSingle);
                                                    }
                                                    dc.SubmitChanges();
                                                    Sequence = Sequence + 10;
                                                }
                                                else
                                                {
                                                    var argSingle = dc.LANTAVIAOtherIn.SingleOrDefault(a => a.InCode == Item.DANJU && a.SAPSequence == Item.POSNR
                                                && a.ExtensionID == ExtensionID && a.WorkPoint == Info.WERKS);
                                                    if (argSingle == null)
                                                    {
                                                        IsNew = true;
                                                        argSingle = new BrilaTro.Frame.Data.Entity.LANTAVIAOtherIn();
                                                        argSingle.ID = AppConfig.GetGuid();
                                                        argSingle.InQuantity = 0;
                                                        argSingle.InCode = Item.DANJU;
                                                        argSingle.Sequence = Sequence.ToString();
                                                        argSingle.SAPSequence = Item.POSNR;
                                                        argSingle.InvCode = Item.MATNR.TrimStart(new char[] { '0' });
                                                        argSingle.MUSER = "JOB";
                                                    }
                                                    argSingle.WorkPoint = Info.WERKS;
                                                    argSingle.CreatePerson = Info.XINGMING;
                                                    argSingle.CreateDateTime = Convert.ToDateTime(Info.DATE_C);
                                                    argSingle.Quantity = 1;
                                                    argSingle.Amount = 0;
                                                    argSingle.WHCode = Item.LGORT.Trim();
                                                    argSingle.Status = "1";
                                                    argSingle.MUSERName = "JOB";
                                                    argSingle.MTIME = DateTime.Now;
                                                    argSingle.ExtensionID = ExtensionID;
                                                    argSingle.OrderType = Info.LEIXING;
                                                    argSingle.TypeDescribe = Info.MIAOSHU;
                                                    argSingle.CostCenter = Info.KOSTL;
                                                    argSingle.Remarks = Info.BEIZHU;
                                                    argSingle.PersonNumber = Info.PERNR;
                                                    argSingle.InvDescribe = Item.MAKTX;
                                                    argSingle.Unit = Item.MEINS;
                                                    argSingle.StockIndicator = Item.SOBKZ;
                                                    argSingle.IsSerialNumber = Item.SERNP;
                                                    if (IsNew)
                                                    {
                                                        dc.LANTAVIAOtherIn.InsertOnSubmit(argSingle);
                                                    }
                                                    dc.SubmitChanges();
                                                    Sequence = Sequence + 10;
                                                }
                                            }
                                        }
                                    }
                                    dc.Transaction.Commit();
                                    dc.Connection.Close();
                                }
                                catch (Exception ex)
                                {

                                    dc.Transaction.Rollback();
                                    dc.Connection.Close();
                                    var Str = Info.DANJU;
                                    ser = new SAPGetDocInfoZS.ZWMS_SK_WS_HEAD();
                                    P_YB = new SAPGetDocInfoZS.ZWMS_SK_WS_HEAD1();
                                    P_YB.DANJU = Str;
                                    P_YB.CHG_DATE = "";
                                    P_YB.SET_NOTMODIFY = "";
                                    P_YB.CLEAR_NOTMODIFY = "X";
                                    P_YB.WERKS = dr["WorkPointCode"].ToString();
                                    P_YB.Z_HEAD = new SAPGetDocInfoZS.ZWMS_SK_HEAD[1];
                                    P_YB.Z_ITEM = new SAPGetDocInfoZS.ZWEBSERVICE_ITEM[1];
                                    P_YB.Z_GERNR = new SAPGetDocInfoZS.ZWEBS_GERNR[1];
                                    ser.Timeout = 300000;
                                    // The flag call for a failed issue or receipt document is the
                                    // same as in every other group.
                                    ser.CallZWMS_SK_WS_HEAD(P_YB);
                                    DiscardPendingChanges(dc);
                                    log.Error(ex.ToString());
                                }
                            }
                        }
                    }
                    catch (Exception ex)
                    {
                        // This catches failures outside a single document's transaction, such as a
                        // failed fetch, and ends processing of the remaining plants for this run.
                        log.Error(ex.Message);
                    }
                }
            }
            catch (Exception ex)
            {
                // Catches failures from before the data context is created, and anything thrown
                // while creating or disposing it, and logs them with the full ToString text.
                log.Error(ex.ToString());
            }
        }

        /// <summary>
        /// Drops inserts and edits still pending in the context after a document's transaction
        /// was rolled back, so they are not sent again with the next document.
        /// </summary>
        private static void DiscardPendingChanges(DataContext dc)
        {
            // GetChangeSet lists what the context would send on the next SubmitChanges. After a
            // failed document it holds only what that document left pending, because each
            // successful SubmitChanges empties it.
            ChangeSet changes = dc.GetChangeSet();
            foreach (object entity in changes.Inserts)
            {
                // Calling DeleteOnSubmit on an entity that is still only pending insertion cancels
                // the insert instead of queuing a delete, so these objects are simply dropped from
                // the context.
                dc.GetTable(entity.GetType()).DeleteOnSubmit(entity);
            }
            // Clearing the transaction first keeps the refresh below, and later queries, from
            // running under the transaction that was just rolled back.
            dc.Transaction = null;
            // Changed but unsaved entities are reloaded from the database, overwriting their
            // in-memory values, so their edits are not sent with the next document. The context
            // opens a connection of its own for this, since the caller closed the shared one
            // beforehand.
            dc.Refresh(RefreshMode.OverwriteCurrentValues, changes.Updates);
        }

        #region 接口调用
        /// <summary>
        /// Posts jsonParam as the JSON body using HTTP basic authentication and returns the raw
        /// response body. It is not called within this class.
        /// </summary>
        public static string RestFulGet(string jsonParam, string url)
        {
            // The try covers client setup and the request; anything thrown is rethrown below as a
            // new exception that carries only the message, so the original stack trace is not
            // kept.
            try
            {
                string UserName = "YOUR_USERNAME";
                string Password = "YOUR_PASSWORD";
                // A new client is created on each call with the full url, so nothing is shared
                // between calls.
                RestClient client = new RestClient(url);
                // Basic authentication adds an Authorization header built from the fixed user name
                // and password to the request.
                client.Authenticator = new HttpBasicAuthenticator(UserName, Password);
                // The request names no resource, so it is sent to the client's url as given.
                var request = new RestRequest(Method.POST);
                // Accept asks for a JSON response; Cache-Control: no-cache asks intermediaries not
                // to answer from a cache.
                request.AddHeader("Accept", "application/json");
                request.AddHeader("Cache-Control", "no-cache");
                request.AddHeader("Content-Type", "application/json");
                // In RestSharp, a RequestBody parameter uses its name as the body's content type,
                // so jsonParam is sent unchanged as the JSON body.
                request.AddParameter("application/json", jsonParam, ParameterType.RequestBody);
                // Execute does not throw on HTTP error statuses. A failed call returns an error
                // body or an empty Content, which the caller has to check.
                IRestResponse response = client.Execute(request);
                // Only the body text is returned; the HTTP status code and headers are dropped.
                return response.Content;
            }
            catch (Exception ex)
            {
                // Any transport exception is wrapped with a fixed message, and the original
                // message is appended.
                throw new Exception("货柜传输检验批接口调用失败," + ex.Message);
            }
        }

        /// <summary>
        /// A single static lock object shared by all instances of the job class.
        /// </summary>
        private static object key = new object();
        /// <summary>
        /// GetCurrentMethod in a static field initializer returns the type initializer, whose
        /// DeclaringType is this class, so the logger is named after ICSSAPDocGet and shared by all
        /// instances.
        /// </summary>
        private static readonly ILog log = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

        /// <summary>
        /// Shape of an error and row result. It is not used within this class.
        /// </summary>
        public class ICSHGResult
        {
            /// <summary>
            /// These are auto-properties with no initializer, so both error strings and both row
            /// lists start as null until a caller assigns them.
            /// </summary>
            public string PrimaryError { get; set; }
            public string SecondaryError { get; set; }
            public List<string> MasterRow { get; set; }
            public List<string> SlaveRow { get; set; }
        }
        #endregion
    }
}
