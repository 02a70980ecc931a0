/*
 * Copies audited, unclosed ERP dispatch detail rows into the ICSSDN table, one plant at a time, as
 * a Quartz job. The scheduler entry point takes a class-wide lock and calls the parameterless
 * Execute, which reads the plant list and builds one SQL batch per plant. Each batch selects
 * changed dispatch rows into #TempSO, deletes ICSSDN rows whose ERP detail is gone, updates
 * matched rows, inserts unmatched ones, then drops its temp tables. Rows are matched on Term2,
 * which holds the ERP detail AutoID, together with WorkPoint.
 */
using Quartz;
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;

using log4net;
using System.Reflection;

//发货单
namespace BrilaTro.FromERP
{
    public class ICSSDN : IJob
    {
        /// <summary>
        /// Static, so all instances of this job class in the process share one lock; other job
        /// classes have their own.
        /// </summary>
        static object key = new object();
        private static readonly ILog log = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);
        public void Execute(IJobExecutionContext context)
        {
            try
            {
                // Serializes runs of this job, so a trigger that fires while a run is still in
                // progress waits instead of overlapping it.
                lock (key)
                {
                    log.Info("开始……………………………………………………………………");
                    Execute();
                    log.Info("结束……………………………………………………………………");
                }
            }
            catch (Exception ex)
            {
                // Errors are only logged, so Quartz sees the run as finished normally.
                log.Error(ex.ToString());
            }
        }

