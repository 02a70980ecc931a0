/*
 * Copies negative-quantity receipt lines of one listed business type from each plant's ERP receipt
 * tables into LANTAVIAOutsourcingReceive. For each plant returned by GetERPDB it builds one SQL
 * script. The script stages changed lines in #TempPOArrive, registers new attribute combinations
 * in LANTAVIAExtension, deletes local rows whose ERP line is gone, updates existing rows and
 * inserts new ones. LANTAVIAHelper.Time processes the script before it is formatted with the plant
 * code and database name and run by ExecuteDate. Runs within a process are serialised by a static
 * lock taken in the Quartz entry point.
 */
using Quartz;
using System;
using System.Collections.Generic;
using System.Data;
using System.Reflection;

namespace BrilaTro.FromERP
{
    /// <summary>
    /// 委外receive
    /// </summary>
    public class LANTAVIAOutsourcingReceive : IJob
    {
        /// <summary>
        /// Lock object for this class only, so overlapping triggers of this job run one after the
        /// other while ICSPO keeps its own lock.
        /// </summary>
        static object key = new object();

        /// <summary>
        /// Logger named after this class through reflection.
        /// </summary>
        private static readonly log4net.ILog log = log4net.LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

        /// <summary>
        /// Quartz entry point: it takes the lock and logs around Execute(), which catches its own
        /// exceptions.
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
        /// One pass over all plants. The try encloses the loop, so an error for one plant skips
        /// every later plant until the next trigger.
        /// </summary>
        public void Execute()
        {
            try
            {
                string str = LANTAVIAHelper.GetConnectString();
                string ClassName = this.GetType().Namespace;
                // Each row of the returned table is one plant, read through its WorkPointCode
                // column.
                DataTable dt = LANTAVIAHelper.GetERPDB(str);
                foreach (DataRow dr in dt.Rows)
                {
                    // The configured ERPDB format string is filled with the plant code to name
                    // that plant's ERP database, which is used for {1}.
                    string ERPDB = LANTAVIAHelper.GetConfigString()["ERPDB"];
                    string WorkPoint = dr["WorkPointCode"].ToString();
                    // For example, plant 01 gives LANTAVIAOutsourcingReceive01.
                    string jobname = this.GetType().Name + WorkPoint;
                    ERPDB = string.Format(ERPDB, WorkPoint);
                    // Staging query over the receipt detail and header tables. A line qualifies
                    // when its modify time, or its make time if it was never modified, is at or
                    // after @LastTime. It must also have the listed business type, a quantity
                    // below zero, and an empty or null header cHandler. Here cBatch comes from the
                    // line, version and brand are always '', and cFreeN is kept only when the
                    // item's bFreeN flag is 1. Colspan joins 14 fields with '~' for matching
                    // LANTAVIAExtension. An empty staging table makes RETURN end the script before
                    // the later steps.
                    string data = @"SELECT CAST(a.Autoid AS NVARCHAR(50)) AS RCVDetailID,
                                        b.cCode AS cCode,
                                        CAST(a.irowno AS NVARCHAR(50)) AS irowno,
                                        CAST(f.irowno AS NVARCHAR(50)) as SourceSequence,
                                        isnull(a.iNum,0) as Amount,
                                        b.cSource  as SourceCode,
                                        '1' as Status,
                                        b.cMaker as CreatePerson,
                                        b.dnmaketime as CreateDateTime,
                                        b.ID as RCVID,
                                        b.cVenCode AS cVenCode,
                                        d.cVenName AS cVenName,
                                        b.cDepCode AS cDepCode,
                                        c.cDepName AS cDepName,
                                        b.cWhCode AS cWhCode,
                                        a.cInvCode AS cInvCode,
                                        a.iQuantity AS iQuantity,
                                        ISNULL(b.dnmodifytime, b.dnmaketime) AS MTIME,
                                        CAST(b.ID AS NVARCHAR(50)) AS ErpID,
                                        b.cOrderCode AS POCode,
                                        CAST(e.ivouchrowno AS NVARCHAR(50)) AS iPOsID,
                                        b.cBusType AS Free1,
  isnull(a.cItemCode,'') as ProjectCode,isnull(a.cbatch,'') cBatch,'' version ,'' brand,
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
                                      ,  '{0}' as WorkPoint       
                                         INTO #TempPOArrive
                                        FROM {1}.dbo.RdRecords01 a 
                                        INNER JOIN {1}.dbo.RdRecord01 b ON a.ID = b.ID
                                        LEFT JOIN {1}.dbo.Department c ON b.cDepCode = c.cDepCode
                                        LEFT JOIN {1}.dbo.Vendor d ON b.cVenCode = d.cVenCode
                                        LEFT JOIN {1}.dbo.Inventory inv ON a.cInvCode = inv.cInvCode
                                        LEFT JOIN {1}.dbo.PO_Podetails e ON a.iPOsID = e.ID
                                        LEFT JOIN {1}.dbo.PU_ArrivalVouchs f on a.iArrsId=f.Autoid
                                        WHERE ISNULL(b.dnmodifytime, b.dnmaketime)>=@LastTime AND b.cBusType IN ('委外加工') AND a.iQuantity<0 AND ISNULL(b.cHandler, '')=''
   update #TempPOArrive set Colspan=isNULL(ProjectCode,'')+'~'+isNULL(cBatch,'')+'~'+isNULL(Version,'')+'~'+isNULL(Brand,'')+'~'+isNULL(cFree1,'')+'~'+isnull(cFree2,'')+'~'+isnull(cFree3,'')+'~'+isnull(cFree4,'')+'~'+isnull(cFree5,'')+'~'+isnull(cFree6,'')+'~'+isnull(cFree7,'')+'~'+isnull(cFree8,'')+'~'+isnull(cFree9,'')+'~'+isnull(cFree10,'')
                                select distinct
                                Colspan,ProjectCode,cFree1,cFree2,cFree3,cFree4,cFree5,cFree6,cFree7,cFree8,cFree9,cFree10,WorkPoint,cBatch,version ,brand
                                INTO #TempExtension
                                from  #TempPOArrive
                                        IF NOT EXISTS(SELECT * FROM #TempPOArrive)
                                        RETURN";
                    // Time receives the namespace, job name, plant code, script and staging table
                    // name. @LastTime is used but not declared in the text built here, and the {0}
                    // and {1} placeholders must survive Time for the final Format.
                    data = LANTAVIAHelper.Time(ClassName, jobname, WorkPoint, data, "#TempPOArrive");

                    // Registers each distinct attribute combination once per plant in LANTAVIAExtension
                    // before the receipt rows are written, because the update and insert below
                    // inner join LANTAVIAExtension and would drop rows whose combination is missing.
                    Dictionary<string, string> en = new Dictionary<string, string>();
                    // Maps each LANTAVIAExtension column to the SQL written for it over
                    // #TempExtension a, with a fresh NEWID() key, the current time, and 'job' as
                    // the author.
                    en.Add("ID", "NEWID()");
                    en.Add("BatchCode", "a.cBatch");
                    en.Add("version", "a.version");
                    en.Add("brand", "a.brand");
                    en.Add("ProjectCode", "a.ProjectCode");
                    en.Add("cFree1", "a.cFree1");
                    en.Add("cFree2", "a.cFree2");
                    en.Add("cFree3", "a.cFree3");
                    en.Add("cFree4", "a.cFree4");
                    en.Add("cFree5", "a.cFree5");
                    en.Add("cFree6", "a.cFree6");
                    en.Add("cFree7", "a.cFree7");
                    en.Add("cFree8", "a.cFree8");
                    en.Add("cFree9", "a.cFree9");
                    en.Add("cFree10", "a.cFree10");
                    en.Add("Colspan", "a.Colspan");
                    en.Add("MTIME", "GETDATE()");
                    en.Add("MUSER", "'job'");
                    en.Add("MUSERName", "'job'");
                    en.Add("WorkPoint", "'" + WorkPoint + "'");
                    // Skips combinations that already have a row with an equal Colspan for this
                    // plant, so each combination is registered once.
                    data = data + LANTAVIAHelper.InsertSQL("LANTAVIAExtension", en) + @"#TempExtension a
                        LEFT JOIN LANTAVIAExtension b ON a.ProjectCode+'~'+a.cBatch+'~'+a.Version+'~'+a.Brand+'~'+a.cFree1+'~'+a.cFree2+'~'+a.cFree3+'~'+a.cFree4+'~'+a.cFree5+'~'+a.cFree6+'~'+a.cFree7+'~'+a.cFree8+'~'+a.cFree9+'~'+a.cFree10=b.Colspan and a.WorkPoint=b.WorkPoint
                        WHERE b.Colspan IS NULL";
                    // Deletes this plant's LANTAVIAOutsourcingReceive rows whose RCVDetailID no
                    // longer matches any RdRecords01 AutoID; rows with an empty RCVDetailID are
                    // kept. It covers the whole plant, not only the lines staged in this run.
                    data += @"
--删除数据
                                --DELETE LANTAVIAOutsourcingReceive WHERE RCVDetailID NOT IN   (SELECT Autoid FROM {1}.dbo.RdRecords01)  AND LEN(RCVDetailID)>0

SELECT  a.RCVDetailID INTO #tableLANTAVIAOutsourcingReceive
FROM LANTAVIAOutsourcingReceive a With(NoLock)
LEFT JOIN {1}.dbo.[RdRecords01] b With(NoLock) ON a.RCVDetailID=b.AutoID
		WHERE a.WorkPoint='{0}' and b.AutoID IS NULL   AND LEN(a.RCVDetailID)>0

	DELETE LANTAVIAOutsourcingReceive 
	WHERE WorkPoint='{0}' and  RCVDetailID IN ( SELECT RCVDetailID from #tableLANTAVIAOutsourcingReceive)

";

                    // Column map shared by the update and the insert. ExtensionID points at the
                    // LANTAVIAExtension row with the same Colspan and plant.
                    Dictionary<string, string> en1 = new Dictionary<string, string>();
                    en1.Add("RCVCode", "a.cCode");
                    en1.Add("Sequence", "a.irowno");
                    en1.Add("SourceCode", "a.SourceCode");
                    en1.Add("SourceSequence", "a.SourceSequence");
                    en1.Add("InvCode", "a.cInvCode");
                    // The filter only stages negative quantities, and ABS stores their size: for
                    // example, -5 becomes 5.
                    en1.Add("Quantity", "ABS(a.iQuantity)");
                    en1.Add("Amount", "a.Amount");
                    en1.Add("WHCode", "a.cWhCode");
                    en1.Add("ExtensionID", "c.ID");
                    en1.Add("RCVDetailID", "a.RCVDetailID");
                    en1.Add("RCVID", "a.RCVID");
                    en1.Add("CreateDateTime", "a.CreateDateTime");
                    en1.Add("CreatePerson", "a.CreatePerson");
                    en1.Add("Status", "a.Status");
                    en1.Add("MTIME", "a.MTIME");
                    // Both the update and the insert write Type as the fixed value 2.
                    en1.Add("Type", "2");
                    // Updates rows matched on RCVDetailID and plant. The inner join leaves out
                    // lines whose Colspan has no extension row.
                    data = data + LANTAVIAHelper.UpdateSQL("b", en1) + @" #TempPOArrive a
                            INNER JOIN LANTAVIAOutsourcingReceive b ON a.RCVDetailID=b.RCVDetailID and a.WorkPoint=b.WorkPoint
 inner join LANTAVIAExtension c on a.Colspan=c.Colspan  and a.WorkPoint=c.WorkPoint
                            WHERE a.WorkPoint='" + WorkPoint + "' ";
                    // Added after UpdateSQL, so only the insert sets the audit user, WorkPoint, a
                    // new ID and RCVQuantity '0'; existing rows keep their values.
                    en1.Add("MUSER", "'job'");
                    en1.Add("MUSERName", "'job'");
                    en1.Add("WorkPoint", "'" + WorkPoint + "'");
                    en1.Add("ID", "NewID()");
                    en1.Add("RCVQuantity", "'0'");
                    // The line break keeps the insert statement apart from the update text.
                    data = data + @"
";
                    // Inserts lines that have no row with the same RCVDetailID for this plant yet.
                    // After the update above, each staged line is written by exactly one of the
                    // two statements.
                    data = data + LANTAVIAHelper.InsertSQL("LANTAVIAOutsourcingReceive", en1) + @"  #TempPOArrive a
                            LEFT JOIN LANTAVIAOutsourcingReceive b ON a.RCVDetailID=b.RCVDetailID and a.WorkPoint=b.WorkPoint
 inner join LANTAVIAExtension c on a.Colspan=c.Colspan  and a.WorkPoint=c.WorkPoint
                            WHERE b.RCVID IS NULL and a.WorkPoint='" + WorkPoint + @"' 
                            ";
                    // Drops the temp tables once every step that reads them has run.
                    data += "DROP TABLE #TempPOArrive";
                    data += "  DROP TABLE #TempExtension    DROP TABLE #tableLANTAVIAOutsourcingReceive";
                    // Replaces every {0} with the plant code and every {1} with the ERP database
                    // name throughout the script.
                    data = string.Format(data, WorkPoint, ERPDB);
                    // Runs the whole script in one call. An error goes to the catch below and ends
                    // the loop over plants.
                    LANTAVIAHelper.ExecuteDate(str, data);
                }
            }
            catch (Exception ex)
            {
                log.Error(ex.ToString());
            }
        }
    }
}
