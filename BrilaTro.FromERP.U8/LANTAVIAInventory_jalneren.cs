/*
 * Synchronizes items from the MES_ItemInventory table in an ERP database into ICSINVENTORY for
 * every tenant row, deriving the item type from the code prefix. For each tenant it builds one
 * batch. Recently planned items go into #TempINV, and the output of LANTAVIAHelper.Time is wrapped
 * in an IF block that requires more than one row. After that block, stale tenant items are
 * deleted, existing codes are updated and new ones are inserted. Each tenant has its own
 * try/catch, and a static lock serializes runs of this class.
 */
using Quartz;
using System;
using System.Data;
using System.Collections.Generic;
using System.Reflection;

namespace BrilaTro.FromERP.U8
{
    public class LANTAVIAInventory_jalneren : IJob
	{
        /// <summary>
        /// Static, so every instance of this class shares one lock and concurrent triggers wait.
        /// </summary>
        private static object key = new object(); //静态成员  
        private static log4net.ILog log = log4net.LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

        /// <summary>
        /// context is not read; errors are logged and not rethrown to the scheduler.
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
                foreach (DataRow drERP in LANTAVIAHelper.GetERPDB(ConnectionString).Rows)
                {
                    // Per-tenant catch: a failing tenant is logged and the loop continues with the
                    // next one.
                    try
                    {
                    string ERPSql = LANTAVIAHelper.GetConfigString()["ERPDB"];
                    string TenantId = drERP["TenantId"].ToString();
                    string TenantCode = drERP["TenantCode"].ToString();
                    string ErpId = drERP["ErpID"].ToString();
                    string wpid = GetType().Name + TenantCode;
                    // Item number and description are given the Chinese_PRC_CI_AS collation so
                    // that comparisons with ItemCode use it. ItemType depends on the first two
                    // characters: '00' is finished, '01' is semi-manufactured, and anything else
                    // is raw, e.g. "01A23" is semi-manufactured. Mtime is the current time, not a
                    // source timestamp.
                    string sql = @"  select a.ItemNumber  collate Chinese_PRC_CI_AS ItemNumber,
					 	 a.ItemDescription  collate Chinese_PRC_CI_AS ItemDescription,a.ItemUM,a.DecimalPrecision  ,a.LastPlannedDate  
,case when SUBSTRING(a.ItemNumber, 1, 2) = '00' then 'itemtype_finishedproduct' 
when SUBSTRING(a.ItemNumber, 1, 2) = '01' then 'itemtype_semimanufacture' else 'itemtype_rawmaterial' end ItemType
,'1' as ItemAttribute,getdate() as Mtime,'item_control_lot' as ItemControlType
INTO #TempINV
from " + ERPSql + @".dbo.MES_ItemInventory a With(NoLock)
where  LastPlannedDate >= @LastTime

                                     IF  (SELECT COUNT(1) FROM #TempINV)>1
                                          BEGIN      ";
                    // ERPSql is already concatenated in, so any {0} inside it is filled with ErpId
                    // here.
                    sql = string.Format(sql, ErpId);
                    sql = LANTAVIAHelper.Time(ProName, wpid, TenantId, sql, "#TempINV");
                    // END closes the block opened above. With zero or one row in #TempINV the
                    // block is skipped, yet the delete, update and insert that follow still run
                    // and can read an empty #TempINV.
                    sql = sql + @" END 
--删除数据
                                SELECT a.ItemCode INTO #tableICSINVENTORY
                                FROM ICSINVENTORY a With(NoLock)
                                LEFT JOIN " + string.Format(ERPSql, ErpId) + @".dbo.MES_ItemInventory b With(NoLock) 
                                   ON a.ItemCode=b.ItemNumber collate Chinese_PRC_CI_AS
	                            WHERE b.ItemNumber is null 
						        and  a.TenantId='{0}'

                                DELETE ICSINVENTORY 
                                WHERE TenantId='{0}' and  ItemCode IN ( SELECT ItemCode from #tableICSINVENTORY) ";

                    // ItemStd receives the item number as well as ItemCode.
                    Dictionary<string, string> ColumnUpdate = new Dictionary<string, string>();
                    ColumnUpdate.Add("ItemCode", "a.ItemNumber");
                    ColumnUpdate.Add("ItemName", "a.ItemDescription");
                    ColumnUpdate.Add("ItemStd", "a.ItemNumber");
                    ColumnUpdate.Add("ItemAttribute", "a.ItemAttribute");
                    ColumnUpdate.Add("ItemUnit", "a.ItemUM");
                    ColumnUpdate.Add("InvVersion", "''");
                    ColumnUpdate.Add("InvBrand", "''");
                    ColumnUpdate.Add("InvIQC", "''");
                    ColumnUpdate.Add("InvFQC", "''");
                    ColumnUpdate.Add("LastModificationTime", "a.Mtime");
                    ColumnUpdate.Add("ItemType", "a.ItemType");
                    ColumnUpdate.Add("ItemDrawingNo", "''");
                    sql += LANTAVIAHelper.UpdateSQL("b", ColumnUpdate) + @" #TempINV a
                            INNER JOIN ICSINVENTORY b  ON a.ItemNumber collate Chinese_PRC_CI_AS=b.ItemCode  
	                 left join LantaviaMainCategoryCode d  With(NoLock)  on b.ItemMainCategoryCode=d.ItemMainCategoryCode 
                    and b.TenantId=d.TenantId
                            WHERE b.TenantId='" + TenantId + "'";
                    // Added after the update, so only newly inserted rows get lot control and main
                    // category 'QC'; existing rows keep their values.
                    ColumnUpdate.Add("ItemControlType", "a.ItemControlType");
                    ColumnUpdate.Add("CreationTime", "a.MTime");
                    ColumnUpdate.Add("CreatorUserId", "'job'");
                    ColumnUpdate.Add("CreatorUserName", "'job'");
                    ColumnUpdate.Add("TenantId", "'" + TenantId + "'");
                    ColumnUpdate.Add("ItemMainCategoryCode", "'QC'");
                    // Inserts only item numbers this tenant doesn't already have in ICSINVENTORY.
                    sql += LANTAVIAHelper.InsertSQL("ICSINVENTORY", ColumnUpdate) + @"  #TempINV a
                            LEFT JOIN ICSINVENTORY b ON a.ItemNumber collate Chinese_PRC_CI_AS=b.ItemCode and b.TenantId='{0}'
                            left join LantaviaMainCategoryCode d  With(NoLock)  on b.ItemMainCategoryCode=d.ItemMainCategoryCode 
                            WHERE 1=1	and b.ItemCode is null 
	";
                    sql += @" DROP TABLE #TempINV  DROP TABLE #tableICSINVENTORY ";

                    // Only {0} remains in the text, and it becomes the tenant id.
                    sql = string.Format(sql, TenantId);
                    LANTAVIAHelper.ExecuteDate(ConnectionString, sql);
                    }
                    catch (Exception ex)
                    {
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
