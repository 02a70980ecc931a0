/*
 * A Quartz job that copies barcodes and equipment quality-check records for one tenant from each
 * source database listed in LantaviaSS into MES tables. For each source row it builds a SELECT
 * INTO a global temp table named ##TempEqpMsg plus the SSCode, holding the records taken off line
 * since that pair's checkpoint, and runs all of these in parallel through ExecuteDate1 with the
 * shared list conns. The temp tables that succeeded are then used in order. First, one batch adds
 * new barcodes to LantaviaMo2Lot and refreshes their laser codes. Next, parallel inserts copy
 * check rows not yet present. Last, each checkpoint moves to the latest off-line time read.
 */
using Quartz;
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
using Newtonsoft.Json;
using System.Linq;
using System.Reflection;
using System.Threading.Tasks;

namespace BrilaTro.FromERP
{
    public class AutoOnwip_DordeRio : IJob
    {
        /// <summary>
        /// A static lock shared by all instances, so overlapping triggers in one process run the
        /// sync one after another instead of in parallel.
        /// </summary>
        private static object key = new object();

        private static log4net.ILog log = log4net.LogManager.GetLogger(System.Reflection.MethodBase.GetCurrentMethod().DeclaringType);

        /// <summary>
        /// Exceptions are logged and swallowed here, so the scheduler never sees a run as failed.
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
            string connStr_My = LANTAVIAHelper.GetConnectString();
            //增加多个数据之间读取取数
            List<SqlConnection> conns = new List<SqlConnection>();
            try
            {
                string nameSpace = this.GetType().Namespace;

                DateTime lastTime = new DateTime(2000, 1, 1, 0, 0, 0);
                DateTime NowTime = DateTime.Now;
                DataTable dt = LANTAVIAHelper.GetERPDB(connStr_My);
                // Only the first row from GetERPDB is used as the tenant. An empty result throws
                // here, and the run ends in the catch below.
                string TenantId = dt.Rows[0]["TenantId"].ToString();
                string TenantCode = dt.Rows[0]["TenantCode"].ToString();
                // Checkpoint keys are this name plus ":" plus the target table. For tenant code T1
                // and table TableA the key is AutoOnwip_DordeRioT1:TableA, so each source/target
                // pair advances on its own.
                string Name = this.GetType().Name + TenantCode;//获取功能名称

                //获取ICS的connectString
                string str = string.Format(" select Default3,Default4,SSCode  from LantaviaSS where TenantId='{0}' and Default4 is not null", TenantId);
                // Rows without Default4 are filtered out. Default3 names the MES target table and
                // Default4 the source database; SSCode serves as the operation-code prefix and the
                // temp-table suffix.
                DataTable DefaultDB = LANTAVIAHelper.ExecuteTable(connStr_My, str);
                //获取数据库时间
                DateTime serviceTime = LANTAVIAHelper.GetServiceTime(connStr_My);

                string userIdSql = "select Id from SysUserInfo where UserCode='Job' and tenantid='" + TenantId + "'";
                // If no Job user exists this is null, and the string concatenation later writes it
                // as an empty CreatorUserID.
                string sysUserId = LANTAVIAHelper.ExecuteScalar(connStr_My, userIdSql)?.ToString();

                List<Task> tasks = new List<Task>();

                List<string> tableNames = new List<string>();

                foreach (DataRow dr in DefaultDB.Rows)
                {
                    string ss = dr["SSCode"].ToString();
                    string mesTableName = dr["Default3"].ToString();
                    DateTime checkTime = LANTAVIAHelper.GetTime(connStr_My, nameSpace, Name + ":" + mesTableName, TenantId);
                    string tempTableName = ss;
                    string erpDbName = dr["Default4"].ToString();
                    // The operation code gets SSCode as a prefix, so SSCode L1 and EName OP10 give
                    // L1_OP10. All seven source tables come from the same database, while ICSMO is
                    // read unqualified from the database that connStr_My points to. The >= filter
                    // reads rows at exactly the checkpoint a second time; the later LEFT JOIN
                    // checks on barcode and EqpMesId keep those rows from being inserted twice.
                    string dataSql = string.Format(@"
                                SELECT 
                                base.Barcode AS 条码,
                                base.LaserCode AS 激光码,
                                PM_Plan.SrcDocNo as 工单,
                                wo.DocNo AS 设备工单,
                                Mo.Id as   工单ID,
	                            pr.Code 工艺路线编码,
                                pr.Name AS 工艺路线名称,
                                '{0}'+'_'+qprm.EName 工序编码,
                                qprm.CName AS 工序名称,
                                qprm.OnLineTime AS 工序入站时间,
                                qprm.OffLineTime AS 工序出站时间,
                                CASE qprd.Result
                                WHEN 1 THEN '合格'
                                WHEN 2 THEN '不合格'
                                ELSE '0'
                                END AS 结果,
                                qprd.CName AS 质检项名称,
                                qprd.Value AS 质检数据,
                                qprd.ID AS EqpMesId
                                INTO ##TempEqpMsg{1}
                                FROM  {2}.DBO.QM_QualityProcessReportDetail qprd WITH(NOLOCK)
                                INNER JOIN {3}.DBO.QM_QualityProcessReportMain qprm WITH(NOLOCK) ON qprm.Id = qprd.QM_QualityProcessReportMain_Id
                                INNER JOIN {4}.DBO.QM_ProductBase base WITH(NOLOCK) ON qprm.QM_ProductBase_Id = base.Id
                                INNER JOIN {5}.DBO.[PM_Plan] AS PM_Plan WITH(NOLOCK) ON BASE.[PlanID] = PM_Plan.[Id]
                                INNER JOIN {6}.DBO.PM_WorkOrder wo WITH(NOLOCK) ON base.WorkOrderId = wo.Id
                                INNER JOIN {7}.DBO.PR_ProcessRoute pr WITH(NOLOCK) ON base.PR_ProcessRouteId = pr.Id
                                INNER JOIN {8}.DBO.DM_Station dm WITH(NOLOCK) ON dm.Id = qprm.StationId
                                INNER  JOIN  ICSMO  Mo WITH(NOLOCK) on Mo.MoCode=PM_Plan.SrcDocNo and Mo.TenantId='{9}'
                                WHERE qprd.Value != '' AND qprd.Result != '0' and qprm.OffLineTime>='{10}'
                                ORDER BY qprm.OffLineTime DESC

                               ", ss, tempTableName, erpDbName, erpDbName, erpDbName, erpDbName, erpDbName, erpDbName, erpDbName, TenantId, checkTime);
                    System.Threading.Tasks.Task t = new System.Threading.Tasks.Task(() =>
                    {
                        // A source is recorded only if its SELECT INTO succeeded. A failed source
                        // is left out of every later step and its checkpoint does not move, so the
                        // same range is read again on the next run.
                        if (LANTAVIAHelper.ExecuteDate1(connStr_My, dataSql, conns))
                        {
                            // List<T> is not thread-safe, and several tasks may finish at the same
                            // time.
                            lock (tableNames)
                            {
                                tableNames.Add("##TempEqpMsg" + tempTableName + ":" + mesTableName);
                            }
                        }
                    });
                    tasks.Add(t);
                    t.Start();
                }
                // Blocks until every extraction ends. A faulted task rethrows its exception here,
                // and the run ends in the catch before anything is written.
                Task.WhenAll(tasks).GetAwaiter().GetResult();
                //整理工单条码
                string exsqlStr = "";
                string exsqlStr1 = "";
                foreach (string tableName in tableNames)
                {
                    // Grouping by work order ID, order, barcode and device order turns several
                    // check rows of one barcode into a single lot row with quantity 1 and the
                    // largest laser code. The LEFT JOIN ... IS NULL skips barcodes already in
                    // LantaviaMo2Lot for this tenant and order.
                    string tbn = tableName.Split(':')[0];
                    //更新工单条码表数据，
                    exsqlStr += "Insert into LantaviaMo2Lot(MOID,MoCode,Moseq,Lotno,LotSeq,LotQty,LotStatus,TenantId,CreationTime,CreatorUserID,CreatorUserName,Default1,Default2)\r\n" +
                                          @"                                          select 工单ID,工单,1,条码,1,1,'lotstatus_new','" + TenantId + "','" + serviceTime.ToString("yyyy-MM-dd HH:mm:ss") + "','" + sysUserId + @"','Job',max(激光码),设备工单 from " + tbn + @" a
                                          Left Join LantaviaMo2Lot b on a.工单=B.MOCODE AND B.TENANTID='" + TenantId + @"' AND A.条码=B.LOTNO
                                          WHERE B.ID IS NULL
                                          GROUP BY 工单ID,工单,条码,设备工单
                                           ";
                    // Sets Default1 on matching lot rows to the largest non-empty laser code per
                    // order and barcode, so a blank code never overwrites a stored one.
                    exsqlStr1 += @"update  b set b.Default1=a.激光码
                                             from( select 工单,条码,max(激光码) as 激光码  From  " + tbn + " where isnull(激光码,'')<>'' group by 工单,条码 ) a \r\n" +
                                         @"                                             inner join LantaviaMo2Lot b on a.工单=b.MoCode and a.条码=b.LotNo and b.tenantId='" + TenantId + @"'
                                             ";
                }
                log.Info("同步条码信息");
                // The insert text comes before the update text, so one batch covers all tables,
                // and the updates also see the barcodes inserted in that same batch.
                LANTAVIAHelper.ExecuteDate1(connStr_My, exsqlStr + " \r\n                                            " + exsqlStr1, null);
                log.Info("结束");
                tasks.Clear();
                foreach (string tableName in tableNames)
                {
                    string[] tableNames_ = tableName.Split(':');
                    string tbn = tableNames_[0];
                    string mesbn = tableNames_[1];
                    // Copies into the MES table only rows whose EqpMesId is not there yet, so
                    // reading checkpoint rows a second time adds nothing.
                    string eqpCheckDataSql = "Insert into  " + mesbn + @"(LotNo,LaserCode,MoCode,RouteCode,RouteName,OpCode,OpName,OnLineTime,OffLineTime,Result,CheckName,CheckData,TenantId,EqpMesId,Default2)
                                          SELECT  条码,激光码,工单,工艺路线编码,工艺路线名称,工序编码,工序名称,工序入站时间,工序出站时间,结果,质检项名称,质检数据,'" + TenantId + "',a.EqpMesId,设备工单 FROM " + tbn + @" a
                                          Left join " + mesbn + @" b On A.EqpMesId=B.EqpMesId
                                          WHERE B.ID IS NULL

                                       ";
                    tasks.Add(Task.Factory.StartNew(() =>
                    {
                        log.Info("插入设备检验数据" + tableName + "开始");
                        LANTAVIAHelper.ExecuteDate(connStr_My, eqpCheckDataSql);
                        log.Info("插入设备检验数据" + tableName + "结束");
                    }));
                }
                // WaitAll throws an AggregateException if any insert fails. The catch then skips
                // every checkpoint update, so each table is read again from its old checkpoint on
                // the next run.
                Task.WaitAll(tasks.ToArray());
                //更新时间表
                foreach (string tableName in tableNames)
                {
                    string[] tableNames_ = tableName.Split(':');
                    string tbn = tableNames_[0];
                    string mesbn = tableNames_[1];
                    // The checkpoint becomes the latest off-line time found in the temp table
                    // rather than the current time. Records taken off line after the extraction
                    // therefore still fall within the next run's range.
                    string sql3 = "Select Max(工序出站时间) from " + tbn + "; --drop table " + tbn;
                    object lastExecutionTime = LANTAVIAHelper.ExecuteScalar(connStr_My, sql3);
                    // An empty temp table yields NULL, and that checkpoint stays unchanged.
                    if (lastExecutionTime == null || lastExecutionTime == DBNull.Value) continue;
                    LANTAVIAHelper.UpdateTime(connStr_My, nameSpace, Name + ":" + mesbn, TenantId, Convert.ToDateTime(lastExecutionTime));
                }
                return;
            }
            catch (Exception ex)
            {
                log.Error(ex.ToString());
                return;
            }
            finally
            {
                //关闭数据库连接
                conns.ForEach(
                    (a) =>
                    {
                        // Only open connections are closed, but every connection in the list is
                        // disposed.
                        if (a.State == ConnectionState.Open)
                        {
                            a.Close();
                        }
                        a.Dispose();
                    }
                    );
            }
        }

    }
}
