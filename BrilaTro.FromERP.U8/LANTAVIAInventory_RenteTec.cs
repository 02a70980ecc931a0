/*
 * Copies item master records from the ERP database into ICSINVENTORY for each tenant row that
 * LANTAVIAHelper.GetERPDB returns, building and running one SQL batch per tenant. The batch
 * selects items of the tenant's ERP organisation modified since @LastTime into #TempINV, and stops
 * early if there are none. It passes through LANTAVIAHelper.Time, then deletes tenant items whose
 * code no longer exists in that organisation, updates existing rows by item code and inserts the
 * rest. Quartz enters through Execute(IJobExecutionContext), which runs one sync at a time per
 * process.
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
    /// 物料表
    /// </summary>
    public class LANTAVIAInventory_RenteTec : IJob
    {

        /// <summary>
        /// Static, so every instance of this job in the process shares the same lock.
        /// </summary>
        private static object key = new object();
        private static ILog log = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);


        /// <summary>
        /// Any exception is logged and swallowed here, so it is not passed on to Quartz.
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
        /// The try encloses the whole foreach, so a failing batch for one tenant also skips every
        /// tenant after it.
        /// </summary>
        public void Execute()
        {
            try
            {

                string conn = LANTAVIAHelper.GetConnectString();//获取ERP连接
                string jobitem = this.GetType().Namespace;
                foreach (DataRow dr in LANTAVIAHelper.GetERPDB(conn).Rows)//获取需要执行的账套
                {
                    string sqlstr = LANTAVIAHelper.GetConfigString()["ERPDB"];
                    string item_TenantId = dr["TenantId"].ToString();//获取ERP账套号
                    string item_TenantCode = dr["TenantCode"].ToString();//租户code
                    // ErpID is the ERP organisation id; it fills {0} in the query and {2} in the
                    // statements appended later.
                    string Id = dr["ErpID"].ToString();
                    // Class name plus tenant code is the key LANTAVIAHelper.Time receives for this
                    // tenant.
                    string jobitemcode = this.GetType().Name + item_TenantCode;

                    // The ERPDB template's {0} becomes the tenant id; the result is the database
                    // prefix used for every {1}.
                    sqlstr = string.Format(sqlstr, item_TenantId);

                    // ItemType maps flex segment 3: '01' finished product, '04' raw material, '02'
                    // or '03' semi-finished, anything else ''. 备料超额类型 maps IsSueOverType 0, 1, 2
                    // to 1, 2, 3 and anything else to 0. 备料超额值 takes the scale for type 0, the
                    // quantity for type 1, otherwise 0. @LastTime is not declared in this text. IF
                    // NOT EXISTS … RETURN ends the batch when no item changed, so nothing appended
                    // later runs.
                    string strSQl = @" select A.ID AS ID,
    A.Code AS ItemCode
,a.ItemFormAttribute
    ,dbo.GetReplaceStr(A.Name) AS ItemName,
a.DescFlexField_PrivateDescSeg2 ItemDrawingNo
	,b.Description ItemDesc,
    dbo.GetReplaceStr(A.SPECS) AS ItemStd,
    D.Name AS ItemUnit,
    G.Code as ItemMainCategoryCode,
    H.Name as ClassName,
    1 as ItemRate,
    1 as EffectiveDays,
   A.ModifiedOn as MTime
     ,I.id as Org
    ,Case When Q.IsSueOverType=0 THEN 1 WHEN  Q.IsSueOverType=1 THEN 2 WHEN  Q.IsSueOverType=2 THEN 3 ELSE 0 END AS 备料超额类型
    ,Case When Q.IsSueOverType=0 Then Q.StandardMaterialScale When Q.IsSueOverType=1 Then Q.StandardMaterialQty
    ELSE 0 END AS 备料超额值
,case isnull( a.DescFlexField_PrivateDescSeg3,'') 
when '01' then 'itemtype_finishedproduct' 
when '04' then 'itemtype_rawmaterial' 
when '02' then 'itemtype_semimanufacture' 
when '03' then 'itemtype_semimanufacture' else '' end  ItemType ,
'item_control_lot' as  ItemControlType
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
									LEFT JOIN {1}.dbo.CBO_Category_Trl P ON P.ID=A.MainItemCategory   AND P.SysMLFlag='zh-CN'
                                        LEFT JOIN {1}.dbo.CBO_MfgInfo Q ON Q.ItemMaster=A.ID 
                                     left join {1}.dbo.CBO_LotParameter pp with(nolock) on pp.id=L.LotParam

                                        where A.ModifiedOn>=@LastTime AND I.id={0}
                                        ORDER BY A.Code

                                        IF NOT EXISTS(SELECT * FROM #TempINV)
                                        RETURN";
                    // Only {0} (organisation id) and {1} (ERP database) are filled here; the text
                    // appended later is filled by the second Format.
                    strSQl = string.Format(strSQl, Id, sqlstr);
                    strSQl = LANTAVIAHelper.Time(jobitem, jobitemcode, item_TenantId, strSQl, "#TempINV");
                    // Tenant items whose code has no item master row in organisation {2} are
                    // collected in #tableICSINVENTORY and removed. This runs only when at least
                    // one item changed, because of the early RETURN.
                    strSQl += @"--删除数据
                               
                                SELECT a.ItemCode INTO #tableICSINVENTORY
                                FROM ICSINVENTORY a With(NoLock)
                                LEFT JOIN {1}.dbo.[CBO_ItemMaster] b With(NoLock) ON a.ItemCode=b.code AND b.Org={2}
	                            WHERE b.code is null 
						        and  a.TenantId='{0}'

                                DELETE ICSINVENTORY 
                                WHERE TenantId='{0}' and  ItemCode IN ( SELECT ItemCode from #tableICSINVENTORY) ";

                    // Maps each target column to a source expression; quoted values such as '' and
                    // 'item_control_lot' are literals, and bare numbers are fixed flag values.
                    Dictionary<string, string> updaterows = new Dictionary<string, string>();
                    updaterows.Add("ItemCode", "a.ItemCode");
                    updaterows.Add("ItemName", "a.ItemName");
                    updaterows.Add("ItemDesc", "a.ItemDesc");
                    updaterows.Add("ItemStd", "a.ItemStd");
                    updaterows.Add("ItemAttribute", "a.ItemFormAttribute");
                    updaterows.Add("ItemUnit", "a.ItemUnit");
                    updaterows.Add("ItemMainCategoryCode", "a.ItemMainCategoryCode");
                    updaterows.Add("ItemRate", "a.ItemRate");
                    updaterows.Add("InvVersion", "''");
                    updaterows.Add("InvBrand", "''");
                    updaterows.Add("InvIQC", "0");
                    updaterows.Add("InvFQC", "0");
                    updaterows.Add("EffectiveEnable", "0");
                    updaterows.Add("EffectiveDays", "a.EffectiveDays");
                    updaterows.Add("BatchEnable", "1");
                    updaterows.Add("LotEnable", "0");
                    updaterows.Add("PrintEnable", "0");
                    updaterows.Add("OverType", "a.备料超额类型");
                    updaterows.Add("LastModificationTime", "a.Mtime");
                    updaterows.Add("ItemType", "a.ItemType");
                    updaterows.Add("ItemContype", "'item_control_lot'");
                    updaterows.Add("ItemControlType", "'item_control_lot'");
                    updaterows.Add("ItemDrawingNo", "a.ItemDrawingNo");
                    // The text appended next supplies the source rows and filter for the update
                    // built here.
                    strSQl = strSQl + LANTAVIAHelper.UpdateSQL("b", updaterows);

                    // Existing rows match on ItemCode within this tenant, and only source rows
                    // from organisation {2} are used.
                    strSQl = strSQl + @" #TempINV a
                            INNER JOIN ICSINVENTORY b ON a.ItemCode=b.ItemCode  
	left join LantaviaMainCategoryCode d on b.ItemMainCategoryCode=d.ItemMainCategoryCode and b.TenantId=d.TenantId
                            WHERE b.TenantId='" + item_TenantId + "' and  a.Org={2} ";

                    // Added only after the update text is built, so the creation fields and
                    // TenantId are written on insert but never overwritten on update.
                    updaterows.Add("CreationTime", "a.MTime");
                    updaterows.Add("CreatorUserId", "'job'");
                    updaterows.Add("CreatorUserName", "'job'");
                    updaterows.Add("TenantId", "'"+ item_TenantId + "'");
                    strSQl = strSQl + LANTAVIAHelper.InsertSQL("ICSINVENTORY", updaterows);

                    // Inserts only items with no row of the same code for this tenant; the update
                    // above has already handled the rest.
                    strSQl = strSQl + @"  #TempINV a
                            LEFT JOIN ICSINVENTORY b ON a.ItemCode=b.ItemCode and b.TenantId='{0}'
	left join LantaviaMainCategoryCode d on b.ItemMainCategoryCode=d.ItemMainCategoryCode and b.TenantId=d.TenantId
                            WHERE 1=1	and b.ItemCode is null 
	and  a.Org={2} ";
                    strSQl += " DROP TABLE #TempINV  DROP TABLE #tableICSINVENTORY ";
                    // Across the combined batch, {0} is the tenant id, {1} the ERP database and
                    // {2} the organisation id.
                    strSQl = string.Format(strSQl, item_TenantId, sqlstr, Id);
                    log.Info(strSQl);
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
