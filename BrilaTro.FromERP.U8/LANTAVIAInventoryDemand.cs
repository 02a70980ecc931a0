/*
 * Runs as a scheduled Quartz job that copies approved item request lines from each tenant's ERP
 * database into LantaviaInventoryDemand. For every tenant it builds one long T-SQL batch: stage
 * changed lines in #TempPick, add any new attribute combinations to LANTAVIAExtension, delete
 * demand rows whose source line no longer exists, then update matching rows and insert new ones.
 * The text keeps {0}, {1} and {2} placeholders until the very end, when the tenant id, ERP
 * database name and configured extra columns are put in together. The whole batch then goes to the
 * database in one call.
 */
using System;
using Quartz;
using System.Data;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
namespace BrilaTro.FromERP.U8
{
    public class LANTAVIAInventoryDemand : IJob
    {
        /// <summary>
        /// Static, so every instance of this job shares one lock and runs never overlap within the
        /// process.
        /// </summary>
        private static object key = new object();
        private static readonly log4net.ILog log = log4net.LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);
        public void Execute(IJobExecutionContext context)
        {
            try
            {
                lock (key)
                {
                    log.Info("开始……………………………………………………………………");
                    this.Execute();
                    log.Info("结束……………………………………………………………………");
                }
            }
            catch (System.Exception ex)
            {
                // Errors are only logged, so Quartz sees the run as finished and the next
                // scheduled run proceeds normally.
                log.Error(ex.ToString());
            }
        }

