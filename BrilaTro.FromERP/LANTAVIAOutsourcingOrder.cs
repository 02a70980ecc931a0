/*
 * Copies verified outsourcing order lines from each plant's ERP database into
 * LANTAVIAOutsourcingOrder, running one SQL batch per plant on the main connection. Each batch
 * stages changed lines in #TempPOWW and registers new attribute combinations in LANTAVIAExtension.
 * It then deletes stored lines whose detail no longer exists in ERP, updates matching lines and
 * inserts new ones. Each of these steps is built by a LANTAVIAHelper method followed by a
 * hand-written source with joins. The Quartz entry point holds a static lock for the whole run,
 * and exceptions are logged rather than rethrown.
 */
using log4net;
using Quartz;
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Reflection;

namespace BrilaTro.FromERP
{
    /// <summary>
    /// Quartz job that copies approved outsourcing order lines changed since the last run from each
    /// plant's ERP database into LANTAVIAOutsourcingOrder.
    /// </summary>
    public class LANTAVIAOutsourcingOrder : IJob
    {
        /// <summary>
        /// Shared by all instances of this job class, so overlapping triggers of this job wait for
        /// each other; other job classes are not blocked by it.
        /// </summary>
        private static Object key = new Object();
        static ILog log = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);


        /// <summary>
        /// Entry point for Quartz; the context is unused, and a caught exception is only logged, so
        /// the scheduler treats the run as finished.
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

