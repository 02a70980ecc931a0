/*
 * Copies material-issue lines whose document has a non-empty cHandler from each plant's ERP
 * database into ICSMOIssue, as a Quartz job. Execute(context) takes a class-wide lock and calls
 * the parameterless Execute. That method reads the plant list and builds one SQL batch per plant.
 * Each batch stages recent lines in #TempRd, deletes rows whose ERP detail line is gone, updates
 * matched rows and inserts the rest. The {0} and {1} placeholders are filled with the plant code
 * and the ERP database name just before the batch runs.
 */
using System;
using System.ComponentModel.Design;
using System.Data;
using BrilaTro.Frame.Data.Entity;
using Quartz;


namespace BrilaTro.FromERP
{
    /// <summary>
    /// 配料用料
    /// </summary>
    public class ICSICSMOIssue : IJob
    {
        /// <summary>
        /// Per-class lock. The ICSMOIssue job writes to the same table but locks its own key, so
        /// the two jobs can run at the same time.
        /// </summary>
        static object key = new object();
        static log4net.ILog log = log4net.LogManager.GetLogger(System.Reflection.MethodBase.GetCurrentMethod().DeclaringType);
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

        public void Execute()
        {
            try
            {
                string connectString = LANTAVIAHelper.GetConnectString();


                string NameSpace = this.GetType().Namespace;
                DataTable configTable = LANTAVIAHelper.GetERPDB(connectString);
                // The only catch is outside this loop, so an exception for one plant skips every
                // plant after it in the same run.
                foreach (DataRow configRow in configTable.Rows)
                {
                    string configstr = LANTAVIAHelper.GetConfigString()["ERPDB"];
                    string workpoint = configRow["WorkPointCode"].ToString();
                    // Class name plus plant code, so each plant passes its own job name to
                    // LANTAVIAHelper.Time.
                    string jobName = this.GetType().Name + workpoint;
                    // The ERPDB setting may contain {0}. A setting of X_{0} with plant P1 gives
                    // X_P1, which later fills every {1} in the batch.
                    configstr = string.Format(configstr, workpoint);
                    // Keeps lines whose cHandler is non-empty, the opposite of the ICSMOIssue
                    // job's filter, and copies Type and Status straight from bredvouch and
                    // iverifystate. @LastTime is not declared in this text. An empty #TempRd ends
                    // the batch at RETURN, so nothing appended later runs.
                    string sql = @"select 
                               a.cCode as IssueCode,
                               b.irowno as Sequence,
                               c.MoCode as SourceCode,
                               d.SortSeq as SourceSequence,
                               b.cInvCode as InvCode,
                               b.iQuantity as Quantity,
                               b.iNum as Amount,
                               a.cWhCode as WHCode,
                               a.bredvouch as Type,
                               a.iverifystate as Status,
                               a.cMaker as CreatePerson,
                               a.dnmaketime as  CreateDateTime,
                               a.id as IssueID,
                               b.AutoID as IssueDetailID ,
                               ISNULL(a.dnmodifytime, a.dnmaketime) AS MTIME
                                      ,  '{0}' as WorkPoint       
                               INTO  #TempRd
                               from {1}.dbo.rdrecord11 a
                               inner  join {1}.dbo.rdrecords11 b on a.ID=b.ID
                               left join {1}.dbo.mom_order c on a.iproorderid=c.MoId
                               left JOIN {1}.dbo.mom_orderdetail d ON c.MoId=d.MoId AND d.MoDId=(SELECT m.MoDId FROM {1}.dbo.mom_moallocate m WHERE m.AllocateId=b.iMPoIds)
                               where   ISNULL(a.cHandler , '')<>''  AND ISNULL(a.dnmodifytime, a.dnmaketime)>=@LastTime
                                      
                                     
                                        IF NOT EXISTS(SELECT * FROM #TempRd)
                                        RETURN";
                    // The returned text replaces sql, and every later statement is appended to it.
                    sql = LANTAVIAHelper.Time(NameSpace, jobName, workpoint, sql, "#TempRd");
                    // Covers all of this plant's rows, not just the @LastTime window. ISNULL on
                    // both sides lets rows with a NULL IssueDetailID be collected and deleted by
                    // the same rule.
                    sql += @"--删除数据
                                --DELETE ICSMOIssue where ISNULL(IssueDetailID,'') NOT IN ( SELECT autoID FROM {1}.dbo.rdrecords11 ) 

SELECT  ISNULL(a.IssueDetailID,'') IssueDetailID INTO #tableICSMOIssue
FROM ICSMOIssue a With(NoLock)
LEFT JOIN {1}.dbo.[rdrecords11] b With(NoLock) ON ISNULL(a.IssueDetailID,'')=b.autoID
		WHERE a.WorkPoint='{0}' and b.autoID IS NULL     

	DELETE ICSMOIssue 
	WHERE WorkPoint='{0}' and  ISNULL(IssueDetailID,'') IN ( SELECT IssueDetailID from #tableICSMOIssue)

                                ";
                    sql += @"
";

                    // Column-to-expression map passed first to UpdateSQL and then, with two more
                    // entries, to InsertSQL. Dictionary.Add throws if a key is repeated.
                    System.Collections.Generic.Dictionary<string, string> sets = new System.Collections.Generic.Dictionary<string, string>();
                    sets.Add("IssueCode", "a.IssueCode");
                    sets.Add("Sequence", "a.Sequence");
                    sets.Add("SourceCode", "a.SourceCode");
                    sets.Add("SourceSequence", "a.SourceSequence");
                    sets.Add("WHCode", "a.WHCode");
                    sets.Add("Status", "a.Status");
                    sets.Add("InvCode", "a.InvCode");
                    sets.Add("Quantity", "a.Quantity");
                    sets.Add("Amount", "a.Amount");
                    sets.Add("Type", "a.Type");
                    sets.Add("CreateDateTime", "a.CreateDateTime");
                    sets.Add("CreatePerson", "a.CreatePerson");
                    sets.Add("IssueID", "a.IssueID");
                    sets.Add("IssueDetailID", "a.IssueDetailID");
                    // No extension row is linked by this job, so ExtensionID is written as an
                    // empty string on both update and insert.
                    sets.Add("ExtensionID", "''");
                    sets.Add("MUSER", "'job'");
                    sets.Add("MUSERNAME", "'job'");
                    sets.Add("WorkPoint", "'" + workpoint + "'");
                    sets.Add("MTIME", "a.MTIME");
                    sql += "\r\n";
                    sql += LANTAVIAHelper.UpdateSQL("b", sets) + @" #TempRd a
                            INNER JOIN ICSMOIssue b ON a.IssueDetailID=b.IssueDetailID and a.WorkPoint=b.WorkPoint
                            WHERE a.WorkPoint='" + workpoint + "' ";
                    // Added only after the update text is built, so existing rows keep their ID
                    // and IssueQuantity, while new rows get a GUID and 0.
                    sets.Add("ID", "newid()");
                    sets.Add("IssueQuantity", "0");
                    sql += "\r\n";
                    // Inserts only staged lines that have no row for the same IssueDetailID and
                    // plant, so re-reading the same window adds no duplicates.
                    sql += LANTAVIAHelper.InsertSQL("ICSMOIssue", sets) + @"  #TempRd a
                            LEFT JOIN ICSMOIssue b ON a.IssueDetailID=b.IssueDetailID and a.WorkPoint=b.WorkPoint
                            WHERE b.IssueDetailID IS NULL and a.WorkPoint='" + workpoint + "' ";
                    // Reached only when #TempRd had rows, because the RETURN above ends the batch
                    // otherwise.
                    sql += @" DROP TABLE #TempRd  DROP TABLE #tableICSMOIssue";
                    // Formats the whole batch, helper output included, so any literal brace in sql
                    // has to be doubled or Format throws.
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
