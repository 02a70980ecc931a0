/*
 * Copies issue records from each work point's ERP database into ICSMOIssue by building and running
 * one SQL script per work point. Execute(context) takes a process-wide lock and calls Execute(),
 * which loads the work points and stages the changed issue lines in #TempRd. The script then
 * deletes local rows whose ERP detail line is gone, updates the rows that match and inserts the
 * new ones. Placeholders {0} (work point code) and {1} (ERP database name) stay in the text until
 * one string.Format just before execution.
 */
using Quartz;
using System;
using System.Data;
using System.Collections.Generic;
using System.Reflection;

namespace BrilaTro.FromERP.U8
{
    public class ICSICSMOIssue : IJob  
	{
        /// <summary>
        /// Static, so every instance of this job shares it and overlapping triggers in the same
        /// process run one at a time.
        /// </summary>
        private static object key = new object(); //静态成员  
        private static log4net.ILog log = log4net.LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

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
            // One try wraps the whole loop, so an exception on one work point ends this run for
            // the work points after it.
            try
            {
                string ConnectionString = LANTAVIAHelper.GetConnectString();
                string ProName = GetType().Namespace;

                foreach (DataRow drERP in LANTAVIAHelper.GetERPDB(ConnectionString).Rows)
                {
                    // A format template: formatting it with the work point code gives the ERP
                    // database name for {1}, e.g. a template X_{0} with code 01 gives X_01.
                    string ERPSql = LANTAVIAHelper.GetConfigString()["ERPDB"];//U8DB
                    string code = drERP["WorkPointCode"].ToString();
                    // Per-work-point key for LANTAVIAHelper.Time: the class name followed by the
                    // code.
                    string wpid = GetType().Name + code;
                    ERPSql = string.Format(ERPSql, code);

                    // Keeps documents with a non-empty cHandler whose modify time, or make time if
                    // never modified, is at or after @LastTime. The subquery in the
                    // mom_orderdetail join must yield at most one MoDId per line, or the statement
                    // fails. An empty #TempRd ends the batch at RETURN, which skips every step
                    // appended later.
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
                    // Runs before the later steps are appended; @LastTime is not declared in this
                    // text.
                    sql = LANTAVIAHelper.Time(ProName, wpid, code, sql, "#TempRd");

                            // IssueDetailIDs of this work point with no matching AutoID in the ERP
                            // detail table are staged in #tableICSMOIssue, then deleted.
                            sql=sql+@"--删除数据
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

                    Dictionary<string, string> ColumnUpdate = new Dictionary<string, string>();
                    ColumnUpdate.Add("IssueCode", "a.IssueCode");
                    ColumnUpdate.Add("Sequence", "a.Sequence");
                    ColumnUpdate.Add("SourceCode", "a.SourceCode");
                    ColumnUpdate.Add("SourceSequence", "a.SourceSequence");
                    ColumnUpdate.Add("WHCode", "a.WHCode");
                    ColumnUpdate.Add("Status", "a.Status");
                    ColumnUpdate.Add("InvCode", "a.InvCode");
                    ColumnUpdate.Add("Quantity", "a.Quantity");
                    ColumnUpdate.Add("Amount", "a.Amount");
                    ColumnUpdate.Add("Type", "a.Type");
                    ColumnUpdate.Add("Memo", "''");
                    ColumnUpdate.Add("CreateDateTime", "a.CreateDateTime");
                    ColumnUpdate.Add("CreatePerson", "a.CreatePerson");
                    ColumnUpdate.Add("IssueID", "a.IssueID");
                    ColumnUpdate.Add("IssueDetailID", "a.IssueDetailID");
                    ColumnUpdate.Add("ExtensionID", "''");
                    ColumnUpdate.Add("MUSER", "'job'");
                    ColumnUpdate.Add("MUSERNAME", "'job'");
                    ColumnUpdate.Add("WorkPoint", "'" + code + "'");
                    ColumnUpdate.Add("MTIME", "a.MTIME");
                    sql += @"
";
                    // Updates rows matched on IssueDetailID and work point with the map as it
                    // stands here, without ID and TransferQuantity, so those columns keep their
                    // stored values.
                    sql += LANTAVIAHelper.UpdateSQL("b", ColumnUpdate) + @" #TempRd a
                            INNER JOIN ICSMOIssue b ON a.IssueDetailID=b.IssueDetailID and a.WorkPoint=b.WorkPoint
                            WHERE a.WorkPoint='" + code + @"' ";
                    // Added after the update is built, so only inserted rows get a new GUID and
                    // TransferQuantity 0.
                    ColumnUpdate.Add("ID", "newid()");
                    ColumnUpdate.Add("TransferQuantity", "0");
                    sql += @"
";
                    // Inserts the #TempRd lines that have no row for the same IssueDetailID and
                    // work point.
                    sql += LANTAVIAHelper.InsertSQL("ICSMOIssue", ColumnUpdate) + @"  #TempRd a
                            LEFT JOIN ICSMOIssue b ON a.IssueDetailID=b.IssueDetailID and a.WorkPoint=b.WorkPoint
                            WHERE b.IssueDetailID IS NULL and a.WorkPoint='" + code + @"' ";
                    sql += @" DROP TABLE #TempRd  DROP TABLE #tableICSMOIssue";

                    // A single pass replaces every {0} and {1} in the script, including those
                    // inside the delete step; any other brace in the text would make it throw.
                    sql = string.Format(sql, code, ERPSql); 
                    LANTAVIAHelper.ExecuteDate(ConnectionString, sql);
                }

            }
            catch (Exception ex)
            {
                log.Error(ex.ToString());
            }
        }

    }
}
