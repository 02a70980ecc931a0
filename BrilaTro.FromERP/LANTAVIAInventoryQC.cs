/*
 * Scheduled job that pulls material records for each configured work point from the ZWMS_SK_MARA
 * service and inserts into LANTAVIAInventory and LANTAVIAInventoryDetail the ones not already
 * stored. Execute(IJobExecutionContext) serializes runs with a static lock and calls Execute().
 * Execute() reads the connection and filter settings through LANTAVIAHelper, then loops over the
 * work-point table. All work points share one database transaction, in which each point's new rows
 * are submitted in turn. A failure anywhere rolls back every point, and rows already in the
 * database are not modified.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.Design;
using System.Data;
using System.Linq;
using BrilaTro.Frame.Data.Entity;
using BrilaTro.FromERP.SAPGetINVZS;
using Quartz;


namespace BrilaTro.FromERP
{
    /// <summary>
    ///物料信息
    /// </summary>
    public class LANTAVIAInventoryQC : IJob
    {
        /// <summary>
        /// Static, so it is shared by every instance and runs of this job class within one process
        /// never overlap, even if the scheduler fires again before a run ends.
        /// </summary>
        static object key = new object();
        static log4net.ILog log = log4net.LogManager.GetLogger(System.Reflection.MethodBase.GetCurrentMethod().DeclaringType);
        /// <summary>
        /// Quartz entry point. Exceptions are logged and swallowed here, so the scheduler sees
        /// every run as finished normally.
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

        public void Execute()
        {
            try
            {
                string connectstring = LANTAVIAHelper.GetConnectString();
                // WHCode and Date decide which filter is sent to the service; see the branches
                // below.
                string WHCode = LANTAVIAHelper.GetConfigString()["WHCode"];
                string Date = LANTAVIAHelper.GetConfigString()["Date"];
                // Each row of this table is one work point, read from its WorkPointCode column,
                // and leads to one service call and one submit.
                DataTable configTable = LANTAVIAHelper.GetERPDB(connectstring);
                using (FramDataContext dbc = new FramDataContext(connectstring))
                {
                    dbc.Connection.Open();
                    // One transaction spans the whole loop, so rows submitted for earlier work
                    // points are kept only if every later work point also succeeds.
                    dbc.Transaction = dbc.Connection.BeginTransaction();
                    try
                    {
                        foreach (DataRow configRow in configTable.Rows)
                        {
                            SAPGetINVZS.ZWMS_SK_MARA SAPMARA = new ZWMS_SK_MARA();
                            SAPGetINVZS.ZWMS_SK_MARA1 SAPMARA1 = new ZWMS_SK_MARA1();
                            if (WHCode != "")
                            {
                                SAPMARA1.LGORT = WHCode;
                                SAPMARA1.CHG_DATE = "";
                            }
                            // Date is checked after WHCode and overwrites it, so when both are set
                            // the request carries the date and an empty warehouse.
                            if (Date != "")
                            {
                                SAPMARA1.LGORT = "";
                                SAPMARA1.CHG_DATE = Date;
                            }
                            // With neither setting, the request asks for today's date as
                            // year-month-day with month and day zero-padded; month 3 and day 7
                            // become "03" and "07".
                            if (WHCode == "" && Date == "")
                            {
                                SAPMARA1.LGORT = "";
                                SAPMARA1.CHG_DATE = DateTime.Now.Year + "-" + DateTime.Now.Month.ToString().PadLeft(2, '0') + "-" + DateTime.Now.Day.ToString().PadLeft(2, '0');
                            }
                            SAPMARA1.WERKS = configRow["WorkPointCode"].ToString();
                            // The request table gets a single empty slot; the rows processed below
                            // come from the response's own T_MARA.
                            SAPMARA1.T_MARA = new ZWMS_MARA[1];
                            ZWMS_SK_MARAResponse MARARESPONSE = new ZWMS_SK_MARAResponse();
                            List<BrilaTro.Frame.Data.Entity.LANTAVIAInventory> LANTAVIAInventoryList = new List<BrilaTro.Frame.Data.Entity.LANTAVIAInventory>();
                            List<BrilaTro.Frame.Data.Entity.LANTAVIAInventoryDetail> LANTAVIAInventoryDetailList = new List<BrilaTro.Frame.Data.Entity.LANTAVIAInventoryDetail>();

                            // Set before the call so that it governs this request.
                            SAPMARA.Timeout = 300000;
                            MARARESPONSE = SAPMARA.CallZWMS_SK_MARA(SAPMARA1);
                            foreach (var item in MARARESPONSE.T_MARA)
                            {
                                // Leading zeros are stripped, so "000123" is stored and matched as
                                // "123"; the same trimmed code is used in the lookups and the
                                // inserts.
                                string invCode = item.MATNR.TrimStart('0');
                                // Checks the database first, then rows queued earlier for this
                                // work point, so a material repeated in one response is queued
                                // once. SingleOrDefault throws if the database already holds two
                                // matching rows, and that rolls back the whole run.
                                LANTAVIAInventory linv = dbc.LANTAVIAInventory.SingleOrDefault(a => a.InvCode == invCode && a.WorkPoint == item.WERKS)
                                    ?? LANTAVIAInventoryList.FirstOrDefault(a => a.InvCode == invCode && a.WorkPoint == item.WERKS);
                                // Only unseen materials get a new row; a found row is left
                                // unchanged.
                                if (linv == null)
                                {
                                    linv = new LANTAVIAInventory();
                                    linv.ID = BrilaTro.Base.Config.AppConfig.AppConfig.GetGuid();
                                    linv.MUSER = "JOB";
                                    linv.MUSERName = "JOB";
                                    linv.WorkPoint = item.WERKS;
                                    linv.InvCode = item.MATNR.TrimStart('0');

                                    linv.InvName = item.MAKTX;
                                    linv.InvDesc = item.DESCR;
                                    linv.InvStd = "";
                                    linv.InvUnit = item.MEINS;
                                    linv.ClassCode = item.MATKL;
                                    linv.ClassName = item.EXTWG;
                                    linv.InvRate = item.NTGEW;
                                    linv.InvBrand = item.MTART;
                                    linv.MTIME = DateTime.Now;

                                    linv.DrawingNo = item.TEST1;
                                    linv.Version = item.TEST2;



                                    LANTAVIAInventoryList.Add(linv);
                                }

                                // Detail rows are keyed by work point, trimmed material code and
                                // warehouse. A material in three warehouses gets three rows, and a
                                // key that is already stored or already queued is skipped.
                                if (dbc.LANTAVIAInventoryDetail.Any(d => d.WorkPoint == item.WERKS && d.INVCode == invCode && d.WHCode == item.LGORT)
                                    || LANTAVIAInventoryDetailList.Any(d => d.WorkPoint == item.WERKS && d.INVCode == invCode && d.WHCode == item.LGORT))
                                    continue;
                                LANTAVIAInventoryDetail linvDetail = new LANTAVIAInventoryDetail();
                                linvDetail.ID = BrilaTro.Base.Config.AppConfig.AppConfig.GetGuid();
                                linvDetail.MUSER = "JOB";
                                linvDetail.MUSERNAME = "JOB";
                                linvDetail.WorkPoint = item.WERKS;
                                linvDetail.INVCode = item.MATNR.TrimStart('0');
                                linvDetail.WHCode = item.LGORT;
                                linvDetail.LocationCode = item.LTKZA;
                                linvDetail.MTIME = DateTime.Now;
                                LANTAVIAInventoryDetailList.Add(linvDetail);
                            }

                            // Queued rows are submitted per work point inside the open
                            // transaction, so lookups for later work points find them in the
                            // database.
                            dbc.LANTAVIAInventory.InsertAllOnSubmit(LANTAVIAInventoryList);
                            dbc.LANTAVIAInventoryDetail.InsertAllOnSubmit(LANTAVIAInventoryDetailList);
                            dbc.SubmitChanges();
                        }
                        dbc.Transaction.Commit();
                    }
                    catch (Exception ex)
                    {
                        // A failure in any work point undoes everything submitted in this run; the
                        // error is logged and not rethrown.
                        dbc.Transaction.Rollback();
                        log.Error(ex.ToString());
                    }
                }
            }
            catch (Exception ex)
            {
                // Catches failures before the transaction starts, such as reading settings,
                // loading the work-point table or opening the connection.
                log.Error(ex.ToString());
            }
        }
    }
}
