/*
 * Performs the same per-tenant BOM sync into ICSSBOM as LantaviaSBom. Changed components are
 * selected into #TempBOM, rows whose ERP component is gone are deleted, matched rows are updated
 * and new ones inserted, all in one SQL batch per tenant. It differs in two ways. Each tenant has
 * its own try, so a failure is logged and the loop moves on to the next tenant. The update also
 * looks up inventory by the code already stored in ICSSBOM rather than the code in #TempBOM.
 * Quartz runs it through Execute(IJobExecutionContext), which holds a static lock for the whole
 * run.
 */
using Quartz;
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;

namespace BrilaTro.FromERP.U8
{
    public class LantaviaSBom_Zenvotra : IJob
    {
        /// <summary>
        /// Static, so runs of this job class in one process are serialized; LantaviaSBom has its
        /// own separate lock.
        /// </summary>
        private static object key = new object();
        private static log4net.ILog log = log4net.LogManager.GetLogger(System.Reflection.MethodBase.GetCurrentMethod().DeclaringType);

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

                string connectString = LANTAVIAHelper.GetConnectString();
                string ns = GetType().Namespace;
                foreach (DataRow dr in LANTAVIAHelper.GetERPDB(connectString).Rows)
                {
                    // Catches errors for one tenant only, so a failing tenant is logged and the
                    // tenants after it are still processed.
                    try
                    {
                    // The configured ERPDB format string is completed with the tenant id to give
                    // the database prefix used as {1}.
                    string sc = LANTAVIAHelper.GetConfigString()["ERPDB"];
                    string tenantid = dr["TenantId"].ToString();
                    string tenantcode = dr["TenantCode"].ToString();
                    string orgid = dr["ErpID"].ToString();
                    // Uses this class's name, so its last sync time is tracked apart from
                    // LantaviaSBom's even for the same tenant code.
                    string latetimekey = GetType().Name + tenantcode;
                    sc = string.Format(sc, tenantid);
                    // The quantity per parent is UsageQty over ParentQty, with nulls read as 0 and
                    // 1, at six decimals; e.g. 5 over 4 gives 1.250000. The filter keeps effective
                    // components with ComponentType 0 from the tenant's organization whose
                    // component or header changed since @LastTime. An empty result makes RETURN
                    // end the batch before any delete, update or insert runs.
                    string sql = @"  select distinct A2.[ID] as 料品ID,
 A2.[Code] as 料品编码,
A2.Name as 料品名称,
A4.Description as 料品描述,
A3.ID as 子阶料ID,
  A3.[Code] as 子阶料编码,
   A3.[Name] as 子阶料名称,
A5.Description as 子阶料描述,
A.FixedScrap as 固定损耗,
A.Scrap as 变动损耗,
case when A.ScrapType=0 then '单一损耗' when A.ScrapType=1 then '阶梯损耗' else '' end as 损耗类型, 
isnull( A6.[Code],'') as 项目号,
   isnull( A.[ECNCode],'') as 工程变更号,
 A.[UsageQty],
    a.ParentQty,

	cast(isnull( A.[UsageQty],0)/isnull( a.ParentQty,1) as decimal(18,6)) 子阶料计量数量,
	  A.[ItemVersionCode] as 子阶料物料版本,
	   A.[EffectiveDate] as 生效日期,
	  isnull( A.IsSpecialUseItem,'') as 管控类型,
	    A.[DisableDate] as 失效日期,
		 A.[Sequence] as 次序,
		  A.[IsEffective] as 有效,
		   A1.[BOMVersionCode] as 母料版本号,
		    A.[OperationNum] as 工序号 
,I.id as Org
,A.ModifiedOn as MTime
,A.ID as ErpDetailID
,e3.Name AlternateTypeName
,u1.Name as SBItemUom
,a.StandardMaterialScale,a.FixedMaterialNum 固定超额量
,CASE A1.STATUS WHEN 0 THEN '开立' WHEN 1 THEN '审核中' WHEN 2 THEN '已核准' END BOM状态
  INTO #TempBOM
from  {1}.dbo.CBO_BOMComponent as A  with(nolock) 
left join {1}.dbo.[CBO_BOMMaster] as A1  with(nolock) on (A.[BOMMaster] = A1.[ID])
left join {1}.dbo.[CBO_ItemMaster] as A2  with(nolock) on (A1.[ItemMaster] = A2.[ID])
left join {1}.dbo.[CBO_ItemMaster_Trl] as A4  with(nolock) on (A4.SysMlFlag = 'zh-CN') and (A2.[ID] = A4.[ID])  
left join {1}.dbo.[CBO_ItemMaster] as A3  with(nolock) on (A.[ItemMaster] = A3.[ID]) 
left join {1}.dbo.[CBO_ItemMaster_Trl] as A5  with(nolock) on (A5.SysMlFlag = 'zh-CN') and (A3.[ID] = A5.[ID]) 
left join {1}.dbo.[CBO_Project] as A6  with(nolock) on (A.[CompProject] = A6.[ID]) 
 LEFT JOIN {1}.dbo.[Base_Organization] AS I  with(nolock) ON ( A1.[Org] = I.[ID] )
LEFT JOIN {1}.dbo.[Base_Organization_Trl] AS J  with(nolock) ON ( I.[ID] = J.[ID]   AND J.SysMLFlag='zh-CN') 

left join  {1}.dbo.UBF_Sys_ExtEnumType e1   with(nolock) on e1.Code = 'UFIDA.U9.CBO.MFG.Enums.AlternateTypesEnum' 
left join {1}.dbo.UBF_Sys_ExtEnumValue e2  with(nolock) on e1.ID=e2.ExtEnumType and e2.evalue=A1.AlternateType
left join  {1}.dbo.UBF_Sys_ExtEnumValue_Trl e3  with(nolock) on e2.id=e3.ID and e3.SysMLFlag='zh-CN'
left join   {1}.dbo.Base_UOM_Trl  u1  with(nolock) on a.IssueUOM=u1.id and u1.SysMLFlag='zh-CN'
where 1=1 
and a.IsEffective=1 
and (A.ModifiedOn>=@LastTime  or A1.ModifiedOn>=@LastTime  )
AND I.id={0} 
and A.ComponentType=0 
--and A1.AlternateType=0
--and A1.bomtype=0

                                                IF NOT EXISTS(SELECT * FROM #TempBOM)
                                                 RETURN";
                    // Must run before the later text is appended, since {0} means the organization
                    // id only in this part and the tenant id afterwards.
                    sql = string.Format(sql, orgid, sc);
                    // @LastTime is referenced but not declared in the query text, which is why the
                    // text passes through LANTAVIAHelper.Time with the per-tenant key and
                    // #TempBOM.
                    sql = LANTAVIAHelper.Time(ns, latetimekey, tenantid, sql, "#TempBOM");
                    sql += @"
";

                    // Removes ICSSBOM rows of this tenant whose ErpId no longer matches a
                    // component in the ERP database, whatever organization they came from.
                    sql += @"--删除数据
                               -- DELETE ICSSBOM WHERE moOpComponentId NOT IN (SELECT OpComponentId FROM {1}.dbo.bom_opcomponent) 
SELECT  a.ErpId INTO #tableICSSBOM
FROM ICSSBOM a With(NoLock)
LEFT JOIN {1}.dbo.[CBO_BOMComponent] b With(NoLock) ON a.ErpId=b.Id
LEFT JOIN {1}.dbo.CBO_BOMMaster c With(NoLock) ON b.BOMMaster=c.Id
WHERE b.id is null 
and  a.TenantId='{0}'
--AND c.Org={2}

	DELETE FROM ICSSBOM 
	WHERE TenantId='{0}' and  ErpId IN ( SELECT ErpId from #tableICSSBOM)
";



                    // Same mapping as LantaviaSBom: keys are ICSSBOM columns and values are SQL
                    // expressions, with quoted literals for the fixed user and status.
                    Dictionary<string, string> keyValues = new Dictionary<string, string>();



                    keyValues.Add("SBOMVER", "a.母料版本号");
                    keyValues.Add("ITEMCODE", "a.料品编码");
                    keyValues.Add("SBITEMCODE", "a.子阶料编码");

                    keyValues.Add("SBItemName", "a.子阶料名称");
                    keyValues.Add("SBSITEMCODE", "a.子阶料编码");


                    keyValues.Add("SBITEMQTY", "a.子阶料计量数量");
                    keyValues.Add("SBUsageQty", "a.UsageQty");
                    keyValues.Add("ParentQty", "a.ParentQty");
                    keyValues.Add("SBItemUom", "a.SBItemUom");

                    keyValues.Add("SEQ", "1");
                    keyValues.Add("SBItemECN", "a.工程变更号");
                    keyValues.Add("SBItemStatus", "'Y'");

                    keyValues.Add("SBItemEfftime", "a.生效日期");
                    keyValues.Add("SBItemInvtime", "a.失效日期");
                    keyValues.Add("SBItemProject", "a.项目号");
                    keyValues.Add("SBItemSeq", "a.次序");
                    keyValues.Add("Location", "a.工序号");

                    keyValues.Add("LastModificationTime", "a.Mtime");
                    keyValues.Add("LastModifierUserId", "'job'");
                    keyValues.Add("LastModifierUserName", "'job'");

                    keyValues.Add("SBItemContype", "c.ItemContype");

                    keyValues.Add("Alternate", "a.AlternateTypeName");
                    keyValues.Add("FixedScrap", "a.固定损耗");
                    keyValues.Add("Scrap", "a.变动损耗");
                    keyValues.Add("ScrapType", "a.损耗类型");
                    keyValues.Add("OverValue", "a.StandardMaterialScale");
                    keyValues.Add("Default1", "a.固定超额量");
                    keyValues.Add("Default2", "a.BOM状态");

                    // The inventory row is found through b.SBItemCode, the code already stored in
                    // ICSSBOM, not a.子阶料编码, so SBItemContype follows the stored code. Like the
                    // rest of the update, it excludes the key and creation columns added below.
                    sql = sql + LANTAVIAHelper.UpdateSQL("b", keyValues) + @" #TempBOM a
                            INNER JOIN ICSSBOM b ON a.ErpDetailID=b.ErpId
left join LantaviaInventory c on b.SBItemCode=c.ItemCode and b.TenantId=c.TenantId
left join LantaviaMainCategoryCode d on c.ItemMainCategoryCode=d.ItemMainCategoryCode and c.TenantId=d.TenantId
                       WHERE b.TenantId='{0}' and  a.Org={2} ";

                    // These columns are added only after the update is built, so they are written
                    // just by the insert.
                    keyValues.Add("ErpId", "convert(nvarchar(100), a.ErpDetailID)");
                    keyValues.Add("CreationTime", "a.MTime");
                    keyValues.Add("CreatorUserId", "'job'");
                    keyValues.Add("CreatorUserName", "'job'");
                    keyValues.Add("TenantId", "'" + tenantid + "'");
                    sql += @"
";
                    // Only components with no ICSSBOM row for this tenant pass the b.id is null
                    // test; here inventory is matched by the code from #TempBOM.
                    sql = sql + LANTAVIAHelper.InsertSQL("ICSSBOM", keyValues) + @"  #TempBOM a
                            LEFT JOIN ICSSBOM b ON a.ErpDetailID=b.ErpId and b.TenantId='{0}'
left join LantaviaInventory c on a.子阶料编码=c.ItemCode and c.TenantId='{0}'
left join LantaviaMainCategoryCode d on c.ItemMainCategoryCode=d.ItemMainCategoryCode and d.TenantId='{0}'
                            WHERE 1=1	and b.id is null 
	and  a.Org={2} ";
                    sql += @" DROP TABLE #TempBOM DROP TABLE #tableICSSBOM";

                    // Substitutes tenant id, ERP prefix and organization id into the appended text
                    // and runs the full batch for this tenant.
                    sql = string.Format(sql, tenantid, sc, orgid);
                    LANTAVIAHelper.ExecuteDate(connectString, sql);
                    }
                    catch (Exception ex)
                    {
                        // Logged per tenant; the foreach continues with the next ERP database row.
                        log.Error(ex.ToString());
                    }
                }


            }
            catch (Exception ex)
            {
                log.Error(ex.ToString());

            }

        }
    }
}
