/*
 * Copies audited ordinary-purchase arrival lines from each tenant's U8 database into
 * LANTAVIADeliveryNotice as a Quartz job. For each tenant row from GetERPDB, Execute builds one
 * T-SQL batch and sends it with a single ExecuteDate call. The batch first stages changed arrival
 * lines in #LANTAVIADelive and registers new extension-attribute combinations in
 * LANTAVIAExtension. It then deletes notice lines whose ERP detail is gone and which have no
 * ASNCode, updates lines that already exist and inserts the rest. Tenant-specific extra columns
 * come from the config table and are used in both the staging select and the update and insert
 * column lists.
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
    public class LANTAVIADeliveryNotice_U8 : IJob
    {
        /// <summary>
        /// Static lock shared by all instances, so overlapping triggers of this job in one process
        /// run one after another.
        /// </summary>
        private static object key = new object();
        private static ILog log = LogManager.GetLogger(System.Reflection.MethodBase.GetCurrentMethod().DeclaringType);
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
        /// The try/catch wraps the whole tenant loop. An exception for one tenant, such as a failed
        /// batch or a duplicate column name in the config, is logged, and the remaining tenants are
        /// not processed in this run.
        /// </summary>
        public void Execute()
        {
            try
            {
                #region 收货通知单
                string conString = LANTAVIAHelper.GetConnectString();
                string FunctionName = this.GetType().Namespace;
                DataTable dt = LANTAVIAHelper.GetERPDB(conString);
                foreach (DataRow dr in dt.Rows)
                {
                    // Builds one extra select item per config row: "ERPColumn AS WMSColumn", or a
                    // '' literal when ERPColumn is blank. Example: rows (b.cDefine1, Ext1) and
                    // ('', Ext2) give ",b.cDefine1 AS Ext1,'' AS Ext2", which is placed at {2}
                    // right after WarehouseCode.
                    string erpColumn = "";
                    DataTable Config = LANTAVIAHelper.GetConfigStr(conString, "LANTAVIADeliveryNotice", dr["TenantCode"].ToString());
                    foreach (DataRow dr2 in Config.Rows)
                    {
                        if (dr2["ERPColumn"].ToString() == "")
                        {
                            erpColumn += ",'' AS " + dr2["WMSColumn"].ToString();
                        }
                        else
                        {
                            erpColumn += "," + dr2["ERPColumn"].ToString() + " AS " + dr2["WMSColumn"].ToString();
                        }
                    }
                    // The configured ERPDB value is a format pattern whose {0} is filled with the
                    // tenant id; the result replaces {1}, as in {1}.DBO.PU_ArrivalVouch.
                    string ERPDB = LANTAVIAHelper.GetConfigString()["ERPDB"];
                    string tenantId = dr["TenantId"].ToString();
                    string tenantCode = dr["TenantCode"].ToString();
                    string jobName = this.GetType().Name + tenantCode;
                    string ErpID = dr["ErpID"].ToString();
                    ERPDB = string.Format(ERPDB, tenantId);
                    // Stages audited vouchers (non-empty cverifier) whose audit time, else modify
                    // time, else make time is at or after @LastTime. DNType is '1' for a
                    // non-negative quantity and '2' otherwise, so an iQuantity of -5 gives '2'. A
                    // free field is kept only when the inventory enables it (bFreeN=1); otherwise
                    // it is ''.
                    string sql = "    " + @"
                                 select a.cCode as DNCode,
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
                                a.ID as DNID,
                                isnull(c.POID,'') as POID, 
                                isnull(b.iPOsID,'')  as PODetailID,
                                cast(b.AutoID as varchar(100)) as DNDetailID,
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
a.cBusType in('普通采购') and a.iBillType<>2 and 
                                ISNULL (a.cverifier ,'') <> ''and ISNULL(a.cAuditTime, ISNULL(a.cModifyTime, a.cmaketime))>=@LastTime
update #LANTAVIADelive set Colspan=isNULL(ProjectCode,'')+'~'+isNULL(cBatch,'')+'~'+isNULL(Version,'')+'~'+isNULL(Brand,'')+'~'+isNULL(cFree1,'')+'~'+isnull(cFree2,'')+'~'+isnull(cFree3,'')+'~'+isnull(cFree4,'')+'~'+isnull(cFree5,'')+'~'+isnull(cFree6,'')+'~'+isnull(cFree7,'')+'~'+isnull(cFree8,'')+'~'+isnull(cFree9,'')+'~'+isnull(cFree10,'')
                                select distinct
                                Colspan,ProjectCode,cFree1,cFree2,cFree3,cFree4,cFree5,cFree6,cFree7,cFree8,cFree9,cFree10,TenantId,cBatch,version ,brand
                                INTO #TempExtension
                                from  #LANTAVIADelive
                                        IF NOT EXISTS(SELECT * FROM #LANTAVIADelive)
                                        RETURN";
                    sql = LANTAVIAHelper.Time(FunctionName, jobName, tenantId, sql, "#LANTAVIADelive");
                    // The staging SQL joins ProjectCode, cBatch, Version, Brand and
                    // cFree1..cFree10 with '~' into Colspan. For example, 'P1' and 'B2' with
                    // everything else empty give 'P1~B2' followed by twelve tildes. If nothing was
                    // staged, RETURN ends the batch, so nothing appended below runs.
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
                    // Inserts only the combinations not yet stored for the tenant. This must come
                    // before the notice update and insert, because they inner join
                    // LANTAVIAExtension on Colspan to get ExtensionID.
                    sql = sql + LANTAVIAHelper.InsertSQL("LANTAVIAExtension", ide) + @"#TempExtension a
                        LEFT JOIN LANTAVIAExtension b ON a.ProjectCode+'~'+a.cBatch+'~'+a.Version+'~'+a.Brand+'~'+a.cFree1+'~'+a.cFree2+'~'+a.cFree3+'~'+a.cFree4+'~'+a.cFree5+'~'+a.cFree6+'~'+a.cFree7+'~'+a.cFree8+'~'+a.cFree9+'~'+a.cFree10=b.Colspan  and a.TenantId=b.TenantId
                        WHERE b.Colspan IS NULL";
                    // Deletes this tenant's notice lines whose DNDetailID matches no AutoID in the
                    // ERP arrival details, but only while ASNCode is NULL. Lines already linked to
                    // an ASN are kept.
                    sql += @"--删除数据
                                --DELETE LANTAVIADeliveryNotice WHERE DNDetailID NOT IN ( SELECT AutoID  FROM {1}.dbo.PU_ArrivalVouchs)and LANTAVIADeliveryNotice.EATTRIBUTE1='1' and ASNCode is NULL

                                    SELECT  a.DNDetailID INTO #tableLANTAVIADeliveryNotice
                                    FROM LANTAVIADeliveryNotice a With(NoLock)
                                    LEFT JOIN {1}.dbo.PU_ArrivalVouchs b With(NoLock) ON a.DNDetailID=b.Autoid
	                                WHERE a.TenantId='{0}' and a.ASNCode is NULL and b.Autoid IS NULL

                                    DELETE LANTAVIADeliveryNotice 
                                    WHERE TenantId='{0}' and  DNDetailID IN ( SELECT DNDetailID from #tableLANTAVIADeliveryNotice)


                                ";
                     // Column map used for both the update and the insert. Quantities are stored
                     // as absolute values, so a line of -5 is saved as 5 with DNType '2'.
                     ide = new Dictionary<string, string>();
                    ide.Add("DNCode", "a.DNCode");
                    ide.Add("Sequence", "a.Sequence");
                    ide.Add("VenCode", "a.VenCode");
                    ide.Add("DepCode", "a.DepCode");
                    ide.Add("DNType", "a.DNType");
                    ide.Add("InventoryId", "d.Id");
                    ide.Add("InvCode", "a.InvCode");
                    ide.Add("Quantity", "abs(a.Quantity)");
                    ide.Add("WarehouseQuantity", "abs(a.Quantity)");
                    ide.Add("InitialQuantity", "0");
                    ide.Add("Amount", "a.Amount");
                    ide.Add("UnitPrice", "a.UnitPrice ");
                    ide.Add("Currency", "a.Currency");
                    ide.Add("Status", "a.Status");
                    ide.Add("WarehouseCode", "a.WarehouseCode");
                    ide.Add("CreatePerson", "a.CreatePerson");
                    ide.Add("CreateDateTime", "a.CreateDateTime");
                    ide.Add("POID", "a.POID");
                    ide.Add("PODetailID", "a.PODetailID");
                    ide.Add("DNDetailID", "a.DNDetailID");
                    ide.Add("DNID", "a.DNID");
                    ide.Add("ExtensionID", "c.ID");
                    // Each configured WMSColumn is read from the staging column of the same name.
                    // Dictionary.Add throws if a configured name repeats an existing key such as
                    // Quantity.
                    foreach (DataRow dr2 in Config.Rows)
                    {
                        ide.Add(dr2["WMSColumn"].ToString(), "a."+dr2["WMSColumn"].ToString());
                    }
                    // Inner joins mean a line is neither updated nor inserted when its InvCode has
                    // no ICSINVENTORY row or its Colspan has no LANTAVIAExtension row.
                    sql += LANTAVIAHelper.UpdateSQL("LANTAVIADeliveryNotice", ide) + @" #LANTAVIADelive a
                            INNER JOIN LANTAVIADeliveryNotice b With(NoLock) ON a.DNDetailID=b.DNDetailID  and a.TenantId=b.TenantId
                            inner join LANTAVIAExtension c With(NoLock) on a.Colspan=c.Colspan   and a.TenantId=c.TenantId
                            INNER JOIN ICSINVENTORY d With(NoLock) ON a.InvCode=d.ItemCode   and a.TenantId=d.TenantId                         
                            LEFT JOIN LantaviaWarehouse e With(NoLock) ON a.WarehouseCode=e.WarehouseCode   and a.TenantId=e.TenantId
                            WHERE a.TenantId='" + tenantId + "' ";
                    // These keys are added after the update text has been built. So the creation
                    // fields and RCVQuantity are written only on insert, and existing lines keep
                    // their values.
                    ide.Add("CreationTime", "a.MTime");
                    ide.Add("CreatorUserId", "'job'");
                    ide.Add("CreatorUserName", "'job'");
                    ide.Add("TenantId", "'" + tenantId + "'");
                    ide.Add("RCVQuantity", "0");
                    sql += LANTAVIAHelper.InsertSQL("LANTAVIADeliveryNotice", ide) + @" 
 #LANTAVIADelive a
                            LEFT JOIN LANTAVIADeliveryNotice b With(NoLock) ON a.DNDetailID=b.DNDetailID  and a.TenantId=b.TenantId
                            inner join LANTAVIAExtension c With(NoLock) on a.Colspan=c.Colspan   and a.TenantId=c.TenantId
                            INNER JOIN ICSINVENTORY d With(NoLock) ON a.InvCode=d.ItemCode   and a.TenantId=d.TenantId                         
                            LEFT JOIN LantaviaWarehouse e With(NoLock) ON a.WarehouseCode=e.WarehouseCode   and a.TenantId=e.TenantId
                            WHERE b.DNDetailID IS NULL  and a.TenantId='" + tenantId + "' ";
                    sql += @" DROP TABLE #LANTAVIADelive " ;
                    sql += @" DROP TABLE #TempExtension  " + @"  DROP TABLE #tableLANTAVIADeliveryNotice";

                    // Fills {0} tenant id, {1} ERP database, {2} extra columns and {3} ErpID in
                    // one pass over the whole batch. Any other brace in the text, including helper
                    // output, is read as a format item.
                    sql = string.Format(sql, tenantId, ERPDB, erpColumn,ErpID);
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
