/*
 * Copies approved, unclosed delivery note lines from the ERP database into ICSSDN, once for each
 * plant row returned by LANTAVIAHelper.GetERPDB. For each plant, Execute() builds one SQL batch and
 * runs it in a single ExecuteDate call. The batch stages changed ERP lines in #TempSO and their
 * distinct attribute combinations in #TempExtension. It then adds new combinations to
 * LANTAVIAExtension, deletes local lines gone from the ERP, updates matching lines and inserts new
 * ones. The Quartz entry point serialises runs through a static lock and logs any exception
 * instead of rethrowing it.
 */
using log4net;
using Quartz;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Data;
using RestSharp;

namespace BrilaTro.FromERP
{
    /// <summary>
    /// A Quartz job whose scheduler entry point wraps the parameterless Execute() that does the
    /// actual work.
    /// </summary>
    public class LANTAVIASoDispatch : IJob
    {
        /// <summary>
        /// This is static, so every instance of the job in the process shares one lock, and
        /// overlapping firings run one after another.
        /// </summary>
        private static readonly object key = new object();
        private static readonly ILog log = LogManager.GetLogger(System.Reflection.MethodBase.GetCurrentMethod().DeclaringType);

        public void Execute(IJobExecutionContext context)
        {
            try
            {
                // Holding the lock for the whole synchronisation keeps two runs from building and
                // deleting ICSSDN rows for the same plant at the same time.
                lock (key)
                {
                    log.Info("开始……………………………………………………………………");
                    Execute();
                    log.Info("结束……………………………………………………………………");
                }
            }
            catch (System.Exception ex)
            {
                // Only exceptions that escape the inner Execute reach this point, and that method
                // already catches its own, so the scheduler never sees a failure from this job.
                log.Error(ex.ToString());
            }
        }

