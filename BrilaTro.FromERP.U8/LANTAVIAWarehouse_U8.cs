/*
 * Copies warehouse records from each tenant's U8 ERP database into the LANTAVIAWarehouse table, as
 * a Quartz job. For every tenant row from GetERPDB it builds one SQL batch. Open warehouses
 * changed since @LastTime go into #TempWarehouse. The tenant's rows whose code is gone from the
 * ERP Warehouse table are deleted, rows already present get their name updated, and new codes are
 * inserted. Extra columns come from per-tenant config rows that map ERP columns to WMS columns,
 * and a single string.Format fills the placeholders before ExecuteDate runs the batch.
 */
using log4net;
using Quartz;
using System;
using System.Collections.Generic;
using System.Data;
using System.Reflection;

namespace BrilaTro.FromERP.U8
{
    /// <summary>
    /// ICS来源 U8 仓库档案
    /// </summary>
    public class LANTAVIAWarehouse_U8 : IJob
    {
        /// <summary>
        /// Static, so all instances of this job in one process share the lock and their runs never
        /// overlap.
        /// </summary>
        static object key = new object();
        static ILog log = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);
        public void Execute(IJobExecutionContext context)
        {
            try
            {
                // A second trigger arriving while a run is active waits here instead of running
                // the same sync at the same time.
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
                // 数据库连接字符串
                var sqlConnString = LANTAVIAHelper.GetConnectString();
                // 作业名称
                var nameSpace = this.GetType().Namespace;

                // 获取ERPDB
                var erpDbTable = LANTAVIAHelper.GetERPDB(sqlConnString);
                // Each tenant gets its own batch. Because the try wraps the whole loop, an
                // exception for one tenant skips every tenant after it in that run.
                foreach (DataRow row in erpDbTable.Rows)
                {
                    // Each entry starts with a comma so it can follow the fixed select list at
                    // {2}. For example, config rows (ERPColumn "x", WMSColumn "Y") and (ERPColumn
                    // "", WMSColumn "Z") give ",x AS Y,'' AS Z".
                    string colspan = "";//动态列
                    var configColumns = LANTAVIAHelper.GetConfigStr(sqlConnString, "LANTAVIAWarehouse", row["TenantId"].ToString());
                    foreach (DataRow item2 in configColumns.Rows)
                    {
                        if (item2["ERPColumn"].ToString() == "")
                        {
                            colspan += ",''" + " AS " + item2["WMSColumn"].ToString();
                        }
                        else
                        {
                            colspan += "," + item2["ERPColumn"].ToString() + " AS " + item2["WMSColumn"].ToString();
                        }
                    }
                    // 注意：根据实际情况调整源表数据库名
                    var sourceDB = LANTAVIAHelper.GetConfigString()["ERPDB"];
                    var tenantId = row["TenantId"].ToString();
                    var tenantCode = row["TenantCode"].ToString();
                    var Erpid = row["ErpID"].ToString();
                    var Logname = this.GetType().Name + tenantCode;
                    // A {0} in the configured ERP database name becomes the tenant id, and the
                    // result fills {1} in the SQL.
                    var erpDb = string.Format(sourceDB, tenantId);

                    // ERP调整项
                    // 仓库编码cWhCode 
                    // 仓库名称cWhName 
                    // 是否虚仓bWhAsset 
                    // 是否代管仓bProxyWh 
                    // 是否计入成本仓bInCost 0否 1 是 
                    // 更新时间dModifyDate 
                    // 1启用0停用dWhEndDate 
                    var sql = @"select 
                                        cWhCode AS StorageCode ,
                                        cWhName AS StorageName ,
                                        bWhAsset As Asset,
										bProxyWh AS Proxy,
										bInCost AS InCost,
                                        dModifyDate AS MTIME,
                                        0 AS BatchEnable,
                                        '{0}' as TenantId
                                        {2}
                                        INTO #TempWarehouse
                                        FROM {1}.dbo.Warehouse
                                        WHERE dWhEndDate IS NULL AND  dModifyDate>=@LastTime
                                        ORDER BY cWhCode

                                        IF NOT EXISTS(SELECT * FROM #TempWarehouse)
                                        RETURN";

                    sql = LANTAVIAHelper.Time(nameSpace, Logname, tenantId, sql, "#TempWarehouse");

                    // The RETURN above ends the batch when no warehouse qualifies, so this
                    // deletion and the later steps run only when #TempWarehouse has rows. The
                    // deletion itself ignores @LastTime.
                    sql += @"--删除数据
                               -- DELETE LANTAVIAWarehouse WHERE WarehouseCode NOT IN (SELECT cWhCode FROM {1}.dbo.CBO_Wh)

                                SELECT  a.WarehouseCode INTO #tableLANTAVIAWarehouse
                                FROM LANTAVIAWarehouse a With(NoLock)
                                LEFT JOIN {1}.dbo.Warehouse b With(NoLock) ON a.WarehouseCode=b.cWhCode
	                                WHERE a.TenantId='{0}' and b.cWhCode IS NULL 

                                DELETE LANTAVIAWarehouse 
                                WHERE TenantId='{0}' and  WarehouseCode IN ( SELECT WarehouseCode from #tableLANTAVIAWarehouse)

";
                    #region  更新

                    // The same dictionary serves both steps: the update sets only WarehouseName,
                    // and the insert adds the remaining columns to it, so WarehouseName is
                    // inserted too.
                    var dic = new Dictionary<string, string>();
                    dic.Add("WarehouseName", "a.StorageName");
                    sql += LANTAVIAHelper.UpdateSQL("b", dic) +
                            @" #TempWarehouse a
                            INNER JOIN LANTAVIAWarehouse b ON a.StorageCode=b.WarehouseCode  and a.TenantId=b.TenantId
                            WHERE a.TenantId='" + tenantId + "'";
                    #endregion

                    #region 新增数据
                    dic.Add("WarehouseCode", "a.StorageCode");
                    dic.Add("Enable", "1");
                    dic.Add("BatchEnable", "a.BatchEnable");
                    dic.Add("Asset", "a.Asset");
                    dic.Add("Proxy", "a.Proxy");
                    dic.Add("InCost", "a.InCost");
                    dic.Add("CreationTime", "GetDate()");
                    dic.Add("CreatorUserId", "'job'");
                    dic.Add("CreatorUserName", "'job'");
                    dic.Add("TenantId", "'" + tenantId + "'");

                    // Dictionary.Add throws on an existing key. A WMSColumn equal to a fixed key,
                    // or listed twice, therefore aborts this tenant and all later ones. The values
                    // are read from #TempWarehouse, where colspan placed them.
                    foreach (DataRow item in configColumns.Rows)
                    {
                        dic.Add(item["WMSColumn"].ToString(), "a." + item["WMSColumn"].ToString());
                    }

                    // Inserts only codes not yet stored for this tenant, with Enable 1 and 'job'
                    // as creator.
                    sql += LANTAVIAHelper.InsertSQL("LANTAVIAWarehouse", dic) +
                    @"  #TempWarehouse a
                            LEFT JOIN LANTAVIAWarehouse b ON a.StorageCode=b.WarehouseCode  and a.TenantId=b.TenantId
                            WHERE b.WarehouseCode IS NULL and a.TenantId='" + tenantId + @"' 
                            ";


                    #endregion


                    sql += $" DROP TABLE #TempWarehouse  DROP TABLE #tableLANTAVIAWarehouse";
                    // Fills {0} with the tenant id, {1} with the ERP database and {2} with the
                    // dynamic columns across the whole batch, including the commented deletion
                    // line. A literal brace that is not a placeholder makes Format throw
                    // FormatException.
                    sql = string.Format(sql, tenantId, erpDb, colspan, Erpid);

                    // 执行同步
                    LANTAVIAHelper.ExecuteDate(sqlConnString, sql);
                }
            }
            catch (Exception ex)
            {
                // Logs and swallows the error, so Quartz sees the run as finished.
                log.Error(ex.ToString());
            }
        }
    }
}
