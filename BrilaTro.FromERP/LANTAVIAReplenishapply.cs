/*
 * Copies released material replenishment requests from each plant's ERP database into
 * LANTAVIAReplenishapply, using one SQL batch per plant. Execute(context) runs Execute() under a
 * class-wide lock. Execute() stages the changed request details in #TempReplenishapply and deletes
 * this plant's rows whose detail ID is gone from the ERP. It then updates the rows that match on
 * Did and plant and inserts the rest. The column map is shared: the update is built first, and the
 * columns added afterwards are written only on insert.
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
    /// Quartz job that copies released material replenishment requests for each plant into
    /// LANTAVIAReplenishapply.
    /// </summary>
    public class LANTAVIAReplenishapply : IJob
    {
        /// <summary>
        /// Static, so overlapping triggers of this job class run one after another and never at the
        /// same time.
        /// </summary>
        private static object key = new object();
        private static ILog log = LogManager.GetLogger(System.Reflection.MethodBase.GetCurrentMethod().DeclaringType);
        public void Execute(IJobExecutionContext context)
        {
            try
            {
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
        /// Loops over all plants inside one try, so an exception in one plant's batch leaves the
        /// plants after it for the next run.
        /// </summary>
        public void Execute()
        {
            try
            {
                string connectString = LANTAVIAHelper.GetConnectString();
                string nameSpace = this.GetType().Namespace;
                #region 获取工厂
                DataTable workpoint = LANTAVIAHelper.GetERPDB(connectString);
                #endregion
                foreach (DataRow dr in workpoint.Rows)
                {
                    // Read again for each plant because it is formatted in place; the plant code
                    // fills its {0}.
                    string erpDb = LANTAVIAHelper.GetConfigString()["ERPDB"];
                    string workpointcode = dr["WorkPointCode"].ToString();
                    string jobName = this.GetType().Name + workpointcode;
                    erpDb = string.Format(erpDb, workpointcode);
                    #region 获取需要传递的数据
                    // Each row is one request detail, keyed by Did, and the IDs are cast to text.
                    // InvCode is the order line's item and SubInvCode the allocated component.
                    // Rounding follows the component's flags, so 4.1 becomes 5 only when both
                    // cut-mantissa flags are '1'. Only released requests are taken, and MTIME
                    // falls back from release time to modify time to create time.
                    string strSql = @"SELECT  CAST(a.ApplyId as VARCHAR(50)) AS PODetailID ,
                                        a.DocCode AS VouchCode ,
                                        CAST(b.ApplyDId as VARCHAR(50)) AS Did ,
                                        CAST(b.SortSeq as VARCHAR(50)) AS VouchRow ,
                                        e.MoCode AS MOCode ,
                                        c.SortSeq AS MOROW ,
                                        c.InvCode AS InvCode ,
                                        d.InvCode AS SubInvCode ,
                                        a.DocDate AS VoucherDate ,
                                        CASE WHEN f.bCutMantissa='1' AND f.bKCCutMantissa='1' THEN CEILING(b.ApplyQty) ELSE b.ApplyQty END  AS Quantity ,
                                        a.MDeptCode AS DepCode,
                                        '' AS WHCode ,
                                        a.CreateUser AS MUSER ,
                                        '' AS MUSERName ,
                                        ISNULL(a.RelsTime,ISNULL(a.ModifyTime, a.CreateTime)) AS MTIME ,
                                        '补料' AS VouchType ,
                                        '' AS ORDERNO ,
                                        '' AS cBatch ,'{0}' as WorkPoint
                                        INTO  #TempReplenishapply
                                        FROM {1}.dbo.mom_replenishapply a
                                        INNER JOIN {1}.dbo.mom_replenishapplydtl b ON a.ApplyId=b.ApplyId
                                        INNER JOIN {1}.dbo.mom_orderdetail c ON b.MoDId=c.MoDId
                                        INNER JOIN {1}.dbo.mom_moallocate d ON b.MoAllocateId=d.AllocateId
                                        INNER JOIN {1}.dbo.mom_order e ON c.MoId=e.MoId
                                        LEFT JOIN {1}.dbo.Inventory f ON d.InvCode = f.cInvCode
                                        WHERE  ISNULL (a.RelsUser,'') <> '' AND ISNULL(a.RelsTime,ISNULL(a.ModifyTime, a.CreateTime))>=@LastTime

                                        IF NOT EXISTS(SELECT * FROM #TempReplenishapply)
                                        RETURN";
                    // The key is the class name plus the plant code, so each plant's run is timed
                    // on its own.
                    strSql = LANTAVIAHelper.Time(nameSpace, jobName, workpointcode, strSql, "#TempReplenishapply");
                    // Deletes only rows with a non-empty Did that is no longer in the ERP detail
                    // table. Rows stored without a Did are never removed here. IDs are collected
                    // first and deleted in a second statement.
                    strSql += @"--删除数据
                               -- DELETE LANTAVIAReplenishapply WHERE Did NOT IN (SELECT ApplyDId FROM {1}.dbo.mom_replenishapplydtl ) AND LEN(Did)>0

SELECT  a.Did INTO #tableLANTAVIAReplenishapply
FROM LANTAVIAReplenishapply a With(NoLock)
LEFT JOIN {1}.dbo.[mom_replenishapplydtl] b With(NoLock) ON a.Did=b.ApplyDId
		WHERE a.WorkPoint='{0}' and b.ApplyDId IS NULL     AND LEN(a.Did)>0

	DELETE LANTAVIAReplenishapply 
	WHERE WorkPoint='{0}' and  Did IN ( SELECT Did from #tableLANTAVIAReplenishapply)

                                ";

                    #region 赋值语句
                    // 赋值语句
                    Dictionary<string, string> map = new Dictionary<string, string>();
                    // The keys are LANTAVIAReplenishapply columns and the values are expressions
                    // over alias a. MUSER carries the ERP creator, not a fixed job name.
                    map.Add("VouchCode", "a.VouchCode");
                    map.Add("VouchRow", "a.VouchRow");
                    map.Add("MOCode", "a.MOCode");
                    map.Add("MOROW", "a.MOROW");
                    map.Add("InvCode", "a.InvCode");
                    map.Add("SubInvCode", "a.SubInvCode");
                    map.Add("Quantity", "a.Quantity");
                    map.Add("WHCode", "a.WHCode");
                    map.Add("VouchType", "a.VouchType");
                    map.Add("VoucherDate", "a.VoucherDate");
                    map.Add("MTIME", "a.MTIME");
                    map.Add("PODetailID", "a.PODetailID");
                    map.Add("MUSER", "a.MUSER");
                    map.Add("MUSERName", "a.MUSERName");
                    map.Add("ORDERNO", "a.ORDERNO");
                    map.Add("cBatch", "a.cBatch");
                    map.Add("DepCode", "a.DepCode");
                    #endregion
                    // 更新数据
                    strSql += LANTAVIAHelper.UpdateSQL("b", map) + @" #TempReplenishapply a
                            INNER JOIN LANTAVIAReplenishapply b ON a.Did=b.Did and a.WorkPoint=b.WorkPoint
                            WHERE a.WorkPoint='" + workpointcode + "' ";
                    // 写入数据
                    map.Add("ID", "NEWID()");
                    // ID, HasQuantity, Did and WorkPoint are added after the update has been
                    // built. An updated row keeps its HasQuantity, and new rows start at '0'.
                    map.Add("HasQuantity", "'0'");
                    map.Add("Did", "a.Did");
                    map.Add("WorkPoint", "'" + workpointcode + "'");
                    // A row counts as new when no stored row has the same Did and plant.
                    strSql += LANTAVIAHelper.InsertSQL("LANTAVIAReplenishapply", map) + @"  #TempReplenishapply a
                            LEFT JOIN LANTAVIAReplenishapply b ON a.Did=b.Did and a.WorkPoint=b.WorkPoint
                            WHERE b.ID IS NULL and a.WorkPoint='" + workpointcode + @"' 
                            ";

                    strSql += @" DROP TABLE #TempReplenishapply  DROP TABLE #tableLANTAVIAReplenishapply";

                    // {0} becomes the plant code and {1} the ERP database across the whole batch,
                    // helper output included.
                    strSql = String.Format(strSql, workpointcode, erpDb);

                    // One batch per plant. The ERP tables are reached by the database name
                    // substituted for {1}.
                    LANTAVIAHelper.ExecuteDate(connectString, strSql);
                    #endregion
                }
            }
            catch (Exception ex)
            {
                log.Error(ex.ToString());
            }
        }
    }
}
