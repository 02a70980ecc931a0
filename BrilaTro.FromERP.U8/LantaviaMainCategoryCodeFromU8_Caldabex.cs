/*
 * Copies the ERP inventory class tree into LantaviaMainCategoryCode for each tenant that has a
 * database mapped in the Workpoint_ERPDB setting. Each run first parses that setting into
 * workpoint and database pairs. For every tenant from LANTAVIAHelper.GetERPDB it then builds one
 * batch: load all inventory classes with their parent code into #TempItemCategory, delete local
 * categories whose code is gone, update matching ones and insert new ones. The Quartz entry point
 * runs these one at a time under a static lock, and failures are logged, not rethrown.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Reflection;

namespace BrilaTro.FromERP.U8
{


 

    public class LantaviaMainCategoryCodeFromU8_Caldabex : Quartz.IJob
    {
        static object key = new object();
        static readonly log4net.ILog log = log4net.LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);
        public void Execute(Quartz.IJobExecutionContext context)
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
                string con = LANTAVIAHelper.GetConnectString();
         
                string NameSpace = GetType().Namespace;


                //获取U8连接
                List<string> WorkpointList = LANTAVIAHelper.GetConfigString()["Workpoint_ERPDB"].Split(',').ToList();

                // The setting is a comma-separated list of workpoint|database entries. For
                // example, 'W1|DB1,W2' gives one link, W1 to DB1; 'W2' is skipped because it has
                // no '|', and any parts after the second are ignored.
                List<WorkpointERPDBLink> Workpoint_ERPDBList = new List<WorkpointERPDBLink>();

                foreach (string i in WorkpointList)
                {
                    if (i.Split('|') != null && i.Split('|').Count() > 1)
                    {
                        WorkpointERPDBLink pointerpdblink = new WorkpointERPDBLink();
                        pointerpdblink.Workpoint = i.Split('|')[0];

                        pointerpdblink.ERPDB = i.Split('|')[1];
           
                        Workpoint_ERPDBList.Add(pointerpdblink);
                    }
                }


                    //同步U8产品类别
                    DataTable tenantTable = LANTAVIAHelper.GetERPDB(con);
                foreach (DataRow row in tenantTable.Rows)
                {
                    string tenantid = row["TenantId"].ToString();
                    string TenantCode = row["TenantCode"].ToString();
                    string erpId = row["ErpID"].ToString();
                    string JobName = GetType().Name + TenantCode;


                    // The tenant code is matched against the workpoint. With duplicate workpoints
                    // the last entry wins, and a tenant with no entry is skipped.
                    WorkpointERPDBLink pointerpdblink = Workpoint_ERPDBList.FindLast(a => a.Workpoint == TenantCode);
                    if (pointerpdblink == null)
                    {
                        continue;
                    }

                    string TenantERP = pointerpdblink.ERPDB;
                    // The parent is the class one grade higher whose code is a prefix, e.g. '0101'
                    // at grade 2 gets '01' at grade 1. Every class is read on each run because the
                    // time filter is commented out. If there are none, RETURN ends the batch
                    // before any delete.
                    string Sql =  @" select a.cInvCCode as ItemMainCategoryCode
                                ,a.cInvCName as ItemMainCategoryName
                                ,'' as ItemMainCategoryDesc
                                ,getdate()  MTime 
                                ,p.parentCode
                                  INTO #TempItemCategory
                                from {1}.dbo.[InventoryClass] a  with(nolock)  
                                left join 
                                (
	                                select cc.cInvCCode,cc_p.cInvCCode parentCode
                                from {1}.dbo.InventoryClass cc   with(nolock) 
                                left join {1}.dbo.InventoryClass cc_p   with(nolock) on cc.cInvCCode like  cc_p.cInvCCode+'%' 
                                        and cc.iInvCGrade=cc_p.iInvCGrade+1
                                ) p ON a.cInvCCode=p.cInvCCode
                                where 1=1
                                -- and A.ModifiedOn>=@LastTime  
                                 ORDER BY A.cInvCCode

                                   IF NOT EXISTS(SELECT * FROM #TempItemCategory)
                            RETURN";

                    // This query text uses only {1}, the mapped database; erpId fills {0}, which
                    // it does not contain.
                    Sql=string.Format (Sql, erpId, TenantERP);

                    // LANTAVIAHelper.Time gets the job identity (namespace, class name plus tenant
                    // code, tenant id) and the temp table name. Its result becomes the start of
                    // the batch, and the statements below are appended after it.
                    Sql = LANTAVIAHelper.Time(NameSpace, JobName, tenantid, Sql, "#TempItemCategory");
                    

                    // Collects the tenant's local categories whose code has no InventoryClass row,
                    // then deletes them, so classes removed in the ERP disappear locally too.
                    Sql += "--删除数据\r\n                               \r\n                            SELECT a.ItemMainCategoryCode INTO #tableItemCategory \r\n                                FROM LantaviaMainCategoryCode a With(NoLock)\r\n                                LEFT JOIN {1}.dbo.[InventoryClass] b With(NoLock) ON a.ItemMainCategoryCode=b.cInvCCode\r\n\t                            WHERE b.cInvCCode is null \r\n\t\t\t\t\t\t\t\tand a.TenantId='{0}' \r\n\r\n                                DELETE LantaviaMainCategoryCode \r\n                                WHERE TenantId='{0}' and  ItemMainCategoryCode IN ( SELECT ItemMainCategoryCode from #tableItemCategory) ";
                    Dictionary<string, string> colsupdate = new Dictionary<string, string>();
                    colsupdate.Add("ItemMainCategoryCode", "a.ItemMainCategoryCode");
                    colsupdate.Add("ItemMainCategoryName", "a.ItemMainCategoryNAME");
                    colsupdate.Add("ItemMainCategoryDesc", "a.ItemMainCategoryDesc");
       
                    colsupdate.Add("LastModificationTime", "a.MTime");

                    colsupdate.Add("PCode", "a.parentCode");
       
                    // The text after the UpdateSQL output supplies the source rows:
                    // #TempItemCategory joined by code to the tenant's existing categories.
                    Sql += LANTAVIAHelper.UpdateSQL("b",colsupdate) + " #TempItemCategory a\r\n                            INNER JOIN LantaviaMainCategoryCode b ON a.ItemMainCategoryCode=b.ItemMainCategoryCode  \r\n                            WHERE b.TenantId='" + tenantid + "'  ";

                    Dictionary<string, string> colsinsert = new Dictionary<string, string>();
                    colsinsert.Add("ItemMainCategoryCode", "a.ItemMainCategoryCode");
                    colsinsert.Add("ItemMainCategoryName", "a.ItemMainCategoryNAME");
                    colsinsert.Add("ItemMainCategoryDesc", "a.ItemMainCategoryDesc");
          
         
                    colsinsert.Add("LastModificationTime", "a.Mtime");

                    colsinsert.Add("PCode", "a.parentCode");

                    colsinsert.Add("CreationTime", "a.MTime");
                    colsinsert.Add("CreatorUserId", "'job'");
                    colsinsert.Add("CreatorUserName", "'job'");
                    colsinsert.Add("TenantId", "'" + tenantid + "'");

                    // Inserts only codes that have no row for the tenant yet. CreationTime and
                    // LastModificationTime both get MTime, the getdate() of the load.
                    Sql += LANTAVIAHelper.InsertSQL("LantaviaMainCategoryCode", colsinsert) + "  #TempItemCategory a\r\n                            LEFT JOIN LantaviaMainCategoryCode b ON a.ItemMainCategoryCode=b.ItemMainCategoryCode and b.TenantId='{0}'\r\n                            WHERE 1=1\tand b.ItemMainCategoryCode is null \r\n\t \r\n\t                         ";

                    Sql += " DROP TABLE #TempItemCategory  DROP TABLE #tableItemCategory ";

                    // Second pass: {0} tenant id, {1} mapped database, {2} erpId. Appended text
                    // must contain no other braces, or Format throws.
                    Sql = string.Format(Sql, tenantid, TenantERP, erpId);



                    LANTAVIAHelper.ExecuteDate(con, Sql);

       
                }

            }
            catch (Exception ex)
            {
                // Caught here, so the entry point never sees sync errors. A failure still stops
                // the remaining tenants for this run.
                log.Error(ex.ToString());
            }
        }
    }
}
