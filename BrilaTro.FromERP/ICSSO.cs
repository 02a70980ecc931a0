/*
 * Copies sales order lines from each plant's ERP database into the local LANTAVIA_SO table. For every
 * plant row returned by LANTAVIAHelper.GetERPDB, it builds one SQL batch and runs it with a single
 * call. The batch first copies the ERP lines changed since @LastTime into #Temp_SO. It then
 * deletes local lines that no longer exist in the ERP, updates lines that match, inserts new ones
 * and drops both temporary tables. The placeholders {0} (plant code) and {1} (ERP database name)
 * are filled in only at the end.
 */
using BrilaTro.Base.Config.AppConfig;
using log4net;
using NPOI.HSSF.UserModel;
using NPOI.SS.UserModel;
using Quartz;
using RestSharp;
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Reflection;

namespace BrilaTro.FromERP
{
    public class ICSSO : IJob
    {
        /// <summary>
        /// Static, so every instance of the job shares it, and overlapping Quartz triggers in one
        /// process run the sync one at a time.
        /// </summary>
        static object key = new object();
        static ILog log = log4net.LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

        /// <summary>
        /// Quartz entry point. Exceptions are logged and not rethrown, so the scheduler sees every
        /// run as completed.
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


            // Each plant has its own try inside the loop, so an exception for one plant is logged
            // and the plants after it in this run are still synced.
            try
            {
                var conStr = LANTAVIAHelper.GetConnectString();
                var AppName = GetType().Namespace;
                var dt = LANTAVIAHelper.GetERPDB(conStr);
                foreach (DataRow dr in dt.Rows)
                {
                    try
                    {
                    // Read again on each pass because string.Format below replaces the template;
                    // reusing the formatted value would lose its {0} placeholder for the next
                    // plant.
                    var ERPDB = LANTAVIAHelper.GetConfigString()["ERPDB"];
                    string WorkPoint = dr["WorkPointCode"].ToString();//分支工厂编码
                    // Single quotes are doubled so the code can sit inside SQL string literals;
                    // the raw code is still used for the task name and the ERP database name.
                    string WorkPointSql = WorkPoint.Replace("'", "''");
                    var TaskName = GetType().Name + WorkPoint;

                    ERPDB = string.Format(ERPDB, WorkPoint);
                    // MTime is the modify time, or the create time when there is none. It is used
                    // both as the @LastTime filter and as the stored value. Free1 stays NULL when
                    // no CusInvContrapose row matches customer, item and customer item code.
                    var sql = @"SELECT 
                                a.ID as SOID,
                                a.iSOsID as iSOsID,
                                b.cSOCode as cSOCode,
                                a.iRowNo as iRowNo,
                                b.dDate as dDate,
                                b.cCusCode as cCusCode,
                                b.cCusName as cCusName,
                                b.cDepCode as cDepCode,
                                b.cPersonCode as cPersonCode,
                                b.cCusOAddress as cCusOAddress,
                                b.cCrmPersonCode as cCrmPersonCode,
                                b.cDefine10 as contract,
                                a.cInvCode as cInvCode,
                                a.iQuantity as iQuantity,
                                ISNULL(b.dmodifysystime, b.dcreatesystime) as MTime,
                                'job' as MUserCode,
                                e.cCIGUID as Free1,
                                a.cCusInvCode as cCusInvCode, 
                                a.cCusInvName as cCusInvName
                                        ,'{0}' as WorkPoint
                                INTO  #Temp_SO
                                FROM {1}.dbo.SO_SODetails a 
                                INNER JOIN {1}.dbo.SO_SOMain b ON a.ID = b.ID
                                LEFT JOIN {1}.dbo.Inventory c ON a.cInvCode = c.cInvCode
                                LEFT JOIN {1}.dbo.ComputationUnit d ON c.cComUnitCode = d.cComunitCode
                                LEFT JOIN {1}.dbo.CusInvContrapose e ON b.cCusCode=e.cCusCode  and a.cInvCode=e.cInvCode AND a.cCusInvCode=e.cCusInvCode
                                WHERE ISNULL(b.dmodifysystime, b.dcreatesystime)>=@LastTime

                                IF NOT EXISTS(SELECT * FROM #Temp_SO)
                                RETURN";

                    // Passes the snapshot batch, the per-plant task name and the temp table name
                    // to LANTAVIAHelper.Time; the text it returns is what the following steps extend.
                    sql = LANTAVIAHelper.Time(AppName, TaskName, WorkPoint, sql, "#Temp_SO");
                    // Appended after the RETURN, so these steps run only in a batch where #Temp_SO
                    // has rows. Local lines of this plant whose iSOsID is no longer in
                    // SO_SODetails are collected and deleted; empty iSOsID values are skipped.
                    sql += @"--删除数据
                               -- DELETE LANTAVIA_SO WHERE iSOsID NOT IN  (SELECT iSOsID FROM {1}.dbo.SO_SODetails)  AND LEN(iSOsID)>0  

SELECT  a.iSOsID INTO #tableLANTAVIA_SO
FROM LANTAVIA_SO a With(NoLock)
LEFT JOIN {1}.dbo.[SO_SODetails] b With(NoLock) ON a.iSOsID=b.iSOsID
		WHERE a.WorkPoint='{0}' and b.iSOsID IS NULL   AND LEN(a.iSOsID)>0

	DELETE LANTAVIA_SO 
	WHERE WorkPoint='{0}' and  iSOsID IN ( SELECT iSOsID from #tableLANTAVIA_SO)
";
                    // Keys are LANTAVIA_SO columns and values are expressions over the #Temp_SO alias
                    // a. Dictionary.Add throws on a repeated key.
                    Dictionary<string, string> map = new Dictionary<string, string>();

                    map.Add("cSOCode", "a.cSOCode");
                    map.Add("iRowNo", "a.iRowNo");
                    map.Add("dDate", "a.dDate");
                    map.Add("cCusCode", "a.cCusCode");
                    map.Add("cCusName", "a.cCusName");
                    map.Add("cDepCode", "a.cDepCode");
                    map.Add("cPersonCode", "a.cPersonCode");
                    map.Add("cCusOAddress", "a.cCusOAddress");
                    map.Add("cCrmPersonCode", "a.cCrmPersonCode");
                    map.Add("contract", "a.contract");
                    map.Add("cInvCode", "a.cInvCode");
                    map.Add("iQuantity", "a.iQuantity");
                    map.Add("MTime", "a.MTIME");
                    map.Add("cCusInvCode", "a.cCusInvCode");
                    map.Add("cCusInvName", "a.cCusInvName");

                    // Refreshes the existing rows that match on both iSOsID and WorkPoint. Key
                    // columns are not in the map yet, so they are never overwritten.
                    sql += LANTAVIAHelper.UpdateSQL("b", map) + $@" #Temp_SO a
                            INNER JOIN LANTAVIA_SO b ON a.iSOsID=b.iSOsID and a.WorkPoint=b.WorkPoint
                            WHERE a.WorkPoint='{WorkPointSql}' ";


                    // These columns are added only after the update text is built, so they are set
                    // on insert alone; MUserName gets the same literal as MUserCode.
                    map.Add("SOID", "a.SOID");
                    map.Add("iSOsID", "a.iSOsID ");
                    map.Add("Free1", "a.Free1 ");
                    map.Add("MUserCode", "'job'");
                    map.Add("MUserName", "'job'");
                    map.Add("WorkPoint", "'" + WorkPointSql + "'");

                    // The left join with the IS NULL test keeps only the snapshot lines that have
                    // no local row for this plant yet.
                    sql += (LANTAVIAHelper.InsertSQL("LANTAVIA_SO", map) + $@"  #Temp_SO a
                            LEFT JOIN LANTAVIA_SO b ON a.iSOsID=b.iSOsID and a.WorkPoint=b.WorkPoint
                            WHERE b.iSOsID IS NULL and a.WorkPoint='{WorkPointSql}' 
                            ");




                    // Both temp tables are dropped at the end of the batch.
                    sql += " DROP TABLE #Temp_SO DROP TABLE #tableLANTAVIA_SO";


                    // Every brace in the batch is read as a format item, so a literal brace in the
                    // SQL would have to be doubled or Format throws.
                    sql = string.Format(sql, WorkPointSql, ERPDB);
                    LANTAVIAHelper.ExecuteDate(conStr, sql);
                    }
                    catch (Exception exPoint)
                    {
                        log.Error(dr["WorkPointCode"].ToString() + " " + exPoint.ToString());
                    }
                }
            }
            catch (Exception ex)
            {

                // Logged only; the caller's catch never sees it.
                log.Error(ex.ToString());
            }

        }
    }

}