        public void Execute()
        {
            try
            {
                // The helper connection string is used both to read tenants and configuration and
                // to run each tenant's batch.
                string ConnStr = LANTAVIAHelper.GetConnectString();
                string jobName = this.GetType().Namespace;
                DataTable dt1 = LANTAVIAHelper.GetERPDB(ConnStr);//获取所有用户数据库
                foreach (DataRow dr in dt1.Rows)
                {
                    #region 参数


                    //配置数据FROM子句
                    string ExtensionColumn = "";
                    // Each config row maps an ERP expression (ERPColumn) to a target column
                    // (WMSColumn) for this tenant. The same rows are read again further down to
                    // add those columns to the update and insert.
                    DataTable dtItemColumn = LANTAVIAHelper.GetConfigStr(ConnStr, "LantaviaInventoryDemand", dr["TenantId"].ToString());
                    foreach (DataRow drICSMOApply in dtItemColumn.Rows)
                    {
                        // With no ERP expression, the target column is filled with an empty
                        // string. Example: ERPColumn "B.Memo", WMSColumn "Remark" appends ",B.Memo
                        // AS Remark". An empty ERPColumn appends ",'' AS Remark".
                        if (drICSMOApply["ERPColumn"].ToString() == "")
                        {
                            ExtensionColumn += ",'' AS " + drICSMOApply["WMSColumn"].ToString() + "";
                        }
                        else
                        {
                            ExtensionColumn += "," + drICSMOApply["ERPColumn"].ToString() + " AS " + drICSMOApply["WMSColumn"].ToString() + "";
                        }
                    }

                    string TenantId = dr["TenantId"].ToString();
                    string Code = dr["TenantCode"].ToString();
                    string ErpId = dr["ErpID"].ToString();
                    // The ERPDB setting is a format pattern, and the tenant id is put into it to
                    // get this tenant's ERP database name. That name replaces {1} in every ERP
                    // table reference.
                    string ERPDB = LANTAVIAHelper.GetConfigString()["ERPDB"];
                    string Name = this.GetType().Name + Code;
                    ERPDB = string.Format(ERPDB, TenantId);
                    #endregion
                    #region 料品需求

                    // Takes only approved requests (Status=2) whose organization code equals the
                    // tenant id, and only lines changed or created since @LastTime. {2} adds the
                    // configured extra columns to #TempPick.
                    string Select = @"select 
                               A.DocNo as DemandCode,
                               B.DocLineNo as Sequence,
							   G.id as WarehouseId,
                               ISNULL(G.Code,'') as WarehouseCode,
                               d.id as InventoryId,
                               D.Code as InvCode,   
                               b.RcvQry as WarehouseQuantity,
                               B.StoreUOMQty as Quantity,  
                               0 as InitialQuantity,
                               0 as DemandQuantity,
                               0 as Amount,
							   '1' as Type, -- 料品需求
                               '2' as Status,
                               A.CreatedBy as CreatePerson,
                               A.CreatedOn as  CreateDateTime,
                               A.ID as DemandId,
                               B.ID as DemandDetailId ,
                               ISNULL(B.ModifiedOn,B.CreatedOn) AS MTIME,

                               isnull(I.Code,'') ProjectCode,
							   '' cBatch,
							   D.Version version ,
							   '' brand,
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
                                ,'' PickID
								{2}
                               INTO  #TempPick
                               from {1}.dbo.InvDoc_ItemRequest A
                               LEFT JOIN {1}.dbo.InvDoc_ItemRequestL B ON B.ItemRequest=A.ID
                               LEFT JOIN {1}.dbo.CBO_ItemMaster D ON D.ID=b.ItemInfo_ItemID
                               LEFT JOIN {1}.dbo.CBO_Wh G ON G.ID=B.Wh
                               LEFT JOIN {1}.dbo.Base_Organization H ON H.ID=A.Org
							   left join {1}.dbo.CBO_Project i on b.ReqProject = i.ID
                               where  A.Status=2 AND H.Code='{0}' 
							   AND ISNULL(B.ModifiedOn,B.CreatedOn)>=@LastTime
                                 
                                update #TempPick set Colspan=isNULL(ProjectCode,'')+'~'+isNULL(cBatch,'')+'~'+isNULL(Version,'')+'~'+isNULL(Brand,'')+'~'+isNULL(cFree1,'')+'~'+isnull(cFree2,'')+'~'+isnull(cFree3,'')+'~'+isnull(cFree4,'')+'~'+isnull(cFree5,'')+'~'+isnull(cFree6,'')+'~'+isnull(cFree7,'')+'~'+isnull(cFree8,'')+'~'+isnull(cFree9,'')+'~'+isnull(cFree10,'')
                                select distinct
                                Colspan,ProjectCode,cFree1,cFree2,cFree3,cFree4,cFree5,cFree6,cFree7,cFree8,cFree9,cFree10,TenantId,cBatch,version ,brand
                                INTO #TempExtension
                                from  #TempPick     

                                        IF NOT EXISTS(SELECT * FROM #TempPick)
                                        RETURN";
                    // Time receives the job namespace, a per-tenant name and the staging table
                    // name. The rest of the batch is appended to the text it returns.
                    Select = LANTAVIAHelper.Time(jobName, Name, TenantId, Select, "#TempPick");
                    // These columns are inserted into LANTAVIAExtension, one row per distinct
                    // attribute combination (Colspan). The combination is keyed by its
                    // tilde-joined text.
                    Dictionary<string, string> DictionaryExtension = new Dictionary<string, string>();
                    DictionaryExtension.Add("ID", "NEWID()");
                    DictionaryExtension.Add("BatchCode", "a.cBatch");
                    DictionaryExtension.Add("version", "a.version");
                    DictionaryExtension.Add("brand", "a.brand");
                    DictionaryExtension.Add("ProjectCode", "a.ProjectCode");
                    DictionaryExtension.Add("cFree1", "a.cFree1");
                    DictionaryExtension.Add("cFree2", "a.cFree2");
                    DictionaryExtension.Add("cFree3", "a.cFree3");
                    DictionaryExtension.Add("cFree4", "a.cFree4");
                    DictionaryExtension.Add("cFree5", "a.cFree5");
                    DictionaryExtension.Add("cFree6", "a.cFree6");
                    DictionaryExtension.Add("cFree7", "a.cFree7");
                    DictionaryExtension.Add("cFree8", "a.cFree8");
                    DictionaryExtension.Add("cFree9", "a.cFree9");
                    DictionaryExtension.Add("cFree10", "a.cFree10");

                    DictionaryExtension.Add("Colspan", "a.Colspan");
                    DictionaryExtension.Add("CreationTime", "GETDATE()");
                    DictionaryExtension.Add("CreatorUserId", "'job'");
                    DictionaryExtension.Add("CreatorUserName", "'job'");
                    DictionaryExtension.Add("TenantId", "'" + TenantId + "'");
                    // Adds only combinations this tenant does not already have. This must run
                    // before the update and insert below, because they inner join
                    // LANTAVIAExtension on Colspan. A staged line with no matching extension row
                    // would be silently skipped.
                    Select += LANTAVIAHelper.InsertSQL("LANTAVIAExtension", DictionaryExtension) + "#TempExtension a" +
                        @"
                        LEFT JOIN LANTAVIAExtension b ON a.Colspan=b.Colspan  and a.TenantId=b.TenantId
                        WHERE b.Colspan IS NULL";
                    // Removes this tenant's demand rows whose DemandDetailId no longer exists in
                    // the ERP line table. It runs only when #TempPick has rows, because the batch
                    // returns early otherwise.
                    Select += @"--删除数据

SELECT  a.DemandDetailId INTO #tableICSMOApply
FROM LantaviaInventoryDemand a With(NoLock)
LEFT JOIN {1}.dbo.[InvDoc_ItemRequestL] b With(NoLock) ON a.DemandDetailId=b.ID
		WHERE a.TenantId='{0}' and b.ID IS NULL 

	DELETE LantaviaInventoryDemand 
	WHERE TenantId='{0}'  and  DemandDetailId IN ( SELECT DemandDetailId from #tableICSMOApply)

                                ";
                    #endregion
                    #region  料品需求
                    // Maps target columns to source expressions. The UPDATE uses it first, and the
                    // INSERT then reuses it with ID added.
                    Dictionary<string, string> DictionaryInventoryDemand = new Dictionary<string, string>();
                    DictionaryInventoryDemand.Add("DemandCode", "a.DemandCode");
                    DictionaryInventoryDemand.Add("Sequence", "a.Sequence");
                    DictionaryInventoryDemand.Add("WarehouseId", "a.WarehouseId");
                    DictionaryInventoryDemand.Add("WarehouseCode", "a.WarehouseCode");
                    DictionaryInventoryDemand.Add("InventoryId", "a.InventoryId");
                    DictionaryInventoryDemand.Add("InvCode", "a.InvCode");
                    DictionaryInventoryDemand.Add("WarehouseQuantity", "a.WarehouseQuantity");
                    DictionaryInventoryDemand.Add("Quantity", "a.Quantity");
                    DictionaryInventoryDemand.Add("InitialQuantity", "a.InitialQuantity");
                    DictionaryInventoryDemand.Add("DemandQuantity", "a.DemandQuantity");
                    // Amount is always written as literal 0, even though #TempPick has its own
                    // Amount column.
                    DictionaryInventoryDemand.Add("Amount", "0");
                    DictionaryInventoryDemand.Add("Type", "a.Type");
                    DictionaryInventoryDemand.Add("Status", "a.Status");
                    DictionaryInventoryDemand.Add("CreatorUserId", "a.CreatePerson");
                    DictionaryInventoryDemand.Add("CreateDateTime", "a.CreateDateTime");
                    DictionaryInventoryDemand.Add("DemandId", "a.DemandId");
                    DictionaryInventoryDemand.Add("DemandDetailId", "a.DemandDetailId");
                    DictionaryInventoryDemand.Add("ExtensionID", "c.ID");
                    DictionaryInventoryDemand.Add("LastModificationTime", "a.Mtime");
                    DictionaryInventoryDemand.Add("LastModifierUserId", "'job'");
                    DictionaryInventoryDemand.Add("LastModifierUserName", "'job'");
                    DictionaryInventoryDemand.Add("TenantId", "'" + TenantId + "'");
                    // Dictionary.Add throws if a configured WMSColumn repeats a key above, such as
                    // "Quantity". That exception ends the whole run, including the remaining
                    // tenants.
                    foreach (DataRow drICSMOApply in dtItemColumn.Rows)
                    {
                        DictionaryInventoryDemand.Add(drICSMOApply["WMSColumn"].ToString(), "a." + drICSMOApply["WMSColumn"].ToString() + "");
                    }


                    // Refreshes rows that already exist for the same DemandDetailId and tenant.
                    // ExtensionID is repointed to the combination the line has now.
                    Select += LANTAVIAHelper.UpdateSQL("b", DictionaryInventoryDemand) + @" #TempPick a
                            INNER JOIN LantaviaInventoryDemand b ON a.DemandDetailId=b.DemandDetailId  and a.TenantId=b.TenantId
 inner join LANTAVIAExtension c on a.Colspan=c.Colspan  and a.TenantId=c.TenantId
                            WHERE a.TenantId='" + TenantId + "' ";

                    // ID is added only after the UPDATE is built, so existing rows keep their ID
                    // and only new rows get a NEWID().
                    DictionaryInventoryDemand.Add("ID", "NEWID()");
                    // The LEFT JOIN with b.ID IS NULL keeps only lines that have no demand row
                    // yet. Lines updated above are therefore not inserted twice.
                    Select += LANTAVIAHelper.InsertSQL("LantaviaInventoryDemand", DictionaryInventoryDemand) + @"  #TempPick a
                            LEFT JOIN LantaviaInventoryDemand b ON a.DemandDetailId=b.DemandDetailId  and a.TenantId=b.TenantId
        inner join LANTAVIAExtension c on a.Colspan=c.Colspan   and a.TenantId=c.TenantId
                            WHERE b.ID IS NULL and a.TenantId='" + TenantId + "' ";

                    
                    // The temp tables are dropped so a later batch on the same session can create
                    // them again.
                    Select += " DROP TABLE #TempPick ";
                    Select += @"  DROP TABLE #TempExtension   DROP TABLE #tableICSMOApply";
                    #endregion
                    // This one Format call fills the placeholders in all the appended SQL, not
                    // just the first SELECT. For example, tenant "T1" with ERPDB pattern "U9_{0}"
                    // gives references like U9_T1.dbo.InvDoc_ItemRequest.
                    Select = string.Format(Select, TenantId, ERPDB, ExtensionColumn);
                    LANTAVIAHelper.ExecuteDate(ConnStr, Select);

                }
            }
            catch (System.Exception ex)
            {
                // An exception here stops the loop, so any tenants after the failing one are not
                // processed in this run.
                log.Error(ex.ToString());
            }
        }
    }
}
