/*
 * Copies ERP warehouses that have no end date into LANTAVIAWarehouse for each plant. The Quartz
 * entry point locks and calls the parameterless Execute, which builds one SQL batch per plant:
 * warehouses modified since @LastTime go into #TempWarehouse, then vanished warehouses are
 * deleted, known ones updated and new ones inserted. The batch ends early when no warehouse
 * changed.
 */
using Quartz;
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;

using log4net;
using System.Reflection;

//仓库
namespace BrilaTro.FromERP
{
    /// <summary>
    /// Quartz job that copies active ERP warehouses (no end date) into LANTAVIAWarehouse for each plant,
    /// keyed by warehouse code and plant.
    /// </summary>
    public class LANTAVIAWarehouse : IJob
    {
        /// <summary>
        /// Static lock object shared by all instances of this job class.
        /// </summary>
        static object key = new object();
        private static readonly ILog log = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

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
            // The try surrounds the plant loop, so an error for one plant skips the remaining
            // plants in this run.
            try
            {
                string ConnectionString = LANTAVIAHelper.GetConnectString();
                string nameSpace = this.GetType().Namespace;
                DataTable dt = LANTAVIAHelper.GetERPDB(ConnectionString);
                foreach (DataRow row in dt.Rows)
                {
                    string sourceDB = LANTAVIAHelper.GetConfigString()["ERPDB"];
                    string WorkPointCode = row["WorkPointCode"].ToString();

                    string jobName = this.GetType().Name + WorkPointCode;

                    sourceDB = string.Format(sourceDB, WorkPointCode);
                    // Each candidate row gets a fresh NEWID() as Serial, used as the ID only if
                    // the row ends up inserted.
                    string sql = @"select  NEWID() AS Serial ,
                                        cWhCode AS StorageCode ,
                                        cWhName AS StorageName ,
                                        bWhAsset As Asset,
										bProxyWh AS Proxy,
										bInCost AS InCost,
                                        dModifyDate AS MTIME,
                                        '{0}' as WorkPoint
                                        INTO #TempWarehouse
                                        FROM {1}.dbo.Warehouse
                                        WHERE dWhEndDate IS NULL AND  dModifyDate>=@LastTime
                                        ORDER BY cWhCode

                                        IF NOT EXISTS(SELECT * FROM #TempWarehouse)
                                        RETURN";



                    // Passed the temp table name and the plant-specific job key, and its result
                    // starts the batch built below.
                    string batchSql = LANTAVIAHelper.Time(nameSpace, jobName, WorkPointCode, sql, "#TempWarehouse");



                    // Deletes only warehouses missing from the ERP table. Warehouses that were
                    // given an end date stay in LANTAVIAWarehouse.
                    batchSql += @"--删除数据
                               -- DELETE LANTAVIAWarehouse WHERE WarehouseCode NOT IN (SELECT cWhCode FROM {1}.dbo.Warehouse)

SELECT  a.WarehouseCode INTO #tableLANTAVIAWarehouse
FROM LANTAVIAWarehouse a With(NoLock)
LEFT JOIN {1}.dbo.[Warehouse] b With(NoLock) ON a.WarehouseCode=b.cWhCode
		WHERE a.WorkPoint='{0}' and b.cWhCode IS NULL 

	DELETE LANTAVIAWarehouse 
	WHERE WorkPoint='{0}' and  WarehouseCode IN ( SELECT WarehouseCode from #tableLANTAVIAWarehouse)
                                ";


                    #region 修改库存数据


                    Dictionary<string, string> param = new Dictionary<string, string>();
                    param.Add("WarehouseName", "a.StorageName");

                    param.Add("MTIME", "a.MTIME");
                    // Existing rows get only their name and MTIME refreshed; Asset, Proxy and
                    // InCost are set on insert alone.
                    batchSql += LANTAVIAHelper.UpdateSQL("b", param) + @" #TempWarehouse a
                            INNER JOIN LANTAVIAWarehouse b ON a.StorageCode=b.WarehouseCode  and a.WorkPoint=b.WorkPoint
                            WHERE a.WorkPoint='" + WorkPointCode + "'";
                    #endregion

                    #region 新增库存

                    // Reuses the update dictionary, so inserts also carry WarehouseName and MTIME;
                    // new warehouses start enabled with batch control off.
                    param.Add("WarehouseCode", "a.StorageCode");
                    param.Add("Enable", "1");
                    param.Add("BatchEnable", "0");
                    // The ID comes from the Serial generated in the select, not from a new NEWID()
                    // call.
                    param.Add("ID", "a.Serial");
                    param.Add("Asset", "a.Asset");
					param.Add("Proxy", "a.Proxy");
					param.Add("InCost", "a.InCost");
					param.Add("MUSER", "'job'");
                    param.Add("MUSERName", "'job'");
                    param.Add("WorkPoint", "'" + WorkPointCode + "'");
                    batchSql += LANTAVIAHelper.InsertSQL("LANTAVIAWarehouse", param) + @"  #TempWarehouse a
                            LEFT JOIN LANTAVIAWarehouse b ON a.StorageCode=b.WarehouseCode  and a.WorkPoint=b.WorkPoint
                            WHERE b.WarehouseCode IS NULL and a.WorkPoint='" + WorkPointCode + @"' 
                            ";
                    #endregion
                    // Reached only when the early RETURN did not fire, which is also when
                    // #tableLANTAVIAWarehouse was created.
                    batchSql += " DROP TABLE #TempWarehouse  DROP TABLE #tableLANTAVIAWarehouse";
                    // {0} becomes the plant code and {1} the ERP database name; a literal brace
                    // anywhere else in the batch would make string.Format throw.
                    batchSql = string.Format(batchSql, WorkPointCode, sourceDB);
                    LANTAVIAHelper.ExecuteDate(ConnectionString, batchSql);
                }
            }
            catch (Exception ex)
            {
                log.Error(ex.ToString());
            }
        }
    }
}
