/*
 * Quartz job that, for each tenant returned by LANTAVIAHelper.GetERPDB, builds one T-SQL script
 * and runs it to copy approved MO_MO/MO_MOOutput rows from that tenant's ERP database into
 * LANTAVIADisassemblyDoc. The script fills #TempPickAssem with rows changed since @LastTime and
 * adds unseen attribute combinations to LANTAVIAExtension. It then deletes local rows whose ERP
 * detail is gone, updates rows already present and inserts new ones. Column lists are kept in
 * dictionaries that LANTAVIAHelper.InsertSQL and UpdateSQL turn into statement heads. Per-tenant
 * extra columns come from the ICSOOPick configuration.
 */
using System;
using log4net;
using System.Data;
using MySql.Data.MySqlClient;
using System.Data.SqlTypes;
using System.Collections.Generic;
using Newtonsoft.Json;
using NPinyin;
using Quartz;
using Aspose.Cells;

namespace BrilaTro.FromERP.U8
{
    public class LANTAVIADisassemblyDoc:IJob
    {
        /// <summary>
        /// Static, so it is shared by every instance of this class: runs of this job inside one
        /// process never overlap, even when triggers fire together.
        /// </summary>
        private static object key = new object();
        private static ILog log = LogManager.GetLogger(System.Reflection.MethodBase.GetCurrentMethod().DeclaringType);
        /// <summary>
        /// Scheduler entry point: holds the lock for the whole sync and logs start and end;
        /// exceptions are logged here and never reach the scheduler.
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
        /// The try wraps the whole tenant loop, so an error for one tenant is logged and the
        /// remaining tenants are skipped in that run.
        /// </summary>
        public void Execute()
        {
            try
            {
                #region 拆卸单
                string conString = LANTAVIAHelper.GetConnectString();
                // Holds the namespace, which is only passed on to LANTAVIAHelper.Time.
                string FileNames = this.GetType().Namespace;
                DataTable dt = LANTAVIAHelper.GetERPDB(conString);
                foreach (DataRow dr in dt.Rows)
                {
                    string erpColumn = "";
                    // Field mapping for the ICSOOPick key and this tenant; each row pairs an ERP
                    // expression with the WMS column it lands in.
                    DataTable Config = LANTAVIAHelper.GetConfigStr(conString, "ICSOOPick", dr["TenantId"].ToString());
                    foreach (DataRow dr2 in Config.Rows)
                    {
                        // A blank ERPColumn becomes an empty string literal, so the WMS column
                        // still exists in #TempPickAssem. Example: rows (a.Memo, Remark) and ('',
                        // Extra) yield ",a.Memo AS Remark,'' AS Extra", which fills {2} after the
                        // TenantId column.
                        if (dr2["ERPColumn"].ToString() == "")
                        {
                            erpColumn += ",'' AS " + dr2["WMSColumn"].ToString();
                        }
                        else
                        {
                            erpColumn += "," + dr2["ERPColumn"].ToString() + " AS " + dr2["WMSColumn"].ToString();
                        }
                    }
                    string ERPDB = LANTAVIAHelper.GetConfigString()["ERPDB"];
                    string tenantId = dr["TenantId"].ToString();
                    string tenantCode = dr["TenantCode"].ToString();
                    string ErpID = dr["ErpID"].ToString();
                    // Class name plus tenant code, so each tenant passes its own job name to Time.
                    string jobName = this.GetType().Name + tenantCode; 
                    // The configured ERP database name has a {0} slot filled with the tenant id;
                    // the result fills {1}, so every ERP table is read with a database prefix.
                    ERPDB = string.Format(ERPDB, tenantId);
                    // Placeholders: {0} tenant id, {1} ERP database, {2} configured extra columns,
                    // {3} ErpID compared with the organization id. Only documents with DocState 2
                    // and BusinessType 2417 are taken, and only when the later of ApproveOn and
                    // ModifiedOn is at or after @LastTime. OutputType 0 takes ProductQty and type
                    // '1'; any other value takes PlanOutputQty and type '2'. Sequence numbers
                    // lines within a DocNo by detail id, e.g. details 501 and 502 get 1 and 2.
                    string sql = @"SELECT  
                                        a.DocNo AS DABDOCCode,
                                        c.code AS DepCode,
                                        d.code  AS WarehouseCode ,
                                        ROW_NUMBER() OVER (PARTITION BY a.DocNo ORDER BY a.DocNo DESC, b.id ASC) AS Sequence ,
                                        e.code AS InvCode ,
                                        (case when OutputType=0 then ProductQty else PlanOutputQty end) AS Quantity ,
                                        0  as Amount,
                                   
                                        (case when OutputType=0 then '1' else '2' end) AS DABDOCType,
                                        '1' AS Status,
                                        a.CreatedBy as CreatePerson,
                                        a.CreatedOn as CreateDateTime,
                                        a.id AS DABDOCID ,
                                        b.id AS DABDOCDetailID ,
                                        ( CASE WHEN a.ApproveOn >= a.ModifiedOn THEN a.ApproveOn ELSE a.ModifiedOn END) AS MTIME,
										A10.Name as TransUnit,
                                '' ProjectCode,'' cBatch,'' version ,isnull(brand.code,'') brand,
                                isnull(cfv1.code,'') as cFree1,
                                isnull(cfv2.code,'') as cFree2,
                                isnull(cfv3.code,'') as cFree3,
                                '' as cFree4,
                                '' as cFree5,
                                '' as cFree6,
                                '' as cFree7,
                                '' as cFree8,
                                '' as cFree9,
                                '' as cFree10,CAST('' AS NVARCHAR(500)) as Colspan
                                      ,  '{0}' as TenantId       
                                        {2}
                                        INTO  #TempPickAssem
                                        FROM {1}.dbo.MO_MO a 
                                        INNER JOIN {1}.dbo.MO_MOOutput b ON a.ID = b.mo

                                        left join {1}.dbo.CBO_Supplier brand With(NoLock) on b.Supplier=brand.id
                                        left join {1}.dbo.CBO_FreeValue cfv1 With(NoLock) on B.ItemFreeInfo_ItemOpt1=cfv1.id
                                        left join {1}.dbo.CBO_FreeValue cfv2 With(NoLock) on B.ItemFreeInfo_ItemOpt2=cfv2.id
                                        left join {1}.dbo.CBO_FreeValue cfv3 With(NoLock) on B.ItemFreeInfo_ItemOpt3=cfv3.id

                                        LEFT JOIN {1}.dbo.CBO_ItemMaster e With(NoLock) ON b.Item = e.id
                                        left join {1}.dbo.CBO_Wh d With(NoLock) on a.CompleteWh=d.ID
                                        LEFT JOIN {1}.dbo.Base_Organization g With(NoLock) on g.ID=a.Org
                                        left join {1}.dbo.CBO_Department c With(NoLock) on a.Department=c.id
                                        LEFT JOIN {1}.dbo.Base_UOM A9 With(NoLock) ON b.ProductUOM=A9.ID
                                        LEFT JOIN {1}.dbo.Base_UOM_Trl A10 With(NoLock) ON A10.ID = A9.ID AND A10.SysMLFlag='zh-CN'
                                        WHERE  DocState=2 and g.id='{3}' and BusinessType='2417'
                                        AND ( CASE WHEN a.ApproveOn >= a.ModifiedOn THEN a.ApproveOn ELSE a.ModifiedOn END)>=@LastTime

                               update #TempPickAssem set Colspan=isNULL(ProjectCode,'')+'~'+isNULL(cBatch,'')+'~'+isNULL(Version,'')+'~'+isNULL(Brand,'')+'~'+isNULL(cFree1,'')+'~'+isnull(cFree2,'')+'~'+isnull(cFree3,'')+'~'+isnull(cFree4,'')+'~'+isnull(cFree5,'')+'~'+isnull(cFree6,'')+'~'+isnull(cFree7,'')+'~'+isnull(cFree8,'')+'~'+isnull(cFree9,'')+'~'+isnull(cFree10,'')
                                select distinct
                                Colspan,ProjectCode,cFree1,cFree2,cFree3,cFree4,cFree5,cFree6,cFree7,cFree8,cFree9,cFree10,TenantId,cBatch,version ,brand
                                INTO #TempExtension
                                from  #TempPickAssem
                                        IF NOT EXISTS(SELECT * FROM #TempPickAssem)
                                        RETURN";
                    // Time receives the script with the namespace, job name, tenant and temp table
                    // name, and its return value replaces the script. If #TempPickAssem is empty,
                    // the RETURN ends the batch before every statement appended below, drops
                    // included.
                    sql = LANTAVIAHelper.Time(FileNames, jobName, tenantId, sql, "#TempPickAssem");
                    // Column-to-expression map for new LANTAVIAExtension rows; expressions read
                    // from #TempExtension aliased as a.
                    Dictionary<string, string> ide = new Dictionary<string, string>();
                    ide.Add("BatchCode", "a.cBatch");
                    ide.Add("version", "a.version");
                    ide.Add("brand", "a.brand");
                    ide.Add("ProjectCode", "a.ProjectCode");
                    ide.Add("cFree1", "a.cFree1");
                    ide.Add("cFree2", "a.cFree2");
                    ide.Add("cFree3", "a.cFree3");
                    ide.Add("cFree4", "a.cFree4");
                    ide.Add("cFree5", "a.cFree5");
                    ide.Add("cFree6", "a.cFree6");
                    ide.Add("cFree7", "a.cFree7");
                    ide.Add("cFree8", "a.cFree8");
                    ide.Add("cFree9", "a.cFree9");
                    ide.Add("cFree10", "a.cFree10");
                    ide.Add("Colspan", "a.Colspan");
                    ide.Add("CreationTime", "GetDate()");
                    ide.Add("CreatorUserId", "'job'");
                    ide.Add("CreatorUserName", "'job'");
                    ide.Add("TenantId", "'" + tenantId + "'");
                    // The LEFT JOIN with the IS NULL filter inserts only combinations not yet
                    // stored for this tenant, matched on the same tilde-joined key as Colspan.
                    // Example: brand B1 and cFree1 R with all else empty give '~~~B1~R~~~~~~~~~'.
                    // This must come before the update and insert, whose inner join on
                    // LANTAVIAExtension would otherwise drop rows with a new combination.
                    sql = sql + LANTAVIAHelper.InsertSQL("LANTAVIAExtension", ide) + @"#TempExtension a
                        LEFT JOIN LANTAVIAExtension b With(NoLock) ON a.ProjectCode+'~'+a.cBatch+'~'+a.Version+'~'+a.Brand+'~'+a.cFree1+'~'+a.cFree2+'~'+a.cFree3+'~'+a.cFree4+'~'+a.cFree5+'~'+a.cFree6+'~'+a.cFree7+'~'+a.cFree8+'~'+a.cFree9+'~'+a.cFree10=b.Colspan and a.TenantId=b.TenantId
                        WHERE b.Colspan IS NULL";

                    // Deletes this tenant's rows whose non-empty DABDOCDetailID matches no
                    // MO_MOOutput id in the ERP database; it checks all local rows, not only those
                    // changed since @LastTime.
                    sql += @"
--删除数据
SELECT  a.DABDOCDetailID INTO #tableLANTAVIADisassemblyDoc
FROM LANTAVIADisassemblyDoc a With(NoLock)
LEFT JOIN {1}.dbo.[MO_MOOutput] b With(NoLock) ON a.DABDOCDetailID=b.id
		WHERE a.TenantId='{0}' and b.id IS NULL     AND LEN(a.DABDOCDetailID)>0

	DELETE LANTAVIADisassemblyDoc 
	WHERE TenantId='{0}' and  DABDOCDetailID IN ( SELECT DABDOCDetailID from #tableLANTAVIADisassemblyDoc)

                                ";
                    // New map for LANTAVIADisassemblyDoc: the temp table gives codes and values, d
                    // and e turn InvCode and WarehouseCode into local ids, and c gives the
                    // extension id.
                    ide = new Dictionary<string, string>();
                    ide.Add("DABDOCCode", "a.DABDOCCode");
                    ide.Add("DepCode", "a.DepCode");
                    ide.Add("Sequence", "a.Sequence");
                    ide.Add("InvCode", "a.InvCode");
                    ide.Add("Quantity", "a.Quantity");
                    ide.Add("WarehouseCode", "a.WarehouseCode");
                    ide.Add("WarehouseId", "e.ID");
                    // Stores the magnitude only, so a source quantity of -5 is kept as 5 here
                    // while Quantity keeps -5.
                    ide.Add("WarehouseQuantity", "abs(a.Quantity)");
                    ide.Add("InitialQuantity", "0");
                    ide.Add("InventoryId", "d.Id");
                    ide.Add("TransUnit", "a.TransUnit");
                    ide.Add("Amount", "a.Amount");
                    ide.Add("DABDOCType", "a.DABDOCType");
                    ide.Add("Status", "a.Status");
                    ide.Add("CreatePerson", "a.CreatePerson");
                    ide.Add("CreateDateTime", "a.CreateDateTime");
                    ide.Add("DABDOCID", "a.DABDOCID");
                    ide.Add("DABDOCDetailID", "a.DABDOCDetailID");
                    ide.Add("ExtensionID", "c.ID");
                    foreach (DataRow dr2 in Config.Rows)
                    {
                        // Each configured WMS column is copied by name from #TempPickAssem; a
                        // WMSColumn equal to a key already in the map makes Add throw, ending the
                        // run for this tenant and all after it.
                        ide.Add(dr2["WMSColumn"].ToString(), "a." + dr2["WMSColumn"].ToString());
                    }
                    // Updates rows already present for the same detail id and tenant. Because of
                    // the inner joins, a line whose item is not in ICSINVENTORY or whose warehouse
                    // is not in LantaviaWarehouse is neither updated nor inserted.
                    sql += LANTAVIAHelper.UpdateSQL("b", ide) + @" #TempPickAssem a
                            INNER JOIN LANTAVIADisassemblyDoc b With(NoLock) ON a.DABDOCDetailID=b.DABDOCDetailID  and a.TenantId=b.TenantId
                             inner join LANTAVIAExtension c With(NoLock) on a.Colspan=c.Colspan   and a.TenantId=c.TenantId
                            INNER JOIN ICSINVENTORY d With(NoLock) ON a.InvCode=d.ItemCode   and a.TenantId=d.TenantId                         
                            INNER JOIN LantaviaWarehouse e With(NoLock) ON a.WarehouseCode=e.WarehouseCode   and a.TenantId=e.TenantId
                            WHERE a.TenantId='" + tenantId + "' ";
                    // Keys added after UpdateSQL only reach the insert, so creator fields,
                    // TenantId and the zero DABDOCQuantity are set on new rows and left alone on
                    // updates. CreationTime takes the ERP change time, not the time of the run.
                    ide.Add("DABDOCQuantity", "0");
                    ide.Add("CreationTime", "a.MTIME");
                    ide.Add("CreatorUserId", "'job'");
                    ide.Add("CreatorUserName", "'job'");
                    ide.Add("TenantId", "'" + tenantId + "'");
                    // Coming after the update keeps new rows from being rewritten in the same
                    // script; the LEFT JOIN with b.ID IS NULL skips detail ids that already exist
                    // for the tenant.
                    sql += LANTAVIAHelper.InsertSQL("LANTAVIADisassemblyDoc", ide) + @"  #TempPickAssem a
                            LEFT JOIN LANTAVIADisassemblyDoc b With(NoLock) ON a.DABDOCDetailID=b.DABDOCDetailID  and a.TenantId=b.TenantId
                            inner join LANTAVIAExtension c With(NoLock) on a.Colspan=c.Colspan   and a.TenantId=c.TenantId
                            INNER JOIN ICSINVENTORY d With(NoLock) ON a.InvCode=d.ItemCode   and a.TenantId=d.TenantId                         
                            INNER JOIN LantaviaWarehouse e With(NoLock) ON a.WarehouseCode=e.WarehouseCode   and a.TenantId=e.TenantId
                            WHERE b.ID IS NULL  and a.TenantId='" + tenantId + "' ";
                    sql += "  DROP TABLE #TempPickAssem " ;
                    sql += @" DROP TABLE #TempExtension "  +  @"  DROP TABLE #tableLANTAVIADisassemblyDoc";

                    // One Format call fills the placeholders in every part appended so far,
                    // including {0} and {1} in the delete step; the tenant id in the update and
                    // insert filters was already concatenated directly.
                    sql = string.Format(sql, tenantId, ERPDB, erpColumn,ErpID);
                    // The whole script runs once per tenant on the connection from
                    // GetConnectString; ERP tables are reached through the {1} database prefix, so
                    // that database must be reachable from this connection.
                    LANTAVIAHelper.ExecuteDate(conString, sql);
                    #endregion
                }
            }
            catch (Exception ex)
            {
                log.Error(ex.ToString());
            }
        }
    }
}
