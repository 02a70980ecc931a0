/*
 * Copies borrow-out document lines that have a non-empty cHandler from each plant's ERP database
 * into LANTAVIABrrow as a Quartz job. Execute(context) serialises runs behind a static lock and calls
 * the parameterless Execute, which builds and runs one SQL batch per plant. The batch stages lines
 * in #Brrow, adds unseen batch and attribute combinations to LANTAVIAExtension and deletes LANTAVIABrrow
 * rows whose ERP detail line is gone. It then updates matching rows and inserts new ones carrying
 * their LANTAVIAExtension ID.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Data;
using System.Reflection;
using Quartz;

namespace BrilaTro.FromERP
{
    public class LANTAVIABrrow : IJob
    {


        /// <summary>
        /// Per-class lock object, so runs of this job never overlap within the process.
        /// </summary>
        private static object key = new object();
        private static readonly log4net.ILog log = log4net.LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);
        /// <summary>
        /// Quartz entry point; runs the sync under the lock and logs markers before and after it.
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
                // The exception is only logged, so the scheduler treats the run as finished.
                log.Error(ex.ToString());
            }


        }

        /// <summary>
        /// Takes no lock itself, so direct callers are not serialised with scheduled runs.
        /// </summary>
        public void Execute()
        {
            try
            {
                string connstr = LANTAVIAHelper.GetConnectString();
                string nameSpace = this.GetType().Namespace;

                // One batch is built per row of this plant table.
                DataTable dtw = LANTAVIAHelper.GetERPDB(connstr);

                foreach (DataRow row in dtw.Rows)
                {
                    string erpdb = LANTAVIAHelper.GetConfigString()["ERPDB"];
                    string WorkPointCode = row["WorkPointCode"].ToString();

                    string jobName = this.GetType().Name + WorkPointCode;
                    // Any {0} in the ERPDB setting becomes the plant code, naming that plant's ERP
                    // database.
                    erpdb = string.Format(erpdb, WorkPointCode);


                    // Stages lines of documents whose dVeriDate is on or after @LastTime; the
                    // filter applies to headers, so all lines of a chosen document are staged
                    // together. Sequence is renumbered per cCODE by descending cinvcode, so items
                    // A, B and C become C=1, B=2, A=3, and equal codes get an unspecified order.
                    // MTIME prefers dCloseDate, then dmDate, then dVeriDate. ProjectCode is always
                    // '', so every Colspan starts with '~' and the batch. An empty #Brrow ends the
                    // batch at RETURN.
                    string sql = @"       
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
                    // Hands the staging text to LANTAVIAHelper.Time with the per-plant job name and
                    // #Brrow; later statements are appended to what it returns.
                    sql = LANTAVIAHelper.Time(nameSpace, jobName, WorkPointCode,
                                   sql, "#Brrow");


                    // Maps LANTAVIAExtension columns to expressions over alias a of #TempExtension;
                    // duplicate keys would throw on Add.
                    Dictionary<string, string> extension = new Dictionary<string, string>();

                    extension.Add("ID", "NEWID()");
                    extension.Add("BatchCode", "a.cBatch");
                    extension.Add("version", "a.version");
                    extension.Add("brand", "a.brand");
                    extension.Add("ProjectCode", "a.ProjectCode");
                    extension.Add("cFree1", "a.cFree1");
                    extension.Add("cFree2", "a.cFree2");
                    extension.Add("cFree3", "a.cFree3");
                    extension.Add("cFree4", "a.cFree4");
                    extension.Add("cFree5", "a.cFree5");
                    extension.Add("cFree6", "a.cFree6");
                    extension.Add("cFree7", "a.cFree7");
                    extension.Add("cFree8", "a.cFree8");
                    extension.Add("cFree9", "a.cFree9");
                    extension.Add("cFree10", "a.cFree10");
                    extension.Add("Colspan", "a.Colspan");
                    // Extension rows get the database server's current time, not an ERP time.
                    extension.Add("MTIME", "GETDATE()");
                    extension.Add("MUSER", "'job'");
                    extension.Add("MUSERName", "'job'");

                    // The plant code is inlined as a quoted literal rather than through {0}.
                    extension.Add("WorkPoint", "'" + WorkPointCode + "'");

                    // Inserts only combinations that have no LANTAVIAExtension row for this plant,
                    // matching on the '~' key rebuilt from non-null staged fields. This runs
                    // before the LANTAVIABrrow update and insert, whose inner join on Colspan would
                    // otherwise drop lines with new combinations.
                    sql += LANTAVIAHelper.InsertSQL("LANTAVIAExtension", extension) +
                        @"#TempExtension a
                        LEFT JOIN LANTAVIAExtension b ON a.ProjectCode+'~'+a.cBatch+'~'+a.Version+'~'+a.Brand+'~'+a.cFree1+'~'+a.cFree2+'~'+a.cFree3+'~'+a.cFree4+'~'+a.cFree5+'~'+a.cFree6+'~'+a.cFree7+'~'+a.cFree8+'~'+a.cFree9+'~'+a.cFree10=b.Colspan  and a.WorkPoint=b.WorkPoint
                        WHERE b.Colspan IS NULL";
                    // Removes this plant's LANTAVIABrrow rows whose BrrowDetailID no longer has a
                    // HY_DZ_BorrowOuts AutoID in the ERP database, across all dates; it runs only
                    // when #Brrow had rows.
                    sql += @"--删除数据
                              --  DELETE LANTAVIABrrow WHERE BrrowDetailID NOT IN ( SELECT AutoID  FROM {1}.dbo.HY_DZ_BorrowOuts)
SELECT  a.BrrowDetailID INTO #tableLANTAVIABrrow
FROM LANTAVIABrrow a With(NoLock)
LEFT JOIN {1}.dbo.[HY_DZ_BorrowOuts] b With(NoLock) ON a.BrrowDetailID=b.AutoID
		WHERE a.WorkPoint='{0}' and b.AutoID IS NULL 

	DELETE LANTAVIABrrow 
	WHERE WorkPoint='{0}' and  BrrowDetailID IN ( SELECT BrrowDetailID from #tableLANTAVIABrrow)

                                ";





                    // Column map shared by the update and the insert; entries added after
                    // UpdateSQL is called affect only the insert.
                    Dictionary<string, string> dic = new Dictionary<string, string>();

                    dic.Add("BrrowCode", "a.BrrowCode");
                    dic.Add("DepCode", "a.DepCode");
                    dic.Add("WHCode", "a.WHCode");
                    dic.Add("InvCode", "a.InvCode");
                    dic.Add("Quantity", "a.Quantity");
                    // The borrow source carries no amount, so Amount is always written as 0.
                    dic.Add("Amount", "0");
                    dic.Add("Sequence", "a.Sequence");
                    dic.Add("Status", "a.Status ");
                    dic.Add("CreatePerson", "a.CreatePerson");
                    dic.Add("CreateDateTime", "a.CreateDateTime");
                    dic.Add("BrrowID", "a.BrrowID");
                    dic.Add("BrrowDetailID", "a.BrrowDetailID");
                    // ExtensionID comes from the LANTAVIAExtension row (alias c) whose Colspan and
                    // plant match the staged line.
                    dic.Add("ExtensionID", "c.ID");
                    dic.Add("MUSER", "'job'");
                    dic.Add("MUSERName", "'job'");
                    dic.Add("WorkPoint", "'" + WorkPointCode + "'");
                    dic.Add("MTIME", "a.MTIME");


                    // Updates existing rows matched on BrrowDetailID and plant, refreshing all
                    // mapped columns, including ExtensionID and the renumbered Sequence.
                    sql += LANTAVIAHelper.UpdateSQL("LANTAVIABrrow", dic) + @" #Brrow a
                            INNER JOIN LANTAVIABrrow b ON a.BrrowDetailID=b.BrrowDetailID  and a.WorkPoint=b.WorkPoint 
                             inner join LANTAVIAExtension c on a.Colspan=c.Colspan   and a.WorkPoint=c.WorkPoint 
                            WHERE a.WorkPoint='" + WorkPointCode + @"' ";

                    // Added after the update text is built, so existing rows keep their ID and
                    // BrrowQuantity while new rows get a fresh GUID and 0.
                    dic.Add("ID", "NEWID()");
                    dic.Add("BrrowQuantity", "0");
                    // Inserts staged lines with no LANTAVIABrrow row for the same BrrowDetailID and
                    // plant, provided their combination exists in LANTAVIAExtension.
                    sql += LANTAVIAHelper.InsertSQL("LANTAVIABrrow", dic) +
                             @"  #Brrow a
                            LEFT JOIN LANTAVIABrrow b ON a.BrrowDetailID=b.BrrowDetailID  and a.WorkPoint=b.WorkPoint 
                             inner join LANTAVIAExtension c on a.Colspan=c.Colspan   and a.WorkPoint=c.WorkPoint 
                            WHERE b.BrrowDetailID IS NULL and a.WorkPoint='" + WorkPointCode + @"' ";

                    // Temp tables are dropped only when the batch got past RETURN.
                    sql += "DROP TABLE #Brrow ";
                    sql += "  DROP TABLE #TempExtension  DROP TABLE #tableLANTAVIABrrow ";
                    // Replaces {0} with the plant code and {1} with the ERP database name in the
                    // whole batch; literal braces in sql would need doubling.
                    sql = string.Format(sql, WorkPointCode, erpdb);
                    // Runs the batch on the connstr connection; ERP tables are reached through the
                    // database prefix.
                    LANTAVIAHelper.ExecuteDate(connstr, sql);
                }
            }
            catch (Exception ex)
            {
                // The catch is outside the loop, so a failure skips the remaining plants for this
                // run.
                log.Error(ex.ToString());
            }



        }



    }
}
