/*
 * Assigns a fixed route to manufacturing orders by item-code prefix, per tenant, as a Quartz job.
 * For each tenant and each prefix-to-route pair, it selects LantaviaMo orders whose MoCode starts
 * with 'MOSCZP' and that have no LantaviaMo2Route row. For each order it batches a route link, a
 * copy of the route's operations into LantaviaMoRoute2Op and an update of MoRoute on icsmo.
 */
using System;
using System.Collections.Generic;
using System.Data.OleDb;
using System.Data.SqlClient;
using System.Data;
using System.Linq;
using Quartz;
 using log4net;
using log4net.Repository.Hierarchy;
using System.Reflection;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace BrilaTro.FromERP.U8
{
    public class LantaviaAutoSyncMoRoute : IJob {


        /// <summary>
        /// One static lock per job class keeps overlapping triggers in this process from running
        /// together.
        /// </summary>
        static object key = new object();
        private static readonly ILog log = LogManager.GetLogger(System.Reflection.MethodBase.GetCurrentMethod().DeclaringType);

        public void Execute(IJobExecutionContext context){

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

            try {
                string localConnString = LANTAVIAHelper.GetConnectString();
                string ModulCode = this.GetType().Namespace;

                DataTable erpdt = LANTAVIAHelper.GetERPDB(localConnString);
                // An order whose ItemCode starts with 'A2003' gets 'ZP04_Route', and likewise for
                // the other pairs.
                Dictionary<string, string> ruledic = new Dictionary<string, string>() {{ "A2001", "ZP01_Route" }, { "A2002", "ZP02_Route" }, { "KA10", "ZP03_Route" }, { "A2003", "ZP04_Route" }};
                foreach (DataRow dtDetailsRow in erpdt.Rows)
                {

                    string sErpDb = LANTAVIAHelper.GetConfigString()["ERPDB"];

                    string checkmotenantid = dtDetailsRow["TenantId"].ToString().Replace("'", "''");
                    string checkmotenantcode = dtDetailsRow["TenantCode"].ToString();
                    foreach (var item in ruledic)
                    {
                        // The NOT EXISTS on LantaviaMo2Route makes later runs skip orders already
                        // routed in this tenant.
                        string sql = $@"     select a.MoCode,a.MoSeq, a.Id from LantaviaMo a with(nolock)
	   where a.ItemCode like '{item.Key}%' and a.MoCode  like 'MOSCZP%' and not exists (select MoCode from LantaviaMo2Route with(nolock) where MoCode=a.MoCode and TenantId=a.TenantId)  and TenantId='{checkmotenantid}'  ";
                        DataTable dt = LANTAVIAHelper.ExecuteTable(localConnString, sql);
                        if (dt != null && dt.Rows.Count>0)
                        {
                            string sql1 = "";
                            foreach (DataRow dr in dt.Rows)
                            {
                                // MoId and MoSeq come from the order, and RouteId and RouteCode
                                // from the single matching LantaviaRoute row; if there is no route
                                // row, no link is written.
                                sql1 += $@"
	    insert into LantaviaMo2Route (MoId,RouteId,MoCode,MoSeq, RouteCode,IsMRoute, TenantId,CreationTime,CreatorUserId,CreatorUserName)
	   select top 1 {dr["Id"].ToInt64()},Id,'{dr["MoCode"].ToString().Replace("'", "''")}',{dr["MoSeq"].ToInt64()},RouteCode,'Y','{checkmotenantid}',GETDATE(),'c65321b94c804dc26eb93a0ba67c8a2a','jobuser' from LantaviaRoute   where RouteCode='{item.Value}'  and TenantId='{checkmotenantid}'  ";
                                // Each route operation becomes an order operation with OpLevel 'A'
                                // and ParallelOp 'N'.
                                sql1 += $@"
   insert into LantaviaMoRoute2Op (MoId,RouteId,OpId,MoCode,MoSeq, RouteCode,OpCode,OpSeq,OpControl ,OpLevel ,OpControlSeq,ParallelOp
        ,TenantId,CreationTime,CreatorUserId,CreatorUserName)
	   select {dr["Id"].ToInt64()},RouteId,OpId,'{dr["MoCode"].ToString().Replace("'", "''")}',{dr["MoSeq"].ToInt64()},RouteCode,OpCode,OpSeq,OPControl,'A',OpControlSeq,'N','{checkmotenantid}',GETDATE(),'c65321b94c804dc26eb93a0ba67c8a2a','jobuser'  from LantaviaRoute2Op  where RouteCode='{item.Value}'  and TenantId='{checkmotenantid}'  ";
                                // Writes the route code to the icsmo row with the same Id even
                                // when no LantaviaRoute row was found, since this update does not
                                // depend on the insert above.
                                sql1 += $@" update icsmo set MoRoute='{item.Value}' where Id={dr["Id"].ToInt64()}  and TenantId='{checkmotenantid}'  ";

                            }
                            // All statements for this prefix run in one call; an exception here
                            // ends the whole run through the outer catch.
                            LANTAVIAHelper.ExecuteDate(localConnString, sql1);
                        }
                    }
                }
            }catch(Exception ex){
                log.Error(ex.ToString());
            }
        }

    }
}
