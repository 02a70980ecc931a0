/*
 * Copies approved production-order issue lines from an ERP database into the local ICSMOIssue
 * table, once for each work point that GetERPDB returns. For each work point it builds one SQL
 * batch. Changed issue lines are staged in #TempRd and their distinct attribute combinations in
 * #TempExtension. New combinations are added to LANTAVIAExtension, and ICSMOIssue rows whose
 * source line is gone are deleted. Existing rows are then updated and new ones inserted, each
 * carrying the ID of its matching extension row. ExecuteDate runs the batch against the local
 * connection, and Quartz enters through Execute(context), which runs the work under a static lock.
 */
using Quartz;
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Reflection;
using System.Web;
using Newtonsoft.Json;
using System.Net.Http;
using System.Net.Http.Headers;


using System.Security.Cryptography;
using log4net;
using Aspose.Cells;

using Newtonsoft.Json.Linq;


namespace BrilaTro.FromERP.U8
{
    /// <summary>
    /// Quartz job with no instance state; all per-run data lives in locals of Execute().
    /// </summary>
    public class ICSMOIssue_MisaRel : IJob
    {
        /// <summary>
        /// Static lock object shared by every instance in the process, so two triggers firing
        /// together run one after the other instead of interleaving their batches.
        /// </summary>
        private static object key = new object();
        static ILog log = LogManager.GetLogger(System.Reflection.MethodBase.GetCurrentMethod().DeclaringType);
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

