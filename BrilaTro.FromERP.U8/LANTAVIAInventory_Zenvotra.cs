/*
 * Copies item master records that changed since the last run from each tenant's ERP database into
 * ICSINVENTORY, one tenant at a time. The scheduler calls Execute(context), which runs one job at
 * a time and logs around the parameterless Execute. That method builds one SQL batch per tenant
 * row and sends it through LANTAVIAHelper.ExecuteDate. Each batch stages changed items in #TempINV
 * and passes the text through LANTAVIAHelper.Time. It then deletes tenant rows whose item code is
 * gone, updates rows that match, inserts new ones and drops the temp tables. One column dictionary
 * feeds the update and then, extended, the insert.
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
    public class LANTAVIAInventory_Zenvotra : IJob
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
                // key is static, so every instance of this job class in the process shares it. A
                // trigger that fires while an earlier run is still inside waits here instead of
                // running alongside it.
                lock (key)
                {
                    log.Info("开始……………………………………………………………………");
                    Execute();
                    log.Info("结束……………………………………………………………………");
                }
            }
            catch (Exception ex)
            {
                // The exception is logged and not rethrown, so the scheduler sees the run as
                // finished either way.
                log.Error(ex.ToString());
            }
        }
        //Execute
        public void Execute()
        {
            try
            {
                // The same connection string is used to read the tenants and to run each batch.
                // The ERP database is reached by name inside the SQL text.
                string connString = LANTAVIAHelper.GetConnectString();

                // taskName and jobName are passed only to LANTAVIAHelper.Time. Renaming the
                // namespace or the class changes the values it receives.
                string taskName = GetType().Namespace;
                DataTable dtTenant = LANTAVIAHelper.GetERPDB(connString);

                // Each tenant row gets its own batch. The catch sits outside this loop, so an
                // exception for one tenant also ends the run for every tenant after it.
                foreach (DataRow dr in dtTenant.Rows)
                {

                    // The template is read again for each tenant because it is formatted in place
                    // below with that tenant's ID.
                    string ERPDB = LANTAVIAHelper.GetConfigString()["ERPDB"];

                    string tenantID = dr["TenantId"].ToString();
                    string tenantCode = dr["TenantCode"].ToString();
                    string erpID = dr["ErpID"].ToString();
                    string jobName = GetType().Name + tenantCode;
                    // The configured template takes the tenant ID as {0}. For a template 'erp_{0}'
                    // and tenant 7, the SQL reads from erp_7.dbo.
                    ERPDB = string.Format(ERPDB, tenantID);
                    // Only items of organisation {0} that were modified on or after @LastTime are
                    // staged. If none qualify, RETURN ends the whole batch, so the delete, update
                    // and insert are skipped too. The overrun value is 0 when OverFinishType is 0
                    // and OverQty when it is 1. Any other type takes OverRate, so type 2 with
                    // OverRate 5 gives 5.
                    string cmd = @" select A.ID AS ID,
    A.Code AS ItemCode
,a.ItemFormAttribute
    ,dbo.GetReplaceStr(A.Name) AS ItemName,
a.DescFlexField_PrivateDescSeg1 ItemDrawingNo
,a.DescFlexField_PrivateDescSeg2 as Default2
,a.DescFlexField_PrivateDescSeg8 as Default1
--,a.DescFlexField_PrivateDescSeg9 Default3
,a.DescFlexField_PrivateDescSeg11 Default4
	,b.Description ItemDesc,
    dbo.GetReplaceStr(A.SPECS) AS ItemStd,
    D.Name AS ItemUnit,
    G.Code as ItemMainCategoryCode,
    H.Name as ClassName,
    1 as ItemRate,
    1 as EffectiveDays,
   A.ModifiedOn as MTime
     ,I.id as Org
    , Q.OverFinishType  AS 完工超额类型
    ,Case When Q.OverFinishType=0 Then 0   When Q.OverFinishType=1 Then Q.OverQty
    ELSE Q.OverRate END AS 完工超额值
    INTO #TempINV
                                        from {1}.dbo.[CBO_ItemMaster] AS A 
                                        LEFT JOIN {1}.dbo.[CBO_ItemMaster_Trl] AS B ON ( A.[ID] = B.[ID]  AND B.SysMLFlag='zh-CN')
                                        LEFT JOIN {1}.dbo.[Base_UOM] AS C ON ( A.[CostUOM] = C.[ID] )
                                        LEFT JOIN {1}.dbo.[Base_UOM_Trl] AS D ON ( C.[ID] = D.[ID]   AND D.SysMLFlag='zh-CN')
                                        LEFT JOIN {1}.dbo.[Base_UOM] AS E ON ( A.[InventoryUOM] = E.[ID] )
                                        LEFT JOIN {1}.dbo.[Base_UOM_Trl] AS F ON  ( E.[ID] = F.[ID]   AND F.SysMLFlag='zh-CN')
                                        LEFT JOIN {1}.dbo.[CBO_Category] AS G ON ( A.[MainItemCategory] = G.[ID] )
                                        LEFT JOIN {1}.dbo.[CBO_Category_Trl] AS H ON ( G.[ID] = H.[ID]   AND H.SysMLFlag='zh-CN')
                                        LEFT JOIN {1}.dbo.[Base_Organization] AS I ON ( A.[Org] = I.[ID] )
                                        LEFT JOIN {1}.dbo.[Base_Organization_Trl] AS J ON ( I.[ID] = J.[ID]   AND J.SysMLFlag='zh-CN') 
                                        LEFT JOIN {1}.dbo.CBO_InventoryInfo L on A.id=L.ItemMaster  
                                        LEFT JOIN {1}.dbo.CBO_Wh M on L.warehouse=M.id and A.org=M.org
									LEFT JOIN {1}.dbo.CBO_Category_Trl P ON P.ID=A.MainItemCategory  AND P.SysMLFlag='zh-CN'
                                        LEFT JOIN {1}.dbo.CBO_MfgInfo Q ON Q.ItemMaster=A.ID
                                        where A.ModifiedOn>=@LastTime AND I.id={0}
                                        ORDER BY A.Code

                                        IF NOT EXISTS(SELECT * FROM #TempINV)
                                        RETURN";
                    // First formatting pass: {0} becomes the ERP organisation ID and {1} the
                    // database name. It must run before more text is appended, because that text
                    // reuses {0} for the tenant ID and adds {2}.
                    cmd = string.Format(cmd, erpID, ERPDB);

                    #region 时间
                    // The temp table name is passed in and the returned string replaces cmd.
                    // Everything appended below follows the helper's text in the same batch.
                    cmd = LANTAVIAHelper.Time(taskName, jobName, tenantID, cmd, "#TempINV");
                    #endregion

                    #region 更新数据
                    // Finds this tenant's rows whose ItemCode has no item master in organisation
                    // {2}, then deletes them. This runs only when #TempINV is not empty, because
                    // of the early RETURN.
                    cmd += @"--删除数据
                               
                                SELECT a.ItemCode INTO #tableICSINVENTORY
                                FROM ICSINVENTORY a With(NoLock)
                                LEFT JOIN {1}.dbo.[CBO_ItemMaster] b With(NoLock) ON a.ItemCode=b.code AND b.Org={2}
	                            WHERE b.code is null 
						        and  a.TenantId='{0}'

                                DELETE ICSINVENTORY 
                                WHERE TenantId='{0}' and  ItemCode IN ( SELECT ItemCode from #tableICSINVENTORY) ";
                    // Keys are ICSINVENTORY columns and values are SQL expressions over the temp
                    // alias a. Quoted values are literals, written the same on every row.
                    // Dictionary.Add throws on a repeated key, so each column can be added only
                    // once across the update and insert steps.
                    Dictionary<string, string> dicF = new Dictionary<string, string>();
                    dicF.Add("ItemCode", "a.ItemCode");
                    dicF.Add("ItemName", "a.ItemName");
                    dicF.Add("ItemDesc", "a.ItemDesc");
                    dicF.Add("ItemStd", "a.ItemStd");
                    dicF.Add("ItemAttribute", "a.ItemFormAttribute");
                    dicF.Add("ItemUnit", "a.ItemUnit");
                    dicF.Add("ItemMainCategoryCode", "a.ItemMainCategoryCode");
                    dicF.Add("ItemRate", "a.ItemRate");
                    dicF.Add("InvVersion", "''");
                    dicF.Add("InvBrand", "''");
                    dicF.Add("InvIQC", "0");
                    dicF.Add("InvFQC", "0");
                    dicF.Add("EffectiveEnable", "0");
                    dicF.Add("EffectiveDays", "a.EffectiveDays");
                    dicF.Add("BatchEnable", "1");
                    dicF.Add("LotEnable", "0");
                    dicF.Add("PrintEnable", "0");
                    dicF.Add("OverType", "a.完工超额类型");
                    dicF.Add("OverValue", "a.完工超额值");
                    dicF.Add("LastModificationTime", "a.Mtime");
                    dicF.Add("ItemContype", "'item_control_lot'");
                    dicF.Add("ItemControlType", "'item_control_lot'");
                    dicF.Add("ItemDrawingNo", "a.ItemDrawingNo");
                    dicF.Add("ItemType", "'itemtype_finishedproduct'");
                    dicF.Add("Default1", "a.Default1");
                    dicF.Add("Default2", "a.Default2");
                    dicF.Add("Default4", "a.Default4");
                    // Update step: rows matched on ItemCode within this tenant and organisation
                    // get every column mapped so far. The helper's text is followed directly by
                    // the #TempINV source and its joins.
                    cmd += LANTAVIAHelper.UpdateSQL("b", dicF) + @" #TempINV a
                            INNER JOIN ICSINVENTORY b ON a.ItemCode=b.ItemCode  
	left join LantaviaMainCategoryCode d on b.ItemMainCategoryCode=d.ItemMainCategoryCode and b.TenantId=d.TenantId
                            WHERE b.TenantId='" + tenantID + @"' and  a.Org={2} ";

                    //插入数据
                    dicF.Add("CreationTime", "a.MTime");
                    // The creation, creator and tenant columns are added only after the update
                    // text is built. Existing rows keep their original creator, and only new rows
                    // receive these values.
                    dicF.Add("CreatorUserId", "'job'");
                    dicF.Add("CreatorUserName", "'job'");
                    dicF.Add("TenantId", "'" + tenantID + @"'");

                    // Insert step: the left join on code and tenant keeps only staged items that
                    // have no row for this tenant yet. A later run over the same items therefore
                    // updates them instead of duplicating them.
                    cmd += LANTAVIAHelper.InsertSQL(@"ICSINVENTORY", dicF) + @"  #TempINV a
                            LEFT JOIN ICSINVENTORY b ON a.ItemCode=b.ItemCode and b.TenantId='{0}'
	left join LantaviaMainCategoryCode d on b.ItemMainCategoryCode=d.ItemMainCategoryCode and b.TenantId=d.TenantId
                            WHERE 1=1	and b.ItemCode is null 
	and  a.Org={2} ";

                    // Reached only when the batch did not stop at the early RETURN.
                    cmd += @" DROP TABLE #TempINV " +
                @" DROP TABLE #tableICSINVENTORY ";
                    #endregion
                    // Second formatting pass over the whole batch: {0} is the tenant ID, {1} the
                    // database name and {2} the organisation ID. Any brace left in the text at
                    // this point is read as a placeholder.
                    cmd = string.Format(cmd, tenantID, ERPDB, erpID);
                    // The whole multi-statement batch for this tenant goes out in one call.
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
