/*
 * Copies item-request (material demand) lines from each tenant's ERP database into
 * LantaviaInventoryDemand, building and running one SQL batch per tenant that GetERPDB lists.
 * Lines whose request has Status 2 and whose organization Code equals the tenant ID, and that
 * changed since @LastTime, go into #TempPick along with configured extra columns. Attribute
 * combinations keyed by Colspan are added to LANTAVIAExtension. Copies whose source line is gone
 * are deleted, and the rest are updated or inserted with their ExtensionID. A single try covers
 * the whole loop, so an exception for one tenant is logged and the remaining tenants are skipped.
 */
using Quartz;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Data.SqlClient;
using log4net;
using System.Reflection;
using System.Data;

namespace BrilaTro.FromERP
{
    //领料需求单
    public class LANTAVIAInventoryDemand : IJob
    {
        /// <summary>
        /// Static, so every instance shares it and overlapping triggers run one at a time in this
        /// process.
        /// </summary>
        private static object key = new object();
        private static readonly ILog log = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);
        public void Execute(IJobExecutionContext context)
        {

            try
            {
                lock (key)
                {
                    log.Info($"开始……………………………………………………………………");
                    Execute();
                    log.Info($"结束……………………………………………………………………");
                }
            }
            catch (Exception ex)
            {
                log.Error(ex.ToString());
            }
        }

