/*
 * Mirrors approved issue-apply documents with ApplyType 1 from each tenant's ERP database into the
 * WMS head table ICSMOApplyNeg and line table ICSMOApplyNegDetail. Execute(context) runs Execute()
 * under a static lock. Execute() builds one SQL batch per tenant and runs it through
 * LANTAVIAHelper.ExecuteDate. The batch stages changed heads in #TempHeadPick and changed lines in
 * #TempPick, and adds new attribute combinations to LANTAVIAExtension. It then deletes WMS heads
 * and lines whose ERP record is gone, and updates matches and inserts the rest, heads before
 * lines. The tenant loop has no per-tenant catch, so an exception stops the remaining tenants for
 * that run.
 */
using log4net;
using Newtonsoft.Json;
using Quartz;
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Reflection;

namespace BrilaTro.FromERP.U8
{
    public class LANTAVIAMaterialReturnApply : IJob
    {
        #region 日志
        /// <summary>
        /// Static lock shared by all instances of this class, so overlapping triggers in the
        /// process run in turn.
        /// </summary>
        private static readonly object key = new object();

        private static readonly ILog log = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);
        #endregion
        /// <summary>
        /// Quartz entry point; exceptions are logged here and not rethrown to the scheduler.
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
            catch (System.Exception ex)
            {
                log.Error(ex.ToString());
            }
        }

        public void Execute()
        {
            try
            {
                string connectionString = LANTAVIAHelper.GetConnectString();
                string nameSpace = GetType().Namespace;
                DataTable tenantTable = LANTAVIAHelper.GetERPDB(connectionString);
                foreach (DataRow item in tenantTable.Rows)
                {
                    string sList = "";
                    
                        // Extra-column config for ICSMOApplyNeg, looked up by tenant code. Each
                        // row adds ",<ERP expression> AS <WMS column>", or ",'' AS <WMS column>"
                        // when the ERP expression is empty. The result fills {2} in the head query
                        // only, so these columns exist on #TempHeadPick but not on #TempPick.
                        DataTable dtList = LANTAVIAHelper.GetConfigStr(connectionString, "ICSMOApplyNeg", item["TenantCode"].ToString());
                    foreach (DataRow rowItem in dtList.Rows)
                    {
                        if (rowItem["ERPColumn"].ToString() == "")
                        {
                            sList = sList + ",'' AS " + rowItem["WMSColumn"].ToString();
                        }
                        else
                        {
                            sList = sList + "," + rowItem["ERPColumn"].ToString() + " AS " + rowItem["WMSColumn"].ToString();
                        }
                    }

                    //数据库连接
                    string erpDb = LANTAVIAHelper.GetConfigString()["ERPDB"];
                    string tenantId = item["TenantId"].ToString();
                    string tenantCode = item["TenantCode"].ToString();
                    // Job name plus tenant code identifies this tenant's run to
                    // LANTAVIAHelper.Time.
                    string jobId = GetType().Name + tenantCode;
                    string systemCode = item["ErpID"].ToString();
                    // The ERPDB setting filled with the tenant id gives the database name used as
                    // {1}.
                    erpDb = string.Format(erpDb, tenantId);

                    //查询
                    string sql = @"select 
                               A.ID as ID,
							   A.DocNo as ApplyNegCode,
							   '2' AS Status,
							   '2' AS Type,
							   A.Memo AS Memo,
							   A.CreatedBy AS CreatePerson,
							   A.CreatedOn AS CreateDateTime,
                               ISNULL(A.ModifiedOn,A.CreatedOn) AS MTIME,
							   '{0}' AS TenantId
                                {2}
                               INTO  #TempHeadPick
                               from {1}.dbo.Issue_IssueApplyDoc A
                               LEFT JOIN {1}.dbo.Base_Organization H ON H.ID=A.Org
                               where A.ApplyType=1 AND (A.DocState=3 OR A.DocState=2) AND H.ID='{3}' 
							   AND ISNULL(A.ModifiedOn,A.CreatedOn)>=@LastTime

                                select 
                               B.ID as ID,
                               A.DocNo as ApplyNegCode,
                               B.DocLineNo as Sequence,
                               C.ID as SourceDetailID,
                               F.Code as InvCode,
                               B.IssuedApplyQty as Quantity,
                               0 as Amount,
                               ISNULL(G.Code,'') as WHCode,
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
                                ,'{0}' as TenantId
                               INTO  #TempPick
                               from {1}.dbo.Issue_IssueApplyDoc A
                               LEFT JOIN {1}.dbo.Issue_IssueApplyDocLine B ON B.IssueApplyDoc=A.ID
                               LEFT JOIN {1}.dbo.MO_MO C ON C.ID=B.MO
                               LEFT JOIN {1}.dbo.CBO_ItemMaster F ON F.ID=B.ItemInfo
                               LEFT JOIN {1}.dbo.CBO_Wh G ON G.ID=B.SupplyWh
                               LEFT JOIN {1}.dbo.Base_Organization H ON H.ID=A.Org
                               LEFT JOIN {1}.dbo.CBO_Project I ON I.ID=B.Project
                               where A.ApplyType=1 AND (A.DocState=3 OR A.DocState=2) AND H.ID='{3}' 
							   AND ISNULL(B.ModifiedOn,B.CreatedOn)>=@LastTime
                                 
                                update #TempPick set Colspan=isNULL(ProjectCode,'')+'~'+isNULL(cBatch,'')+'~'+isNULL(Version,'')+'~'+isNULL(Brand,'')+'~'+isNULL(cFree1,'')+'~'+isnull(cFree2,'')+'~'+isnull(cFree3,'')+'~'+isnull(cFree4,'')+'~'+isnull(cFree5,'')+'~'+isnull(cFree6,'')+'~'+isnull(cFree7,'')+'~'+isnull(cFree8,'')+'~'+isnull(cFree9,'')+'~'+isnull(cFree10,'')
                                select distinct
                                Colspan,ProjectCode,cFree1,cFree2,cFree3,cFree4,cFree5,cFree6,cFree7,cFree8,cFree9,cFree10,TenantId,cBatch,version ,brand
                                INTO #TempExtension
                                from  #TempPick     

                                        IF NOT EXISTS(SELECT * FROM #TempPick)
                                        RETURN";


                    // The select uses {0} tenant id, {1} ERP database, {2} extra head columns and
                    // {3} the ErpID compared with the organization ID. Heads are picked by their
                    // own ISNULL(ModifiedOn, CreatedOn) and lines by theirs, both against
                    // @LastTime. The closing IF NOT EXISTS checks only #TempPick, so when no line
                    // changed the batch returns before any write, even if a head changed.
                    sql = LANTAVIAHelper.Time(nameSpace, jobId, tenantId, sql, "#TempPick");

                    // Map for new LANTAVIAExtension rows. Colspan is the 14 attribute values
                    // joined by '~'; project P1 and batch L7 with all else empty give "P1~L7" plus
                    // twelve '~'. Only combinations with no row for this tenant are inserted.
                    Dictionary<string, string> keyValues = new Dictionary<string, string>();
                    keyValues.Add("BatchCode", "a.cBatch");
                    keyValues.Add("version", "a.version");
                    keyValues.Add("brand", "a.brand");
                    keyValues.Add("ProjectCode", "a.ProjectCode");
                    keyValues.Add("cFree1", "a.cFree1");
                    keyValues.Add("cFree2", "a.cFree2");
                    keyValues.Add("cFree3", "a.cFree3");
                    keyValues.Add("cFree4", "a.cFree4");
                    keyValues.Add("cFree5", "a.cFree5");
                    keyValues.Add("cFree6", "a.cFree6");
                    keyValues.Add("cFree7", "a.cFree7");
                    keyValues.Add("cFree8", "a.cFree8");
                    keyValues.Add("cFree9", "a.cFree9");
                    keyValues.Add("cFree10", "a.cFree10");
                    keyValues.Add("Colspan", "a.Colspan");
                    keyValues.Add("CreationTime", "GetDate()");
                    keyValues.Add("CreatorUserId", "'job'");
                    keyValues.Add("CreatorUserName", "'job'");
                    keyValues.Add("TenantId", "'" + tenantId + "'");
                    sql += LANTAVIAHelper.InsertSQL("LANTAVIAExtension", keyValues) + @"#TempExtension a
                        LEFT JOIN LANTAVIAExtension b ON a.ProjectCode+'~'+a.cBatch+'~'+a.Version+'~'+a.Brand+'~'+a.cFree1+'~'+a.cFree2+'~'+a.cFree3+'~'+a.cFree4+'~'+a.cFree5+'~'+a.cFree6+'~'+a.cFree7+'~'+a.cFree8+'~'+a.cFree9+'~'+a.cFree10=b.Colspan  and a.TenantId=b.TenantId
                        WHERE (b.Colspan IS NULL OR ISNULL(b.Colspan, '') = '')";

                    // Collects this tenant's WMS head IDs and line IDs that have no ERP document
                    // or line with the same ID, compared as text through CONVERT(nvarchar, ...),
                    // then deletes both sets. Heads and lines are checked separately, so a line is
                    // removed only when its own ERP line is gone.
                    sql += @"--删除数据

                                SELECT  a.ID INTO #tableICSMOApplyNeg
                                FROM ICSMOApplyNeg a With(NoLock)
                                LEFT JOIN {1}.dbo.[Issue_IssueApplyDoc] b With(NoLock) ON a.ID=CONVERT(nvarchar,b.ID)
                                WHERE a.TenantId='{0}' and b.ID IS NULL

                                SELECT  a.ID INTO #tableICSMOApplyNegDetial
                                FROM ICSMOApplyNegDetail a With(NoLock)
                                LEFT JOIN {1}.dbo.[Issue_IssueApplyDocLine] b With(NoLock) ON a.ID=CONVERT(nvarchar,b.ID)
                                WHERE a.TenantId='{0}' and b.ID IS NULL

	                            DELETE ICSMOApplyNeg 
	                            WHERE TenantId='{0}' and  ID IN ( SELECT ID from #tableICSMOApplyNeg)

                                DELETE ICSMOApplyNegDetail 
	                            WHERE TenantId='{0}' and  ID IN ( SELECT ID from #tableICSMOApplyNegDetial)

                                ";
                    // Head column map, used first for the update by ID and tenant. TenantId comes
                    // from the staged value '{0}', and WarehouseCode is always written as an empty
                    // string.
                    Dictionary<string, string> keyValues2 = new Dictionary<string, string>();
                    keyValues2.Add("ApplyNegCode", "a.ApplyNegCode");
                    keyValues2.Add("WarehouseCode", "''");
                    keyValues2.Add("Type", "a.Type");
                    keyValues2.Add("Status", "a.Status");
                    keyValues2.Add("CreatePerson", "a.CreatePerson");
                    keyValues2.Add("CreateDateTime", "a.CreateDateTime");
                    keyValues2.Add("CreationTime", "a.MTime");
                    keyValues2.Add("CreatorUserId", "'job'");
                    keyValues2.Add("CreatorUserName", "'job'");
                    keyValues2.Add("TenantId", "a.TenantId");
                    //WMS表新增字段
                    foreach (DataRow rowItem in dtList.Rows)
                    {
                        // Copies each configured column from #TempHeadPick; a name already in the
                        // map makes Dictionary.Add throw, which ends the run for this and any
                        // later tenant.
                        keyValues2.Add(rowItem["WMSColumn"].ToString(), "a." + rowItem["WMSColumn"].ToString());
                    }
                    //更新
                    sql += LANTAVIAHelper.UpdateSQL("b", keyValues2) + @" #TempHeadPick a
                            INNER JOIN ICSMOApplyNeg b ON a.ID=b.ID  and a.TenantId=b.TenantId
                            WHERE a.TenantId='" + tenantId + @"' ";
                    // ID is added only after the update text is built, so the update never
                    // rewrites the key and the insert stores the ERP document ID as the WMS head
                    // ID.
                    keyValues2.Add("ID", "a.ID");
                    sql += LANTAVIAHelper.InsertSQL("ICSMOApplyNeg", keyValues2) + @"  #TempHeadPick a
                            LEFT JOIN ICSMOApplyNeg b ON a.ID=b.ID  and a.TenantId=b.TenantId
                            WHERE b.ID IS NULL and a.TenantId='" + tenantId + @"' ";
                    //明细更新、插入
                    Dictionary<string, string> keyValues3 = new Dictionary<string, string>();
                    // Line column map; rows match ICSMOApplyNegDetail on the ERP line ID. Update
                    // and insert both INNER JOIN LANTAVIAExtension, ICSINVENTORY and
                    // LantaviaWarehouse. A line whose item code or warehouse code, an empty WHCode
                    // included, has no match is neither updated nor inserted.
                    keyValues3.Add("ApplyNegCode", "a.ApplyNegCode");
                    keyValues3.Add("Sequence", "a.Sequence");
                    keyValues3.Add("SourceDetailID", "a.SourceDetailID");
                    keyValues3.Add("InvCode", "a.InvCode");
                    keyValues3.Add("Quantity", "a.Quantity");
                    keyValues3.Add("WarehouseQuantity", "a.Quantity");
                    keyValues3.Add("InitialQuantity", "0");
                    keyValues3.Add("InventoryId", "d.Id");
                    keyValues3.Add("Amount", "a.Amount");
                    keyValues3.Add("ExtensionID", "c.ID");
                    // CreationTime takes the ERP line change time and is rewritten on every update
                    // as well.
                    keyValues3.Add("CreationTime", "a.MTime");
                    keyValues3.Add("CreatorUserId", "'job'");
                    keyValues3.Add("CreatorUserName", "'job'");
                    keyValues3.Add("TenantId", "a.TenantId");
                    keyValues3.Add("WarehouseCode", "a.WHCode");
                    keyValues3.Add("WarehouseId", "e.ID");
                    //更新
                    sql += LANTAVIAHelper.UpdateSQL("b", keyValues3) + @" #TempPick a
                            INNER JOIN ICSMOApplyNegDetail b ON a.ID=b.ID  and a.TenantId=b.TenantId
                            inner join LANTAVIAExtension c on a.Colspan=c.Colspan and a.TenantId=c.TenantId
                            INNER JOIN ICSINVENTORY d ON a.InvCode=d.ItemCode   and a.TenantId=d.TenantId
                            INNER JOIN LantaviaWarehouse e ON a.WHCode=e.WarehouseCode   and a.TenantId=e.TenantId
                            WHERE a.TenantId='" + tenantId + @"' ";

                    // Set only for the insert, so an existing line keeps its IssueNegQuantity and
                    // ID when updated.
                    keyValues3.Add("IssueNegQuantity", "'0'");
                    keyValues3.Add("ID", "a.ID");
                    //插入
                    sql += LANTAVIAHelper.InsertSQL("ICSMOApplyNegDetail", keyValues3) + @"  #TempPick a
                            LEFT JOIN ICSMOApplyNegDetail b ON a.ID=b.ID  and a.TenantId=b.TenantId
                            inner join LANTAVIAExtension c on a.Colspan=c.Colspan and a.TenantId=c.TenantId
                            INNER JOIN ICSINVENTORY d ON a.InvCode=d.ItemCode   and a.TenantId=d.TenantId
                            INNER JOIN LantaviaWarehouse e ON a.WHCode=e.WarehouseCode   and a.TenantId=e.TenantId
                            WHERE b.ID IS NULL and a.TenantId='" + tenantId + @"' ";
                    // These drops run only if the batch got past the early RETURN.
                    sql += @" DROP TABLE #TempPick ";
                    sql += @" DROP TABLE #TempHeadPick ";
                    sql += @"  DROP TABLE #TempExtension   DROP TABLE #tableICSMOApplyNeg DROP TABLE #tableICSMOApplyNegDetial";


                    // One Format over the whole batch fills the placeholders in the select and the
                    // appended delete text; the update and insert WHERE clauses already hold the
                    // tenant id by concatenation.
                    sql = string.Format(sql, tenantId, erpDb, sList, systemCode);
                    LANTAVIAHelper.ExecuteDate(connectionString, sql);
                }
            }
            catch (Exception ex)
            {
                log.Error(ex.ToString());
            }
        }
    }
}