        public void Execute()
        {
            // The try wraps the whole plant loop, so an exception for one plant skips every plant
            // after it in this run.
            try
            {
                string ConnectionString = LANTAVIAHelper.GetConnectString();
                string nameSpace = this.GetType().Namespace;
                DataTable dt = LANTAVIAHelper.GetERPDB(ConnectionString);
                foreach (DataRow row in dt.Rows)
                {
                    // Read fresh for every plant because the value is formatted below and the
                    // result is overwritten.
                    string sourceDB = LANTAVIAHelper.GetConfigString()["ERPDB"];
                    string WorkPointCode = row["WorkPointCode"].ToString();

                    // Job key is class name plus plant code, so each plant keeps its own entry
                    // with LANTAVIAHelper.Time.
                    string jobName = this.GetType().Name + WorkPointCode;

                    sourceDB = string.Format(sourceDB, WorkPointCode);
                    // Quantity is made positive and the sign moves into Type: an iQuantity of -5
                    // gives Type '2' and Quantity 5, while 5 gives Type '1'. Because the WHERE
                    // demands a non-empty cVerifier, Status always comes out '2' here. MTIME
                    // prefers verify time, then modify time, then create time. The RETURN ends the
                    // whole batch when nothing changed, so the delete, update and insert appended
                    // later run only when #TempSO has rows.
                    string sql = @"SELECT b.cDLCode AS DispatchCode,
                                        CAST(a.irowno AS NVARCHAR(50)) AS DispatchRow,
                                        ISNULL(d.cSOCode,'') AS SOCode,
                                        ISNULL(CAST(d.iRowNo AS NVARCHAR(50)),'') AS SORow,
                                        b.cCusCode AS CusCode,
                                        b.cCusName AS CusName,
                                        CASE WHEN a.iQuantity>=0 THEN '1' ELSE '2' END AS Type,
                                        a.cInvCode AS InvCode,
                                        a.cWhCode AS WHCode,
                                        CASE WHEN a.iQuantity>=0 THEN a.iQuantity ELSE -a.iQuantity END  AS Quantity,
                                        c.cComUnitCode AS ComUnitCode,
                                        b.dDate AS VoucherDate,
                                        CASE WHEN ISNULL(b.cVerifier, '')='' THEN '1' ELSE '2' END AS Status,
                                        CAST(b.DLID AS NVARCHAR(50)) AS Term1,
                                        CAST(a.AutoID AS NVARCHAR(50)) AS Term2,
                                        b.cMaker AS MUSER,
                                        'job' AS MUSERNAME,
                                        ISNULL(b.dverifysystime,ISNULL(b.dmodifysystime, b.dcreatesystime)) AS MTIME,
                                        ISNULL(b.dverifysystime,ISNULL(b.dmodifysystime, b.dcreatesystime)) AS ArriveDate,
                                        ISNULL(a.cBatch,'') AS cBatch,
                                        '' AS ORDERNO
                                        ,'{0}' as WorkPoint
                                        INTO  #TempSO
                                        FROM {1}.dbo.DispatchLists a 
                                        INNER JOIN {1}.dbo.DispatchList b ON a.DLID = b.DLID
                                        LEFT JOIN {1}.dbo.Inventory c ON a.cInvCode = c.cInvCode
                                        LEFT JOIN {1}.dbo.SO_SODetails d ON a.iSOsID = d.iSOsID
                                        LEFT JOIN {1}.dbo.ComputationUnit e ON c.cComUnitCode = e.cComunitCode
                                        WHERE  ISNULL(b.cVerifier, '')!='' AND ISNULL(b.cCloser, '')='' AND  ISNULL(b.dverifysystime,ISNULL(b.dmodifysystime, b.dcreatesystime))>=@LastTime


                                        IF NOT EXISTS(SELECT * FROM #TempSO)
                                        RETURN";


                    // Handed the temp table name and the job key, and its result is the start of
                    // the batch that everything below appends to.
                    string batchSql = LANTAVIAHelper.Time(nameSpace, jobName, WorkPointCode, sql, "#TempSO");



                    // Checks every ICSSDN row of this plant against the full ERP DispatchLists
                    // table, not just the changed rows. Rows with a blank Term2 are never deleted.
                    batchSql += @"--删除数据
                                --DELETE ICSSDN WHERE Term2 NOT IN  (SELECT AutoID FROM {1}.dbo.DispatchLists)  AND LEN(Term2)>0 

SELECT  a.Term2 INTO #tableICSSDN
FROM ICSSDN a With(NoLock)
LEFT JOIN {1}.dbo.[DispatchLists] b With(NoLock) ON a.Term2=b.AutoID
		WHERE a.WorkPoint='{0}' and b.AutoID IS NULL    AND LEN(a.Term2)>0 

	DELETE ICSSDN 
	WHERE WorkPoint='{0}' and  Term2 IN ( SELECT Term2 from #tableICSSDN)
";


                    #region 修改出库单数据


                    // Keys are ICSSDN columns and values are SQL expressions over #TempSO aliased
                    // a. The same dictionary is reused for the insert, so Dictionary.Add would
                    // throw if a later key repeated one already present.
                    Dictionary<string, string> param = new Dictionary<string, string>();

                    param.Add("SDNCode", "a.DispatchCode");
                    param.Add("Sequence", "a.DispatchRow");
                    param.Add("SOCode", "a.SOCode");
                    param.Add("SORow", "a.SORow");
                    param.Add("CusCode", "a.CusCode");
                    param.Add("CusName", "a.CusName");
                    param.Add("Type", "a.Type");
                    param.Add("InvCode", "a.InvCode");
                    param.Add("WHCode", "a.WHCode");
                    param.Add("Quantity", "a.Quantity");
                    param.Add("ComUnitCode", "a.ComUnitCode");
                    param.Add("VoucherDate", "a.VoucherDate");
                    param.Add("Status", "a.Status");
                    param.Add("MTIME", "a.MTIME");
                    param.Add("ArriveDate", "a.ArriveDate");
                    param.Add("cBatch", "a.cBatch");
                    param.Add("ORDERNO", "a.ORDERNO");
                    // The text appended after UpdateSQL supplies the source table and the join, so
                    // only rows already present for this plant and Term2 are changed.
                    batchSql += LANTAVIAHelper.UpdateSQL("b", param) + @" #TempSO a
                            INNER JOIN ICSSDN b ON a.Term2=b.Term2 and a.WorkPoint=b.WorkPoint
                            WHERE a.WorkPoint='" + WorkPointCode + "' ";
                    #endregion

                    #region 新增出库单

                    // The insert writes every update column plus these, so a new row also gets
                    // Term1, Term2, blank LotNo and Sign, and 'job' as user.
                    param.Add("Term1", "a.Term1");
                    param.Add("Term2", "a.Term2");
                    param.Add("LotNo", "''");
                    param.Add("Sign", "''");
                    param.Add("MUSER", "'job'");
                    param.Add("MUSERNAME", "'job'");
                    param.Add("WorkPoint", "'" + WorkPointCode + "'");
                    batchSql += LANTAVIAHelper.InsertSQL("ICSSDN", param) + @"  #TempSO a
                            LEFT JOIN ICSSDN b ON a.Term2=b.Term2 and a.WorkPoint=b.WorkPoint
                            WHERE b.Term2 IS NULL and a.WorkPoint='" + WorkPointCode + @"' 
                            ";
                    #endregion
                    // Runs only when the early RETURN did not fire, which is also the only case in
                    // which #tableICSSDN exists.
                    batchSql += " DROP TABLE #TempSO  DROP TABLE #tableICSSDN";
                    // {0} becomes the plant code and {1} the ERP database name throughout the
                    // batch; any other brace in the text would make string.Format throw.
                    batchSql = string.Format(batchSql, WorkPointCode, sourceDB);
                    // The whole batch goes to the database as a single call.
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
