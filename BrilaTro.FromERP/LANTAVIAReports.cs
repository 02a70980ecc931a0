/*
 * Two Quartz jobs copy ERP records into local tables for each tenant row returned by
 * LANTAVIAHelper.GetERPDB: completion-apply lines go into LANTAVIACompleteReport and
 * purchase-order lines go into LANTAVIADeliveryNotice. For each tenant, Execute builds one SQL
 * batch. The batch selects ERP rows changed at or after @LastTime into a temp table, registers new
 * attribute combinations (Colspan) in LANTAVIAExtension, deletes local rows whose ERP line is
 * gone, updates matching rows, inserts new ones and drops the temp tables. Tenant-configured
 * ERPColumn/WMSColumn pairs add extra selected columns and matching target columns. The
 * placeholders {0} to {3} stay in the text until a single string.Format at the end, and then
 * LANTAVIAHelper.ExecuteDate runs the batch.
 */
using log4net;
using MySql.Data.MySqlClient;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using NPinyin;
using Quartz;
using Quartz.Collection;
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Reflection;
using System.Reflection.Emit;
using System.Web;

namespace BrilaTro.FromERP
{
    /// <summary>
    /// Quartz job that syncs ERP completion-apply lines for each tenant into
    /// LANTAVIACompleteReport, matching existing rows on CRTDetailID and TenantId.
    /// </summary>
    public class LANTAVIACompleteReport : IJob
    {
        //线程锁对象
        static readonly object key = new object();
        static readonly ILog log = LogManager.GetLogger(System.Reflection.MethodBase.GetCurrentMethod().DeclaringType);
        /// <summary>
        /// Quartz entry point. The static key makes overlapping firings of this job class in one
        /// process run one after another, and any exception is logged instead of being rethrown to
        /// the scheduler.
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
        /// Runs one read-config, build-SQL, execute cycle per tenant. The try wraps the whole
        /// tenant loop, so an exception for one tenant, such as a duplicate Dictionary key below,
        /// ends the run for every tenant after it.
        /// </summary>
        public void Execute()
        {
            try
            {
                // One connection string serves the config reads and the batch itself, so LANTAVIA
                // tables are addressed without a prefix and ERP tables through the {1}.dbo
                // qualifier.
                string LANTAVIAConnectString = LANTAVIAHelper.GetConnectString();

                // The namespace, not the class name, is passed to Time as its first argument;
                // jobName carries the class name.
                string name = this.GetType().Namespace;
                // Each row here is one tenant, and TenantId, TenantCode and ErpID are read from
                // it.
                DataTable ERPDB = LANTAVIAHelper.GetERPDB(LANTAVIAConnectString);
                foreach (DataRow item in ERPDB.Rows)
                {
                    string extensionColumns = "";
                    // Config rows for this job are looked up by tenant code; each row pairs an
                    // ERPColumn expression with a WMSColumn target name.
                    DataTable dt = LANTAVIAHelper.GetConfigStr(LANTAVIAConnectString, "LantaviaCompleteReport", item["TenantCode"].ToString());
                    foreach (DataRow item2 in dt.Rows)
                    {
                        // An empty ERPColumn yields an empty-string column, so the target column
                        // still exists in #TempCRT. Example: rows (A.Remark, Memo) and ('', Note)
                        // build ",A.Remark AS Memo,'' AS Note", which is spliced in at {2} right
                        // after TenantId.
                        if (item2["ERPColumn"].ToString() == "")
                        {
                            extensionColumns = extensionColumns + ",'' AS " + item2["WMSColumn"].ToString();
                        }
                        else
                        {
                            extensionColumns = extensionColumns + "," + item2["ERPColumn"].ToString() + " AS " + item2["WMSColumn"].ToString();
                        }
                    }
                    // ERPDB is a name template formatted with the tenant id: a template X_{0} with
                    // tenant id 7 becomes X_7, which then replaces every {1} so the query reads
                    // that tenant's ERP database.
                    string dbname = LANTAVIAHelper.GetConfigString()["ERPDB"];
                    string tenantid = item["TenantId"].ToString();
                    string tenantcode = item["TenantCode"].ToString();
                    // Class name plus tenant code, so the name handed to Time differs for each
                    // tenant.
                    string jobName = this.GetType().Name + tenantcode;
                    // ErpID fills {3} and limits rows to documents whose organization (I.id)
                    // matches it.
                    string Organization_id = item["ErpID"].ToString();
                    dbname = string.Format(dbname, tenantid);
                    // Step 1 selects approved lines (DocState=2) changed at or after @LastTime
                    // into #TempCRT, joining LANTAVIAInventory and LANTAVIAWarehouse by code for
                    // local ids. An empty lot number becomes today's date as yyyyMMdd, with month
                    // 3 padded to '03'. Colspan joins the fourteen attribute fields with '~', so
                    // ProjectCode P1 and batch L7 with all else empty give P1~L7 followed by
                    // twelve tildes. If nothing qualifies, RETURN ends the batch, so no step
                    // appended below runs, deletes included.
                    string sql = @"
                                      select DISTINCT 

                                        A.DocNo AS CRTCode,
                                        B.LineNum AS Sequence,
                                        F.docno  as SourceCode,
                                        --CAST(b. AS NVARCHAR(50)) as SourceSequence,
                                        '1' as SourceSequence,
                                        ICSINV.id as InventoryId,									
                                        C.Code AS InvCode,
                                        UU.name as TransUnit,
                                        B.EligibleQty AS Quantity,
                                        0 AS InitialQuantity,
                                        0 AS Amount,
                                        0 as CRTQuantity,
                                        ICSWH.id as WHId,
                                        E.Code AS WHCode,
                                        '1' as type,
                                        A.DocState AS ERPStatus,

                                        --D.Code AS DepCode,
                                        --'1' AS MOStatus,
                                        --A.Remark AS MOMemo,
                                        --F.StartDate AS StartDate,
                                        --F.CompleteDate AS DueDate,
                                        --F.ID AS MOID,
                                        --F.ID AS MODetailID,

                                        CAST(A.ID AS NVARCHAR(50)) AS CRTID,
                                        CAST(B.ID AS NVARCHAR(50)) AS CRTDetailID,
                                        A.CreatedBy AS CreatePerson,
                                        A.CreatedOn AS CreateDateTime,
                                        ISNULL(B.ModifiedOn,B.CreatedOn) as MTIME,

                                        ISNULL(G.Code,'') AS ProjectCode,
                                        Case When ISNULL(B.ProductLotNo,'')='' Then Convert(nvarchar,YEAR(GETDATE()))+RIGHT('00'+Convert(nvarchar,MONTH(GETDATE())),2)+RIGHT('00'+Convert(nvarchar,DAY(GETDATE())),2)
                                        ELSE B.ProductLotNo END as cBatch
                                        ,'' AS version
                                        ,'' AS brand
                                        ,'' as cFree1
                                        ,'' as cFree2
                                        ,'' as cFree3
                                        ,'' as cFree4
                                        ,'' as cFree5
                                        ,'' as cFree6
                                        ,'' as cFree7
                                        ,'' as cFree8
                                        ,'' as cFree9
                                        ,'' as cFree10
                                        ,CAST('' AS NVARCHAR(500)) as Colspan
                                        ,'{0}' AS TenantId
                                        {2}
                                        into #TempCRT
                                        from {1}.dbo.Complete_CompleteApplyDoc A
                                        LEFT JOIN {1}.dbo.Complete_CompleteApplyDocLine B ON B.CompleteApplyDoc=A.ID
                                        LEFT JOIN {1}.dbo.CBO_ItemMaster C ON C.ID=B.Item
                                        left join LANTAVIAInventory ICSINV on ICSINV.ItemCode=C.Code
                                        LEFT JOIN {1}.dbo.CBO_Department D ON D.ID=A.ApplyDept
                                        LEFT JOIN {1}.dbo.CBO_WH E ON E.ID=B.CompleteWh
                                        left join LANTAVIAWarehouse ICSWH on ICSWH.WarehouseCode=E.Code
                                        LEFT JOIN {1}.dbo.MO_MO F ON F.ID=B.MO
                                        LEFT JOIN {1}.dbo.Base_UOM U on b.ProductUOM=U.ID
                                        LEFT JOIN {1}.dbo.Base_UOM_Trl UU on (U.ID=UU.ID) and UU.SysMlFlag = 'zh-CN'
                                        LEFT JOIN {1}.dbo.CBO_Project G ON G.ID=F.Project
                                        LEFT JOIN {1}.dbo.CBO_Project_Trl GG ON GG.ID=G.ID
                                        LEFT JOIN {1}.dbo.Lot_LotMaster H ON H.ID=B.ProductLotMaster
                                        LEFT JOIN {1}.dbo.Base_Organization I ON I.ID=A.Org
                                        LEFT JOIN (SELECT MAX(Checker) as Checker,SrcDocInfo_SrcDocNo,Org FROM {1}.dbo.QC_QCDocLine GROUP BY SrcDocInfo_SrcDocNo,Org) J
										ON J.SrcDocInfo_SrcDocNo=a.DocNo and J.Org=a.Org
                                        --LEFT JOIN {1}.dbo.QC_QCDocLine J ON J.SrcDocInfo_SrcDocNo=a.DocNo and J.Org=a.Org
                                        LEFT JOIN {1}.DBO.CBO_Operators K on K.Code=B.DescFlexField_PubDescSeg13 and K.Org=I.ID
                                        LEFT JOIN {1}.DBO.CBO_Operators_Trl KK on KK.ID=K.ID
										LEFT JOIN {1}.DBO.CBO_Operators N on N.ID=J.Checker
                                        LEFT JOIN {1}.DBO.CBO_Operators_Trl NN on NN.ID=N.ID
										LEFT JOIN {1}.DBO.UBF_Sys_ExtEnumValue L ON L.ExtEnumType='1001101157664810' AND L.EValue=F.DemandCode
                                        
                                        where  A.DocState=2 
                                            and  ISNULL(B.ModifiedOn,B.CreatedOn)>=@LastTime 
                                            AND I.id='{3}'

                                update #TempCRT set Colspan=isNULL(ProjectCode,'')+'~'+isNULL(cBatch,'')+'~'+isNULL(Version,'')+'~'+isNULL(Brand,'')+'~'+isNULL(cFree1,'')+'~'+isnull(cFree2,'')+'~'+isnull(cFree3,'')+'~'+isnull(cFree4,'')+'~'+isnull(cFree5,'')+'~'+isnull(cFree6,'')+'~'+isnull(cFree7,'')+'~'+isnull(cFree8,'')+'~'+isnull(cFree9,'')+'~'+isnull(cFree10,'')
                                select distinct
                                Colspan,ProjectCode,cFree1,cFree2,cFree3,cFree4,cFree5,cFree6,cFree7,cFree8,cFree9,cFree10,TenantId,cBatch,version ,brand
                                INTO #TempExtensionMO
                                from  #TempCRT

                                        IF NOT EXISTS(SELECT * FROM #TempCRT)
                                        RETURN";

                    //获取上次时间
                    sql = LANTAVIAHelper.Time(name, jobName, tenantid, sql, "#TempCRT");      //拼接时间语句


                    #region 明细表数据保存扩展表
                    // Keys are LANTAVIAExtension columns and values are SQL expressions over alias
                    // a (#TempExtensionMO). Quoted literals such as 'job' and the tenant id are
                    // written straight into the statement text.
                    Dictionary<string, string> a = new Dictionary<string, string>();
                    a.Add("BatchCode", "a.cBatch");
                    a.Add("version", "a.version");
                    a.Add("brand", "a.brand");
                    a.Add("ProjectCode", "a.ProjectCode");
                    a.Add("cFree1", "a.cFree1");
                    a.Add("cFree2", "a.cFree2");
                    a.Add("cFree3", "a.cFree3");
                    a.Add("cFree4", "a.cFree4");
                    a.Add("cFree5", "a.cFree5");
                    a.Add("cFree6", "a.cFree6");
                    a.Add("cFree7", "a.cFree7");
                    a.Add("cFree8", "a.cFree8");
                    a.Add("cFree9", "a.cFree9");
                    a.Add("cFree10", "a.cFree10");
                    a.Add("Colspan", "a.Colspan");
                    a.Add("CreationTime", "GetDate()");
                    a.Add("CreatorUserId", "'job'");
                    a.Add("CreatorUserName", "'job'");
                    a.Add("TenantId", "'" + tenantid + "'");


                    // Inserts only attribute combinations not yet stored for this tenant
                    // (b.Colspan IS NULL after the left join). This must come before the update
                    // and insert below, because they inner join LANTAVIAExtension on Colspan and
                    // would drop any row whose combination had no extension record.
                    sql += LANTAVIAHelper.InsertSQL("LANTAVIAExtension", a) + @"#TempExtensionMO a
                        LEFT JOIN LANTAVIAExtension b ON a.ProjectCode+'~'+a.cBatch+'~'+a.Version+'~'+a.Brand+'~'+a.cFree1+'~'+a.cFree2+'~'+a.cFree3+'~'+a.cFree4+'~'+a.cFree5+'~'+a.cFree6+'~'+a.cFree7+'~'+a.cFree8+'~'+a.cFree9+'~'+a.cFree10=b.Colspan  and a.TenantId=b.TenantId
                        WHERE b.Colspan IS NULL";
                    #endregion

                    #region 删除过滤
                    // Collects this tenant's report rows whose CRTDetailID no longer matches any
                    // ERP completion line, then deletes them. Unlike step 1, this is not limited
                    // by @LastTime or by organization.
                    sql += @"
                                --删除数据
                                SELECT  a.CRTDetailID INTO #TempLANTAVIACompleteReport
                                FROM LANTAVIACompleteReport a With(NoLock)
                                LEFT JOIN {1}.dbo.[Complete_CompleteApplyDocLine] b With(NoLock) ON a.CRTDetailID=b.id
	                            WHERE a.TenantId='{0}' 
                                    and b.id IS NULL 

                                DELETE LANTAVIACompleteReport 
                                WHERE TenantId='{0}' 
                                    and  CRTDetailID IN ( SELECT CRTDetailID from #TempLANTAVIACompleteReport)
                                ";
                    #endregion


                    #region 表数据保存指定表
                    // Column map shared by the update and the insert: keys are
                    // LANTAVIACompleteReport columns, and values are expressions over #TempCRT a
                    // and LANTAVIAExtension c. Quantity and WarehouseQuantity both take the ERP
                    // eligible quantity.
                    Dictionary<string, string> b = new Dictionary<string, string>();
                    b.Add("CRTCode", "a.CRTCode");
                    b.Add("Sequence", "a.Sequence");
                    b.Add("SourceCode", "a.SourceCode");
                    b.Add("SourceSequence", "a.SourceSequence");
                    b.Add("Quantity", "a.Quantity");
                    b.Add("WarehouseQuantity", "a.Quantity");
                    b.Add("Amount", "a.Amount");
                    b.Add("InventoryId", "a.InventoryId");
                    b.Add("InvCode", "a.InvCode");
                    b.Add("TransUnit", "a.TransUnit");
                    b.Add("WarehouseId", "a.WHId");
                    b.Add("WarehouseCode", "a.WHCode");
                    b.Add("Type", "a.Type");
                    b.Add("Status", "a.ERPStatus");
                    b.Add("LastModifierUserId", "'job'");
                    b.Add("LastModifierUserName", "'job'");
                    b.Add("LastModificationTime", "a.Mtime");
                    b.Add("CRTID", "a.CRTID");
                    b.Add("CRTDetailID", "a.CRTDetailID");
                    // Links each row to the LANTAVIAExtension record found through its Colspan.
                    b.Add("ExtensionID", "c.ID");


                    // Each configured WMSColumn is copied from the column of the same name
                    // selected into #TempCRT. Dictionary.Add throws on a key already present, so a
                    // WMSColumn equal to a fixed key, or to one added after the update such as
                    // TenantId, stops the run.
                    foreach (DataRow item1 in dt.Rows)
                    {
                        b.Add(item1["WMSColumn"].ToString(), "a." + item1["WMSColumn"].ToString());
                    }
                    // Updates rows already stored for the same CRTDetailID and tenant;
                    // LastModificationTime comes from the ERP line's MTIME.
                    sql += LANTAVIAHelper.UpdateSQL("b", b) + @" #TempCRT a
                            INNER JOIN LANTAVIACompleteReport b ON a.CRTDetailID=b.CRTDetailID  and a.TenantId=b.TenantId
                             inner join LANTAVIAExtension c on a.Colspan=c.Colspan  and a.TenantId=c.TenantId
                            WHERE a.TenantId='" + tenantid + "' ";

                    // Keys added from here on appear in the insert but not in the update. The
                    // creator fields, CreationTime and the zero starting quantities are therefore
                    // set once, and later runs leave them as they are.
                    b.Add("CRTQuantity", "a.CRTQuantity");
                    b.Add("InitialQuantity", "a.InitialQuantity");
                    b.Add("CreationTime", "a.MTime");
                    b.Add("CreatorUserId", "'job'");
                    b.Add("CreatorUserName", "'job'");
                    b.Add("TenantId", "'" + tenantid + "'");
                    // Inserts #TempCRT rows that have no report row yet (b.ID IS NULL after the
                    // left join), so rows updated just above are skipped.
                    sql += "\r\n"; sql += LANTAVIAHelper.InsertSQL("LantaviaCompleteReport", b) + @"  #TempCRT a
                            LEFT JOIN LANTAVIACompleteReport b ON a.CRTDetailID=b.CRTDetailID  and a.TenantId=b.TenantId
                             inner join LANTAVIAExtension c on a.Colspan=c.Colspan  and a.TenantId=c.TenantId
                            WHERE b.ID IS NULL and a.TenantId='" + tenantid + @"' 
                            ";
                    #endregion

                    // Reached only when #TempCRT had rows, because the earlier RETURN ends the
                    // batch otherwise.
                    sql += @" DROP TABLE #TempCRT";
                    sql += @"  DROP TABLE #TempExtensionMO" + @"  DROP TABLE #TempLANTAVIACompleteReport ";
                    // Fills all placeholders at once: {0} tenant id, {1} ERP database name, {2}
                    // configured extra columns, {3} organization id. It runs after every append,
                    // so the delete section's {0} and {1} are filled as well.
                    sql = string.Format(sql, tenantid, dbname, extensionColumns, Organization_id);
                    LANTAVIAHelper.ExecuteDate(LANTAVIAConnectString, sql);
                    // The full batch is logged only after ExecuteDate returns; if it throws, the
                    // catch logs the exception instead.
                    log.Info(sql);
                }
            }
            catch (System.Exception ex)
            {
                log.Error(ex.ToString());
            }
        }
    }

    /// <summary>
    /// Quartz job that syncs ERP purchase-order lines for each tenant into LANTAVIADeliveryNotice,
    /// matched on DNDetailID and TenantId. It follows the same batch steps as
    /// LANTAVIACompleteReport with its own lock and logger.
    /// </summary>
    public class ICSRTDeliveryNotice : IJob
    {
        //线程锁对象
        static readonly object key = new object();
        static readonly ILog log = LogManager.GetLogger(System.Reflection.MethodBase.GetCurrentMethod().DeclaringType);
        /// <summary>
        /// The key is separate from the other job's, so the two job classes can run at the same
        /// time; only firings of this class wait for each other.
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
        /// Same per-tenant loop as the completion job; an exception for one tenant ends the run for
        /// the tenants after it.
        /// </summary>
        public void Execute()
        {
            try
            {
                string LANTAVIAConnectString = LANTAVIAHelper.GetConnectString();
                string name = this.GetType().Namespace;
                DataTable ERPDB = LANTAVIAHelper.GetERPDB(LANTAVIAConnectString);
                foreach (DataRow item in ERPDB.Rows)
                {
                    string extensionColumns = "";
                    // Config rows are looked up here by tenant id under the LANTAVIADeliveryNotice
                    // name.
                    DataTable dt = LANTAVIAHelper.GetConfigStr(LANTAVIAConnectString, "LANTAVIADeliveryNotice", item["TenantId"].ToString());
                    foreach (DataRow item2 in dt.Rows)
                    {
                        if (item2["ERPColumn"].ToString() == "")
                        {
                            extensionColumns = extensionColumns + ",'' AS " + item2["WMSColumn"].ToString();
                        }
                        else
                        {
                            extensionColumns = extensionColumns + "," + item2["ERPColumn"].ToString() + " AS " + item2["WMSColumn"].ToString();
                        }

                    }
                    string dbname = LANTAVIAHelper.GetConfigString()["ERPDB"];
                    string tenantid = item["TenantId"].ToString();
                    string tenantcode = item["TenantCode"].ToString();
                    string jobName = this.GetType().Name + tenantcode;
                    // Fills {3}, which is compared with A6.ID, the purchase order's organization.
                    string Organization_id = item["ErpID"].ToString();
                    dbname = string.Format(dbname, tenantid);

                    // Selects approved PO lines (A2.Status='2') whose order SubType is not '0',
                    // changed at or after @LastTime and belonging to organization {3}. Status is
                    // fixed at 2 and DNType at '1'. Brand and cFree1 to cFree3 come from supplier
                    // and free-value codes, while cBatch and version stay empty. RETURN again ends
                    // the batch when nothing qualifies.
                    string sql = @"       
                                select distinct A1.DocNO as DNCode,
                                CAST(A2.DocLineNo AS NVARCHAR(50)) as Sequence,
                                A1.Supplier_Code as VenCode ,
                                A3.Code as DepCode ,
                                '1' AS DNType,
                                D.Name AS TradeUnit,
                                A2.ItemInfo_ItemCode as InvCode,
								A2.ReqQtyTU  as Quantity ,
                                0 as Amount,
                                --ISNull(A10.CreatedBy,'') as EATTRIBUTE9,
                                Act.Name as Currency,
                                ApprovedPriceTC as UnitPrice,
                                A1.CreatedBy as CreatePerson,
                                A1.CreatedOn as CreateDateTime,
                                2 as Status,
                                ISNULL(A2.ModifiedOn ,A2.CreatedOn) as MTIME,
                                A1.ID as DNID,
                                CAST(A1.ID AS NVARCHAR(50)) as POID, 
                                CAST(A2.ID AS NVARCHAR(50))  as PODetailID,
                                cast(A2.ID as varchar(100)) as DNDetailID,
                                isnull(A7.Code,'') ProjectCode,'' as  cBatch,'' version ,isnull(brand.code,'') brand,
                                isnull(cfv1.code,'') as cFree1,
                                isnull(cfv2.code,'') as cFree2,
                                isnull(cfv3.code,'') as cFree3,
                                '' as cFree4,
                                '' as cFree5,
                                '' as cFree6,
                                '' as cFree7,
                                '' as cFree8,
                                '' as cFree9,
                                '' as cFree10,CAST('' AS NVARCHAR(500)) as Colspan,  
                                '{0}' as TenantId 
                               {2}
                                INTO #LANTAVIADelive
                                FROM {1}.dbo.PM_PurchaseOrder A1
                                  left join {1}.dbo.Base_Currency  Ac on (A1.TC = Ac.[ID]) 
                                left join {1}.dbo.[Base_Currency_Trl]  Act on (Act.SysMlFlag = 'zh-CN') and (Ac.[ID] = Act.[ID])                                

                                LEFT JOIN {1}.dbo.PM_POLine A2 ON A2.PurchaseOrder=A1.ID

                                left join  {1}.dbo.CBO_FreeValue cfv1 on A2.iteminfo_itemopt1=cfv1.id
                                left join  {1}.dbo.CBO_FreeValue cfv2 on A2.iteminfo_itemopt2=cfv2.id
                                left join  {1}.dbo.CBO_FreeValue cfv3 on A2.iteminfo_itemopt3=cfv3.id
                                left join {1}.dbo.CBO_Supplier brand on A2.mfc=brand.ID

                                LEFT JOIN {1}.dbo.[Base_UOM] AS C ON ( A2.[TradeUOM] = C.[ID] )
                                LEFT JOIN {1}.dbo.[Base_UOM_Trl] AS D ON ( C.[ID] = D.[ID]   AND D.SysMLFlag='zh-CN')
                                LEFT JOIN {1}.dbo.CBO_Department A3 ON A1.PurDept=A3.ID
                                LEFT JOIN {1}.dbo.CBO_Department_Trl A4 ON A4.ID = A3.ID AND A4.SysMLFlag='zh-CN'
                                LEFT JOIN {1}.dbo.Base_Organization A6 ON A1.Org=A6.ID
                                LEFT JOIN {1}.dbo.CBO_Project A7 ON A7.ID=A2.Project
                                LEFT JOIN {1}.dbo.PM_PODocType A8 ON A1.DocumentType=A8.ID
                                LEFT JOIN {1}.dbo.CBO_ItemMaster A9  ON A9.Code=A2.ItemInfo_ItemCode AND A9.org=A1.Org
								LEFT JOIN (SELECT POLine,MAX(isnull(Wh,0)) AS Wh FROM {1}.dbo.PM_POShipLine GROUP BY POLine) A31 ON A31.POLine=A2.ID
                                LEFT JOIN {1}.dbo.CBO_Wh A32 ON A32.ID=A31.Wh
                                LEFT JOIN {1}.dbo.PR_PR A10 ON A2.SrcDocInfo_SrcDocNo= A10.DocNo AND A1.Org=A10.Org
                                WHERE  A2.Status='2' and A1.SubType<>'0' 
                               -- and ISNULL(LEFT(A2.ItemInfo_ItemCode, 1),'')<>'9'
                                and ISNULL(A2.ModifiedOn ,A2.CreatedOn)>=@LastTime AND A6.ID='{3}'
                                --下面条件为示例客户独有，U9存储地点表私有段1维护了02后，杂收发，采购订单同步时不同步对应存储地点的行，
                                --不维护或者维护其他内容则正常同步，其他项目如果也用到了相同的私有段，尽量不要使用02作为维护值
             
                                --AND A9.ItemFormAttribute!=17 AND A9.ItemFormAttribute!=22 AND A9.ItemFormAttribute!=18

                                update #LANTAVIADelive set Colspan=isNULL(ProjectCode,'')+'~'+isNULL(cBatch,'')+'~'+isNULL(Version,'')+'~'+isNULL(Brand,'')+'~'+isNULL(cFree1,'')+'~'+isnull(cFree2,'')+'~'+isnull(cFree3,'')+'~'+isnull(cFree4,'')+'~'+isnull(cFree5,'')+'~'+isnull(cFree6,'')+'~'+isnull(cFree7,'')+'~'+isnull(cFree8,'')+'~'+isnull(cFree9,'')+'~'+isnull(cFree10,'')
                                select distinct
                                Colspan,ProjectCode,cFree1,cFree2,cFree3,cFree4,cFree5,cFree6,cFree7,cFree8,cFree9,cFree10,TenantId,cBatch,version ,brand
                                INTO #TempExtension
                                from  #LANTAVIADelive
                                        IF NOT EXISTS(SELECT * FROM #LANTAVIADelive)
                                        RETURN";
                    //获取上次时间
                    sql = LANTAVIAHelper.Time(name, jobName, tenantid, sql, "#LANTAVIADelive");      //拼接时间语句

                    #region 表数据保存扩展表
                    // Same extension-column map as the completion job, read from #TempExtension.
                    Dictionary<string, string> a = new Dictionary<string, string>();
                    a.Add("BatchCode", "a.cBatch");
                    a.Add("version", "a.version");
                    a.Add("brand", "a.brand");
                    a.Add("ProjectCode", "a.ProjectCode");
                    a.Add("cFree1", "a.cFree1");
                    a.Add("cFree2", "a.cFree2");
                    a.Add("cFree3", "a.cFree3");
                    a.Add("cFree4", "a.cFree4");
                    a.Add("cFree5", "a.cFree5");
                    a.Add("cFree6", "a.cFree6");
                    a.Add("cFree7", "a.cFree7");
                    a.Add("cFree8", "a.cFree8");
                    a.Add("cFree9", "a.cFree9");
                    a.Add("cFree10", "a.cFree10");
                    a.Add("Colspan", "a.Colspan");
                    a.Add("CreationTime", "GetDate()");
                    a.Add("CreatorUserId", "'job'");
                    a.Add("CreatorUserName", "'job'");
                    a.Add("TenantId", "'" + tenantid + "'");


                    // Adds only the attribute combinations this tenant lacks, and must come before
                    // the update and insert, which inner join LANTAVIAExtension on Colspan.
                    sql += LANTAVIAHelper.InsertSQL("LANTAVIAExtension", a) + @"#TempExtension a
                        LEFT JOIN LANTAVIAExtension b ON a.ProjectCode+'~'+a.cBatch+'~'+a.Version+'~'+a.Brand+'~'+a.cFree1+'~'+a.cFree2+'~'+a.cFree3+'~'+a.cFree4+'~'+a.cFree5+'~'+a.cFree6+'~'+a.cFree7+'~'+a.cFree8+'~'+a.cFree9+'~'+a.cFree10=b.Colspan  and a.TenantId=b.TenantId
                        WHERE b.Colspan IS NULL";
                    #endregion

                    #region 表数据保存指定表
                    // Deletes only this tenant's rows with DNType '1' and no DNCode whose
                    // DNDetailID no longer matches any PM_POLine id; rows with a DNCode or another
                    // DNType are kept.
                    sql += @"--删除数据
                                --DELETE LANTAVIADeliveryNotice WHERE DNDetailID NOT IN ( SELECT ID  FROM {1}.dbo.PM_POLine) and LANTAVIADeliveryNotice.EATTRIBUTE1='1' and DNCode is NULL

                                    SELECT  a.DNDetailID INTO #tableLANTAVIADeliveryNotice
                                    FROM LANTAVIADeliveryNotice a With(NoLock)
                                    LEFT JOIN {1}.dbo.[PM_POLine] b With(NoLock) ON a.DNDetailID=b.ID
	                                    WHERE a.TenantId='{0}' and b.ID IS NULL   and a.DNCode is NULL and  a.DNType='1'

                                    DELETE LANTAVIADeliveryNotice 
                                    WHERE TenantId='{0}' and  DNDetailID IN ( SELECT DNDetailID from #tableLANTAVIADeliveryNotice) 


                                ";
                    // Quantity and WarehouseQuantity use abs(Quantity), so a requested quantity of
                    // -5 is stored as 5.
                    Dictionary<string, string> b = new Dictionary<string, string>();
                    b.Add("DNCode", "a.DNCode");
                    b.Add("Sequence", "a.Sequence");
                    b.Add("VenCode", "a.VenCode");
                    b.Add("DepCode", "a.DepCode");
                    b.Add("DNType", "a.DNType");
                    b.Add("InvCode", "a.InvCode");
                    // Comes from ICSINVENTORY through a left join on item code and tenant, so it
                    // is null when no item matches, and the row is still written.
                    b.Add("InventoryId", "d.Id");
                    b.Add("Quantity", "abs(a.Quantity)");
                    b.Add("Amount", "a.Amount");
                    b.Add("TransUnit", "a.TradeUnit");
                    b.Add("UnitPrice", "a.UnitPrice ");
                    b.Add("Currency", "a.Currency");
                    b.Add("Status", "a.Status");
                    b.Add("CreatePerson", "a.CreatePerson");
                    b.Add("CreateDateTime", "a.CreateDateTime");
                    b.Add("POID", "a.POID");
                    b.Add("PODetailID", "a.PODetailID");
                    b.Add("DNDetailID", "a.DNDetailID");
                    b.Add("DNID", "a.DNID");
                    b.Add("ExtensionID", "c.ID");
                    b.Add("WarehouseQuantity", "abs(a.Quantity)");
                    // Each configured WMSColumn is copied from the matching #LANTAVIADelive
                    // column; a name equal to an existing key makes Add throw and ends the run.
                    foreach (DataRow item1 in dt.Rows)
                    {
                        b.Add(item1["WMSColumn"].ToString(), "a." + item1["WMSColumn"].ToString());
                    }
                    // Updates notices already stored for the same DNDetailID and tenant; here the
                    // target table name, not an alias, is passed to UpdateSQL.
                    sql += LANTAVIAHelper.UpdateSQL("LANTAVIADeliveryNotice", b) + @" #LANTAVIADelive a
                            INNER JOIN LANTAVIADeliveryNotice b ON a.DNDetailID=b.DNDetailID  and a.TenantId=b.TenantId
	                        left join ICSINVENTORY d ON a.InvCode=d.ItemCode   and a.TenantId=d.TenantId
                             inner join LANTAVIAExtension c on a.Colspan=c.Colspan   and a.TenantId=c.TenantId
                            WHERE a.TenantId='" + tenantid + "' ";

                    // These keys go into the insert only, so RCVQuantity starts at 0 and the
                    // creator fields are set once; later updates leave them as they are.
                    b.Add("CreationTime", "a.MTime");
                    b.Add("CreatorUserId", "'job'");
                    b.Add("CreatorUserName", "'job'");
                    b.Add("TenantId", "'" + tenantid + "'");
                    b.Add("RCVQuantity", "0");

                    // Inserts #LANTAVIADelive rows that have no notice yet (b.DNDetailID IS NULL
                    // after the left join).
                    sql += LANTAVIAHelper.InsertSQL("LANTAVIADeliveryNotice", b) + @"  #LANTAVIADelive a
                            LEFT JOIN LANTAVIADeliveryNotice b ON a.DNDetailID=b.DNDetailID  and a.TenantId=b.TenantId
	                        left join ICSINVENTORY d ON a.InvCode=d.ItemCode   and a.TenantId=d.TenantId
                             inner join LANTAVIAExtension c on a.Colspan=c.Colspan   and a.TenantId=c.TenantId
                            WHERE b.DNDetailID IS NULL  and a.TenantId='" + tenantid + "' ";
                    #endregion

                    // Reached only when #LANTAVIADelive had rows, because RETURN ends the batch
                    // otherwise.
                    sql += "DROP TABLE #LANTAVIADelive ";
                    sql += @"  DROP TABLE #TempExtension" + @"    DROP TABLE #tableLANTAVIADeliveryNotice";
                    // Fills {0} tenant id, {1} ERP database, {2} extra columns and {3}
                    // organization id across the whole appended batch.
                    sql = string.Format(sql, tenantid, dbname, extensionColumns, Organization_id);
                    LANTAVIAHelper.ExecuteDate(LANTAVIAConnectString, sql);//插入表ICSDeliveryNotice
                    // Logged only after the batch ran without throwing.
                    log.Info(sql);
                }
             
            }
            catch (System.Exception ex)
            {
                log.Error(ex.ToString());
            }
        }
    }
}
