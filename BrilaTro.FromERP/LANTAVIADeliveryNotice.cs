/*
 * Pulls quality inspection lots from an SAP web service for every plant row returned by GetERPDB
 * and writes each lot's item lines into LANTAVIADeliveryNotice, creating or reusing a shared
 * LANTAVIAExtension record per special-stock key. Quartz calls Execute(context), which serializes runs
 * behind a static lock and hands off to the parameterless Execute. That method opens one
 * connection and one transaction, makes one SAP call per plant, and upserts extensions and notices
 * row by row. Everything is committed only after all plants succeed; any exception rolls back the
 * whole run and is logged rather than rethrown.
 */
using BrilaTro.FromERP.SAPGetChkDocInfoZS;
using BrilaTro.Frame.Data.Entity;
using AppConfig = BrilaTro.Base.Config.AppConfig;
using log4net;
using log4net.Config;
using Newtonsoft.Json;
using Quartz;
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Reflection;

namespace BrilaTro.FromERP
{
    public class LANTAVIADeliveryNotice : IJob
    {
        /// <summary>
        /// Static, so it is shared by every instance of this job class in the process, which keeps
        /// two triggers from importing at the same time.
        /// </summary>
        static object key = new object();

        /// <summary>
        /// Quartz entry point; the lock makes overlapping fires wait instead of running in
        /// parallel, and the catch keeps exceptions from reaching the scheduler.
        /// </summary>
        public void Execute(IJobExecutionContext context)
        {
            try
            {
                lock (key)
                {
                    log.Info("开始……………………………………………………………………");
                    Execute();
                    log.Info("结束……………………………………………………………………");
                }
            }
            catch (Exception ex)
            {
                log.Error(ex.ToString());

            }

        }


        /// <summary>
        /// Logger named after the declaring type, shared by both Execute overloads.
        /// </summary>
        private static ILog log = LogManager.GetLogger(System.Reflection.MethodBase.GetCurrentMethod().DeclaringType);