                // Errors are logged and not rethrown, so Quartz sees a normal completion.
                log.Error(ex.ToString());
            }
        }


        /// <summary>
        /// Runs the sync for each work point in turn; the try encloses the whole loop, so an
        /// exception for one work point stops the remaining ones until the next run.
        /// </summary>
        public void Execute()
        {
            try
            {



                string connectString = LANTAVIAHelper.GetConnectString();

                string NameSpace = this.GetType().Namespace;
                // Each row of this table must carry a WorkPointCode column, read below.
                DataTable dataTable1 = LANTAVIAHelper.GetERPDB(connectString);

                foreach (DataRow item1 in dataTable1.Rows)
                {

                    // The configured ERPDB value is a format template whose {0} the Format below
                    // fills with the work point code, so each work point can name its own ERP
                    // database.
                    string ERPDBStr = LANTAVIAHelper.GetConfigString()["ERPDB"];
                    string workpoint = item1["WorkPointCode"].ToString();//统一变更为使用组织Code

                    // Each work point gets its own job name, class name plus code
                    // (ICSMOIssue_MisaRel with 1001 gives ICSMOIssue_MisaRel1001), which is handed
                    // to Time.
                    string jobName = GetType().Name + workpoint;

                    ERPDBStr = string.Format(ERPDBStr, workpoint);
                    // {0} is the work point code and {1} the ERP database, both filled by the
                    // single Format at the end of the loop. Only documents of IssueType 0 or 1 in
                    // DocState 3 for this organization, with a line modified (or else created) at
                    // or after @LastTime, are staged. For IssueType 0 the source is the production
                    // order, with its DocNo, a fixed sequence of 1 and Type '1'. For IssueType 1
                    // the source is the earlier issue line and its document, with Type '2'.
                    string sql = @"select 
                               A.DocNo as IssueCode,
                               B.LineNum as Sequence,
                               CASE WHEN A.IssueType=0 THEN C.DocNo WHEN A.IssueType=1 THEN E.DocNo END as SourceCode,
                               CASE WHEN A.IssueType=0 THEN 1 WHEN A.IssueType=1 THEN D.LineNum END as SourceSequence,
                               F.Code as InvCode,
                               B.IssuedQty as Quantity,
                               0 as Amount,
                               G.Code as WHCode,
                               CASE WHEN A.IssueType=0 THEN '1' WHEN A.IssueType=1 THEN '2' END as Type,
                               '1' as Status,
                               A.CreatedBy as CreatePerson,
                               A.CreatedOn as  CreateDateTime,
                               A.ID as IssueID,
                               B.ID as IssueDetailID ,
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
                                ,B.MOPick PickID ,'' AppLyDetailID
                               INTO  #TempRd
                               from {1}.dbo.MO_IssueDoc A
                               LEFT JOIN {1}.dbo.MO_IssueDocLine B ON IssueDoc=A.ID
                               LEFT JOIN {1}.dbo.MO_MO C ON C.ID=B.MO
                               LEFT JOIN {1}.dbo.MO_IssueDocLine D ON D.ID=B.SourceIssueDocLine
                               LEFT JOIN {1}.dbo.MO_IssueDoc E ON E.ID=D.IssueDoc
                               LEFT JOIN {1}.dbo.CBO_ItemMaster F ON F.ID=B.Item
                               LEFT JOIN {1}.dbo.CBO_Wh G ON G.ID=B.Wh
                               LEFT JOIN {1}.dbo.Base_Organization H ON H.ID=A.Org
                               LEFT JOIN {1}.dbo.CBO_Project I ON I.ID=B.Project
                               where (A.IssueType=0 OR A.IssueType=1) AND A.DocState=3 AND H.Code='{0}' AND ISNULL(B.ModifiedOn,B.CreatedOn)>=@LastTime
                                 ";





                    // Colspan joins the 14 attribute fields with '~'; ProjectCode P1 and cBatch
                    // L01 with everything else empty give P1~L01 followed by twelve '~'.
                    // #TempExtension keeps each distinct combination once. When nothing was
                    // staged, RETURN ends the batch, so the deletion, update and insert appended
                    // later do not run.
                    sql += @"
                                update #TempRd set Colspan=isNULL(ProjectCode,'')+'~'+isNULL(cBatch,'')+'~'+isNULL(Version,'')+'~'+isNULL(Brand,'')+'~'+isNULL(cFree1,'')+'~'+isnull(cFree2,'')+'~'+isnull(cFree3,'')+'~'+isnull(cFree4,'')+'~'+isnull(cFree5,'')+'~'+isnull(cFree6,'')+'~'+isnull(cFree7,'')+'~'+isnull(cFree8,'')+'~'+isnull(cFree9,'')+'~'+isnull(cFree10,'')
                                select distinct
                                Colspan,ProjectCode,cFree1,cFree2,cFree3,cFree4,cFree5,cFree6,cFree7,cFree8,cFree9,cFree10,WorkPoint,cBatch,version ,brand
                                INTO #TempExtension
                                from  #TempRd       
                                     
                                        IF NOT EXISTS(SELECT * FROM #TempRd)
                                        RETURN";

                    // Time receives the batch built so far and the staging table name, and its
                    // result replaces sql; everything appended afterwards follows that result.
                    sql = LANTAVIAHelper.Time(NameSpace, jobName, workpoint, sql, "#TempRd");//bsc数据替换工厂编码

                    // Maps LANTAVIAExtension columns to SQL expressions over #TempExtension a.
                    // Values are SQL text, so constants carry their own quotes ('job') and the
                    // work point is spliced in as a literal.
                    Dictionary<string, string> sqlupdatee = new Dictionary<string, string> { };
                    sqlupdatee.Add("ID", "NEWID()");
                    sqlupdatee.Add("BatchCode", "a.cBatch");
                    sqlupdatee.Add("version", "a.version");
                    sqlupdatee.Add("brand", "a.brand");
                    sqlupdatee.Add("ProjectCode", "a.ProjectCode");
                    sqlupdatee.Add("cFree1", "a.cFree1");
                    sqlupdatee.Add("cFree2", "a.cFree2");
                    sqlupdatee.Add("cFree3", "a.cFree3");
                    sqlupdatee.Add("cFree4", "a.cFree4");
                    sqlupdatee.Add("cFree5", "a.cFree5");
                    sqlupdatee.Add("cFree6", "a.cFree6");
                    sqlupdatee.Add("cFree7", "a.cFree7");
                    sqlupdatee.Add("cFree8", "a.cFree8");
                    sqlupdatee.Add("cFree9", "a.cFree9");
                    sqlupdatee.Add("cFree10", "a.cFree10");
                    sqlupdatee.Add("Colspan", "a.Colspan");
                    sqlupdatee.Add("MTIME", "GETDATE()");
                    sqlupdatee.Add("MUSER", "'job'");
                    sqlupdatee.Add("MUSERName", "'job'");
                    sqlupdatee.Add("WorkPoint", "'" + workpoint + @"'");
                    // Only combinations with no LANTAVIAExtension row for the same work point are
                    // inserted, each with a new ID, so repeated runs do not duplicate them. The
                    // join rebuilds the key from the separate columns rather than reading
                    // a.Colspan.
                    sql += LANTAVIAHelper.InsertSQL("LANTAVIAExtension", sqlupdatee) + @"#TempExtension a
                        LEFT JOIN LANTAVIAExtension b ON a.ProjectCode+'~'+a.cBatch+'~'+a.Version+'~'+a.Brand+'~'+a.cFree1+'~'+a.cFree2+'~'+a.cFree3+'~'+a.cFree4+'~'+a.cFree5+'~'+a.cFree6+'~'+a.cFree7+'~'+a.cFree8+'~'+a.cFree9+'~'+a.cFree10=b.Colspan   and a.WorkPoint=b.WorkPoint
                        WHERE b.Colspan IS NULL";



                    // Removes ICSMOIssue rows of this work point whose IssueDetailID matches no
                    // MO_IssueDocLine ID in the ERP database. This checks every row of the work
                    // point, not only the staged ones. The IDs are collected into #tableICSMOIssue
                    // first and then deleted.
                    sql += @"--删除数据
                               -- DELETE ICSMOIssue where ISNULL(IssueDetailID,'') NOT IN ( SELECT autoID FROM {1}.dbo.rdrecords11 ) 

                                SELECT  ISNULL(a.IssueDetailID,'') IssueDetailID INTO #tableICSMOIssue
                                FROM ICSMOIssue a With(NoLock)
                                LEFT JOIN {1}.dbo.[MO_IssueDocLine] b With(NoLock) ON ISNULL(a.IssueDetailID,'')=b.ID
	                                WHERE a.WorkPoint='{0}' and b.ID IS NULL 

                                DELETE ICSMOIssue 
                                WHERE WorkPoint='{0}' and  IssueDetailID IN ( SELECT IssueDetailID from #tableICSMOIssue)

                                ";

                    sql += @"
";


                    // The same mapping serves the update of existing rows and, once extended, the
                    // insert of new ones. ExtensionID comes from c, the LANTAVIAExtension row
                    // whose Colspan and work point match the staged line; lines without such a row
                    // are dropped by the inner joins.
                    Dictionary<string, string> sqlupdatea = new Dictionary<string, string> { };
                    sqlupdatea.Add("IssueCode", "a.IssueCode");
                    sqlupdatea.Add("Sequence", "a.Sequence");
                    sqlupdatea.Add("SourceCode", "a.SourceCode");
                    sqlupdatea.Add("SourceSequence", "a.SourceSequence");
                    sqlupdatea.Add("InvCode", "a.InvCode");
                    sqlupdatea.Add("Quantity", "a.Quantity");
                    sqlupdatea.Add("Amount", "a.Amount");
                    sqlupdatea.Add("WHCode", "a.WHCode");
                    sqlupdatea.Add("Type", "a.Type");
                    sqlupdatea.Add("Status", "a.Status");
                    sqlupdatea.Add("CreatePerson", "a.CreatePerson");
                    sqlupdatea.Add("CreateDateTime", "a.CreateDateTime");
                    sqlupdatea.Add("IssueID", "a.IssueID");
                    sqlupdatea.Add("IssueDetailID", "a.IssueDetailID");
                    sqlupdatea.Add("PickID", "a.PickID");
                    sqlupdatea.Add("AppLyDetailID", "a.AppLyDetailID");
                    sqlupdatea.Add("ExtensionID", "c.ID");
                    sqlupdatea.Add("MUSER", "'job'");
                    sqlupdatea.Add("MUSERNAME", "'job'");
                    sqlupdatea.Add("WorkPoint", "'" + workpoint + @"'");
                    sqlupdatea.Add("MTIME", "a.MTIME");
                    sql += @"
";
                    // Existing rows are matched on IssueDetailID and work point and overwritten
                    // with the staged values, MTIME included.
                    sql += LANTAVIAHelper.UpdateSQL("b", sqlupdatea) + " #TempRd a" +
                            @"
                            INNER JOIN ICSMOIssue b ON a.IssueDetailID=b.IssueDetailID   and a.WorkPoint=b.WorkPoint
                            inner join LANTAVIAExtension c on a.Colspan=c.Colspan    and a.WorkPoint=c.WorkPoint
                            WHERE a.WorkPoint='" + workpoint + @"' ";


                    // Added only after the update text is built, so existing rows keep their ID
                    // and IssueQuantity, while new rows get a fresh GUID and IssueQuantity 0.
                    // Dictionary.Add throws on a key that is already present, so these keys must
                    // not appear earlier in the mapping.
                    sqlupdatea.Add("ID", "newid()");

                    sqlupdatea.Add("IssueQuantity", "0");
                    sql += @"
";

                    // Inserts staged lines that have no ICSMOIssue row for this work point yet.
                    sql += LANTAVIAHelper.InsertSQL("ICSMOIssue", sqlupdatea) + @"  #TempRd a
                            LEFT JOIN ICSMOIssue b ON a.IssueDetailID=b.IssueDetailID   and a.WorkPoint=b.WorkPoint
                            inner join LANTAVIAExtension c on a.Colspan=c.Colspan    and a.WorkPoint=c.WorkPoint
                            WHERE b.IssueDetailID IS NULL and a.WorkPoint='" + workpoint + @"' 
                            ";


                    sql += " DROP TABLE #TempRd ";
                    sql += @" 
DROP TABLE #TempExtension
";
                    sql += " DROP TABLE #tableICSMOIssue";
                    // One Format fills {0} with the work point and {1} with the ERP database
                    // across the whole batch, including the text returned by Time; any other brace
                    // pair in that text would make Format throw a FormatException.
                    sql = string.Format(sql, workpoint, ERPDBStr);




                    // The whole batch goes to the local database in one call; ERP tables are
                    // reached through the {1} database prefix.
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
