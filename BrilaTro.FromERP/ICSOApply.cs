/*
 * Copies material application lines that have a non-empty cHandler and one fixed cSource value
 * from each plant's ERP database into ICSOApply, as a Quartz job. Execute(context) serialises runs
 * behind a static lock and calls the parameterless Execute, which builds and runs one SQL batch
 * per plant inside its own try block. Each batch stages lines in #TempPick and adds unseen batch
 * and attribute combinations to LANTAVIAExtension. It then deletes ICSOApply rows whose ERP line
 * is gone, updates matching rows and inserts new ones linked to their extension row.
 */
using Quartz;
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;

namespace BrilaTro.FromERP
{
    public class ICSOApply : IJob
    {

        private static log4net.ILog log = log4net.LogManager.GetLogger(System.Reflection.MethodBase.GetCurrentMethod().DeclaringType);
        /// <summary>
        /// Overlapping runs of this job wait here. Job classes that lock their own keys are not
        /// blocked.
        /// </summary>
        static object key = new object();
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
        /// Takes no lock itself, so calling it directly bypasses the guard in Execute(context).
        /// </summary>
        public void Execute()
        {
            try
            {
                string connectString = LANTAVIAHelper.GetConnectString();
                string Namespaces = this.GetType().Namespace;
                DataTable dt = LANTAVIAHelper.GetERPDB(connectString);
                foreach (DataRow dr in dt.Rows)
                {
                    // Each plant has its own try block, so a failure is logged and the loop moves
                    // on to the next plant.
                    try
                    {
                    string ERPDB = LANTAVIAHelper.GetConfigString()["ERPDB"];
                    string Location = dr["WorkPointCode"].ToString();
                    // Class name plus plant code gives each plant a separate job name for
                    // LANTAVIAHelper.Time.
                    string procedureName = this.GetType().Name + Location;
                    ERPDB = string.Format(ERPDB, Location);
                    // MTIME and the @LastTime filter use the verify time, then the modify time,
                    // then the make time, so verifying a line alone brings it back into the
                    // window. IssueQuantity reads a NULL fOutQuantity as 0. Colspan joins fourteen
                    // fields with '~': project P9 with everything else empty gives P9 followed by
                    // thirteen tildes. An empty #TempPick ends the batch at RETURN.
                    string selectSQL = @"   SELECT 
                                b.cCode AS ApplyCode,
								isnull(a.comcode,'' )as SourceCode,
								isnull(c.iVouchRowNo,'')  as SourceSequence,
								a.cInvCode as InvCode,
                                isnull(a.irowno,'') as Sequence,
								a.iQuantity  as Quantity,
								isnull(a.fOutQuantity,0) as IssueQuantity,
								isnull(a.cWhCode,'') as WHCode,
								'2'  as  Status,
								b.cMaker  as  CreatePerson,
								b.dnmaketime as CreateDateTime,
								isnull(b.id,'') as  ApplyID,
								isnull(a.AutoID,'') as  ApplyDetailID,
								ISNULL(b.dnverifytime,ISNULL(b.dnmodifytime, b.dnmaketime)) AS MTIME,
                                 isnull(a.cItemCode,'') ProjectCode,isnull(a.cbatch,'') cBatch,'' version ,'' brand,
                               (case WHEN e.bFree1=1 THEN isnull(a.cFree1,'') ELSE '' END) as cFree1,
(case WHEN e.bFree2=1 THEN isnull(a.cFree2,'') ELSE '' END) as cFree2,
(case WHEN e.bFree3=1 THEN isnull(a.cFree3,'') ELSE '' END) as cFree3,
(case WHEN e.bFree4=1 THEN isnull(a.cFree4,'') ELSE '' END) as cFree4,
(case WHEN e.bFree5=1 THEN isnull(a.cFree5,'') ELSE '' END) as cFree5,
(case WHEN e.bFree6=1 THEN isnull(a.cFree6,'') ELSE '' END) as cFree6,
(case WHEN e.bFree7=1 THEN isnull(a.cFree7,'') ELSE '' END) as cFree7,
(case WHEN e.bFree8=1 THEN isnull(a.cFree8,'') ELSE '' END) as cFree8,
(case WHEN e.bFree9=1 THEN isnull(a.cFree9,'') ELSE '' END) as cFree9,
(case WHEN e.bFree10=1 THEN isnull(a.cFree10,'') ELSE '' END) as cFree10,CAST('' AS NVARCHAR(500)) as Colspan
                                        ,'{0}' as WorkPoint
                                into #TempPick
                                         FROM {1}.dbo.MaterialAppVouchs a 
                                        INNER JOIN {1}.dbo.MaterialAppVouch b ON a.ID = b.ID
										 LEFT JOIN {1}.dbo.OM_MODetails c ON a.iOMoDID = c.MODetailsID 
                                        LEFT JOIN {1}.dbo.OM_MOMain d ON c.MOID  = d.MOID  
                                        LEFT JOIN {1}.dbo.Inventory e ON a.cInvCode = e.cInvCode
                                        WHERE  ISNULL(b.cHandler,'')<> ''and b.cSource='委外订单'
                                        AND ISNULL(b.dnverifytime,ISNULL(b.dnmodifytime, b.dnmaketime))>=@LastTime
                            update #TempPick set Colspan=isNULL(ProjectCode,'')+'~'+isNULL(cBatch,'')+'~'+isNULL(Version,'')+'~'+isNULL(Brand,'')+'~'+isNULL(cFree1,'')+'~'+isnull(cFree2,'')+'~'+isnull(cFree3,'')+'~'+isnull(cFree4,'')+'~'+isnull(cFree5,'')+'~'+isnull(cFree6,'')+'~'+isnull(cFree7,'')+'~'+isnull(cFree8,'')+'~'+isnull(cFree9,'')+'~'+isnull(cFree10,'')
                                select distinct
                                Colspan,ProjectCode,cFree1,cFree2,cFree3,cFree4,cFree5,cFree6,cFree7,cFree8,cFree9,cFree10,WorkPoint,cBatch,version ,brand
                                INTO #TempExtension
                                from  #TempPick
                                        IF NOT EXISTS(SELECT * FROM #TempPick)
                                        RETURN";

                    // Time receives the staging table name #TempPick. Its return value replaces
                    // selectSQL, and the remaining statements are appended after it.
                    selectSQL = LANTAVIAHelper.Time(Namespaces, procedureName, Location, selectSQL, "#TempPick");

                    Dictionary<string, string> execOAPP = new Dictionary<string, string>();
                    execOAPP.Add("ID", "NEWID()");
                    execOAPP.Add("BatchCode", "a.cBatch");
                    execOAPP.Add("version", "a.version");
                    execOAPP.Add("brand", "a.brand");
                    execOAPP.Add("ProjectCode", "a.ProjectCode");
                    execOAPP.Add("cFree1", "a.cFree1");
                    execOAPP.Add("cFree2", "a.cFree2");
                    execOAPP.Add("cFree3", "a.cFree3");
                    execOAPP.Add("cFree4", "a.cFree4");
                    execOAPP.Add("cFree5", "a.cFree5");
                    execOAPP.Add("cFree6", "a.cFree6");
                    execOAPP.Add("cFree7", "a.cFree7");
                    execOAPP.Add("cFree8", "a.cFree8");
                    execOAPP.Add("cFree9", "a.cFree9");
                    execOAPP.Add("cFree10", "a.cFree10");
                    execOAPP.Add("Colspan", "a.Colspan");
                    // Extension rows get the database server's current time, while ICSOApply rows
                    // carry the ERP time in MTIME.
                    execOAPP.Add("MTIME", "GETDATE()");
                    execOAPP.Add("MUSER", "'job'");
                    execOAPP.Add("MUSERName", "'job'");
                    execOAPP.Add("WorkPoint", "'" + Location + "'");
                    // Inserts combinations not yet stored for this plant. The join rebuilds the
                    // '~' key without ISNULL, and it still equals the staged Colspan because every
                    // component was already made non-null. This step must come first, because the
                    // inner join on Colspan in the later update and insert drops lines whose
                    // combination is missing.
                    selectSQL = selectSQL + LANTAVIAHelper.InsertSQL("LANTAVIAExtension", execOAPP) + @"#TempExtension a
                        LEFT JOIN LANTAVIAExtension b ON a.ProjectCode+'~'+a.cBatch+'~'+a.Version+'~'+a.Brand+'~'+a.cFree1+'~'+a.cFree2+'~'+a.cFree3+'~'+a.cFree4+'~'+a.cFree5+'~'+a.cFree6+'~'+a.cFree7+'~'+a.cFree8+'~'+a.cFree9+'~'+a.cFree10=b.Colspan  and a.WorkPoint=b.WorkPoint
                        WHERE b.Colspan IS NULL";

                    // Removes this plant's rows whose ApplyDetailID has no MaterialAppVouchs
                    // AutoID, over all dates. LEN(...)>0 leaves rows with an empty or NULL
                    // ApplyDetailID in place, because LEN of NULL is NULL.
                    selectSQL += @"--删除数据
                               -- DELETE ICSOApply WHERE ApplyID NOT IN (SELECT ApplyID FROM {1}.dbo.[MaterialAppVouchs]) AND LEN(ApplyID)>0
SELECT  a.ApplyDetailID INTO #tableICSOApply
FROM ICSOApply a With(NoLock)
LEFT JOIN {1}.dbo.[MaterialAppVouchs] b With(NoLock) ON a.ApplyDetailID=b.AutoID
		WHERE a.WorkPoint='{0}' and b.AutoID IS NULL   AND LEN(a.ApplyDetailID)>0

	DELETE ICSOApply 
	WHERE WorkPoint='{0}' and  ApplyDetailID IN ( SELECT ApplyDetailID from #tableICSOApply)

                                ";

                    // Shared by the update and the insert. Amount is fixed at 0 and Type at a text
                    // literal; neither is read from the ERP row.
                    Dictionary<string, string> execStockCount = new Dictionary<string, string>();
                    execStockCount.Add("ApplyCode", "a.ApplyCode");
                    execStockCount.Add("Sequence", "a.Sequence");
                    execStockCount.Add("SourceCode", "a.SourceCode");
                    execStockCount.Add("SourceSequence", "a.SourceSequence");
                    execStockCount.Add("InvCode", "a.InvCode");
                    execStockCount.Add("Quantity", "a.Quantity");
                    execStockCount.Add("Amount", "0");
                    execStockCount.Add("WHCode", "a.WHCode");
                    execStockCount.Add("Type", "'领料'");
                    execStockCount.Add("Status", "a.Status");
                    execStockCount.Add("CreatePerson", "a.CreatePerson");
                    execStockCount.Add("CreateDateTime", "a.CreateDateTime");
                    execStockCount.Add("ApplyID", "a.ApplyID");
                    execStockCount.Add("ApplyDetailID", "a.ApplyDetailID");
                    execStockCount.Add("ExtensionID", "c.ID");
                    execStockCount.Add("MUSER", "'job'");
                    execStockCount.Add("MUSERName", "'job'");
                    execStockCount.Add("MTIME", "a.MTIME");
                    execStockCount.Add("WorkPoint", "'" + Location + "'");
                    // Refreshes rows matched on ApplyDetailID and plant. A line with no extension
                    // row for its Colspan and plant is skipped by the inner join.
                    selectSQL = selectSQL + LANTAVIAHelper.UpdateSQL("b", execStockCount) + @" #TempPick a
                            INNER JOIN ICSOApply b ON a.ApplyDetailID=b.ApplyDetailID  and a.WorkPoint=b.WorkPoint
                            inner join LANTAVIAExtension c on a.Colspan=c.Colspan   and a.WorkPoint=c.WorkPoint
                            WHERE a.WorkPoint='" + Location + "' ";
                    // Added after the update text is built, so IssueQuantity comes from
                    // fOutQuantity only when a row is first inserted; later runs leave it and the
                    // ID unchanged.
                    execStockCount.Add("ID", "NEWID()");
                    execStockCount.Add("IssueQuantity", "a.IssueQuantity");
                    // New lines are those for which the left join on ApplyDetailID and plant finds
                    // no ICSOApply row, detected by b.ID IS NULL.
                    selectSQL = selectSQL + LANTAVIAHelper.InsertSQL("ICSOApply", execStockCount) + @"  #TempPick a
                            LEFT JOIN ICSOApply b ON a.ApplyDetailID=b.ApplyDetailID  and a.WorkPoint=b.WorkPoint
                            inner join LANTAVIAExtension c on a.Colspan=c.Colspan   and a.WorkPoint=c.WorkPoint
                            WHERE b.ID IS NULL and a.WorkPoint='" + Location + @"' 
                            ";

                    selectSQL += @" DROP TABLE #TempPick ";
                    // The drops run only when #TempPick had rows. Format then fills {0} with the
                    // plant code and {1} with the ERP database name across the whole batch.
                    selectSQL += @"  DROP TABLE #TempExtension  DROP TABLE #tableICSOApply"; selectSQL = string.Format(selectSQL, Location, ERPDB);
                    // Runs on the connectString connection, which holds ICSOApply and
                    // LANTAVIAExtension; ERP tables are reached through the database-name prefix.
                    LANTAVIAHelper.ExecuteDate(connectString, selectSQL);
                    }
                    catch (Exception ex)
                    {
                        log.Error(ex.ToString());
                    }
                }
            }
            catch (Exception ex)
            {
                // Catches failures outside the per-plant block, such as reading the connection
                // string or the plant list, which end the run for every plant.
                log.Error(ex.ToString());
            }
        }
    }
}
