/*
 * Pulls approved issue-apply lines with ApplyType 0 from each tenant's ERP database and mirrors
 * them into the WMS table ICSMOApply. Execute(context) runs Execute() under a static lock and logs
 * the run. Execute() builds one SQL batch per tenant from LANTAVIAHelper.GetERPDB and runs it
 * through LANTAVIAHelper.ExecuteDate. The batch first stages changed lines in #TempPick and adds
 * new attribute combinations to LANTAVIAExtension. It then deletes WMS rows whose ERP line is
 * gone, updates matched rows and inserts the rest. The update and insert inner-join on
 * LANTAVIAExtension, so they rely on the extension rows added earlier in the same batch.
 */
using log4net;
using Newtonsoft.Json;
using Quartz;
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
using System.Reflection;
using System.Security.Cryptography;


namespace BrilaTro.FromERP.U8
{
    public class LANTAVIAMaterialPickApply : IJob
    {
        #region 日志
        /// <summary>
        /// Static, so every instance of this job class shares one lock and overlapping triggers
        /// inside this process run one after another.
        /// </summary>
        private static readonly object key = new object();

        private static readonly ILog log = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);
        #endregion
        /// <summary>
        /// Quartz entry point; any exception from Execute() is logged here and not rethrown to the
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
                    // Per-tenant try: a failure for one tenant, such as a duplicate key added to
                    // keyValues2 below, is logged and the loop moves on to the next tenant.
                    try
                    {
                    string sList = "";

                    // Each config row maps an ERP expression to a WMS column; e.g. rows (B.Memo,
                    // Remark) and (empty, Extra) build ",B.Memo AS Remark,'' AS Extra", which
                    // fills {2} in the select so these columns land in #TempPick.
                    DataTable dtList = LANTAVIAHelper.GetConfigStr(connectionString, "ICSMOApply", item["TenantId"].ToString());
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

                    // The ERPDB setting is itself a format string; filled with the tenant id it
                    // gives the database name used as {1} in every cross-database reference.
                    string erpDb = LANTAVIAHelper.GetConfigString()["ERPDB"];
                    string tenantId = item["TenantId"].ToString();
                    string tenantCode = item["TenantCode"].ToString();
                    string systemCode = item["ErpID"].ToString();
                    // Job name plus tenant code identifies this tenant's run to
                    // LANTAVIAHelper.Time.
                    string jobId = GetType().Name + tenantCode;
                    erpDb = string.Format(erpDb, tenantId);

                    // Placeholders are filled once at the end: {0} tenant id, {1} ERP database,
                    // {2} extra columns, {3} the ErpID compared with the organization ID. The
                    // WHERE keeps ApplyType=0 only, so the Type CASE always yields '1' here. Lines
                    // are picked by their ISNULL(ModifiedOn, CreatedOn) against @LastTime. If
                    // #TempPick is empty, RETURN ends the whole batch, so the later extension
                    // insert, delete, update and insert do not run either.
                    string sql = @"select 
                               A.DocNo as ApplyCode,
                               B.DocLineNo as Sequence,
                               C.DocNo as SourceCode,
                               1 as SourceSequence,
                               F.Code as InvCode,
                               B.IssuedApplyQty as Quantity,
                               0 as Amount,
                               ISNULL(G.Code,'') as WHCode,
                               CASE WHEN A.ApplyType=0 THEN '1' WHEN A.ApplyType=1 THEN '2' END as Type,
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
                                ,'{0}' as TenantId
                                ,B.MOPick PickID
                                ,A25.Name as TransUnit
                                {2}
                               INTO  #TempPick
                               from {1}.dbo.Issue_IssueApplyDoc A
                               LEFT JOIN {1}.dbo.Issue_IssueApplyDocLine B ON B.IssueApplyDoc=A.ID
                               LEFT JOIN {1}.dbo.MO_MO C ON C.ID=B.MO
                               LEFT JOIN {1}.dbo.CBO_ItemMaster D ON D.ID=C.ItemMaster
                               LEFT JOIN {1}.dbo.CBO_ItemMaster F ON F.ID=B.ItemInfo
                               LEFT JOIN {1}.dbo.CBO_Wh G ON G.ID=B.SupplyWh
                               LEFT JOIN {1}.dbo.Base_Organization H ON H.ID=A.Org
                               LEFT JOIN {1}.dbo.CBO_Project I ON I.ID=B.Project
                               LEFT JOIN {1}.dbo.CBO_Operators K ON K.ID=A.ApplyPerson
                               LEFT JOIN {1}.dbo.CBO_Operators_Trl KK ON KK.ID=K.ID
                               LEFT JOIN {1}.dbo.CBO_Department L ON L.ID=A.ApplyDepartment
                               LEFT JOIN {1}.dbo.CBO_Department_Trl LL ON LL.ID=L.ID
                               LEFT JOIN {1}.dbo.[Base_UOM] as A24 on (B.IssueUOM = A24.[ID]) 
                               LEFT JOIN {1}.dbo.[Base_UOM_Trl] as A25 on (A25.SysMlFlag = 'zh-CN') and (A24.[ID] = A25.[ID])
                               where A.ApplyType=0 AND (A.DocState=3 OR A.DocState=2) AND H.ID='{3}' 
							   AND ISNULL(B.ModifiedOn,B.CreatedOn)>=@LastTime
                                 
                                update #TempPick set Colspan=isNULL(ProjectCode,'')+'~'+isNULL(cBatch,'')+'~'+isNULL(Version,'')+'~'+isNULL(Brand,'')+'~'+isNULL(cFree1,'')+'~'+isnull(cFree2,'')+'~'+isnull(cFree3,'')+'~'+isnull(cFree4,'')+'~'+isnull(cFree5,'')+'~'+isnull(cFree6,'')+'~'+isnull(cFree7,'')+'~'+isnull(cFree8,'')+'~'+isnull(cFree9,'')+'~'+isnull(cFree10,'')
                                select distinct
                                Colspan,ProjectCode,cFree1,cFree2,cFree3,cFree4,cFree5,cFree6,cFree7,cFree8,cFree9,cFree10,TenantId,cBatch,version ,brand
                                INTO #TempExtension
                                from  #TempPick     

                                        IF NOT EXISTS(SELECT * FROM #TempPick)
                                        RETURN";


                    // Only the staging part built so far passes through LANTAVIAHelper.Time, with
                    // the job id, tenant and staging table name; everything after is appended
                    // afterwards.
                    sql = LANTAVIAHelper.Time(nameSpace, jobId, tenantId, sql, "#TempPick");

                    // Map for new LANTAVIAExtension rows. Colspan joins 14 attribute values with
                    // '~'; e.g. project P1 and batch L7 with the rest empty give "P1~L7" followed
                    // by twelve '~'. The LEFT JOIN with b.Colspan IS NULL inserts only
                    // combinations this tenant does not yet have.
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
                        WHERE b.Colspan IS NULL";

                    // Removes this tenant's ICSMOApply rows whose ApplyDetailID no longer exists
                    // as an ERP line ID; this runs before the update and insert, and only when the
                    // early RETURN did not fire.
                    sql += @"--删除数据

SELECT  a.ApplyDetailID INTO #tableICSMOApply
FROM ICSMOApply a With(NoLock)
LEFT JOIN {1}.dbo.[Issue_IssueApplyDocLine] b With(NoLock) ON a.ApplyDetailID=b.ID
		WHERE a.TenantId='{0}' and b.ID IS NULL

	DELETE ICSMOApply 
	WHERE TenantId='{0}' and  ApplyDetailID IN ( SELECT ApplyDetailID from #tableICSMOApply)

                                ";
                    // Shared map for the update and then the insert, matching on ApplyDetailID and
                    // tenant. The INNER JOIN to ICSINVENTORY skips lines whose InvCode has no
                    // inventory item. The LEFT JOIN to LantaviaWarehouse leaves WarehouseId null
                    // for an unknown warehouse code.
                    Dictionary<string, string> keyValues2 = new Dictionary<string, string>();
                    keyValues2.Add("ApplyCode", "a.ApplyCode");
                    keyValues2.Add("Sequence", "a.Sequence");
                    keyValues2.Add("SourceCode", "a.SourceCode");
                    keyValues2.Add("SourceSequence", "a.SourceSequence");
                    keyValues2.Add("InventoryId", "d.id");
                    keyValues2.Add("InvCode", "a.InvCode");
                    keyValues2.Add("Quantity", "a.Quantity");
                    keyValues2.Add("WarehouseQuantity", "a.Quantity");
                    keyValues2.Add("Amount", "0");
                    keyValues2.Add("WarehouseId", "e.ID");
                    keyValues2.Add("WarehouseCode", "a.WHCode");
                    keyValues2.Add("Type", "a.Type");
                    keyValues2.Add("Status", "a.Status");
                    keyValues2.Add("TransUnit", "a.TransUnit");
                    keyValues2.Add("CreatePerson", "a.CreatePerson");
                    keyValues2.Add("CreateDateTime", "a.CreateDateTime");
                    keyValues2.Add("ApplyID", "a.ApplyID");
                    keyValues2.Add("ApplyDetailID", "a.ApplyDetailID");
                    keyValues2.Add("ExtensionID", "c.ID");
                    // CreationTime takes the ERP change time; it is in the map before the update,
                    // so updates overwrite it too.
                    keyValues2.Add("CreationTime", "a.MTime");
                    keyValues2.Add("CreatorUserId", "'job'");
                    keyValues2.Add("CreatorUserName", "'job'");
                    keyValues2.Add("TenantId", "'" + tenantId + "'");
                    //WMS表新增字段
                    foreach (DataRow rowItem in dtList.Rows)
                    {
                        // Each configured column is copied from the same-named #TempPick column;
                        // Dictionary.Add throws if the name repeats a key already in the map.
                        keyValues2.Add(rowItem["WMSColumn"].ToString(), "a." + rowItem["WMSColumn"].ToString());
                    }
                    //更新
                    sql += LANTAVIAHelper.UpdateSQL("b", keyValues2) + @" #TempPick a
                            INNER JOIN ICSMOApply b ON a.ApplyDetailID=b.ApplyDetailID  and a.TenantId=b.TenantId
 inner join LANTAVIAExtension c on a.Colspan=c.Colspan  and a.TenantId=c.TenantId
                            INNER JOIN ICSINVENTORY d ON a.InvCode=d.ItemCode   and a.TenantId=d.TenantId
                            left JOIN LantaviaWarehouse e ON a.WHCode=e.WarehouseCode   and a.TenantId=e.TenantId
                            WHERE a.TenantId='" + tenantId + @"' ";


                    // Added after the update text is built, so updates keep existing
                    // InitialQuantity and IssueQuantity and only inserts start them at zero.
                    keyValues2.Add("InitialQuantity", "0");
                    keyValues2.Add("IssueQuantity", "'0'");
                    //插入
                    sql += LANTAVIAHelper.InsertSQL("ICSMOApply", keyValues2) + @"  #TempPick a
                            LEFT JOIN ICSMOApply b ON a.ApplyDetailID=b.ApplyDetailID  and a.TenantId=b.TenantId
        inner join LANTAVIAExtension c on a.Colspan=c.Colspan   and a.TenantId=c.TenantId
                            INNER JOIN ICSINVENTORY d ON a.InvCode=d.ItemCode   and a.TenantId=d.TenantId
                            left JOIN LantaviaWarehouse e ON a.WHCode=e.WarehouseCode   and a.TenantId=e.TenantId
                            WHERE b.ID IS NULL and a.TenantId='" + tenantId + @"' ";
                    // When the early RETURN fires, these drops are skipped as well.
                    sql += @" DROP TABLE #TempPick ";
                    sql += @"  DROP TABLE #TempExtension   DROP TABLE #tableICSMOApply";


                    // One Format over the whole batch fills the placeholders in both the select
                    // and the appended delete text; the update and insert already carry the tenant
                    // id by concatenation.
                    sql = string.Format(sql, tenantId, erpDb, sList, systemCode);
                    LANTAVIAHelper.ExecuteDate(connectionString, sql);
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
    }
}
