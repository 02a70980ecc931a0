/*
 * Copies effective BOM component rows of one ERP organisation per tenant into ICSSBOM. For each
 * tenant row, TenantId names the ERP database and ErpID selects the organisation; TenantCode only
 * forms the job key. One batch stages changed components in #TempBOM, removes local rows whose ERP
 * component is gone, updates rows matched by ErpId and inserts the rest. It looks up each child
 * item's ItemContype in LantaviaInventory.
 */
using Quartz;
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Reflection;

namespace BrilaTro.FromERP.U8
{
    public class LantaviaSBom_MisaRel : IJob
    {
        private static object key = new object();
        private readonly static log4net.ILog log = log4net.LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);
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
                string conn = LANTAVIAHelper.GetConnectString();
                string name = this.GetType().Namespace;
                DataTable FatoryDT = LANTAVIAHelper.GetERPDB(conn);
                foreach (DataRow WorkPointItem in FatoryDT.Rows)
                {
                    string TenantDB = LANTAVIAHelper.GetConfigString()["ERPDB"];
                    string TenantId = WorkPointItem["TenantId"].ToString();
                    string TenantCode = WorkPointItem["TenantCode"].ToString();
                    string ErpID = WorkPointItem["ErpID"].ToString();
                    string jobtime = this.GetType().Name + TenantCode;
                    TenantDB = string.Format(TenantDB, TenantId);
                    // A staged row must belong to organisation ErpID, have AlternateType 0,
                    // ComponentType 0 and IsEffective 1, and have ModifiedOn at or after
                    // @LastTime. The child quantity is UsageQty over ParentQty, with null usage as
                    // 0 and null parent as 1, cast to six decimals: 3 over 2 gives 1.500000. If
                    // nothing is staged, RETURN ends the batch and the delete step is skipped too.
                    string SQL = @"  select distinct A2.[ID] as 料品ID,
 A2.[Code] as 料品编码,
A2.Name as 料品名称,
A4.Description as 料品描述,
A3.ID as 子阶料ID,
  A3.[Code] as 子阶料编码,
   A3.[Name] as 子阶料名称,
A5.Description as 子阶料描述,
A.FixedScrap as 固定损耗,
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
  INTO #TempBOM
from  {1}.dbo.CBO_BOMComponent as A  
left join {1}.dbo.[CBO_BOMMaster] as A1 on (A.[BOMMaster] = A1.[ID])
left join {1}.dbo.[CBO_ItemMaster] as A2 on (A1.[ItemMaster] = A2.[ID])
left join {1}.dbo.[CBO_ItemMaster_Trl] as A4 on (A4.SysMlFlag = 'zh-CN') and (A2.[ID] = A4.[ID])  
left join {1}.dbo.[CBO_ItemMaster] as A3 on (A.[ItemMaster] = A3.[ID]) 
left join {1}.dbo.[CBO_ItemMaster_Trl] as A5 on (A5.SysMlFlag = 'zh-CN') and (A3.[ID] = A5.[ID]) 
left join {1}.dbo.[CBO_Project] as A6 on (A.[CompProject] = A6.[ID]) 
 LEFT JOIN {1}.dbo.[Base_Organization] AS I ON ( A1.[Org] = I.[ID] )
LEFT JOIN {1}.dbo.[Base_Organization_Trl] AS J ON ( I.[ID] = J.[ID]   AND J.SysMLFlag='zh-CN') 
where 1=1 
and A1.AlternateType=0 
and a.IsEffective=1 
and A.ModifiedOn>=@LastTime 
AND I.id={0} 
and A.ComponentType=0

                                                IF NOT EXISTS(SELECT * FROM #TempBOM)
                                                 RETURN";
                    // This first pass fills {0} with ErpID. The final string.Format runs over the
                    // whole batch again with {0} as TenantId, so this text must hold no braces
                    // after this pass.
                    SQL = string.Format(SQL, ErpID, TenantDB);
                    SQL = LANTAVIAHelper.Time(name, jobtime, TenantId, SQL, "#TempBOM");
                    SQL += "\r\n";
                    // Collects this tenant's rows whose ErpId no longer matches any
                    // CBO_BOMComponent Id, then deletes them by that list.
                    SQL += @"--删除数据
                               -- DELETE ICSSBOM WHERE moOpComponentId NOT IN (SELECT OpComponentId FROM {1}.dbo.bom_opcomponent) 
SELECT  a.ErpId INTO #tableICSSBOM
FROM ICSSBOM a With(NoLock)
LEFT JOIN {1}.dbo.[CBO_BOMComponent] b With(NoLock) ON a.ErpId=b.Id
LEFT JOIN {1}.dbo.CBO_BOMMaster c With(NoLock) ON b.BOMMaster=c.Id
WHERE b.id is null 
and  a.TenantId='{0}'
AND (c.Org={2} OR c.Id IS NULL)

	DELETE ICSSBOM 
	WHERE TenantId='{0}' and  ErpId IN ( SELECT ErpId from #tableICSSBOM)
";
                    // SBITEMCODE and SBSITEMCODE both take the child code, SEQ is fixed at 1 and
                    // status at 'Y'. In the update, ItemContype is found by the existing row's
                    // SBItemCode and tenant, and the left join leaves it null when the item is
                    // missing from LantaviaInventory.
                    Dictionary<string, string> Valus = new Dictionary<string, string>();
                    Valus.Add("SBOMVER", "a.母料版本号");
                    Valus.Add("ITEMCODE", "a.料品编码");
                    Valus.Add("SBITEMCODE", "a.子阶料编码");
                    Valus.Add("SBItemName", "a.子阶料名称");
                    Valus.Add("SBSITEMCODE", "a.子阶料编码");
                    Valus.Add("SBITEMQTY", "a.子阶料计量数量");
                    Valus.Add("SEQ", "1");
                    Valus.Add("SBItemECN", "a.工程变更号");
                    Valus.Add("SBItemStatus", "'Y'");
                    Valus.Add("SBItemEfftime", "a.生效日期");
                    Valus.Add("SBItemInvtime", "a.失效日期");
                    Valus.Add("SBItemProject", "a.项目号");
                    Valus.Add("SBItemSeq", "a.次序");
                    Valus.Add("Location", "a.工序号");
                    Valus.Add("LastModificationTime", "a.Mtime");
                    Valus.Add("LastModifierUserId", "'job'");
                    Valus.Add("LastModifierUserName", "'job'");
                    Valus.Add("SBItemContype", "c.ItemContype");
                    SQL += LANTAVIAHelper.UpdateSQL("b", Valus) + @" #TempBOM a
                            INNER JOIN ICSSBOM b ON a.ErpDetailID=b.ErpId
left join LantaviaInventory c on b.SBItemCode=c.ItemCode and b.TenantId=c.TenantId
left join LantaviaMainCategoryCode d on c.ItemMainCategoryCode=d.ItemMainCategoryCode and c.TenantId=d.TenantId
                       WHERE b.TenantId='{0}' and  a.Org={2} ";
                    // These keys are added after the update text is built, so existing rows keep
                    // their ErpId, creation fields and TenantId. Only inserted rows get them, with
                    // ErpId as the component Id in nvarchar(100) text and CreationTime taken from
                    // the ERP ModifiedOn.
                    Valus.Add("ErpId", "convert(nvarchar(100), a.ErpDetailID)");
                    Valus.Add("CreationTime", "a.MTime");
                    Valus.Add("CreatorUserId", "'job'");
                    Valus.Add("CreatorUserName", "'job'");
                    Valus.Add("TenantId", "'" + TenantId + @"'");
                    SQL += "\r\n";
                    // A component is new when no ICSSBOM row of this tenant has its ErpId; the
                    // inventory lookup uses the staged child code, because no target row exists
                    // yet.
                    SQL += LANTAVIAHelper.InsertSQL("ICSSBOM", Valus) + @"  #TempBOM a
                            LEFT JOIN ICSSBOM b ON a.ErpDetailID=b.ErpId and b.TenantId='{0}'
left join LantaviaInventory c on a.子阶料编码=c.ItemCode and c.TenantId='{0}'
left join LantaviaMainCategoryCode d on c.ItemMainCategoryCode=d.ItemMainCategoryCode and d.TenantId='{0}'
                            WHERE 1=1	and b.id is null 
	and  a.Org={2} ";
                    SQL += " DROP TABLE #TempBOM DROP TABLE #tableICSSBOM";
                    SQL = string.Format(SQL, TenantId, TenantDB, ErpID);
                    LANTAVIAHelper.ExecuteDate(conn, SQL);
                }
            }
            catch (Exception ex)
            {
                log.Error(ex.ToString());
            }
        }
    }
}
