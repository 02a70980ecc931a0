/*
 * Copies item master data from an ERP database into the ICSINVENTORY table for each tenant, run as
 * a Quartz job. The scheduler entry point takes a process-wide lock and calls the parameterless
 * Execute. That method reads connection and configuration values and lists the tenants. For each
 * tenant it builds one SQL batch: select changed items into #TempINV, delete local items whose
 * code is gone from the ERP organization, update matching rows, insert new rows, then drop the
 * temp tables. One dictionary supplies the update and insert columns; it grows between the two
 * steps, so later entries reach only the insert.
 */
using System;
using System.Collections.Generic;
using Quartz;
using System.Data;
using log4net;
using System.Reflection;

namespace BrilaTro.FromERP.U8
{
    public class LANTAVIAInventory : IJob
    {
        /// <summary>
        /// Static, so overlapping triggers of this job, even on different instances in the same
        /// process, run one at a time.
        /// </summary>
        private static object key = new object();
        private static readonly ILog log = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);
        /// <summary>
        /// Exceptions are logged rather than rethrown, so the scheduler sees every run as
        /// completed.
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
        /// <summary>
        /// The single catch sits outside the tenant loop, so an exception for one tenant also skips
        /// every tenant after it until the next run.
        /// </summary>
        public void Execute()
        {
            try
            {
                string strConn = LANTAVIAHelper.GetConnectString();
                string Namespace = this.GetType().Namespace;

                // Both flags are read once per run and apply to every tenant; only the exact text
                // "True" turns them on.
                string autoPrint = LANTAVIAHelper.GetConfigString()["AutoPrint"];

                string autoSplit = LANTAVIAHelper.GetConfigString()["AutoSplit"];
                DataTable dtTenent = LANTAVIAHelper.GetERPDB(strConn);
                foreach (DataRow item in dtTenent.Rows)
                {
                    // Re-read on each pass because the next lines overwrite ERPDB; any {0} in the
                    // template receives this tenant's TenantId.
                    string ERPDB = LANTAVIAHelper.GetConfigString()["ERPDB"];
                    string TenantId = item["TenantId"].ToString();
                    string TenantCode = item["TenantCode"].ToString();
                    string Erpid = item["ErpID"].ToString();
                    // For example, TenantCode "T01" gives "LANTAVIAInventoryT01", which is passed
                    // to Time together with Namespace and TenantId.
                    string method = this.GetType().Name + TenantCode;
                    ERPDB = string.Format(ERPDB, TenantId);

                    string ICSINVENTORYCOLUMNStr = "";


                    // Each configured row appends ",ERPColumn AS WMSColumn", or ",'' AS WMSColumn"
                    // when ERPColumn is empty. Rows ("A.Code2","Col1") and ("","Col2") give
                    // ",A.Code2 AS Col1,'' AS Col2". The leading comma fits after "MT.Name as
                    // Default30" at {3}, and no rows leave {3} empty.
                    DataTable dtCloumn = LANTAVIAHelper.GetConfigStr(strConn, "ICSINVENTORY", item["TenantId"].ToString());                 
                    foreach (DataRow drSetC in dtCloumn.Rows)
                    {
                        if (drSetC["ERPColumn"].ToString() == "")
                        {
                            ICSINVENTORYCOLUMNStr = ICSINVENTORYCOLUMNStr + ",'' AS " + drSetC["WMSColumn"].ToString();
                        }
                        else
                        {
                            ICSINVENTORYCOLUMNStr = ICSINVENTORYCOLUMNStr + "," + drSetC["ERPColumn"].ToString() + " AS " + drSetC["WMSColumn"].ToString();
                        }
                    }
                    // Selects items of ERP organization {2} modified since @LastTime.
                    // IsSueOverType 0/1/2 maps to 1/2/3 with value StandardMaterialScale,
                    // StandardMaterialQty or 0. OverFinishType 0/1/2 maps to 0/2/1 with value 0,
                    // OverQty or OverRate. PrivateDescSeg3 '01' is finished, '04' raw, '02' or
                    // '03' semi-finished. A NULL LotValidDate fails "=0", so EffectiveEnable
                    // becomes '1'. When #TempINV is empty, RETURN ends the batch before any later
                    // step.
                    string sql = @" select  distinct  A.ID AS ID,
                                        A.Code AS ItemCode
                                        ,a.ItemFormAttribute
                                        ,A.Name AS ItemName,
                                        '' as ItemDrawingNo
	                                    ,b.Description ItemDesc,
                                        A.SPECS AS ItemStd,
                                        D.Name AS ItemUnit,
                                        G.Code as ItemMainCategoryCode,
                                        H.Name as ClassName,
                                        1 as ItemRate,
                                        R.LotValidDate as EffectiveDays,
                                        (case when IsTrademark=0 then '0' else '1' end) IsTrademark,
                                        case when R.LotValidDate=0 then '0' else '1' end as EffectiveEnable,
                                        A.ModifiedOn as MTime
                                         ,I.id as Org
                                        ,Case When Q.IsSueOverType=0 THEN 1 WHEN  Q.IsSueOverType=1 THEN 2 WHEN  Q.IsSueOverType=2 THEN 3 ELSE 0 END AS 备料超额类型
                                        ,Case When Q.IsSueOverType=0 Then Q.StandardMaterialScale When Q.IsSueOverType=1 Then Q.StandardMaterialQty
                                        ELSE 0 END AS 备料超额值
                            			 ,Case When Q.OverFinishType=0 THEN 0 WHEN  Q.OverFinishType=1 THEN 2 WHEN  Q.OverFinishType=2 THEN 1 ELSE 0 END AS 完工超额类型
                                         ,Case When Q.OverFinishType=2 Then Q.OverRate When Q.OverFinishType=1 Then Q.OverQty
                                        ELSE 0 END AS 完工超额值 ,
                                        case isnull( a.DescFlexField_PrivateDescSeg3,'') 
                                        when '01' then 'itemtype_finishedproduct' 
                                        when '04' then 'itemtype_rawmaterial' 
                                        when '02' then 'itemtype_semimanufacture' 
                                        when '03' then 'itemtype_semimanufacture' else '' end  ItemType ,
                                        'item_control_lot' as ItemControlType
                                        ,Case When ISNULL(L.LotParam,'')='' THEN '0' ELSE '1' END BatchControl
                                        ,'{0}' as TenantId 
                                        ,MT.Name as Default30
                                         {3}
                                        INTO #TempINV
                                        from {1}.dbo.[CBO_ItemMaster] AS A With(NoLock)
                                        LEFT JOIN {1}.dbo.[CBO_ItemMaster_Trl] AS B With(NoLock) ON ( A.[ID] = B.[ID]  AND B.SysMLFlag='zh-CN')
                                        LEFT JOIN {1}.dbo.[Base_UOM] AS C With(NoLock) ON ( A.[CostUOM] = C.[ID] )
                                        LEFT JOIN {1}.dbo.[Base_UOM_Trl] AS D With(NoLock) ON ( C.[ID] = D.[ID]   AND D.SysMLFlag='zh-CN')
                                        LEFT JOIN {1}.dbo.[Base_UOM] AS E With(NoLock) ON ( A.[InventoryUOM] = E.[ID] )
                                        LEFT JOIN {1}.dbo.[Base_UOM_Trl] AS F With(NoLock) ON  ( E.[ID] = F.[ID]   AND F.SysMLFlag='zh-CN')
                                        LEFT JOIN {1}.dbo.[CBO_Category] AS G With(NoLock) ON ( A.[MainItemCategory] = G.[ID] )
                                        LEFT JOIN {1}.dbo.[CBO_Category_Trl] AS H With(NoLock) ON ( G.[ID] = H.[ID]   AND H.SysMLFlag='zh-CN')
                                        LEFT JOIN {1}.dbo.[Base_Organization] AS I With(NoLock) ON ( A.[Org] = I.[ID] )
                                        LEFT JOIN {1}.dbo.[Base_Organization_Trl] AS J With(NoLock) ON ( I.[ID] = J.[ID]   AND J.SysMLFlag='zh-CN') 
                                        LEFT JOIN {1}.dbo.CBO_InventoryInfo L With(NoLock) on A.id=L.ItemMaster  
                                        LEFT JOIN {1}.dbo.CBO_Wh M With(NoLock) on L.warehouse=M.id and A.org=M.org
                                        LEFT JOIN {1}.dbo.CBO_Wh_Trl MT With(NoLock) on M.id=MT.id
									    LEFT JOIN {1}.dbo.CBO_Category_Trl P With(NoLock) ON P.ID=A.MainItemCategory AND p.SysMLFlag='zh-CN'
                                        LEFT JOIN {1}.dbo.CBO_MfgInfo Q With(NoLock) ON Q.ItemMaster=A.ID
                                        LEFT JOIN {1}.dbo.CBO_InventoryInfo R With(NoLock) ON R.ID=A.InventoryInfo
                                        left JOIN {1}.dbo.CBO_LotParameter pp With(NoLock) on pp.id=L.LotParam
                                        left JOIN {1}.dbo.CBO_CustomerItem CTI With(NoLock) on a.ItemInfo_ItemCode=CTI.CustomerItemCode
                                        left JOIN {1}.dbo.CBO_CustomerItem_Trl CTIT With(NoLock) on CTI.id=CTIT.id
                                         
                                        where A.ModifiedOn>=@LastTime AND I.id={2}
                                        ORDER BY A.Code

                                        IF NOT EXISTS(SELECT * FROM #TempINV)
                                        RETURN";
                    // The returned text replaces the whole batch, and every later step is appended
                    // after it.
                    sql = LANTAVIAHelper.Time(Namespace, method, TenantId, sql, "#TempINV");
                    // Collects this tenant's local item codes that match no CBO_ItemMaster code in
                    // organization {2}, then deletes those rows.
                    sql = sql + @"--删除数据
                               
                                SELECT a.ItemCode INTO #tableICSINVENTORY
                                FROM ICSINVENTORY a With(NoLock)    
                                LEFT JOIN {1}.dbo.[CBO_ItemMaster] b With(NoLock) ON a.ItemCode=b.code AND b.Org={2}
	                            WHERE b.code is null 
						        and  a.TenantId='{0}'

                                DELETE ICSINVENTORY 
                                WHERE TenantId='{0}' and  ItemCode IN ( SELECT ItemCode from #tableICSINVENTORY) ";

                    // Keys are ICSINVENTORY column names and values are the SQL expressions that
                    // fill them, mostly columns of #TempINV aliased as a.
                    Dictionary<string, string> ICSINVENTORY = new Dictionary<string, string>();
                    ICSINVENTORY.Add("ItemCode", "a.ItemCode");
                    ICSINVENTORY.Add("ItemName", "a.ItemName");
                    ICSINVENTORY.Add("ItemDesc", "a.ItemDesc");
                    ICSINVENTORY.Add("ItemStd", "a.ItemStd");
                    ICSINVENTORY.Add("ItemAttribute", "a.ItemFormAttribute");
                    ICSINVENTORY.Add("ItemUnit", "a.ItemUnit");
                    ICSINVENTORY.Add("ItemMainCategoryCode", "a.ItemMainCategoryCode");
                    ICSINVENTORY.Add("ItemRate", "a.ItemRate");
                    ICSINVENTORY.Add("InvVersion", "''");
                    ICSINVENTORY.Add("InvBrand", "a.IsTrademark");
                    // A value of "true" or "TRUE" fails the exact comparison, so LotEnable becomes
                    // 0.
                    if (!string.IsNullOrEmpty(autoSplit) && autoSplit == "True")
                    {
                        ICSINVENTORY.Add("LotEnable", "1");
                    }
                    else
                    {
                        ICSINVENTORY.Add("LotEnable", "0");
                    }


                    if (!string.IsNullOrEmpty(autoPrint) && autoPrint == "True")
                    {
                        ICSINVENTORY.Add("PrintEnable", "1");
                    }
                    else
                    {
                        ICSINVENTORY.Add("PrintEnable", "0");
                    }

                    ICSINVENTORY.Add("OverType", "a.备料超额类型");
                    ICSINVENTORY.Add("OverValue", "a.备料超额值");
                    ICSINVENTORY.Add("OverInType", "a.完工超额类型");
                    ICSINVENTORY.Add("OverInValue", "a.完工超额值");

                    ICSINVENTORY.Add("LastModificationTime", "a.Mtime");
                    ICSINVENTORY.Add("ItemType", "a.ItemType");
                    ICSINVENTORY.Add("ItemContype", "a.ItemControlType");
                    ICSINVENTORY.Add("ItemControlType", "a.ItemControlType");
                    ICSINVENTORY.Add("ItemDrawingNo", "a.ItemDrawingNo");
               
                    ICSINVENTORY.Add("EffectiveDays", "a.EffectiveDays");
                    ICSINVENTORY.Add("EffectiveEnable", "a.EffectiveEnable");
                    // Adds each configured WMS column, read from the matching #TempINV column.
                    // Dictionary.Add throws on a duplicate key, so a WMSColumn that repeats a
                    // fixed key such as ItemName, or appears twice in the configuration, fails the
                    // run.
                    foreach (DataRow drSetC in dtCloumn.Rows)
                    {
                        ICSINVENTORY.Add(drSetC["WMSColumn"].ToString(), "a." + drSetC["WMSColumn"].ToString());

                    }
                    // d is the LantaviaMainCategoryCode row joined in both the update and the
                    // insert; a missing match yields NULL.
                    ICSINVENTORY.Add("ClassId", "d.ID");
                    ICSINVENTORY.Add("Default30", "a.Default30");
                    ICSINVENTORY.Add("BatchEnable", "a.BatchControl");

                    // Updates rows that already exist for this tenant with the same ItemCode. The
                    // text UpdateSQL returns is followed directly by the source table and joins.
                    // Here d is matched on b's category code, not a's.
                    sql = sql + LANTAVIAHelper.UpdateSQL("b", ICSINVENTORY) + @" #TempINV a
                            INNER JOIN ICSINVENTORY b With(NoLock) ON a.ItemCode=b.ItemCode   and a.TenantId=b.TenantId
	                        left join LantaviaMainCategoryCode d With(NoLock) on b.ItemMainCategoryCode=d.ItemMainCategoryCode and b.TenantId=d.TenantId
                            WHERE b.TenantId='" + TenantId + @"' and  a.Org={2} ";

                    // Added after the update has been built, so these columns are filled only on
                    // insert.
                    ICSINVENTORY.Add("CreationTime", "a.MTime");
                    ICSINVENTORY.Add("CreatorUserId", "'job'");
                    ICSINVENTORY.Add("CreatorUserName", "'job'");
                    ICSINVENTORY.Add("TenantId", "'" + TenantId + "'");
                    ICSINVENTORY.Add("InvIQC", "0");
                    ICSINVENTORY.Add("InvFQC", "0");

                    // The LEFT JOIN with "b.ItemCode is null" limits the insert to items with no
                    // row for this tenant yet, so rows just updated are not inserted again.
                    sql = sql + LANTAVIAHelper.InsertSQL("ICSINVENTORY", ICSINVENTORY) + @"  #TempINV a
                            LEFT JOIN ICSINVENTORY b With(NoLock) ON a.ItemCode=b.ItemCode and b.TenantId='{0}'
	                        left join LantaviaMainCategoryCode d With(NoLock) on a.ItemMainCategoryCode=d.ItemMainCategoryCode and '{0}'=d.TenantId
                            WHERE 1=1	and b.ItemCode is null  ";
                    // Both temp tables are dropped together, so the batch can run again in the
                    // same session.
                    sql = sql + " DROP TABLE #TempINV  DROP TABLE #tableICSINVENTORY ";
                    // The format covers the whole batch, including text returned by Time,
                    // UpdateSQL and InsertSQL. A single literal brace anywhere in it throws
                    // FormatException. Placeholders: {0} tenant, {1} ERP database, {2}
                    // organization ID, {3} configured columns.
                    sql = string.Format(sql, TenantId, ERPDB, Erpid, ICSINVENTORYCOLUMNStr);
                    LANTAVIAHelper.ExecuteDate(strConn, sql);

                    // Logged only after ExecuteDate returns, so a batch that throws is not written
                    // out here.
                    log.Info(sql);
                }
            }
            catch (Exception e)
            {
                log.Error(e.ToString());
            }
        }
    }
}
