/*
 * Copies recent material-issue lines from each plant's ERP database into ICSMOIssue as a Quartz
 * job. Execute(context) serialises runs behind a static lock and calls the parameterless Execute.
 * That method reads the plant list and builds one SQL batch per plant. Each batch stages ERP rows
 * in #TempRd and adds any unseen batch and attribute combinations to LANTAVIAExtension. It then deletes
 * ICSMOIssue rows whose ERP detail line is gone, updates matching rows and inserts new ones linked
 * to their LANTAVIAExtension ID. The batch is written with {0} and {1} placeholders, which are filled
 * with the plant code and ERP database name just before it runs.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Data;
using System.Reflection;
using Quartz;

namespace BrilaTro.FromERP
{
    public class ICSMOIssue : IJob
    {


        /// <summary>
        /// Static lock object shared by every instance of this job class, so two runs of this job
        /// in one process never overlap; the other job classes lock their own keys and can run
        /// alongside it.
        /// </summary>
        private static object key = new object();

        private static readonly log4net.ILog log = log4net.LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);
        /// <summary>
        /// Quartz entry point: runs the whole sync under the class lock, between start and end log
        /// markers.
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
                // Exceptions are logged and not rethrown, so Quartz always sees the run as
                // completed.
                log.Error(ex.ToString());
            }


        }

        /// <summary>
        /// Can also be called directly, but it takes no lock itself, so only calls made through
        /// Execute(context) are kept from overlapping.
        /// </summary>
        public void Execute()
        {
            try
            {
                string connstr = LANTAVIAHelper.GetConnectString();
                // Holds the namespace string; it is used only as the first argument to
                // LANTAVIAHelper.Time.
                string nameSpace = this.GetType().Namespace;

                // One row per plant; each row's WorkPointCode drives its own batch in the loop
                // below.
                DataTable dtw = LANTAVIAHelper.GetERPDB(connstr);

                foreach (DataRow row in dtw.Rows)
                {
                    try
                    {
                    // Any {0} in the ERPDB setting is replaced by the plant code on the next
                    // lines, so each plant can point at its own ERP database.
                    string erpdb = LANTAVIAHelper.GetConfigString()["ERPDB"];
                    string WorkPointCode = row["WorkPointCode"].ToString();
                    // Class name followed by the plant code, so each plant passes a distinct job
                    // name to LANTAVIAHelper.Time.
                    string jobName = this.GetType().Name + WorkPointCode;
                    erpdb = string.Format(erpdb, WorkPointCode);
                    // Stages issue lines changed since @LastTime into #TempRd, keeping only
                    // documents with an empty cHandler whose cSource and cBusType match the given
                    // text values. A free attribute is copied only when the item's bFreeN flag is
                    // 1, otherwise it becomes '', and a missing Inventory row also yields ''.
                    // Colspan joins fourteen fields with '~': an empty project, batch B1 and
                    // everything else empty gives '~B1' followed by twelve tildes. When #TempRd is
                    // empty, RETURN ends the batch so nothing appended later runs.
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
                                        ,'{0}' as WorkPoint
                                ,b.iMPoIds PickID ,b.iMaIDs AppLyDetailID
                               INTO  #TempRd
                               from {1}.dbo.rdrecord11 a
                               inner  join {1}.dbo.rdrecords11 b on a.ID=b.ID
                               LEFT JOIN {1}.dbo.Inventory inv ON b.cInvCode = inv.cInvCode
                               left join {1}.dbo.mom_order c on a.iproorderid=c.MoId
                               left JOIN {1}.dbo.mom_orderdetail d ON c.MoId=d.MoId AND d.MoDId=(SELECT m.MoDId FROM {1}.dbo.mom_moallocate m WHERE m.AllocateId=b.iMPoIds)
                               where   ISNULL(a.cHandler , '')='' and (a.cSource='生产订单' or a.cSource='领料申请单') and a.cBusType='领料' AND ISNULL(a.dnmodifytime, a.dnmaketime)>=@LastTime
                                 update #TempRd set Colspan=isNULL(ProjectCode,'')+'~'+isNULL(cBatch,'')+'~'+isNULL(Version,'')+'~'+isNULL(Brand,'')+'~'+isNULL(cFree1,'')+'~'+isnull(cFree2,'')+'~'+isnull(cFree3,'')+'~'+isnull(cFree4,'')+'~'+isnull(cFree5,'')+'~'+isnull(cFree6,'')+'~'+isnull(cFree7,'')+'~'+isnull(cFree8,'')+'~'+isnull(cFree9,'')+'~'+isnull(cFree10,'')
                                select distinct
                                Colspan,ProjectCode,cFree1,cFree2,cFree3,cFree4,cFree5,cFree6,cFree7,cFree8,cFree9,cFree10,WorkPoint,cBatch,version ,brand
                                INTO #TempExtension
                                from  #TempRd       
                                     
                                        IF NOT EXISTS(SELECT * FROM #TempRd)
                                        RETURN";
                    // Hands the staging text to LANTAVIAHelper.Time together with the per-plant job
                    // name and the staging table name; the returned text replaces sql, and every
                    // later statement is appended to it.
                    sql = LANTAVIAHelper.Time(nameSpace, jobName, WorkPointCode,
                                   sql, "#TempRd");


                    // Maps LANTAVIAExtension columns to SQL expressions over alias a of #TempExtension;
                    // keys must stay unique because Dictionary.Add throws on a repeated key.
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
                    // Extension rows are stamped with the database server's current time, while
                    // issue rows carry the ERP time.
                    extension.Add("MTIME", "GETDATE()");
                    extension.Add("MUSER", "'job'");
                    extension.Add("MUSERName", "'job'");

                    // The plant code is embedded here as a quoted literal instead of going through
                    // the {0} placeholder.
                    extension.Add("WorkPoint", "'" + WorkPointCode + "'");

                    // Inserts only the combinations not yet present for this plant. The LEFT JOIN
                    // rebuilds the same '~' key from the staged fields, which are already
                    // non-null, and WHERE b.Colspan IS NULL keeps the unmatched ones. This step
                    // must come before the ICSMOIssue update and insert, because their inner join
                    // on Colspan would otherwise drop lines that have a new combination.
                    sql += LANTAVIAHelper.InsertSQL("LANTAVIAExtension", extension) +
                        @"#TempExtension a
                        LEFT JOIN LANTAVIAExtension b ON a.ProjectCode+'~'+a.cBatch+'~'+a.Version+'~'+a.Brand+'~'+a.cFree1+'~'+a.cFree2+'~'+a.cFree3+'~'+a.cFree4+'~'+a.cFree5+'~'+a.cFree6+'~'+a.cFree7+'~'+a.cFree8+'~'+a.cFree9+'~'+a.cFree10=b.Colspan   and a.WorkPoint=b.WorkPoint
                        WHERE b.Colspan IS NULL";
                    // Removes this plant's ICSMOIssue rows whose IssueDetailID has no matching
                    // rdrecords11 AutoID in the ERP database, across all dates rather than just
                    // the @LastTime window. It only runs when the window produced rows.
                    sql += @"--删除数据
                               -- DELETE ICSMOIssue where ISNULL(IssueDetailID,'') NOT IN ( SELECT autoID FROM {1}.dbo.rdrecords11 ) 

SELECT  ISNULL(a.IssueDetailID,'') IssueDetailID INTO #tableICSMOIssue
FROM ICSMOIssue a With(NoLock)
LEFT JOIN {1}.dbo.[rdrecords11] b With(NoLock) ON ISNULL(a.IssueDetailID,'')=b.autoID
		WHERE a.WorkPoint='{0}' and b.autoID IS NULL 

	DELETE ICSMOIssue 
	WHERE WorkPoint='{0}' and  IssueDetailID IN ( SELECT IssueDetailID from #tableICSMOIssue)

                                ";



                    sql += "\r\n";

                    // Column map shared by the ICSMOIssue update and insert; entries added after
                    // UpdateSQL is called reach only the insert.
                    Dictionary<string, string> dic = new Dictionary<string, string>();

                    dic.Add("IssueCode", "a.IssueCode");
                    dic.Add("Sequence", "a.Sequence");
                    dic.Add("SourceCode", "a.SourceCode");
                    dic.Add("SourceSequence", "a.SourceSequence");
                    dic.Add("InvCode", "a.InvCode");
                    dic.Add("Quantity", "a.Quantity");
                    dic.Add("Amount", "a.Amount");
                    dic.Add("WHCode", "a.WHCode");
                    dic.Add("Type", "a.Type");
                    dic.Add("Status", "a.Status");
                    dic.Add("CreatePerson", "a.CreatePerson");
                    dic.Add("CreateDateTime", "a.CreateDateTime");
                    dic.Add("IssueID", "a.IssueID");
                    dic.Add("IssueDetailID", "a.IssueDetailID");

                    dic.Add("PickID", "a.PickID");
                    dic.Add("AppLyDetailID", "a.AppLyDetailID");

                    // Links each line to the LANTAVIAExtension row with the same Colspan and plant,
                    // through alias c.
                    dic.Add("ExtensionID", "c.ID");
                    dic.Add("MUSER", "'job'");
                    dic.Add("MUSERNAME", "'job'");
                    dic.Add("WorkPoint", "'" + WorkPointCode + "'");
                    // MTIME copies the ERP modify time, falling back to the make time, rather than
                    // the current time.
                    dic.Add("MTIME", "a.MTIME");
                    sql += "\r\n";

                    // Updates existing rows (alias b) matched on IssueDetailID and plant,
                    // refreshing every mapped column, ExtensionID included.
                    sql += LANTAVIAHelper.UpdateSQL("b", dic) + @" #TempRd a
                            INNER JOIN ICSMOIssue b ON a.IssueDetailID=b.IssueDetailID   and a.WorkPoint=b.WorkPoint
                            inner join LANTAVIAExtension c on a.Colspan=c.Colspan    and a.WorkPoint=c.WorkPoint
                            WHERE a.WorkPoint='" + WorkPointCode + @"' ";

                    // Added only after the update text is built, so updates keep a row's ID and
                    // IssueQuantity, while new rows get a fresh GUID and 0.
                    dic.Add("ID", "newid()");
                    dic.Add("IssueQuantity", "0");
                    sql += "\r\n";
                    // Inserts staged lines that have no ICSMOIssue row for the same IssueDetailID
                    // and plant; the inner join on LANTAVIAExtension means a line is inserted only if
                    // its combination exists there.
                    sql += LANTAVIAHelper.InsertSQL("ICSMOIssue", dic) +
                             @"  #TempRd a
                            LEFT JOIN ICSMOIssue b ON a.IssueDetailID=b.IssueDetailID   and a.WorkPoint=b.WorkPoint
                            inner join LANTAVIAExtension c on a.Colspan=c.Colspan    and a.WorkPoint=c.WorkPoint
                            WHERE b.IssueDetailID IS NULL and a.WorkPoint='" + WorkPointCode + @"' 
                            ";

                    // Drops the three temp tables at the end of the batch; this is reached only
                    // when #TempRd had rows.
                    sql += " DROP TABLE #TempRd ";
                    sql += "  DROP TABLE #TempExtension   DROP TABLE #tableICSMOIssue";

                    // Fills {0} with the plant code and {1} with the ERP database name across the
                    // whole batch, helper output included, so any literal brace added to sql must
                    // be doubled.
                    sql = string.Format(sql, WorkPointCode, erpdb);
                    // Runs the composed batch on the connstr connection, where ICSMOIssue and
                    // LANTAVIAExtension live; ERP tables are reached through the database prefix.
                    LANTAVIAHelper.ExecuteDate(connstr, sql);
                    }
                    catch (Exception ex)
                    {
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
