/*
 * Copies "other inbound" voucher lines from each work point's ERP database (RdRecord08 headers
 * with rdrecords08 lines) into the LANTAVIAOtherIn middle table, together with the
 * LANTAVIAExtension rows they point to. Quartz calls Execute(context), which takes a class-wide
 * lock and runs Execute(). Execute() reads the work points from the middle database and, for each
 * one, builds a single SQL batch. That batch stages changed lines in temp tables, adds missing
 * extension keys, removes lines whose ERP detail row is gone, then updates matched lines and
 * inserts new ones. The whole batch is sent in one ExecuteDate call.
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
    /// 其他入库单
    /// </summary>
    public class LANTAVIAOtherIn : IJob
    {
        /// <summary>
        /// Shared by every instance of this job, so two runs of LANTAVIAOtherIn in one process never
        /// overlap. LANTAVIAOtherOut and LANTAVIAOtherOutIn each have their own lock and can run at the same
        /// time as this one.
        /// </summary>
        private static object key = new object();
        /// <summary>
        /// GetCurrentMethod here is the static initializer, so DeclaringType is this class and the
        /// logger is named after LANTAVIAOtherIn.
        /// </summary>
        private static ILog log = LogManager.GetLogger(System.Reflection.MethodBase.GetCurrentMethod().DeclaringType);
        /// <summary>
        /// This is the Quartz entry point. It wraps the real work in the static lock and start/end
        /// log lines. Execute() already catches its own exceptions, so this catch mostly sees
        /// failures from logging or locking.
        /// </summary>
        public void Execute(IJobExecutionContext context)
        {
            try
            {
                // Only this method takes the lock. Calling the public parameterless Execute()
                // directly skips it.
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
        /// One pass per work point. The try sits outside the loop, so an exception for one work
        /// point logs and abandons every work point after it in the same run.
        /// </summary>
        public void Execute()
        {
            try
            {
                // This connection is used both to list work points and to run each generated
                // batch. The ERP tables are reached from the same connection through the {1}
                // database prefix.
                string connect = LANTAVIAHelper.GetConnectString();//中间库
                // This holds the namespace, "BrilaTro.FromERP", and is passed to
                // LANTAVIAHelper.Time beside the per-class key kz.
                string Name =this.GetType().Namespace;
                DataTable dt = LANTAVIAHelper.GetERPDB(connect);
                // Each row is one work point, and each gets its own batch and its own ExecuteDate
                // call. An empty table means nothing is synchronised.
                foreach (DataRow row in dt.Rows)
                {
                    // The template is read again on every pass because the String.Format below
                    // overwrites ERPDB with the work-point-specific name.
                    string ERPDB = LANTAVIAHelper.GetConfigString()["ERPDB"];
                    string WorkPoint = row["WorkPointCode"].ToString();
                    // Single quotes are doubled before the value goes inside SQL string literals,
                    // e.g. A'1 becomes A''1. The raw WorkPoint is still used for kz and for the
                    // database name.
                    string WorkPointSql = WorkPoint.Replace("'", "''");
                    // This is the per-class, per-work-point key handed to Time, e.g.
                    // "LANTAVIAOtherIn" + "001" gives "LANTAVIAOtherIn001", so each work point is
                    // tracked separately.
                    string kz = this.GetType().Name + WorkPoint;
                    // A {0} in the configured ERPDB value is replaced by the unescaped work point
                    // code, giving the database name later substituted for {1}.
                    ERPDB = String.Format(ERPDB, WorkPoint);
                    // The SQL is assembled in this order: load changed ERP lines into #TempPickIN,
                    // build their extension keys, add missing LANTAVIAExtension rows, delete vanished
                    // lines, update existing lines, insert new ones. {0} becomes the escaped work
                    // point and {1} the ERP database name; the substitution happens in one
                    // String.Format at the end.
                    string	sql = @"SELECT  
                                        CAST(b.AutoID AS NVARCHAR(50)) AS InDetailID,
                                        CAST(a.ID AS NVARCHAR(50)) AS InID,
                                        a.cCode AS InCode,
                                        a.cWhCode AS cWhCode,
                                        c.ID as TransferID,
                                        c.autoID as TransferDetailID,
                                        CAST(b.irowno AS NVARCHAR(50)) AS Sequence,
                                        b.cInvCode AS InvCode,
                                        b.iQuantity AS Quantity,
                                        ISNULL(b.iNum,0) as Amount,
                                        a.cMaker as CreatePerson,
                                        a.dnmaketime as CreateDateTime,
                                        a.dDate AS VoucherDate,
                                        CASE WHEN ISNULL(a.cHandler , '')='' THEN '1' ELSE '2' END AS Status,
                                        ISNULL(b.iFQuantity,0) AS iFQuantity,
                                        ISNULL(b.cBatch,'')  AS cBatch,
                                        '入' AS TransType,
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
                                        INTO #TempPickIN
                                        FROM {1}.dbo.RdRecord08 a 
                                        LEFT JOIN {1}.dbo.rdrecords08 b ON a.ID=b.ID
                                        LEFT JOIN {1}.dbo.TransVouchs c on b.iTrIds =c.autoID 
                                         LEFT JOIN {1}.dbo.Inventory inv ON b.cInvCode = inv.cInvCode
                                        WHERE ISNULL(a.cHandler, '')='' AND ISNULL(a.dnverifytime, a.dnmaketime)>=@LastTime
                                       -- UNION ALL
                                       -- SELECT
                                       -- CAST(b.AutoID AS NVARCHAR(50)) AS InDetailID,
                                       -- CAST(a.ID AS NVARCHAR(50)) AS InID,
                                       -- a.cCode AS InCode,
                                       --a.cWhCode AS cWhCode,
                                       -- a.dDate AS VoucherDate,
                                       
                                       -- b.cInvCode AS cInvCode,
                                       -- b.iQuantity AS iQuantity,
                                       -- ISNULL(b.iFQuantity,0) AS iFQuantity,
                                       -- ISNULL(b.cBatch,'')  AS cBatch,
                                        --'出' AS TransType,
                                       -- CAST(b.irowno AS NVARCHAR(50)) AS irowno,
                                      --  '' AS Status,
                                       -- ISNULL(a.dnverifytime, a.dnmaketime) AS MTIME
                                       -- FROM {1}.dbo.RdRecord09 a 
                                       -- LEFT JOIN {1}.dbo.rdrecords09 b ON b.ID=a.ID
                                       -- WHERE ISNULL(a.cHandler, '')='' AND ISNULL(a.dnverifytime, a.dnmaketime)>=@LastTime
 update #TempPickIN set Colspan=isNULL(ProjectCode,'')+'~'+isNULL(cBatch,'')+'~'+isNULL(Version,'')+'~'+isNULL(Brand,'')+'~'+isNULL(cFree1,'')+'~'+isnull(cFree2,'')+'~'+isnull(cFree3,'')+'~'+isnull(cFree4,'')+'~'+isnull(cFree5,'')+'~'+isnull(cFree6,'')+'~'+isnull(cFree7,'')+'~'+isnull(cFree8,'')+'~'+isnull(cFree9,'')+'~'+isnull(cFree10,'')
                                select distinct
                                Colspan,ProjectCode,cFree1,cFree2,cFree3,cFree4,cFree5,cFree6,cFree7,cFree8,cFree9,cFree10,WorkPoint,cBatch,version ,brand
                                INTO #TempExtension
                                from  #TempPickIN
                                        IF NOT EXISTS(SELECT * FROM #TempPickIN)
                                        RETURN";
                    // The query is passed through LANTAVIAHelper.Time together with the job key and the
                    // temp table name, and the result replaces sql.
                    sql = LANTAVIAHelper.Time(Name, kz, WorkPoint, sql, "#TempPickIN");

                    // Extension rows are inserted before the voucher lines because both the update
                    // and the insert inner-join LANTAVIAExtension on Colspan. A line with no matching
                    // extension would be left out.
                    Dictionary<string, string> data = new Dictionary<string, string>();
                    // The keys are LANTAVIAExtension column names and the values are SQL
                    // expressions over #TempExtension aliased as a. Literals such as 'job' carry
                    // their own quotes.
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
                    // MTIME on an extension row records when the job created it, not the ERP
                    // change time.
                    data.Add("MTIME", "GETDATE()");
                    data.Add("MUSER", "'job'");
                    data.Add("MUSERName", "'job'");
                    // The quoted work point is concatenated straight into the text, which later
                    // passes through String.Format. Work point codes therefore must not contain {
                    // or }, or the Format call throws and the whole batch for that work point is
                    // lost.
                    data.Add("WorkPoint", "'" + WorkPointSql + "'");
                    // Only extension keys not already stored for this work point are inserted. The
                    // key is rebuilt from 14 fields joined by '~', e.g. ProjectCode P1 and batch
                    // B2 with the rest empty give 'P1~B2' followed by twelve '~'. Free fields only
                    // count when the item enables them (inv.bFreeN=1), so unused free fields never
                    // split keys.
                    sql+= LANTAVIAHelper.InsertSQL("LANTAVIAExtension", data) + @"#TempExtension a
                        LEFT JOIN LANTAVIAExtension b ON a.ProjectCode+'~'+a.cBatch+'~'+a.Version+'~'+a.Brand+'~'+a.cFree1+'~'+a.cFree2+'~'+a.cFree3+'~'+a.cFree4+'~'+a.cFree5+'~'+a.cFree6+'~'+a.cFree7+'~'+a.cFree8+'~'+a.cFree9+'~'+a.cFree10=b.Colspan and a.WorkPoint=b.WorkPoint
                        WHERE b.Colspan IS NULL";
                    // The delete checks every stored line of this work point against the whole
                    // rdrecords08 table, not just the changed lines. It sits after the RETURN, so
                    // it only runs when at least one line changed since the last time.
                    sql += @"--删除数据
                                --DELETE LANTAVIAOtherIn WHERE InDetailID NOT IN (SELECT AutoID FROM {1}.dbo.rdrecords08)

SELECT  a.InDetailID INTO #tableLANTAVIAOtherIn
FROM LANTAVIAOtherIn a With(NoLock)
LEFT JOIN {1}.dbo.[rdrecords08] b With(NoLock) ON a.InDetailID= b.AutoID
		WHERE a.WorkPoint='{0}' and b.AutoID IS NULL   

	DELETE LANTAVIAOtherIn 
	WHERE WorkPoint='{0}' and  InDetailID IN ( SELECT InDetailID from #tableLANTAVIAOtherIn)

";

                    // The dictionary is reused for the voucher line columns. Its values refer to
                    // #TempPickIN as a and LANTAVIAExtension as c.
                    data.Clear();
                    data.Add("InCode", "a.InCode");
                    data.Add("WHCode", "a.cWhCode");
                    data.Add("Sequence", "a.Sequence");
                    data.Add("InvCode", "a.InvCode");
                    data.Add("Quantity", "a.Quantity");
                    data.Add("Amount", "a.Amount");
                    data.Add("Status", "a.Status");
                    data.Add("CreatePerson", "a.CreatePerson");
                    data.Add("CreateDateTime", "a.CreateDateTime");
                    data.Add("InID", "a.InID");
                    data.Add("InDetailID", "a.InDetailID");
                    data.Add("TransferID", "a.TransferID");
                    data.Add("TransferDetailID", "a.TransferDetailID");
                    // Each line points at the extension row whose Colspan and work point match its
                    // own, which the preceding insert guarantees exists.
                    data.Add("ExtensionID", "c.ID");
                    data.Add("MUSER", "'job'");
                    data.Add("MUSERName", "'job'");
                    data.Add("WorkPoint", "'" + WorkPointSql + "'");
                    data.Add("MTIME", "a.MTIME");
                    // This updates stored lines for this work point with fresh ERP values. Because
                    // a.TransType sits on both sides of the join, the match reduces to InDetailID
                    // plus work point. Status is always '1' here because the load keeps only
                    // headers with an empty cHandler.
                    sql += LANTAVIAHelper.UpdateSQL("b",data) + @" #TempPickIN a
                            INNER JOIN LANTAVIAOtherIn b ON a.InDetailID+a.TransType=b.InDetailID+a.TransType and a.WorkPoint=b.WorkPoint
                            inner join LANTAVIAExtension c on a.Colspan=c.Colspan  and a.WorkPoint=c.WorkPoint
                            WHERE a.WorkPoint='"+WorkPointSql+"' ";

                    // The insert reuses every update column and adds a new GUID and a zero
                    // InQuantity, so each new line starts with nothing received.
                    data.Add("ID", "NEWID()");
                    data.Add("InQuantity", "0");
                    // Only staged lines with no stored row for the same detail and work point are
                    // inserted. Running the update first means each line is written once per run.
                    sql += LANTAVIAHelper.InsertSQL("LANTAVIAOtherIn", data) + @"  #TempPickIN a
                            LEFT JOIN LANTAVIAOtherIn b ON a.InDetailID+a.TransType=b.InDetailID+a.TransType and a.WorkPoint=b.WorkPoint
                            inner join LANTAVIAExtension c on a.Colspan=c.Colspan  and a.WorkPoint=c.WorkPoint
                            WHERE b.ID IS NULL and a.WorkPoint='"+WorkPointSql+@"' 
                            ";
                    // These drops are reached only when the batch did not stop at the RETURN for
                    // an empty #TempPickIN.
                    sql = sql + @"DROP TABLE #TempPickIN";
                    sql = sql + "  DROP TABLE #TempExtension  DROP TABLE #tableLANTAVIAOtherIn";
                    // This single substitution fills every {0} with the escaped work point and
                    // every {1} with the ERP database name across all parts appended above.
                    sql = String.Format(sql, WorkPointSql, ERPDB);

                    //执行SQL
                    LANTAVIAHelper.ExecuteDate(connect, sql);
                }

            }
            catch (Exception ex)
            {
                // A failure for any work point is logged here, and the remaining work points wait
                // for the next scheduled run.
                log.Error(ex.ToString());
            }
        }
    }
}
