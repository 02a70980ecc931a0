/*
 * Copies ERP goods-receipt lines into the WMS inspection-line table, once per tenant, as a Quartz
 * job. For each tenant row it builds one SQL batch and runs it against the WMS database. The batch
 * stages matching receipt lines in #TempINSL and adds any new batch/attribute combinations to
 * LANTAVIAExtension. It then updates inspection lines that already exist, inserts the missing ones
 * and drops the temp tables. The order matters: extension rows are written before the update and
 * insert, which inner-join on them.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Data;
using System.Web;
using BrilaTro.FromERP;
using log4net;
using Quartz;

namespace BrilaTro.FromERP
{
    /// <summary>
    /// 到货检验
    /// </summary>
    public class LANTAVIAInspectionLine :IJob
    {
        /// <summary>
        /// Static lock object, so overlapping firings in this process run one at a time, even on
        /// separate job instances.
        /// </summary>
        private static object key = new object();
        static ILog log = LogManager.GetLogger(System.Reflection.MethodBase.GetCurrentMethod().DeclaringType);
        /// <summary>
        /// Quartz entry point; it holds the lock for the whole run and logs rather than rethrows
        /// any exception, so a failure never reaches the scheduler.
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
        /// Builds and executes the batch for each tenant; it is also callable directly without the
        /// lock.
        /// </summary>
        public void Execute()
        {
            try
            {
                // The WMS connection string serves both for reading tenants and configuration and
                // for executing every generated batch.
                string DBWMS = LANTAVIAHelper.GetConnectString();
                string nameSpace = GetType().Namespace;

                // Each row supplies TenantCode, TenantId and ErpID; the try/catch sits outside
                // this loop, so an exception for one tenant skips all remaining tenants in this
                // run.
                foreach (DataRow item in LANTAVIAHelper.GetERPDB(DBWMS).Rows)
                {
                    #region 变量在循环里赋值，只有方便

                    // Extra SELECT columns, each starting with a comma, so they can be appended
                    // after TenantId at placeholder {2}.
                    string extensionColumns = "";
                    // Per-tenant column mappings for this job; the same rows later extend the
                    // update/insert field list, so each WMSColumn becomes both a temp-table column
                    // and a target column.
                    DataTable dtSql = LANTAVIAHelper.GetConfigStr(DBWMS, "LANTAVIAInspectionLine", item["TenantCode"].ToString());
                    foreach (DataRow row in dtSql.Rows)
                    {
                        // An empty ERPColumn yields a blank literal, e.g. WMSColumn "Remark" gives
                        // ",'' AS Remark"; otherwise ERPColumn "b.Memo" gives ",b.Memo AS Remark".
                        if (row["ERPColumn"].ToString() == "")
                        {
                            extensionColumns += ",'' AS " + row["WMSColumn"].ToString();
                        }
                        else
                        {
                            extensionColumns += "," + row["ERPColumn"].ToString() + " AS " + row["WMSColumn"].ToString();
                        }
                    }
                    // The configured ERP database name is a format template, filled with the
                    // tenant id below and substituted for {1} in every ERP table reference.
                    string DB = LANTAVIAHelper.GetConfigString()["ERPDB"];
                    string TenantId = item["TenantId"].ToString();
                    string TenantCode = item["TenantCode"].ToString();
                    // Job name plus tenant code, passed to the time helper so each tenant is
                    // tracked under its own name.
                    string jobName = GetType().Name + TenantCode;
                    string erpId = item["ErpID"].ToString();
                    DB = string.Format(DB, TenantId);

                    // Placeholders are filled at the end: {0} tenant id, {1} ERP database, {2}
                    // extension columns, {3} ERP organisation id. Rows are limited to those
                    // changed since @LastTime via ISNULL(ModifiedOn, CreatedOn). Colspan joins the
                    // fourteen attribute fields with '~', e.g. ProjectCode P1 and batch B7 with
                    // the rest empty give "P1~B7" followed by twelve more tildes. If no row
                    // qualifies, RETURN ends the batch before the extension, update, insert and
                    // drop statements.
                    string body = @"  SELECT 
                                        b.ID as RCVDetailID,
                                        a.DocNo AS DocNo,
                                        CAST(b.DocLineNo AS NVARCHAR(50)) AS DocLineNo,
										b.SrcDoc_SrcDocNo  as SourceDocNo,
                                        CAST(b.SrcDoc_SrcDocLineNo AS NVARCHAR(50)) as SourceLineNo,
                                        'New' as LineStatus,
                                        a.CreatedBy as InspectionUser,
                                        FORMAT(SYSDATETIME(), 'yyyy-MM-dd HH:mm:ss.fffffff') AS InspectionDate,
                                        ISNULL(a.ModifiedOn, a.CreatedOn) AS MTIME,
                                        ICSDN.ID AS SourceLineId,
                                        ICSPO.ID as SourceLineTransId,
										--c.Code AS InvCode,
                                        --CASE WHEN A.ReceivementType=0 THEN B.ArriveQtyCU  ELSE B.RejectQtyTU END as Quantity ,
                                        --0 as Amount,
										--0 as RCVQuantity,
										--d.Code AS WarehouseCode,
										--'1' as Status,
                                        --Case When a.ReceivementType='0' Then '1' ELSE '2' END AS Type,
								   	    --a.CreatedBy  as  CreatePerson,
										--a.CreatedOn as CreateDateTime,
										--a.ID as RCVID,
										
                                        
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
                                         INTO #TempINSL
                                        FROM {1}.dbo.PM_Receivement a 
                                        INNER JOIN {1}.dbo.PM_RcvLine b ON a.ID = b.Receivement
left join dbo.LantaviaDeliveryNotice ICSDN on ICSDN.DNDetailID=B.id
left join dbo.LantaviaPurchaseOrder  ICSPO on ICSPO.PODetailId=ICSDN.PODetailId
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

                                        WHERE a.ReceivementType IN (0,1) 
                                            AND a.BizType!='326' 
                                            AND b.Status IN ('2','3') 
                                            AND (b.SplitFlag=0 OR b.SplitFlag=2)
                                            AND b.QCQCConclusion IN (-1,0,6,7) 
                                            AND d.Code IS NOT NULL 
                                            AND IsInitEvaluation='false'
                                            AND ISNULL(a.ModifiedOn, a.CreatedOn)>=@LastTime 
                                            AND f.ID='{3}'

                                          update #TempINSL set Colspan=isNULL(ProjectCode,'')+'~'+isNULL(cBatch,'')+'~'+isNULL(Version,'')+'~'+isNULL(Brand,'')+'~'+isNULL(cFree1,'')+'~'+isnull(cFree2,'')+'~'+isnull(cFree3,'')+'~'+isnull(cFree4,'')+'~'+isnull(cFree5,'')+'~'+isnull(cFree6,'')+'~'+isnull(cFree7,'')+'~'+isnull(cFree8,'')+'~'+isnull(cFree9,'')+'~'+isnull(cFree10,'')
                                select distinct
                                Colspan,ProjectCode,cFree1,cFree2,cFree3,cFree4,cFree5,cFree6,cFree7,cFree8,cFree9,cFree10,TenantId,cBatch,version ,brand
                                INTO #TempExtension
                                from  #TempINSL
                                        IF NOT EXISTS(SELECT * FROM #TempINSL)
                                        RETURN";
                    // The helper receives the job identity, the query text and the temp-table
                    // name; the query depends on @LastTime, which is not declared in the text
                    // built here.
                    body = LANTAVIAHelper.Time(nameSpace, jobName, TenantId, body, "#TempINSL");
                    #region 批次扩展属性插入语句
                    // Columns for new LANTAVIAExtension rows, each mapped to a SQL expression over
                    // the #TempExtension alias a.
                    Dictionary<string, string> dicEXT = new Dictionary<string, string>();
                    dicEXT.Add("BatchCode", "a.cBatch");
                    dicEXT.Add("version", "a.version");
                    dicEXT.Add("brand", "a.brand");
                    dicEXT.Add("ProjectCode", "a.ProjectCode");
                    dicEXT.Add("cFree1", "a.cFree1");
                    dicEXT.Add("cFree2", "a.cFree2");
                    dicEXT.Add("cFree3", "a.cFree3");
                    dicEXT.Add("cFree4", "a.cFree4");
                    dicEXT.Add("cFree5", "a.cFree5");
                    dicEXT.Add("cFree6", "a.cFree6");
                    dicEXT.Add("cFree7", "a.cFree7");
                    dicEXT.Add("cFree8", "a.cFree8");
                    dicEXT.Add("cFree9", "a.cFree9");
                    dicEXT.Add("cFree10", "a.cFree10");
                    dicEXT.Add("Colspan", "a.Colspan");
                    dicEXT.Add("CreationTime", "GetDate()");
                    dicEXT.Add("CreatorUserId", "'job'");
                    dicEXT.Add("CreatorUserName", "'job'");
                    // The tenant id is embedded as a quoted literal because the insert selects it
                    // as a constant.
                    dicEXT.Add("TenantId", "'" + TenantId + "'");
                    #endregion

                    // Only combinations whose rebuilt '~' key has no LANTAVIAExtension row for the
                    // same tenant are inserted. #TempExtension is DISTINCT, so each combination is
                    // added once per run. The helper output is followed directly by the source
                    // table and joins.
                    body += LANTAVIAHelper.InsertSQL("LANTAVIAExtension", dicEXT) + @"#TempExtension a
                        LEFT JOIN LANTAVIAExtension b ON a.ProjectCode+'~'+a.cBatch+'~'+a.Version+'~'+a.Brand+'~'+a.cFree1+'~'+a.cFree2+'~'+a.cFree3+'~'+a.cFree4+'~'+a.cFree5+'~'+a.cFree6+'~'+a.cFree7+'~'+a.cFree8+'~'+a.cFree9+'~'+a.cFree10=b.Colspan   and a.TenantId=b.TenantId
                        WHERE b.Colspan IS NULL";

                    body += @"
";

                    // This text contains only SQL comments; its {0} and {1} are still filled by
                    // the final string.Format, which then runs without error.
                    body += @"--删除数据

--SELECT  a.RCVDetailID INTO #tableLANTAVIAInspectionLine
--FROM LANTAVIAInspectionLine a With(NoLock)
--LEFT JOIN {1}.dbo.PM_RcvLine b With(NoLock) ON a.RCVDetailID=b.ID
		--WHERE a.TenantId='{0}' and b.ID IS NULL

	--DELETE LANTAVIAInspectionLine 
	--WHERE TenantId='{0}' and  RCVDetailID IN ( SELECT RCVDetailID from #tableLANTAVIAInspectionLine)

";

                    #region 更新和插入字段
                    // Shared field map: it first feeds the UPDATE, and then, with creation fields
                    // added, the INSERT.
                    Dictionary<string, string> dicEQ = new Dictionary<string, string>();
                    dicEQ.Add("DocNo", "a.DocNo");
                    dicEQ.Add("DocLineNo", "a.DocLineNo");
                    dicEQ.Add("SourceCode", "a.SourceDocNo");
                    dicEQ.Add("SourceSequence", "a.SourceLineNo");
                    dicEQ.Add("LineStatus", "a.LineStatus");
                    dicEQ.Add("InspectionUser", "a.InspectionUser");
                    dicEQ.Add("InspectionDate", "a.InspectionDate");
                    dicEQ.Add("LastModifierUserId", "'job'");
                    dicEQ.Add("LastModifierUserName", "'job'");
                    dicEQ.Add("LastModificationTime", "a.Mtime");
                    // Configured WMS columns are copied by the same name from #TempINSL. A name
                    // that repeats one of the keys above makes Add throw and ends the run.
                    foreach (DataRow row in dtSql.Rows)
                    {
                        dicEQ.Add(row["WMSColumn"].ToString(), "a." + row["WMSColumn"].ToString());
                    }
                    // Existing lines are matched on DocNo, DocLineNo and TenantId. The inner join
                    // to LANTAVIAExtension skips rows whose Colspan has no extension row, which
                    // the preceding insert normally supplies.
                    body += LANTAVIAHelper.UpdateSQL("b", dicEQ) + @" #TempINSL a
                            INNER JOIN LANTAVIAInspectionLine b ON (a.docno=b.docno and a.DocLineNo=b.DocLineNo) and a.TenantId=b.TenantId
                             inner join LANTAVIAExtension c on a.Colspan=c.Colspan    and a.TenantId=c.TenantId                            
                            --INNER JOIN ICSINVENTORY d ON a.InvCode=d.ItemCode   and a.TenantId=d.TenantId                         
                            --LEFT JOIN LantaviaWarehouse e ON a.WarehouseCode=e.WarehouseCode   and a.TenantId=e.TenantId

                            WHERE a.TenantId='" + TenantId + @"' ";
                    // These keys are added only after the UPDATE text is built, so updates never
                    // overwrite CreationTime or the creator fields.
                    dicEQ.Add("CreationTime", "a.MTime");
                    dicEQ.Add("CreatorUserId", "'job'");
                    dicEQ.Add("CreatorUserName", "'job'");
                    dicEQ.Add("TenantId", "'" + TenantId + "'");
                    body += @"
";
                    // Inserts only lines with no existing match. Because it runs after the UPDATE,
                    // new lines are not also updated in the same batch; their CreationTime is the
                    // ERP modified-or-created time.
                    body += LANTAVIAHelper.InsertSQL("LANTAVIAInspectionLine", dicEQ) + @"  #TempINSL a
                            LEFT JOIN LANTAVIAInspectionLine b ON (a.docno=b.docno and a.DocLineNo=b.DocLineNo) and a.TenantId=b.TenantId
                            inner join LANTAVIAExtension c on a.Colspan=c.Colspan    and a.TenantId=c.TenantId
                            -- INNER JOIN ICSINVENTORY d ON a.InvCode=d.ItemCode   and a.TenantId=d.TenantId                         
                            -- LEFT JOIN LantaviaWarehouse e ON a.WarehouseCode=e.WarehouseCode   and a.TenantId=e.TenantId
                            WHERE (b.docno IS NULL and b.DocLineNo is null) 
                                   and a.TenantId='" + TenantId + @"' ";
                    #endregion

                    #region 最后删除临时表
                    // Explicit drops free the temp tables for the next tenant's batch, which may
                    // run on the same session.
                    body += @" DROP TABLE #TempINSL";

                    body += @" DROP TABLE #TempExtension ";
                    #endregion
                    #endregion
                    // Runs once on the whole batch, so every {n} in any appended fragment is
                    // replaced. The tenant id, database name, configured columns and ERP id are
                    // inserted as raw text.
                    body = string.Format(body, TenantId, DB, extensionColumns, erpId);
                    // The whole batch is executed in one call, so a failing statement aborts this
                    // tenant and, through the outer catch, all later tenants.
                    LANTAVIAHelper.ExecuteDate(DBWMS, body);
                    log.Info(body);
                }
            }
            catch (Exception ex)
            {
                // Logged only; the scheduler sees success, and the batch text is not logged for a
                // failed tenant because the info log comes after execution.
                log.Error(ex.ToString());
            }
        }

    }
}
