/*
 * Mirrors outsourced material issue lines changed since the last run from each plant's ERP
 * database into ICSOIssue. For each plant, one script is built that fetches rows into #TempRd and
 * registers new attribute combinations in LANTAVIAExtension. It then deletes local lines whose ERP
 * detail row is gone, updates matching lines, inserts new ones and drops the temp tables. Every
 * step reads those temp tables, so the order matters and the script runs in one call. The plant
 * code and ERP database name fill {0} and {1} last.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;

namespace BrilaTro.FromERP
{
    /// <summary>
    /// Quartz job that copies outsourced material issue lines (rdrecord11/rdrecords11) from each
    /// plant's ERP database into ICSOIssue, registering any new LANTAVIAExtension combinations first.
    /// </summary>
    public class ICSOIssue : Quartz.IJob
    {
        /// <summary>
        /// Static, so overlapping triggers of this job class in one process wait for each other.
        /// </summary>
        static object key = new object();
        static log4net.ILog log = log4net.LogManager.GetLogger(System.Reflection.MethodBase.GetCurrentMethod().DeclaringType);
        /// <summary>
        /// Quartz entry point; exceptions are logged here and not rethrown to the scheduler.
        /// </summary>
        public void Execute(Quartz.IJobExecutionContext context)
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
        /// A failure for one plant is caught outside the loop, so the remaining plants are skipped
        /// until the next run.
        /// </summary>
        public void Execute()
        {
            try
            {
                string cnstr = LANTAVIAHelper.GetConnectString();
                string nameSpace = this.GetType().Namespace;

                DataTable WorkPoint = LANTAVIAHelper.GetERPDB(cnstr);

                foreach (DataRow drows in WorkPoint.Rows)
                {
                    // Re-read for each plant because erpDb is replaced by its formatted value just
                    // below; e.g. ERP_{0} with plant 02 gives ERP_02.
                    string erpDb = LANTAVIAHelper.GetConfigString()["ERPDB"];
                    string WorkPointCode = drows["WorkPointCode"].ToString();

                    // E.g. ICSOIssue with plant 02 gives ICSOIssue02, passed to Time.
                    string JobName = this.GetType().Name + WorkPointCode;

                    erpDb = string.Format(erpDb, WorkPointCode);

                    // Takes issues of type 委外发料 sourced from 委外订单 or 领料申请单 with an empty cHandler,
                    // changed at or after @LastTime. Only the first mom_orderdetail row (lowest
                    // SortSeq) of the order is taken, so each issue line appears once.
                    string sql = @"select 
                               a.cCode as IssueCode,
                               b.irowno as Sequence,
                               c.MoCode as SourceCode,
                               d.SortSeq as SourceSequence,
                               b.cInvCode as InvCode,
                               b.iQuantity as Quantity,
                               isnull(b.iNum,0) as Amount,
                               a.cWhCode as WHCode,
                               '1' as Type,
                               '1' as Status,
                               a.cMaker as CreatePerson,
                               a.dnmaketime as  CreateDateTime,
                               a.id as IssueID,
                               b.AutoID as IssueDetailID ,
                               ISNULL(a.dnmodifytime, a.dnmaketime) AS MTIME,
                               isnull(b.cItemCode,'') ProjectCode,isnull(b.cbatch,'') cBatch,'' version ,'' brand,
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
                                ,b.iOMoMID PickID ,b.iMaIDs AppLyDetailID
                               INTO  #TempRd
                               from {1}.dbo.rdrecord11 a
                               inner  join {1}.dbo.rdrecords11 b on a.ID=b.ID
                               LEFT JOIN {1}.dbo.Inventory inv ON b.cInvCode = inv.cInvCode
                               left join {1}.dbo.mom_order c on a.iproorderid=c.MoId
                               OUTER APPLY (SELECT TOP 1 od.SortSeq FROM {1}.dbo.mom_orderdetail od WHERE od.MoId=c.MoId ORDER BY od.SortSeq) d
                               where   ISNULL(a.cHandler , '')=''  and (a.cSource='委外订单' or a.cSource='领料申请单') and a.cBusType='委外发料' AND ISNULL(a.dnmodifytime, a.dnmaketime)>=@LastTime
                                 update #TempRd set Colspan=isNULL(ProjectCode,'')+'~'+isNULL(cBatch,'')+'~'+isNULL(Version,'')+'~'+isNULL(Brand,'')+'~'+isNULL(cFree1,'')+'~'+isnull(cFree2,'')+'~'+isnull(cFree3,'')+'~'+isnull(cFree4,'')+'~'+isnull(cFree5,'')+'~'+isnull(cFree6,'')+'~'+isnull(cFree7,'')+'~'+isnull(cFree8,'')+'~'+isnull(cFree9,'')+'~'+isnull(cFree10,'')
                                select distinct
                                Colspan,ProjectCode,cFree1,cFree2,cFree3,cFree4,cFree5,cFree6,cFree7,cFree8,cFree9,cFree10,WorkPoint,cBatch,version ,brand
                                INTO #TempExtension
                                from  #TempRd       
                                     
                                        IF NOT EXISTS(SELECT * FROM #TempRd)
                                        RETURN";


                    // Time is given the fetch script and the #TempRd name along with the
                    // namespace, job name and plant code. The script filters on @LastTime.
                    sql = LANTAVIAHelper.Time(nameSpace, JobName, WorkPointCode, sql, "#TempRd");

                    // ID takes a fresh NEWID(), MTIME the server time of this run, and MUSER and
                    // MUSERName the constant 'job'.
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
                    dic.Add("WorkPoint", "'" + WorkPointCode + "'");
                    // Inserts each Colspan key not yet in LANTAVIAExtension for this plant. The key has
                    // the same '~' layout as the Colspan built in the update above, so the joins
                    // further down find these rows.
                    sql += LANTAVIAHelper.InsertSQL("LANTAVIAExtension", dic) + @"#TempExtension a
                        LEFT JOIN LANTAVIAExtension b ON a.ProjectCode+'~'+a.cBatch+'~'+a.Version+'~'+a.Brand+'~'+a.cFree1+'~'+a.cFree2+'~'+a.cFree3+'~'+a.cFree4+'~'+a.cFree5+'~'+a.cFree6+'~'+a.cFree7+'~'+a.cFree8+'~'+a.cFree9+'~'+a.cFree10=b.Colspan and a.WorkPoint=b.WorkPoint
                        WHERE b.Colspan IS NULL";

                    // Removes this plant's issue lines whose IssueDetailID matches no rdrecords11
                    // AutoID, with no other condition. A NULL IssueDetailID is collected through
                    // ISNULL, but the IN test never matches NULL, so such rows are not deleted.
                    sql += @"--删除数据
                                --DELETE ICSOIssue where ISNULL(IssueDetailID,'') NOT IN ( SELECT autoID FROM {1}.dbo.rdrecords11 ) 

SELECT  a.IssueDetailID INTO #tableICSOIssue
FROM ICSOIssue a With(NoLock)
LEFT JOIN {1}.dbo.[rdrecords11] b With(NoLock) ON ISNULL(a.IssueDetailID,'')=b.AutoID
		WHERE a.WorkPoint='{0}' and b.AutoID IS NULL 

	DELETE ICSOIssue 
	WHERE WorkPoint='{0}' and  IssueDetailID IN ( SELECT IssueDetailID from #tableICSOIssue)

                                ";

                    // Newline separator so the next generated statement starts on its own line.
                    sql += @"
";

                    // Used first for the update, then extended for the insert. ID and
                    // IssueQuantity are added after the update is built, so they are set only when
                    // a row is created, and an existing IssueQuantity survives later updates.
                    Dictionary<string, string> dicf = new Dictionary<string, string>();
                    dicf.Add("IssueCode", "a.IssueCode"); dicf.Add("Sequence", "a.Sequence"); dicf.Add("SourceCode", "a.SourceCode");
                    dicf.Add("SourceSequence", "a.SourceSequence"); dicf.Add("InvCode", "a.InvCode");
                    dicf.Add("Quantity", "a.Quantity"); dicf.Add("Amount", "a.Amount"); dicf.Add("WHCode", "a.WHCode"); dicf.Add("Type", "a.Type");
                    dicf.Add("Status", "a.Status"); dicf.Add("CreatePerson", "a.CreatePerson"); dicf.Add("CreateDateTime", "a.CreateDateTime");
                    dicf.Add("IssueID", "a.IssueID");
                    dicf.Add("IssueDetailID", "a.IssueDetailID");
                    dicf.Add("PickID", "a.PickID");
                    dicf.Add("AppLyDetailID", "a.AppLyDetailID");
                    dicf.Add("ExtensionID", "c.ID");
                    dicf.Add("MUSER", "'job'");
                    dicf.Add("MUSERNAME", "'job'");
                    dicf.Add("WorkPoint", "'" + WorkPointCode + "'");
                    dicf.Add("MTIME", "a.MTIME");
                    sql += @"
";
                    // Rewrites every mapped column of lines already present for the same
                    // IssueDetailID and plant, including MTIME from the ERP change time. A line
                    // whose Colspan has no extension row is skipped by the inner join.
                    sql += LANTAVIAHelper.UpdateSQL("b", dicf) + @" #TempRd a
                            INNER JOIN ICSOIssue b ON a.IssueDetailID=b.IssueDetailID and a.WorkPoint=b.WorkPoint
                            inner join LANTAVIAExtension c on a.Colspan=c.Colspan  and a.WorkPoint=c.WorkPoint
                            WHERE a.WorkPoint='" + WorkPointCode + @"' ";
                    dicf.Add("ID", "newid()");
                    dicf.Add("IssueQuantity", "0");
                    sql += @"
";
                    // Inserts fetched lines with no row yet for that IssueDetailID and plant, with
                    // IssueQuantity at 0. This needs the extension rows inserted earlier to supply
                    // ExtensionID.
                    sql += LANTAVIAHelper.InsertSQL("ICSOIssue", dicf) + @"  #TempRd a
                            LEFT JOIN ICSOIssue b ON a.IssueDetailID=b.IssueDetailID and a.WorkPoint=b.WorkPoint
                            inner join LANTAVIAExtension c on a.Colspan=c.Colspan  and a.WorkPoint=c.WorkPoint
                            WHERE b.IssueDetailID IS NULL and a.WorkPoint='" + WorkPointCode + @"' 
                            ";
                    // Not reached when the empty-fetch RETURN fires.
                    sql += "DROP TABLE #TempRd";
                    sql += @"  DROP TABLE #TempExtension   DROP TABLE #tableICSOIssue";

                    // Replaces {0} and {1} throughout, including the helper-generated text, so no
                    // other brace may appear in the script.
                    sql = string.Format(sql, WorkPointCode, erpDb);


                    // One call per plant runs every step against the same temp tables.
                    LANTAVIAHelper.ExecuteDate(cnstr, sql);

                }
            }
            catch (Exception ex)
            {
                log.Error(ex.ToString());
            }
        }


    }
}
