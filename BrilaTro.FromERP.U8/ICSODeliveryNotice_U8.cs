/*
 * Copies outsourced-processing arrival notices from each tenant's ERP database into the
 * LantaviaODeliveryNotice table. Execute() loops over tenants and builds one SQL script per
 * tenant. The script fills a temp table with changed, audited ERP rows and registers new attribute
 * combinations in LANTAVIAExtension. It then deletes local rows whose ERP detail row is gone,
 * updates rows that already exist and inserts new ones. The script runs as one batch, so its
 * statements must stay in this order: the update and the insert join on LANTAVIAExtension rows
 * that the earlier insert creates.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using log4net;
using Quartz;

namespace BrilaTro.FromERP.U8
{
    /// <summary>
    /// Quartz job that copies outsourced delivery notices; the context is not read, and the work is
    /// done by the parameterless Execute().
    /// </summary>
    public class ICSODeliveryNotice_U8 : IJob
    {
        /// <summary>
        /// Static lock object, so only one run of this job class does its work at a time in the
        /// process, even when Quartz fires it again before the last run ends.
        /// </summary>
        private static object key = new object();
        /// <summary>
        /// Logger named after the declaring type, so this job's entries can be told apart from
        /// those of other jobs.
        /// </summary>
        private static readonly log4net.ILog log = log4net.LogManager.GetLogger(System.Reflection.MethodBase.GetCurrentMethod().DeclaringType);
        /// <summary>
        /// 委外交货仓单
        /// </summary>
        /// <param name="context"></param>
        public void Execute(IJobExecutionContext context)
        {
            try
            {
                // A second run that starts during a long run blocks here and then runs in full
                // afterwards; it is not skipped.
                lock (key)
                {
                    log.Info("开始……………………………………………………………………");
                    this.Execute();
                    log.Info("结束……………………………………………………………………");
                }
            }
            catch (Exception ex)
            {
                // Exceptions are logged and not rethrown, so Quartz sees each run as a success and
                // does not react to failures itself.
                log.Error(ex.ToString());
            }
        }
        /// <summary>
        /// Builds and runs one SQL script per tenant row returned by GetERPDB; all SQL is assembled
        /// as text, and tenant values are written straight into it.
        /// </summary>
        public void Execute()
        {
            try
            {
                // One connection string is used for reading config and for running each tenant's
                // script; the ERP tables are reached by database name inside the SQL.
                string ConnectString = LANTAVIAHelper.GetConnectString();

                string JobName = GetType().Namespace;
                // The try block wraps the whole loop, so an exception for one tenant stops the
                // remaining tenants for this run.
                foreach (System.Data.DataRow item in LANTAVIAHelper.GetERPDB(ConnectString).Rows)
                {
                    string Column = "";
                    // Tenant-specific extra columns: each row maps an ERP expression (ERPColumn)
                    // to a target column name (WMSColumn).
                    System.Data.DataTable paramTable = LANTAVIAHelper.GetConfigStr(ConnectString, "LantaviaODeliveryNotice", item["TenantCode"].ToString());
                    // Builds the text that fills {2} in the select. For example, rows (b.cDefine1,
                    // Attr1) and ('', Attr2) give ",b.cDefine1 AS Attr1,'' AS Attr2". Each part
                    // starts with a comma because it follows WarehouseCode; with no config rows,
                    // Column stays empty.
                    foreach (System.Data.DataRow row in paramTable.Rows)
                    {
                        if (row["ERPColumn"].ToString() == "")
                        {
                            Column += ",'' AS " + row["WMSColumn"].ToString();
                        }
                        else
                        {
                            Column += "," + row["ERPColumn"].ToString() + " AS " + row["WMSColumn"].ToString();
                        }
                    }
                    // The configured ERPDB value is a format string; formatting it with TenantId
                    // gives this tenant's ERP database name, which fills {1}.
                    string ERPDBName = LANTAVIAHelper.GetConfigString()["ERPDB"];

                    string TenantId = item["TenantId"].ToString();
                    string TenantCode = item["TenantCode"].ToString();
                    // Key for this job and tenant, e.g. ICSODeliveryNotice_U8 with tenant code T01
                    // gives "ICSODeliveryNotice_U8T01"; it is passed to Time along with JobName.
                    string JobTime = GetType().Name + TenantCode;
                    string ERPID = item["ErpID"].ToString();
                    ERPDBName = string.Format(ERPDBName, TenantId);


                    // Selects audited arrival-voucher rows of the outsourced business type,
                    // skipping iBillType 2, that changed at or after @LastTime. A non-negative
                    // quantity gives DNType '1' and a negative one gives '2'. Free fields are kept
                    // only where the item's bFreeN flag is 1. Colspan joins 14 attribute fields
                    // with '~', so ProjectCode P1, batch B7 and the rest empty give 'P1~B7'
                    // followed by twelve '~'. If no rows match, RETURN ends the batch, so none of
                    // the later statements run.
                    string Sql = @"       
                                 select a.cCode as ODNCode,
                                b.ivouchrowno as Sequence,
                                a.cVenCode as VenCode ,
                                cDepCode as DepCode ,
                                CASE WHEN b.iQuantity>=0 THEN '1' ELSE '2' END AS DNType,
                                b.cInvCode as InvCode,
                                b.iQuantity as Quantity ,
                                isnull(b.iNum,0) as Amount,
                                a.cexch_name as Currency,
                                b.iCost as UnitPrice,
                                a.cMaker as CreatePerson,
                                a.cMakeTime as CreateDateTime,
                                a.iverifystateex as Status,
                                a.cMakeTime as MTIME,
                                a.ID as ODNID,
                                isnull(c.OOID,'') as OOID, 
                                isnull(b.iPOsID,'')  as OODetailID,
                                cast(b.AutoID as varchar(100)) as ODNDetailID,
                                isnull(b.cItemCode,'') ProjectCode,isnull(b.cbatch,'') cBatch,'' version ,'' brand,
                                   (case WHEN inv.bFree1=1 THEN isnull(b.cFree1,'') ELSE '' END) as cFree1,
                                (case WHEN inv.bFree2=1 THEN isnull(b.cFree2,'') ELSE '' END) as cFree2,
                                (case WHEN inv.bFree3=1 THEN isnull(b.cFree3,'') ELSE '' END) as cFree3,
                                (case WHEN inv.bFree4=1 THEN isnull(b.cFree4,'') ELSE '' END) as cFree4,
                                (case WHEN inv.bFree5=1 THEN isnull(b.cFree5,'') ELSE '' END) as cFree5,
                                (case WHEN inv.bFree6=1 THEN isnull(b.cFree6,'') ELSE '' END) as cFree6,
                                (case WHEN inv.bFree7=1 THEN isnull(b.cFree7,'') ELSE '' END) as cFree7,
                                (case WHEN inv.bFree8=1 THEN isnull(b.cFree8,'') ELSE '' END) as cFree8,
                                (case WHEN inv.bFree9=1 THEN isnull(b.cFree9,'') ELSE '' END) as cFree9,
                                (case WHEN inv.bFree10=1 THEN isnull(b.cFree10,'') ELSE '' END) as cFree10,CAST('' AS NVARCHAR(500)) as Colspan,  
                                '{0}' as TenantId,
                                b.cWhCode as WarehouseCode                      
                               {2}
                                INTO #LANTAVIADelive
                                 from {1}.DBO.PU_ArrivalVouch a
                                inner join {1}.DBO.PU_ArrivalVouchs b on a.ID =b.ID
                                left join {1}.DBO.PO_Podetails c on b.iPOsID=c.ID 
                                LEFT JOIN {1}.dbo.Inventory inv ON b.cInvCode = inv.cInvCode
                                where  
a.cBusType in('委外加工') and a.iBillType<>2 and 
                                ISNULL (a.cverifier ,'') <> ''and ISNULL(a.cAuditTime, ISNULL(a.cModifyTime, a.cmaketime))>=@LastTime
update #LANTAVIADelive set Colspan=isNULL(ProjectCode,'')+'~'+isNULL(cBatch,'')+'~'+isNULL(Version,'')+'~'+isNULL(Brand,'')+'~'+isNULL(cFree1,'')+'~'+isnull(cFree2,'')+'~'+isnull(cFree3,'')+'~'+isnull(cFree4,'')+'~'+isnull(cFree5,'')+'~'+isnull(cFree6,'')+'~'+isnull(cFree7,'')+'~'+isnull(cFree8,'')+'~'+isnull(cFree9,'')+'~'+isnull(cFree10,'')
                                select distinct
                                Colspan,ProjectCode,cFree1,cFree2,cFree3,cFree4,cFree5,cFree6,cFree7,cFree8,cFree9,cFree10,TenantId,cBatch,version ,brand
                                INTO #TempExtension
                                from  #LANTAVIADelive
                                        IF NOT EXISTS(SELECT * FROM #LANTAVIADelive)
                                        RETURN";
                    // The script's result replaces Sql; the job name, the tenant key, the tenant
                    // id and the temp table name are passed along with it, and the script filters
                    // on @LastTime.
                    Sql = LANTAVIAHelper.Time(JobName, JobTime, TenantId, Sql, "#LANTAVIADelive");
                    // Target columns of LANTAVIAExtension mapped to source expressions over
                    // #TempExtension; BatchCode takes cBatch, and the creator fields are set to
                    // the literal 'job'.
                    var Param = new Dictionary<string, string>();
                    Param.Add("BatchCode", "a.cBatch");
                    Param.Add("version", "a.version");
                    Param.Add("brand", "a.brand");
                    Param.Add("ProjectCode", "a.ProjectCode");
                    Param.Add("cFree1", "a.cFree1");
                    Param.Add("cFree2", "a.cFree2");
                    Param.Add("cFree3", "a.cFree3");
                    Param.Add("cFree4", "a.cFree4");
                    Param.Add("cFree5", "a.cFree5");
                    Param.Add("cFree6", "a.cFree6");
                    Param.Add("cFree7", "a.cFree7");
                    Param.Add("cFree8", "a.cFree8");
                    Param.Add("cFree9", "a.cFree9");
                    Param.Add("cFree10", "a.cFree10");
                    Param.Add("Colspan", "a.Colspan");
                    Param.Add("CreationTime", "GetDate()");
                    Param.Add("CreatorUserId", "'job'");
                    Param.Add("CreatorUserName", "'job'");
                    Param.Add("TenantId", "'" + TenantId + "'");
                    // Adds each distinct attribute combination that has no LANTAVIAExtension row
                    // for this tenant, matching on the same 14-part '~' key as Colspan. This must
                    // come before the update and the insert, because they inner join on
                    // LANTAVIAExtension by Colspan.
                    Sql += LANTAVIAHelper.InsertSQL("LANTAVIAExtension", Param) + @"#TempExtension a
                        LEFT JOIN LANTAVIAExtension b ON a.ProjectCode+'~'+a.cBatch+'~'+a.Version+'~'+a.Brand+'~'+a.cFree1+'~'+a.cFree2+'~'+a.cFree3+'~'+a.cFree4+'~'+a.cFree5+'~'+a.cFree6+'~'+a.cFree7+'~'+a.cFree8+'~'+a.cFree9+'~'+a.cFree10=b.Colspan  and a.TenantId=b.TenantId
                        WHERE b.Colspan IS NULL";
                    // Removes local notices for this tenant whose ERP detail row (AutoID) no
                    // longer exists. Rows with an ASNCode are kept. The IDs are first gathered
                    // into a temp table, which is dropped at the end of the script.
                    Sql += @"--删除数据
                                --DELETE LantaviaODeliveryNotice WHERE ODNDetailID NOT IN ( SELECT AutoID  FROM {1}.dbo.PU_ArrivalVouchs)and LantaviaODeliveryNotice.EATTRIBUTE1='1' and ASNCode is NULL

                                    SELECT  a.ODNDetailID INTO #tableLantaviaODeliveryNotice
                                    FROM LantaviaODeliveryNotice a With(NoLock)
                                    LEFT JOIN {1}.dbo.PU_ArrivalVouchs b With(NoLock) ON a.ODNDetailID=b.Autoid
	                                    WHERE a.TenantId='{0}'   and a.ASNCode is NULL and b.Autoid IS NULL 

                                    DELETE LantaviaODeliveryNotice 
                                    WHERE TenantId='{0}' and  ODNDetailID IN ( SELECT ODNDetailID from #tableLantaviaODeliveryNotice)


                                ";
                    // Maps target columns to source expressions, where a is the ERP temp row, c
                    // the extension row and d the inventory row. The same map is used for the
                    // update and then, with more keys added, for the insert.
                    var Param2 = new Dictionary<string, string>();
                    Param2.Add("ODNCode", "a.ODNCode");
                    Param2.Add("Sequence", "a.Sequence");
                    Param2.Add("VenCode", "a.VenCode");
                    Param2.Add("DepCode", "a.DepCode");
                    Param2.Add("DNType", "a.DNType");
                    Param2.Add("InventoryId", "d.Id");
                    Param2.Add("InvCode", "a.InvCode");
                    // Quantities are stored as absolute values; the sign of the ERP quantity is
                    // kept only in DNType.
                    Param2.Add("Quantity", "abs(a.Quantity)");
                    Param2.Add("WarehouseQuantity", "abs(a.Quantity)");
                    Param2.Add("InitialQuantity", "0");
                    Param2.Add("Amount", "a.Amount");
                    Param2.Add("UnitPrice", "a.UnitPrice ");
                    Param2.Add("Currency", "a.Currency");
                    Param2.Add("Status", "a.Status");
                    Param2.Add("WarehouseCode", "a.WarehouseCode");
                    Param2.Add("CreatePerson", "a.CreatePerson");
                    Param2.Add("CreateDateTime", "a.CreateDateTime");
                    Param2.Add("OOID", "a.OOID");
                    Param2.Add("OODetailID", "a.OODetailID");
                    Param2.Add("ODNDetailID", "a.ODNDetailID");
                    Param2.Add("ODNID", "a.ODNID");
                    Param2.Add("ExtensionID", "c.ID");
                    // Carries the tenant's extra columns through under their WMSColumn names. A
                    // name that is already a key in Param2 makes Dictionary.Add throw, and the
                    // outer catch then ends the run for all remaining tenants.
                    foreach (System.Data.DataRow dr in paramTable.Rows)
                    {
                        Param2.Add(dr["WMSColumn"].ToString(), "a." + dr["WMSColumn"].ToString());
                    }
                    // Updates existing notices that match on ODNDetailID and tenant. Rows whose
                    // InvCode has no ICSINVENTORY item for the tenant are left out of both the
                    // update and the insert by the inner join on d.
                    Sql += LANTAVIAHelper.UpdateSQL("LantaviaODeliveryNotice", Param2) + @" #LANTAVIADelive a
                            INNER JOIN LantaviaODeliveryNotice b With(NoLock) ON a.ODNDetailID=b.ODNDetailID  and a.TenantId=b.TenantId
                            inner join LANTAVIAExtension c With(NoLock) on a.Colspan=c.Colspan   and a.TenantId=c.TenantId
                            INNER JOIN ICSINVENTORY d With(NoLock) ON a.InvCode=d.ItemCode   and a.TenantId=d.TenantId                         
                            LEFT JOIN LantaviaWarehouse e With(NoLock) ON a.WarehouseCode=e.WarehouseCode   and a.TenantId=e.TenantId
                            WHERE a.TenantId='" + TenantId + "' ";
                    // These keys are added after the update is built, so creation fields and
                    // RCVQuantity are set only on insert; an update never resets an existing
                    // RCVQuantity. CreationTime takes the ERP make time (MTIME).
                    Param2.Add("CreationTime", "a.MTime");
                    Param2.Add("CreatorUserId", "'job'");
                    Param2.Add("CreatorUserName", "'job'");
                    Param2.Add("TenantId", "'" + TenantId + "'");
                    Param2.Add("RCVQuantity", "0");
                    // Inserts temp rows that have no matching notice for this tenant
                    // (b.ODNDetailID IS NULL), using the same joins as the update.
                    Sql += LANTAVIAHelper.InsertSQL("LantaviaODeliveryNotice", Param2) + @"  #LANTAVIADelive a
                            LEFT JOIN LantaviaODeliveryNotice b With(NoLock) ON a.ODNDetailID=b.ODNDetailID  and a.TenantId=b.TenantId
                            inner join LANTAVIAExtension c With(NoLock) on a.Colspan=c.Colspan   and a.TenantId=c.TenantId
                            INNER JOIN ICSINVENTORY d With(NoLock) ON a.InvCode=d.ItemCode   and a.TenantId=d.TenantId                         
                            LEFT JOIN LantaviaWarehouse e With(NoLock) ON a.WarehouseCode=e.WarehouseCode   and a.TenantId=e.TenantId
                            WHERE b.ODNDetailID IS NULL  and a.TenantId='" + TenantId + "' ";
                    // Drops the temp tables at the end of the batch.
                    Sql += @"  DROP TABLE #LANTAVIADelive ";
                    Sql += @"  DROP TABLE #TempExtension    DROP TABLE #tableLantaviaODeliveryNotice";
                    // Fills {0} with TenantId, {1} with the ERP database name and {2} with Column
                    // across the whole assembled script, including the helper-generated parts. Any
                    // other literal brace in that text would be read as a format item.
                    Sql = string.Format(Sql, TenantId,
                                        ERPDBName,
                                        Column,
                                        ERPID);
                    // Runs the whole tenant script as one command.
                    LANTAVIAHelper.ExecuteDate(ConnectString, Sql);
                }
            }
            catch (Exception ex)
            {
                // A failure is logged once, and the tenants after it are skipped until the next
                // scheduled run.
                log.Error(ex.ToString());
            }
        }
    }
}
