/*
 * Copies approved borrow-out documents and their lines from each tenant's ERP database into
 * LANTAVIABrrow, and records each line's attribute combination in LANTAVIAExtension. For each
 * tenant row returned by GetERPDB, one SQL batch is built as text. It stages changed lines in
 * #Brrow, inserts unseen attribute combinations, deletes local lines whose ERP line is gone,
 * updates lines already present, inserts the rest, then drops its temp tables. The extension
 * insert must come before the line writes, because those inner-join on LANTAVIAExtension to get
 * ExtensionID.
 */
using Quartz;
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Reflection;

namespace BrilaTro.FromERP.U8
{
    public class LANTAVIABrrowOut_MisaRel : IJob
    {
        /// <summary>
        /// Static, so all instances of this job class share one lock and overlapping triggers in
        /// one process run one after another; each job class declares its own key, so different
        /// jobs can still run alongside.
        /// </summary>
        private static object key = new object();
        private readonly static log4net.ILog log = log4net.LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);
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
        /// The only catch sits outside the tenant loop, so an exception for one tenant skips every
        /// tenant after it for that run.
        /// </summary>
        public void Execute()
        {
            try
            {
                string conn = LANTAVIAHelper.GetConnectString();
                string name = this.GetType().Namespace;
                DataTable FatoryDT = LANTAVIAHelper.GetERPDB(conn);
                foreach (DataRow WorkPointItem in FatoryDT.Rows)
                {
                    // Read again on every pass because TenantDB is overwritten with the formatted
                    // name; formatting one shared copy in place would leave no placeholder for the
                    // next tenant. A value of X_{0} with tenant 001 becomes X_001.
                    string TenantDB = LANTAVIAHelper.GetConfigString()["ERPDB"];
                    string TenantCode = WorkPointItem["TenantCode"].ToString();
                    string jobtime = this.GetType().Name + TenantCode;
                    TenantDB = string.Format(TenantDB, TenantCode);
                    // Stages lines of documents with a non-empty cHandler and a dVeriDate at or
                    // after @LastTime. Sequence numbers lines within a document by item code
                    // descending, so items A, C, B get C=1, B=2, A=3. MTIME is the first non-null
                    // of close date, dmDate and verify date. A free field is kept only when the
                    // item's bFree flag is 1, so lines without an Inventory row get '' in all ten.
                    // Colspan joins the fourteen attributes with '~': batch B1 and cFree1 Red, the
                    // rest empty, gives ~B1~~~Red~~~~~~~~~. If nothing is staged, RETURN ends the
                    // batch and every later step is skipped.
                    string SQL = @"       
                                select a.cCODE as BrrowCode,
                                a.cdepcode as DepCode,
                                isnull(b.cwhcode,'') as WHCode ,
                                b.cinvcode  as InvCode,
                                b.iquantity as Quantity,
                                Row_Number() OVER (PARTITION BY cCODE ORDER BY b.cinvcode desc) as Sequence,
                                a.iStatus as Status,
                                a.cMaker as CreatePerson ,
                                a.dmDate as CreateDateTime, 
                                a.ID as BrrowID,
                                b.AutoID as BrrowDetailID,
                                ISNULL(a.dCloseDate ,ISNULL(a.dmDate ,a.dVeriDate)) AS MTIME,
                                 '' ProjectCode,isnull(b.cbatch,'') cBatch,'' version ,'' brand,
                                (case WHEN inv.bFree1=1 THEN b.cFree1 ELSE '' END) as cFree1,
                                (case WHEN inv.bFree2=1 THEN b.cFree2 ELSE '' END) as cFree2,
                                (case WHEN inv.bFree3=1 THEN b.cFree3 ELSE '' END) as cFree3,
                                (case WHEN inv.bFree4=1 THEN b.cFree4 ELSE '' END) as cFree4,
                                (case WHEN inv.bFree5=1 THEN b.cFree5 ELSE '' END) as cFree5,
                                (case WHEN inv.bFree6=1 THEN b.cFree6 ELSE '' END) as cFree6,
                                (case WHEN inv.bFree7=1 THEN b.cFree7 ELSE '' END) as cFree7,
                                (case WHEN inv.bFree8=1 THEN b.cFree8 ELSE '' END) as cFree8,
                                (case WHEN inv.bFree9=1 THEN b.cFree9 ELSE '' END) as cFree9,
                                (case WHEN inv.bFree10=1 THEN b.cFree10 ELSE '' END) as cFree10,CAST('' AS NVARCHAR(500)) as Colspan
                                      ,  '{0}' as WorkPoint 
                                INTO #Brrow
                                from  {1}.dbo.HY_DZ_BorrowOut a
                                inner join {1}.dbo.HY_DZ_BorrowOuts  b on a.ID =b.ID 
                                LEFT JOIN {1}.dbo.Inventory inv ON b.cInvCode = inv.cInvCode
                                WHERE ISNULL(a.cHandler, '')<>'' AND a.dVeriDate >=@LastTime
update #Brrow set Colspan=isNULL(ProjectCode,'')+'~'+isNULL(cBatch,'')+'~'+isNULL(Version,'')+'~'+isNULL(Brand,'')+'~'+isNULL(cFree1,'')+'~'+isnull(cFree2,'')+'~'+isnull(cFree3,'')+'~'+isnull(cFree4,'')+'~'+isnull(cFree5,'')+'~'+isnull(cFree6,'')+'~'+isnull(cFree7,'')+'~'+isnull(cFree8,'')+'~'+isnull(cFree9,'')+'~'+isnull(cFree10,'')
                                select distinct
                                Colspan,ProjectCode,cFree1,cFree2,cFree3,cFree4,cFree5,cFree6,cFree7,cFree8,cFree9,cFree10,WorkPoint,cBatch,version ,brand
                                INTO #TempExtension
                                from  #Brrow
                                        IF NOT EXISTS(SELECT * FROM #Brrow)
                                        RETURN";
                    // Time receives the staging text and the #Brrow name before anything else is
                    // appended; the final string.Format also runs over its result, so any braces
                    // in that text are read as format items.
                    SQL = LANTAVIAHelper.Time(name, jobtime, TenantCode, SQL, "#Brrow"); //判断 时间 
                    Dictionary<string, string> Valus = new Dictionary<string, string>();
                    Valus.Add("ID", "NEWID()");
                    Valus.Add("BatchCode", "a.cBatch");
                    Valus.Add("version", "a.version");
                    Valus.Add("brand", "a.brand");
                    Valus.Add("ProjectCode", "a.ProjectCode");
                    Valus.Add("cFree1", "a.cFree1");
                    Valus.Add("cFree2", "a.cFree2");
                    Valus.Add("cFree3", "a.cFree3");
                    Valus.Add("cFree4", "a.cFree4");
                    Valus.Add("cFree5", "a.cFree5");
                    Valus.Add("cFree6", "a.cFree6");
                    Valus.Add("cFree7", "a.cFree7");
                    Valus.Add("cFree8", "a.cFree8");
                    Valus.Add("cFree9", "a.cFree9");
                    Valus.Add("cFree10", "a.cFree10");
                    Valus.Add("Colspan", "a.Colspan");
                    Valus.Add("MTIME", "GETDATE()");
                    Valus.Add("MUSER", "'job'");
                    Valus.Add("MUSERName", "'job'");
                    Valus.Add("WorkPoint", "'" + TenantCode + @"'");
                    // Only combinations that have no LANTAVIAExtension row for this WorkPoint are
                    // inserted, so each combination is stored once per work point and reruns add
                    // nothing.
                    SQL += LANTAVIAHelper.InsertSQL("LANTAVIAExtension", Valus) + @"#TempExtension a
                        LEFT JOIN LANTAVIAExtension b ON a.Colspan=b.Colspan  and a.WorkPoint=b.WorkPoint
                        WHERE b.Colspan IS NULL";

                    // Collects this work point's lines whose BrrowDetailID no longer matches any
                    // AutoID in the ERP line table, then deletes them by that list.
                    SQL += @"--删除数据
                              --  DELETE LANTAVIABrrow WHERE BrrowDetailID NOT IN ( SELECT AutoID  FROM {1}.dbo.HY_DZ_BorrowOuts)
SELECT  a.BrrowDetailID INTO #tableLANTAVIABrrow
FROM LANTAVIABrrow a With(NoLock)
LEFT JOIN {1}.dbo.[HY_DZ_BorrowOuts] b With(NoLock) ON a.BrrowDetailID=b.AutoID
		WHERE a.WorkPoint='{0}' and b.AutoID IS NULL 

	DELETE LANTAVIABrrow 
	WHERE WorkPoint='{0}' and  BrrowDetailID IN ( SELECT BrrowDetailID from #tableLANTAVIABrrow)

                                ";

                    Valus = new Dictionary<string, string>();
                    Valus.Add("BrrowCode", "a.BrrowCode");
                    Valus.Add("DepCode", "a.DepCode");
                    Valus.Add("WHCode", "a.WHCode");
                    Valus.Add("InvCode", "a.InvCode");
                    Valus.Add("Quantity", "a.Quantity");
                    Valus.Add("Amount", "0");
                    Valus.Add("Sequence", "a.Sequence");
                    Valus.Add("Status", "a.Status ");
                    Valus.Add("CreatePerson", "a.CreatePerson");
                    Valus.Add("CreateDateTime", "a.CreateDateTime");
                    Valus.Add("BrrowID", "a.BrrowID");
                    Valus.Add("BrrowDetailID", "a.BrrowDetailID");
                    Valus.Add("ExtensionID", "c.ID");
                    Valus.Add("MUSER", "'job'");
                    Valus.Add("MUSERName", "'job'");
                    Valus.Add("WorkPoint", "'" + TenantCode + @"'");
                    Valus.Add("MTIME", "a.MTIME");
                    // Matches on BrrowDetailID and WorkPoint; the inner join on Colspan supplies
                    // ExtensionID from the combination row inserted or found above.
                    SQL += LANTAVIAHelper.UpdateSQL("LANTAVIABrrow", Valus) + @" #Brrow a
                            INNER JOIN LANTAVIABrrow b ON a.BrrowDetailID=b.BrrowDetailID  and a.WorkPoint=b.WorkPoint 
                             inner join LANTAVIAExtension c on a.Colspan=c.Colspan   and a.WorkPoint=c.WorkPoint 
                            WHERE a.WorkPoint='" + TenantCode + @"' ";
                    // These keys are added only after the update text is built, so existing lines
                    // keep their ID and BrrowQuantity while new lines get NEWID() and 0. Running
                    // the update first also keeps it off the rows this insert creates.
                    Valus.Add("ID", "NEWID()");
                    Valus.Add("BrrowQuantity", "0");
                    SQL += LANTAVIAHelper.InsertSQL("LANTAVIABrrow", Valus) + @"  #Brrow a
                            LEFT JOIN LANTAVIABrrow b ON a.BrrowDetailID=b.BrrowDetailID  and a.WorkPoint=b.WorkPoint 
                             inner join LANTAVIAExtension c on a.Colspan=c.Colspan   and a.WorkPoint=c.WorkPoint 
                            WHERE b.BrrowDetailID IS NULL and a.WorkPoint='" + TenantCode + @"' ";
                    SQL += "DROP TABLE #Brrow ";
                    SQL += @"  DROP TABLE #TempExtension  DROP TABLE #tableLANTAVIABrrow ";
                    // Fills {0} with the tenant code and {1} with the tenant database throughout
                    // the batch, including the quoted WorkPoint in the staging select.
                    SQL = string.Format(SQL, TenantCode, TenantDB);
                    LANTAVIAHelper.ExecuteDate(conn, SQL);
                }
            }
            catch (Exception ex)
            {
                log.Error(ex.ToString());
            }
        }
    }
}
