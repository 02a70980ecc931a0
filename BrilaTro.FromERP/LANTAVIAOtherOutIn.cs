/*
 * Copies both inbound (RdRecord08) and outbound (RdRecord09) voucher lines from each work point's
 * ERP database into one middle table, LANTAVIAOtherOutIn. Rows are told apart by TransType, '入' or
 * '出'. Quartz calls Execute(context), which takes this class's lock and runs Execute(). For each
 * work point, Execute() builds one batch that stages changed lines, deletes stored lines whose ERP
 * detail is gone, updates matched lines and inserts new ones. The batch then runs through
 * ExecuteDate. This job uses no extension table.
 */
using BrilaTro.FromERP;
using log4net;
using log4net.Config;
using Quartz;
using System;
using System.Collections.Generic;
using System.Data;
using System.Reflection;
using log4net;

namespace BrilaTro.FromERP
{
    /// <summary>
    /// Keeps a single middle table, LANTAVIAOtherOutIn, with lines from both inbound (RdRecord08, '入')
    /// and outbound (RdRecord09, '出') vouchers.
    /// </summary>
    public class LANTAVIAOtherOutIn : IJob
    {
        /// <summary>
        /// Shared by every instance of this job, so two runs of LANTAVIAOtherOutIn in one process never
        /// overlap.
        /// </summary>
        private static object key = new object();
        /// <summary>
        /// The logger is named after LANTAVIAOtherOutIn, the declaring type of the static
        /// initializer.
        /// </summary>
        private static ILog log = LogManager.GetLogger(System.Reflection.MethodBase.GetCurrentMethod().DeclaringType);
        /// <summary>
        /// This is the Quartz entry point. Only here is the run serialised by the static lock.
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
        /// The try wraps the loop, so one failing work point stops the rest of the run.
        /// </summary>
        public void Execute()
        {
            try
            {
                string connect = LANTAVIAHelper.GetConnectString();//中间库
                string Name =this.GetType().Namespace;
                DataTable dt = LANTAVIAHelper.GetERPDB(connect);
                foreach (DataRow row in dt.Rows)
                {
                    // This is read fresh each pass because it is overwritten by the Format call
                    // below.
                    string ERPDB = LANTAVIAHelper.GetConfigString()["ERPDB"];
                    string WorkPoint = row["WorkPointCode"].ToString();
                    // Quotes are doubled for SQL literals, e.g. A'1 becomes A''1. The raw value
                    // still feeds kz and ERPDB.
                    string WorkPointSql = WorkPoint.Replace("'", "''");
                    // The Time key is the class name plus the raw work point, e.g.
                    // "LANTAVIAOtherOutIn001".
                    string kz = this.GetType().Name + WorkPoint;
                    ERPDB = String.Format(ERPDB, WorkPoint);
                    // The INTO on the first SELECT creates #TempPick from the whole UNION ALL, so
                    // inbound and outbound lines land in one table. Every staged row gets an empty
                    // Status.
                    string	sql = @"SELECT  
                                        CAST(b.AutoID AS NVARCHAR(50)) AS ErpAutoID,
                                        CAST(a.ID AS NVARCHAR(50)) AS ErpID,
                                        a.cCode AS cCode,
                                        a.dDate AS VoucherDate,
                                        a.cWhCode AS cWhCode,
                                        b.cInvCode AS cInvCode,
                                        b.iQuantity AS iQuantity,
                                        ISNULL(b.iFQuantity,0) AS iFQuantity,
                                        ISNULL(b.cBatch,'')  AS cBatch,
                                        '入' AS TransType,
                                        CAST(b.irowno AS NVARCHAR(50)) AS irowno,
                                        '' AS Status,
                                        ISNULL(a.dnverifytime, a.dnmaketime) AS MTIME
                                        ,'{0}' as WorkPoint
                                        INTO #TempPick
                                        FROM {1}.dbo.RdRecord08 a 
                                        LEFT JOIN {1}.dbo.rdrecords08 b ON a.ID=b.ID
                                        WHERE ISNULL(a.cHandler, '')='' AND ISNULL(a.dnverifytime, a.dnmaketime)>=@LastTime
                                        UNION ALL
                                        SELECT
                                        CAST(b.AutoID AS NVARCHAR(50)) AS ErpAutoID,
                                        CAST(a.ID AS NVARCHAR(50)) AS ErpID,
                                        a.cCode AS cCode,
                                        a.dDate AS VoucherDate,
                                        a.cWhCode AS cWhCode,
                                        b.cInvCode AS cInvCode,
                                        b.iQuantity AS iQuantity,
                                        ISNULL(b.iFQuantity,0) AS iFQuantity,
                                        ISNULL(b.cBatch,'')  AS cBatch,
                                        '出' AS TransType,
                                        CAST(b.irowno AS NVARCHAR(50)) AS irowno,
                                        '' AS Status,
                                        ISNULL(a.dnverifytime, a.dnmaketime) AS MTIME
                                        ,'{0}' as WorkPoint
                                        FROM {1}.dbo.RdRecord09 a 
                                        LEFT JOIN {1}.dbo.rdrecords09 b ON b.ID=a.ID
                                        WHERE ISNULL(a.cHandler, '')='' AND ISNULL(a.dnverifytime, a.dnmaketime)>=@LastTime

                                        IF NOT EXISTS(SELECT * FROM #TempPick)
                                        RETURN";
                    // The batch's staging text is replaced by what Time returns for this class,
                    // work point and #TempPick.
                    sql = LANTAVIAHelper.Time(Name, kz, WorkPoint, sql, "#TempPick");

                    // Stored rows are keyed by ErpAutoID plus TransType, e.g. detail 123 inbound
                    // gives '123入'. A row is deleted when no AutoID in the matching ERP table
                    // gives that key. This runs only when the staging found changes.
                    sql = sql + @"--删除数据
                                --DELETE LANTAVIAOtherOutIn WHERE ErpAutoID+TransType NOT IN (SELECT CAST(AutoID AS VARCHAR)+'入' FROM {1}.dbo.rdrecords08
                                --UNION ALL
                                --SELECT CAST(AutoID AS VARCHAR)+'出' FROM {1}.dbo.rdrecords09)

SELECT  a.ErpAutoID+a.TransType ID INTO #tableLANTAVIAOtherOutIn
FROM LANTAVIAOtherOutIn a With(NoLock)
LEFT JOIN (SELECT CAST(AutoID AS VARCHAR)+'入' str1
						FROM {1}.dbo.[rdrecords08] With(NoLock)
						UNION ALL 
						SELECT CAST(AutoID AS VARCHAR)+'出' str1
						FROM {1}.dbo.[rdrecords09] With(NoLock)
					) b ON a.ErpAutoID+a.TransType=b.str1
		WHERE  a.WorkPoint='{0}' and b.str1 IS NULL 

	DELETE LANTAVIAOtherOutIn 
	WHERE  WorkPoint='{0}' and ErpAutoID+TransType IN ( SELECT ID from #tableLANTAVIAOtherOutIn)

                                ";

                    // These values are expressions over #TempPick aliased as a. The same ten
                    // columns are refreshed on update and written on insert.
                    Dictionary<string, string> data = new Dictionary<string, string>();
                    data.Add("cCode", "a.cCode");
                    data.Add("VoucherDate", "a.VoucherDate");
                    data.Add("cWhCode", "a.cWhCode");
                    data.Add("cInvCode", "a.cInvCode");
                    data.Add("iQuantity", "a.iQuantity");
                    data.Add("cBatch", "a.cBatch");
                    data.Add("TransType", "a.TransType");
                    data.Add("irowno", "a.irowno");
                    data.Add("Status", "a.Status");
                    data.Add("MTIME", "a.MTIME");
                    // Stored rows are matched on ErpAutoID plus TransType and work point, so
                    // inbound and outbound lines with the same AutoID stay separate.
                    sql += LANTAVIAHelper.UpdateSQL("b",data) + @" #TempPick a
                            INNER JOIN LANTAVIAOtherOutIn b ON a.ErpAutoID+a.TransType=b.ErpAutoID+b.TransType and a.WorkPoint=b.WorkPoint
                            WHERE a.WorkPoint='" + WorkPointSql + "' ";

                    // Columns added after the update are written only when a row is inserted. In
                    // particular, iFQuantity is never refreshed for existing rows.
                    data.Add("ID", "NEWID()");
                    data.Add("ErpAutoID", "a.ErpAutoID");
                    data.Add("ErpID", "a.ErpID");
                    data.Add("iFQuantity", "a.iFQuantity");
                    data.Add("MUSER", "'job'");
                    data.Add("MUSERName", "'job'");
                    data.Add("WorkPoint", "'" + WorkPointSql + "'");
                    // Only staged lines with no stored row for the same key and work point are
                    // inserted.
                    sql += LANTAVIAHelper.InsertSQL("LANTAVIAOtherOutIn", data) + @"  #TempPick a
                            LEFT JOIN LANTAVIAOtherOutIn b ON a.ErpAutoID+a.TransType=b.ErpAutoID+b.TransType and a.WorkPoint=b.WorkPoint
                            WHERE b.ID IS NULL and a.WorkPoint='" + WorkPointSql + @"' 
                            ";
                    // There is no #TempExtension in this job, so only the two temp tables it
                    // creates are dropped.
                    sql = sql + @"DROP TABLE #TempPick";
                    sql = sql + "  DROP TABLE #tableLANTAVIAOtherOutIn";
                    // Every {0} becomes the escaped work point and every {1} the ERP database
                    // name. A { or } in a work point code would make this call throw.
                    sql = String.Format(sql,WorkPointSql,ERPDB);

                    //执行SQL
                    LANTAVIAHelper.ExecuteDate(connect, sql);
                }

            }
            catch (Exception ex)
            {
                // The failure is logged, and the remaining work points are retried on the next
                // scheduled run.
                log.Error(ex.ToString());
            }
        }
    }
}
