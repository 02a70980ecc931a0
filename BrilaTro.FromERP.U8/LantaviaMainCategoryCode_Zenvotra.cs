/*
 * Synchronises stock item categories and four flexible attribute segments from each tenant's ERP
 * database into LantaviaMainCategoryCode. Execute(context) runs one job at a time and logs around
 * the parameterless Execute, which builds and runs one SQL batch per tenant row. Each batch stages
 * changed categories with a parent code from a defined value set and passes the text through
 * LANTAVIAHelper.Time. It then deletes tenant rows whose code is gone, updates rows that match and
 * inserts missing ones. One dictionary, extended after the update, maps the columns for both
 * statements.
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
    public class LantaviaMainCategoryCode_Zenvotra : IJob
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
                // A static key shared by all instances keeps runs of this job from overlapping in
                // one process.
                lock (key)
                {
                    log.Info("开始……………………………………………………………………");
                    Execute();
                    log.Info("结束……………………………………………………………………");
                }
            }
            catch (Exception ex)
            {
                // Exceptions stop here and are only logged.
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
                DataTable dtTenant = LANTAVIAHelper.GetERPDB(connString);

                // Because the catch encloses the loop, a failure for one tenant leaves later
                // tenants unprocessed in this run.
                foreach (DataRow dr in dtTenant.Rows)
                {

                    // Re-read per tenant since the formatted result overwrites the variable.
                    string ERPDB = LANTAVIAHelper.GetConfigString()["ERPDB"];

                    string tenantID = dr["TenantId"].ToString();
                    string tenantCode = dr["TenantCode"].ToString();
                    string erpID = dr["ErpID"].ToString();
                    string jobName = GetType().Name + tenantCode;
                    // The tenant ID fills {0} of the template; 'erp_{0}' and tenant 7 give erp_7.
                    ERPDB = string.Format(ERPDB, tenantID);
                    // Only categories of organisation {0} are staged, and only if their category
                    // system is marked stock and they changed since @LastTime. The four private
                    // description segments are carried along for the Default columns. The parent
                    // code comes from the value set named in the subquery, limited to values valid
                    // today, from today's midnight to tomorrow's midnight. parentCode is NULL when
                    // nothing matches.
                    string cmd = @" select a.code as ItemMainCategoryCode
,b.Name as ItemMainCategoryName
,b.Description as ItemMainCategoryDesc
,a.ModifiedOn  MTime
,I.id as Org
,p.parentCode
,a.DescFlexField_PrivateDescSeg1
,a.DescFlexField_PrivateDescSeg2
,a.DescFlexField_PrivateDescSeg3
,a.DescFlexField_PrivateDescSeg4
  INTO #TempItemCategory
from {1}.dbo.[CBO_Category] a
left join {1}.dbo.CBO_CategoryType catt on catt.id=a.CategorySystem 
left join {1}.dbo.[CBO_Category_Trl] b on a.id=b.id  AND b.SysMLFlag='zh-CN'
left join {1}.dbo.[Base_Organization] AS I ON ( A.[Org] = I.[ID] )
left join {1}.dbo.[Base_Organization_Trl] AS J ON ( I.[ID] = J.[ID]   AND J.SysMLFlag='zh-CN') 
left join 
(
	SELECT 
	a2.code parentCode
	,a3.name parentName 
	, A .code
	, A1.[Name] 
	, a.level+1 层级  
FROM  {1}.dbo.Base_DefineValue AS A 
LEFT JOIN {1}.dbo.[Base_DefineValue_Trl] AS A1 ON(A1.SysMlFlag = 'zh-CN')  AND(A.[ID] = A1.[ID])
left join {1}.dbo.Base_DefineValue a2 on a2.id=a.ParentNode
 and a2.Effective_IsEffective=1
 and a2.Effective_DisableDate>= CAST ( CAST ( GETDATE( ) AS DATE ) AS VARCHAR ( 10 ) ) + ' 00:00:00' 
 AND a2.Effective_EffectiveDate< CAST ( CAST ( dateadd( DAY, 1, GETDATE( ) ) AS DATE ) AS VARCHAR ( 10 ) ) + ' 00:00:00' 
LEFT JOIN {1}.dbo.[Base_DefineValue_Trl] AS A3 ON(A3.SysMlFlag = 'zh-CN')  AND(A2.[ID] = A3.[ID])
WHERE 1=1
  and  A.[ValueSetDef] = (SELECT ID FROM {1}.dbo.Base_ValueSetDef_trl DD WHERE name = '库存分类' )
 and a.Effective_IsEffective=1
 and a.Effective_DisableDate>= CAST ( CAST ( GETDATE( ) AS DATE ) AS VARCHAR ( 10 ) ) + ' 00:00:00' 
 AND a.Effective_EffectiveDate< CAST ( CAST ( dateadd( DAY, 1, GETDATE( ) ) AS DATE ) AS VARCHAR ( 10 ) ) + ' 00:00:00' 
 --order by  a.level+1, a2.code,A .code
) p ON a.code=p.code
where 1=1
 and A.ModifiedOn>=@LastTime AND I.id={0}
 and catt.IsStock='1'
 ORDER BY A.Code

                                   IF NOT EXISTS(SELECT * FROM #TempItemCategory)
RETURN";
                    // First pass: {0} becomes the organisation ID and {1} the database. This
                    // happens before text using {0} for the tenant is appended.
                    cmd = string.Format(cmd, erpID, ERPDB);

                    #region 时间
                    // cmd is replaced by the helper's result, and the following steps are appended
                    // to it.
                    cmd = LANTAVIAHelper.Time(taskName, jobName, tenantID, cmd, "#TempItemCategory");
                    #endregion

                    #region 更新数据
                    // Deletes this tenant's categories missing from organisation {2}. Because of
                    // the early RETURN, this runs only when something was staged.
                    cmd += @"--删除数据
                               -- DELETE ICSINVENTORY WHERE ItemCode NOT IN (SELECT cInvCode FROM {1}.dbo.[CBO_ItemMaster])
                            SELECT a.ItemMainCategoryCode INTO #tableItemCategory 
                                FROM LantaviaMainCategoryCode a With(NoLock)
                                LEFT JOIN {1}.dbo.[CBO_Category] b With(NoLock) ON a.ItemMainCategoryCode=b.Code AND b.Org={2}
	                            WHERE b.code is null 
								and a.TenantId='{0}'

                                DELETE LantaviaMainCategoryCode 
                                WHERE TenantId='{0}' and  ItemMainCategoryCode IN ( SELECT ItemMainCategoryCode from #tableItemCategory) ";
                    // Column to expression map. Add rejects duplicate keys, so insert-only columns
                    // must not repeat these.
                    Dictionary<string, string> dicF = new Dictionary<string, string>();
                    dicF.Add("ItemMainCategoryCode", "a.ItemMainCategoryCode");
                    dicF.Add("ItemMainCategoryName", "a.ItemMainCategoryNAME");
                    dicF.Add("ItemMainCategoryDesc", "a.ItemMainCategoryDesc");
                    dicF.Add("LastModificationTime", "a.MTime");
                    dicF.Add("PCode", "a.parentCode");
                    // Segments 1 to 4 map in order to Default1 to Default4, for both update and
                    // insert.
                    dicF.Add("Default1", "a.DescFlexField_PrivateDescSeg1");
                    dicF.Add("Default2", "a.DescFlexField_PrivateDescSeg2");
                    dicF.Add("Default3", "a.DescFlexField_PrivateDescSeg3");
                    dicF.Add("Default4", "a.DescFlexField_PrivateDescSeg4");

                    // Update step: rows matched on code within this tenant and organisation get
                    // all the columns mapped above.
                    cmd += LANTAVIAHelper.UpdateSQL("b", dicF) + @" #TempItemCategory a
                            INNER JOIN LantaviaMainCategoryCode b ON a.ItemMainCategoryCode=b.ItemMainCategoryCode  
                            WHERE b.TenantId='" + tenantID + @"' and  a.Org={2}";

                    //插入数据
                    dicF.Add("CreationTime", "a.MTime");
                    // Added after the update, so the creation and tenant values are written only
                    // for new rows.
                    dicF.Add("CreatorUserId", "'job'");
                    dicF.Add("CreatorUserName", "'job'");
                    dicF.Add("TenantId", "'" + tenantID + @"'");

                    // Insert step: the left join with a null check inserts only codes not yet
                    // present for this tenant.
                    cmd += LANTAVIAHelper.InsertSQL(@"LantaviaMainCategoryCode", dicF) + @"  #TempItemCategory a
                            LEFT JOIN LantaviaMainCategoryCode b ON a.ItemMainCategoryCode=b.ItemMainCategoryCode and b.TenantId='{0}'
                            WHERE 1=1	and b.ItemMainCategoryCode is null 
	and  a.Org={2}
	 ";

                    cmd += @" DROP TABLE #TempItemCategory " +
                @" DROP TABLE #tableItemCategory ";
                    #endregion
                    // Second pass: {0} is the tenant ID, {1} the database and {2} the organisation
                    // ID.
                    cmd = string.Format(cmd, tenantID, ERPDB, erpID);
                    // The tenant's batch is executed as one command.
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
