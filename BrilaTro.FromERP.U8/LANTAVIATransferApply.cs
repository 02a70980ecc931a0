/*
 * Quartz job that, for each tenant returned by LANTAVIAHelper.GetERPDB, copies approved
 * transfer-apply lines from that tenant's ERP database into the LANTAVIATransferApplication table.
 * Execute(context) runs the work under a lock with logging. Execute() builds one SQL batch per
 * tenant: it stages changed ERP lines in #TempTrans, adds any new attribute combinations to
 * LANTAVIAExtension, deletes local rows whose ERP line is gone, updates rows that already exist
 * and inserts the rest. Placeholders {0} to {3} stay in every appended part until one
 * string.Format at the end, and LANTAVIAHelper.ExecuteDate runs the batch.
 */
using log4net;
using Quartz;
using System;
using System.Data;
using System.Reflection;

namespace BrilaTro.FromERP.U8
{
    /// <summary>
    /// Runs as a Quartz job through IJob and holds no instance state, so each run depends only on
    /// the database, the helper's configuration and the static lock.
    /// </summary>
    public class LANTAVIATransferApply : IJob
    {
        /// <summary>
        /// This lock object is shared by every instance of the job in the process, so two triggers
        /// that fire together run one after the other instead of syncing the same tenants at once.
        /// </summary>
        static object key = new object();

        private static readonly ILog log = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

        public void Execute(IJobExecutionContext context)
        {
            try
            {
                // The lock spans the whole sync, so a long run delays the next firing rather than
                // overlapping it; it only serialises callers within this process.
                lock (key)
                {
                    log.Info("开始……………………………………………………………………");
                    Execute();
                    log.Info("结束……………………………………………………………………");
                }
            }
            catch (Exception ex)
            {
                // Errors are only logged, so Quartz treats the run as completed and keeps its
                // schedule.
                log.Error(ex.ToString());
            }
        }

