/*
 * Copies approved purchase-order lines from each plant's ERP database into LANTAVIAPurchaseOrder,
 * one plant at a time. For every plant row returned by GetERPDB it builds one SQL script. The
 * script stages changed lines in #TempPO, registers new attribute combinations in
 * LANTAVIAExtension, deletes local rows whose ERP line is gone, updates rows that already exist
 * and inserts the rest. LANTAVIAHelper.Time processes the script, which is then formatted with the
 * plant code and database name and run by ExecuteDate. Quartz calls Execute(context), which
 * serialises runs on a static lock.
 */
using Quartz;
using System;
using System.Collections.Generic;
using System.Data;
using System.Reflection;

namespace BrilaTro.FromERP
{
    /// <summary>
    /// 采购单   PO
    /// </summary>
    public class ICSPO : IJob
    {
        /// <summary>
        /// Shared by every ICSPO instance, so two triggers of this job in one process never run
        /// Execute at the same time. Other job classes have their own key and are not blocked by
        /// it.
        /// </summary>
        static object key = new object();

        /// <summary>
        /// Logger named after ICSPO, found through reflection on the declaring type.
        /// </summary>
        private static readonly log4net.ILog log = log4net.LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);
        /// <summary>
        /// Quartz entry point: it only wraps the work in the lock and in start and end log lines.
        /// Execute() already catches its own exceptions, so this catch only sees what escapes the
        /// lock or the logging.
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
        /// Does one pass over all plants. The try wraps the whole loop, so an exception for one
        /// plant is logged and the plants after it wait for the next run.
        /// </summary>
        public void Execute()
        {
            try
            {
                // The same connection string both lists the plants and runs each plant's script.
                string str = LANTAVIAHelper.GetConnectString();
                // ClassName holds the namespace string, not the type name; it is handed to Time
                // together with the per-plant job name.
                string ClassName = this.GetType().Namespace;
                DataTable dt = LANTAVIAHelper.GetERPDB(str);
                foreach (DataRow dr in dt.Rows)
                {
                    // The configured ERPDB value is a format string that is re-read for every
                    // plant. It is filled with the plant code to give that plant's ERP database
                    // name for the {1} placeholders.
                    string ERPDB = LANTAVIAHelper.GetConfigString()["ERPDB"];
                    string WorkPoint = dr["WorkPointCode"].ToString();
                    // Per-plant job name: for example, plant code 01 gives ICSPO01.
                    string jobname = this.GetType().Name + WorkPoint;
                    ERPDB = string.Format(ERPDB, WorkPoint);
                    // Staging query. A line is picked when its change time is at or after
                    // @LastTime and the order has a verifier. The change time is the first
                    // non-null of close time, change-audit time, audit time, modify time and make
                    // time, so a closed line is dated by its close. cFreeN is copied only when the
                    // item's bFreeN flag is 1, otherwise it is ''; cBatch, version and brand are
                    // always ''. Colspan joins 14 fields with '~': ProjectCode P1 and cFree1 Red
                    // with the rest empty give P1~~~~Red~~~~~~~~~. With nothing staged, RETURN
                    // ends the script before the extension, delete, update and insert steps.
                    string data = @"  SELECT
                                        CAST (b.ID AS VARCHAR(50)) AS PODetailID,
                                        b.POID AS POID,
                                        a.cPOID AS POCode,
                                        isnull(ss.AutoID ,'')as PRDetailID,
                                        isnull(ss.ID,'') as PRID,
                                        CAST (b.ivouchrowno AS VARCHAR(50))  AS PORow, 
                                        a.dPODate AS PODate,
                                        a.cVenCode AS VenCode,
                                        v.cVenName AS VenName,
                                        a.cPersonCode AS PersonCode,
                                        p.cPersonName AS PersonName,
                                        a.cDepCode AS GroupCode,
                                        d.cDepName AS GroupName,
                                        a.cexch_name AS CurrencyName,
                                        a.cPTCode AS SubjectCode,
                                        pt.cPTName AS ProjectType,
                                        b.cInvCode AS InvCode,
                                        b.iQuantity AS Quantity,
                                        a.cMaker AS CreatePerson,
                                        a.cmaketime as CreateDateTime,
                                        b.dArriveDate AS PreArriveDate,
                                        '2' AS Status,
                                        isnull(b.iNum,0) AS Amount,
                                        '1' AS POType,
                                        'BS' AS ServerModel,
                                        b.iTaxPrice AS Price,
                                        '' AS ORDERNO,
                                        ISNULL(b.cbCloseTime,ISNULL(a.cChangAuditTime,ISNULL(a.cAuditTime, ISNULL(a.cModifyTime, a.cmaketime)))) AS MTIME,
                                        '' AS MEMO,
                                        a.cDefine1 AS WHCode,
                                        a.cdefine13 AS ReMark,
                                        a.cMaker AS DateTime1User,
                                        a.dPODate AS DateTime1,
                                        a.cVerifier  AS DateTime2User,
                                        a.cAuditDate AS DateTime2,
                                        CASE WHEN b.cbCloseTime IS NULL THEN '' ELSE '关闭'  END AS ISUrgent,
                                --(CASE WHEN inv.bCheckBatch=1 THEN isnull(b.cBatch,'') ELSE '' END) as cBatch,
                                isnull(b.cItemCode,'') ProjectCode,'' cBatch,'' version ,'' brand,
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
                                        INTO #TempPO
                                        FROM {1}.dbo.PO_Pomain a 
                                        INNER JOIN {1}.dbo.PO_Podetails b ON a.POID = b.POID
                                        LEFT JOIN {1}.dbo.Vendor v ON a.cVenCode = v.cVenCode
                                        LEFT JOIN {1}.dbo.Department d ON a.cDepCode = d.cDepCode
                                        LEFT JOIN {1}.dbo.Person p ON a.cPersonCode = p.cPersonCode
                                        LEFT JOIN {1}.dbo.PurchaseType pt ON a.cPTCode = pt.cPTCode
                                        LEFT JOIN {1}.dbo.PayCondition pay ON a.cPayCode = pay.cPayCode
                                        LEFT JOIN {1}.dbo.Inventory inv ON b.cInvCode = inv.cInvCode
                                        LEFT JOIN {1}.dbo.ComputationUnit unit ON unit.cComunitCode = inv.cComUnitCode
                                        LEFT JOIN {1}.dbo.PU_AppVouchs ss on b.iAppIds=ss.AutoID
                                        where ISNULL(b.cbCloseTime,ISNULL(a.cChangAuditTime,ISNULL(a.cAuditTime, ISNULL(a.cModifyTime, a.cmaketime))))>=@LastTime
                                        and a.cVerifier IS NOT NULL
                                update #TempPO set Colspan=isNULL(ProjectCode,'')+'~'+isNULL(cBatch,'')+'~'+isNULL(Version,'')+'~'+isNULL(Brand,'')+'~'+isNULL(cFree1,'')+'~'+isnull(cFree2,'')+'~'+isnull(cFree3,'')+'~'+isnull(cFree4,'')+'~'+isnull(cFree5,'')+'~'+isnull(cFree6,'')+'~'+isnull(cFree7,'')+'~'+isnull(cFree8,'')+'~'+isnull(cFree9,'')+'~'+isnull(cFree10,'')
                                select distinct
                                Colspan,ProjectCode,cFree1,cFree2,cFree3,cFree4,cFree5,cFree6,cFree7,cFree8,cFree9,cFree10,WorkPoint,cBatch,version ,brand
                                INTO #TempExtensionPO
                                from  #TempPO

                                IF NOT EXISTS(SELECT * FROM #TempPO)
                                RETURN";
                    // Time receives the namespace, job name, plant code, script and staging table
                    // name; the script's @LastTime filter has no declaration in the text built
                    // here. Time runs before the final string.Format, so the {0} and {1}
                    // placeholders must still be present in what it returns.
                    data = LANTAVIAHelper.Time(ClassName, jobname, WorkPoint, data, "#TempPO");

                    // Registers each distinct attribute combination once per plant in
                    // LANTAVIAExtension, because the update and insert below inner join LANTAVIAExtension
                    // and would skip lines whose combination is missing.
                    Dictionary<string, string> en = new Dictionary<string, string>();
                    // Each key is a LANTAVIAExtension column and each value the SQL expression
                    // written for it over the source alias a. ID gets a fresh NEWID(), and the
                    // audit columns mark the row as written by the job.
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
                    // The plant code is spliced in as a quoted literal, which ties the extension
                    // row to this plant.
                    en.Add("WorkPoint", "'" + WorkPoint + "'");
                    // Only combinations with no LANTAVIAExtension row of the same Colspan and
                    // plant are inserted, so repeated runs add each combination once.
                    data = data + LANTAVIAHelper.InsertSQL("LANTAVIAExtension", en) + @"#TempExtensionPO a
                        LEFT JOIN LANTAVIAExtension b ON a.ProjectCode+'~'+a.cBatch+'~'+a.Version+'~'+a.Brand+'~'+a.cFree1+'~'+a.cFree2+'~'+a.cFree3+'~'+a.cFree4+'~'+a.cFree5+'~'+a.cFree6+'~'+a.cFree7+'~'+a.cFree8+'~'+a.cFree9+'~'+a.cFree10=b.Colspan  and a.WorkPoint=b.WorkPoint
                        WHERE b.Colspan IS NULL";
                    // Removes this plant's LANTAVIAPurchaseOrder rows whose PODetailID no longer
                    // matches any PO_Podetails ID in the ERP database. It scans the whole plant,
                    // not just lines changed since @LastTime. The IDs are first collected into a
                    // temp table and then deleted in a second statement.
                    data += @"--删除数据
                              --  DELETE LANTAVIAPurchaseOrder WHERE PODetailID NOT IN (SELECT CAST(ID AS VARCHAR) FROM {1}.dbo.[PO_Podetails])
SELECT  a.PODetailID INTO #tableLANTAVIAPurchaseOrder
FROM LANTAVIAPurchaseOrder a With(NoLock)
LEFT JOIN {1}.dbo.[PO_Podetails] b With(NoLock) ON a.PODetailID=CAST(b.ID AS VARCHAR)
		WHERE a.WorkPoint='{0}' and b.ID IS NULL 

	DELETE LANTAVIAPurchaseOrder 
	WHERE WorkPoint='{0}' and  PODetailID IN ( SELECT PODetailID from #tableLANTAVIAPurchaseOrder)

                                ";

                    // Column map shared by the update and the insert. Each key is a
                    // LANTAVIAPurchaseOrder column and each value an expression over the staged
                    // line a or the extension row c. ExtensionID takes the ID of the
                    // LANTAVIAExtension row with the same Colspan and plant.
                    Dictionary<string, string> en1 = new Dictionary<string, string>();
                    en1.Add("POID", "a.POID");
                    en1.Add("POCode", "a.POCode");
                    en1.Add("Sequence", "a.PORow");
                    en1.Add("VenCode", "a.VenCode");
                    en1.Add("DepCode", "a.GroupCode");
                    en1.Add("PersonCode", "a.PersonCode");
                    en1.Add("InvCode", "a.InvCode");
                    en1.Add("Quantity", "a.Quantity");
                    en1.Add("Amount", "a.Amount");
                    en1.Add("UnitPrice", "a.Price");
                    en1.Add("Currency", "a.CurrencyName");
                    en1.Add("Status", "a.Status");
                    en1.Add("CreatePerson", "a.CreatePerson");
                    en1.Add("PlanArriveDate", "a.PreArriveDate");
                    en1.Add("CreateDateTime", "a.CreateDateTime");
                    en1.Add("PRDetailID", "a.PRDetailID");
                    en1.Add("PRID", "a.PRID");
                    en1.Add("ExtensionID", "c.ID");
                    en1.Add("PODetailID", "a.PODetailID");
                    en1.Add("MTIME", "a.MTIME");
                    // Refreshes rows that already exist, matched on PODetailID concatenated with
                    // POType, plus the plant. The inner join to LANTAVIAExtension means a line
                    // whose Colspan has no extension row is not updated.
                    data = data + LANTAVIAHelper.UpdateSQL("b", en1) + @" #TempPO a
                          INNER JOIN LANTAVIAPurchaseOrder b ON  a.PODetailID+a.POType=b.PODetailID+b.POType   and a.WorkPoint=b.WorkPoint
                          inner join LANTAVIAExtension c on a.Colspan=c.Colspan    and a.WorkPoint=c.WorkPoint
                            WHERE a.WorkPoint='" + WorkPoint + "' ";
                    // These keys are added only after UpdateSQL has built the update. The update
                    // therefore leaves ID, POType, the audit users, WorkPoint, EATTRIBUTE1 and
                    // ReleaseState untouched, while the insert sets them; ReleaseState starts at
                    // '0'.
                    en1.Add("ID", "NEWID()");
                    en1.Add("POType", "a.POType");
                    en1.Add("MUSER", "'job'");
                    en1.Add("MUSERName", "'job'");
                    en1.Add("WorkPoint", "'" + WorkPoint + "'");
                    en1.Add("EATTRIBUTE1", "''");
                    en1.Add("ReleaseState", "'0'");
                    // Inserts staged lines that have no row with the same PODetailID and plant
                    // yet. Because this runs after the update, each staged line is written once:
                    // by the update if its row existed, otherwise here.
                    data = data + LANTAVIAHelper.InsertSQL("LANTAVIAPurchaseOrder", en1) + @"  #TempPO a
                            LEFT JOIN LANTAVIAPurchaseOrder b  ON a.PODetailID=b.PODetailID  and a.WorkPoint=b.WorkPoint
                        inner join LANTAVIAExtension c on a.Colspan=c.Colspan   and a.WorkPoint=c.WorkPoint
                            WHERE b.PODetailID IS NULL  and a.WorkPoint='" + WorkPoint + @"' ";
                    // Drops the three temp tables created above once every step that reads them
                    // has run.
                    data += @" DROP TABLE #TempPO";
                    data += "  DROP TABLE #TempExtensionPO  DROP TABLE #tableLANTAVIAPurchaseOrder ";
                    // Fills every {0} with the plant code and every {1} with the plant's ERP
                    // database name across the whole script, including the text produced by Time
                    // and the helpers.
                    data = string.Format(data, WorkPoint, ERPDB);

                    // One call runs the whole plant script. A failure here reaches the catch below
                    // and stops the remaining plants.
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
