/*
 * Copies recent equipment quality-check results from each configured source database into local
 * tables for the first tenant that GetERPDB returns. For every LantaviaSS row that has a database
 * name, a parallel task selects report details newer than that source's stored watermark into a
 * global temp table named after SSCode. Only sources whose load succeeds are queued in tableNames
 * as "temp:target". The queued tables then feed, in order, one batch that creates or refreshes lot
 * rows in LantaviaMo2Lot, parallel inserts of unseen check rows into each target table, and a
 * watermark update per source. The static lock keeps scheduler firings in this process from
 * overlapping.
 */
using log4net;
using Quartz;
using System;
using System.Collections.Generic;
using System.Data.SqlClient;
using System.Linq;
using System.Reflection;
using System.Threading.Tasks;

namespace BrilaTro.FromERP.U8
{
    public class AutoOnwip_DordeRio : IJob
    {
        /// <summary>
        /// Shared by every instance, so a second trigger waits for the running sync; otherwise both
        /// runs would use the same global temp table names.
        /// </summary>
        static Object key = new object();
        static ILog log = LogManager.GetLogger(MethodInfo.GetCurrentMethod().DeclaringType);
        /// <summary>
        /// Scheduler entry point; anything that escapes the sync is logged here and not passed back
        /// to Quartz.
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
            catch (Exception ex) { log.Error(ex.ToString()); }
        }
        /// <summary>
        /// Each stage waits for the one before it. The lot batch and the check inserts read the
        /// temp tables that the first stage creates, and the watermark step reads them again after
        /// the inserts.
        /// </summary>
        public void Execute()
        {
            string conStr = LANTAVIAHelper.GetConnectString();
            // Handed to ExecuteDate1 for the temp-table loads and closed in finally. SQL Server
            // drops a ## temp table once the session that created it ends, so the later reads rely
            // on those sessions still being open.
            List<SqlConnection> conns = new List<SqlConnection>();
            try
            {
                string classNamespace = GetType().Namespace;
                System.Data.DataTable dt = LANTAVIAHelper.GetERPDB(conStr);

                // Only the first tenant row is used; an empty result throws here and the run ends
                // in the catch below.
                string TenantId = dt.Rows[0]["TenantId"].ToString();
                string TenantCode = dt.Rows[0]["TenantCode"].ToString();
                // Prefix of the watermark key. Each source gets its own key
                // "<class><tenantCode>:<target table>", so sources advance independently.
                string classFullName = GetType().Name + TenantCode;

                // Default3 is the local target table, Default4 the source database used as a name
                // prefix in the query, and SSCode both the operation-code prefix and the
                // temp-table suffix.
                string ssCheckSql = " select Default3,Default4,SSCode  from LantaviaSS where TenantId='" + TenantId + "' and Default4 is not null";
                System.Data.DataTable ssDT = LANTAVIAHelper.ExecuteTable(conStr, ssCheckSql);
                // Database server time, stamped as CreationTime on the inserted lot rows.
                DateTime now2 = LANTAVIAHelper.GetServiceTime(conStr);
                string UserIdSql = "select Id from SysUserInfo where UserCode='Job' and tenantid='"+ TenantId + "'";
                // Id of the user with code Job. If there is no such user this is null, and the
                // string concatenation below writes it as an empty string.
                string UserId = LANTAVIAHelper.ExecuteScalar(conStr, UserIdSql)?.ToString();
                List<Task> taskEqList = new List<Task>();
                List<string> tableNames = new List<string>();
                foreach (System.Data.DataRow d in ssDT.Rows)
                {
                    string SSCode = d["SSCode"].ToString();
                    string mesTableName = d["Default3"].ToString();
                    // Lower bound for this source. The query uses >=, so rows at exactly the
                    // stored time are read again; the EqpMesId check in the later insert keeps
                    // them from being duplicated.
                    DateTime mesTime = LANTAVIAHelper.GetTime(conStr, classNamespace, classFullName + ":"+ mesTableName, TenantId);
                    string tempTableName = SSCode;
                    string Database = d["Default4"].ToString();
                    // Result 1 becomes 合格, 2 becomes 不合格, and anything else '0'; rows with Result
                    // '0' or an empty value are filtered out. ICSMO has no database prefix, so it
                    // resolves in the database of conStr, where the tenant filter also applies.
                    string dataSql = string.Format(
                            @"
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

                               ", 
                            SSCode, tempTableName, Database, Database, Database, Database, Database, Database, Database, TenantId, mesTime);
                    // The closure captures variables declared inside this loop body, so each task
                    // runs its own source's query. A load that returns false leaves the source out
                    // of every later stage, including its watermark.
                    Task t = new Task(() =>
                    {

                        if (LANTAVIAHelper.ExecuteDate1(conStr, dataSql, conns))
                        {
                            // List<T> is not thread-safe, so concurrent tasks append under a lock.
                            lock (tableNames)
                            {
                                tableNames.Add("##TempEqpMsg" + tempTableName + ":"+ mesTableName);
                            }
                        }
                    });
                    taskEqList.Add(t);
                    t.Start();
                }
                // Blocks until every load finishes. A load task that throws makes this rethrow,
                // which ends the run before any insert.
                Task.WhenAll(taskEqList).GetAwaiter().GetResult();
                string lotSql = "";
                string updateSql = "";
                foreach (var name in tableNames)
                {
                    string tempName = name.Split(':')[0];
                    // Adds one lot per distinct order, order id, barcode and equipment order that
                    // is not yet in LantaviaMo2Lot for this tenant, keeping the largest laser code
                    // in Default1. Example: three temp rows for barcode B1 on order M1 collapse
                    // into one new lot with LotQty 1.
                    lotSql+=
                        @"Insert into LantaviaMo2Lot(MOID,MoCode,Moseq,Lotno,LotSeq,LotQty,LotStatus,TenantId,CreationTime,CreatorUserID,CreatorUserName,Default1,Default2)
                                          select 工单ID,工单,1,条码,1,1,'lotstatus_new','"+ TenantId + "','"+now2.ToString("yyyy-MM-dd HH:mm:ss")+"','"+ UserId + "','Job',max(激光码),设备工单 from "+ tempName + @" a
                                          Left Join LantaviaMo2Lot b on a.工单=B.MOCODE AND B.TENANTID='"+ TenantId + @"' AND A.条码=B.LOTNO
                                          WHERE B.ID IS NULL
                                          GROUP BY 工单ID,工单,条码,设备工单
                                           ";
                    // Sets Default1 on matching lots to the largest non-empty laser code seen for
                    // that order and barcode. All inserts come before all updates in the combined
                    // batch, so newly added lots are refreshed too.
                    updateSql +=
                        @"update  b set b.Default1=a.激光码
                                             from( select 工单,条码,max(激光码) as 激光码  From  " +tempName+" where isnull(激光码,'')<>'' group by 工单,条码 ) a " +
                        @"
                                             inner join LantaviaMo2Lot b on a.工单=b.MoCode and a.条码=b.LotNo and b.tenantId='"+ TenantId + @"'
                                             ";


                }

                log.Info("同步条码信息");
                LANTAVIAHelper.ExecuteDate1(conStr, lotSql+ @" 
                                            " +updateSql, null);
                log.Info("结束");
                taskEqList.Clear();
                foreach (var name in tableNames)
                {
                    string[] names = name.Split(':');
                    string tempName = names[0];
                    string mesname = names[1];
                    // Copies only check rows whose EqpMesId is not yet in the target table, so
                    // re-reading boundary rows adds nothing twice.
                    string eqpCheckDataSql =
                        @"Insert into  " + mesname + @"(LotNo,LaserCode,MoCode,RouteCode,RouteName,OpCode,OpName,OnLineTime,OffLineTime,Result,CheckName,CheckData,TenantId,EqpMesId,Default2)
                                          SELECT  条码,激光码,工单,工艺路线编码,工艺路线名称,工序编码,工序名称,工序入站时间,工序出站时间,结果,质检项名称,质检数据,'"+ TenantId + @"',a.EqpMesId,设备工单 FROM " + tempName+ @" a
                                          Left join "+ mesname + @" b On A.EqpMesId=B.EqpMesId
                                          WHERE B.ID IS NULL

                                       ";
                    // Each target table is filled by its own task. Task.WaitAll below rethrows a
                    // failure as an AggregateException, which skips every watermark update.
                    taskEqList.Add(Task.Run(() =>
                    {
                        log.Info("插入设备检验数据" + name + "开始");
                        LANTAVIAHelper.ExecuteDate(conStr, eqpCheckDataSql);
                        log.Info("插入设备检验数据" + name + "结束");
                    }));
                }
                Task.WaitAll(taskEqList.ToArray());
                foreach (var name in tableNames)
                {
                    string[] names = name.Split(':');
                    string tempName = names[0];
                    string mesname = names[1];
                    // The text after -- is a SQL comment, so only the SELECT runs and the temp
                    // table is not dropped here.
                    string checkMaxTime = "Select Max(工序出站时间) from " + tempName + "; --drop table " + tempName;//找时间
                    object maxtime = LANTAVIAHelper.ExecuteScalar(conStr, checkMaxTime);
                    // A temp table with no rows yields DBNull, and that source keeps its old
                    // watermark.
                    if (maxtime == null || maxtime == DBNull.Value) continue;
                    // Moves the watermark to the latest 工序出站时间 loaded. Example: rows ending at
                    // 10:05 and 10:07 store 10:07 as the next lower bound.
                    LANTAVIAHelper.UpdateTime(conStr, classNamespace, classFullName + ":" + mesname, TenantId, Convert.ToDateTime(maxtime));
                }

            }
            catch (Exception ex)
            {
                log.Error(ex.ToString());
            }
            finally
            {
                // Only connections that are still open are closed and disposed.
                conns.ForEach(a => { if (a.State == System.Data.ConnectionState.Open) { a.Close(); a.Dispose(); } });
            }

        }
    }
}
