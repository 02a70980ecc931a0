/*
 * Pulls material-requisition lines that come from outsourcing orders out of each workpoint's ERP
 * database and mirrors them into the local ICSOApply table. For every row from GetERPDB, Execute
 * builds one T-SQL script and runs it with ExecuteDate. The script stages changed ERP lines in
 * #TempPick and registers new attribute combinations in LANTAVIAExtension. It then deletes local
 * lines whose ERP detail row is gone, updates lines that already exist and inserts the rest, in
 * that order. The {0} and {1} placeholders stay open through all the concatenation and are filled
 * by one string.Format just before execution. Because of that order, the update and insert can
 * join the extension rows written earlier in the same script.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using Quartz;
using System.Data;
using log4net;
using Newtonsoft.Json.Linq;
using System.Net.Http;
using MySql.Data.MySqlClient;

namespace BrilaTro.FromERP.U8
{
    public class ICSOApply : IJob
    {
        /// <summary>
        /// Static, so every instance of this job class in the process shares one lock, and
        /// overlapping triggers wait for each other instead of running side by side.
        /// </summary>
        static object key = new object();
        static ILog log = LogManager.GetLogger(System.Reflection.MethodBase.GetCurrentMethod().DeclaringType);
        /// <summary>
        /// Quartz entry point. It logs start and end around Execute and writes any exception to the
        /// log without rethrowing, so the scheduler never sees a failed run.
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
        /// The try wraps the whole workpoint loop, so an exception in one workpoint's script is
        /// logged and the workpoints after it are not processed in this run.
        /// </summary>
        public void Execute()
        {
            try
            {
                string dbstr = LANTAVIAHelper.GetConnectString();

                string namespaceStr = this.GetType().Namespace;
                DataTable dt = LANTAVIAHelper.GetERPDB(dbstr);
                foreach (DataRow dr in dt.Rows)
                {
                    string dbname_erp = LANTAVIAHelper.GetConfigString()["ERPDB"];
                    string wp = dr["WorkPointCode"].ToString();

                    // Class name plus workpoint code, for example ICSOApply01 for workpoint 01, so
                    // each workpoint gets its own key in Time.
                    string dtablename = this.GetType().Name + wp;

                    // The ERPDB setting is a format pattern whose {0} takes the workpoint code, so
                    // each workpoint reads its own ERP database name.
                    dbname_erp = string.Format(dbname_erp, wp);
                    StringBuilder strSql = new StringBuilder();
                    // Stages vouchers that have a handler and whose source matches the fixed
                    // outsourcing-order text. The time compared with @LastTime is the verify time,
                    // or the modify time when there is no verify time, or the make time when
                    // neither is set. A free field cFreeN is kept only when the item's bFreeN flag
                    // is 1. Colspan joins project, batch, version, brand and the ten free fields
                    // with '~', so project P1 and batch B7 with everything else empty give P1~B7
                    // followed by twelve tildes. When nothing is staged, RETURN stops the script
                    // before any step appended below.
                    strSql.Append(@"   SELECT 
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
                                (case WHEN e.bFree1=1 THEN a.cFree1 ELSE '' END) as cFree1,
                                (case WHEN e.bFree2=1 THEN a.cFree2 ELSE '' END) as cFree2,
                                (case WHEN e.bFree3=1 THEN a.cFree3 ELSE '' END) as cFree3,
                                (case WHEN e.bFree4=1 THEN a.cFree4 ELSE '' END) as cFree4,
                                (case WHEN e.bFree5=1 THEN a.cFree5 ELSE '' END) as cFree5,
                                (case WHEN e.bFree6=1 THEN a.cFree6 ELSE '' END) as cFree6,
                                (case WHEN e.bFree7=1 THEN a.cFree7 ELSE '' END) as cFree7,
                                (case WHEN e.bFree8=1 THEN a.cFree8 ELSE '' END) as cFree8,
                                (case WHEN e.bFree9=1 THEN a.cFree9 ELSE '' END) as cFree9,
                                (case WHEN e.bFree10=1 THEN a.cFree10 ELSE '' END) as cFree10,CAST('' AS NVARCHAR(500)) as Colspan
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
                                        RETURN");
                    // Time receives the staging table name and this workpoint's key, and its
                    // returned text becomes the start of the script. @LastTime is not declared in
                    // the SQL built here, so it has to come from that text.
                    string strSql1 = LANTAVIAHelper.Time(namespaceStr, dtablename, wp, strSql.ToString(), "#TempPick");

                    // Keys are LANTAVIAExtension columns and values are SQL expressions over
                    // #TempExtension alias a. InsertSQL's text is followed directly by the source
                    // table. The LEFT JOIN keeps only Colspan values this workpoint does not yet
                    // have, so reruns add no duplicate keys.
                    Dictionary<string, string> head = new Dictionary<string, string>();
                    head.Add("ID", "NEWID()");
                    head.Add("BatchCode", "a.cBatch");
                    head.Add("version", "a.version");
                    head.Add("brand", "a.brand");
                    head.Add("ProjectCode", "a.ProjectCode");
                    head.Add("cFree1", "a.cFree1");
                    head.Add("cFree2", "a.cFree2");
                    head.Add("cFree3", "a.cFree3");
                    head.Add("cFree4", "a.cFree4");
                    head.Add("cFree5", "a.cFree5");
                    head.Add("cFree6", "a.cFree6");
                    head.Add("cFree7", "a.cFree7");
                    head.Add("cFree8", "a.cFree8");
                    head.Add("cFree9", "a.cFree9");
                    head.Add("cFree10", "a.cFree10");
                    head.Add("Colspan", "a.Colspan");
                    head.Add("MTIME", "GETDATE()");
                    head.Add("MUSER", "'job'");
                    head.Add("MUSERName", "'job'");
                    head.Add("WorkPoint", "'" + wp + "'");
                    strSql1 += LANTAVIAHelper.InsertSQL("LANTAVIAExtension", head) + @"#TempExtension a
                        LEFT JOIN LANTAVIAExtension b ON a.Colspan=b.Colspan  and a.WorkPoint=b.WorkPoint
                        WHERE b.Colspan IS NULL";


                    // Removes this workpoint's local lines whose ApplyDetailID no longer matches
                    // any AutoID in the ERP detail table. The LEN check leaves lines with an empty
                    // ApplyDetailID alone.
                    strSql1 += @"--删除数据
                               -- DELETE ICSOApply WHERE ApplyID NOT IN (SELECT ApplyID FROM {1}.dbo.[MaterialAppVouchs]) AND LEN(ApplyID)>0
SELECT  a.ApplyDetailID INTO #tableICSOApply
FROM ICSOApply a With(NoLock)
LEFT JOIN {1}.dbo.[MaterialAppVouchs] b With(NoLock) ON a.ApplyDetailID=b.AutoID
		WHERE a.WorkPoint='{0}' and b.AutoID IS NULL   AND LEN(a.ApplyDetailID)>0

	DELETE ICSOApply 
	WHERE WorkPoint='{0}' and  ApplyDetailID IN ( SELECT ApplyDetailID from #tableICSOApply)

                                ";

                    // Matched on ApplyDetailID and workpoint. ExtensionID comes from the
                    // LANTAVIAExtension row with the same Colspan, which the extension insert
                    // above makes sure exists. Type is a fixed text and Amount is always 0.
                    Dictionary<string, string> head1 = new Dictionary<string, string>();
                    head1.Add("ApplyCode", "a.ApplyCode");
                    head1.Add("Sequence", "a.Sequence");
                    head1.Add("SourceCode", "a.SourceCode");
                    head1.Add("SourceSequence", "a.SourceSequence");
                    head1.Add("InvCode", "a.InvCode");
                    head1.Add("Quantity", "a.Quantity");
                    head1.Add("Amount", "0");
                    head1.Add("WHCode", "a.WHCode");
                    head1.Add("Type", "'领料'");
                    head1.Add("Status", "a.Status");
                    head1.Add("CreatePerson", "a.CreatePerson");
                    head1.Add("CreateDateTime", "a.CreateDateTime");
                    head1.Add("ApplyID", "a.ApplyID");
                    head1.Add("ApplyDetailID", "a.ApplyDetailID");
                    head1.Add("ExtensionID", "c.ID");
                    head1.Add("MUSER", "'job'");
                    head1.Add("MUSERName", "'job'");
                    head1.Add("MTIME", "a.MTIME");
                    head1.Add("WorkPoint", "'" + wp + "'");
                    strSql1 += LANTAVIAHelper.UpdateSQL("b", head1) + @" #TempPick a
                            INNER JOIN ICSOApply b ON a.ApplyDetailID=b.ApplyDetailID  and a.WorkPoint=b.WorkPoint
                            inner join LANTAVIAExtension c on a.Colspan=c.Colspan   and a.WorkPoint=c.WorkPoint
                            WHERE a.WorkPoint='" + wp + "' ";

                    // Added only after UpdateSQL has been built, so NEWID() is generated just for
                    // new lines and IssueQuantity is written only on first insert. Adding them
                    // before the update would give existing lines new IDs on every run.
                    head1.Add("ID", "NEWID()");
                    head1.Add("IssueQuantity", "a.IssueQuantity");
                    // Inserts staged lines that have no local row for this workpoint (b.ID IS
                    // NULL).
                    strSql1 += LANTAVIAHelper.InsertSQL("ICSOApply", head1) + @"  #TempPick a
                            LEFT JOIN ICSOApply b ON a.ApplyDetailID=b.ApplyDetailID  and a.WorkPoint=b.WorkPoint
                            inner join LANTAVIAExtension c on a.Colspan=c.Colspan   and a.WorkPoint=c.WorkPoint
                            WHERE b.ID IS NULL and a.WorkPoint='" + wp + @"' 
                            ";

                    // These drops run only when the script gets past the RETURN in the staging
                    // part.
                    strSql1 += " DROP TABLE #TempPick ";
                    strSql1 += @"  DROP TABLE #TempExtension  DROP TABLE #tableICSOApply";
                    // Fills {0} with the workpoint code and {1} with the ERP database name across
                    // the whole script, including the text from Time and the helpers. A literal
                    // brace anywhere in it would make Format throw, and the catch below would log
                    // it.
                    strSql1 = string.Format(strSql1, wp, dbname_erp);
                    LANTAVIAHelper.ExecuteDate(dbstr, strSql1);
                }
            }

            catch (Exception ex)
            {
                log.Error(ex.ToString());
            }
        }
    }
}
