/*
 * Copies ERP outsourced-processing receipt lines with negative quantities into the
 * LANTAVIAOutsourcingReceive table, per tenant. Execute() builds one SQL script per tenant from a
 * config-driven column list. The script selects changed rows into a temp table and registers new
 * attribute combinations in LANTAVIAExtension. It then deletes local rows whose ERP line is gone,
 * updates the matching rows and inserts the rest. The script runs as one batch, and the order of
 * its parts matters.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using log4net;
using Quartz;

namespace BrilaTro.FromERP.U8
{
    /// <summary>
    /// Quartz job for outsourced receipts; all work happens in the parameterless Execute(), and the
    /// context is not read.
    /// </summary>
    public class LANTAVIAOutsourcingReceive_U8 : IJob
    {
        /// <summary>
        /// Static lock object, so runs of this job class in the same process do their work one
        /// after another.
        /// </summary>
        private static object key = new object();
        /// <summary>
        /// Logger named after the declaring type.
        /// </summary>
        private static readonly log4net.ILog log = log4net.LogManager.GetLogger(System.Reflection.MethodBase.GetCurrentMethod().DeclaringType);
        /// <summary>
        /// 委外接收单
        /// </summary>
        /// <param name="context"></param>
        public void Execute(IJobExecutionContext context)
        {
            try
            {
                // A run that starts while another is working waits here and then does its work in
                // full.
                lock (key)
                {
                    log.Info("开始……………………………………………………………………");
                    this.Execute();
                    log.Info("结束……………………………………………………………………");
                }
            }
            catch (Exception ex)
            {
                // Exceptions are logged and not rethrown, so Quartz treats the run as successful.
                log.Error(ex.ToString());
            }
        }
        /// <summary>
        /// Builds and runs one SQL script per tenant from GetERPDB, joining strings that embed the
        /// tenant id and config values directly.
        /// </summary>
        public void Execute()
        {
            try
            {
                string ConnectString = LANTAVIAHelper.GetConnectString();

                string JobName = GetType().Namespace;
                // The try block sits outside this loop, so an exception for one tenant stops the
                // remaining tenants for this run.
                foreach (System.Data.DataRow item in LANTAVIAHelper.GetERPDB(ConnectString).Rows)
                {
                    string Column = "";
                    // Config rows map ERP expressions (ERPColumn) to target column names
                    // (WMSColumn) for this tenant.
                    System.Data.DataTable paramTable = LANTAVIAHelper.GetConfigStr(ConnectString, "LANTAVIAOutsourcingReceive", item["TenantCode"].ToString());
                    // Builds the {2} text. For example, rows (a.cDefine1, Attr1) and ('', Attr2)
                    // give ",a.cDefine1 AS Attr1,'' AS Attr2". Each part starts with a comma
                    // because it follows TenantId in the select.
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
                    // The configured ERPDB pattern is formatted with TenantId to name this
                    // tenant's ERP database for {1}.
                    string ERPDBName = LANTAVIAHelper.GetConfigString()["ERPDB"];

                    string TenantId = item["TenantId"].ToString();
                    string TenantCode = item["TenantCode"].ToString();
                    // Per-tenant key such as "LANTAVIAOutsourcingReceive_U8T01", passed to Time.
                    string JobTime = GetType().Name + TenantCode;
                    string ERPID = item["ErpID"].ToString();
                    ERPDBName = string.Format(ERPDBName, TenantId);
                  
                                 // Reads receipt lines (a) with their headers (b) of the
                                 // outsourced business type that have a negative quantity and an
                                 // empty cHandler, changed at or after @LastTime by modify time,
                                 // or by make time if there is none. SourceSequence comes from the
                                 // linked arrival-voucher row. Status is always '1', and
                                 // RCVQuantity starts at 0. Colspan is the 14-field '~' key used
                                 // to find LANTAVIAExtension rows. An empty result makes RETURN
                                 // end the batch before any later statement.
                                 string    Sql = @"  SELECT CAST(a.Autoid AS NVARCHAR(50)) AS ERPAutoid,
                                        b.cCode AS RCVCode,
                                        CAST(a.irowno AS NVARCHAR(50)) AS Sequence,
										b.cSource  as SourceCode,
                                        CAST(f.irowno AS NVARCHAR(50)) as SourceSequence,
										a.cInvCode AS InvCode,
										a.iQuantity AS Quantity,
                                        isnull(a.iNum,0) as Amount,
										0 as RCVQuantity,
										 b.cWhCode AS WarehouseCode,
										 b.bredvouch as Type,
										 inv.cComUnitCode AS TransUnit,
										  '1' as Status,
										  b.cMaker  as  CreatePerson,
										  b.dnmaketime as CreateDateTime,
										  a.ID as RCVID,
										  a.AutoID as RCVDetailID,
                                        ISNULL(b.dnmodifytime, b.dnmaketime) AS MTIME,
										  isnull(a.cItemCode,'') ProjectCode,isnull(a.cbatch,'') cBatch,'' version ,'' brand,
                                (case WHEN inv.bFree1=1 THEN isnull(a.cFree1,'') ELSE '' END) as cFree1,
(case WHEN inv.bFree2=1 THEN isnull(a.cFree2,'') ELSE '' END) as cFree2,
(case WHEN inv.bFree3=1 THEN isnull(a.cFree3,'') ELSE '' END) as cFree3,
(case WHEN inv.bFree4=1 THEN isnull(a.cFree4,'') ELSE '' END) as cFree4,
(case WHEN inv.bFree5=1 THEN isnull(a.cFree5,'') ELSE '' END) as cFree5,
(case WHEN inv.bFree6=1 THEN isnull(a.cFree6,'') ELSE '' END) as cFree6,
(case WHEN inv.bFree7=1 THEN isnull(a.cFree7,'') ELSE '' END) as cFree7,
(case WHEN inv.bFree8=1 THEN isnull(a.cFree8,'') ELSE '' END) as cFree8,
(case WHEN inv.bFree9=1 THEN isnull(a.cFree9,'') ELSE '' END) as cFree9,
(case WHEN inv.bFree10=1 THEN isnull(a.cFree10,'') ELSE '' END) as cFree10,CAST('' AS NVARCHAR(500)) as Colspan
 ,  '{0}' as TenantId   
                                         {2}
                                         INTO #TempPOArrive
                                        FROM {1}.dbo.RdRecords01 a 
                                        INNER JOIN {1}.dbo.RdRecord01 b ON a.ID = b.ID
                                        LEFT JOIN {1}.dbo.Department c ON b.cDepCode = c.cDepCode
                                        LEFT JOIN {1}.dbo.Vendor d ON b.cVenCode = d.cVenCode
                                        LEFT JOIN {1}.dbo.PO_Podetails e ON a.iPOsID = e.ID
                                        LEFT JOIN {1}.dbo.Inventory inv ON a.cInvCode = inv.cInvCode
                                        LEFT JOIN {1}.dbo.PU_ArrivalVouchs f on a.iArrsId=f.Autoid
                                        WHERE ISNULL(b.dnmodifytime, b.dnmaketime)>=@LastTime AND b.cBusType IN ('委外加工') AND a.iQuantity<0 AND ISNULL(b.cHandler, '')=''

                                          update #TempPOArrive set Colspan=isNULL(ProjectCode,'')+'~'+isNULL(cBatch,'')+'~'+isNULL(Version,'')+'~'+isNULL(Brand,'')+'~'+isNULL(cFree1,'')+'~'+isnull(cFree2,'')+'~'+isnull(cFree3,'')+'~'+isnull(cFree4,'')+'~'+isnull(cFree5,'')+'~'+isnull(cFree6,'')+'~'+isnull(cFree7,'')+'~'+isnull(cFree8,'')+'~'+isnull(cFree9,'')+'~'+isnull(cFree10,'')
                                select distinct
                                Colspan,ProjectCode,cFree1,cFree2,cFree3,cFree4,cFree5,cFree6,cFree7,cFree8,cFree9,cFree10,TenantId,cBatch,version ,brand
                                INTO #TempExtension
                                from  #TempPOArrive
                                        IF NOT EXISTS(SELECT * FROM #TempPOArrive)
                                        RETURN";
                    // The script's result replaces Sql; the job name, the tenant key, the tenant
                    // id and the temp table name are passed along with it.
                    Sql= LANTAVIAHelper.Time(JobName, JobTime, TenantId, Sql, "#TempPOArrive");
                    // Extension columns for new attribute combinations; BatchCode takes cBatch,
                    // and the creator fields are the literal 'job'.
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
                    // Inserts combinations that have no LANTAVIAExtension row for the tenant. The
                    // update and the insert below inner join on this table by Colspan, so they
                    // would drop lines whose combination was new if this step came later.
                    Sql += LANTAVIAHelper.InsertSQL("LANTAVIAExtension", Param) + @"#TempExtension a
                        LEFT JOIN LANTAVIAExtension b ON a.ProjectCode+'~'+a.cBatch+'~'+a.Version+'~'+a.Brand+'~'+a.cFree1+'~'+a.cFree2+'~'+a.cFree3+'~'+a.cFree4+'~'+a.cFree5+'~'+a.cFree6+'~'+a.cFree7+'~'+a.cFree8+'~'+a.cFree9+'~'+a.cFree10=b.Colspan   and a.TenantId=b.TenantId
                        WHERE b.Colspan IS NULL";
                    // The newline keeps the next statement apart from the WHERE clause above.
                    Sql += @"
";
                    // Deletes local receipts for the tenant whose RCVDetailID no longer exists as
                    // an ERP line autoID; unlike the delivery-notice job, no other column protects
                    // a row from deletion.
                    Sql += @"--删除数据

SELECT  a.RCVDetailID INTO #tableLANTAVIAOutsourcingReceive
FROM LANTAVIAOutsourcingReceive a With(NoLock)
LEFT JOIN {1}.dbo.RdRecords01 b With(NoLock) ON a.RCVDetailID=b.autoID
		WHERE a.TenantId='{0}' and b.autoID IS NULL

	DELETE LANTAVIAOutsourcingReceive 
	WHERE TenantId='{0}' and  RCVDetailID IN ( SELECT RCVDetailID from #tableLANTAVIAOutsourcingReceive)

";
                    // Column map for the update and the insert: a is the ERP temp row, c the
                    // extension, d the inventory item and e the warehouse. WarehouseId is null
                    // when the warehouse code has no LantaviaWarehouse row.
                    var Param2 = new Dictionary<string, string>();
                    Param2.Add("RCVCode", "a.RCVCode");
                    Param2.Add("Sequence", "a.Sequence");
                    Param2.Add("SourceCode", "a.SourceCode");
                    Param2.Add("SourceSequence", "a.SourceSequence");
                    Param2.Add("InvCode", "a.InvCode");
                    Param2.Add("InventoryId", "d.Id");
                    // The selected quantities are negative, so ABS stores them as positive
                    // numbers.
                    Param2.Add("Quantity", "ABS(a.Quantity)");
                    Param2.Add("WarehouseQuantity", "abs(a.Quantity)");
                    Param2.Add("InitialQuantity", "0");
                    Param2.Add("Amount", "a.Amount");
                    Param2.Add("WarehouseCode", "a.WarehouseCode");
                    Param2.Add("TransUnit", "a.TransUnit");
                    Param2.Add("WarehouseId", "e.ID");
                    Param2.Add("LocationCode", "''");
                    Param2.Add("RCVDetailID", "a.RCVDetailID");
                    Param2.Add("RCVID", "a.RCVID");
                    Param2.Add("CreateDateTime", "a.CreateDateTime");
                    Param2.Add("CreatePerson", "a.CreatePerson");
                    Param2.Add("Status", "a.Status");
                    Param2.Add("ExtensionID", "c.ID");
                    Param2.Add("Type", "a.Type");
                    // Adds the tenant's extra columns under their WMSColumn names. A duplicate of
                    // an existing key makes Dictionary.Add throw, which ends this run for the
                    // remaining tenants.
                    foreach (System.Data.DataRow dr in paramTable.Rows)
                    {
                        Param2.Add(dr["WMSColumn"].ToString(), "a." + dr["WMSColumn"].ToString());
                    }
                    // Updates receipts matched on RCVDetailID and tenant, targeting alias b. Lines
                    // with no ICSINVENTORY item for their InvCode are skipped by the inner join.
                    Sql += LANTAVIAHelper.UpdateSQL("b", Param2) + @" #TempPOArrive a
                            INNER JOIN LANTAVIAOutsourcingReceive b ON a.RCVDetailID=b.RCVDetailID and a.TenantId=b.TenantId
                             inner join LANTAVIAExtension c on a.Colspan=c.Colspan    and a.TenantId=c.TenantId                            
                            INNER JOIN ICSINVENTORY d ON a.InvCode=d.ItemCode   and a.TenantId=d.TenantId                         
                            LEFT JOIN LantaviaWarehouse e ON a.WarehouseCode=e.WarehouseCode   and a.TenantId=e.TenantId

                            WHERE a.TenantId='" + TenantId + "' ";
                    // Added after the update is built, so these fields are written only for new
                    // rows; an existing RCVQuantity is not reset by the update.
                    Param2.Add("CreationTime", "a.MTime");
                    Param2.Add("CreatorUserId", "'job'");
                    Param2.Add("CreatorUserName", "'job'");
                    Param2.Add("TenantId", "'" + TenantId + "'");
                    Param2.Add("RCVQuantity", "a.RCVQuantity");
                    Sql += @"
";
                    // Inserts temp rows with no existing receipt for this tenant, with the same
                    // joins as the update.
                    Sql += LANTAVIAHelper.InsertSQL("LANTAVIAOutsourcingReceive", Param2) + @"  #TempPOArrive a
                            LEFT JOIN LANTAVIAOutsourcingReceive b ON a.RCVDetailID=b.RCVDetailID and a.TenantId=b.TenantId
                            inner join LANTAVIAExtension c on a.Colspan=c.Colspan    and a.TenantId=c.TenantId
                            INNER JOIN ICSINVENTORY d ON a.InvCode=d.ItemCode   and a.TenantId=d.TenantId                         
                            LEFT JOIN LantaviaWarehouse e ON a.WarehouseCode=e.WarehouseCode   and a.TenantId=e.TenantId
                            WHERE b.RCVDetailID IS NULL and a.TenantId='" + TenantId + "' ";
                    // Drops the temp tables at the end of the batch.
                    Sql += "DROP TABLE #TempPOArrive" ;
                    Sql += @"  DROP TABLE #TempExtension DROP TABLE #tableLANTAVIAOutsourcingReceive";
                    // Fills {0} with TenantId, {1} with the ERP database name and {2} with Column
                    // throughout the assembled script, including the helper-generated text.
                    Sql = string.Format(Sql, TenantId,
                                        ERPDBName,
                                        Column, 
                                        ERPID);
                    // Runs the complete tenant script as one command on the shared connection
                    // string.
                    LANTAVIAHelper.ExecuteDate(ConnectString, Sql);
                }
            }
            catch (Exception ex)
            {
                // Logs the failure; the remaining tenants are skipped until the next scheduled
                // run.
                log.Error(ex.ToString());
            }
        }
    }
}
