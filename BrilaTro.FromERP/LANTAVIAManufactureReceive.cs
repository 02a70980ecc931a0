/*
 * Copies production receipt lines from each configured work point's ERP database into
 * LANTAVIAManufactureReceive, and runs on a schedule as a Quartz job. For each work point, Execute
 * builds one T-SQL batch and sends it through LANTAVIAHelper.ExecuteDate. The batch stages ERP
 * rows changed since @LastTime in #TempMFR and registers new attribute combinations in
 * LANTAVIAExtension. It then deletes local rows whose ERP line is gone, updates matched rows and
 * inserts the rest. Placeholders {0} (work point) and {1} (ERP database name) are filled only by
 * the final string.Format, so every fragment must be appended before it.
 */
using System;
using System.ComponentModel.Design;
using System.Data;
using BrilaTro.Frame.Data.Entity;
using Quartz;


namespace BrilaTro.FromERP
{
    /// <summary>
    /// 生产上产接口
    /// </summary>
    public class LANTAVIAManufactureReceive : IJob
    {
        /// <summary>
        /// Static, so every instance of this job class shares one lock, and runs entered through
        /// Execute(context) never overlap within the process.
        /// </summary>
        static object key = new object();
        static log4net.ILog log = log4net.LogManager.GetLogger(System.Reflection.MethodBase.GetCurrentMethod().DeclaringType);
        /// <summary>
        /// Quartz entry point: runs the work under the lock between start and end log lines, and
        /// logs any exception instead of rethrowing it.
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
        /// Work points are processed in sequence inside one try, so an exception for one work point
        /// stops the remaining ones for this run and is only logged.
        /// </summary>
        public void Execute()
        {
            try
            {
                string connectString = LANTAVIAHelper.GetConnectString();


                string NameSpace = this.GetType().Namespace;
                DataTable configTable = LANTAVIAHelper.GetERPDB(connectString);
                foreach (DataRow configRow in configTable.Rows)
                {
                    // The ERPDB template is formatted with the work point code, and the result is
                    // the database name substituted for {1}.
                    string configstr = LANTAVIAHelper.GetConfigString()["ERPDB"];
                    string workpoint = configRow["WorkPointCode"].ToString();
                    // The job name is suffixed with the work point code, so each work point passes
                    // a distinct name to LANTAVIAHelper.Time.
                    string jobName = this.GetType().Name + workpoint;
                    configstr = string.Format(configstr, workpoint);

                    // Only receipts with an empty cHandler are taken. Type and Status are '1' for
                    // a non-negative iQuantity and '2' for a negative one, and Quantity is later
                    // stored as ABS, so a -5 line lands as 5 with Type '2'. Free attributes are
                    // kept only where the item's bFreeN flag is 1. Colspan joins 14 parts with
                    // '~': project 'P1', batch 'B7' and the rest empty give 'P1~B7' and twelve
                    // tildes. As composed, RETURN ends the batch when no row qualifies, so nothing
                    // appended later runs, deletions included.
                    string sql = @"  SELECT CAST(a.Autoid AS NVARCHAR(50)) AS ERPAutoid,
                                        b.cCode AS RCVCode,
                                        CAST(a.irowno AS NVARCHAR(50)) AS Sequence,
										b.cMPoCode  as SourceCode,
                                        CAST(e.SortSeq AS NVARCHAR(50)) as SourceSequence,
										a.cInvCode AS InvCode,
										a.iQuantity AS Quantity,
                                        isnull(a.iNum,0) as Amount,
										0 as RCVQuantity,
										 b.cWhCode AS WhCode,
										  CASE WHEN a.iQuantity>=0 THEN '1' ELSE '2' END AS Type,
                                         CASE WHEN a.iQuantity>=0 THEN '1' ELSE '2' END AS Status,
										  b.cMaker  as  CreatePerson,
										  b.dnmaketime as CreateDateTime,
										  a.ID as RCVID,
										  a.AutoID as RCVDetailID,
                                        ISNULL(b.dnmodifytime, b.dnmaketime) AS MTIME,
										  isnull(a.cItemCode,'') ProjectCode,isnull(a.cbatch,'') cBatch,'' version ,'' brand,
                                (case WHEN inv.bFree1=1 THEN isnull(a.cFree1,'') ELSE '' END) as cFree1,
(case WHEN inv.bFree2=1 THEN isnull(a.cFree2,'') ELSE '' END) as cFree2,
(case WHEN inv.bFree3=1 THEN isnull(a.cFree3,'') ELSE '' END) as cFree3,
(case WHEN inv.bFree4=1 THEN isnull(a.cFree4,'') ELSE '' END) as cFree4,
(case WHEN inv.bFree5=1 THEN isnull(a.cFree5,'') ELSE '' END) as cFree5,
(case WHEN inv.bFree6=1 THEN isnull(a.cFree6,'') ELSE '' END) as cFree6,
(case WHEN inv.bFree7=1 THEN isnull(a.cFree7,'') ELSE '' END) as cFree7,
(case WHEN inv.bFree8=1 THEN isnull(a.cFree8,'') ELSE '' END) as cFree8,
(case WHEN inv.bFree9=1 THEN isnull(a.cFree9,'') ELSE '' END) as cFree9,
(case WHEN inv.bFree10=1 THEN isnull(a.cFree10,'') ELSE '' END) as cFree10,CAST('' AS NVARCHAR(500)) as Colspan
                                        ,'{0}' as WorkPoint
                                         INTO #TempMFR
                                         FROM {1}.dbo.rdrecords10 a 
                                        INNER JOIN {1}.dbo.rdrecord10 b ON a.ID = b.ID
										left join {1}.dbo.mom_orderdetail e on a.iMPoIds =e.MoDId
                                        LEFT JOIN {1}.dbo.Department c ON b.cDepCode = c.cDepCode
                                        LEFT JOIN {1}.dbo.Vendor d ON b.cVenCode = d.cVenCode
                                        LEFT JOIN {1}.dbo.Inventory inv ON a.cInvCode = inv.cInvCode
                                        WHERE ISNULL(b.dnmodifytime, b.dnmaketime)>=@LastTime AND ISNULL(b.cHandler, '')=''

                                          update #TempMFR set Colspan=isNULL(ProjectCode,'')+'~'+isNULL(cBatch,'')+'~'+isNULL(Version,'')+'~'+isNULL(Brand,'')+'~'+isNULL(cFree1,'')+'~'+isnull(cFree2,'')+'~'+isnull(cFree3,'')+'~'+isnull(cFree4,'')+'~'+isnull(cFree5,'')+'~'+isnull(cFree6,'')+'~'+isnull(cFree7,'')+'~'+isnull(cFree8,'')+'~'+isnull(cFree9,'')+'~'+isnull(cFree10,'')
                                select distinct
                                Colspan,ProjectCode,cFree1,cFree2,cFree3,cFree4,cFree5,cFree6,cFree7,cFree8,cFree9,cFree10,WorkPoint,cBatch,version ,brand
                                INTO #TempExtension
                                from  #TempMFR
                                        IF NOT EXISTS(SELECT * FROM #TempMFR)
                                        RETURN";
                    // The staged SQL goes to LANTAVIAHelper.Time with the job name, work point and
                    // staging table name, and the returned text is what every later step is
                    // appended to.
                    sql = LANTAVIAHelper.Time(NameSpace, jobName, workpoint, sql, "#TempMFR");

                    // Keys are LANTAVIAExtension columns, and values are SQL expressions over
                    // #TempExtension aliased a.
                    System.Collections.Generic.Dictionary<string, string> setExtension = new System.Collections.Generic.Dictionary<string, string>();
                    setExtension.Add("ID", "NEWID()");
                    setExtension.Add("BatchCode", "a.cBatch");
                    
                    setExtension.Add("version", "a.version");
                    setExtension.Add("brand", "a.brand");
                    setExtension.Add("ProjectCode", "a.ProjectCode");
                    setExtension.Add("cFree1", "a.cFree1");
                    setExtension.Add("cFree2", "a.cFree2");
                    setExtension.Add("cFree3", "a.cFree3");
                    setExtension.Add("cFree4", "a.cFree4");
                    setExtension.Add("cFree5", "a.cFree5");
                    setExtension.Add("cFree6", "a.cFree6");
                    setExtension.Add("cFree7", "a.cFree7");
                    setExtension.Add("cFree8", "a.cFree8");
                    setExtension.Add("cFree9", "a.cFree9");
                    setExtension.Add("cFree10", "a.cFree10");
                    setExtension.Add("Colspan", "a.Colspan");
                    setExtension.Add("MTIME", "GETDATE()");
                    setExtension.Add("MUSER", "'job'");
                    setExtension.Add("MUSERName", "'job'");
                    setExtension.Add("WorkPoint", "'" + workpoint + "'");
                    // Inserts only combinations that have no LANTAVIAExtension row with the same
                    // Colspan and work point. Rebuilding the key from its parts matches the stored
                    // Colspan because staging already turned every null part into ''.
                    sql += LANTAVIAHelper.InsertSQL("LANTAVIAExtension", setExtension) + @"#TempExtension a
                        LEFT JOIN LANTAVIAExtension b ON a.ProjectCode+'~'+a.cBatch+'~'+a.Version+'~'+a.Brand+'~'+a.cFree1+'~'+a.cFree2+'~'+a.cFree3+'~'+a.cFree4+'~'+a.cFree5+'~'+a.cFree6+'~'+a.cFree7+'~'+a.cFree8+'~'+a.cFree9+'~'+a.cFree10=b.Colspan  and a.WorkPoint=b.WorkPoint
                        WHERE b.Colspan IS NULL";

                    sql += @"
";
                    // Removes this work point's rows whose RCVDetailID has no AutoID in ERP
                    // rdrecords10. Rows with an empty RCVDetailID are kept by the LEN check. The
                    // IDs are collected into a temp table before the delete.
                    sql += @"--删除数据
                                --DELETE LANTAVIAManufactureReceive WHERE RCVDetailID NOT IN (SELECT Autoid FROM {1}.dbo.rdrecords10)  AND LEN(RCVDetailID)>0

SELECT  a.RCVDetailID INTO #tableLANTAVIAManufactureReceive
FROM LANTAVIAManufactureReceive a With(NoLock)
LEFT JOIN {1}.dbo.[rdrecords10] b With(NoLock) ON a.RCVDetailID=b.AutoID
		WHERE a.WorkPoint='{0}' and b.AutoID IS NULL   AND LEN(RCVDetailID)>0

	DELETE LANTAVIAManufactureReceive 
	WHERE WorkPoint='{0}' and  RCVDetailID IN ( SELECT RCVDetailID from #tableLANTAVIAManufactureReceive)

";


                    // One column map serves the update first and is then extended for the insert.
                    System.Collections.Generic.Dictionary<string, string> sets = new System.Collections.Generic.Dictionary<string, string>();
                    sets.Add("RCVCode", "a.RCVCode");
                    sets.Add("Sequence", "a.Sequence");
                    sets.Add("SourceCode", "a.SourceCode");
                    sets.Add("SourceSequence", "a.SourceSequence");
                    sets.Add("InvCode", "a.InvCode");
                    sets.Add("Quantity", "ABS(a.Quantity)");
                    sets.Add("Amount", "a.Amount");
                    sets.Add("WHCode", "a.WHCode");
                    sets.Add("RCVDetailID", "a.RCVDetailID");
                    sets.Add("RCVID", "a.RCVID");
                    sets.Add("CreateDateTime", "a.CreateDateTime");
                    sets.Add("CreatePerson", "a.CreatePerson");
                    sets.Add("Status", "a.Status");
                    sets.Add("ExtensionID", "c.ID");
                    sets.Add("MTIME", "a.MTIME");
                    sets.Add("Type", "a.Type");
                    // Updates rows matched on RCVDetailID and work point. ExtensionID comes from
                    // the inner join on LANTAVIAExtension, which holds every staged Colspan once
                    // the insert above has run.
                    sql += LANTAVIAHelper.UpdateSQL("b", sets) + @" #TempMFR a
                            INNER JOIN LANTAVIAManufactureReceive b ON a.RCVDetailID=b.RCVDetailID   and a.WorkPoint=b.WorkPoint
                             inner join LANTAVIAExtension c on a.Colspan=c.Colspan    and a.WorkPoint=c.WorkPoint
                            WHERE a.WorkPoint='" + workpoint + "' ";
                    // These keys are added after the update text is built, so updates keep each
                    // row's ID, WorkPoint and MUSER values and only inserts set them.
                    sets.Add("MUSER", "'job'");
                    sets.Add("MUSERName", "'job'");
                    sets.Add("WorkPoint", "'" + workpoint + "'");
                    sets.Add("ID", "NewID()");
                    sql += "\r\n";
                    // The left join with b.RCVID IS NULL picks the staged lines that have no local
                    // row for the same RCVDetailID and work point.
                    sql += LANTAVIAHelper.InsertSQL("LANTAVIAManufactureReceive", sets) + @"  #TempMFR a
                            LEFT JOIN LANTAVIAManufactureReceive b ON a.RCVDetailID=b.RCVDetailID   and a.WorkPoint=b.WorkPoint
                            inner join LANTAVIAExtension c on a.Colspan=c.Colspan    and a.WorkPoint=c.WorkPoint
                            WHERE b.RCVID IS NULL and a.WorkPoint='" + workpoint + "' ";
                    sql += @" DROP TABLE #TempMFR ";
                    sql += @"  DROP TABLE #TempExtension   DROP TABLE #tableLANTAVIAManufactureReceive";
                    // Fills {0} with the work point and {1} with the ERP database name across the
                    // whole batch, including the helper-generated fragments.
                    sql = string.Format(sql, workpoint, configstr);

                    LANTAVIAHelper.ExecuteDate(connectString, sql);
                }
            }
            catch (Exception ex)
            {
                log.Error(ex.ToString());
            }
        }
    }
}