        //插入U8委外订单
        public void Execute()
        {
            // This method takes no lock itself. Since the try covers the whole plant loop, an
            // exception for one plant also skips every plant after it until the next trigger.
            try
            {
                string connectionString = LANTAVIAHelper.GetConnectString();
                String NameSpaces = this.GetType().Namespace;
                // One row per plant, read only for WorkPointCode; no rows means no work.
                DataTable TableWorkPointCode = LANTAVIAHelper.GetERPDB(connectionString);
                foreach (DataRow Rowa in TableWorkPointCode.Rows)
                {

                    // Template re-read for each plant and filled with its code, so {1} below names
                    // that plant's ERP database.
                    string ERPDB = LANTAVIAHelper.GetConfigString()["ERPDB"];
                    string WorkPointCode = Rowa["WorkPointCode"].ToString();
                    // Per-plant key for LANTAVIAHelper.Time: the class name followed by the plant
                    // code.
                    string TimeName = this.GetType().Name + WorkPointCode;
                    ERPDB = string.Format(ERPDB, WorkPointCode);

                    // Stages every line of a verified order whose change time is at or after
                    // @LastTime. The change time is the first non-null of line close time,
                    // change-verify time, verify time, modify time and create time, so a closed
                    // line uses its close time even if the order was modified later. Status, Type
                    // and ServerModel are constants, so every staged row has Type '1'. ISUrgent
                    // holds a fixed marker when the line has a close time and is empty otherwise,
                    // and cBatch, version and brand are always empty.
                    string SQL = @"SELECT
                                        CAST (b.MODetailsID AS VARCHAR(50)) AS OODetailID,
                                        b.MOID AS OOID,
                                        c.cCode AS OOCode,
                                        CAST (b.iVouchRowNo AS VARCHAR(50))  AS PORow, 
                                        c.dDate AS PODate,
                                        c.cVenCode AS VenCode,
                                        v.cVenName AS VenName,
                                        c.cPersonCode AS PersonCode,
                                        p.cPersonName AS PersonName,
                                        c.cDepCode AS GroupCode,
                                        q.cDepName AS GroupName,
                                        c.cexch_name AS CurrencyName,
                                        c.cPTCode AS SubjectCode,
                                        pt.cPTName AS ProjectType,
                                        b.cInvCode AS InvCode,
                                        b.iQuantity AS Quantity,
                                        c.cMaker AS CreatePerson,
                                        b.dArriveDate AS PreArriveDate,
										c.dCreateTime  as CreateDateTime,
                                        '2' AS Status,
                                       isnull(b.iNum,0) AS Amount,
                                        '1' AS Type,
                                        'CS' AS ServerModel,
                                        b.iTaxPrice AS Price,
                                        '' AS ORDERNO,
                                        ISNULL(b.dbCloseTime,ISNULL(c.dChangeVerifyTime,ISNULL(c.dVerifyTime, ISNULL(c.dModifyTime, c.dCreateTime)))) AS MTIME,
                                        '' AS MEMO,
                                        '' AS WHCode,
                                        c.cdefine13 AS ReMark,
                                        c.cMaker AS DateTime1User,
                                        c.dDate AS DateTime1,
                                        c.cVerifier  AS DateTime2User,
                                        c.dVerifyDate AS DateTime2,
                                        CASE WHEN b.dbCloseTime IS NULL THEN '' ELSE '关闭' END AS ISUrgent,
                                        isnull(b.cItemCode,'') ProjectCode,'' cBatch,'' version ,'' brand,
                                  (case WHEN d.bFree1=1 THEN isnull(b.cFree1,'') ELSE '' END) as cFree1,
                                (case WHEN d.bFree2=1 THEN isnull(b.cFree2,'') ELSE '' END) as cFree2,
                                (case WHEN d.bFree3=1 THEN isnull(b.cFree3,'') ELSE '' END) as cFree3,
                                (case WHEN d.bFree4=1 THEN isnull(b.cFree4,'') ELSE '' END) as cFree4,
                                (case WHEN d.bFree5=1 THEN isnull(b.cFree5,'') ELSE '' END) as cFree5,
                                (case WHEN d.bFree6=1 THEN isnull(b.cFree6,'') ELSE '' END) as cFree6,
                                (case WHEN d.bFree7=1 THEN isnull(b.cFree7,'') ELSE '' END) as cFree7,
                                (case WHEN d.bFree8=1 THEN isnull(b.cFree8,'') ELSE '' END) as cFree8,
                                (case WHEN d.bFree9=1 THEN isnull(b.cFree9,'') ELSE '' END) as cFree9,
                                (case WHEN d.bFree10=1 THEN isnull(b.cFree10,'') ELSE '' END) as cFree10,CAST('' AS NVARCHAR(500)) as Colspan
                                      ,  '{0}' as WorkPoint       
                                INTO #TempPOWW
                                        FROM {1}.dbo.OM_MODetails b
                                        LEFT JOIN {1}.dbo.OM_MOMain c ON b.MOID = c.MOID                                        
                                        LEFT JOIN {1}.dbo.Inventory d ON b.cInvCode = d.cInvCode
                                        LEFT JOIN {1}.dbo.PurchaseType pt ON c.cPTCode = pt.cPTCode
                                        LEFT JOIN {1}.dbo.ComputationUnit g ON d.cComUnitCode = g.cComunitCode
                                        LEFT JOIN {1}.dbo.Vendor v ON c.cVenCode = v.cVenCode
                                        LEFT JOIN {1}.dbo.Department q ON c.cDepCode = q.cDepCode
                                        LEFT JOIN {1}.dbo.Person p ON c.cPersonCode = p.cPersonCode
                                        WHERE c.cverifier IS NOT NULL AND ISNULL(b.dbCloseTime,ISNULL(c.dChangeVerifyTime,ISNULL(c.dVerifyTime, ISNULL(c.dModifyTime, c.dCreateTime))))>=@LastTime 
                                        and c.cVerifier IS NOT NULL --AND ISNULL(b.cbCloser,'')=''
                                ";
                    // Builds Colspan from the 14 attribute values joined with '~'; project P1 with
                    // all else empty gives P1 followed by thirteen tildes. It also collects the
                    // distinct combinations into #TempExtension and ends the batch early when
                    // nothing was staged. The extension insert, deletion, update and insert
                    // appended below therefore run only when at least one line changed.
                    SQL = SQL + @"
                                update #TempPOWW set Colspan=isNULL(ProjectCode,'')+'~'+isNULL(cBatch,'')+'~'+isNULL(Version,'')+'~'+isNULL(Brand,'')+'~'+isNULL(cFree1,'')+'~'+isnull(cFree2,'')+'~'+isnull(cFree3,'')+'~'+isnull(cFree4,'')+'~'+isnull(cFree5,'')+'~'+isnull(cFree6,'')+'~'+isnull(cFree7,'')+'~'+isnull(cFree8,'')+'~'+isnull(cFree9,'')+'~'+isnull(cFree10,'')
                                select distinct
                                Colspan,ProjectCode,cFree1,cFree2,cFree3,cFree4,cFree5,cFree6,cFree7,cFree8,cFree9,cFree10,WorkPoint,cBatch,version ,brand
                                INTO #TempExtension
                                from  #TempPOWW

                                IF NOT EXISTS(SELECT * FROM #TempPOWW)
                                RETURN";


                    // Passes the batch to LANTAVIAHelper.Time along with #TempPOWW, so @LastTime must
                    // stay in the query filter.
                    SQL = LANTAVIAHelper.Time(NameSpaces, TimeName, WorkPointCode, SQL, "#TempPOWW");

                    //处理工艺模块
                    Dictionary<string, string> DicExtension = new Dictionary<string, string>();
                    // New extension rows get a fresh key here; the update and insert find it again
                    // through Colspan and WorkPoint, not through this value.
                    DicExtension.Add("ID", "NEWID()");
                    DicExtension.Add("BatchCode", "a.cBatch");
                    DicExtension.Add("version", "a.version");
                    DicExtension.Add("brand", "a.brand");
                    DicExtension.Add("ProjectCode", "a.ProjectCode");
                    DicExtension.Add("cFree1", "a.cFree1");
                    DicExtension.Add("cFree2", "a.cFree2");
                    DicExtension.Add("cFree3", "a.cFree3");
                    DicExtension.Add("cFree4", "a.cFree4");
                    DicExtension.Add("cFree5", "a.cFree5");
                    DicExtension.Add("cFree6", "a.cFree6");
                    DicExtension.Add("cFree7", "a.cFree7");
                    DicExtension.Add("cFree8", "a.cFree8");
                    DicExtension.Add("cFree9", "a.cFree9");
                    DicExtension.Add("cFree10", "a.cFree10");
                    // Later joins match on this stored Colspan, while the existence check below
                    // rebuilds the text from separate columns; both agree because every part is
                    // already non-null in #TempExtension.
                    DicExtension.Add("Colspan", "a.Colspan");
                    DicExtension.Add("MTIME", "GETDATE()");
                    DicExtension.Add("MUSER", "'job'");
                    DicExtension.Add("MUSERName", "'job'");
                    // Spliced in as a quoted literal, so the same combination can be stored once
                    // per plant.
                    DicExtension.Add("WorkPoint", "'" + WorkPointCode + "'");


                    // Adds only the attribute combinations this plant does not have yet, so the
                    // later inner joins to LANTAVIAExtension can find a row.
                    SQL += LANTAVIAHelper.InsertSQL("LANTAVIAExtension", DicExtension) + @"#TempExtension a
                        LEFT JOIN LANTAVIAExtension b ON a.ProjectCode+'~'+a.cBatch+'~'+a.Version+'~'+a.Brand+'~'+a.cFree1+'~'+a.cFree2+'~'+a.cFree3+'~'+a.cFree4+'~'+a.cFree5+'~'+a.cFree6+'~'+a.cFree7+'~'+a.cFree8+'~'+a.cFree9+'~'+a.cFree10=b.Colspan and a.WorkPoint=b.WorkPoint
                        WHERE b.Colspan IS NULL";
                    //处理删除数据
                    SQL += @"--删除数据
                               -- DELETE LANTAVIAOutsourcingOrder WHERE OODetailID NOT IN ( SELECT CAST(MODetailsID AS VARCHAR)   FROM {1}.dbo.[OM_MODetails])

SELECT  a.OODetailID INTO #tableLANTAVIAOutsourcingOrder
FROM LANTAVIAOutsourcingOrder a With(NoLock)
LEFT JOIN {1}.dbo.[OM_MODetails] b With(NoLock) ON a.OODetailID= CAST(b.MODetailsID AS VARCHAR)
		WHERE a.WorkPoint='{0}' and b.MODetailsID IS NULL   

	DELETE LANTAVIAOutsourcingOrder 
	WHERE WorkPoint='{0}' and  OODetailID IN ( SELECT OODetailID from #tableLANTAVIAOutsourcingOrder)

                                ";


                    // Columns written on both update and insert, mapping staged names to stored
                    // ones, e.g. PORow to Sequence, GroupCode to DepCode and Price to UnitPrice.
                    // Before these run, the staged delete above has removed this plant's lines
                    // whose OODetailID matches no ERP detail ID cast to text.
                    Dictionary<string, string> Dic = new Dictionary<string, string>();
                    Dic.Add("OOCode", "a.OOCode");
                    Dic.Add("Sequence", "a.PORow");
                    Dic.Add("VenCode", "a.VenCode");
                    Dic.Add("Amount", "a.Amount");
                    Dic.Add("DepCode", "a.GroupCode");
                    Dic.Add("PersonCode", "a.PersonCode");
                    Dic.Add("Type", "a.Type");
                    Dic.Add("InvCode", "a.InvCode");
                    Dic.Add("Quantity", "a.Quantity");
                    Dic.Add("UnitPrice", "a.Price");
                    Dic.Add("Currency", "a.CurrencyName");
                    Dic.Add("Status", "a.Status");
                    Dic.Add("CreatePerson", "a.CreatePerson");
                    Dic.Add("PlanArriveDate", "a.PreArriveDate");
                    Dic.Add("CreateDateTime", "a.CreateDateTime");
                    Dic.Add("OODetailID", "a.OODetailID");
                    Dic.Add("OOID", "a.OOID");
                    Dic.Add("ExtensionID", "c.ID");
                    // Part of the update set, so a changed line carries its new ERP change time
                    // into the stored row on each run.
                    Dic.Add("MTIME", "a.MTIME");
                    // Matches stored lines on the concatenation of OODetailID and Type plus the
                    // plant; with Type always '1' when staged, a line is found by its detail ID
                    // followed by 1. The inner join to LANTAVIAExtension skips a line whose
                    // Colspan has no extension row.
                    SQL += LANTAVIAHelper.UpdateSQL("b", Dic)
                    +
                      @" #TempPOWW a
                          INNER JOIN LANTAVIAOutsourcingOrder b ON  a.OODetailID+a.Type=b.OODetailID+b.Type and a.WorkPoint=b.WorkPoint
                           inner join LANTAVIAExtension c on a.Colspan=c.Colspan  and a.WorkPoint=c.WorkPoint
                            WHERE a.WorkPoint='" + WorkPointCode + @"' ";


                    // Insert-only columns added to the same dictionary, so none may repeat an
                    // update key or Dictionary.Add throws. ReleaseState '0' and an empty
                    // EATTRIBUTE1 are written only for new lines, so updates leave a stored line's
                    // ReleaseState unchanged.
                    Dic.Add("ID", "NEWID()");
                    Dic.Add("MUSER", "'job'");
                    Dic.Add("MUSERName", "'job'");
                    Dic.Add("WorkPoint", "'" + WorkPointCode + "'");
                    Dic.Add("EATTRIBUTE1", "''");
                    Dic.Add("ReleaseState", "'0'");
                    // Inserts only staged lines with no stored match for this plant, again
                    // requiring a matching extension row.
                    SQL += LANTAVIAHelper.InsertSQL("LANTAVIAOutsourcingOrder", Dic)
                        +
                        @"  #TempPOWW a
                            LEFT JOIN LANTAVIAOutsourcingOrder b  ON a.OODetailID+a.Type=b.OODetailID+b.Type and a.WorkPoint=b.WorkPoint
                            inner join LANTAVIAExtension c on a.Colspan=c.Colspan  and a.WorkPoint=c.WorkPoint
                            WHERE b.OODetailID IS NULL  and a.WorkPoint='" + WorkPointCode + @"'  ";
                    SQL += @" DROP TABLE #TempPOWW";
                    SQL += @"  DROP TABLE #TempExtension  DROP TABLE #tableLANTAVIAOutsourcingOrder";


                    // Fills {0} with the plant code and {1} with the database name across the
                    // whole batch, helper output included; any other brace in the text would make
                    // string.Format throw.
                    SQL = string.Format(SQL, WorkPointCode, ERPDB);

                    // Runs everything in one call because the # temp tables exist only within the
                    // session that made them.
                    LANTAVIAHelper.ExecuteDate(connectionString, SQL);
                }

            }
            catch (Exception ax)
            {
                // Caught here, so the Quartz entry point's own catch is not reached for failures
                // inside the plant loop.
                log.Error(ax.ToString());
            }
        }

    }
}
