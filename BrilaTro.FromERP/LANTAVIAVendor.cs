 /*
  * Copies ERP suppliers changed since the last run into LANTAVIAVendor, one SQL batch per plant.
  * Execute(context) calls Execute() under a class-wide lock and logs the start and end. Execute()
  * stages the changed suppliers in #TempVendor and deletes this plant's suppliers that are missing
  * from the ERP Vendor table. It then updates the rows matched by supplier code and plant and
  * inserts the rest. The update is built before ID, VenCode and WorkPoint join the column map, so
  * those columns are written only for new suppliers.
  */
 using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
using System.Linq;
using System.Web.Services;
using Quartz;
using RestSharp;
using Newtonsoft.Json;
using Microsoft.SqlServer.Server;
using System.Web.Services.Description;
using System.Data.Odbc;
using Microsoft.Exchange.WebServices.Data;
using log4net;
using Quartz.Impl.AdoJobStore.Common;
using NPOI.HSSF.Record;

namespace BrilaTro.FromERP
{
    /// <summary>
    /// Quartz job that copies suppliers changed in the ERP into LANTAVIAVendor, one plant at a time, and
    /// removes suppliers the ERP no longer has.
    /// </summary>
    public class LANTAVIAVendor : IJob
    {

        /// <summary>
        /// Shared by all instances of this class, so a second trigger waits for the running sync to
        /// finish.
        /// </summary>
        private static object key = new object();
        private static ILog log = LogManager.GetLogger(System.Reflection.MethodBase.GetCurrentMethod().DeclaringType);
        /// <summary>
        /// The scheduler entry point; the context is not read.
        /// </summary>
        public void Execute(IJobExecutionContext context)
        {
            try
            {
                lock (key)
                {

                    log.Info(@"开始……………………………………………………………………");
                    Execute();

                    log.Info(@"结束……………………………………………………………………");
                }

            }
            catch (Exception ex)
            {
                log.Error(ex.ToString());
            }

        }

