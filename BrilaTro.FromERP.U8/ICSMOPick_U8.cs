/*
 * Syncs production order allocation lines from each tenant's ERP database into lantaviaMOPick,
 * together with their option combinations in LANTAVIAExtension. For each tenant the script first
 * stages allocations in #TempBOM1 and computes a shared parent quantity for each linked group. It
 * then builds #TempBOM with the lines to sync and inserts missing extension rows. Next it deletes
 * picks whose allocation no longer exists, updates matching picks and inserts new ones. The
 * finished script, with {0} as TenantId and {1} as the ERP database, is logged and run in one
 * call. A single try covers all tenants, so an error ends the run for the tenants after it.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Reflection;
using log4net;
using Quartz;

namespace BrilaTro.FromERP.U8
{
    /// <summary>
    /// 同步ICSMOPick
    /// </summary>
    public class ICSMOPick_U8 : IJob
    {
        /// <summary>
        /// Static, so instances of this job share it and runs within the process never overlap.
        /// </summary>
        static object key = new object();
        static ILog log = log4net.LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);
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
        /// <summary>更新数据</summary>
        public void Execute()
        {
            try
            {
                string connectString = LANTAVIAHelper.GetConnectString();
                string nameSpace = this.GetType().Namespace;
                foreach (DataRow dr in LANTAVIAHelper.GetERPDB(connectString).Rows)
                {
                    string ERPDB = LANTAVIAHelper.GetConfigString()["ERPDB"];
                    //租户ID
                    string TenantId = dr["TenantId"].ToString();
                    //租户code
                    string WorkPointCode = dr["TenantCode"].ToString();
                    string ErpID = dr["ErpID"].ToString();
                    // Per-tenant job key for LANTAVIAHelper.Time; inside this method it hides the
                    // static lock object of the same name.
                    string key = this.GetType().Name + WorkPointCode;
                    // The ERPDB template formatted with TenantId gives the database name used for
                    // {1}.
                    ERPDB = string.Format(ERPDB, TenantId);
                    // Both queries take order lines that have a release user and whose change time
                    // is at or after @LastTime. The change time is the later of the order's
                    // modify-or-create time and the line's close time, falling back to release
                    // time. SETE divides an allocation's quantity by the factor of its linked
                    // entry, so a zero Factor fails the query. ParentQuantity2 sums a group: a
                    // parent with QTY2 100 and linked rows with SETE 20 and 30 gets 150, and each
                    // linked row also gets 20+30+100 = 150. The update back into #TempBOM1 appends
                    // b.ParentPickID on both sides, so it matches on PickID alone.
                    string sSql = @"
SELECT 
a.MoCode,b.SortSeq SEQ1,b.InvCode,b.Qty QTY1,c.AllocateId AS PickID,d.AllocateId AS ParentPickID,
c.SortSeq SEQ2,c.InvCode INV1,c.Qty QTY2,e.InvCode INV2,c.Qty/d.Factor SETE,isnull(isnull(c.AuxQty,0)/d.Factor,0) ParentAmount,CONVERT(decimal(38,10),0) ParentQuantity
into  #TempBOM1
FROM {1}.dbo.mom_order a
INNER JOIN {1}.dbo.mom_orderdetail b ON a.MoId = b.MoId
INNER JOIN {1}.dbo.mom_moallocate c ON b.MoDId = c.MoDId
LEFT JOIN {1}.dbo.mom_moallocatesub d ON c.MoallocateSubId = d.MoallocateSubId
LEFT JOIN {1}.dbo.mom_moallocate e ON d.AllocateId = e.AllocateId
 WHERE  ISNULL (b.RelsUser,'') <> ''
and  CASE WHEN ISNULL(a.ModifyTime, a.CreateTime)>ISNULL(b.CloseTime,ISNULL(b.RelsTime,ISNULL(a.ModifyTime, a.CreateTime))) THEN ISNULL(a.ModifyTime, a.CreateTime) ELSE ISNULL(b.CloseTime,ISNULL(b.RelsTime,ISNULL(a.ModifyTime, a.CreateTime))) END>=@LastTime
ORDER BY a.MoCode,b.SortSeq,d.AllocateId,c.SortSeq

select  *,(case when ParentPickID is null then QTY2+isnull((select sum(isnull(SETE,0)) from #TempBOM1 a  where a.ParentPickID=b.PickID),0)
 else 
isnull((select sum(isnull(SETE,0)) from #TempBOM1 a  where b.ParentPickID=a.ParentPickID),0)+isnull((select QTY2 from #TempBOM1 a  where a.PickID=b.ParentPickID),0) end)ParentQuantity2
into #TempBOM2 
from #TempBOM1 b


update b set b.ParentQuantity=CONVERT(decimal(38,10),c.ParentQuantity2 ) from #TempBOM1 b
left join #TempBOM2 c on b.PickID +ISNULL(b.ParentPickID,'')=c.PickID+ISNULL(b.ParentPickID,'')


                                    SELECT  b.MoDId AS MODetailID ,
										CAST(c.AllocateId AS NVARCHAR(50)) AS PickID,
                                        c.InvCode AS InvCode,
                                        c.SortSeq   AS Sequence,
                                        CASE WHEN d.bCutMantissa='1' AND d.bKCCutMantissa='1' THEN CEILING(c.Qty) ELSE c.Qty END AS Quantity,
                                        isnull(c.AuxQty,0)AS Amount,
										0 as IssueQuantity,
										c.WhCode as WHCode,
                                        (case when bComsume=0 then '4' else c.WIPType end) AS SupplyType,
 CASE WHEN ISNULL(a.ModifyTime, a.CreateTime)>ISNULL(b.CloseTime,ISNULL(b.RelsTime,ISNULL(a.ModifyTime, a.CreateTime))) THEN ISNULL(a.ModifyTime, a.CreateTime) ELSE ISNULL(b.CloseTime,ISNULL(b.RelsTime,ISNULL(a.ModifyTime, a.CreateTime))) END as MTIME,
 isnull(b.CostItemCode,'') ProjectCode,isnull(c.LotNo,'') cBatch,'' version ,'' brand,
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
                                        ,'{0}' as TenantId
                                        ,(CASE WHEN c.ProductType<>1 then '1' else '0' end ) EATTRIBUTE1,i.ParentPickID,isnull(i.ParentQuantity,0) ParentQuantity,i.ParentAmount,c.Remark EATTRIBUTE2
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
                                Colspan,ProjectCode,cFree1,cFree2,cFree3,cFree4,cFree5,cFree6,cFree7,cFree8,cFree9,cFree10,TenantId,cBatch,version ,brand
                                INTO #TempExtension
                                from  #TempBOM

                                        IF NOT EXISTS(SELECT * FROM #TempBOM)
                                        RETURN";
                    // In #TempBOM, Quantity is rounded up when both cut-mantissa flags are '1', so
                    // 2.3 becomes 3. SupplyType is '4' when bComsume is 0, and a cFree value is
                    // kept only if the item enables that option. ParentPickID, ParentQuantity (0
                    // when absent) and ParentAmount come from #TempBOM1, matched by MoCode and
                    // PickID. An empty #TempBOM ends the batch at RETURN, which skips all later
                    // steps.
                    sSql = LANTAVIAHelper.Time(nameSpace, key, TenantId, sSql, "#TempBOM");
                    Dictionary<string, string> dic = new Dictionary<string, string>();
                  

                    // Columns of a new LANTAVIAExtension row, built from the distinct combinations
                    // in #TempExtension.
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
                    dic.Add("CreationTime", "GETDATE()");
                    dic.Add("CreatorUserId", "'job'");
                    dic.Add("CreatorUserName", "'job'");
                    dic.Add("TenantId", "'" + TenantId + "'");
                    // Adds only combinations this tenant lacks, keyed by the same '~'-joined
                    // fields as Colspan. This has to run before the pick update and insert, which
                    // inner join on the extension row.
                    sSql +=
                    LANTAVIAHelper.InsertSQL("LANTAVIAExtension", dic) + @"#TempExtension a
                        LEFT JOIN LANTAVIAExtension b ON a.ProjectCode+'~'+a.cBatch+'~'+a.Version+'~'+a.Brand+'~'+a.cFree1+'~'+a.cFree2+'~'+a.cFree3+'~'+a.cFree4+'~'+a.cFree5+'~'+a.cFree6+'~'+a.cFree7+'~'+a.cFree8+'~'+a.cFree9+'~'+a.cFree10=b.Colspan   and a.TenantId=b.TenantId
                        WHERE b.Colspan IS NULL";
                    sSql += "\r\n";


                    // Picks of this tenant whose PickID matches no AllocateId in mom_moallocate
                    // are staged in #tableicsMOPick, then deleted.
                    sSql += @"--删除数据
                               -- DELETE lantaviaMOPick WHERE PickID NOT IN (SELECT AllocateId FROM {1}.dbo.mom_moallocate) 

SELECT  a.PickID INTO #tableicsMOPick
FROM lantaviaMOPick a With(NoLock)
LEFT JOIN {1}.dbo.[mom_moallocate] b With(NoLock) ON a.PickID=b.AllocateId
		WHERE a.TenantId='{0}' and b.AllocateId IS NULL 

	DELETE lantaviaMOPick 
	WHERE TenantId='{0}' and  PickID IN ( SELECT PickID from #tableicsMOPick)

";
                    // A new map for the pick update. Creator fields, TenantId, IssueQuantity and
                    // InitialQuantity are left out, so updates keep their stored values.
                    dic = new Dictionary<string, string>();
                    dic.Add("MODetailID", "a.MODetailID");
                    dic.Add("PickID", "a.PickID");
                    dic.Add("InvCode", "a.InvCode");
                    dic.Add("Sequence", "a.Sequence");
                    dic.Add("Quantity", "a.Quantity");
                    dic.Add("Amount", "a.Amount");
                    dic.Add("ParentPickID", "a.ParentPickID");
                    dic.Add("ParentQuantity", "a.ParentQuantity");
                    dic.Add("ParentAmount", "a.ParentAmount");
                    dic.Add("WarehouseId", "e.id");
                    dic.Add("WarehouseCode", "a.WHCode");
                    dic.Add("InventoryId", "d.id");
                    dic.Add("WarehouseQuantity", "a.Quantity");
                    dic.Add("SupplyType", "a.SupplyType");
                    dic.Add("ExtensionID", "c.ID");
                    // The inner joins skip lines whose item is missing from ICSINVENTORY or whose
                    // combination has no extension row; an unknown warehouse code only leaves
                    // WarehouseId null.
                    sSql +=
                    LANTAVIAHelper.UpdateSQL("b", dic) + @" #TempBOM a
                            INNER JOIN lantaviaMOPick b ON a.PickID=b.PickID  and a.TenantId=b.TenantId
                            inner join LANTAVIAExtension c on a.Colspan=c.Colspan   and a.TenantId=c.TenantId
                             INNER JOIN ICSINVENTORY d ON a.InvCode=d.ItemCode   and a.TenantId=d.TenantId                         
                            left JOIN LantaviaWarehouse e ON a.WHCode=e.WarehouseCode   and a.TenantId=e.TenantId
                            WHERE a.TenantId='" + TenantId + @"' ";
                    // These apply only to inserted rows. CreationTime takes the ERP change time
                    // MTIME, not the current time, and IssueQuantity and InitialQuantity start at
                    // 0.
                    dic.Add("CreatorUserId", "'job'");
                    dic.Add("CreatorUserName", "'job'");
                    dic.Add("TenantId", "'" + TenantId + "'");
                    dic.Add("CreationTime", "a.MTIME");
                    dic.Add("IssueQuantity", "a.IssueQuantity");
                    dic.Add("InitialQuantity", "0");
                    sSql += "\r\n";
                    // Inserts the lines that have no pick for the same PickID and tenant.
                    sSql +=
                    LANTAVIAHelper.InsertSQL("lantaviaMOPick", dic) + @"  #TempBOM a
                            LEFT JOIN lantaviaMOPick b ON a.PickID=b.PickID  and a.TenantId=b.TenantId
                            inner join LANTAVIAExtension c on a.Colspan=c.Colspan   and a.TenantId=c.TenantId
                             INNER JOIN ICSINVENTORY d ON a.InvCode=d.ItemCode   and a.TenantId=d.TenantId                         
                            left JOIN LantaviaWarehouse e ON a.WHCode=e.WarehouseCode   and a.TenantId=e.TenantId
                            WHERE b.PickID IS NULL  and a.TenantId='" + TenantId + @"' 
                            ";
                    sSql += " DROP TABLE #TempBOM ";
                    sSql += "  DROP TABLE #TempExtension   DROP TABLE #tableicsMOPick";
                    // Fills every {0} with TenantId and every {1} with the ERP database across the
                    // script, including the appended steps.
                    sSql = string.Format(sSql, TenantId, ERPDB);
                    // Logs the full script for each tenant before it runs.
                    log.Info(sSql);
                    LANTAVIAHelper.ExecuteDate(connectString, sSql);
                }
            }
            catch (Exception ex)
            {
                log.Error(ex.ToString());
            }
        }
    }
}
