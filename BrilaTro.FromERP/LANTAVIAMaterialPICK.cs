/*
 * Copies approved production issue documents from each work point's ERP database into ICSMOApply,
 * as a scheduled Quartz job. Execute(context) serializes runs and logs around them. Execute()
 * loops over the work points returned by LANTAVIAHelper.GetERPDB. For each work point it builds
 * one SQL batch that stages changed ERP issue lines, adds any missing LANTAVIAExtension rows,
 * deletes local rows whose ERP line is gone, updates matched rows, inserts new ones, and then runs
 * the batch.
 */
using log4net;
using Quartz;
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
namespace BrilaTro.FromERP
{
    /// <summary>
    /// 领料申请单
    /// </summary>
    public class LANTAVIAMaterialPICK : IJob
    {
        #region Fields

        /// <summary>
        /// Static, so the lock in Execute(context) serializes runs across every instance of this
        /// job in the process, not just one object.
        /// </summary>
        private static object key = new object();

        private static ILog log = LogManager.GetLogger(System.Reflection.MethodBase.GetCurrentMethod().DeclaringType);

        #endregion

        #region Methods

        /// <summary>
        /// Quartz entry point; catches and logs every exception so nothing propagates back to the
        /// scheduler.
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
        /// Each work point gets its own try block, so an error for one is logged and the loop
        /// continues with the next.
        /// </summary>
        public void Execute()
        {
            try
            {
                string connectStr = LANTAVIAHelper.GetConnectString();
                string nameSpace = GetType().Namespace;
                DataTable erp = LANTAVIAHelper.GetERPDB(connectStr);
                foreach (DataRow row in erp.Rows)
                {
                    try
                    {
                    // Read inside the loop because erpDBName is overwritten with the formatted
                    // name below, and each row needs the unformatted template.
                    string erpDBName = LANTAVIAHelper.GetConfigString()["ERPDB"];
                    // The work point code ends up in two places: the ERP database name and, with
                    // its quotes doubled, the SQL literals compared with H.Code and WorkPoint.
                    string workPointCode = row["WorkPointCode"].ToString();
                    // Appending the work point gives each work point its own job name when it is
                    // passed to LANTAVIAHelper.Time.
                    string jobName = GetType().Name + workPointCode;
                    string workPointSql = workPointCode.Replace("'", "''");

                    // The ERPDB setting is a format string, so a template "ERP_{0}" with work
                    // point "01" becomes "ERP_01". This value later fills {1} in the batch.
                    erpDBName = string.Format(erpDBName, workPointCode);
                    // Stages only approved issue documents (IssueType 0 or 3, DocState 3) whose
                    // line was created or modified at or after @LastTime. Colspan is then filled
                    // with the tilde-joined key of 14 fields. For example, ProjectCode "P1" and
                    // cBatch "L7" with every other field empty gives "P1~L7" followed by twelve
                    // tildes. If nothing was staged, RETURN ends the whole batch, so every
                    // statement appended later is skipped too.
                    string sql = @"select 
                               A.DocNo as ApplyCode,
                               B.LineNum as Sequence,
                               CASE WHEN A.IssueType=0 OR A.IssueType=3 THEN C.DocNo WHEN A.IssueType=1 THEN E.DocNo END as SourceCode,
                               CASE WHEN A.IssueType=0 OR A.IssueType=3 THEN 1 WHEN A.IssueType=1 THEN D.LineNum END as SourceSequence,
                               F.Code as InvCode,
                               B.IssuedQty as Quantity,
                               0 as Amount,
                               G.Code as WHCode,
                               CASE WHEN A.IssueType=0 THEN '1' WHEN A.IssueType=1 THEN '2' END as Type,
                               '2' as Status,
                               A.CreatedBy as CreatePerson,
                               A.CreatedOn as  CreateDateTime,
                               A.ID as ApplyID,
                               B.ID as ApplyDetailID ,
                               ISNULL(B.ModifiedOn,B.CreatedOn) AS MTIME,
                               isnull(I.Code,'') ProjectCode,isnull(B.LotNo,'') cBatch,'' version ,'' brand,
                                '' as cFree1,
                                '' as cFree2,
                                '' as cFree3,
                                '' as cFree4,
                                '' as cFree5,
                                '' as cFree6,
                                '' as cFree7,
                                '' as cFree8,
                                '' as cFree9,
                                '' as cFree10,CAST('' AS NVARCHAR(500)) as Colspan
                                ,H.Code as WorkPoint
                                ,B.MOPick PickID
                               INTO  #TempPick
                               from {1}.dbo.MO_IssueDoc A
                               LEFT JOIN {1}.dbo.MO_IssueDocLine B ON IssueDoc=A.ID
                               LEFT JOIN {1}.dbo.MO_MO C ON C.ID=B.MO
                               LEFT JOIN {1}.dbo.MO_IssueDocLine D ON D.ID=B.SourceIssueDocLine
                               LEFT JOIN {1}.dbo.MO_IssueDoc E ON E.ID=D.IssueDoc
                               LEFT JOIN {1}.dbo.CBO_ItemMaster F ON F.ID=B.Item
                               LEFT JOIN {1}.dbo.CBO_Wh G ON G.ID=B.Wh
                               LEFT JOIN {1}.dbo.Base_Organization H ON H.ID=A.Org
                               LEFT JOIN {1}.dbo.CBO_Project I ON I.ID=B.Project
                               where (A.IssueType=0 OR A.IssueType=3) AND A.DocState=3 AND H.Code='{0}' AND ISNULL(B.ModifiedOn,B.CreatedOn)>=@LastTime
                                 
                                update #TempPick set Colspan=isNULL(ProjectCode,'')+'~'+isNULL(cBatch,'')+'~'+isNULL(Version,'')+'~'+isNULL(Brand,'')+'~'+isNULL(cFree1,'')+'~'+isnull(cFree2,'')+'~'+isnull(cFree3,'')+'~'+isnull(cFree4,'')+'~'+isnull(cFree5,'')+'~'+isnull(cFree6,'')+'~'+isnull(cFree7,'')+'~'+isnull(cFree8,'')+'~'+isnull(cFree9,'')+'~'+isnull(cFree10,'')
                                select distinct
                                Colspan,ProjectCode,cFree1,cFree2,cFree3,cFree4,cFree5,cFree6,cFree7,cFree8,cFree9,cFree10,WorkPoint,cBatch,version ,brand
                                INTO #TempExtension
                                from  #TempPick     

                                        IF NOT EXISTS(SELECT * FROM #TempPick)
                                        RETURN";
                    // The staging SQL is passed to LANTAVIAHelper.Time with the per-work-point job
                    // name and "#TempPick" before any further statements are appended.
                    sql = LANTAVIAHelper.Time(nameSpace, jobName, workPointCode, sql, "#TempPick");
                    // Column-to-expression map for inserting extension rows. Keys are target
                    // columns and values are SQL expressions over #TempExtension aliased as a.
                    Dictionary<string, string> MOApplyExtension = new Dictionary<string, string>();
                    MOApplyExtension.Add("ID", "NEWID()");
                    MOApplyExtension.Add("BatchCode", "a.cBatch");
                    MOApplyExtension.Add("version", "a.version");
                    MOApplyExtension.Add("brand", "a.brand");
                    MOApplyExtension.Add("ProjectCode", "a.ProjectCode");
                    MOApplyExtension.Add("cFree1", "a.cFree1");
                    MOApplyExtension.Add("cFree2", "a.cFree2");
                    MOApplyExtension.Add("cFree3", "a.cFree3");
                    MOApplyExtension.Add("cFree4", "a.cFree4");
                    MOApplyExtension.Add("cFree5", "a.cFree5");
                    MOApplyExtension.Add("cFree6", "a.cFree6");
                    MOApplyExtension.Add("cFree7", "a.cFree7");
                    MOApplyExtension.Add("cFree8", "a.cFree8");
                    MOApplyExtension.Add("cFree9", "a.cFree9");
                    MOApplyExtension.Add("cFree10", "a.cFree10");
                    MOApplyExtension.Add("Colspan", "a.Colspan");
                    // The extension row is stamped with the server time of the sync, unlike
                    // ICSMOApply, which takes MTIME from the ERP line.
                    MOApplyExtension.Add("MTIME", "GETDATE()");
                    MOApplyExtension.Add("MUSER", "'job'");
                    MOApplyExtension.Add("MUSERName", "'job'");
                    MOApplyExtension.Add("WorkPoint", "'" + workPointSql + "'");
                    // Inserts only extension key combinations not yet stored for this work point.
                    // This must run before the ICSMOApply statements, because they inner-join
                    // LANTAVIAExtension and would drop lines that have no extension row.
                    sql += LANTAVIAHelper.InsertSQL("LANTAVIAExtension", MOApplyExtension) + @"#TempExtension a
                        LEFT JOIN LANTAVIAExtension b ON a.ProjectCode+'~'+a.cBatch+'~'+a.Version+'~'+a.Brand+'~'+a.cFree1+'~'+a.cFree2+'~'+a.cFree3+'~'+a.cFree4+'~'+a.cFree5+'~'+a.cFree6+'~'+a.cFree7+'~'+a.cFree8+'~'+a.cFree9+'~'+a.cFree10=b.Colspan  and a.WorkPoint=b.WorkPoint
                        WHERE b.Colspan IS NULL";
                    // Collects the local rows for this work point whose ApplyDetailID no longer
                    // matches any ERP MO_IssueDocLine, then deletes them.
                    sql = sql + @"--删除数据
                              --  DELETE ICSMOApply WHERE ApplyDetailID  IN (SELECT ApplyDetailID FROM ICSMOApply a left join {1}.dbo.MaterialAppVouchs b on a.ApplyDetailID=b.AutoID where b.AutoID is null) AND LEN(ApplyDetailID)>0

SELECT  a.ApplyDetailID INTO #tableICSMOApply
FROM ICSMOApply a With(NoLock)
LEFT JOIN {1}.dbo.[MO_IssueDocLine] b With(NoLock) ON a.ApplyDetailID=b.ID
		WHERE a.WorkPoint='{0}' and b.ID IS NULL

	DELETE ICSMOApply 
	WHERE WorkPoint='{0}' and  ApplyDetailID IN ( SELECT ApplyDetailID from #tableICSMOApply)

                                ";
                    // One map drives both the update and the insert. Type is written as the
                    // literal 1, not the staged a.Type, so lines from IssueType 3 are stored as
                    // type 1 as well.
                    Dictionary<string, string> MOApply = new Dictionary<string, string>();
                    MOApply.Add("ApplyCode", "a.ApplyCode");
                    MOApply.Add("Sequence", "a.Sequence");
                    MOApply.Add("SourceCode", "a.SourceCode");
                    MOApply.Add("SourceSequence", "a.SourceSequence");
                    MOApply.Add("InvCode", "a.InvCode");
                    MOApply.Add("Quantity", "a.Quantity");
                    MOApply.Add("Amount", "0");
                    MOApply.Add("WHCode", "a.WHCode");
                    MOApply.Add("Type", "1");
                    MOApply.Add("Status", "a.Status");
                    MOApply.Add("CreatePerson", "a.CreatePerson");
                    MOApply.Add("CreateDateTime", "a.CreateDateTime");
                    MOApply.Add("ApplyID", "a.ApplyID");
                    MOApply.Add("ApplyDetailID", "a.ApplyDetailID");
                    MOApply.Add("ExtensionID", "c.ID");
                    MOApply.Add("MUSER", "'job'");
                    MOApply.Add("MUSERName", "'job'");
                    MOApply.Add("MTIME", "a.MTIME");
                    MOApply.Add("WorkPoint", "'" + workPointSql + "'");
                    // Refreshes existing rows matched on ApplyDetailID and WorkPoint, and relinks
                    // ExtensionID through Colspan.
                    sql = sql + LANTAVIAHelper.UpdateSQL("b", MOApply) + @" #TempPick a
                            INNER JOIN ICSMOApply b ON a.ApplyDetailID=b.ApplyDetailID  and a.WorkPoint=b.WorkPoint
 inner join LANTAVIAExtension c on a.Colspan=c.Colspan  and a.WorkPoint=c.WorkPoint
                            WHERE a.WorkPoint='" + workPointSql + @"' ";
                    // ID and IssueQuantity are added only after the update text has been built.
                    // This way an update never changes the ID of an existing row or resets its
                    // IssueQuantity, and only new rows start at 0.
                    MOApply.Add("ID", "NEWID()");
                    MOApply.Add("IssueQuantity", "'0'");
                    // Inserts staged lines that have no ICSMOApply row for this work point yet;
                    // b.ID IS NULL picks the unmatched side of the left join.
                    sql = sql + LANTAVIAHelper.InsertSQL("ICSMOApply", MOApply) + @"  #TempPick a
                            LEFT JOIN ICSMOApply b ON a.ApplyDetailID=b.ApplyDetailID  and a.WorkPoint=b.WorkPoint
        inner join LANTAVIAExtension c on a.Colspan=c.Colspan   and a.WorkPoint=c.WorkPoint
                            WHERE b.ID IS NULL and a.WorkPoint='" + workPointSql + "' ";
                    // Temp tables are dropped at the end of the batch, after every statement that
                    // reads them.
                    sql = sql + @" DROP TABLE #TempPick ";
                    sql = sql + @"  DROP TABLE #TempExtension   DROP TABLE #tableICSMOApply";
                    // Fills {0} with the escaped work point code and {1} with the ERP database
                    // name across the whole assembled batch, including the fragments returned by
                    // the helper.
                    sql = string.Format(sql, workPointSql, erpDBName);
                    // The whole batch is sent as a single call, so the steps run in the order they
                    // were appended.
                    LANTAVIAHelper.ExecuteDate(connectStr, sql);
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

        #endregion
    }
}
