/*
 * Copies released production-order material picks from each plant's ERP database into
 * lantaviaMOPick by building one SQL batch per plant and running it on the main connection. For
 * each plant row from LANTAVIAHelper.GetERPDB, the batch first stages changed picks in #TempBOM,
 * with parent quantities worked out in #TempBOM1. It then registers new attribute combinations in
 * LANTAVIAExtension, deletes stored picks whose allocation is gone from ERP, updates matching
 * picks and inserts the rest. The Quartz entry point serializes runs through a static lock, and
 * both entry points log exceptions instead of rethrowing them.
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
    /// Quartz job that copies released production-order material picks changed since the last run
    /// from each plant's ERP database into lantaviaMOPick, registering attribute combinations in
    /// LANTAVIAExtension first.
    /// </summary>
    public class ICSMOPick : IJob
    {
        /// <summary>
        /// Static, so every instance of this job class in the process shares one lock and two
        /// firings of this job never overlap; other job classes lock their own key and can run
        /// alongside it.
        /// </summary>
        private static Object key = new Object();
        static ILog log = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);


        /// <summary>
        /// Quartz calls this on each trigger and the context is not read; any exception is logged
        /// and swallowed, so the scheduler sees every run end normally.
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
        /// Does the work without taking the lock, so a direct caller can run it alongside a
        /// scheduled run. The try wraps the whole plant loop, so an exception for one plant also
        /// skips every plant after it until the next trigger.
        /// </summary>
        public void Execute()
        {
            try
            {

                string connectionString = LANTAVIAHelper.GetConnectString();
                String NameSpaces = this.GetType().Namespace;
                // One row per plant, of which only WorkPointCode is read; an empty table means the
                // run does nothing.
                DataTable TableWorkPointCode = LANTAVIAHelper.GetERPDB(connectionString);
                foreach (DataRow Rowa in TableWorkPointCode.Rows)
                {
                    // The configured value is a template filled with the plant code just below,
                    // giving each plant its own database name for the {1} placeholders.
                    string ERPDB = LANTAVIAHelper.GetConfigString()["ERPDB"];
                    string WorkPointCode = Rowa["WorkPointCode"].ToString();
                    // Key handed to LANTAVIAHelper.Time: class name followed by plant code, so
                    // each plant gets a separate key.
                    string TimeName = this.GetType().Name + WorkPointCode;
                    ERPDB = string.Format(ERPDB, WorkPointCode);

                    // #TempBOM1 holds every allocation, with SETE as pick quantity divided by the
                    // substitute factor. A pick without a parent gets ParentQuantity equal to its
                    // own quantity plus the SETE of all picks pointing to it. A substitute gets
                    // its siblings' SETE plus the parent's quantity. Example: a parent of 10 with
                    // substitutes of 6 and 4 at factor 2 gives SETE 3 and 2, so all three rows get
                    // 15. #TempBOM keeps released lines whose change time (the later of order
                    // modify/create time and line close-or-release time) is at or after @LastTime.
                    string SQL = @"

SELECT 
a.MoCode,b.SortSeq SEQ1,b.InvCode,b.Qty QTY1,c.AllocateId AS PickID,d.AllocateId AS ParentPickID,
c.SortSeq SEQ2,c.InvCode INV1,c.Qty QTY2,e.InvCode INV2,c.Qty/d.Factor SETE,isnull(isnull(c.AuxQty,0)/d.Factor,0) ParentAmount,CAST(null AS FLOAT) ParentQuantity
into  #TempBOM1
FROM {1}.dbo.mom_order a
INNER JOIN {1}.dbo.mom_orderdetail b ON a.MoId = b.MoId
INNER JOIN {1}.dbo.mom_moallocate c ON b.MoDId = c.MoDId
LEFT JOIN {1}.dbo.mom_moallocatesub d ON c.MoallocateSubId = d.MoallocateSubId
LEFT JOIN {1}.dbo.mom_moallocate e ON d.AllocateId = e.AllocateId

ORDER BY a.MoCode,b.SortSeq,d.AllocateId,c.SortSeq

update #TempBOM1 set ParentQuantity=(case when ParentPickID is null then QTY2+isnull((select sum(isnull(SETE,0)) from #TempBOM1 a  where a.ParentPickID=b.PickID),0)
 else 
(select sum(isnull(SETE,0)) from #TempBOM1 a  where b.ParentPickID=a.ParentPickID)+(select QTY2 from #TempBOM1 a  where a.PickID=b.ParentPickID) end)
from #TempBOM1 b



                                    SELECT  b.MoDId AS MODetailID ,
										CAST(c.AllocateId AS NVARCHAR(50)) AS PickID,
                                        c.InvCode AS InvCode,
                                        c.SortSeq   AS Sequence,
                                        CASE WHEN d.bCutMantissa='1' AND d.bKCCutMantissa='1' THEN CEILING(c.Qty) ELSE c.Qty END AS Quantity,
                                        isnull(c.AuxQty,0)AS Amount,
										0 as IssueQuantity,
										c.WhCode as WHCode,
                                        (case when bInvQuality=0 then '4' else c.WIPType end) AS SupplyType,
 CASE WHEN ISNULL(a.ModifyTime, a.CreateTime)>ISNULL(b.CloseTime,ISNULL(b.RelsTime,ISNULL(a.ModifyTime, a.CreateTime))) THEN ISNULL(a.ModifyTime, a.CreateTime) ELSE ISNULL(b.CloseTime,ISNULL(b.RelsTime,ISNULL(a.ModifyTime, a.CreateTime))) END as MTIME,
 isnull(b.CostItemCode,'') ProjectCode,isnull(b.MoLotCode,'') cBatch,'' version ,'' brand,
                            (case WHEN d.bFree1=1 THEN isnull(c.Free1,'') ELSE '' END) as cFree1,
                                (case WHEN d.bFree2=1 THEN isnull(c.Free2,'') ELSE '' END) as cFree2,
                                (case WHEN d.bFree3=1 THEN isnull(c.Free3,'') ELSE '' END) as cFree3,
                                (case WHEN d.bFree4=1 THEN isnull(c.Free4,'') ELSE '' END) as cFree4,
                                (case WHEN d.bFree5=1 THEN isnull(c.Free5,'') ELSE '' END) as cFree5,
                                (case WHEN d.bFree6=1 THEN isnull(c.Free6,'') ELSE '' END) as cFree6,
                                (case WHEN d.bFree7=1 THEN isnull(c.Free7,'') ELSE '' END) as cFree7,
                                (case WHEN d.bFree8=1 THEN isnull(c.Free8,'') ELSE '' END) as cFree8,
                                (case WHEN d.bFree9=1 THEN isnull(c.Free9,'') ELSE '' END) as cFree9,
                                (case WHEN d.bFree10=1 THEN isnull(c.Free10,'') ELSE '' END) as cFree10,CAST('' AS NVARCHAR(500)) as Colspan
                                        ,'{0}' as WorkPoint
                                        ,(CASE WHEN c.ProductType<>1 then '1' else '0' end ) EATTRIBUTE1,i.ParentPickID,i.ParentQuantity,i.ParentAmount
                                        into  #TempBOM
                                        FROM {1}.dbo.mom_order a 
                                        INNER JOIN {1}.dbo.mom_orderdetail b ON a.MoId = b.MoId
                                        INNER JOIN {1}.dbo.mom_moallocate c ON b.MoDId = c.MoDId
                                        INNER JOIN {1}.dbo.Inventory d ON c.InvCode = d.cInvCode
                                        LEFT JOIN {1}.dbo.bom_parent e ON b.BomId = e.BomId
                                        LEFT JOIN {1}.dbo.bom_bom f ON e.BomId = f.BomId
                                        LEFT JOIN {1}.dbo.ComputationUnit unit ON d.cComUnitCode = unit.cComunitCode
                                        left join #TempBOM1 i on i.MoCode=a.MoCode  and c.AllocateId =i.PickID 
                                        WHERE  ISNULL (b.RelsUser,'') <> ''
                                        and  CASE WHEN ISNULL(a.ModifyTime, a.CreateTime)>ISNULL(b.CloseTime,ISNULL(b.RelsTime,ISNULL(a.ModifyTime, a.CreateTime))) THEN ISNULL(a.ModifyTime, a.CreateTime) ELSE ISNULL(b.CloseTime,ISNULL(b.RelsTime,ISNULL(a.ModifyTime, a.CreateTime))) END>=@LastTime
  update #TempBOM set Colspan=isNULL(ProjectCode,'')+'~'+isNULL(cBatch,'')+'~'+isNULL(Version,'')+'~'+isNULL(Brand,'')+'~'+isNULL(cFree1,'')+'~'+isnull(cFree2,'')+'~'+isnull(cFree3,'')+'~'+isnull(cFree4,'')+'~'+isnull(cFree5,'')+'~'+isnull(cFree6,'')+'~'+isnull(cFree7,'')+'~'+isnull(cFree8,'')+'~'+isnull(cFree9,'')+'~'+isnull(cFree10,'')
                                select distinct
                                Colspan,ProjectCode,cFree1,cFree2,cFree3,cFree4,cFree5,cFree6,cFree7,cFree8,cFree9,cFree10,WorkPoint,cBatch,version ,brand
                                INTO #TempExtension
                                from  #TempBOM

                                        IF NOT EXISTS(SELECT * FROM #TempBOM)
                                        RETURN";

                    // Passes the batch to LANTAVIAHelper.Time along with #TempBOM, so @LastTime must
                    // stay in the query filter.
                    SQL = LANTAVIAHelper.Time(NameSpaces, TimeName, WorkPointCode, SQL, "#TempBOM");


                    //处理工艺模块
                    Dictionary<string, string> DicExtension = new Dictionary<string, string>();
                    // LANTAVIAExtension rows get a fresh key here; picks later find that key through
                    // Colspan and WorkPoint, not through this value.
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
                    // Colspan is the 14 attribute values joined with '~', project code first. For
                    // example, project P1 and batch B with all else empty give P1~B followed by
                    // twelve tildes. Together with WorkPoint, it is the key picks use to find
                    // their extension row.
                    DicExtension.Add("Colspan", "a.Colspan");
                    DicExtension.Add("MTIME", "GETDATE()");
                    DicExtension.Add("MUSER", "'job'");
                    DicExtension.Add("MUSERName", "'job'");
                    DicExtension.Add("WorkPoint", "'" + WorkPointCode + "'");


                    // An empty #TempBOM hits the RETURN at the end of the staged SQL, so this
                    // insert and every statement appended after it, orphan deletion included, run
                    // only when changed picks were found. The text after the helper output
                    // supplies the source rows, so InsertSQL must end where a table source can
                    // follow.
                    SQL += LANTAVIAHelper.InsertSQL("LANTAVIAExtension", DicExtension) + @"#TempExtension a
                        LEFT JOIN LANTAVIAExtension b ON a.ProjectCode+'~'+a.cBatch+'~'+a.Version+'~'+a.Brand+'~'+a.cFree1+'~'+a.cFree2+'~'+a.cFree3+'~'+a.cFree4+'~'+a.cFree5+'~'+a.cFree6+'~'+a.cFree7+'~'+a.cFree8+'~'+a.cFree9+'~'+a.cFree10=b.Colspan   and a.WorkPoint=b.WorkPoint
                        WHERE b.Colspan IS NULL";
                    // The delete that follows lists this plant's stored picks whose PickID matches
                    // no allocation left in the ERP database, then removes only those.
                    SQL += @"
";

                    //删除数据
                    SQL += @"--删除数据
                               -- DELETE lantaviaMOPick WHERE PickID NOT IN (SELECT AllocateId FROM {1}.dbo.mom_moallocate) 

SELECT  a.PickID INTO #tableicsMOPick
FROM lantaviaMOPick a With(NoLock)
LEFT JOIN {1}.dbo.[mom_moallocate] b With(NoLock) ON a.PickID=b.AllocateId
		WHERE a.WorkPoint='{0}' and b.AllocateId IS NULL 

	DELETE lantaviaMOPick 
	WHERE WorkPoint='{0}' and  PickID IN ( SELECT PickID from #tableicsMOPick)

";

                    Dictionary<string, string> Dic = new Dictionary<string, string>();
                    Dic.Add("MODetailID", "a.MODetailID");
                    Dic.Add("PickID", "a.PickID");
                    Dic.Add("InvCode", "a.InvCode");
                    Dic.Add("Sequence", "a.Sequence");
                    // Already rounded up in #TempBOM when the item has both cut-mantissa flags
                    // set, e.g. 2.3 becomes 3; otherwise the allocation quantity as stored.
                    Dic.Add("Quantity", "a.Quantity");
                    Dic.Add("Amount", "a.Amount");
                    Dic.Add("ParentPickID", "a.ParentPickID");
                    Dic.Add("ParentQuantity", "a.ParentQuantity");
                    Dic.Add("ParentAmount", "a.ParentAmount");
                    Dic.Add("WHCode", "a.WHCode");
                    // '4' when the item's bInvQuality flag is 0, otherwise the allocation's
                    // WIPType.
                    Dic.Add("SupplyType", "a.SupplyType");
                    // Taken from the LANTAVIAExtension row matched by Colspan and WorkPoint, which
                    // is why that table is filled earlier in the batch.
                    Dic.Add("ExtensionID", "c.ID");
                    Dic.Add("EATTRIBUTE1", "a.EATTRIBUTE1");
                    // The update matches on PickID and WorkPoint; the inner join to LANTAVIAExtension
                    // means a pick whose Colspan has no extension row is skipped.
                    SQL += LANTAVIAHelper.UpdateSQL("b", Dic)
                    +
                      @" #TempBOM a
                            INNER JOIN lantaviaMOPick b ON a.PickID=b.PickID  and a.WorkPoint=b.WorkPoint
                            inner join LANTAVIAExtension c on a.Colspan=c.Colspan   and a.WorkPoint=c.WorkPoint
                            WHERE a.WorkPoint='" + WorkPointCode + @"' ";


                    // The insert reuses the update's columns and adds these, and Dictionary.Add
                    // throws on a repeated key. MTIME and IssueQuantity are set only on insert, so
                    // updates never overwrite them on existing picks; IssueQuantity starts at 0.
                    Dic.Add("ID", "NEWID()");
                    Dic.Add("MUSER", "'job'");
                    Dic.Add("MUSERName", "'job'");
                    Dic.Add("WorkPoint", "'" + WorkPointCode + "'");

                    Dic.Add("MTIME", "a.MTIME");
                    Dic.Add("IssueQuantity", "a.IssueQuantity");
                    SQL += @"
";
                    // Inserts only picks with no stored row for this PickID and plant; running
                    // after the update keeps new rows out of it.
                    SQL += LANTAVIAHelper.InsertSQL("lantaviaMOPick", Dic)
                        +
                        @"  #TempBOM a
                            LEFT JOIN lantaviaMOPick b ON a.PickID=b.PickID  and a.WorkPoint=b.WorkPoint
                            inner join LANTAVIAExtension c on a.Colspan=c.Colspan   and a.WorkPoint=c.WorkPoint
                            WHERE b.PickID IS NULL  and a.WorkPoint='" + WorkPointCode + @"' 
                            ";
                    SQL += @" DROP TABLE #TempBOM ";
                    SQL += @"  DROP TABLE #TempExtension   DROP TABLE #tableicsMOPick"; 
                    // Fills every {0} with the plant code and every {1} with the database name
                    // across the whole batch, helper output included; any other brace in the text
                    // would make string.Format throw.
                    SQL = string.Format(SQL, WorkPointCode, ERPDB);
                    log.Info(SQL);
                    // One call for all statements, because the # temp tables live only in the
                    // session that creates them.
                    LANTAVIAHelper.ExecuteDate(connectionString, SQL);

                }

            }
            catch (Exception ax)
            {
                log.Error(ax.ToString());
            }
        }
    }


}