        public void Execute()
        {
            try
            {
                string connect = LANTAVIAHelper.GetConnectString();
                string classname = this.GetType().Namespace;
                // Each row returned here yields one independent batch; an empty table means
                // nothing runs.
                DataTable dt = LANTAVIAHelper.GetERPDB(connect);
                foreach (DataRow row in dt.Rows)
                {
                    try
                    {
                    // The configured ERPDB string is re-read on each pass because string.Format
                    // replaces it with the plant-specific database name two lines below.
                    string ERPConfig = LANTAVIAHelper.GetConfigString()["ERPDB"];
                    string WorkPointCode = row["WorkPointCode"].ToString();
                    // Apostrophes are doubled so that the code can sit inside the quoted SQL
                    // literals ('{0}' and the WorkPoint comparisons) without ending them early.
                    string sqlWorkPoint = WorkPointCode.Replace("'", "''");
                    // The job type name plus the plant code identifies this plant's run to
                    // LANTAVIAHelper.Time.
                    string FuncName = this.GetType().Name + WorkPointCode;
                    ERPConfig = string.Format(ERPConfig, WorkPointCode);
                    // {0} is the escaped plant code and {1} the ERP database name, both filled in
                    // at the end. Negative quantities become Type '2' with a positive Quantity;
                    // for example, iQuantity -5 gives Type '2' and Quantity 5. The WHERE clause
                    // requires a verifier, so Status is always '2' here. Colspan joins project,
                    // batch, version, brand and cFree1 to cFree10 with '~'. For example, project
                    // P1 and batch B7 with everything else blank gives "P1~B7" followed by twelve
                    // tildes. Free fields stay blank unless the inventory flags them. If no line
                    // qualifies, RETURN ends the whole batch before any later step.
                    string sql = @"SELECT b.cDLCode AS SDNCode,
                                        CAST(a.irowno AS NVARCHAR(50)) AS Sequence,
                                        ISNULL(d.cSoCode,'') AS SOCode,
                                        CAST(ISNULL(d.iRowNo,'') AS NVARCHAR(50)) AS SOSequence,
                                        b.cCusCode AS CusCode,
                                        b.cCusName AS CusName,
                                        CASE WHEN a.iQuantity>=0 THEN '1' ELSE '2' END AS Type,
                                        a.cInvCode AS InvCode,
                                        a.cWhCode AS WHCode,
                                        CASE WHEN a.iQuantity>=0 THEN a.iQuantity ELSE -a.iQuantity END  AS Quantity,
                                        isnull(a.iNum,0) as Amount,
                                        b.cMaker  AS CreatePerson,
                                        b.dcreatesystime  as CreateDateTime,
                                        CASE WHEN ISNULL(b.cVerifier, '')='' THEN '1' ELSE '2' END AS Status,
                                        CAST(b.DLID AS NVARCHAR(50)) AS SDNID,
                                        CAST(a.AutoID AS NVARCHAR(50)) AS SDNDetailID,
                                        ISNULL(b.dverifysystime,ISNULL(b.dmodifysystime, b.dcreatesystime)) AS MTIME,
                                        ISNULL(b.dverifysystime,ISNULL(b.dmodifysystime, b.dcreatesystime)) AS ArriveDate,
                                isnull(a.cItemCode,'') ProjectCode,isnull(a.cbatch,'') cBatch, ''  version ,'' brand,
                                (case WHEN inv.bFree1=1 THEN isnull(a.cFree1,'') ELSE '' END) as cFree1,
(case WHEN inv.bFree2=1 THEN isnull(a.cFree2,'') ELSE '' END) as cFree2,
(case WHEN inv.bFree3=1 THEN isnull(a.cFree3,'') ELSE '' END) as cFree3,
(case WHEN inv.bFree4=1 THEN isnull(a.cFree4,'') ELSE '' END) as cFree4,
(case WHEN inv.bFree5=1 THEN isnull(a.cFree5,'') ELSE '' END) as cFree5,
(case WHEN inv.bFree6=1 THEN isnull(a.cFree6,'') ELSE '' END) as cFree6,
(case WHEN inv.bFree7=1 THEN isnull(a.cFree7,'') ELSE '' END) as cFree7,
(case WHEN inv.bFree8=1 THEN isnull(a.cFree8,'') ELSE '' END) as cFree8,
(case WHEN inv.bFree9=1 THEN isnull(a.cFree9,'') ELSE '' END) as cFree9,
(case WHEN inv.bFree10=1 THEN isnull(a.cFree10,'') ELSE '' END) as cFree10,CAST('' AS NVARCHAR(500)) as Colspan,
                                (case WHEN inv.bService=1 THEN '1' ELSE '0' END) as EATTRIBUTE1
                                              ,  '{0}' as WorkPoint       
                                        INTO  #TempSO
                                        FROM {1}.dbo.DispatchLists a 
                                        INNER JOIN {1}.dbo.DispatchList b ON a.DLID = b.DLID
                                        LEFT JOIN {1}.dbo.Inventory inv ON a.cInvCode = inv.cInvCode
                                        LEFT JOIN {1}.dbo.Inventory c ON a.cInvCode = c.cInvCode
                                        LEFT JOIN {1}.dbo.SO_SODetails d ON a.iSOsID = d.iSOsID
                                        LEFT JOIN {1}.dbo.ComputationUnit e ON c.cComUnitCode = e.cComunitCode
                                        WHERE  ISNULL(b.cVerifier, '')!='' AND ISNULL(b.cCloser, '')='' AND  ISNULL(b.dverifysystime,ISNULL(b.dmodifysystime, b.dcreatesystime))>=@LastTime
                                  update #TempSO set Colspan=isNULL(ProjectCode,'')+'~'+isNULL(cBatch,'')+'~'+isNULL(Version,'')+'~'+isNULL(Brand,'')+'~'+isNULL(cFree1,'')+'~'+isnull(cFree2,'')+'~'+isnull(cFree3,'')+'~'+isnull(cFree4,'')+'~'+isnull(cFree5,'')+'~'+isnull(cFree6,'')+'~'+isnull(cFree7,'')+'~'+isnull(cFree8,'')+'~'+isnull(cFree9,'')+'~'+isnull(cFree10,'')
                                select distinct
                                Colspan,ProjectCode,cFree1,cFree2,cFree3,cFree4,cFree5,cFree6,cFree7,cFree8,cFree9,cFree10,WorkPoint,cBatch,version ,brand
                                INTO #TempExtension
                                from  #TempSO

                                        IF NOT EXISTS(SELECT * FROM #TempSO)
                                        RETURN";

                    // The staging query filters on @LastTime. The text is passed to LANTAVIAHelper.Time
                    // with the namespace, the per-plant function name, the plant code and the
                    // #TempSO table name.
                    sql = LANTAVIAHelper.Time(classname, FuncName, WorkPointCode, sql, "#TempSO");

                    // These are the column-to-expression pairs for adding attribute combinations
                    // that LANTAVIAExtension does not yet hold for this plant.
                    Dictionary<string, string> dic = new Dictionary<string, string>();
                    dic.Add("ID", "NEWID()");
                    dic.Add("BatchCode", "a.cBatch");
                    dic.Add("version", "a.version");
                    dic.Add("brand", "a.brand");
                    dic.Add("ProjectCode", "a.ProjectCode");
                    dic.Add("cFree1", "a.cFree1");
                    dic.Add("cFree2", "a.cFree2");
                    dic.Add("cFree3", "a.cFree3");
                    dic.Add("cFree4", "a.cFree4");
                    dic.Add("cFree5", "a.cFree5");
                    dic.Add("cFree6", "a.cFree6");
                    dic.Add("cFree7", "a.cFree7");
                    dic.Add("cFree8", "a.cFree8");
                    dic.Add("cFree9", "a.cFree9");
                    dic.Add("cFree10", "a.cFree10");
                    dic.Add("Colspan", "a.Colspan");
                    dic.Add("MTIME", "GETDATE()");
                    dic.Add("MUSER", "'job'");
                    dic.Add("MUSERName", "'job'");
                    dic.Add("WorkPoint", "'" + sqlWorkPoint + "'");
                    // The anti-join inserts only combinations whose rebuilt '~' string has no
                    // LANTAVIAExtension row with the same Colspan and plant. This ensures the later
                    // inner joins on Colspan find an ExtensionID for every staged line.
                    sql = sql + LANTAVIAHelper.InsertSQL("LANTAVIAExtension", dic) + @"#TempExtension a
                        LEFT JOIN LANTAVIAExtension b ON a.ProjectCode+'~'+a.cBatch+'~'+a.Version+'~'+a.Brand+'~'+a.cFree1+'~'+a.cFree2+'~'+a.cFree3+'~'+a.cFree4+'~'+a.cFree5+'~'+a.cFree6+'~'+a.cFree7+'~'+a.cFree8+'~'+a.cFree9+'~'+a.cFree10=b.Colspan  and a.WorkPoint=b.WorkPoint
                        WHERE b.Colspan IS NULL";


                    // Local lines for this plant whose SDNDetailID matches no ERP AutoID are
                    // collected first and then deleted. The comparison is made as text because
                    // SDNDetailID is stored as a string.
                    sql += @"--删除数据
                               -- DELETE ICSSDN WHERE SDNDetailID NOT IN  (SELECT CAST(AutoID as VARCHAR) FROM {1}.dbo.DispatchLists)

SELECT  a.SDNDetailID INTO #tableICSSDN
FROM ICSSDN a With(NoLock)
LEFT JOIN {1}.dbo.[DispatchLists] b With(NoLock) ON a.SDNDetailID=CAST(b.AutoID as VARCHAR)
		WHERE a.WorkPoint='{0}' and b.AutoID IS NULL 

	DELETE ICSSDN 
	WHERE WorkPoint='{0}' and  SDNDetailID IN ( SELECT SDNDetailID from #tableICSSDN)

";

                    // The same dictionary drives both the update and the insert. Entries added
                    // before the update are the columns refreshed on existing lines.
                    Dictionary<string, string> da = new Dictionary<string, string>();
                    da.Add("SDNCode", "a.SDNCode");
                    da.Add("Sequence", "a.Sequence");
                    da.Add("SOCode", "a.SOCode");
                    da.Add("SOSequence", "a.SOSequence");
                    da.Add("CusCode", "a.CusCode");
                    da.Add("CusName", "a.CusName");
                    da.Add("Type", "a.Type");
                    da.Add("InvCode", "a.InvCode");
                    da.Add("WHCode", "a.WHCode");
                    da.Add("ArriveDate", "a.ArriveDate");
                    da.Add("Quantity", "a.Quantity");
                    da.Add("EATTRIBUTE1", "a.EATTRIBUTE1");
                    da.Add("Amount", "a.Amount");
                    da.Add("CreatePerson", "a.CreatePerson");
                    da.Add("CreateDateTime", "a.CreateDateTime");
                    da.Add("Status", "a.Status");
                    da.Add("SDNID", "a.SDNID");
                    // The extension row is found by matching Colspan and plant. An attribute
                    // change in the ERP therefore relinks the line to a different LANTAVIAExtension
                    // row.
                    da.Add("ExtensionID", "c.ID");
                    da.Add("SDNDetailID", "a.SDNDetailID");
                    // Only lines already in ICSSDN for this plant are updated. MTIME, ID and
                    // SDNQuantity are absent from the dictionary at this point, so the update
                    // leaves them unchanged.
                    sql = sql + LANTAVIAHelper.UpdateSQL("ICSSDN", da) + @" #TempSO a
                            INNER JOIN ICSSDN b ON a.SDNDetailID=b.SDNDetailID and a.WorkPoint=b.WorkPoint
                             inner join LANTAVIAExtension c on a.Colspan=c.Colspan  and a.WorkPoint=c.WorkPoint
                            WHERE a.WorkPoint='" + sqlWorkPoint + "' ";

                    // These entries are added only after the update text is built, so they apply
                    // to new rows alone. Adding them earlier would make the update overwrite ID
                    // with a fresh NEWID() and reset SDNQuantity.
                    da.Add("MTIME", "a.MTIME");
                    da.Add("ID", "NEWID()");
                    // New lines start with an SDNQuantity of zero.
                    da.Add("SDNQuantity", "0");
                    da.Add("MUSER", "'job'");
                    da.Add("MUSERNAME", "'job'");
                    da.Add("WorkPoint", "'" + sqlWorkPoint + "'");
                    // The left join keeps only staged lines with no ICSSDN row yet for this plant,
                    // so rerunning the batch does not duplicate lines that the update already
                    // handled.
                    sql = sql + LANTAVIAHelper.InsertSQL("ICSSDN", da) + @"  #TempSO a
                            LEFT JOIN ICSSDN b ON a.SDNDetailID=b.SDNDetailID and a.WorkPoint=b.WorkPoint
                             inner join LANTAVIAExtension c on a.Colspan=c.Colspan  and a.WorkPoint=c.WorkPoint
                            WHERE b.SDNDetailID IS NULL and a.WorkPoint='" + sqlWorkPoint + @"' 
                            ";


                    // The temporary tables are dropped at the end of the batch. These drops are
                    // skipped when the early RETURN fires.
                    sql += @" DROP TABLE #TempSO";
                    sql += @" DROP TABLE #TempExtension DROP TABLE #tableICSSDN";

                    // A single format call fills {0} and {1} across every appended fragment, so
                    // all the SQL must be concatenated before this point.
                    sql = string.Format(sql, sqlWorkPoint, ERPConfig);
                    LANTAVIAHelper.ExecuteDate(connect, sql);
                    }
                    catch (Exception ex)
                    {
                        // A failure for one plant is logged so that later plants still run.
                        log.Error(ex.ToString());
                    }
                }
            }
            catch (Exception ex)
            {
                log.Error(ex.ToString());
            }
        }

    }
}
