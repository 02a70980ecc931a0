/*
 * Pulls material master data from the ERP web service for every plant and mirrors it into the
 * local LANTAVIAInventory and LANTAVIAInventoryDetail tables. The Quartz entry point takes a process-wide
 * lock and calls the parameterless Execute. That method reads the connection string, the filter
 * settings and the plant list. It then opens one transaction for the whole run and, for each
 * plant, calls the service once. Each returned material is upserted as a material row and as a
 * warehouse/location row. Any failure rolls back the whole run and is logged, never rethrown.
 */
using BrilaTro.Base.Config.AppConfig;
using BrilaTro.Frame.Data.Entity;
using Quartz;
using BrilaTro.FromERP.SAPGetINVZS;
using log4net;
using System;
using System.Data;
using System.Linq;
using System.Reflection;

namespace BrilaTro.FromERP
{
    public class LANTAVIAInventory : IJob
    {
        /// <summary>
        /// Static, so all instances of this job in the process share it and overlapping runs
        /// execute one after another.
        /// </summary>
        static object key = new object();

        private static readonly ILog log = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

        /// <summary>
        /// Catches and logs everything, so Quartz never sees the job fail.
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
            catch (Exception e)
            {
                log.Error(e.ToString());
            }
        }

        public void Execute()
        {
            try
            {
                string ConnectStr = LANTAVIAHelper.GetConnectString();
                string WHCode = LANTAVIAHelper.GetConfigString()["WHCode"];
                string ChgDate = LANTAVIAHelper.GetConfigString()["Date"];
                // Each returned row must carry a WorkPointCode; one service call is made per row.
                var paridt = LANTAVIAHelper.GetERPDB(ConnectStr);
                using (FramDataContext pardbdt = new FramDataContext(ConnectStr))
                {
                    pardbdt.Connection.Open();
                    // Every SubmitChanges below runs inside this single transaction, so all plants
                    // commit together or not at all.
                    pardbdt.Transaction = pardbdt.Connection.BeginTransaction();
                    try
                    {
                        foreach (DataRow dr in paridt.Rows)
                        {
                            var pidt = new ZWMS_SK_MARA();
                            var imput = new ZWMS_SK_MARA1();
                            // Filter precedence: when both settings are filled, the ChgDate block
                            // runs second and clears LGORT, so the date wins.
                            if (WHCode != "")
                            {
                                imput.LGORT = WHCode;
                                imput.CHG_DATE = "";
                            }

                            if (ChgDate != "")
                            {
                                imput.LGORT = "";
                                imput.CHG_DATE = ChgDate;
                            }

                            // With no filter configured, today's date is sent as year-MM-dd, with
                            // month and day padded to two digits, so month 3 becomes "03".
                            if (WHCode == "" && ChgDate == "")
                            {
                                imput.LGORT = "";
                                imput.CHG_DATE = DateTime.Now.Year + "-" + DateTime.Now.Month.ToString().PadLeft(2, '0') + "-" + DateTime.Now.Day.ToString().PadLeft(2, '0');
                            }
                            
                            imput.WERKS = dr["WorkPointCode"].ToString();
                            imput.T_MARA = new ZWMS_MARA[1];
                            var outt = new ZWMS_SK_MARAResponse();
                            // The ASMX client timeout is in milliseconds, so 3000000 allows 50
                            // minutes per call.
                            pidt.Timeout = 3000000;
                            outt = pidt.CallZWMS_SK_MARA(imput);

                            foreach (ZWMS_MARA item in outt.T_MARA)
                            {
                                // Local codes drop the ERP leading zeros, so "000123" matches
                                // "123". SingleOrDefault throws if two rows share the key, which
                                // rolls back the whole run.
                                var dt = pardbdt.LANTAVIAInventory.SingleOrDefault(a => a.InvCode == item.MATNR.TrimStart('0') && a.WorkPoint == item.WERKS);
                                var isNew = false;
                                if (dt == null)
                                {
                                    isNew = true;
                                    dt = new BrilaTro.Frame.Data.Entity.LANTAVIAInventory();
                                    dt.ID = AppConfig.GetGuid();
                                    dt.MUSER = "JOB";
                                    dt.MUSERName = "JOB";
                                    dt.WorkPoint = item.WERKS;
                                }
                                // Descriptive fields are overwritten on every run. ID, creator and
                                // WorkPoint are set only when the row is created.
                                dt.InvCode = item.MATNR.TrimStart('0');
                                dt.InvName = item.MAKTX;
                                dt.InvDesc = item.DESCR;
                                dt.InvStd = "";
                                dt.InvUnit = item.MEINS;
                                dt.ClassCode = item.MATKL;
                                dt.ClassName = item.EXTWG;
                                dt.InvRate = item.NTGEW;
                                dt.InvBrand = item.MTART;
                                dt.MTIME = DateTime.Now;
                                dt.DrawingNo = item.TEST1;
                                dt.Version = item.TEST2;
                                dt.LotEnable = true;
                                if (isNew)
                                {
                                    pardbdt.LANTAVIAInventory.InsertOnSubmit(dt);
                                }
                                // Submitting per item makes a new row visible to the next query.
                                // Otherwise a material repeated in the response would be inserted
                                // twice.
                                pardbdt.SubmitChanges();

                                // Detail rows are keyed by material, LGORT and plant, so one
                                // material can hold one location per warehouse.
                                var pdt = pardbdt.LANTAVIAInventoryDetail.SingleOrDefault(a => a.INVCode == item.MATNR.TrimStart('0') && a.WHCode == item.LGORT && a.WorkPoint == item.WERKS);
                                isNew = false;
                                if (pdt == null)
                                {
                                    isNew = true;
                                    pdt = new LANTAVIAInventoryDetail();
                                    pdt.ID = AppConfig.GetGuid();
                                    pdt.MUSER = "JOB";
                                    pdt.MUSERNAME = "JOB";
                                    pdt.WorkPoint = item.WERKS;
                                }
                                pdt.INVCode = item.MATNR.TrimStart('0');
                                pdt.WHCode = item.LGORT.Trim();
                                pdt.LocationCode = item.LTKZA;
                                pdt.MTIME = DateTime.Now;

                                if (isNew)
                                {
                                    pardbdt.LANTAVIAInventoryDetail.InsertOnSubmit(pdt);
                                }
                                pardbdt.SubmitChanges();
                            }
                        }
                        // Reached only when every plant and item succeeded.
                        pardbdt.Transaction.Commit();
                    }
                    catch (Exception e)
                    {
                        // Errors from the ERP call or from any item land here and undo all earlier
                        // submits.
                        pardbdt.Transaction.Rollback();
                        log.Error(e.ToString());
                    }
                }
            }
            catch (Exception e)
            {
                // Catches failures that happen before the transaction exists, such as reading the
                // configuration or the plant list.
                log.Error(e.ToString());
            }
        }
    }
}
