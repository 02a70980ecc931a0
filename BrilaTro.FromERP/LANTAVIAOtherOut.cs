/*
 * Mirrors the inbound job for "other outbound" vouchers, copying RdRecord09 headers and
 * rdrecords09 lines from each work point's ERP database into LANTAVIAOtherOut. Quartz calls
 * Execute(context), which takes this class's own lock and runs Execute(). For each work point from
 * the middle database, Execute() builds one SQL batch and runs it with one ExecuteDate call. The
 * batch stages changed lines in #TempPick, adds missing LANTAVIAExtension keys, removes lines
 * whose ERP detail is gone, updates matched lines and inserts new ones.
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
    /// 其他出库单
    /// </summary>
    public class LANTAVIAOtherOut : IJob
    {
        /// <summary>
        /// Shared by every instance of this job, so two runs of LANTAVIAOtherOut in one process never
        /// overlap.
        /// </summary>
        private static object key = new object();
        /// <summary>
        /// The static initializer's declaring type is LANTAVIAOtherOut, so log entries carry this
        /// class name.
        /// </summary>
        private static ILog log = LogManager.GetLogger(System.Reflection.MethodBase.GetCurrentMethod().DeclaringType);

        /// <summary>
        /// This is the Quartz entry point and the only path that takes the lock around a run.
        /// </summary>
        public void Execute(IJobExecutionContext context)
        {
            try
            {
                // The inbound and combined jobs use their own locks, so they can run alongside
                // this one.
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
        /// The try encloses the whole loop, so an exception on one work point ends the run for all
        /// later work points.
        /// </summary>
        public void Execute()
        {
            try
            {
                // The batch runs on this connection, and the ERP tables are reached through the
                // {1} database prefix.
                string connect = LANTAVIAHelper.GetConnectString();//中间库
                string Name =this.GetType().Namespace;
                // Each returned row supplies one WorkPointCode. With no rows, nothing runs.
                DataTable dt = LANTAVIAHelper.GetERPDB(connect);
                foreach (DataRow row in dt.Rows)
                {
                    // The template is re-read each pass because ERPDB is overwritten by the Format
                    // call below.
                    string ERPDB = LANTAVIAHelper.GetConfigString()["ERPDB"];
                    string WorkPoint = row["WorkPointCode"].ToString();
                    // Quotes are doubled for use inside SQL literals, e.g. A'1 becomes A''1.
                    string WorkPointSql = WorkPoint.Replace("'", "''");
                    // The Time key is the class name plus the raw work point, e.g.
                    // "LANTAVIAOtherOut001".
                    string kz = this.GetType().Name + WorkPoint;
                    // Any {0} in the configured value becomes the raw work point, and the result
                    // later fills {1}.
                    ERPDB = String.Format(ERPDB, WorkPoint);
                    // Here Quantity holds iFQuantity and iQuantity holds the ERP quantity. The
                    // line mapping below writes iQuantity into the table's Quantity column. Only
                    // headers with an empty cHandler changed since @LastTime are loaded, so Status
                    // is always '1'.
                    string	sql = @"        SELECT
                                        CAST(b.AutoID AS NVARCHAR(50)) AS OutDetailID,
                                        CAST(a.ID AS NVARCHAR(50)) AS OutID,
                                        c.ID as TransferID,
                                        c.autoID as TransferDetailID,
                                        a.cCode AS OutCode,
                                        a.dDate AS VoucherDate,
                                        a.cWhCode AS cWhCode,
                                        CAST(b.irowno AS NVARCHAR(50)) AS Sequence,
                                        b.cInvCode AS InvCode,
                                        b.iQuantity AS iQuantity,
                                        ISNULL(b.iFQuantity,0) AS Quantity,
                                        ISNULL(b.iNum ,0) as Amount,
                                        CASE WHEN ISNULL(a.cHandler , '')='' THEN '1' ELSE '2' END AS Status,
                                        a.cMaker as CreatePerson,
                                        a.dnmaketime as CreateDateTime,
                                        ISNULL(b.cBatch,'')  AS cBatch,
                                        '出' AS TransType,
                                        ISNULL(a.dnverifytime, a.dnmaketime) AS MTIME,
 isnull(b.cItemCode,'') ProjectCode, '' version ,'' brand,
                                (case WHEN inv.bFree1=1 THEN isnull(b.cFree1,'') ELSE '' END) as cFree1,
(case WHEN inv.bFree2=1 THEN isnull(b.cFree2,'') ELSE '' END) as cFree2,
(case WHEN inv.bFree3=1 THEN isnull(b.cFree3,'') ELSE '' END) as cFree3,
(case WHEN inv.bFree4=1 THEN isnull(b.cFree4,'') ELSE '' END) as cFree4,
(case WHEN inv.bFree5=1 THEN isnull(b.cFree5,'') ELSE '' END) as cFree5,
(case WHEN inv.bFree6=1 THEN isnull(b.cFree6,'') ELSE '' END) as cFree6,
(case WHEN inv.bFree7=1 THEN isnull(b.cFree7,'') ELSE '' END) as cFree7,
(case WHEN inv.bFree8=1 THEN isnull(b.cFree8,'') ELSE '' END) as cFree8,
(case WHEN inv.bFree9=1 THEN isnull(b.cFree9,'') ELSE '' END) as cFree9,
(case WHEN inv.bFree10=1 THEN isnull(b.cFree10,'') ELSE '' END) as cFree10,CAST('' AS NVARCHAR(500)) as Colspan
                                      ,  '{0}' as WorkPoint       
                                        INTO #TempPick
                                        FROM {1}.dbo.RdRecord09 a 
                                        LEFT JOIN {1}.dbo.rdrecords09 b ON b.ID=a.ID
                                        LEFT JOIN {1}.dbo.TransVouchs c on b.iTrIds =c.autoID 
                                        LEFT JOIN {1}.dbo.Inventory inv ON b.cInvCode = inv.cInvCode
                                        WHERE ISNULL(a.cHandler, '')='' AND ISNULL(a.dnverifytime, a.dnmaketime)>=@LastTime
                                     update #TempPick set Colspan=isNULL(ProjectCode,'')+'~'+isNULL(cBatch,'')+'~'+isNULL(Version,'')+'~'+isNULL(Brand,'')+'~'+isNULL(cFree1,'')+'~'+isnull(cFree2,'')+'~'+isnull(cFree3,'')+'~'+isnull(cFree4,'')+'~'+isnull(cFree5,'')+'~'+isnull(cFree6,'')+'~'+isnull(cFree7,'')+'~'+isnull(cFree8,'')+'~'+isnull(cFree9,'')+'~'+isnull(cFree10,'')
                                select distinct
                                Colspan,ProjectCode,cFree1,cFree2,cFree3,cFree4,cFree5,cFree6,cFree7,cFree8,cFree9,cFree10,WorkPoint,cBatch,version ,brand
                                INTO #TempExtension
                                from  #TempPick
                                        IF NOT EXISTS(SELECT * FROM #TempPick)
                                        RETURN";
                    // The result of LANTAVIAHelper.Time replaces sql, keyed by class name plus work
                    // point.
                    sql = LANTAVIAHelper.Time(Name, kz, WorkPoint, sql, "#TempPick");

                    // The values are SQL expressions over #TempExtension aliased as a, plus quoted
                    // literals.
                    Dictionary<string, string> data = new Dictionary<string, string>();
                    data.Add("ID", "NEWID()");
                    data.Add("BatchCode", "a.cBatch");
                    data.Add("version", "a.version");
                    data.Add("brand", "a.brand");
                    data.Add("ProjectCode", "a.ProjectCode");
                    data.Add("cFree1", "a.cFree1");
                    data.Add("cFree2", "a.cFree2");
                    data.Add("cFree3", "a.cFree3");
                    data.Add("cFree4", "a.cFree4");
                    data.Add("cFree5", "a.cFree5");
                    data.Add("cFree6", "a.cFree6");
                    data.Add("cFree7", "a.cFree7");
                    data.Add("cFree8", "a.cFree8");
                    data.Add("cFree9", "a.cFree9");
                    data.Add("cFree10", "a.cFree10");
                    data.Add("Colspan", "a.Colspan");
                    data.Add("MTIME", "GETDATE()");
                    data.Add("MUSER", "'job'");
                    data.Add("MUSERName", "'job'");
                    // The quoted work point is placed directly into text that still goes through
                    // String.Format, so a { or } in a work point code would make Format throw.
                    data.Add("WorkPoint", "'" +WorkPointSql+ "'");
                    // Extensions must exist before the line update and insert, which inner-join
                    // LANTAVIAExtension by Colspan and work point.
                    sql += LANTAVIAHelper.InsertSQL("LANTAVIAExtension", data) + @"#TempExtension a
                        LEFT JOIN LANTAVIAExtension b ON a.ProjectCode+'~'+a.cBatch+'~'+a.Version+'~'+a.Brand+'~'+a.cFree1+'~'+a.cFree2+'~'+a.cFree3+'~'+a.cFree4+'~'+a.cFree5+'~'+a.cFree6+'~'+a.cFree7+'~'+a.cFree8+'~'+a.cFree9+'~'+a.cFree10=b.Colspan and a.WorkPoint=b.WorkPoint
                        WHERE b.Colspan IS NULL";
                    // The delete sits after the RETURN, so stale lines are only purged on runs
                    // that found changes. It compares against all of rdrecords09, not just the
                    // staged lines.
                    sql = sql + @"--删除数据
                               -- DELETE LANTAVIAOtherOut WHERE OutDetailID NOT IN ( SELECT AutoID  FROM {1}.dbo.rdrecords09)

SELECT  a.OutDetailID INTO #tableLANTAVIAOtherOut
FROM LANTAVIAOtherOut a With(NoLock)
LEFT JOIN {1}.dbo.[rdrecords09] b With(NoLock) ON a.OutDetailID= b.AutoID
		WHERE a.WorkPoint='{0}' and b.AutoID IS NULL   

	DELETE LANTAVIAOtherOut 
	WHERE WorkPoint='{0}' and  OutDetailID IN ( SELECT OutDetailID from #tableLANTAVIAOtherOut)

                                ";
                    // The dictionary is reused for voucher line columns over #TempPick a and
                    // LANTAVIAExtension c.
                    data.Clear();
                    data.Add("OutCode", "a.OutCode");
                    data.Add("WHCode", "a.cWhCode");
                    data.Add("Sequence", "a.Sequence");
                    data.Add("InvCode", "a.InvCode");
                    // The middle table's Quantity takes the ERP iQuantity column, not the staged
                    // Quantity, which holds iFQuantity.
                    data.Add("Quantity", "a.iQuantity");
                    data.Add("Amount", "a.Amount");
                    data.Add("Status", "a.Status");
                    data.Add("CreatePerson", "a.CreatePerson ");
                    data.Add("CreateDateTime", "a.CreateDateTime");
                    data.Add("OutID", "a.OutID");
                    data.Add("OutDetailID", "a.OutDetailID");
                    data.Add("TransferID", "a.TransferID");
                    data.Add("TransferDetailID", "a.TransferDetailID");
                    data.Add("ExtensionID", "c.ID");
                    data.Add("MUSER", "'job'");
                    data.Add("MUSERName", "'job'");
                    data.Add("WorkPoint", "'" + WorkPointSql + "'");
                    data.Add("MTIME", "a.MTIME");
                    // Stored lines are matched on OutDetailID and work point, and ExtensionID is
                    // refreshed from the extension whose Colspan matches.
                    sql += LANTAVIAHelper.UpdateSQL("LANTAVIAOtherOut", data) + @" #TempPick a
                            INNER JOIN LANTAVIAOtherOut b ON a.OutDetailID=b.OutDetailID and a.WorkPoint=b.WorkPoint
                             inner join LANTAVIAExtension c on a.Colspan=c.Colspan  and a.WorkPoint=c.WorkPoint
                            WHERE a.WorkPoint='" + WorkPointSql + "' ";
                    // New lines get every update column plus a fresh GUID and OutQuantity 0.
                    data.Add("ID", "NEWID()");
                    data.Add("OutQuantity", "0");
                            // Only staged lines with no stored row for the same OutDetailID and
                            // work point are inserted. A line with no extension match is skipped
                            // by the inner join.
                            sql += LANTAVIAHelper.InsertSQL("LANTAVIAOtherOut", data) + @"  #TempPick a
                            LEFT JOIN LANTAVIAOtherOut b ON a.OutDetailID=b.OutDetailID and a.WorkPoint=b.WorkPoint
                            inner join LANTAVIAExtension c on a.Colspan=c.Colspan  and a.WorkPoint=c.WorkPoint
                            WHERE b.OutID IS NULL and a.WorkPoint='" + WorkPointSql + @"' 
                            ";
                    // The drops run only when the batch got past the early RETURN.
                    sql = sql + @"DROP TABLE #TempPick";
                    sql = sql + "  DROP TABLE #TempExtension   DROP TABLE #tableLANTAVIAOtherOut";
                    // One Format fills every {0} with the escaped work point and every {1} with
                    // the ERP database name across the whole batch.
                    sql = String.Format(sql,WorkPointSql,ERPDB);

                    //执行SQL
                    LANTAVIAHelper.ExecuteDate(connect, sql);
                }

            }
            catch (Exception ex)
            {
                // The error is logged, and the unprocessed work points wait for the next run.
                log.Error(ex.ToString());
            }
        }
    }
}
