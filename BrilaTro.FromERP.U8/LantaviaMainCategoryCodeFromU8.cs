/*
 * Synchronises inventory classes into LantaviaMainCategoryCode from ERP databases that
 * configuration assigns to each workpoint. Execute(context) runs one job at a time and logs around
 * the parameterless Execute. That method first parses the Workpoint_ERPDB setting into
 * workpoint/database pairs. For each tenant whose TenantCode matches a workpoint, it builds and
 * runs one SQL batch. The batch stages classes with their parent code and passes through
 * LANTAVIAHelper.Time. It then deletes tenant rows whose class code is gone, updates matching rows
 * and inserts new ones.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Reflection;
using Quartz;
using log4net;

namespace BrilaTro.FromERP.U8
{
    /// <summary>
    /// task
    /// </summary>
    public class LantaviaMainCategoryCodeFromU8 : IJob
    {
        //object lock key
        private static object key = new object();
        //ILog
        private static readonly ILog log = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);
        //Execute
        public void Execute(IJobExecutionContext context)
        {
            try
            {
                // The shared static key stops two runs of this job in one process from
                // overlapping.
                lock (key)
                {
                    log.Info("开始……………………………………………………………………");
                    Execute();
                    log.Info("结束……………………………………………………………………");
                }
            }
            catch (Exception ex)
            {
                // Logged only, so a failed run is not reported to the scheduler.
                log.Error(ex.ToString());
            }
        }
        //Execute
        public void Execute()
        {
            try
            {
                string connString = LANTAVIAHelper.GetConnectString();

                string taskName = GetType().Namespace;


                // The setting is a comma-separated list of 'workpoint|database' entries;
                // 'W01|DB_A,W02|DB_B' gives two pairs.
                List<string> workpointErpDbs = LANTAVIAHelper.GetConfigString()["Workpoint_ERPDB"].Split(',').ToList();

                List<WorkpointERPDBLink> ErpLst = new List<WorkpointERPDBLink>();

                foreach (string item in workpointErpDbs)
                {
                    // Only entries with a '|' become links. 'W03' alone is skipped, and
                    // 'W04|DB_C|x' maps W04 to DB_C, ignoring the rest.
                    if (item.Split('|') != null && item.Split('|').Count() > 1)
                    {
                        WorkpointERPDBLink erpDBLink = new WorkpointERPDBLink();
                        erpDBLink.Workpoint = item.Split('|')[0];
                        erpDBLink.ERPDB = item.Split('|')[1];
                        ErpLst.Add(erpDBLink);
                    }

                }

                DataTable dtTenant = LANTAVIAHelper.GetERPDB(connString);

                // The catch is outside this loop, so one tenant's exception ends the run for the
                // tenants after it.
                foreach (DataRow dr in dtTenant.Rows)
                {
                    string tenantID = dr["TenantId"].ToString();
                    string tenantCode = dr["TenantCode"].ToString();
                    string erpID = dr["ErpID"].ToString();
                    string jobName = GetType().Name + tenantCode;

                    // If a workpoint is listed twice, FindLast lets the later database win.
                    // Tenants with no entry are skipped.
                    WorkpointERPDBLink erpDbLink = ErpLst.FindLast(a => a.Workpoint == tenantCode);

                    if (erpDbLink == null)
                    {
                        continue;
                    }
                    string erpDB = erpDbLink.ERPDB;
                    // Every class is staged on each run, because the @LastTime filter is commented
                    // out. MTime is the current server time, so LastModificationTime moves forward
                    // on every matched row each run. The parent is a class whose code is a prefix
                    // and whose grade is one lower: '0101' at grade 2 gets '01' at grade 1.
                    // Top-grade classes get NULL.
                    string cmd = @" select a.cInvCCode as ItemMainCategoryCode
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
                    // {0} does not appear in this query; only {1} is filled, with the workpoint's
                    // database.
                    cmd = string.Format(cmd, erpID, erpDB);

                    #region 时间
                    // The returned text replaces cmd, and the delete, update and insert follow it.
                    cmd = LANTAVIAHelper.Time(taskName, jobName, tenantID, cmd, "#TempItemCategory");
                    #endregion

                    #region 更新数据
                    // Deletes this tenant's rows whose code no longer exists in InventoryClass. No
                    // organisation filter applies.
                    cmd += @"--删除数据
                               
                            SELECT a.ItemMainCategoryCode INTO #tableItemCategory 
                                FROM LantaviaMainCategoryCode a With(NoLock)
                                LEFT JOIN {1}.dbo.[InventoryClass] b With(NoLock) ON a.ItemMainCategoryCode=b.cInvCCode
	                            WHERE b.cInvCCode is null 
								and a.TenantId='{0}' 

                                DELETE LantaviaMainCategoryCode 
                                WHERE TenantId='{0}' and  ItemMainCategoryCode IN ( SELECT ItemMainCategoryCode from #tableItemCategory) ";
                    // Target column to source expression over alias a. Duplicate keys throw, so
                    // the insert-only additions below must be new columns.
                    Dictionary<string, string> dicF = new Dictionary<string, string>();
                    dicF.Add("ItemMainCategoryCode", "a.ItemMainCategoryCode");
                    dicF.Add("ItemMainCategoryName", "a.ItemMainCategoryNAME");
                    dicF.Add("ItemMainCategoryDesc", "a.ItemMainCategoryDesc");
                    dicF.Add("LastModificationTime", "a.MTime");
                    dicF.Add("PCode", "a.parentCode");
                    // Update step: rows matched on code within this tenant get new names,
                    // description, parent and modification time.
                    cmd += LANTAVIAHelper.UpdateSQL("b", dicF) + @" #TempItemCategory a
                            INNER JOIN LantaviaMainCategoryCode b ON a.ItemMainCategoryCode=b.ItemMainCategoryCode  
                            WHERE b.TenantId='" + tenantID + @"'  ";

                    //插入数据
                    dicF.Add("CreationTime", "a.MTime");
                    // The creator and tenant columns are added after the update text, so they are
                    // set only on new rows.
                    dicF.Add("CreatorUserId", "'job'");
                    dicF.Add("CreatorUserName", "'job'");
                    dicF.Add("TenantId", "'" + tenantID + @"'");

                    // Insert step: only codes with no row yet for this tenant are inserted.
                    cmd += LANTAVIAHelper.InsertSQL(@"LantaviaMainCategoryCode", dicF) + @"  #TempItemCategory a
                            LEFT JOIN LantaviaMainCategoryCode b ON a.ItemMainCategoryCode=b.ItemMainCategoryCode and b.TenantId='{0}'
                            WHERE 1=1	and b.ItemMainCategoryCode is null 
	 
	                         ";

                    cmd += @" DROP TABLE #TempItemCategory " +
                @" DROP TABLE #tableItemCategory ";
                    #endregion
                    // Second pass over the whole batch: {0} becomes the tenant ID and {1} the
                    // workpoint database.
                    cmd = string.Format(cmd, tenantID, erpDB, erpID);
                    // One call runs the tenant's full batch.
                    LANTAVIAHelper.ExecuteDate(connString, cmd);
                }

            }
            catch (Exception ex)
            {
                log.Error(ex.ToString());
            }
        }


    }
}
