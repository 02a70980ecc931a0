/*
 * Copies customer records from each tenant's ERP database into the LantaviaCustomer table as a
 * Quartz job. Each tenant row returned by LANTAVIAHelper.GetERPDB gets one SQL batch that does
 * four things in order. It loads the changed customers of that tenant's organization into
 * #TempCustomer, deletes local rows whose ERP customer is gone, updates matching rows and inserts
 * new ones. Extra columns come from per-tenant configuration that maps ERP columns to WMS columns.
 */
using Newtonsoft.Json;
using Quartz;
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
using System.Reflection;
using System.Runtime.InteropServices.ComTypes;

namespace BrilaTro.FromERP
{
    public class LANTAVIACustomer : IJob
    {
        /// <summary>
        /// Static, so every instance locks the same object and overlapping triggers in one process
        /// run one after another.
        /// </summary>
        private static object key = new object();

        private static log4net.ILog log = log4net.LogManager.GetLogger(System.Reflection.MethodBase.GetCurrentMethod().DeclaringType);
        /// <summary>
        /// Exceptions are logged and not rethrown, so Quartz never sees the job fail.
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
        /// Each tenant runs inside its own try block, so an error for one tenant is logged and the
        /// loop moves on to the next.
        /// </summary>
        public void Execute()
        {
            try
            {
                string conStr = LANTAVIAHelper.GetConnectString();
                string namespace_ = this.GetType().Namespace;
                DataTable dt = LANTAVIAHelper.GetERPDB(conStr);
                foreach (DataRow row in dt.Rows)
                {
                try
                {
                //获取变量
                var fieldStr = "";
                // Each configuration row adds one column to the SELECT and later one column to the
                // INSERT.
                System.Data.DataTable columnSql = LANTAVIAHelper.GetConfigStr(conStr, "LantaviaCustomer", row["Tenantid"].ToString());
                foreach (DataRow drc in columnSql.Rows)
                {
                    // An empty ERPColumn selects an empty string. ERPColumn "A.Phone" with
                    // WMSColumn "Tel" appends ",A.Phone AS Tel". The leading comma lets the text
                    // follow the TenantId column at placeholder {2}.
                    if (drc["ERPColumn"].ToString() == "")
                    {
                        fieldStr = fieldStr + ",'' AS " + drc["WMSColumn"].ToString() + "";
                    }
                    else
                    {
                        fieldStr = fieldStr + "," + drc["ERPColumn"].ToString() + " AS " + drc["WMSColumn"].ToString() + "";
                    }
                }
                // The ERPDB setting is a format string filled with the tenant id, giving the
                // database name used as {1}.
                string str = LANTAVIAHelper.GetConfigString()["ERPDB"];
                string tenantId = row["TenantId"].ToString();
                string code = row["TenantCode"].ToString();
                // Class name plus tenant code, for example "LANTAVIACustomer" + "T01".
                string Name = this.GetType().Name + code;//获取功能名称
                string erpId = row["ErpID"].ToString();
                str = string.Format(str, tenantId);
                //数据库
                string sql = @"SELECT 
                                      A.ID as Id,
                                      A.Code as CusCode,
                                      B.Name as CusName,
                                      ISNULL(A.ModifiedOn,A.CreatedOn) AS MTIME,
                                      '{0}' as TenantId
			                          {2}
			                      INTO #TempCustomer
                                from {1}.dbo.[CBO_Customer]  A 
                                LEFT JOIN {1}.dbo.[CBO_Customer_trl] B ON A.ID=B.ID AND B.SysMLFlag = 'zh-CN'
			                    LEFT JOIN {1}.dbo.[Base_Organization] C ON A.Org=C.ID
                                WHERE C.id='{3}' AND ISNULL(A.ModifiedOn,A.CreatedOn)>=@LastTime
                                        ORDER BY A.Code

                                        IF NOT EXISTS(SELECT * FROM #TempCustomer)
                                        RETURN";
                // Customers qualify when ModifiedOn, or CreatedOn if it is null, is at or after
                // @LastTime. RETURN ends the whole batch when nothing qualified, so the deletes,
                // updates and inserts appended below are skipped.
                sql = LANTAVIAHelper.Time(namespace_, Name, tenantId, sql, "#TempCustomer");
                //删除数据
                sql += @"--删除数据
                               -- DELETE LantaviaCustomer WHERE WarehouseCode NOT IN (SELECT cWhCode FROM {1}.dbo.CBO_Wh)

                                SELECT  a.CusCode 
                                INTO #tableLantaviaCustomer
                                FROM LantaviaCustomer a With(NoLock)
                                LEFT JOIN {1}.dbo.[CBO_Customer] b With(NoLock) ON a.Id=b.ID
	                                WHERE a.TenantId='{0}' and b.ID IS NULL 

                                DELETE LantaviaCustomer 
                                WHERE TenantId='{0}' and  CusCode IN ( SELECT CusCode from #tableLantaviaCustomer)";
                //更新数据
                Dictionary<string, string> values = new Dictionary<string, string>();
                // The update copies name and time only for temp rows whose code and tenant already
                // exist locally.
                values.Add("CusName", "a.CusName");
                values.Add("CreationTime", "a.MTime");
                sql = sql + LANTAVIAHelper.UpdateSQL("b", values) + @" #TempCustomer a
                            INNER JOIN LantaviaCustomer b ON a.CusCode=b.CusCode  and a.TenantId=b.TenantId
                            WHERE a.TenantId='" + tenantId + @"'";
                //插入数据
                values.Add("CusCode", "a.CusCode");
                // The same dictionary is reused, so inserts also set CusName and CreationTime. A
                // configured WMSColumn equal to an existing key makes Add throw, and that tenant
                // is skipped.
                values.Add("CreatorUserId", "'job'");
                values.Add("TenantId", "'" + tenantId + "'");
                foreach (DataRow drr in columnSql.Rows)
                {
                    values.Add(drr["WMSColumn"].ToString(), "a." + drr["WMSColumn"].ToString() + "");
                }
                // Inserts only temp rows with no local row of the same code for this tenant.
                sql = sql + LANTAVIAHelper.InsertSQL("LantaviaCustomer", values) + @"  #TempCustomer a
                            LEFT JOIN LantaviaCustomer b ON a.CusCode=b.CusCode  and a.TenantId=b.TenantId
                            WHERE b.CusCode IS NULL and a.TenantId='" + tenantId + @"' 
                            ";
                sql += @" DROP TABLE #TempCustomer " +
                    " DROP TABLE #tableLantaviaCustomer";
                // Fills {0} tenant id, {1} ERP database, {2} extra columns and {3} the ErpID
                // organization id across the whole batch at once.
                sql = string.Format(sql, tenantId, str, fieldStr, erpId);
                LANTAVIAHelper.ExecuteDate(conStr, sql);
                log.Info(sql);
                }
                catch (Exception ex)
                {
                    log.Error(ex.ToString());
                }
                }
            }
            catch (Exception ex)
            {
                // Catches failures before the loop, such as reading the connection string or the
                // tenant list.
                log.Error(ex.ToString());
            }
        }
    }
}
