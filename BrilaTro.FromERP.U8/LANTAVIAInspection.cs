/*
 * Quartz job that copies purchase receipt lines from each tenant's ERP database into
 * LANTAVIAPurchaseReceive. For every tenant row from LANTAVIAHelper.GetERPDB it builds one T-SQL
 * batch. The batch stages changed receipt lines in #TempPOArrive, adds new attribute combinations
 * to LANTAVIAExtension, deletes rows whose receipt line is gone, updates existing rows and inserts
 * new ones. The {0} to {3} placeholders are filled only once the batch is complete. A static lock
 * keeps runs of this class from overlapping within the process.
 */
using Quartz;
using System;
using System.Collections.Generic;
using System.Data;
using log4net;

namespace BrilaTro.FromERP.U8
{
    /// <summary>
    /// 采购验收单
    /// </summary>
    public class LANTAVIAInspection : IJob
    {
        /// <summary>
        /// Static, so it is shared by all instances of this job class and serialises overlapping
        /// triggers of this job only.
        /// </summary>
        private static object key = new object();
        /// <summary>
        /// Logger named after the declaring type, resolved once through reflection.
        /// </summary>
        private static readonly ILog log = log4net.LogManager.GetLogger(System.Reflection.MethodBase.GetCurrentMethod().DeclaringType);
        /// <summary>
        /// Quartz entry point: runs the work under the class-wide lock between start and end
        /// markers, and logs and swallows any exception.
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
        /// Does the synchronisation and can be called without Quartz. Each tenant runs in its own
        /// try block, so one failing batch is logged and the loop continues with the next tenant.
        /// </summary>
        public void Execute()
        {
            try
            {
                var ConnectString = LANTAVIAHelper.GetConnectString();
                var ns = this.GetType().Namespace;

                DataTable dt = LANTAVIAHelper.GetERPDB(ConnectString);

                foreach (DataRow erpdbinfo in dt.Rows)
                {
                    try
                    {
                    string strColumn = "";
                    // Config comes from the LANTAVIAPurchaseReceive entry, keyed here by
                    // TenantCode. Each row appends ",ERPColumn AS WMSColumn", or ",'' AS
                    // WMSColumn" when ERPColumn is empty. The result fills {2} after TenantId in
                    // the select list, and stays empty when there are no config rows.
                    DataTable Configdt = LANTAVIAHelper.GetConfigStr(ConnectString, "LANTAVIAPurchaseReceive", erpdbinfo["TenantCode"].ToString());
                    foreach (DataRow dr in Configdt.Rows)
                    {
                        if (dr["ERPColumn"].ToString() == "")
                        {
                            strColumn = strColumn + ",'' AS " + dr["WMSColumn"];
                        }
                        else
                        {
                            strColumn = strColumn + "," + dr["ERPColumn"] + " AS " + dr["WMSColumn"];
                        }
                    }

                    var ERPDB = LANTAVIAHelper.GetConfigString()["ERPDB"];
                    var TenantId = erpdbinfo["TenantId"].ToString();
                    var TenantCode = erpdbinfo["TenantCode"].ToString();
                    var LogType = this.GetType().Name + TenantCode;
                    var ErpID = erpdbinfo["ErpID"].ToString();
                    // Fills the database-name template with TenantId; the result is the {1} prefix
                    // on every ERP table in the batch.
                    ERPDB = string.Format(ERPDB, TenantId);

                    // Stages receipt lines of organisation {3} changed since @LastTime:
                    // ReceivementType 0 or 1, BizType not '326', line Status '2' or '3', SplitFlag
                    // 0 or 2, QC conclusion -1, 0, 6 or 7, and a non-null warehouse code. Type 0
                    // yields Type '1' with ArriveQtyCU as Quantity; type 1 yields Type '2' with
                    // RejectQtyTU. Colspan is the '~' key of the attribute columns, with the lot
                    // code as cBatch. RETURN ends the batch when nothing was staged.
                    string sql = @"  SELECT CAST(a.ID AS NVARCHAR(50)) AS ERPAutoid,
                                        a.DocNo AS RCVCode,
                                        CAST(b.DocLineNo AS NVARCHAR(50)) AS Sequence,
										b.SrcDoc_SrcDocNo  as SourceCode,
                                        CAST(b.SrcDoc_SrcDocLineNo AS NVARCHAR(50)) as SourceSequence,
										c.Code AS InvCode,
                                        CASE WHEN A.ReceivementType=0 THEN B.ArriveQtyCU  ELSE B.RejectQtyTU END as Quantity ,
                                        0 as Amount,
										0 as RCVQuantity,
										d.Code AS WarehouseCode,
										'1' as Status,
                                        Case When a.ReceivementType='0' Then '1' ELSE '2' END AS Type,
								   	    a.CreatedBy  as  CreatePerson,
										a.CreatedOn as CreateDateTime,
										a.ID as RCVID,
										b.ID as RCVDetailID,
                                        ISNULL(a.ModifiedOn, a.CreatedOn) AS MTIME,
										isnull(e.Code,'') ProjectCode,isnull(b.InvLotCode,'') cBatch,'' version ,isnull(brand.code,'') brand,
                                isnull(cfv1.code,'') as cFree1,
                                isnull(cfv2.code,'') as cFree2,
                                isnull(cfv3.code,'') as cFree3,
                                        '' as cFree4,
                                        '' as cFree5,
                                        '' as cFree6,
                                        '' as cFree7,
                                        '' as cFree8,
                                        '' as cFree9,
                                        '' as cFree10,
                                        A25.Name AS TransUnit,
                                        CAST('' AS NVARCHAR(500)) as Colspan,  '{0}' as TenantId 
                                         {2}
                                         INTO #TempPOArrive
                                        FROM {1}.dbo.PM_Receivement a 
                                        INNER JOIN {1}.dbo.PM_RcvLine b ON a.ID = b.Receivement

                                        left join {1}.dbo.CBO_Supplier brand on b.Mfc_Supplier=brand.id
                                        left join {1}.dbo.CBO_FreeValue cfv1 on B.ItemInfo_ItemOpt1=cfv1.id
                                        left join {1}.dbo.CBO_FreeValue cfv2 on B.ItemInfo_ItemOpt2=cfv2.id
                                        left join {1}.dbo.CBO_FreeValue cfv3 on B.ItemInfo_ItemOpt3=cfv3.id

                                        LEFT JOIN {1}.dbo.CBO_ItemMaster c ON c.ID=b.ItemInfo_ItemID
                                        LEFT JOIN {1}.dbo.CBO_Wh d ON d.ID=b.Wh
                                        LEFT JOIN {1}.dbo.CBO_Project e ON e.ID=b.Project
                                        LEFT JOIN {1}.dbo.CBO_Project_Trl ee ON ee.ID=e.ID
									    INNER JOIN {1}.dbo.Base_Organization f on f.ID=a.Org
                                        LEFT JOIN {1}.DBO.QC_QCDoc g on g.ID=b.QCBill
                                        LEFT JOIN {1}.DBO.CBO_Operators h on h.Code=b.DescFlexSegments_PubDescSeg13 and h.Org=f.ID
                                        LEFT JOIN {1}.DBO.CBO_Operators_Trl hh on hh.ID=h.ID
                                        LEFT JOIN {1}.DBO.CBO_Supplier i on i.ID=a.Supplier_Supplier
                                        LEFT JOIN {1}.DBO.CBO_Supplier_Trl ii on ii.ID=i.ID
                                        LEFT JOIN {1}.dbo.[Base_UOM] as A24 on (b.TradeUOM = A24.[ID]) 
                                        LEFT JOIN {1}.dbo.[Base_UOM_Trl] as A25 on (A25.SysMlFlag = 'zh-CN') and (A24.[ID] = A25.[ID])
                                        WHERE ISNULL(a.ModifiedOn, a.CreatedOn)>=@LastTime 
										AND a.ReceivementType IN (0,1) AND a.BizType!='326' AND f.ID='{3}'
                                        AND b.Status IN ('2','3') AND (b.SplitFlag=0 OR b.SplitFlag=2)
                                        AND b.QCQCConclusion IN (-1,0,6,7) AND d.Code IS NOT NULL AND IsInitEvaluation='false'
                                          update #TempPOArrive set Colspan=isNULL(ProjectCode,'')+'~'+isNULL(cBatch,'')+'~'+isNULL(Version,'')+'~'+isNULL(Brand,'')+'~'+isNULL(cFree1,'')+'~'+isnull(cFree2,'')+'~'+isnull(cFree3,'')+'~'+isnull(cFree4,'')+'~'+isnull(cFree5,'')+'~'+isnull(cFree6,'')+'~'+isnull(cFree7,'')+'~'+isnull(cFree8,'')+'~'+isnull(cFree9,'')+'~'+isnull(cFree10,'')
                                select distinct
                                Colspan,ProjectCode,cFree1,cFree2,cFree3,cFree4,cFree5,cFree6,cFree7,cFree8,cFree9,cFree10,TenantId,cBatch,version ,brand
                                INTO #TempExtension
                                from  #TempPOArrive
                                        IF NOT EXISTS(SELECT * FROM #TempPOArrive)
                                        RETURN";

                    // @LastTime is not declared in this text. Everything appended after this point
                    // follows the string returned by LANTAVIAHelper.Time for this log type, tenant
                    // and staging table.
                    sql = LANTAVIAHelper.Time(ns, LogType, TenantId, sql,"#TempPOArrive");

                    // New LANTAVIAExtension rows come from #TempExtension, anti-joined on the
                    // rebuilt '~' key and tenant. Only unseen combinations are inserted, and the
                    // later INNER JOINs on Colspan can then match each staged line.
                    Dictionary<string, string> dic = new Dictionary<string, string>();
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
                    dic.Add("CreationTime", "GetDate()");
                    dic.Add("CreatorUserId", "'job'");
                    dic.Add("CreatorUserName", "'job'");
                    dic.Add("TenantId", "'" + TenantId + "'");
                    sql = sql + LANTAVIAHelper.InsertSQL("LANTAVIAExtension", dic) + @"#TempExtension a
                        LEFT JOIN LANTAVIAExtension b ON a.ProjectCode+'~'+a.cBatch+'~'+a.Version+'~'+a.Brand+'~'+a.cFree1+'~'+a.cFree2+'~'+a.cFree3+'~'+a.cFree4+'~'+a.cFree5+'~'+a.cFree6+'~'+a.cFree7+'~'+a.cFree8+'~'+a.cFree9+'~'+a.cFree10=b.Colspan   and a.TenantId=b.TenantId
                        WHERE b.Colspan IS NULL";

                    // Deletes this tenant's receipt rows whose RCVDetailID matches no PM_RcvLine
                    // ID any more, regardless of their other columns. Because it follows the
                    // RETURN, it runs only when some line changed.
                    sql += @"
--删除数据

SELECT  a.RCVDetailID INTO #tableLANTAVIAPurchaseReceive
FROM LANTAVIAPurchaseReceive a With(NoLock)
LEFT JOIN {1}.dbo.PM_RcvLine b With(NoLock) ON a.RCVDetailID=b.ID
		WHERE a.TenantId='{0}' and b.ID IS NULL

	DELETE LANTAVIAPurchaseReceive 
	WHERE TenantId='{0}' and  RCVDetailID IN ( SELECT RCVDetailID from #tableLANTAVIAPurchaseReceive)

";

                    // Column map shared by the update and insert. Quantity and WarehouseQuantity
                    // are both the absolute staged quantity; InitialQuantity is 0 and LocationCode
                    // empty. WarehouseId comes from LantaviaWarehouse by code and is NULL when no
                    // warehouse matches.
                    Dictionary<string, string> dic1 = new Dictionary<string, string>();
                    dic1.Add("RCVCode", "a.RCVCode");
                    dic1.Add("Sequence", "a.Sequence");
                    dic1.Add("SourceCode", "a.SourceCode");
                    dic1.Add("SourceSequence", "a.SourceSequence");
                    dic1.Add("InvCode", "a.InvCode");
                    dic1.Add("InventoryId", "d.Id");
                    dic1.Add("Quantity", "ABS(a.Quantity)");
                    dic1.Add("WarehouseQuantity", "abs(a.Quantity)");
                    dic1.Add("InitialQuantity", "0");
                    dic1.Add("Amount", "a.Amount");
                    dic1.Add("WarehouseCode", "a.WarehouseCode");
                    dic1.Add("TransUnit", "a.TransUnit");
                    dic1.Add("WarehouseId", "e.ID");
                    dic1.Add("LocationCode", "''");
                    dic1.Add("RCVDetailID", "a.RCVDetailID");
                    dic1.Add("RCVID", "a.RCVID");
                    dic1.Add("CreateDateTime", "a.CreateDateTime");
                    dic1.Add("CreatePerson", "a.CreatePerson");
                    dic1.Add("Status", "a.Status");
                    dic1.Add("ExtensionID", "c.ID");
                    dic1.Add("Type", "a.Type");

                    // Config columns are read back from the staging table under their WMS names. A
                    // name already in dic1, or one added later for the insert, makes
                    // Dictionary.Add throw and skips this tenant.
                    foreach (DataRow dr in Configdt.Rows)
                    {
                        dic1.Add(dr["WMSColumn"].ToString(), "a." + dr["WMSColumn"].ToString());
                    }
                    // Updates rows matching on RCVDetailID and tenant. ICSINVENTORY is INNER
                    // JOINed here, so a line whose item code is not in ICSINVENTORY is neither
                    // updated nor inserted. Lines without a LANTAVIAExtension row are skipped as
                    // well.
                    sql = sql + LANTAVIAHelper.UpdateSQL("b", dic1) + @" #TempPOArrive a
                            INNER JOIN LANTAVIAPurchaseReceive b ON a.RCVDetailID=b.RCVDetailID and a.TenantId=b.TenantId
                             inner join LANTAVIAExtension c on a.Colspan=c.Colspan    and a.TenantId=c.TenantId                            
                            INNER JOIN ICSINVENTORY d ON a.InvCode=d.ItemCode   and a.TenantId=d.TenantId                         
                            LEFT JOIN LantaviaWarehouse e ON a.WarehouseCode=e.WarehouseCode   and a.TenantId=e.TenantId

                            WHERE a.TenantId='" + TenantId + @"' ";

                    // Added only after the UPDATE text is built, so these values are written on
                    // insert and never overwritten. CreationTime is the receipt's MTIME, and
                    // RCVQuantity is the staged 0.
                    dic1.Add("CreationTime", "a.MTime");
                    dic1.Add("CreatorUserId", "'job'");
                    dic1.Add("CreatorUserName", "'job'");
                    dic1.Add("TenantId", "'" + TenantId + "'");
                    dic1.Add("RCVQuantity", "a.RCVQuantity");


                    // Starts the INSERT on its own line after the UPDATE's WHERE clause.
                    sql += "\r\n";

                    // Inserts staged lines with no existing row for their RCVDetailID and tenant,
                    // using the same joins as the update.
                    sql = sql + LANTAVIAHelper.InsertSQL("LANTAVIAPurchaseReceive", dic1) + @"  #TempPOArrive a
                            LEFT JOIN LANTAVIAPurchaseReceive b ON a.RCVDetailID=b.RCVDetailID and a.TenantId=b.TenantId
                            inner join LANTAVIAExtension c on a.Colspan=c.Colspan    and a.TenantId=c.TenantId
                            INNER JOIN ICSINVENTORY d ON a.InvCode=d.ItemCode   and a.TenantId=d.TenantId                         
                            LEFT JOIN LantaviaWarehouse e ON a.WarehouseCode=e.WarehouseCode   and a.TenantId=e.TenantId
                            WHERE b.RCVDetailID IS NULL and a.TenantId='" + TenantId + "' ";

                    // Drops the staging tables at the end; these statements are skipped when
                    // RETURN fired earlier.
                    sql += "DROP TABLE #TempPOArrive";
                    sql += @"  DROP TABLE #TempExtension DROP TABLE #tableLANTAVIAPurchaseReceive";

                    // Fills the shared placeholders across the whole batch: {0} TenantId, {1} ERP
                    // database, {2} config columns, {3} ErpID. A literal brace in appended text
                    // would make string.Format throw.
                    sql = string.Format(sql, TenantId, ERPDB, strColumn, ErpID);

                    // Executes the tenant's batch; nothing is logged on success.
                    LANTAVIAHelper.ExecuteDate(ConnectString, sql);
                    }
                    catch (Exception ex)
                    {
                        // Prefixes the tenant code so the failing tenant can be identified in the
                        // log.
                        log.Error(erpdbinfo["TenantCode"] + ": " + ex.ToString());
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