        /// <summary>
        /// Does the import; the outer try only sees failures before or around the transaction, such
        /// as reading config or opening the connection, because the inner catch handles errors
        /// inside it.
        /// </summary>
        public void Execute()
        {
            try
            {


                string ConnString = LANTAVIAHelper.GetConnectString();
                string ConName = this.GetType().Namespace;
                string WH = LANTAVIAHelper.GetConfigString()["WHCode"];
                // Date and DocNo choose the SAP query mode; an empty value means that mode is not
                // requested.
                string date = LANTAVIAHelper.GetConfigString()["Date"];
                string NO = LANTAVIAHelper.GetConfigString()["DocNo"];
                // Holds the lot number of the item being processed, so the last lot reached is
                // still known when the inner catch runs.
                string PRUEFLOS = "";
                // Each row is one plant; its WorkPointCode becomes the WERKS of one SAP request.
                DataTable dt = BrilaTro.FromERP.LANTAVIAHelper.GetERPDB(ConnString);
                using (FramDataContext de = new FramDataContext(ConnString))
                {
                    
                    // The connection is opened by hand so the transaction can be attached to the
                    // context; every SubmitChanges below then runs inside it.
                    de.Connection.Open();
                    // 在这个Connection上启动一个事务
                    de.Transaction = de.Connection.BeginTransaction();
                    try
                    {


                        foreach (DataRow dr in dt.Rows)
                        {


                            ZWMS_SK_WS_CHECK webService = new ZWMS_SK_WS_CHECK();
                            ZWMS_SK_WS_CHECK1 request = new ZWMS_SK_WS_CHECK1();
                            #region 组装入参

                            // These checks run in order, so when both DocNo and Date are set the
                            // date branch runs last and clears PRUEFLOS, and the query goes by
                            // date.
                            if(NO != "")
                            {
                                request.PRUEFLOS = NO;
                                request.CHG_DATE = "";
                            }
                            if (date != "")
                            {
                                request.PRUEFLOS = "";
                                request.CHG_DATE = date;
                            }
                            if(NO=="" && date=="")
                            {
                                request.PRUEFLOS = "";
                                // With neither value set, the query uses today's date as
                                // year-month-day with zero-padded parts, so month 3 and day 5
                                // become "03" and "05".
                                request.CHG_DATE = DateTime.Now.Year + "-" + DateTime.Now.Month.ToString().PadLeft(2,'0') + "-" + DateTime.Now.Day.ToString().PadLeft(2, '0');
                            }
                            request.WERKS = dr["WorkPointCode"].ToString();
                            request.ZCHECK_HEAD = new ZWMS_SK_CHECK_HEAD[1];
                            request.ZCHECK_ITEM = new ZWMS_SK_CHECK_ITEM[1];




                            #endregion
                            ZWMS_SK_WS_CHECKResponse response = new ZWMS_SK_WS_CHECKResponse();
                            // The timeout is in milliseconds, so 300000 gives SAP five minutes per
                            // plant.
                            webService.Timeout = 300000;
                            response = webService.CallZWMS_SK_WS_CHECK(request);

                            // The full response is logged as JSON before parsing, so the raw SAP
                            // data stays in the log even if a later step throws.
                            log.Info(JsonConvert.SerializeObject(response));


                            List<ZWMS_SK_CHECK_ITEM> ZCHECK_ITEM = new List<ZWMS_SK_CHECK_ITEM>();
                            // AddRange throws on a null item table, which sends the run to the
                            // inner catch and rolls back the plants already imported.
                            ZCHECK_ITEM.AddRange(response.ZCHECK_ITEM);
                            foreach (var HeadInfo in response.ZCHECK_HEAD)
                            {

                                // Numbering starts 10 past the highest Sequence already stored for
                                // the lot and plant (10 for a new lot) and rises by 10 only when a
                                // notice is newly inserted. For example, with 10 stored, items that
                                // are new, then existing, then new get 20 and 30, and the existing
                                // one keeps its stored Sequence.
                                string Sequence = "10";
                                int maxSequence = 0;
                                foreach (string usedSequence in de.LANTAVIADeliveryNotice.Where(a => a.DNCode == HeadInfo.PRUEFLOS && a.WorkPoint == HeadInfo.WERKS).Select(a => a.Sequence).ToList())
                                {
                                    int usedNumber;
                                    if (int.TryParse(usedSequence, out usedNumber) && usedNumber > maxSequence) maxSequence = usedNumber;
                                }
                                if (maxSequence > 0) Sequence = (maxSequence + 10).ToString();
                                foreach (var Item in ZCHECK_ITEM.Where(a => a.PRUEFLOS == HeadInfo.PRUEFLOS))
                                {
                                    PRUEFLOS = Item.PRUEFLOS;
                                    string ExtensionID = "";
                                    bool InAdd = false;
                                    string Colspan = "";
                                    // Only special-stock "E" items carry a sales order and item in
                                    // their key. Every other item shares the all-tilde key, so
                                    // within a plant they all point to one extension record.
                                    if (Item.SOBKZ == "E")//col
                                    {
                                        Colspan = Item.KDAUF + "~~~" + Item.KDPOS + "~~~~~~~~~~";
                                    }
                                    else
                                    {
                                        Colspan = "~~~~~~~~~~~~~";
                                    }
                                    // SingleOrDefault throws if more than one extension row
                                    // already shares this key and plant, which aborts and rolls
                                    // back the run.
                                    LANTAVIAExtension extension = de.LANTAVIAExtension.SingleOrDefault(a => a.Colspan == Colspan && a.WorkPoint == HeadInfo.WERKS);

                                    //判断是否存在然后再搜索
                                    if (extension == null)
                                    {
                                        ExtensionID = AppConfig.AppConfig.GetGuid();
                                        extension = new LANTAVIAExtension();
                                        extension.ID = ExtensionID;
                                        extension.BatchCode = "";
                                        extension.Version = "";

                                        if (Item.SOBKZ == "E")//col
                                        {
                                            extension.Brand = Item.KDPOS;
                                            extension.ProjectCode = Item.KDAUF;
                                        }
                                        else
                                        {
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
                                        extension.WorkPoint = HeadInfo.WERKS;
                                        de.LANTAVIAExtension.InsertOnSubmit(extension);
                                        // Submitting right away puts the new extension row into
                                        // the database inside the transaction, so a later item
                                        // with the same key finds it through the query above
                                        // instead of inserting a duplicate.
                                        de.SubmitChanges();
                                    }
                                    else
                                    {
                                        ExtensionID = extension.ID;
                                    }


                                    // A notice is identified by lot number, material with leading
                                    // zeros removed, and plant. For example, material
                                    // "000000000012345" is matched and stored as "12345".
                                    BrilaTro.Frame.Data.Entity.LANTAVIADeliveryNotice LANTAVIADelivery = de.LANTAVIADeliveryNotice.SingleOrDefault(a => a.DNCode == Item.PRUEFLOS && a.InvCode == Item.MATNR.TrimStart('0') && a.WorkPoint == HeadInfo.WERKS);
                                    if (LANTAVIADelivery == null)
                                    {
                                        // ID, RCVQuantity, DNCode, Sequence and InvCode are set
                                        // only on insert, so a re-import keeps a notice's received
                                        // quantity and position.
                                        InAdd = true;
                                        LANTAVIADelivery = new BrilaTro.Frame.Data.Entity.LANTAVIADeliveryNotice();
                                        LANTAVIADelivery.ID = AppConfig.AppConfig.GetGuid();
                                        LANTAVIADelivery.RCVQuantity = 0;
                                        LANTAVIADelivery.DNCode = Item.PRUEFLOS;
                                        LANTAVIADelivery.Sequence = Sequence;
                                        LANTAVIADelivery.InvCode = Item.MATNR.TrimStart('0');
                                        Sequence = (Convert.ToInt32(Sequence) + 10).ToString();
                                    }

                                    // Everything from here on is overwritten on every run, so
                                    // repeated imports refresh the notice with SAP's latest header
                                    // and item values.
                                    LANTAVIADelivery.VenCode = HeadInfo.LIFNR;
                                    LANTAVIADelivery.DepCode = HeadInfo.NAME1;
                                    LANTAVIADelivery.DNType = "1";
                                    LANTAVIADelivery.WorkPoint = HeadInfo.WERKS;

                                    LANTAVIADelivery.CreatePerson = "JOB";
                                    // VDATUM is parsed with the current culture; a value it cannot
                                    // read throws and rolls back the whole run.
                                    LANTAVIADelivery.CreateDateTime = Convert.ToDateTime(HeadInfo.VDATUM);
                                    LANTAVIADelivery.POID = HeadInfo.AUFNR;
                                    LANTAVIADelivery.DNID = HeadInfo.EBELN;
                                    LANTAVIADelivery.DNDetailID = HeadInfo.EBELP;
                                    LANTAVIADelivery.Quantity = Item.HGMENGE;
                                    LANTAVIADelivery.SAPSequence = Item.L_LME + "";
                                    LANTAVIADelivery.Amount = 0;
                                    LANTAVIADelivery.WHCode = Item.LGORT.Trim();
                                    LANTAVIADelivery.Status = "2";
                                    LANTAVIADelivery.EATTRIBUTE1 = Item.MEMO;
                                    LANTAVIADelivery.MUSER = "JOB";
                                    LANTAVIADelivery.MUSERName = "JOB";
                                    LANTAVIADelivery.MTIME = DateTime.Now;
                                    LANTAVIADelivery.ExtensionID = ExtensionID;
                                    LANTAVIADelivery.InspectionType = HeadInfo.ART;
                                    LANTAVIADelivery.InvoDescribe = Item.MAKTX;
                                    LANTAVIADelivery.Unity = Item.MEINS;
                                    LANTAVIADelivery.StockIndicator = Item.SOBKZ;
                                    LANTAVIADelivery.DepositArea = Item.LTKZA;
                                    LANTAVIADelivery.ModificationDate = HeadInfo.TEST1;
                                    LANTAVIADelivery.TrackingNumber = HeadInfo.TEST2;
                                    LANTAVIADelivery.NonconformingForm = HeadInfo.TEST3;
                                    LANTAVIADelivery.EATTRIBUTE2 = HeadInfo.TEST4;
                                    if (InAdd)
                                    {
                                        de.LANTAVIADeliveryNotice.InsertOnSubmit(LANTAVIADelivery);
                                    }

                                    // Each item is submitted on its own but stays uncommitted
                                    // until the transaction commits.
                                    de.SubmitChanges();


                                }


                            }

                        }

                        // A single commit after all plants makes the import all-or-nothing across
                        // plants.
                        de.Transaction.Commit();
                    }
                    catch (Exception ex)
                    {
                        // The transaction is rolled back before logging, so no partial lots or
                        // extensions remain from this run.
                        de.Transaction.Rollback();
                        log.Error(ex.ToString());


                    }
                }

            }
            catch (Exception ex)
            {
                log.Error(ex.ToString());
            }



        }


    }
}
