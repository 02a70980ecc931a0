/*
 * Copies stock categories from the ERP database into LantaviaMainCategoryCode for each tenant row
 * that LANTAVIAHelper.GetERPDB returns, using one SQL batch per tenant. The batch collects
 * categories of the tenant's organisation that were modified since @LastTime and whose category
 * system has IsStock set. Each gets its parent code from the '库存分类' value set, and the rows go
 * into #TempItemCategory, with an early return if there are none. After the LANTAVIAHelper.Time
 * wrapping, the batch deletes tenant categories whose code is gone from the organisation, updates
 * matching codes and inserts new ones.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using Quartz;

namespace BrilaTro.FromERP.U8
{
    using log4net;
    using log4net.Util;
    using Newtonsoft.Json;
    using Newtonsoft.Json.Linq;
    using System.Reflection;

    /// <summary>
    /// 存货分类
    /// </summary>
    public class LantaviaMainCategoryCode_RenteTec : IJob
    {


        /// <summary>
        /// Shared by all instances, so runs of this job inside one process never overlap.
        /// </summary>
        private static object key = new object();
        private static ILog log = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);
        /// <summary>
        /// Exceptions are logged here and not passed on to Quartz.
        /// </summary>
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
        /// The try encloses the whole loop, so a failure for one tenant skips every tenant after
        /// it.
        /// </summary>
        public void Execute()
        {
            try
            {
 
                  string conn = LANTAVIAHelper.GetConnectString();
                string jobitem = this.GetType().Namespace;
                foreach (DataRow dr in LANTAVIAHelper.GetERPDB(conn).Rows)//获取需要执行的账套
                {
                    string sqlstr = LANTAVIAHelper.GetConfigString()["ERPDB"];
                    string item_TenantId = dr["TenantId"].ToString();//获取ERP账套号
                    string item_TenantCode = dr["TenantCode"].ToString();//租户code
                    string Id = dr["ErpID"].ToString();
                    string jobitemcode = this.GetType().Name + item_TenantCode;
                    // The ERPDB template's {0} becomes the tenant id; the result is the database
                    // prefix used for {1}.
                    sqlstr = string.Format(sqlstr, item_TenantId);
                    // A value-set entry and its parent count only when effective today:
                    // IsEffective is 1, the disable date is on or after today's midnight, and the
                    // effective date is before tomorrow's midnight. A parent that fails this gives
                    // a null parentCode, and a category with no effective entry still passes the
                    // left join with parentCode null. RETURN stops the whole batch when nothing
                    // changed.
                    string strSQl = @" select a.code as ItemMainCategoryCode
,b.Name as ItemMainCategoryName
,b.Description as ItemMainCategoryDesc
,a.ModifiedOn  MTime
,I.id as Org
,p.parentCode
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
                    // Fills {0} with the organisation id and {1} with the ERP database, in the
                    // query text only.
                    strSQl = string.Format(strSQl, Id, sqlstr);
                    strSQl = LANTAVIAHelper.Time(jobitem, jobitemcode, item_TenantId, strSQl, "#TempItemCategory");
                    // Collects this tenant's category codes that have no CBO_Category row in
                    // organisation {2} and deletes them; this is skipped whenever the early RETURN
                    // fires.
                    strSQl += @"--删除数据
                               -- DELETE ICSINVENTORY WHERE ItemCode NOT IN (SELECT cInvCode FROM {1}.dbo.[CBO_ItemMaster])
                            SELECT a.ItemMainCategoryCode INTO #tableItemCategory 
                                FROM LantaviaMainCategoryCode a With(NoLock)
                                LEFT JOIN {1}.dbo.[CBO_Category] b With(NoLock) ON a.ItemMainCategoryCode=b.Code AND b.Org={2}
	                            WHERE b.code is null 
								and a.TenantId='{0}'

                                DELETE LantaviaMainCategoryCode 
                                WHERE TenantId='{0}' and  ItemMainCategoryCode IN ( SELECT ItemMainCategoryCode from #tableItemCategory) ";
                    // Columns refreshed on both update and insert.
                    Dictionary<string, string> updaterows = new Dictionary<string, string>();
                    updaterows.Add("ItemMainCategoryCode", "a.ItemMainCategoryCode");
                    updaterows.Add("ItemMainCategoryName", "a.ItemMainCategoryNAME");
                    updaterows.Add("ItemMainCategoryDesc", "a.ItemMainCategoryDesc");
                    updaterows.Add("LastModificationTime", "a.MTime");
                    updaterows.Add("PCode", "a.parentCode");
                    strSQl = strSQl + LANTAVIAHelper.UpdateSQL("b", updaterows);

                    // Rows match by category code within the tenant, and only for source rows of
                    // organisation {2}.
                    strSQl = strSQl + " #TempItemCategory a\r\n                            INNER JOIN LantaviaMainCategoryCode b ON a.ItemMainCategoryCode=b.ItemMainCategoryCode  \r\n                            WHERE b.TenantId='" + item_TenantId + "' and  a.Org={2}";

                    // Added after the update text is built, so creation data, TenantId and the
                    // fixed item and control types are set only on insert, and existing rows keep
                    // their own values.
                    updaterows.Add("CreationTime", "a.MTime");
                    updaterows.Add("CreatorUserId", "'job'");
                    updaterows.Add("CreatorUserName", "'job'");
                    updaterows.Add("TenantId", "'"+ item_TenantId + "'");
                    updaterows.Add("ItemType", "'itemtype_finishedproduct'");
                    updaterows.Add("ItemControlType", "'item_control_lot'");
                    updaterows.Add("ItemContype", "'item_control_lot'");
                    strSQl = strSQl + LANTAVIAHelper.InsertSQL("LantaviaMainCategoryCode", updaterows);

                    // Inserts only codes that have no row for this tenant.
                    strSQl = strSQl + @"  #TempItemCategory a
                            LEFT JOIN LantaviaMainCategoryCode b ON a.ItemMainCategoryCode=b.ItemMainCategoryCode and b.TenantId='{0}'
                            WHERE 1=1	and b.ItemMainCategoryCode is null 
	and  a.Org={2}
	 ";
                    strSQl += " DROP TABLE #TempItemCategory  DROP TABLE #tableItemCategory ";
                    // Across the combined batch, {0} is the tenant id, {1} the ERP database and
                    // {2} the organisation id.
                    strSQl = string.Format(strSQl, item_TenantId, sqlstr, Id);


                    LANTAVIAHelper.ExecuteDate(conn, strSQl);


                }








            }
            catch (Exception ex)
            {

                log.Error(ex.ToString());
            }
        }


  
    }
}
