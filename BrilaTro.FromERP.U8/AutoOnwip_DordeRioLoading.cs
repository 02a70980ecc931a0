/*
 * Copies part-binding (loading) records from each configured source database into
 * LantaviaEqpMesLoading for the first tenant that GetERPDB returns. For every LantaviaSS row that
 * has a database name, a parallel task selects non-deleted binding details newer than that
 * source's watermark into a global temp table named after SSCode. Only successful loads are queued
 * in tableNames. After all loads finish, one batch inserts unseen rows from every queued table,
 * and each source's watermark then moves to its latest binding time. The static lock serializes
 * scheduler firings.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
using System.Linq;
using System.Reflection;
using Quartz;
using log4net;
using System.Threading.Tasks;

namespace BrilaTro.FromERP.U8
{
    public class AutoOnwip_DordeRioLoading : IJob
    {
        /// <summary>
        /// Shared by all instances so overlapping triggers wait; otherwise two runs would use the
        /// same global temp table names.
        /// </summary>
        static readonly object key = new object();

        static ILog log = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);
        public void Execute(IJobExecutionContext context)
        {
            try
            {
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
        /// 同步公司部分设备数据
        /// </summary>
        public void Execute()
        {
            string conStr = LANTAVIAHelper.GetConnectString();
            // Passed to ExecuteDate1 and closed in finally. A ## temp table lives only while the
            // session that created it is open, so the insert and the watermark reads depend on
            // those sessions.
            List<SqlConnection> conns = new List<SqlConnection>();
            try
            {
                string nameSpace = this.GetType().Namespace;
                DataTable tenant = LANTAVIAHelper.GetERPDB(conStr);
                DateTime dtime2000 = new DateTime(2000, 1, 1);
                DateTime dtime = DateTime.Now;

                // Only the first tenant row is used; an empty result throws and ends the run in
                // the catch below.
                string tenantId = tenant.Rows[0]["TenantId"].ToString(); //租户ID
                string tenantCode = tenant.Rows[0]["TenantCode"].ToString();
                // Prefix of the per-source watermark key "<class><tenantCode>:<SSCode>".
                string TenantType = this.GetType().Name + tenantCode; //租户code

                string ssSql = " select Default3,Default4,SSCode  from LantaviaSS where TenantId='" + tenantId + "' and Default4 is not null";
                DataTable dtSS = LANTAVIAHelper.ExecuteTable(conStr, ssSql); //数据源数据
                DateTime serviceTime = LANTAVIAHelper.GetServiceTime(conStr);
                string UserSql = "select Id from SysUserInfo where UserCode='Job' and tenantid='" + tenantId + "'";
                string UserInfoId = LANTAVIAHelper.ExecuteScalar(conStr, UserSql)?.ToString();
                List<Task> tasks = new List<Task>();
                List<string> tableNames = new List<string>();
                #region 设备上料
                foreach (DataRow dr in dtSS.Rows)
                {
                    // This holds SSCode, so the temp-table suffix and the watermark key both come
                    // from SSCode; the Default3 column is not read by this job.
                    string Default3 = dr["SSCode"].ToString();
                    // Lower bound for CreateTime. The >= comparison re-reads rows at the stored
                    // time, and the EqpMesId check in the insert later skips them.
                    DateTime penDate = LANTAVIAHelper.GetTime(conStr, nameSpace, TenantType + ":" + Default3, tenantId);
                    string ssCode = dr["SSCode"].ToString();
                    string database = dr["Default4"].ToString();
                    // Work order and plan are LEFT joins, so 设备工单 and 工单 can be null. Route,
                    // process, material and dictionary are INNER joins, so a detail missing any of
                    // them is not copied.
                    string sql =
                $@" select base.Barcode 条码,base.LaserCode 激光码,wo.DocNo 设备工单,
                                         rou.Code as 工艺路线编码,rou.Name as 工艺路线名称,'{ssCode}'+'_'+p.Code 工序编码,p.Code+p.Name as 工序名称
                                         ,dic.Namec as 物料类别,ma.Code as 物料编码,ma.Name as 物料名称,detail.PartBarcode as 部件条码,detail.CreateTime as 绑定时间,
                                          detail.ID, PM_Plan.SrcDocNo as 工单
                                          Into ##TempEqpMsgLoading{Default3}
                                         from {database}.DBO.QM_ProductPartsDetail as detail WITH(NOLOCK)
                                         inner join {database}.DBO.QM_ProductPartsMain as main  WITH(NOLOCK) on detail.QM_ProductPartsMain_Id=main.Id
                                         inner join {database}.DBO.QM_ProductBase as base WITH(NOLOCK) on main.ProductId=base.Id
                                         left join  {database}.DBO.PM_WorkOrder wo WITH(NOLOCK) on base.WorkOrderId = wo.Id
                                         LEFT JOIN  {database}.dbo.[PM_Plan] AS PM_Plan WITH(NOLOCK) ON BASE.[PlanID] = PM_Plan.[Id]
                                         inner join {database}.DBO.PR_ProcessRoute rou WITH(NOLOCK) on base.PR_ProcessRouteId = rou.Id
                                         inner join {database}.DBO.PR_Process p WITH(NOLOCK) on p.Id = main.WorkplaceId 
                                         inner join {database}.DBO.Basic_Material ma WITH(NOLOCK) on main.PartMaterialId=ma.Id
                                         inner join {database}.DBO.Basic_Dictionary dic WITH(NOLOCK) on ma.MaterialType=dic.Id
                                         where detail.DeleteMark=0 and detail.CreateTime>='{penDate}'
                                         order by detail.CreateTime desc
                               ";
                    // The closure uses variables declared in this iteration. A load that returns
                    // false leaves its source out of both the insert and the watermark update.
                    Task tas = new Task(() =>
                    {
                        if (LANTAVIAHelper.ExecuteDate1(conStr, sql, conns))
                        {
                            // Serializes appends from concurrent tasks to the list, which is not
                            // thread-safe.
                            lock (tableNames)
                            {
                                tableNames.Add("##TempEqpMsgLoading" + Default3 + ":" + Default3);
                            }

                        }
                    });
                    tasks.Add(tas);
                    tas.Start();
                };
                // Task.WaitAll rethrows load failures as an AggregateException, ending the run
                // before any insert.
                Task.WaitAll(tasks.ToArray());
                string Sql = "";
                foreach (var tableName1 in tableNames)
                {
                    string tablename = tableName1.Split(':')[0];

                    // One statement per source. Rows whose ID already exists as EqpMesId in
                    // LantaviaEqpMesLoading are skipped, so boundary rows read again by >= are not
                    // duplicated.
                    Sql += $@"Insert into  LantaviaEqpMesLoading(LotNo,LaserCode,MoCode,RouteCode,RouteName,OpCode,OpName,ItemType,ItemCode,ItemName,PartBarcode,CreateTime,TenantId,EqpMesId,Default2)
                                          SELECT  条码,激光码,工单,工艺路线编码,工艺路线名称,工序编码,工序名称,物料类别,物料编码,物料名称,部件条码,绑定时间,'{tenantId}',A.ID,设备工单 FROM {tablename} a
                                          Left join LantaviaEqpMesLoading b On A.ID=B.EqpMesId
                                          WHERE B.ID IS NULL
                                           ";
                }
                log.Info("插入上料数据开始");
                // All sources are inserted in one call; if it fails, every watermark update is
                // skipped.
                LANTAVIAHelper.ExecuteDateNew(conStr, Sql);
                log.Info("插入上料数据结束");
                foreach (var tableName1 in tableNames)
                {
                    string tablename = tableName1.Split(':')[0];
                    string Default3 = tableName1.Split(':')[1];
                    string updateEqpMesSql = "Select Max(绑定时间) from " + tablename;
                    object time = LANTAVIAHelper.ExecuteScalar(conStr, updateEqpMesSql);
                    // An empty temp table gives DBNull, and that source keeps its previous
                    // watermark.
                    if (time == null || time == DBNull.Value) continue;
                    // Example: bindings at 08:00 and 08:30 move the watermark to 08:30, which
                    // becomes the next >= bound.
                    LANTAVIAHelper.UpdateTime(conStr, nameSpace, TenantType + ":" + Default3, tenantId, Convert.ToDateTime(time));
                }

                #endregion
                
               
            }
            catch (Exception ex)
            {
                log.Error(ex.ToString());
            }
            finally
            {
                conns.ForEach(a =>
                {
                    // Only connections that are still open are closed and disposed.
                    if (a.State == ConnectionState.Open)
                    {
                        a.Close();
                        a.Dispose();
                    }
                });
            }
        }
    }
}
