/*
 * For each plant listed by LANTAVIAHelper.GetERPDB, builds one SQL batch that reads that plant's
 * ERP database and sends it with LANTAVIAHelper.ExecuteDate. The batch selects changed assembly
 * voucher lines into a temp table, removes mirrored rows whose ERP line is gone, updates matching
 * rows, then inserts the rest. The Quartz entry point wraps the parameterless Execute in a lock
 * and start/end log lines. One column map serves both the update and the insert, so those two
 * steps must stay in that order.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
using System.Linq;
using System.Web.Services;
using Quartz;
using RestSharp;
using Newtonsoft.Json;
using Microsoft.SqlServer.Server;
using System.Web.Services.Description;
using System.Data.Odbc;
using Microsoft.Exchange.WebServices.Data;
using log4net;
using Quartz.Impl.AdoJobStore.Common;
using NPOI.HSSF.Record;

namespace BrilaTro.FromERP
{
    /// <summary>
    /// Quartz job that copies unverified assembly vouchers (cVouchType '14') for each plant into
    /// LANTAVIAAssemVouchs.
    /// </summary>
    public class LANTAVIAAssemVouchs : IJob
    {
        /// <summary>
        /// Static, so every instance and trigger of this job class in the process contends for the
        /// same lock object.
        /// </summary>
        private static object key = new object();
        private static ILog log = LogManager.GetLogger(System.Reflection.MethodBase.GetCurrentMethod().DeclaringType);
        /// <summary>
        /// Quartz entry point; any exception is logged rather than rethrown, so Quartz never
        /// receives an exception from this job.
        /// </summary>
        public void Execute(IJobExecutionContext context)
        {
            try
            {
                // The static lock serializes runs of this job within the process.
                lock (key)
                {

                    log.Info(@"开始……………………………………………………………………");
                    Execute();

                    log.Info(@"结束……………………………………………………………………");
                }
            }
            catch (Exception ex)
            {
                log.Error(ex.ToString());
            }

        }

        /// <summary>
        /// Can also be called directly, bypassing the lock. A single try surrounds the whole plant
        /// loop, so an exception in one plant's batch skips the remaining plants until the next
        /// run.
        /// </summary>
        public void Execute()
        {
            try
            {
                // The batch runs on this connection; LANTAVIAAssemVouchs is referenced
                // unqualified, while the ERP tables are reached through the {1} database prefix.
                string connectString = LANTAVIAHelper.GetConnectString();
                // Passed to LANTAVIAHelper.Time together with jobName.
                string nameSpace = this.GetType().Namespace;

                #region 获取工厂
                // Each row is one plant; an empty table means no batch is built or run.
                DataTable workpoint = LANTAVIAHelper.GetERPDB(connectString);
                #endregion
                foreach (DataRow dr in workpoint.Rows)
                {
                    // Re-read for every plant because the pattern is overwritten by the format
                    // below; if the pattern were "ERP_{0}" and the plant code "01", erpDb would
                    // become "ERP_01".
                    string erpDb = LANTAVIAHelper.GetConfigString()["ERPDB"];
                    string workpointcode = dr["WorkPointCode"].ToString();
                    // Suffixed with the plant code, so each plant has its own key for
                    // LANTAVIAHelper.Time, for example LANTAVIAAssemVouchs01.
                    string jobName = this.GetType().Name + workpointcode;
                    erpDb = string.Format(erpDb, workpointcode);
                    #region 获取需要传递的数据
                    // Only vouchers with no verifier are selected. A voucher that becomes verified
                    // stops being refreshed but is not deleted while its line still exists in
                    // AssemVouchs. EATTRIBUTE carries the header ID as text.
                    string strSql = @"SELECT  CAST(b.ID as VARCHAR(50)) AS EATTRIBUTE ,
                                        b.cAVCode AS VouchCode ,
                                        CAST(a.autoID as VARCHAR(50)) AS Did ,
                                        CAST(a.irowno as VARCHAR(50)) AS VouchRow ,
                                        b.dAVDate AS VoucherDate ,
                                        a.cInvCode AS InvCode ,
                                        b.cAccPCode as cAccPCode,
                                        a.iAVQuantity AS Quantity ,
                                        0 AS DemandQuantity,
                                        ISNULL(a.cWhCode,'')  AS WHCode ,
                                        e.cComUnitCode AS ComUnitCode ,
                                        CAST(b.iverifystate as VARCHAR(50)) AS Status ,
                                        b.cMaker AS MUSER ,
                                        '' AS MUSERName ,
                                        ISNULL(b.dnmodifytime, b.dnmaketime) AS MTIME ,
                                        a.bAVType AS VouchType ,
                                        '' AS ORDERNO ,
                                        ISNULL(a.cAVBatch,'') AS cBatch,
                                        b.cDepCode AS DepCode
 ,  '{0}' as WorkPoint   
                                        INTO  #TempPickAssem
                                        FROM {1}.dbo.AssemVouchs a 
                                        INNER JOIN {1}.dbo.AssemVouch b ON a.ID = b.ID
                                        LEFT JOIN {1}.dbo.Inventory e ON a.cInvCode = e.cInvCode
                                        WHERE  ISNULL(b.cVerifyPerson,'')='' AND b.cVouchType='14'
                                        AND ISNULL(b.dnmodifytime, b.dnmaketime)>=@LastTime

                                        IF NOT EXISTS(SELECT * FROM #TempPickAssem)
                                        RETURN";
                    // An empty #TempPickAssem returns before the delete step.
                    strSql = LANTAVIAHelper.Time(nameSpace, jobName, workpointcode, strSql, "#TempPickAssem");
                    // Deletes this plant's rows whose autoID is gone from the ERP; rows with an
                    // empty Did are kept.
                    strSql += @"--删除数据
                              --  DELETE LANTAVIAAssemVouchs WHERE Did NOT IN (SELECT autoID FROM {1}.dbo.AssemVouchs ) AND LEN(Did)>0

SELECT  a.Did INTO #tableLANTAVIAAssemVouchs
FROM LANTAVIAAssemVouchs a With(NoLock)
LEFT JOIN {1}.dbo.[AssemVouchs] b With(NoLock) ON a.Did=b.autoID
		WHERE a.WorkPoint='{0}' and b.autoID IS NULL  AND LEN(a.Did)>0

	DELETE LANTAVIAAssemVouchs 
	WHERE WorkPoint='{0}' and  Did IN ( SELECT Did from #tableLANTAVIAAssemVouchs)


                                ";


                    #region 赋值语句
                    // 赋值语句
                    Dictionary<string, string> map = new Dictionary<string, string>();
                    // Used for the update, then extended for the insert; ID, HasQuantity, Did and
                    // WorkPoint are insert-only, so HasQuantity is never reset.
                    map.Add("VouchCode", "a.VouchCode");
                    map.Add("VouchRow", "a.VouchRow");
                    map.Add("cAccPCode", "a.cAccPCode");
                    map.Add("InvCode", "a.InvCode");
                    map.Add("Quantity", "a.Quantity");
                    map.Add("WHCode", "a.WHCode");
                    map.Add("VoucherDate", "a.VoucherDate");
                    map.Add("MTIME", "a.MTIME");
                    // Refreshed on every update, so a mirrored line always carries the header ID
                    // of its current ERP voucher.
                    map.Add("EATTRIBUTE", "a.EATTRIBUTE");
                    map.Add("MUSER", "a.MUSER");
                    map.Add("MUSERName", "a.MUSERName");
                    map.Add("VouchType", "a.VouchType");
                    map.Add("ORDERNO", "a.ORDERNO");
                    map.Add("cBatch", "a.cBatch");
                    map.Add("DepCode", "a.DepCode");

                    #endregion
                    // 更新数据
                    strSql += LANTAVIAHelper.UpdateSQL("b", map) + @" #TempPickAssem a
                            INNER JOIN LANTAVIAAssemVouchs b ON a.Did=b.Did   and a.WorkPoint=b.WorkPoint
                            WHERE a.WorkPoint='" + workpointcode + "' ";
                    // 写入数据
                    map.Add("ID", "NEWID()");
                    map.Add("HasQuantity", "'0'");
                    // Did and WorkPoint together are the match key for both the update and the
                    // insert, so they are only written when the row is created.
                    map.Add("Did", "a.Did");
                    map.Add("WorkPoint", "'" + workpointcode + "'");
                    // Runs after the update and inserts only temp rows whose Did has no row for
                    // this plant yet, so each selected line is either updated or inserted, never
                    // both.
                    strSql += LANTAVIAHelper.InsertSQL("LANTAVIAAssemVouchs", map) + @"  #TempPickAssem a
                            LEFT JOIN LANTAVIAAssemVouchs b ON a.Did=b.Did   and a.WorkPoint=b.WorkPoint
                            WHERE b.ID IS NULL and a.WorkPoint='" + workpointcode + @"' ";
                    // Reached only when the temp table has rows; the early RETURN ends the batch
                    // before any of the later statements, including these drops.
                    strSql += @" DROP TABLE #TempPickAssem  DROP TABLE #tableLANTAVIAAssemVouchs";

                    // {0} and {1} are filled for the whole batch here; literal braces must be
                    // doubled.
                    strSql = String.Format(strSql, workpointcode, erpDb);

                    // The whole per-plant batch goes to the database in this one call; if it
                    // throws, the catch below ends the loop for the remaining plants.
                    LANTAVIAHelper.ExecuteDate(connectString, strSql);
                    #endregion
                }
            }
            catch (Exception ex)
            {
                // Errors from building or running any plant's batch end up here and are only
                // logged.
                log.Error(ex.ToString());
            }

        }
    }
}
