/*
 * A Quartz job that copies production issue document lines from each tenant's ERP database into
 * the ICSMOApply table. For each tenant it builds one SQL batch. The batch stages matching ERP
 * lines in #TempPick and registers new attribute combinations in LANTAVIAExtension. It then
 * deletes ICSMOApply rows whose ERP line is gone, updates existing rows and inserts new ones.
 * Execute(context) serializes runs through a static lock and calls Execute(). The finished string
 * is formatted with tenant, ERP database, extra columns and organization ID, and runs in one
 * helper call per tenant.
 */
using System;
using Quartz;
using System.Data;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Data.SqlClient;
using System.Data.OleDb;
namespace BrilaTro.FromERP.U8
{
    public class ICSMOApply : IJob
    {
        /// <summary>
        /// Static, so every instance in the process shares it and two triggers of this job never
        /// run Execute() at the same time.
        /// </summary>
        private static object key = new object();
        private static readonly log4net.ILog log = log4net.LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);
        /// <summary>
        /// Exceptions are logged and not rethrown, so Quartz never receives them from this job.
        /// </summary>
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
                log.Error(ex.ToString());
            }
        }
        /// <summary>
        /// The try wraps the whole tenant loop, so an exception for one tenant skips every tenant
        /// after it in that run.
        /// </summary>
        public void Execute()
        {
            try
            {
                string ConnStr = LANTAVIAHelper.GetConnectString();
                // The namespace and the per-tenant Name below are passed to LANTAVIAHelper.Time as
                // identifiers for this job.
                string jobName = this.GetType().Namespace;
                DataTable dt1 = LANTAVIAHelper.GetERPDB(ConnStr);//获取所有用户数据库
                foreach (DataRow dr in dt1.Rows)
                {
                    #region 参数
                    //配置数据FROM子句
                    string ExtensionColumn = "";
                    // Each configuration row maps an ERP column to a WMS column for this tenant.
                    // It adds an extra selected column in the {2} slot and an extra key in the
                    // ICSMOApply column map.
                    DataTable dtItemColumn = LANTAVIAHelper.GetConfigStr(ConnStr, "ICSMOApply", dr["TenantCode"].ToString());
                    foreach (DataRow drICSMOApply in dtItemColumn.Rows)
                    {
                        // With an empty ERPColumn the WMS column is filled with an empty string.
                        // Otherwise ERPColumn "B.Memo" and WMSColumn "Remark" append ",B.Memo AS
                        // Remark".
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
                    string mainorgId = dr["ErpID"].ToString();
                    // For example, tenant code "T01" gives "ICSMOApplyT01".
                    string Name = this.GetType().Name + Code;
                    string ERPDB = LANTAVIAHelper.GetConfigString()["ERPDB"];
                    // The configured ERPDB value is a format pattern whose {0} becomes the tenant
                    // ID. The result is the database name used in the {1} three-part table names.
                    ERPDB = string.Format(ERPDB, TenantId);
                    #endregion
                    // Placeholders are filled at the final string.Format: {0} tenant ID, {1} ERP
                    // database, {2} extra columns, {3} organization ID. Only issue types 0 and 3
                    // for the organization, changed or created since @LastTime, are staged.
                    // Colspan joins the fourteen attribute values with '~' into one key. If
                    // nothing is staged, RETURN ends the batch and every statement appended later
                    // is skipped, including the delete.
                    string Select = @"select 
                               A.DocNo as ApplyCode,
                               B.LineNum as Sequence,
                               CASE WHEN A.IssueType=0 OR A.IssueType=3 THEN C.DocNo WHEN A.IssueType=1 THEN E.DocNo END as SourceCode,
                               CASE WHEN A.IssueType=0 OR A.IssueType=3 THEN 1 WHEN A.IssueType=1 THEN D.LineNum END as SourceSequence,
                               F.Code as InvCode,
                               B.IssuedQty as Quantity,
                               0 as Amount,
                               G.Code as WarehouseCode,
                               CASE WHEN A.IssueType=0 THEN '1' WHEN A.IssueType=1 THEN '2' END as Type,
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
                               from {1}.dbo.MO_IssueDoc A
                               LEFT JOIN {1}.dbo.MO_IssueDocLine B ON IssueDoc=A.ID
                               LEFT JOIN {1}.dbo.MO_MO C ON C.ID=B.MO
                               LEFT JOIN {1}.dbo.MO_IssueDocLine D ON D.ID=B.SourceIssueDocLine
                               LEFT JOIN {1}.dbo.MO_IssueDoc E ON E.ID=D.IssueDoc
                               LEFT JOIN {1}.dbo.CBO_ItemMaster F ON F.ID=B.Item
                               LEFT JOIN {1}.dbo.CBO_Wh G ON G.ID=B.Wh
                               LEFT JOIN {1}.dbo.Base_Organization H ON H.ID=A.Org
                               LEFT JOIN {1}.dbo.CBO_Project I ON I.ID=B.Project
                                left join {1}.dbo.[Base_UOM] as A24 on (B.IssueUOM = A24.[ID]) 
                                left join {1}.dbo.[Base_UOM_Trl] as A25 on (A25.SysMlFlag = 'zh-CN') and (A24.[ID] = A25.[ID])
                               where (A.IssueType=0 OR A.IssueType=3) 
                                    --AND A.DocState=3 
                                    AND H.ID='{3}' AND ISNULL(B.ModifiedOn,B.CreatedOn)>=@LastTime
                                 
                                update #TempPick set Colspan=isNULL(ProjectCode,'')+'~'+isNULL(cBatch,'')+'~'+isNULL(Version,'')+'~'+isNULL(Brand,'')+'~'+isNULL(cFree1,'')+'~'+isnull(cFree2,'')+'~'+isnull(cFree3,'')+'~'+isnull(cFree4,'')+'~'+isnull(cFree5,'')+'~'+isnull(cFree6,'')+'~'+isnull(cFree7,'')+'~'+isnull(cFree8,'')+'~'+isnull(cFree9,'')+'~'+isnull(cFree10,'')
                                select distinct
                                Colspan,ProjectCode,cFree1,cFree2,cFree3,cFree4,cFree5,cFree6,cFree7,cFree8,cFree9,cFree10,TenantId,cBatch,version ,brand
                                INTO #TempExtension
                                from  #TempPick     

                                        IF NOT EXISTS(SELECT * FROM #TempPick)
                                        RETURN";
                    // The batch refers to @LastTime but declares none itself. It is handed to
                    // LANTAVIAHelper.Time with the job name, the tenant name and the #TempPick
                    // table before further statements are appended.
                    Select = LANTAVIAHelper.Time(jobName, Name, TenantId, Select, "#TempPick");

                    // Columns for the LANTAVIAExtension insert, mapped to expressions over
                    // #TempExtension aliased as a.
                    Dictionary<string, string> DictionaryExtension = new Dictionary<string, string>();
                    // The destination column BatchCode takes its value from the staged cBatch
                    // column.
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
                    DictionaryExtension.Add("CreationTime", "GetDate()");
                    DictionaryExtension.Add("CreatorUserId", "'job'");
                    DictionaryExtension.Add("CreatorUserName", "'job'");
                    DictionaryExtension.Add("TenantId", "'" + TenantId + "'");
                    // The helper's text is followed directly by the table source. The left join
                    // with b.Colspan IS NULL inserts only combinations this tenant does not yet
                    // have, so rerunning the job adds no duplicates.
                    Select += LANTAVIAHelper.InsertSQL("LANTAVIAExtension", DictionaryExtension) + "#TempExtension a" +
                        @"
                        LEFT JOIN LANTAVIAExtension b ON a.ProjectCode+'~'+a.cBatch+'~'+a.Version+'~'+a.Brand+'~'+a.cFree1+'~'+a.cFree2+'~'+a.cFree3+'~'+a.cFree4+'~'+a.cFree5+'~'+a.cFree6+'~'+a.cFree7+'~'+a.cFree8+'~'+a.cFree9+'~'+a.cFree10=b.Colspan  and a.TenantId=b.TenantId
                        WHERE b.Colspan IS NULL";
                    // Collects this tenant's ICSMOApply detail IDs that no longer match any
                    // MO_IssueDocLine in the ERP database, then deletes those rows.
                    Select += @"--删除数据
                              --  DELETE ICSMOApply WHERE ApplyDetailID  IN (SELECT ApplyDetailID FROM ICSMOApply a left join {1}.dbo.MaterialAppVouchs b on a.ApplyDetailID=b.AutoID where b.AutoID is null) AND LEN(ApplyDetailID)>0

                    SELECT  a.ApplyDetailID INTO #tableICSMOApply
                    FROM ICSMOApply a With(NoLock)
                    LEFT JOIN {1}.dbo.[MO_IssueDocLine] b With(NoLock) ON a.ApplyDetailID=b.ID
		                    WHERE a.TenantId='{0}' and b.ID IS NULL

	                DELETE ICSMOApply 
	                WHERE TenantId='{0}' and  ApplyDetailID IN ( SELECT ApplyDetailID from #tableICSMOApply)

                                ";
                    #region ICSMOApply
                    // One map serves both the UPDATE and the INSERT, so both write the same
                    // values. Type is fixed at 1, and Amount, IssueQuantity and InitialQuantity
                    // are 0. WarehouseQuantity is the absolute quantity, so -5 becomes 5.
                    // CreationTime takes the ERP line's modified-or-created time.
                    Dictionary<string, string> DictionaryICSMOApply = new Dictionary<string, string>();
                    DictionaryICSMOApply.Add("ApplyCode", "a.ApplyCode");
                    DictionaryICSMOApply.Add("Sequence", "a.Sequence");
                    DictionaryICSMOApply.Add("SourceCode", "a.SourceCode");
                    DictionaryICSMOApply.Add("SourceSequence", "a.SourceSequence");
                    DictionaryICSMOApply.Add("InvCode", "a.InvCode");
                    DictionaryICSMOApply.Add("WarehouseId", "e.ID");
                    DictionaryICSMOApply.Add("WarehouseCode", "a.WarehouseCode");
                    DictionaryICSMOApply.Add("InventoryId", "d.Id");
                    DictionaryICSMOApply.Add("Quantity", "a.Quantity");
                    DictionaryICSMOApply.Add("Amount", "0");
                    DictionaryICSMOApply.Add("Type", "1");
                    DictionaryICSMOApply.Add("Status", "a.Status");
                    DictionaryICSMOApply.Add("WarehouseQuantity", "abs(a.Quantity)");
                    DictionaryICSMOApply.Add("IssueQuantity", "0");
                    DictionaryICSMOApply.Add("InitialQuantity", "0");
                    DictionaryICSMOApply.Add("TransUnit", "a.TransUnit");
                    DictionaryICSMOApply.Add("ApplyID", "a.ApplyID");
                    DictionaryICSMOApply.Add("ApplyDetailID", "a.ApplyDetailID");
                    DictionaryICSMOApply.Add("ExtensionID", "c.ID");
                    DictionaryICSMOApply.Add("CreationTime", "a.MTime");
                    DictionaryICSMOApply.Add("CreatePerson", "a.CreatePerson");
                    DictionaryICSMOApply.Add("CreateDateTime", "a.CreateDateTime");
                    DictionaryICSMOApply.Add("CreatorUserId", "'job'");
                    DictionaryICSMOApply.Add("CreatorUserName", "'job'");
                    DictionaryICSMOApply.Add("TenantId", "'" + TenantId + "'");
                    // Dictionary.Add throws if a configured WMSColumn repeats a key already added,
                    // such as Status. The outer catch then logs the error and the remaining
                    // tenants are skipped.
                    foreach (DataRow drICSMOApply in dtItemColumn.Rows)
                    {
                        DictionaryICSMOApply.Add(drICSMOApply["WMSColumn"].ToString(), "a." + drICSMOApply["WMSColumn"].ToString() + "");
                    }
                    // Updates rows whose detail ID already exists for the tenant. It relies on the
                    // extension insert earlier in the batch, because the inner join needs a
                    // matching Colspan. Lines whose item code has no ICSINVENTORY row are neither
                    // updated nor inserted. An unknown warehouse code leaves WarehouseId null.
                    Select += LANTAVIAHelper.UpdateSQL("b", DictionaryICSMOApply) + @" #TempPick a
                            INNER JOIN ICSMOApply b ON a.ApplyDetailID=b.ApplyDetailID  and a.TenantId=b.TenantId
                            inner join LANTAVIAExtension c on a.Colspan=c.Colspan  and a.TenantId=c.TenantId

                            INNER JOIN ICSINVENTORY d ON a.InvCode=d.ItemCode   and a.TenantId=d.TenantId
                            left JOIN LantaviaWarehouse e ON a.WarehouseCode=e.WarehouseCode   and a.TenantId=e.TenantId

                            WHERE a.TenantId='" + TenantId + "' ";

                    // Inserts staged lines with no existing row. It runs after the update, so rows
                    // inserted here are not updated again in the same run.
                    Select += LANTAVIAHelper.InsertSQL("ICSMOApply", DictionaryICSMOApply) + @"  #TempPick a
                            LEFT JOIN ICSMOApply b ON a.ApplyDetailID=b.ApplyDetailID  and a.TenantId=b.TenantId

                            inner join LANTAVIAExtension c on a.Colspan=c.Colspan   and a.TenantId=c.TenantId

                            INNER JOIN ICSINVENTORY d ON a.InvCode=d.ItemCode   and a.TenantId=d.TenantId
                            left JOIN LantaviaWarehouse e ON a.WarehouseCode=e.WarehouseCode   and a.TenantId=e.TenantId

                            WHERE b.ID IS NULL and a.TenantId='" + TenantId + "' ";
                    #endregion

                    // These drops run only when the batch did not stop at the earlier RETURN.
                    Select += " DROP TABLE #TempPick ";
                    Select += @"  DROP TABLE #TempExtension   DROP TABLE #tableICSMOApply";
                    // Any literal brace later added to the SQL text must be doubled, or
                    // string.Format throws. Tenant ID and configured columns are spliced in as
                    // plain text.
                    Select = string.Format(Select, TenantId, ERPDB, ExtensionColumn, mainorgId);
                    // The whole batch runs on the ConnStr connection. The ERP tables are reached
                    // through the {1} database prefix.
                    LANTAVIAHelper.ExecuteDate(ConnStr, Select);
                }
            }
            catch (System.Exception ex)
            {
                log.Error(ex.ToString());
            }
        }
    }
}
