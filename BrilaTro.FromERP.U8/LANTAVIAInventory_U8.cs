/*
 * Synchronizes U8 item master data into ICSINVENTORY for every tenant row from GetERPDB. The U8
 * database name comes from the ERPDB config template, formatted with the tenant id. For each
 * tenant, changed items that are not stopped go into #TempINV, and the text is passed through
 * LANTAVIAHelper.Time. Then a single batch deletes tenant items missing from U8, updates codes
 * already present and inserts new ones. Runs of this class are serialized by a static lock, and
 * errors are logged rather than thrown.
 */
using Quartz;
using System;
using System.Data;
using System.Collections.Generic;
using System.Reflection;

namespace BrilaTro.FromERP.U8
{
    public class LANTAVIAInventory_U8 : IJob
	{
        /// <summary>
        /// Static, so all instances of this job class share it and overlapping triggers run one at
        /// a time.
        /// </summary>
        private static object key = new object(); //静态成员  
        private static log4net.ILog log = log4net.LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

        /// <summary>
        /// context is unused; exceptions end here in the log and do not reach the scheduler.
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
            catch (Exception ex)
            {
                log.Error(ex.ToString());
            }
		}

        public void Execute()
        {
            try
            {
                string ConnectionString = LANTAVIAHelper.GetConnectString();
                string ProName = GetType().Namespace;

                // A failure for one tenant jumps to the outer catch and skips the remaining
                // tenants for this run.
                foreach (DataRow drERP in LANTAVIAHelper.GetERPDB(ConnectionString).Rows)
                {
                    // Built from the tenant's ICSINVENTORY config rows. An empty ERPColumn gives
                    // ",'' AS Ext1"; otherwise the column is used, as in ",a.cInvDefine1 AS Ext1".
                    // Each piece starts with a comma. The string is passed as {3} to the final
                    // Format.
                    string extensionColumns = "";
                    foreach (DataRow drModels in LANTAVIAHelper.GetConfigStr(ConnectionString, "ICSINVENTORY", drERP["TenantCode"].ToString()).Rows)
                    {
                        if (drModels["ERPColumn"].ToString() == "")
                        {
                            extensionColumns += ",'' AS " + drModels["WMSColumn"].ToString() + "";
                        }
                        else
                        {
                            extensionColumns += "," + drModels["ERPColumn"].ToString() + " AS " + drModels["WMSColumn"].ToString() + "";
                        }
                    }
                    // The ERPDB value is a format template; its {0} is filled with the tenant id
                    // and the result is used as the U8 database name.
                    string ERPSql = LANTAVIAHelper.GetConfigString()["ERPDB"];
                    string TenantId = drERP["TenantId"].ToString();
                    string TenantCode = drERP["TenantCode"].ToString();
                    string wpid = GetType().Name + TenantCode;
                    string ErpId = drERP["ErpID"].ToString();
                    // Formatting the template with TenantId, not ErpId, means the config must be
                    // keyed by tenant id.
                    ERPSql = string.Format(ERPSql, TenantId);

                    // Takes items with no dEDate that were modified on or after @LastTime;
                    // @LastTime is not declared in this text. ItemFormAttribute is '1' for bSelf
                    // or bPurchase, '2' for bProxyForeign, else ''. The overage type is 0 for a
                    // null or zero fOutExcess, 3 above 5, otherwise 2 (e.g. 10 gives 3). The raw
                    // fOutExcess is kept as 备料超额值.
                    string sql = @" 

                            select NEWID() AS ID,
                            a.cInvCode AS ItemCode,
                            CASE WHEN A.bSelf ='1' THEN '1' WHEN A.bPurchase='1' THEN '1' when a.bProxyForeign='1' THEN '2'  
                            else   '' end  ItemFormAttribute,
                            isnull(cInvName,'') AS ItemName,
                            a.cEngineerFigNo ItemDrawingNo,
                            '' ItemDesc,
                            isnull(cInvStd,'')AS ItemStd,
                             a.cInvAddCode  INVPARSETYPE,
                            c.cComUnitName AS ItemUnit,
                            a.cInvCCode  ItemMainCategoryCode,
                            b.cInvCName ClassName,
                            ISNULL(c.iChangRate,0) as ItemRate,
                            ISNULL(a.iMassDate,'') as EffectiveDays,
                            ISNULL(CONVERT(NVARCHAR(50),a.dModifyDate,21),'') MTime,
                            (case when isnull(a.fOutExcess,0)=0 then 0 else (case when isnull(a.fOutExcess,0)>5 then 3 else 2 end) end) 备料超额类型,
                            isnull(a.fOutExcess,0) 备料超额值 
                                      
                        INTO #TempINV
                        FROM {1}.dbo.Inventory  a   with(nolock) 
                        LEFT JOIN {1}.dbo.InventoryClass b   with(nolock) ON a.cInvCCode = b.cInvCCode  
                        LEFT JOIN {1}.dbo.ComputationUnit c   with(nolock) ON a.cComUnitCode = c.cComunitCode
                        WHERE a.dEDate IS NULL AND a.dModifyDate>=@LastTime
                        ORDER BY cInvCode
 

                          IF NOT EXISTS(SELECT * FROM #TempINV)
                            RETURN";
                    sql = string.Format(sql, ErpId, ERPSql);

                    // The remaining statements are appended to the string this call returns, keyed
                    // by namespace, the class-plus-tenant wpid and the tenant id.
                    sql = LANTAVIAHelper.Time(ProName, wpid, TenantId, sql, "#TempINV");

                    // Removes this tenant's codes that no longer appear in U8 Inventory. An empty
                    // #TempINV hits the RETURN above, so this delete doesn't run in that case.
                    sql += @"--删除数据
                               
                                SELECT a.ItemCode INTO #tableICSINVENTORY
                                FROM ICSINVENTORY a With(NoLock)
                                LEFT JOIN {1}.dbo.[Inventory] b With(NoLock) ON a.ItemCode=b.cInvCode
	                            WHERE b.cInvCode is null 
						        and  a.TenantId='{0}'
						        

                                DELETE ICSINVENTORY 
                                WHERE TenantId='{0}' and  ItemCode IN ( SELECT ItemCode from #tableICSINVENTORY) ";

                    // The same mapping drives the update and, after the creation columns are
                    // added, the insert.
                    Dictionary<string, string> ColumnUpdate = new Dictionary<string, string>();
                    ColumnUpdate.Add("ItemCode", "a.ItemCode");
                    ColumnUpdate.Add("ItemName", "a.ItemName");
                    ColumnUpdate.Add("ItemDesc", "a.ItemDesc");
                    ColumnUpdate.Add("ItemStd", "a.ItemStd");
                    ColumnUpdate.Add("ItemAttribute", "a.ItemFormAttribute");
                    ColumnUpdate.Add("ItemAddCode", "a.INVPARSETYPE");
                    ColumnUpdate.Add("ItemUnit", "a.ItemUnit");
                    ColumnUpdate.Add("ItemMainCategoryCode", "a.ItemMainCategoryCode");
                    ColumnUpdate.Add("ItemRate", "a.ItemRate");
                    ColumnUpdate.Add("InvVersion", "''");
                    ColumnUpdate.Add("InvBrand", "''");
                    ColumnUpdate.Add("InvIQC", "0");
                    ColumnUpdate.Add("InvFQC", "0");
                    ColumnUpdate.Add("EffectiveEnable", "0");
                    ColumnUpdate.Add("EffectiveDays", "a.EffectiveDays");
                    ColumnUpdate.Add("BatchEnable", "1");
                    ColumnUpdate.Add("LotEnable", "0");
                    ColumnUpdate.Add("PrintEnable", "0");
                    ColumnUpdate.Add("OverType", "a.备料超额类型");
                    // OverValue carries the raw U8 overage value alongside the computed OverType.
                    ColumnUpdate.Add("OverValue", "a.备料超额值");
                    ColumnUpdate.Add("LastModificationTime", "a.Mtime");
                    ColumnUpdate.Add("ItemType", "'itemtype_finishedproduct'");
                    // Both control types are set to no control on every update and insert.
                    ColumnUpdate.Add("ItemContype", "'item_control_nocontrol'");
                    ColumnUpdate.Add("ItemControlType", "'item_control_nocontrol'");
                    ColumnUpdate.Add("ItemDrawingNo", "a.ItemDrawingNo");
                    // Updates only codes already present for this tenant, and runs before the
                    // insert so that new rows are not updated twice.
                    sql += LANTAVIAHelper.UpdateSQL("b", ColumnUpdate) + @" #TempINV a
                            INNER JOIN ICSINVENTORY b ON a.ItemCode=b.ItemCode  
	                        left join LantaviaMainCategoryCode d on b.ItemMainCategoryCode=d.ItemMainCategoryCode and b.TenantId=d.TenantId
                            WHERE b.TenantId='" + TenantId + @"'   ";

                    // Dictionary.Add throws on a duplicate key, so these insert-only columns must
                    // not already be in the mapping.
                    ColumnUpdate.Add("CreationTime", "a.MTime");
                    ColumnUpdate.Add("CreatorUserId", "'job'");
                    ColumnUpdate.Add("CreatorUserName", "'job'");
                    ColumnUpdate.Add("TenantId", "'" + TenantId + "'");
                    // Inserts only codes the tenant doesn't already have, via the left join and
                    // the b.ItemCode is null filter.
                    sql += LANTAVIAHelper.InsertSQL("ICSINVENTORY", ColumnUpdate) + @"  #TempINV a
                            LEFT JOIN ICSINVENTORY b ON a.ItemCode=b.ItemCode and b.TenantId='{0}'
	                    left join LantaviaMainCategoryCode d on b.ItemMainCategoryCode=d.ItemMainCategoryCode and b.TenantId=d.TenantId
                            WHERE 1=1	and b.ItemCode is null 
	                  ";
                    sql += @" DROP TABLE #TempINV  DROP TABLE #tableICSINVENTORY ";

                    // {0} is the tenant id, {1} the U8 database name, and extensionColumns fills
                    // {3}.
                    sql = string.Format(sql, TenantId, ERPSql, ErpId, extensionColumns);
                    LANTAVIAHelper.ExecuteDate(ConnectionString, sql);
                }

            }
            catch (Exception ex)
            {
                log.Error(ex.ToString());
            }
        }

    }
}