        /// <summary>
        /// One try covers the whole plant loop, so an exception in one plant's batch skips the
        /// plants after it until the next run.
        /// </summary>
        public void Execute()
        {
            try
            {
                string connectString = LANTAVIAHelper.GetConnectString();
                string nameSpace = this.GetType().Namespace;

                #region 获取工厂
                // One row per plant; only WorkPointCode is used.
                DataTable workpoint = LANTAVIAHelper.GetERPDB(connectString);
                #endregion
                foreach (DataRow dr in workpoint.Rows)
                {
                    // Read again for each plant because the value is formatted in place with that
                    // plant's code.
                    string erpDb = LANTAVIAHelper.GetConfigString()["ERPDB"];
                    string workpointcode = dr["WorkPointCode"].ToString();
                    // Per-plant key passed to LANTAVIAHelper.Time, so each plant keeps its own
                    // last-sync position.
                    string jobName = this.GetType().Name + workpointcode;
                    erpDb = string.Format(erpDb, workpointcode);
                    #region 获取需要传递的数据
                    // Takes the suppliers whose dModifyDate is at or after @LastTime, and MTIME
                    // carries that date. Class and payment-term names come from left joins, so a
                    // supplier without a matching class or term is still copied, with a null name.
                    // NEWID() gives each staged row an ID that is used only when the supplier is
                    // inserted.
                    string strSql = @"select 
                                        a.cVenCode AS cVenCode ,
                                        NEWID() AS ID,
                                        a.cVenName AS cVenName ,
                                        a.cVenAbbName AS cVenAbbName ,
                                        a.cVCCode AS cVCCode ,
                                        b.cVCName AS cVCName ,
                                        a.cVenAddress AS cVenAddress ,
                                        a.cVenRegCode AS cVenRegCode ,
                                        a.cVenBank AS cVenBank  ,
                                        a.cVenAccount AS cVenAccount ,
                                        a.dVenDevDate AS dVenDevDate ,
                                        a.cVenLPerson AS cVenLPerson ,
                                        a.cVenPhone AS cVenPhone ,
                                        a.cVenEmail AS cVenEmail ,
                                        a.cVenPerson AS cVenPerson ,
                                        a.cVenHand AS cVenHand ,
                                        a.iVenDisRate AS iVenDisRate ,
                                        a.iVenCreLine AS iVenCreLine ,
                                        a.iVenCreDate AS iVenCreDate ,
                                        a.cVenPayCond AS cVenPayCond ,
                                        c.cPayName AS cPayName ,
                                        a.cVenExch_name AS cVenExch_name ,
                                        CONVERT(NVARCHAR(50),a.dModifyDate,21) AS Free1 ,
                                        a.dModifyDate AS MTIME
                                        ,'{0}' as WorkPoint
                                        INTO #TempVendor
                                        from {1}.dbo.Vendor a 
                                        LEFT JOIN {1}.dbo.VendorClass b ON a.cVCCode = b.cVCCode
                                        LEFT JOIN {1}.dbo.PayCondition c ON a.cVenPayCond = c.cPayCode  
                                        where a.dModifyDate>=@LastTime
                                        ORDER BY a.cVenCode

                                        IF NOT EXISTS(SELECT * FROM #TempVendor)
                                        RETURN";
                    // LANTAVIAHelper.Time rewrites the batch around the @LastTime filter using
                    // #TempVendor. The early RETURN when nothing changed also skips the delete
                    // step, so removals in the ERP are only applied on a run with at least one
                    // change.
                    strSql = LANTAVIAHelper.Time(nameSpace, jobName, workpointcode, strSql, "#TempVendor");
                    // Collects this plant's supplier codes that are absent from the ERP Vendor
                    // table, then deletes them in a second statement.
                    strSql += @"--删除数据
                               -- DELETE LANTAVIAVendor WHERE VenCode NOT IN (SELECT cVenCode FROM {1}.dbo.Vendor)

SELECT  a.VenCode INTO #tableLANTAVIAVendor
FROM LANTAVIAVendor a With(NoLock)
LEFT JOIN {1}.dbo.[Vendor] b With(NoLock) ON a.VenCode=b.cVenCode
		WHERE a.WorkPoint='{0}' and b.cVenCode IS NULL  

	DELETE LANTAVIAVendor 
	WHERE WorkPoint='{0}' and  VenCode IN ( SELECT VenCode from #tableLANTAVIAVendor)

                                ";

                    #region 赋值语句
                    // 赋值语句
                    Dictionary<string, string> map = new Dictionary<string, string>();
                    // Stored columns drop the c/i/d prefixes of the ERP columns; each value is
                    // read from #TempVendor through alias a.
                    map.Add("VenName", "a.cVenName");
                    map.Add("VenAbbName", "a.cVenAbbName");
                    map.Add("VCCode", "a.cVCCode");
                    map.Add("VCName", "a.cVCName");
                    map.Add("VenAddress", "a.cVenAddress");
                    map.Add("VenRegCode", "a.cVenRegCode");
                    map.Add("VenBank", "a.cVenBank");
                    map.Add("VenAccount", "a.cVenAccount");
                    map.Add("VenDevDate", "a.dVenDevDate");
                    map.Add("VenLPerson", "a.cVenLPerson");
                    map.Add("VenPhone", "a.cVenPhone");
                    map.Add("VenEmail", "a.cVenEmail");
                    map.Add("VenPerson", "a.cVenPerson");
                    map.Add("VenHand", "a.cVenHand");
                    map.Add("VenDisRate", "a.iVenDisRate");
                    map.Add("VenCreLine", "a.iVenCreLine");
                    map.Add("VenCreDate", "a.iVenCreDate");
                    map.Add("VenPayCond", "a.cVenPayCond");
                    map.Add("PayName", "a.cPayName");
                    map.Add("VenExch_name", "a.cVenExch_name");
                    // 'job' is written as the modifier on both the update and the insert.
                    map.Add("MUSER", "'job'");
                    map.Add("MUSERName", "'job'");
                    map.Add("MTIME", "a.MTIME");
                    #endregion
                    // 更新数据
                    strSql += LANTAVIAHelper.UpdateSQL("b", map) + @" #TempVendor a
                            INNER JOIN LANTAVIAVendor b ON a.cVenCode=b.VenCode and a.WorkPoint=b.WorkPoint
                            WHERE a.WorkPoint='" + workpointcode + "' ";
                    // 写入数据
                    map.Add("ID", "a.ID");
                    // The supplier code is the match key. The update finds rows by it, so it is
                    // set only on insert.
                    map.Add("VenCode", "a.cVenCode");
                    map.Add("WorkPoint", "'" + workpointcode + "'");
                    // A supplier is inserted only when no row with the same code exists for this
                    // plant.
                    strSql += LANTAVIAHelper.InsertSQL("LANTAVIAVendor", map) + @"  #TempVendor a
                            LEFT JOIN LANTAVIAVendor b ON a.cVenCode=b.VenCode and a.WorkPoint=b.WorkPoint
                            WHERE b.VenCode IS NULL and a.WorkPoint='" + workpointcode + @"' 
                            ";

                    // The drops come after the delete, update and insert, because all of them read
                    // these temp tables.
                    strSql += @" DROP TABLE #TempVendor DROP TABLE #tableLANTAVIAVendor";

                    // Format is applied once to the whole batch, including the SQL from LANTAVIAHelper,
                    // so that SQL must also avoid single braces.
                    strSql = String.Format(strSql, workpointcode, erpDb);

                    // Runs the plant's batch on the sync connection. The ERP tables are reached by
                    // the database name put in place of {1}.
                    LANTAVIAHelper.ExecuteDate(connectString, strSql);
                    #endregion
                }
            }
            catch (Exception ex)
            {
                log.Error(ex.ToString());
            }

        }
    }
}