        /// <summary>
        /// This method can be called without Quartz, but a direct call does not take the lock that
        /// Execute(context) takes.
        /// </summary>
        public void Execute()
        {
            try
            {
                string ConnectString = LANTAVIAHelper.GetConnectString();
                string nameSpace = this.GetType().Namespace;
                // Each returned row stands for one tenant and must supply TenantId, TenantCode and
                // ErpID; the loop runs once per row.
                DataTable dt = LANTAVIAHelper.GetERPDB(ConnectString);
                foreach (DataRow dr in dt.Rows)
                {
                    // Each tenant has its own try, so a failure while building or running one
                    // tenant's SQL is logged and the loop moves on to the next tenant.
                    try
                    {
                    string fields = "";
                    // These config rows map ERP columns to extra WMS columns for this tenant. They
                    // are used twice: here for the staging SELECT list, and later for the update
                    // and insert column maps.
                    DataTable newDt = LANTAVIAHelper.GetConfigStr(ConnectString, "LANTAVIATransferApplication", dr["TenantId"].ToString());
                    foreach (DataRow newDr in newDt.Rows)
                    {
                        // An empty ERPColumn still produces the WMS column, filled with an empty
                        // string, so the staging table has every configured column. For ERPColumn
                        // X and WMSColumn Y the text gains ",X AS Y"; the leading comma lets it
                        // follow the TenantId column where {2} sits.
                        if (newDr["ERPColumn"].ToString() == "")
                        {
                            fields += ",'' AS " + newDr["WMSColumn"].ToString() + "";
                        }
                        else
                        {
                            fields += "," + newDr["ERPColumn"].ToString() + " AS " + newDr["WMSColumn"].ToString() + "";
                        }
                    }
                    // The ERPDB setting is a pattern whose {0} becomes the tenant id, giving the
                    // database name that fills {1}.
                    string dbName = LANTAVIAHelper.GetConfigString()["ERPDB"];
                    string TenantId = dr["TenantId"].ToString();
                    string TenantCode = dr["TenantCode"].ToString();
                    // ErpID fills {3}, the organisation id that the ERP query filters on through
                    // g.ID.
                    string ID = dr["ErpID"].ToString();
                    // The job name gets TenantCode appended so each tenant has its own name, and
                    // it is passed to LANTAVIAHelper.Time.
                    string ExecJobName = this.GetType().Name + TenantCode;


                    dbName = string.Format(dbName, TenantId);
                    // Stages one row for each ERP transfer-apply line of this organisation that
                    // was created or modified at or after @LastTime, whose document Status is '1',
                    // and whose out and in warehouses both resolve to a code. Colspan joins
                    // fourteen attribute columns with '~' into one key, so ProjectCode P1 and
                    // batch B7 with the rest empty give P1~B7 followed by twelve tildes.
                    // #TempExtension holds each distinct key once. When nothing was staged, RETURN
                    // ends the batch early.
                    string sql = @"
                                        SELECT distinct a.DocNo AS TransferNO,
                                        CAST(b.DocLineNo AS NVARCHAR(50)) AS Sequence,
                                        c.Code AS FromWarehouseCode,
                                        d.Code AS ToWarehouseCode,

                                        A21.ID FromTenantId,
                                        A21.CODE FromTenantCode,
                                        A20.ID ToTenantId,
                                        A20.CODE ToTenantCode,

                                        A10.Name as TransUnit,
                                        '2' AS Status,
                                        e.Code AS InvCode,
                                        b.ApplyQty AS Quantity,
                                        0 as Amount,
                                        '1' AS Type,
                                        aa.Memo as Memo,
                                        a.CreatedBy  as CreatePerson,
                                        a.CreatedOn as CreateDateTime,
                                        a.ID as TransferID,
                                        CAST(b.ID AS NVARCHAR(50)) AS TransferDetailID,
                                        ISNULL(b.ModifiedOn, b.CreatedOn) AS MTIME,
                                        isnull(f.Code,'') ProjectCode,isnull(b.LotInfo_LotCode,'') cBatch,'' version ,'' brand,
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
                                        ,  '{0}' as TenantId 
                                        {2}
                                        INTO  #TempTrans
                                        FROM {1}.dbo.InvDoc_TransferApply a 
                                        LEFT JOIN {1}.dbo.InvDoc_TransferApply_Trl aa on aa.ID=a.ID
                                        INNER JOIN {1}.dbo.InvDoc_TransApplyLine b ON b.TransferApply=a.ID
                                        LEFT JOIN {1}.dbo.CBO_Wh c ON c.ID=b.TransOutWh
										LEFT JOIN {1}.dbo.CBO_Wh d ON d.ID=b.TransInWh
										LEFT JOIN {1}.dbo.CBO_ItemMaster e ON e.ID=b.ItemInfo_ItemID
										LEFT JOIN {1}.dbo.CBO_Project f on f.ID=b.Project
										LEFT JOIN {1}.dbo.CBO_Project_Trl ff on ff.ID=f.ID
										LEFT JOIN {1}.dbo.Base_Organization g on g.ID=a.Org
										LEFT JOIN {1}.dbo.Base_Organization h on h.ID=a.TransferOutOrg
										LEFT JOIN {1}.dbo.Base_Organization i on i.ID=a.TransferInOrg
                                        LEFT JOIN {1}.dbo.[CBO_Operators] as k on (k.ID=a.Applicant) 
                                        LEFT JOIN {1}.dbo.[CBO_Operators_Trl] as kk on (kk.SysMlFlag = 'zh-CN') and (kk.[ID] = k.[ID])
                                        LEFT JOIN {1}.dbo.CBO_Department L ON L.ID=A.ApplyDepartment
                                        LEFT JOIN {1}.dbo.CBO_Department_Trl LL ON LL.SysMlFlag = 'zh-CN' and LL.ID=L.ID

                                        LEFT JOIN {1}.dbo.Base_Organization A21 ON c.org=A21.ID
                                        LEFT JOIN {1}.dbo.Base_Organization A20 ON d.org=A20.ID
                                    
                                        LEFT JOIN {1}.dbo.Base_UOM A9 ON b.BaseUOM=A9.ID
                                        LEFT JOIN {1}.dbo.Base_UOM_Trl A10 ON A10.ID = A9.ID AND A10.SysMLFlag='zh-CN'
                                        WHERE  ISNULL(b.ModifiedOn, b.CreatedOn)>=@LastTime and g.ID='{3}'
                                        AND a.Status='1' AND c.Code IS NOT NULL AND d.Code IS NOT NULL

                                update #TempTrans set Colspan=isNULL(ProjectCode,'')+'~'+isNULL(cBatch,'')+'~'+isNULL(Version,'')+'~'+isNULL(Brand,'')+'~'+isNULL(cFree1,'')+'~'+isnull(cFree2,'')+'~'+isnull(cFree3,'')+'~'+isnull(cFree4,'')+'~'+isnull(cFree5,'')+'~'+isnull(cFree6,'')+'~'+isnull(cFree7,'')+'~'+isnull(cFree8,'')+'~'+isnull(cFree9,'')+'~'+isnull(cFree10,'')
                                select distinct
                                Colspan,ProjectCode,cFree1,cFree2,cFree3,cFree4,cFree5,cFree6,cFree7,cFree8,cFree9,cFree10,TenantId,cBatch,version ,brand
                                INTO #TempExtension
                                from  #TempTrans
                                        IF NOT EXISTS(SELECT * FROM #TempTrans)
                                        RETURN";
                    // The staged SQL goes to LANTAVIAHelper.Time along with the job name, the
                    // tenant and the #TempTrans name, and its return value replaces sql;
                    // everything below is appended to that result.
                    sql = LANTAVIAHelper.Time(nameSpace, ExecJobName, TenantId, sql, "#TempTrans");
                    // 插入辅助项
                    var Field2 = new System.Collections.Generic.Dictionary<string, string>();

                    // Column map for the LANTAVIAExtension insert: keys are target columns and
                    // values are SQL expressions over #TempExtension, which is aliased a.
                    Field2.Add("BatchCode", "a.cBatch");
                    Field2.Add("version", "a.version");
                    Field2.Add("brand", "a.brand");
                    Field2.Add("ProjectCode", "a.ProjectCode");
                    Field2.Add("cFree1", "a.cFree1");
                    Field2.Add("cFree2", "a.cFree2");
                    Field2.Add("cFree3", "a.cFree3");
                    Field2.Add("cFree4", "a.cFree4");
                    Field2.Add("cFree5", "a.cFree5");
                    Field2.Add("cFree6", "a.cFree6");
                    Field2.Add("cFree7", "a.cFree7");
                    Field2.Add("cFree8", "a.cFree8");
                    Field2.Add("cFree9", "a.cFree9");
                    Field2.Add("cFree10", "a.cFree10");
                    Field2.Add("Colspan", "a.Colspan");
                    Field2.Add("CreationTime", "GetDate()");
                    Field2.Add("CreatorUserId", "'job'");
                    Field2.Add("CreatorUserName", "'job'");
                    Field2.Add("TenantId", "'" + TenantId + "'");

                    // Adds only the attribute combinations this tenant does not have yet, matched
                    // on the rebuilt '~' key and TenantId. This has to come before the update and
                    // insert below, which inner join LANTAVIAExtension and would otherwise drop
                    // lines that carry a new combination.
                    sql += LANTAVIAHelper.InsertSQL("LANTAVIAExtension", Field2) +
                    @"#TempExtension a
                        LEFT JOIN LANTAVIAExtension b ON a.ProjectCode+'~'+a.cBatch+'~'+a.Version+'~'+a.Brand+'~'+a.cFree1+'~'+a.cFree2+'~'+a.cFree3+'~'+a.cFree4+'~'+a.cFree5+'~'+a.cFree6+'~'+a.cFree7+'~'+a.cFree8+'~'+a.cFree9+'~'+a.cFree10=b.Colspan   and a.TenantId=b.TenantId
                        WHERE b.Colspan IS NULL";

                    // Collects this tenant's local rows whose TransferDetailID has no matching
                    // line in the ERP InvDoc_TransApplyLine table, then deletes them, so lines
                    // removed in ERP also disappear locally. The check covers every row of the
                    // tenant, not just the staged ones.
                    sql += @"--删除数据
                               -- DELETE LANTAVIATransferApplication where ISNULL(TransferDetailID,'') NOT IN ( SELECT autoID FROM {1}.dbo.ST_AppTransVouchs ) 

SELECT  ISNULL(a.TransferDetailID,'') TransferDetailID INTO #tableLANTAVIATransfer
FROM LANTAVIATransferApplication a With(NoLock)
LEFT JOIN {1}.dbo.[InvDoc_TransApplyLine] b With(NoLock) ON ISNULL(a.TransferDetailID,'')=b.ID
		WHERE a.TenantId='{0}' and b.ID IS NULL  

	DELETE LANTAVIATransferApplication 
	WHERE TenantId='{0}' and  ISNULL(TransferDetailID,'') IN ( SELECT TransferDetailID from #tableLANTAVIATransfer)

                                ";

                    //反写中间表主表字段
                    sql += @"
";
                    // Shared column map for the update and the insert. FromWarehouseId and
                    // ToWarehouseId come from the left-joined LantaviaWarehouse (e, f),
                    // InventoryId from ICSINVENTORY (d), ExtensionID from LANTAVIAExtension (c),
                    // and CreationTime takes the ERP MTIME.
                    var updatedicts = new System.Collections.Generic.Dictionary<string, string>();
                    updatedicts.Add("TransferNO", "a.TransferNO");
                    updatedicts.Add("Sequence", "a.Sequence");
                    updatedicts.Add("FromWarehouseId", "e.id");
                    updatedicts.Add("ToWarehouseId", "f.id");
                    updatedicts.Add("FromWarehouseCode", "a.FromWarehouseCode");
                    updatedicts.Add("ToWarehouseCode", "a.ToWarehouseCode");
                    updatedicts.Add("FromTenantId", "a.FromTenantId");
                    updatedicts.Add("FromTenantCode", "a.FromTenantCode");
                    updatedicts.Add("ToTenantId", "a.ToTenantId");
                    updatedicts.Add("ToTenantCode", "a.ToTenantCode");
                    updatedicts.Add("Status", "a.Status");
                    updatedicts.Add("InvCode", "a.InvCode");
                    updatedicts.Add("Quantity", "a.Quantity");
                    updatedicts.Add("WarehouseQuantity", "abs(a.Quantity)");
                    updatedicts.Add("InventoryId", "d.Id");
                    updatedicts.Add("TransUnit", "a.TransUnit");
                    updatedicts.Add("FromLocationId", "0");
                    updatedicts.Add("FromLocationCode", "''");
                    updatedicts.Add("ToLocationId", "0");
                    updatedicts.Add("ToLocationCode", "''");
                    updatedicts.Add("Amount", "a.Amount");
                    updatedicts.Add("Type", "a.Type");
                    updatedicts.Add("Memo", "a.Memo");
                    updatedicts.Add("CreateDateTime", "a.CreateDateTime");
                    updatedicts.Add("CreatePerson", "a.CreatePerson");
                    updatedicts.Add("TransferID", "a.TransferID");
                    updatedicts.Add("TransferDetailID", "a.TransferDetailID");
                    updatedicts.Add("ExtensionID", "c.ID");
                    updatedicts.Add("CreationTime", "a.MTime");
                    updatedicts.Add("CreatorUserId", "'job'");
                    updatedicts.Add("CreatorUserName", "'job'");
                    updatedicts.Add("TenantId", "'" + TenantId + "'");
                    // Each configured WMS column is copied from the staging column of the same
                    // name. Dictionary.Add throws on a key that is already present, so a WMSColumn
                    // equal to a built-in key such as Memo raises an exception that the per-tenant
                    // catch logs, and that tenant is skipped.
                    foreach (DataRow newDr in newDt.Rows)
                    {
                        updatedicts.Add(newDr["WMSColumn"].ToString(), "a." + newDr["WMSColumn"].ToString() + "");
                    }
                    sql += @"
";
                    // Updates existing rows matched by TransferDetailID and TenantId. ICSINVENTORY
                    // and LANTAVIAExtension are inner joins, so a line whose InvCode has no
                    // inventory row is neither updated here nor inserted below.
                    sql += LANTAVIAHelper.UpdateSQL("b", updatedicts) + @" #TempTrans a
                            INNER JOIN LANTAVIATransferApplication b ON a.TransferDetailID=b.TransferDetailID    and a.TenantId=b.TenantId
                              inner join LANTAVIAExtension c on a.Colspan=c.Colspan     and a.TenantId=c.TenantId
                            INNER JOIN ICSINVENTORY d ON a.InvCode=d.ItemCode   and a.TenantId=d.TenantId                         
                            left JOIN LantaviaWarehouse e ON a.FromWarehouseCode=e.WarehouseCode   and a.TenantId=e.TenantId
                            left JOIN LantaviaWarehouse f ON a.ToWarehouseCode=f.WarehouseCode   and a.TenantId=f.TenantId
                            WHERE a.TenantId='" + TenantId + @"' ";
                    // These two entries are added after the update SQL was generated, so both
                    // counters are set to 0 only on insert, and an update leaves their stored
                    // values as they are.
                    updatedicts.Add("InitialQuantity", "0");
                    updatedicts.Add("TransferQuantity", "0");
                    sql += @"
";
                    // Inserts the staged lines that have no local row yet for this tenant, using
                    // the same joins as the update.
                    sql += LANTAVIAHelper.InsertSQL("LANTAVIATransferApplication", updatedicts) + @"  #TempTrans a
                            LEFT JOIN LANTAVIATransferApplication b ON a.TransferDetailID=b.TransferDetailID    and a.TenantId=b.TenantId
                            inner join LANTAVIAExtension c on a.Colspan=c.Colspan     and a.TenantId=c.TenantId
                            INNER JOIN ICSINVENTORY d ON a.InvCode=d.ItemCode   and a.TenantId=d.TenantId                         
                            left JOIN LantaviaWarehouse e ON a.FromWarehouseCode=e.WarehouseCode   and a.TenantId=e.TenantId
                            left JOIN LantaviaWarehouse f ON a.ToWarehouseCode=f.WarehouseCode   and a.TenantId=f.TenantId
                            WHERE b.TransferDetailID IS NULL and a.TenantId='" + TenantId + @"' ";


                    // Drops the three temporary tables at the end of the batch so their names are
                    // free for the next batch that runs on the same session.
                    sql += "DROP TABLE #TempTrans";
                    sql += "  DROP TABLE #TempExtension  DROP TABLE #tableLANTAVIATransfer";
                    // Fills the placeholders across the whole batch at once: {0} is the tenant id,
                    // {1} the ERP database name, {2} the extra select fields and {3} the
                    // organisation id. Any literal brace in the text, including one from the
                    // helpers or config values, makes string.Format throw, and the per-tenant
                    // catch logs it.
                    sql = string.Format(sql, TenantId, dbName, fields, ID);
                    LANTAVIAHelper.ExecuteDate(ConnectString, sql);
                    }
                    catch (Exception ex)
                    {
                        log.Error(ex.ToString());
                    }
                }
            }
            catch (Exception ex)
            {
                // Reached when getting the connection string or the tenant list fails; no tenant
                // is processed on that run.
                log.Error(ex.ToString());
            }
        }
    }
}
