/*
 * Copies effective BOM component lines for one ERP organisation per tenant into ICSSBOM. For each
 * tenant row, Execute stages changed components in #TempBOM and deletes ICSSBOM rows whose ERP
 * component is gone. It then updates rows matched on ErpId and inserts the rest, all in one T-SQL
 * text passed to ExecuteDate. A static lock serialises runs, and exceptions are logged, not
 * rethrown.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using Quartz;
using log4net;
using System.Reflection;
namespace BrilaTro.FromERP.U8
{
    /// <summary>
    /// BOM子阶料
    /// </summary>
    public class LantaviaSBom_RenteTec : IJob
    {
        //可以有构造方法，GetCurrentClassLogger不要放到构造函数中，现场log4net是单例模式，仅初始化一次log日志名称
        private static ILog log = LogManager.GetLogger(MethodInfo.GetCurrentMethod().DeclaringType);

        /// <summary>
        /// Quartz entry point; the context is not used. The static key makes overlapping runs of
        /// this job wait for each other.
        /// </summary>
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
            catch (Exception e)
            {
                log.Error(e.ToString());
            }
        }

        /// <summary>
        /// A single try encloses the loop, so an exception for one tenant stops all later tenants
        /// in this run.
        /// </summary>
        public void Execute()
        {
            try
            {
                string connstr = LANTAVIAHelper.GetConnectString();
                string nspace = this.GetType().Namespace;

                DataTable tenStrTable = LANTAVIAHelper.GetERPDB(connstr);
                foreach (DataRow row in tenStrTable.Rows)
                {
                    string ERPDB = LANTAVIAHelper.GetConfigString()["ERPDB"];

                    // Rows here must supply TenantId, TenantCode and ErpID. TenantId picks the
                    // database and tags rows, TenantCode forms Work, and ErpID is the organisation
                    // filter.
                    string TenantId = row["TenantId"].ToString();
                    string TenantCode = row["TenantCode"].ToString();
                    string ErpID = row["ErpID"].ToString();
                    string Work = this.GetType().Name + TenantCode;
                    ERPDB = string.Format(ERPDB, TenantId);


                    // Stages components with IsEffective=1 and ComponentType=0, modified since
                    // @LastTime, in organisation {0}. The child quantity is UsageQty divided by
                    // ParentQty (treated as 1 when null), rounded to six places: 3 over 2 gives
                    // 1.500000. ScrapType 0 and 1 become text labels, and other values give ''.
                    // RETURN stops the batch when nothing is staged.
                    string SQL = @"  select distinct A2.[ID] as 料品ID,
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

left join  {1}.dbo.UBF_Sys_ExtEnumType e1  on e1.Code = 'UFIDA.U9.CBO.MFG.Enums.AlternateTypesEnum' 
left join {1}.dbo.UBF_Sys_ExtEnumValue e2 on e1.ID=e2.ExtEnumType and e2.evalue=A1.AlternateType
left join  {1}.dbo.UBF_Sys_ExtEnumValue_Trl e3 on e2.id=e3.ID and e3.SysMLFlag='zh-CN'
left join   {1}.dbo.Base_UOM_Trl  u1 on a.IssueUOM=u1.id and u1.SysMLFlag='zh-CN'
where 1=1 
and a.IsEffective=1 
and A.ModifiedOn>=@LastTime 
AND I.id={0} 
and A.ComponentType=0 
--and A1.AlternateType=0
--and A1.bomtype=0

                                                IF NOT EXISTS(SELECT * FROM #TempBOM)
                                                 RETURN";
                    // First format pass: {0} becomes ErpID and {1} the ERP database. After this
                    // pass the second Format at the end reads {0} as TenantId and {2} as ErpID, so
                    // the placeholder meanings differ before and after this line.
                    SQL = string.Format(SQL, ErpID, ERPDB);

                    SQL = LANTAVIAHelper.Time(nspace, Work, TenantId, SQL, "#TempBOM");
                    SQL += "\r\n";

                    // Deletes this tenant's ICSSBOM rows whose ErpId matches no CBO_BOMComponent.
                    // The organisation test is commented out, so the delete is scoped by tenant
                    // only.
                    SQL += @"--删除数据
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
                    //子阶料
                    Dictionary<string, string> p3Dic = new Dictionary<string, string>();
                    // Maps ICSSBOM columns to staged values. Both SBITEMCODE and SBSITEMCODE
                    // receive the child code, and SEQ and SBItemStatus are constants.
                    p3Dic.Add("SBOMVER", "a.母料版本号");
                    p3Dic.Add("ITEMCODE", "a.料品编码");
                    p3Dic.Add("SBITEMCODE", "a.子阶料编码");
                    p3Dic.Add("SBItemName", "a.子阶料名称");
                    p3Dic.Add("SBSITEMCODE", "a.子阶料编码");
                    p3Dic.Add("SBITEMQTY", "a.子阶料计量数量");
                    p3Dic.Add("SBUsageQty", "a.UsageQty");
                    p3Dic.Add("ParentQty", "a.ParentQty");
                    p3Dic.Add("SBItemUom", "a.SBItemUom");
                    p3Dic.Add("SEQ", "1");
                    p3Dic.Add("SBItemECN", "a.工程变更号");
                    p3Dic.Add("SBItemStatus", "'Y'");
                    p3Dic.Add("SBItemEfftime", "a.生效日期");
                    p3Dic.Add("SBItemInvtime", "a.失效日期");
                    p3Dic.Add("SBItemProject", "a.项目号");
                    p3Dic.Add("SBItemSeq", "a.次序");
                    p3Dic.Add("Location", "a.工序号");
                    p3Dic.Add("LastModificationTime", "a.Mtime");
                    p3Dic.Add("LastModifierUserId", "'job'");
                    p3Dic.Add("LastModifierUserName", "'job'");
                    // Taken from LantaviaInventory by child code and tenant; with no inventory
                    // match it is NULL.
                    p3Dic.Add("SBItemContype", "c.ItemContype");
                    p3Dic.Add("Alternate", "a.AlternateTypeName");
                    p3Dic.Add("FixedScrap", "a.固定损耗");
                    p3Dic.Add("Scrap", "a.变动损耗");
                    p3Dic.Add("ScrapType", "a.损耗类型");
                    
                    // Updates rows whose ErpId equals the staged component ID, limited to this
                    // tenant and organisation.
                    SQL += LANTAVIAHelper.UpdateSQL("b", p3Dic) + @" #TempBOM a
                            INNER JOIN ICSSBOM b ON a.ErpDetailID=b.ErpId
left join LantaviaInventory c on a.子阶料编码=c.ItemCode and b.TenantId=c.TenantId
left join LantaviaMainCategoryCode d on c.ItemMainCategoryCode=d.ItemMainCategoryCode and c.TenantId=d.TenantId
                       WHERE b.TenantId='{0}' and  a.Org={2} ";

                    // Added after UpdateSQL has been built, so ErpId, creation data and TenantId
                    // are written only on insert.
                    p3Dic.Add("ErpId", "convert(nvarchar(100), a.ErpDetailID)");
                    p3Dic.Add("CreationTime", "a.MTime");
                    p3Dic.Add("CreatorUserId", "'job'");
                    p3Dic.Add("CreatorUserName", "'job'");
                    p3Dic.Add("TenantId", "'" + TenantId + "'");

                    SQL += "\r\n";
                    // Inserts staged components with no ICSSBOM row of the same ErpId in this
                    // tenant.
                    SQL += LANTAVIAHelper.InsertSQL("ICSSBOM", p3Dic) + @"  #TempBOM a
                            LEFT JOIN ICSSBOM b ON a.ErpDetailID=b.ErpId and b.TenantId='{0}'
left join LantaviaInventory c on a.子阶料编码=c.ItemCode and c.TenantId='{0}'
left join LantaviaMainCategoryCode d on c.ItemMainCategoryCode=d.ItemMainCategoryCode and d.TenantId='{0}'
                            WHERE 1=1	and b.id is null 
	and  a.Org={2} ";

                    SQL += @" DROP TABLE #TempBOM DROP TABLE #tableICSSBOM";

                    // Second format pass over the whole text: {0} is TenantId, {1} the ERP
                    // database and {2} ErpID.
                    SQL = string.Format(SQL, TenantId, ERPDB, ErpID);

                    //判断时间
                    LANTAVIAHelper.ExecuteDate(connstr, SQL);
                }
            }
            catch (Exception e)
            {
                log.Error(e.ToString());
            }
        }

        /// <summary>
        /// Static, so the lock is shared by every instance of this class in the process.
        /// </summary>
        private static readonly object key = new object();
    }
}
