/*
 * Attaches a routing to manufacturing orders that are still in their initial status and have none
 * yet. For each tenant, one query finds such orders whose item has a reference route (IsRef='Y').
 * For each order found, three statements are appended to one batch: a LantaviaMo2Route header row,
 * LantaviaMoRoute2Op rows for the route's operations, and an update of MoRoute on icsmo. The batch
 * runs in one ExecuteDate call per tenant.
 */
using Aspose.Cells;
using BrilaTro.FromERP.U8;
using log4net;
using MySql.Data.MySqlClient;
using Newtonsoft.Json;
using NPinyin;
using Quartz;
using System;
using System.Data;
using System.Data.SqlTypes;

namespace BrilaTro.FromERP.U8
{
    public class LantaviaAutoSyncMoRoute_Zenvotra : IJob
    {
        /// <summary>
        /// Static lock, so overlapping triggers of this job in one process run in turn.
        /// </summary>
        private static object key = new object();
        private static ILog log = LogManager.GetLogger(System.Reflection.MethodBase.GetCurrentMethod().DeclaringType);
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
                #region 工单生成工序路线
                string conString = LANTAVIAHelper.GetConnectString();
                string FileNames = this.GetType().Namespace;
                string FunctionName = this.GetType().Name;
                DataTable dt = LANTAVIAHelper.GetERPDB(conString);
 
                foreach (DataRow dr in dt.Rows)
                {
                    // Single quotes in the tenant id and in every text value spliced into the SQL
                    // are doubled so they stay inside their literals. Ids pass through ToInt64 and
                    // are written as numbers.
                    string tenantId = dr["TenantId"].ToString().Replace("'", "''");
                    string tenantCode = dr["TenantCode"].ToString();
                    // The 'RouteCode is not null' filter keeps only orders whose item has a
                    // reference route. NOT EXISTS skips orders that already have a route row, so a
                    // rerun does not add them again.
                    string sql = @"    
select a.MoCode,a.MoSeq, a.Id,a.ItemCode ,b.RouteCode
from LantaviaMo a with(nolock)
left join LantaviaItem2Route b with(nolock) on a.ItemCode=b.ItemCode and b.IsRef='Y'  and a.TenantId=b.TenantId
	   where  a.MoStatus='mostatus_initial' 
and not exists (select MoCode from LantaviaMo2Route with(nolock) where MoCode=a.MoCode)  and a.TenantId='" + tenantId + @"'    and b.RouteCode is not null ";
                    DataTable tab = LANTAVIAHelper.ExecuteTable(conString, sql);
                    if (tab != null && tab.Rows.Count > 0)
                    {
                        string sql2 = "";
                        for (int i = 0; i < tab.Rows.Count; i++)
                        {
                            DataRow dr1 = tab.Rows[i];
                            // top 1 takes a single reference route as the header row. The next
                            // insert copies every operation of the route code found by the query,
                            // with OpLevel 'A', ParallelOp 'N' and fixed creator values.
                            sql2 += @"
	    insert into LantaviaMo2Route (MoId,RouteId,MoCode,MoSeq, RouteCode,IsMRoute, TenantId,CreationTime,CreatorUserId,CreatorUserName)
	   select top 1 " + dr1["Id"].ToInt64() + ",RouteId,'" + dr1["MoCode"].ToString().Replace("'", "''") + "'," + dr1["MoSeq"].ToInt64() + ",RouteCode,'Y','" + tenantId + @"',GETDATE(),'c65321b94c804dc26eb93a0ba67c8a2a','syncuser' from LantaviaItem2Route a  where ItemCode='" + dr1["ItemCode"].ToString().Replace("'", "''") + @"' and a.IsRef='Y'  and TenantId='" + tenantId + @"'  ";
                            sql2 += @"
   insert into LantaviaMoRoute2Op (MoId,RouteId,OpId,MoCode,MoSeq, RouteCode,OpCode,OpSeq,OpControl ,OpLevel ,OpControlSeq,ParallelOp
        ,TenantId,CreationTime,CreatorUserId,CreatorUserName)
	   select " + dr1["Id"].ToInt64() + ",RouteId,OpId,'" + dr1["MoCode"].ToString().Replace("'", "''") + "'," + dr1["MoSeq"].ToInt64() + ",RouteCode,OpCode,OpSeq,OPControl,'A',OpControlSeq,'N','" + tenantId + @"',GETDATE(),'c65321b94c804dc26eb93a0ba67c8a2a','syncuser'  from LantaviaItemRoute2Op a where ItemCode='" + dr1["ItemCode"].ToString().Replace("'", "''") + @"' and a.RouteCode='" + dr1["RouteCode"].ToString().Replace("'", "''") + @"'  and TenantId='" + tenantId + @"'  ";
                            sql2 += @" update icsmo set MoRoute='" + dr1["RouteCode"].ToString().Replace("'", "''") + "' where Id=" + dr1["Id"].ToInt64() + @"  and TenantId='" + tenantId + @"'  ";
                        }
                        LANTAVIAHelper.ExecuteDate(conString, sql2);
                    }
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
