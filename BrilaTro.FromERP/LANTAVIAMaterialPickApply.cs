/*
 * Copies issue-apply document lines from each tenant's ERP database into ICSMOApply, and runs on a
 * schedule as a Quartz job. For each tenant, Execute reads a column map from
 * LANTAVIAHelper.GetConfigStr. That map adds extra ERP expressions to the staging select and the
 * matching WMS column names to the update and insert lists. Execute then builds one T-SQL batch
 * that stages lines changed since @LastTime in #TempPick and registers new attribute combinations
 * in LANTAVIAExtension. The batch also deletes local rows whose ERP line is gone, updates matched
 * rows and inserts new ones. One string.Format fills {0} to {3} just before execution.
 */
using System;
using System.Data;
using log4net;
using Quartz;
using System.Reflection;
using System.Collections.Generic;
//领料申请单
namespace BrilaTro.FromERP
{
    public class LANTAVIAMaterialPickApply : IJob
    {
        /// <summary>
        /// Static, so all instances of this job share the lock, and runs entered through
        /// Execute(context) never overlap within the process.
        /// </summary>
        private static object key = new object();
        static ILog log = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

        /// <summary>
        /// Quartz entry point: runs the work under the lock between start and end log lines, and
        /// logs any exception instead of rethrowing it.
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
        /// Each tenant has its own try, so a failure while building or running one tenant's batch
        /// is logged and the loop moves on to the next tenant.
        /// </summary>
        public void Execute()
        {
            try
            {
                string SqlConn = LANTAVIAHelper.GetConnectString();
                string Namespace = this.GetType().Namespace;
                DataTable dt = LANTAVIAHelper.GetERPDB(SqlConn);
                foreach (DataRow r in dt.Rows)
                {
                    try
                    {
                    string ColspanPath = "";
                    // Each config row pairs an ERPColumn expression with a WMSColumn name, and
                    // ColspanPath becomes {2} in the select. For example, rows (X.Col1, Field1)
                    // and (empty, Field2) give ",X.Col1 AS Field1,'' AS Field2". With no config
                    // rows the string stays empty and the select gains nothing.
                    DataTable dtconfig = LANTAVIAHelper.GetConfigStr(SqlConn, "ICSMOApply", r["TenantId"].ToString());
                    foreach (DataRow Path in dtconfig.Rows)
                    {
                        if (Path["ERPColumn"].ToString() == "")
                        {
                            ColspanPath = ColspanPath + ",'' AS " + Path["WMSColumn"].ToString();
                        }
                        else
                        {
                            ColspanPath = ColspanPath + "," + Path["ERPColumn"].ToString() + " AS " + Path["WMSColumn"].ToString();
                        }
                    }
                    string db = LANTAVIAHelper.GetConfigString()["ERPDB"];
                    // TenantId and ErpID go inside SQL string literals, so their single quotes are
                    // doubled. TenantCode only feeds the job name.
                    string TenantId = r["TenantId"].ToString().Replace("'", "''");
                    string TenantCode = r["TenantCode"].ToString();
                    string ErpID = r["ErpID"].ToString().Replace("'", "''");
                    string JobCode = this.GetType().Name + TenantCode;

                    // The ERPDB template is formatted with the tenant id, and the result is the
                    // database name substituted for {1}.
                    db = string.Format(db, TenantId);
                    // Takes only documents with ApplyType 0 and DocState 2 or 3 whose organisation
                    // ID equals {3}, so Type always comes out '1' here, and Status is fixed at
                    // '2'. The time filter reads line dates, so a header without lines fails the
                    // null comparison and is dropped. All free attributes are '', so Colspan
                    // varies only by project, lot, version and brand. As composed, RETURN ends the
                    // batch when nothing qualifies, and the later steps, deletions included, are
                    // skipped.
                    string Sql = @"select 
                               A.DocNo as ApplyCode,
                               B.DocLineNo as Sequence,
                               C.DocNo as SourceCode,
                               1 as SourceSequence,
                               F.Code as InvCode,
                               B.IssuedApplyQty as Quantity,
                               B.IssuedApplyQtyRcvUOM AS WarehouseQuantity,
                               B.TotalMaterialDeliveryQtyRcvUOM as InitialQuantity,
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
                               LEFT JOIN {1}.dbo.[Base_UOM] as A24 on (B.WhUOM = A24.[ID]) 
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

                    // The staged SQL goes to LANTAVIAHelper.Time with the tenant-specific job
                    // code, tenant id and staging table name, and the result is what the remaining
                    // steps are appended to.
                    Sql = LANTAVIAHelper.Time(Namespace, JobCode, TenantId, Sql, "#TempPick");
                    Dictionary<string, string> LANTAVIAExtension = new Dictionary<string, string>();
                    LANTAVIAExtension.Add("BatchCode", "a.cBatch");
                    LANTAVIAExtension.Add("version", "a.version");
                    LANTAVIAExtension.Add("brand", "a.brand");
                    LANTAVIAExtension.Add("ProjectCode", "a.ProjectCode");
                    LANTAVIAExtension.Add("cFree1", "a.cFree1");
                    LANTAVIAExtension.Add("cFree2", "a.cFree2");
                    LANTAVIAExtension.Add("cFree3", "a.cFree3");
                    LANTAVIAExtension.Add("cFree4", "a.cFree4");
                    LANTAVIAExtension.Add("cFree5", "a.cFree5");
                    LANTAVIAExtension.Add("cFree6", "a.cFree6");
                    LANTAVIAExtension.Add("cFree7", "a.cFree7");
                    LANTAVIAExtension.Add("cFree8", "a.cFree8");
                    LANTAVIAExtension.Add("cFree9", "a.cFree9");
                    LANTAVIAExtension.Add("cFree10", "a.cFree10");
                    LANTAVIAExtension.Add("Colspan", "a.Colspan");
                    LANTAVIAExtension.Add("CreationTime", "GetDate()");
                    LANTAVIAExtension.Add("CreatorUserId", "'job'");
                    LANTAVIAExtension.Add("CreatorUserName", "'job'");
                    LANTAVIAExtension.Add("TenantId", "'" + TenantId + "'");
                    // Inserts combinations not yet present for this tenant. Rebuilding the key
                    // from its parts matches the stored Colspan because staging wrote '' rather
                    // than null for every part.
                    Sql = Sql + LANTAVIAHelper.InsertSQL("LANTAVIAExtension", LANTAVIAExtension) + @"#TempExtension a
                        LEFT JOIN LANTAVIAExtension b ON a.ProjectCode+'~'+a.cBatch+'~'+a.Version+'~'+a.Brand+'~'+a.cFree1+'~'+a.cFree2+'~'+a.cFree3+'~'+a.cFree4+'~'+a.cFree5+'~'+a.cFree6+'~'+a.cFree7+'~'+a.cFree8+'~'+a.cFree9+'~'+a.cFree10=b.Colspan  and a.TenantId=b.TenantId
                        WHERE b.Colspan IS NULL";
                    // Deletes this tenant's ICSMOApply rows whose ApplyDetailID matches no
                    // Issue_IssueApplyDocLine ID. @LastTime does not limit this step, so every
                    // local row of the tenant is checked.
                    Sql = Sql + @"--删除数据

SELECT  a.ApplyDetailID INTO #tableICSMOApply
FROM ICSMOApply a With(NoLock)
LEFT JOIN {1}.dbo.[Issue_IssueApplyDocLine] b With(NoLock) ON a.ApplyDetailID=b.ID
		WHERE a.TenantId='{0}' and b.ID IS NULL

	DELETE ICSMOApply 
	WHERE TenantId='{0}' and  ApplyDetailID IN ( SELECT ApplyDetailID from #tableICSMOApply)

                                ";
                    //合并成ICSMOApply表
                    Dictionary<string, string> ICSMOApply = new Dictionary<string, string>();
                    // One column map serves the update and then the insert. Alias d is the
                    // inventory lookup and e is the warehouse lookup joined below.
                    ICSMOApply.Add("ApplyCode", "a.ApplyCode");
                    ICSMOApply.Add("Sequence", "a.Sequence");
                    ICSMOApply.Add("SourceCode", "a.SourceCode");
                    ICSMOApply.Add("SourceSequence", "a.SourceSequence");
                    ICSMOApply.Add("InventoryId", "d.id");
                    ICSMOApply.Add("InvCode", "a.InvCode");
                    ICSMOApply.Add("Quantity", "a.Quantity");
                    ICSMOApply.Add("WarehouseQuantity", "a.WarehouseQuantity");
                    ICSMOApply.Add("Amount", "0");
                    ICSMOApply.Add("WarehouseId", "e.ID");
                    ICSMOApply.Add("WarehouseCode", "a.WHCode");
                    ICSMOApply.Add("Type", "a.Type");
                    ICSMOApply.Add("Status", "a.Status");
                    ICSMOApply.Add("TransUnit", "a.TransUnit");
                    ICSMOApply.Add("CreatePerson", "a.CreatePerson");
                    ICSMOApply.Add("CreateDateTime", "a.CreateDateTime");
                    ICSMOApply.Add("ApplyID", "a.ApplyID");
                    ICSMOApply.Add("ApplyDetailID", "a.ApplyDetailID");
                    ICSMOApply.Add("ExtensionID", "c.ID");
                    ICSMOApply.Add("CreationTime", "a.MTime");
                    ICSMOApply.Add("CreatorUserId", "'job'");
                    ICSMOApply.Add("CreatorUserName", "'job'");
                    ICSMOApply.Add("TenantId", "'" + TenantId + "'");

                    //额外字段
                    foreach (DataRow ns in dtconfig.Rows)
                    {
                        // Each configured WMSColumn is copied from the staged column of the same
                        // name. A WMSColumn that repeats an existing key makes Dictionary.Add
                        // throw, which abandons this tenant for the run.
                        ICSMOApply.Add(ns["WMSColumn"].ToString(), "a." + ns["WMSColumn"].ToString());
                    }
                    // Updates rows matched on ApplyDetailID and tenant. The inner join on
                    // ICSINVENTORY means a line whose InvCode has no inventory record for the
                    // tenant is neither updated nor inserted. The left join on LantaviaWarehouse
                    // leaves WarehouseId null when the warehouse code is unknown.
                    Sql = Sql + LANTAVIAHelper.UpdateSQL("b", ICSMOApply) + @" #TempPick a
                            INNER JOIN ICSMOApply b ON a.ApplyDetailID=b.ApplyDetailID  and a.TenantId=b.TenantId
 inner join LANTAVIAExtension c on a.Colspan=c.Colspan  and a.TenantId=c.TenantId
                            INNER JOIN ICSINVENTORY d ON a.InvCode=d.ItemCode   and a.TenantId=d.TenantId
                            left JOIN LantaviaWarehouse e ON a.WHCode=e.WarehouseCode   and a.TenantId=e.TenantId
                            WHERE a.TenantId='" + TenantId + "' ";
                    // Added after the update text is built, so updates never reset these two
                    // columns. New rows start with IssueQuantity 0 and take InitialQuantity from
                    // TotalMaterialDeliveryQtyRcvUOM.
                    ICSMOApply.Add("InitialQuantity", "a.InitialQuantity");
                    ICSMOApply.Add("IssueQuantity", "'0'");
                    // The left join with b.ID IS NULL picks the staged lines that have no local
                    // row for the same ApplyDetailID and tenant.
                    Sql = Sql + LANTAVIAHelper.InsertSQL("ICSMOApply", ICSMOApply) + @"  #TempPick a
                            LEFT JOIN ICSMOApply b ON a.ApplyDetailID=b.ApplyDetailID  and a.TenantId=b.TenantId
        inner join LANTAVIAExtension c on a.Colspan=c.Colspan   and a.TenantId=c.TenantId
                            INNER JOIN ICSINVENTORY d ON a.InvCode=d.ItemCode   and a.TenantId=d.TenantId
                            left JOIN LantaviaWarehouse e ON a.WHCode=e.WarehouseCode   and a.TenantId=e.TenantId
                            WHERE b.ID IS NULL and a.TenantId='" + TenantId + "' ";
                    Sql = Sql + " DROP TABLE #TempPick ";
                    Sql = Sql + "  DROP TABLE #TempExtension   DROP TABLE #tableICSMOApply";

                    // Fills {0} with the tenant id, {1} with the ERP database, {2} with the extra
                    // column list and {3} with ErpID, which serves as the organisation filter.
                    Sql = string.Format(Sql, TenantId, db, ColspanPath, ErpID);
                    // The whole tenant batch is sent in one ExecuteDate call.
                    LANTAVIAHelper.ExecuteDate(SqlConn, Sql);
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
