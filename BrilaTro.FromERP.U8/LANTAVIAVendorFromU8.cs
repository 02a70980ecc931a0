/*
 * Synchronises the U8 Vendor table into LANTAVIAVendor for each tenant row of
 * LANTAVIAHelper.GetERPDB. The U8 database for a tenant comes from the Workpoint_ERPDB setting,
 * matched by tenant code. Per tenant, one SQL batch loads vendors modified since @LastTime into
 * #TempVendor and passes it through LANTAVIAHelper.Time. The batch then deletes local vendors that
 * U8 no longer has, updates existing vendors and inserts new ones. Execution is serialised per
 * class by a static lock taken in the Quartz entry point.
 */
using log4net;
using Quartz;
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.OleDb;
using System.Data.SqlClient;
using System.Linq;
using System.Reflection;
using System.Web;

namespace BrilaTro.FromERP.U8
{
    //供应商档案：U8.供应商档案 ->WMS.供应商档案
    public class LANTAVIAVendorFromU8 : IJob
    {
        /// <summary>
        /// Shared by all instances of this job class, so concurrent triggers in one process run one
        /// after another.
        /// </summary>
        private static Object key = new Object();
        private static ILog log = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);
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
        /// Errors anywhere, including in one tenant's batch, end the whole run and are only logged.
        /// </summary>
        public void Execute()
        {
            try
            {
                string connectstring = LANTAVIAHelper.GetConnectString();

                string NameSpace = this.GetType().Namespace;
                DataTable dtdb = LANTAVIAHelper.GetERPDB(connectstring);
                //获取U8和工厂关联信息
                var LinkDBs = LANTAVIAHelper.GetConfigString()["Workpoint_ERPDB"].Split(',').ToList();
                // Parsed once per run from a comma-separated list of Workpoint|ERPDB pairs. An
                // entry without a '|' is dropped, and text after a second '|' is ignored.
                List<WorkpointERPDBLink> workpointERPDBLinks = new List<WorkpointERPDBLink>();
                foreach (var item in LinkDBs)
                {
                    if (item.Split('|') != null && item.Split('|').Count() > 1)
                    {
                        WorkpointERPDBLink workpointERPDBLink = new WorkpointERPDBLink { Workpoint = item.Split('|')[0], ERPDB = item.Split('|')[1] };
                        workpointERPDBLinks.Add(workpointERPDBLink);
                    }
                }
                foreach (DataRow dr in dtdb.Rows)
                {
                    string TenantId = dr["TenantId"].ToString();
                    string TenantCode = dr["TenantCode"].ToString();
                    string ERPID = dr["ErpID"].ToString();
                    string JobName = this.GetType().Name + TenantCode;

                    // FindLast means the later entry wins when a tenant code is listed twice; for
                    // example, "W1|DB_A,W1|DB_C" maps W1 to DB_C.
                    var workpointERPDBLink = workpointERPDBLinks.FindLast(a => a.Workpoint == TenantCode);
                    // A tenant with no mapping is skipped rather than read from a default
                    // database.
                    if (workpointERPDBLink == null)
                        continue;
                    string ERPDB = workpointERPDBLink.ERPDB;

                    // The batch exits through RETURN when no vendor changed since @LastTime, so
                    // everything appended later, including the delete step, runs only when at
                    // least one vendor changed.
                    string sql = @"




                                    select 
                                        a.cVenCode AS cVenCode ,
                                        NEWID() AS ID,
                                        a.cVenName AS cVenName ,
                                        a.cVenAbbName AS cVenAbbName ,
                                        a.cVCCode AS cVCCode , 
                                         a.cMemo as cMemo,
                                        a.dModifyDate AS MTIME
                                  
                                        INTO #TempVendor
                                        from {1}.dbo.Vendor a 
                                       -- LEFT JOIN {1}.dbo.VendorClass b ON a.cVCCode = b.cVCCode
                                    --    LEFT JOIN {1}.dbo.PayCondition c ON a.cVenPayCond = c.cPayCode  
                                        where a.dModifyDate>=@LastTime
                                        ORDER BY a.cVenCode

                                        IF NOT EXISTS(SELECT * FROM #TempVendor)
                                        RETURN

 

                                        IF NOT EXISTS(SELECT * FROM #TempVendor)
                                        RETURN";

                    sql = LANTAVIAHelper.Time(NameSpace, JobName, TenantId, sql, "#TempVendor");
                    // Collects this tenant's vendor codes that no longer exist in U8 Vendor, then
                    // deletes them. The comparison is against the full Vendor table, not just the
                    // changed rows in #TempVendor.
                    sql += @"--删除数据
                               

                        SELECT  a.VendorCode INTO #tableLANTAVIAVendor
                        FROM LANTAVIAVendor a With(NoLock)
                        LEFT JOIN {1}.dbo.Vendor B  With(NoLock) ON a.VendorCode=b.cVenCode  
		                        WHERE a.TenantId='{0}' and b.cVenCode IS NULL   

	                        DELETE LANTAVIAVendor 
	                        WHERE TenantId='{0}' and  VendorCode IN ( SELECT VendorCode from #tableLANTAVIAVendor)

                                ";

                    // Holds the update columns first; the insert below reuses the same dictionary
                    // with more keys added, so the insert writes all eleven columns.
                    Dictionary<string, string> dic = new Dictionary<string, string>();
                    dic.Add("VendorName", "a.cVenName");
                    dic.Add("VendorShortName", "a.cVenAbbName");
                    dic.Add("Memo", "a.cMemo");
                    dic.Add("LastModifierUserId", "'job'");
                    dic.Add("LastModifierUserName", "'job'");
                    dic.Add("LastModificationTime", "a.Mtime");

                    // Overwrites name, short name and memo for vendors already stored under this
                    // tenant; LastModificationTime takes the U8 modify date, not the job's run
                    // time.
                    sql += LANTAVIAHelper.UpdateSQL("b", dic) + @" #TempVendor a
                            INNER JOIN LANTAVIAVendor b ON a.cVenCode=b.VendorCode and b.TenantId='{0}'      ";

                    // Dictionary.Add throws on a repeated key, so these keys must stay distinct
                    // from the six update keys above.
                    dic.Add("VendorCode", "a.cVenCode");
                    dic.Add("CreationTime", "a.MTime");
                    dic.Add("CreatorUserId", "'job'");
                    dic.Add("CreatorUserName", "'job'");
                    // Concatenated directly here, whereas the join conditions use the {0}
                    // placeholder; both end up holding the tenant id.
                    dic.Add("TenantId", "'" + TenantId + "'");

                    // Anti-join on VendorCode within the tenant, so only vendors absent locally
                    // are inserted.
                    sql += LANTAVIAHelper.InsertSQL("LANTAVIAVendor", dic) + @"  #TempVendor a
                            LEFT JOIN LANTAVIAVendor b ON a.cVenCode=b.VendorCode and  b.TenantId='{0}'  
                            WHERE b.VendorCode IS NULL  
                            ";
                    // Both temp tables are dropped only on this path; the early RETURN leaves
                    // before this line.
                    sql += @" DROP TABLE #TempVendor DROP TABLE #tableLANTAVIAVendor";

                    // {0} is the tenant id and {1} the mapped U8 database name throughout the
                    // batch.
                    sql = string.Format(sql, TenantId, ERPDB);
                    LANTAVIAHelper.ExecuteDate(connectstring, sql);
                }
            }
            catch (Exception ex)
            {
                log.Error(ex.ToString());
            }
        }
    }
}
