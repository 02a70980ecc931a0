/*
 * Synchronises warehouses from the ERP CBO_Wh tables into LANTAVIAWarehouse, one SQL batch for
 * each row of LANTAVIAHelper.GetERPDB, keyed by work point code. Each batch loads warehouses of
 * that organisation changed since @LastTime, applies LANTAVIAHelper.Time, removes local rows whose
 * ID has vanished from the source, updates names and inserts new warehouses. The Quartz entry
 * point serialises runs with a static lock and logs any failure.
 */
using log4net;
using Quartz;
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.OleDb;
using System.Data.SqlClient;
using System.Linq;
using System.Reflection;
using System.Web;

namespace BrilaTro.FromERP.U8
{
    public class LANTAVIAWarehouse_MisaRel : IJob
    {
        /// <summary>
        /// Static lock object: every instance of this job class waits on the same monitor.
        /// </summary>
        private static Object key = new Object();
        private static ILog log = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);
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
        /// One try block wraps the whole loop, so an exception in one work point's batch stops the
        /// remaining work points for this run.
        /// </summary>
        public void Execute()
        {
            try
            {
                string connectstring = LANTAVIAHelper.GetConnectString();

                string NameSpace = this.GetType().Namespace;
                DataTable dtdb = LANTAVIAHelper.GetERPDB(connectstring);
                foreach (DataRow dr in dtdb.Rows)
                {
                    string ERPDB = LANTAVIAHelper.GetConfigString()["ERPDB"];

                    string WorkPointCode = dr["WorkPointCode"].ToString();
                    string JobName = this.GetType().Name + WorkPointCode;
                    // The configured ERPDB text may hold a {0} slot for the work point; for
                    // example, a setting of DB_{0} with work point 100 yields DB_100.
                    ERPDB = string.Format(ERPDB, WorkPointCode);

                    // Reads from the database named by {1} and keeps only warehouses of the
                    // organisation whose Code equals {0}. ModifiedOn falls back to CreatedOn for
                    // rows never modified. StorageName comes from the zh-CN translation row, so a
                    // warehouse without that row is loaded with a null name. The batch returns
                    // early when nothing qualifies.
                    string sql = @"select  A.ID AS Serial ,
                                        A.Code AS StorageCode ,
                                        B.Name AS StorageName ,
                                        CAST(A.IsLot AS VARCHAR) AS BatchEnable,
                                        0 As Asset,
										0 AS Proxy,
										0 AS InCost,
                                        ISNULL(A.ModifiedOn,A.CreatedOn) AS MTIME,
										C.Code AS WorkPoint
                                        INTO #TempWarehouse
                                        FROM {1}.dbo.[CBO_Wh] A
                                        LEFT JOIN {1}.dbo.[CBO_Wh_Trl] AS B ON B.ID = A.ID AND B.SysMLFlag = 'zh-CN'
                                        LEFT JOIN {1}.dbo.Base_Organization C ON A.Org=C.ID
                                        WHERE C.Code='{0}' AND ISNULL(A.ModifiedOn,A.CreatedOn)>=@LastTime
                                        ORDER BY A.Code

                                        IF NOT EXISTS(SELECT * FROM #TempWarehouse)
                                        RETURN";

                    // Receives the work point code where the user and vendor jobs pass a tenant
                    // id.
                    sql = LANTAVIAHelper.Time(NameSpace, JobName, WorkPointCode, sql, "#TempWarehouse");
                    // Stale rows are found by ID rather than by code and only within this work
                    // point. This step runs only when at least one warehouse changed, because of
                    // the RETURN above.
                    sql += @"--删除数据
                               -- DELETE LANTAVIAWarehouse WHERE WarehouseCode NOT IN (SELECT cWhCode FROM {1}.dbo.CBO_Wh)

                                SELECT  a.WarehouseCode INTO #tableLANTAVIAWarehouse
                                FROM LANTAVIAWarehouse a With(NoLock)
                                LEFT JOIN {1}.dbo.[CBO_Wh] b With(NoLock) ON a.ID=b.ID
	                                WHERE a.WorkPoint='{0}' and b.ID IS NULL 

                                DELETE LANTAVIAWarehouse 
                                WHERE WorkPoint='{0}' and  WarehouseCode IN ( SELECT WarehouseCode from #tableLANTAVIAWarehouse)";

                    // Starts with the two update columns; the same dictionary grows into the
                    // twelve-column insert map below.
                    Dictionary<string, string> dic = new Dictionary<string, string>();
                    dic.Add("WarehouseName", "a.StorageName");
                    dic.Add("MTIME", "a.MTIME");
                    // Matches on code and work point, not on ID, and rewrites only the name and
                    // MTIME.
                    sql += LANTAVIAHelper.UpdateSQL("b", dic) + @" #TempWarehouse a
                            INNER JOIN LANTAVIAWarehouse b ON a.StorageCode=b.WarehouseCode  and a.WorkPoint=b.WorkPoint
                            WHERE a.WorkPoint='" + WorkPointCode + "'";

                    // The added keys must not repeat the update keys, since Dictionary.Add throws
                    // on duplicates.
                    dic.Add("WarehouseCode", "a.StorageCode");
                    dic.Add("Enable", "1");
                    dic.Add("BatchEnable", "a.BatchEnable");
                    dic.Add("ID", "a.Serial");
                    dic.Add("Asset", "a.Asset");
                    dic.Add("Proxy", "a.Proxy");
                    dic.Add("InCost", "a.InCost");
                    dic.Add("MUSER", "'job'");
                    dic.Add("MUSERName", "'job'");

                    // Enable is set to 1 for every inserted row, and the work point is written as
                    // a quoted literal instead of a placeholder.
                    dic.Add("WorkPoint", "'" + WorkPointCode + "'");

                    // Anti-join on code and work point, so warehouses already present are not
                    // inserted again.
                    sql += LANTAVIAHelper.InsertSQL("LANTAVIAWarehouse", dic) + @"  #TempWarehouse a
                            LEFT JOIN LANTAVIAWarehouse b ON a.StorageCode=b.WarehouseCode  and a.WorkPoint=b.WorkPoint
                            WHERE b.WarehouseCode IS NULL and a.WorkPoint='" + WorkPointCode + @"' 
                            ";

                    sql += @" DROP TABLE #TempWarehouse  DROP TABLE #tableLANTAVIAWarehouse";

                    // {0} becomes the work point code and {1} the resolved database name
                    // throughout the batch.
                    sql = string.Format(sql, WorkPointCode, ERPDB);

                    LANTAVIAHelper.ExecuteDate(connectstring, sql);
                }




            }
            catch (Exception ex)
            {
                log.Error(ex.ToString());
            }
        }
    }
}