        /// <summary>
        /// The variables declared before the loop are reassigned for each tenant; only
        /// extensionColumns needs an explicit reset.
        /// </summary>
        public void Execute()
        {
            try
            {
                string tenantCode, erpDB, extensionColumns, tenantId;
                DataTable paraTable;
                Dictionary<string, string> dic1;
                string connstr = LANTAVIAHelper.GetConnectString();
                string nameSpace = this.GetType().Namespace;
                foreach (DataRow erpDr in LANTAVIAHelper.GetERPDB(connstr).Rows)
                {
                    // Cleared for each tenant; otherwise the previous tenant's configured columns
                    // would be added to this tenant's select.
                    extensionColumns = "";
                    // Rows of ERPColumn-to-WMSColumn pairs for this job and tenant, used both in
                    // the select ({2}) and in the update and insert column lists.
                    paraTable = LANTAVIAHelper.GetConfigStr(connstr, "LantaviaInventoryDemand", erpDr["TenantId"].ToString());
                    foreach (DataRow pDr in paraTable.Rows)
                    {
                        // A blank ERPColumn gives a blank literal, for example ",'' AS Y";
                        // otherwise ERPColumn b.X gives ",b.X AS Y".
                        if (pDr["ERPColumn"].ToString() == "")
                        {
                            extensionColumns += "," + "''" + " AS " + pDr["WMSColumn"].ToString();
                        }
                        else
                        {
                            extensionColumns += "," + pDr["ERPColumn"].ToString() + " AS " + pDr["WMSColumn"].ToString();
                        }
                    
                    }
                    erpDB = LANTAVIAHelper.GetConfigString()["ERPDB"];
                    tenantId = erpDr["TenantId"].ToString();
                    tenantCode = erpDr["TenantCode"].ToString();
                    string erpID = erpDr["ErpID"].ToString();
                    string job_name = this.GetType().Name + tenantCode;
                    // Fills {0} in the configured ERPDB pattern with the tenant ID to name the
                    // source database.
                    erpDB = string.Format(erpDB, tenantId);

                    // {0} is the tenant ID, used both as the TenantId value and as the
                    // organization Code filter; {1} is the source database and {2} the configured
                    // columns. With project P1 and version V2, Colspan becomes
                    // "P1~~V2~~~~~~~~~~~". B is left-joined, but the @LastTime test on B's dates
                    // drops requests that have no lines, because a comparison with NULL is not
                    // true.
                    string sql = @"select 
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

                    // The job name joins the class name and TenantCode, giving each tenant a
                    // separate name for Time.
                    sql = LANTAVIAHelper.Time(nameSpace, job_name, tenantId, sql, "#TempPick");
                    dic1 = new Dictionary<string, string>();
                    // Each new extension row gets a GUID; combinations already stored for this
                    // tenant are filtered out by the join on Colspan below.
                    dic1.Add("ID", "NEWID()");
                    dic1.Add("BatchCode", "a.cBatch");
                    dic1.Add("version", "a.version");
                    dic1.Add("brand", "a.brand");
                    dic1.Add("ProjectCode", "a.ProjectCode");
                    dic1.Add("cFree1", "a.cFree1");
                    dic1.Add("cFree2", "a.cFree2");
                    dic1.Add("cFree3", "a.cFree3");
                    dic1.Add("cFree4", "a.cFree4");
                    dic1.Add("cFree5", "a.cFree5");
                    dic1.Add("cFree6", "a.cFree6");
                    dic1.Add("cFree7", "a.cFree7");
                    dic1.Add("cFree8", "a.cFree8");
                    dic1.Add("cFree9", "a.cFree9");
                    dic1.Add("cFree10", "a.cFree10");
                    dic1.Add("Colspan", "a.Colspan");
                    dic1.Add("CreationTime", "GETDATE()");
                    dic1.Add("CreatorUserId", "'job'");
                    dic1.Add("CreatorUserName", "'job'");
                    dic1.Add("TenantId", $"'{tenantId}'");
                    sql += LANTAVIAHelper.InsertSQL("LANTAVIAExtension", dic1) + @"#TempExtension a
                        LEFT JOIN LANTAVIAExtension b ON a.Colspan=b.Colspan  and a.TenantId=b.TenantId
                        WHERE b.Colspan IS NULL";

                    // Collects this tenant's LantaviaInventoryDemand rows whose DemandDetailId is
                    // no longer in InvDoc_ItemRequestL and then deletes them. It runs only when
                    // #TempPick has rows.
                    sql += "--删除数据\r\n\r\nSELECT  a.DemandDetailId INTO #tableICSMOApply\r\n" +
                        "FROM LantaviaInventoryDemand a With(NoLock)\r\n" +
                        "LEFT JOIN {1}.dbo.[InvDoc_ItemRequestL] b With(NoLock) ON a.DemandDetailId=b.ID\r\n" +
                        "\t\tWHERE a.TenantId='{0}' and b.ID IS NULL \r\n\r\n" +
                        "\tDELETE LantaviaInventoryDemand \r\n" +
                        "\tWHERE TenantId='{0}'  and  DemandDetailId IN ( SELECT DemandDetailId from #tableICSMOApply)\r\n\r\n                                ";
                    // A fresh dictionary, so none of the extension columns above leak into the
                    // demand update.
                    dic1 = new Dictionary<string, string>();
                    dic1.Add("DemandCode", "a.DemandCode");
                    dic1.Add("Sequence", "a.Sequence");

                    dic1.Add("WarehouseId", "a.WarehouseId");
                    dic1.Add("WarehouseCode", "a.WarehouseCode");

                    dic1.Add("InventoryId", "a.InventoryId");
                    dic1.Add("InvCode", "a.InvCode");


                    dic1.Add("WarehouseQuantity", "a.WarehouseQuantity");
                    dic1.Add("Quantity", "a.Quantity");
                    dic1.Add("InitialQuantity", "a.InitialQuantity");
                    dic1.Add("DemandQuantity", "a.DemandQuantity");
                    dic1.Add("Amount", "0");
                    dic1.Add("Type", "a.Type");
                    dic1.Add("Status", "a.Status");
                    
                    // The ERP creator is stored in CreatorUserId, and the ERP change time (Mtime)
                    // becomes LastModificationTime.
                    dic1.Add("CreatorUserId", "a.CreatePerson");
                    dic1.Add("CreateDateTime", "a.CreateDateTime");
                    dic1.Add("DemandId", "a.DemandId");
                    dic1.Add("DemandDetailId", "a.DemandDetailId");
                   
                    // Taken from LANTAVIAExtension through alias c, which depends on the extension
                    // insert above having run first.
                    dic1.Add("ExtensionID", "c.ID");
                    dic1.Add("LastModificationTime", "a.Mtime");
                    dic1.Add("LastModifierUserId", "'job'");
                    dic1.Add("LastModifierUserName", "'job'");
                    dic1.Add("TenantId", $"'{tenantId}'");
                    // A WMSColumn that repeats a key already present makes Dictionary.Add throw,
                    // which ends the run for this and all later tenants.
                    foreach (DataRow pDr in paraTable.Rows)
                    {
                        dic1.Add(pDr["WMSColumn"].ToString(), "a." + pDr["WMSColumn"].ToString());
                    }
                    // The target is given as alias b, which the FROM clause binds to
                    // LantaviaInventoryDemand. The inner join on extension skips lines whose
                    // Colspan has no extension row.
                    sql += LANTAVIAHelper.UpdateSQL("b", dic1) + @" #TempPick a
                            INNER JOIN LantaviaInventoryDemand b ON a.DemandDetailId=b.DemandDetailId  and a.TenantId=b.TenantId
 inner join LANTAVIAExtension c on a.Colspan=c.Colspan  and a.TenantId=c.TenantId
                            WHERE a.TenantId='" + tenantId + "' ";
                    // Added only after the update has been built, so existing rows keep their ID
                    // and each inserted row gets a new GUID.
                    dic1.Add("ID", "NEWID()");
                    // New lines are those with no row matching on DemandDetailId and tenant (b.ID
                    // IS NULL); they also need a matching extension row.
                    sql += LANTAVIAHelper.InsertSQL("LantaviaInventoryDemand", dic1) + @"  #TempPick a
                            LEFT JOIN LantaviaInventoryDemand b ON a.DemandDetailId=b.DemandDetailId  and a.TenantId=b.TenantId
        inner join LANTAVIAExtension c on a.Colspan=c.Colspan   and a.TenantId=c.TenantId
                            WHERE b.ID IS NULL and a.TenantId='" + tenantId + "' ";

                    sql += " DROP TABLE #TempPick ";
                    sql += "  DROP TABLE #TempExtension   DROP TABLE #tableICSMOApply";

                    // Done last so that {0}, {1} and {2} resolve in every section appended above.
                    sql = string.Format(sql, tenantId, erpDB, extensionColumns);


                    LANTAVIAHelper.ExecuteDate(connstr, sql);
                }
            }
            catch (Exception ex)
            {
                log.Error(ex.ToString());
            }
        }


    }
}
