/*
 * Scheduled job that pulls material records for each configured work point from the ZWMS_SK_MARA
 * service and upserts them into LANTAVIAInventory and LANTAVIAInventoryDetail using generated
 * T-SQL. Execute(IJobExecutionContext) serializes runs with a static lock and calls Execute(). For
 * each item in the response, Execute() appends an IF EXISTS update-or-insert pair to a text
 * buffer. The buffer goes to LANTAVIAHelper.ExecuteDate every 50 items and once more for the
 * remainder. No transaction spans the batches here, so after a failure the batches already sent
 * are not rolled back and the rest are skipped.
 */
using System;
using System.ComponentModel.Design;
using System.Data;
using BrilaTro.FromERP.SAPGetINVZS;
using Quartz;


namespace BrilaTro.FromERP
{
    /// <summary>
    ///我的物料信息
    /// </summary>
    public class LANTAVIAInventorySql : IJob
    {
        /// <summary>
        /// Static, so overlapping triggers of this job class within one process wait for the
        /// running one.
        /// </summary>
        static object key = new object();
        static log4net.ILog log = log4net.LogManager.GetLogger(System.Reflection.MethodBase.GetCurrentMethod().DeclaringType);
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
        /// Doubles single quotes so a value cannot close its SQL literal early, e.g. O'Neil becomes
        /// O''Neil. Null stays null, and string concatenation turns it into an empty literal ''.
        /// </summary>
        private static string Quote(string value)
        {
            return value == null ? null : value.Replace("'", "''");
        }

