/*
 * Quartz job that syncs item master records from each tenant's U8 Inventory table into
 * ICSINVENTORY. Tenant-to-database routing comes from the Workpoint_ERPDB setting, parsed once per
 * run into WorkpointERPDBLink pairs; tenants from LANTAVIAHelper.GetERPDB with no pair are
 * skipped. For each remaining tenant, one batch stages changed items in #TempINV and stops early
 * when none changed. Otherwise it deletes local items absent from the ERP, updates existing items,
 * inserts new ones and drops the temp tables, all run by LANTAVIAHelper.ExecuteDate.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Data;
using Quartz;

namespace BrilaTro.FromERP.U8
{
    /// <summary>
    /// 料品建档
    /// </summary>
    public class LANTAVIAInventoryFromU8_Caldabex : IJob
    {
        /// <summary>
        /// Shared by all instances of this class only, so runs started through Execute(context)
        /// wait for each other.
        /// </summary>
        private static Object key = new object();

        static log4net.ILog log = log4net.LogManager.GetLogger(System.Reflection.MethodBase.GetCurrentMethod().DeclaringType);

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

        public void Execute()
        {
            try
            {
                string strConn = LANTAVIAHelper.GetConnectString();
                string FileStr = this.GetType().Namespace;

                //每个工厂的数据库不一样
                string Workpoint_ERPDB = LANTAVIAHelper.GetConfigString()["Workpoint_ERPDB"];

                // The setting is a comma-separated list of "workpoint|database" pairs;
                // "W01|DB_A,W02|DB_B" gives two links. An entry without '|' is dropped, and
                // anything after a second '|' is ignored.
                List<string> strLink = Workpoint_ERPDB.Split(',').ToList();
                List<WorkpointERPDBLink> ListWorkpoint = new List<WorkpointERPDBLink>();
                foreach (string item in strLink)
                {
                    if (item.Split('|')!=null
                        && item.Split('|').Count() > 1)
                    {
                        WorkpointERPDBLink oWorkpointERPDBLink = new WorkpointERPDBLink();
                        oWorkpointERPDBLink.Workpoint = item.Split('|')[0];
                        oWorkpointERPDBLink.ERPDB = item.Split('|')[1];

                        ListWorkpoint.Add(oWorkpointERPDBLink);
                    }
                }

                DataTable dt = LANTAVIAHelper.GetERPDB(strConn);
                foreach (DataRow dr in dt.Rows)
                {
                    string TenantId = dr["TenantId"].ToString();
                    string TenantCode = dr["TenantCode"].ToString();
                    string ErpID = dr["ErpID"].ToString();

                    string SetNum = this.GetType().Name + TenantCode;
                    // FindLast means that when a workpoint is listed twice the later database
                    // wins; the match is against TenantCode, not TenantId.
                    WorkpointERPDBLink oWorkpointERPDBLink1 = ListWorkpoint.FindLast(delegate (WorkpointERPDBLink a)
                                     {
                                         return a.Workpoint == TenantCode;
                                     }
                                  );

                    // No database is configured for this tenant, so it is skipped without logging.
                    if (oWorkpointERPDBLink1 == null)
                        continue;

                    string ERPDB = oWorkpointERPDBLink1.ERPDB;
                    // ItemFormAttribute is '1' when bSelf or bPurchase is '1', '2' when only
                    // bProxyForeign is '1', and '' otherwise. 备料超额类型 is 0 when fOutExcess is null
                    // or 0, 3 above 5 and 2 otherwise, so 3 gives 2 and 8 gives 3. Only rows with
                    // dModifyDate at or after @LastTime are staged. When none are, IF NOT EXISTS
                    // ... RETURN ends the batch, so statements appended later in it do not run.
                    string strSQL = @" 

                            select NEWID() AS ID,
                            a.cInvCode AS ItemCode,
                            CASE WHEN A.bSelf ='1' THEN '1' WHEN A.bPurchase='1' THEN '1' when a.bProxyForeign='1' THEN '2'  
                            else   '' end  ItemFormAttribute,
                            isnull(dbo.GetReplaceStr(cInvName),'') AS ItemName,
                            a.cEngineerFigNo ItemDrawingNo,
                            '' ItemDesc,
                            dbo.GetReplaceStr(isnull(cInvAddCode,'')+'|'+isnull(cInvStd,'')) AS ItemStd,
                             a.cInvAddCode  INVPARSETYPE,
                            c.cComUnitName AS ItemUnit,
                            a.cInvCCode  ItemMainCategoryCode,
                            b.cInvCName ClassName,
                           ISNULL( Convert(decimal(18,2),c.iChangRate),0) as ItemRate,
                            ISNULL(a.iMassDate,'') as EffectiveDays,
                            ISNULL(CONVERT(NVARCHAR(50),a.dModifyDate,21),'') MTime,
                            (case when isnull(a.fOutExcess,0)=0 then 0 else (case when isnull(a.fOutExcess,0)>5 then 3 else 2 end) end) 备料超额类型 
                           --, isnull( Convert(decimal(18,2),a.fOutExcess) ,0) 备料超额值 
                                      
                        INTO #TempINV
                        FROM {1}.dbo.Inventory  a   with(nolock) 
                        LEFT JOIN {1}.dbo.InventoryClass b   with(nolock) ON a.cInvCCode = b.cInvCCode  
                        LEFT JOIN {1}.dbo.ComputationUnit c   with(nolock) ON a.cComUnitCode = c.cComunitCode
                        WHERE 1=1
--and a.dEDate IS NULL  --停用的
AND a.dModifyDate>=@LastTime
                        ORDER BY cInvCode
 

                          IF NOT EXISTS(SELECT * FROM #TempINV)
                            RETURN";

                    // First format pass: here {0} is ErpID and {1} the tenant's database. The text
                    // appended afterwards is formatted at the end, where {0} becomes TenantId
                    // instead.
                    strSQL = string.Format(strSQL, ErpID, ERPDB);
                    // SetNum combines the class name with TenantCode, while TenantId is passed
                    // separately. Only the staging text goes through Time; the later steps are
                    // appended after it.
                    strSQL = LANTAVIAHelper.Time(FileStr, SetNum, TenantId, strSQL, "#TempINV");
                    // Items of this tenant whose ItemCode no longer exists anywhere in the ERP
                    // Inventory table are collected and deleted, whatever their modification date.
                    strSQL = strSQL + @"--删除数据
                               
                                SELECT a.ItemCode INTO #tableICSINVENTORY
                                FROM ICSINVENTORY a With(NoLock)
                                LEFT JOIN {1}.dbo.[Inventory] b With(NoLock) ON a.ItemCode=b.cInvCode
	                            WHERE b.cInvCode is null 
						        and  a.TenantId='{0}'
						        

                                DELETE ICSINVENTORY 
                                WHERE TenantId='{0}' and  ItemCode IN ( SELECT ItemCode from #tableICSINVENTORY) ";

                    //将动态列加入正式表数据  
                    Dictionary<string, string> oUpdateList = new Dictionary<string, string>();
                    // Source expressions refer to #TempINV alias a. Constants such as BatchEnable
                    // 1, LotEnable 0 and the item type strings are written for every item on both
                    // update and insert.
                    oUpdateList.Add("ItemCode", "a.ItemCode");
                    oUpdateList.Add("ItemName", "a.ItemName");
                    oUpdateList.Add("ItemDesc", "a.ItemDesc");
                    oUpdateList.Add("ItemStd", "a.ItemStd");
                    oUpdateList.Add("ItemAttribute", "a.ItemFormAttribute");
                    oUpdateList.Add("ItemAddCode", "a.INVPARSETYPE");
                    oUpdateList.Add("ItemUnit", "a.ItemUnit");
                    oUpdateList.Add("ItemMainCategoryCode", "a.ItemMainCategoryCode");
                    oUpdateList.Add("ItemRate", "a.ItemRate");
                    oUpdateList.Add("InvVersion", "''");
                    oUpdateList.Add("InvBrand", "''");

                    oUpdateList.Add("InvIQC", "0");
                    oUpdateList.Add("InvFQC", "0");
                    oUpdateList.Add("EffectiveEnable", "0");
                    oUpdateList.Add("EffectiveDays", "a.EffectiveDays");
                    oUpdateList.Add("BatchEnable", "1");
                    oUpdateList.Add("LotEnable", "0");
                    oUpdateList.Add("PrintEnable", "0");
                    oUpdateList.Add("OverType", "a.备料超额类型");
                    oUpdateList.Add("OverValue", "0");
                    oUpdateList.Add("LastModificationTime", "a.Mtime");
                    oUpdateList.Add("ItemType", "'itemtype_finishedproduct'");
                    oUpdateList.Add("ItemContype", "'item_control_lot'");
                    oUpdateList.Add("ItemControlType", "'item_control_lot'");
                    oUpdateList.Add("ItemDrawingNo", "a.ItemDrawingNo");

                    // The UPDATE uses the dictionary before the creation fields are added below.
                    // Existing items therefore keep their CreationTime and creator values while
                    // the listed columns are overwritten.
                    strSQL = strSQL + LANTAVIAHelper.UpdateSQL("b", oUpdateList) + @" #TempINV a
                            INNER JOIN ICSINVENTORY b ON a.ItemCode=b.ItemCode  
	                        left join LantaviaMainCategoryCode d on b.ItemMainCategoryCode=d.ItemMainCategoryCode and b.TenantId=d.TenantId
                            WHERE b.TenantId='" + TenantId + "'   ";

                    //将动态列加入正式表数据  
                    oUpdateList.Add("CreationTime", "a.MTime");
                    // From here the dictionary also carries CreationTime, taken from the staged
                    // MTime, plus creator and TenantId, and only the insert uses these extra
                    // columns.
                    oUpdateList.Add("CreatorUserId", "'job'");
                    oUpdateList.Add("CreatorUserName", "'job'");
                    oUpdateList.Add("TenantId", "'" + TenantId + "'");


                    // Inserts only staged items with no ICSINVENTORY row for this ItemCode and
                    // tenant; the {0} here takes TenantId in the final format.
                    strSQL = strSQL + LANTAVIAHelper.InsertSQL("ICSINVENTORY", oUpdateList) + @"  #TempINV a
                            LEFT JOIN ICSINVENTORY b ON a.ItemCode=b.ItemCode and b.TenantId='{0}'
	                    left join LantaviaMainCategoryCode d on b.ItemMainCategoryCode=d.ItemMainCategoryCode and b.TenantId=d.TenantId
                            WHERE 1=1	and b.ItemCode is null 
	                  ";

                    // Drops both temp tables at the end of the batch; when the early RETURN fires
                    // they are not reached.
                    strSQL = strSQL + " DROP TABLE #TempINV  DROP TABLE #tableICSINVENTORY ";

                    //生成对应支点的语句
                    strSQL = string.Format(strSQL, TenantId, ERPDB, ErpID);

                    // This loop has no per-tenant catch: an exception for one tenant ends the loop
                    // and the catch below logs it, so later tenants wait for the next run.
                    LANTAVIAHelper.ExecuteDate(strConn, strSQL);
                }
            }
            catch (Exception ex)
            {
                log.Error(ex.ToString());
            }
        }
    }
}
