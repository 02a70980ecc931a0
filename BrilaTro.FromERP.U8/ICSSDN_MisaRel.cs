/*
 * Copies verified, unclosed ERP dispatch-list lines into the ICSSDN table, once for each work
 * point returned by LANTAVIAHelper.GetERPDB. For each work point one T-SQL batch is assembled. It
 * stages the changed lines in #TempSO, deletes ICSSDN rows whose Term2 no longer matches a
 * DispatchLists AutoID, updates matching rows, inserts new ones and then drops the temp tables.
 * The Quartz entry point wraps the work in a class-wide lock and logs errors instead of rethrowing
 * them, so a failed run only leaves an error in the log.
 */
using Quartz;
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Reflection;
using log4net;
namespace BrilaTro.FromERP.U8
{
    public class ICSSDN_MisaRel : IJob
    {
        /// <summary>
        /// Static, so every instance of this job class shares one lock and runs of it in this
        /// process never overlap.
        /// </summary>
        private static object key = new object();
        static ILog log = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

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
                string conn = LANTAVIAHelper.GetConnectString();
                string namesapce = this.GetType().Namespace;
                DataTable erpDB_TABLE = LANTAVIAHelper.GetERPDB(conn);
                // The try/catch sits outside this loop, so a failure for one work point jumps to
                // the catch and the work points after it are skipped for this run.
                foreach (DataRow drv in erpDB_TABLE.Rows)
                {
                    string ERPDB = LANTAVIAHelper.GetConfigString()["ERPDB"];
                    string workPoint = drv["WorkPointCode"].ToString();
                    string jobName = this.GetType().Name + workPoint;

                    // Any {0} in the configured ERPDB value is replaced by the work point. The
                    // result later fills {1} in the batch and prefixes each ERP table name.
                    ERPDB = string.Format(ERPDB, workPoint);
                    // Type is '1' for a non-negative quantity and '2' for a negative one, and
                    // Quantity is made positive: iQuantity -5 gives Type '2' and Quantity 5. The
                    // WHERE clause keeps only headers that have a verifier, so Status is always
                    // '2' here. MTIME and ArriveDate take the verify time, else the modify time,
                    // else the create time, and that same value is compared with @LastTime. If
                    // nothing qualifies, RETURN ends the batch, so none of the statements appended
                    // below run.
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
                    // Called before the delete, update and insert text is appended, so
                    // LANTAVIAHelper.Time only receives the staging part of the batch.
                    sql = LANTAVIAHelper.Time(namesapce, jobName, workPoint, sql, "#TempSO");
                    // Removes ICSSDN rows of this work point whose non-empty Term2 has no matching
                    // AutoID left in DispatchLists, so lines deleted in the ERP disappear here
                    // too. The ids are first collected in #tableICSSDN.
                    sql += @"--删除数据
                                --DELETE ICSSDN WHERE Term2 NOT IN  (SELECT AutoID FROM {1}.dbo.DispatchLists)  AND LEN(Term2)>0 

SELECT  a.Term2 INTO #tableICSSDN
FROM ICSSDN a With(NoLock)
LEFT JOIN {1}.dbo.[DispatchLists] b With(NoLock) ON a.Term2=b.AutoID
		WHERE a.WorkPoint='{0}' and b.AutoID IS NULL    AND LEN(a.Term2)>0 

	DELETE ICSSDN 
	WHERE WorkPoint='{0}' and  Term2 IN ( SELECT Term2 from #tableICSSDN)
";
                    // Maps ICSSDN columns to expressions over #TempSO. At this point it holds only
                    // the columns that are refreshed on existing rows.
                    Dictionary<string, string> dic = new Dictionary<string, string>();
                    dic.Add("SDNCode", "a.DispatchCode"); //送货单号
                    dic.Add("Sequence", "a.DispatchRow");//行号
                    dic.Add("SOCode", "a.SOCode");//来源单号
                    dic.Add("SORow", "a.SORow"); //来源行号
                    dic.Add("CusCode", "a.CusCode"); //客户编码
                    dic.Add("CusName", "a.CusName");//客户名称
                    dic.Add("Type", "a.Type");//类型
                    dic.Add("InvCode", "a.InvCode");//物料编码
                    dic.Add("WHCode", "a.WHCode");//保存仓库编码
                    dic.Add("Quantity", "a.Quantity");//数量
                    dic.Add("ComUnitCode", "a.ComUnitCode");//单位编码
                    dic.Add("VoucherDate", "a.VoucherDate");//单据日期
                    dic.Add("Status", "a.Status");//状态
                    dic.Add("MTIME", "a.MTIME");//制单时间
                    dic.Add("ArriveDate", "a.ArriveDate");//到货时间
                    dic.Add("cBatch", "a.cBatch");//生产批号
                    dic.Add("ORDERNO", "a.ORDERNO");//批发单号
                    //更新
                    sql = sql + LANTAVIAHelper.UpdateSQL("b", dic) + @" #TempSO a
                            INNER JOIN ICSSDN b ON a.Term2=b.Term2 and a.WorkPoint=b.WorkPoint
                            WHERE a.WorkPoint='" + workPoint + "' ";
                    // These identity and audit columns are added only after the update text is
                    // built, so they are written when a row is inserted and are not changed by
                    // later updates from this job.
                    dic.Add("Term1", "a.Term1");
                    dic.Add("Term2", "a.Term2");
                    dic.Add("LotNo", "''");
                    dic.Add("Sign", "''");
                    dic.Add("MUSER", "'job'");
                    dic.Add("MUSERNAME", "'job'");
                    dic.Add("WorkPoint", "'" + workPoint + "'");

                    //插入
                    sql = sql + LANTAVIAHelper.InsertSQL("ICSSDN", dic) + @"  #TempSO a
                            LEFT JOIN ICSSDN b ON a.Term2=b.Term2 and a.WorkPoint=b.WorkPoint
                            WHERE b.Term2 IS NULL and a.WorkPoint='" + workPoint + @"' 
                            ";
                    sql += " DROP TABLE #TempSO  DROP TABLE #tableICSSDN";
                    // Runs last because the appended delete, update and insert text also uses {0}
                    // and {1}. {0} becomes the work point and {1} the ERP database prefix.
                    sql = string.Format(sql, workPoint, ERPDB);
                    LANTAVIAHelper.ExecuteDate(conn, sql);

                }


            }
            catch (Exception ex)
            {
                log.Error(ex.ToString());
            }
        }

    }
}