        public void Execute()
        {
            try
            {
                log.Info("开始……………………………………………………………………");
                string connectstring = LANTAVIAHelper.GetConnectString();
                string WHCode = LANTAVIAHelper.GetConfigString()["WHCode"];
                string Date = LANTAVIAHelper.GetConfigString()["Date"];
                DataTable configTable = LANTAVIAHelper.GetERPDB(connectstring);
                try
                {
                    foreach (DataRow configRow in configTable.Rows)
                    {
                        string sql = "";
                        // The text, the counter and the service request are created per work
                        // point, so one batch never mixes work points.
                        int Count = 0;
                        int SumCount = 0;
                        SAPGetINVZS.ZWMS_SK_MARA SAPMARA = new ZWMS_SK_MARA();
                        SAPGetINVZS.ZWMS_SK_MARA1 SAPMARA1 = new ZWMS_SK_MARA1();
                        if (WHCode!="")
                        {
                            SAPMARA1.LGORT = WHCode;
                            SAPMARA1.CHG_DATE = "";
                        }
                        // Date is checked after WHCode and overrides it when both are set. With
                        // neither, today's date is sent as year-month-day with a zero-padded month
                        // and day, e.g. "03" and "07".
                        if (Date!="")
                        {
                            SAPMARA1.LGORT = "";
                            SAPMARA1.CHG_DATE = Date;
                        }
                        if (WHCode == "" && Date == "")
                        {
                            SAPMARA1.LGORT = "";
                            SAPMARA1.CHG_DATE = DateTime.Now.Year + "-" + DateTime.Now.Month.ToString().PadLeft(2, '0') + "-" + DateTime.Now.Day.ToString().PadLeft(2, '0');
                        }
                        SAPMARA1.WERKS = configRow["WorkPointCode"].ToString();
                        SAPMARA1.T_MARA = new ZWMS_MARA[1];
                        ZWMS_SK_MARAResponse MARARESPONSE = new ZWMS_SK_MARAResponse();
                        // Set before the call so that it governs this request.
                        SAPMARA.Timeout = 600000;
                        MARARESPONSE = SAPMARA.CallZWMS_SK_MARA(SAPMARA1);
                        foreach (var item in MARARESPONSE.T_MARA)
                        {
                            SumCount++;
                            // Inventory upsert keyed by trimmed material code and work point. An
                            // existing row gets the service fields, LotEnable '1' and the server
                            // time from GETDATE(). A new row gets a fresh ID, 0 for the IQC, FQC,
                            // effective, batch and print flags, LotEnable 1, and DateTime.Now
                            // written as text in the job machine's culture format.
                            sql += @"   IF EXISTS(select INVCode from LANTAVIAInventory where InvCode='"+ Quote(item.MATNR.TrimStart('0')) +"' AND WorkPoint='"+ Quote(item.WERKS) +@"')
                                        BEGIN
	                                        UPDate LANTAVIAInventory set InvName='"+ Quote(item.MAKTX) + "',InvDesc='"+ Quote(item.DESCR) + @"'
                                            ,InvUnit='" + Quote(item.MEINS) + "',ClassCode='" + Quote(item.MATKL) + "',ClassName='" + Quote(item.EXTWG) + @"'
	                                        ,InvRate ='"+ Quote(Convert.ToString(item.NTGEW)) +"',InvBrand='"+ Quote(item.MTART) + @"',MUSER='JOB',MUSERName='JOB',MTIME=GETDATE(),LotEnable='1'
                                            ,DrawingNo='" + Quote(item.TEST1) + @"',Version='" + Quote(item.TEST2) + @"'
                                            WHERE InvCode='"+ Quote(item.MATNR.TrimStart('0')) + "' AND WorkPoint='"+ Quote(item.WERKS) + @"'
                                        END
                                        ELSE
                                        BEGIN 
                                        Insert Into LANTAVIAInventory
                                        (ID,InvCode,InvName,InvDesc,InvUnit,ClassCode,ClassName,InvRate,InvBrand
                                        ,InvIQC,InvFQC,EffectiveEnable,EffectiveDays,BatchEnable,LotEnable,PrintEnable
                                        ,MUSER,MUSERName,MTIME,WorkPoint,DrawingNo,Version)
                                         values
                                        ('" + BrilaTro.Base.Config.AppConfig.AppConfig.GetGuid() + "','" + Quote(item.MATNR.TrimStart('0')) + "','" + Quote(item.MAKTX) + "','" + Quote(item.DESCR) + @"'
                                        ,'" + Quote(item.MEINS) + "','" + Quote(item.MATKL) + "','" + Quote(item.EXTWG) + "','" + Quote(Convert.ToString(item.NTGEW)) + "','" + Quote(item.MTART) + @"'
                                        ,0,0,0,0,0,1,0
                                        ,'JOB','JOB','" + DateTime.Now + "','" + Quote(item.WERKS) + "','" + Quote(item.TEST1) + "','" + Quote(item.TEST2) + @"')
                                        END";
                            // Detail upsert keyed by material code, warehouse and work point. An
                            // existing row only has LocationCode and the time refreshed. A new row
                            // is inserted, and the parent inventory row's LotEnable is set to '1'
                            // again.
                            sql += @"   IF EXISTS(select INVCode from LANTAVIAInventoryDetail where InvCode='" + Quote(item.MATNR.TrimStart('0')) + @"' 
                                                  AND WHCode='" + Quote(item.LGORT) + "' AND WorkPoint='" + Quote(item.WERKS) + @"')
                                        BEGIN
	                                        UPDATE LANTAVIAInventoryDetail SET LocationCode='" + Quote(item.LTKZA) + @"',MTIME=GETDATE()
	                                        WHERE INVCode='" + Quote(item.MATNR.TrimStart('0')) + @"'  
                                            AND WHCode='" + Quote(item.LGORT) + "' AND WorkPoint='" + Quote(item.WERKS) + @"'
                                        END
                                        ELSE
                                        BEGIN
                                        Insert Into LANTAVIAInventoryDetail
                                        (ID,INVCode,WHCode,LocationCode,WorkPoint,MUSER,MUSERNAME,MTIME)
                                        values
                                        ('" + BrilaTro.Base.Config.AppConfig.AppConfig.GetGuid() + "','" + Quote(item.MATNR.TrimStart('0')) + "','" + Quote(item.LGORT) + "','" + Quote(item.LTKZA) + @"'
                                        ,'" + Quote(item.WERKS) + "','JOB','JOB','" + DateTime.Now + @"')

                                        UPDate LANTAVIAInventory set LotEnable='1'  WHERE InvCode='" + Quote(item.MATNR.TrimStart('0')) + "' AND WorkPoint='" + Quote(item.WERKS) + @"'
                                        END";


                            Count++;
                            // At 50 items the text holds 50 inventory and 50 detail statement
                            // pairs. It is sent as one batch, and then the counter and the text
                            // are reset.
                            if (Count == 50)
                            {
                                LANTAVIAHelper.ExecuteDate(connectstring, sql);
                                Count = 0;
                                sql = "";
                            }
                        }
                        // Sends the leftover items, so 120 items give batches of 50, 50 and 20; an
                        // empty response sends nothing.
                        if (!string.IsNullOrWhiteSpace(sql))
                        {
                            LANTAVIAHelper.ExecuteDate(connectstring, sql);
                        }
                    }
                }
                catch (Exception ex)
                {
                    // A failed service call or batch stops the remaining items and all later work
                    // points. Nothing here undoes the batches already sent.
                    log.Error(ex.ToString());
                }
            }
            catch (Exception ex)
            {
                // Catches failures that happen before the loop, such as reading the settings or
                // loading the work-point table.
                log.Error(ex.ToString());
            }
        }
    }
}
