/*
 * Copies this ERP's lending (borrow-out) lines into LANTAVIABrrow for each tenant that GetERPDB
 * lists, by building one SQL batch per tenant and running it on the common connection. The batch
 * selects lines changed since @LastTime into #Brrow, together with extra columns mapped in
 * configuration. It joins fourteen attribute fields into a Colspan key and inserts the Colspan
 * values that are missing into LANTAVIAExtension. It then deletes copies whose source line is gone
 * and updates or inserts lines linked to their extension row. Each tenant has its own try, so a
 * failing tenant is logged and the next one still runs.
 */
using Aspose.Cells;
using Newtonsoft.Json;
using Quartz;
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
using System.Linq;
using System.Runtime.InteropServices.ComTypes;

namespace BrilaTro.FromERP
{
    public class LANTAVIABrrowOut : IJob
    {
        /// <summary>
        /// Static, so every instance shares one lock, and overlapping triggers of this job wait in
        /// this process instead of running at the same time.
        /// </summary>
        private static object key = new object();

        private static log4net.ILog log = log4net.LogManager.GetLogger(System.Reflection.MethodBase.GetCurrentMethod().DeclaringType);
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
        /// The outer catch covers the connection and tenant lookup; the inner try inside the loop
        /// isolates each tenant.
        /// </summary>
        public void Execute()
        {
            try
            {
                //获取公共数据库
                string conStr = LANTAVIAHelper.GetConnectString();
                string namespace_ = this.GetType().Namespace;
                DataTable dt = LANTAVIAHelper.GetERPDB(conStr);
                foreach (DataRow row in dt.Rows)
                {
                try
                {
                //获取变量
                var fieldStr = "";
                // Configured ERPColumn-to-WMSColumn pairs for this job and tenant; they extend the
                // select through {2} and are added later to the update and insert column lists.
                System.Data.DataTable columnSql = LANTAVIAHelper.GetConfigStr(conStr, "LANTAVIABrrowOut", row["TenantId"].ToString());
                foreach (DataRow drc in columnSql.Rows)
                {
                    // An empty ERPColumn gives a blank literal. For example WMSColumn Y with no
                    // ERPColumn gives ",'' AS Y", and ERPColumn b.X gives ",b.X AS Y". Each
                    // fragment starts with a comma because it follows TenantId in the select.
                    if (drc["ERPColumn"].ToString() == "")
                    {
                        fieldStr = fieldStr + ",'' AS " + drc["WMSColumn"].ToString() + "";
                    }
                    else
                    {
                        fieldStr = fieldStr + "," + drc["ERPColumn"].ToString() + " AS " + drc["WMSColumn"].ToString() + "";
                    }
                }
                string str = LANTAVIAHelper.GetConfigString()["ERPDB"];
                string tenantId = row["TenantId"].ToString();
                string code = row["TenantCode"].ToString();
                string Name = this.GetType().Name + code;//获取功能名称
                string erpId = row["ErpID"].ToString();
                // Fills {0} in the configured ERPDB pattern with the tenant ID to name this
                // tenant's source database.
                str = string.Format(str, tenantId);
                //数据库
                string sql = @"select a.DocNo as BrrowCode,
                                d.Code as DepCode,
                                isnull(e.id,'') as Warehouseld,
                                isnull(e.Code,'') as WHCode ,
                                c.id  as InventoryId,
                                c.Code  as InvCode,
                                b.StoreUOMQty as Quantity,
                                b.DocLineNo as Sequence,
                                2 as Status,
                                b.StoreUOM as TransUnit,
                                a.CreatedBy as CreatePerson ,
                                a.CreatedOn as CreateDateTime,
                                a.ID as BrrowID,
                                b.ID as BrrowDetailID,
                                ISNULL(b.ModifiedOn,b.CreatedOn) AS MTIME,
                                 '' ProjectCode,isnull(f.LotCode,'') cBatch,'' version ,'' brand,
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
                                INTO #Brrow
                                from  {1}.dbo.InvDoc_LendTrans a
                                inner join {1}.dbo.InvDoc_LendLine  b on b.LendTrans=a.ID
                                LEFT JOIN {1}.dbo.CBO_ItemMaster c ON c.ID=b.ItemInfo_ItemID
								LEFT JOIN {1}.dbo.CBO_Department d ON d.ID=b.HandleDept
								LEFT JOIN {1}.dbo.CBO_Wh e on e.ID=b.Wh
                                LEFT JOIN {1}.dbo.Base_UOM u on u.ID=b.StoreUOM
                                LEFT JOIN {1}.dbo.Base_UOM_Trl ut on (u.ID=ut.ID) and (ut.SysMlFlag = 'zh-CN')
								LEFT JOIN {1}.dbo.Lot_LotMaster f ON f.ID=b.LotInfo_LotMaster
								LEFT JOIN {1}.dbo.Base_Organization g ON g.ID=a.Org
                                WHERE a.Status=1 AND g.ID='{3}' AND 
								ISNULL(b.ModifiedOn,b.CreatedOn) >=@LastTime 
update #Brrow set Colspan=isNULL(ProjectCode,'')+'~'+isNULL(cBatch,'')+'~'+isNULL(Version,'')+'~'+isNULL(Brand,'')+'~'+isNULL(cFree1,'')+'~'+isnull(cFree2,'')+'~'+isnull(cFree3,'')+'~'+isnull(cFree4,'')+'~'+isnull(cFree5,'')+'~'+isnull(cFree6,'')+'~'+isnull(cFree7,'')+'~'+isnull(cFree8,'')+'~'+isnull(cFree9,'')+'~'+isnull(cFree10,'')
                                select distinct
                                Colspan,ProjectCode,cFree1,cFree2,cFree3,cFree4,cFree5,cFree6,cFree7,cFree8,cFree9,cFree10,TenantId,cBatch,version ,brand
                                INTO #TempExtension
                                from  #Brrow
                                        IF NOT EXISTS(SELECT * FROM #Brrow)
                                        RETURN";
                // Name combines the class name with TenantCode, so each tenant is passed to Time
                // under its own job name.
                sql = LANTAVIAHelper.Time(namespace_, Name, tenantId, sql, "#Brrow");
                //扩展属性部分：
                var dr_Extension = new Dictionary<string, string>();
                dr_Extension.Add("BatchCode", "a.cBatch");
                dr_Extension.Add("version", "a.version");
                dr_Extension.Add("brand", "a.brand");
                dr_Extension.Add("ProjectCode", "a.ProjectCode");
                dr_Extension.Add("cFree1", "a.cFree1");
                dr_Extension.Add("cFree2", "a.cFree2");
                dr_Extension.Add("cFree3", "a.cFree3");
                dr_Extension.Add("cFree4", "a.cFree4");
                dr_Extension.Add("cFree5", "a.cFree5");
                dr_Extension.Add("cFree6", "a.cFree6");
                dr_Extension.Add("cFree7", "a.cFree7");
                dr_Extension.Add("cFree8", "a.cFree8");
                dr_Extension.Add("cFree9", "a.cFree9");
                dr_Extension.Add("cFree10", "a.cFree10");
                dr_Extension.Add("Colspan", "a.Colspan");
                dr_Extension.Add("CreationTime", "GetDate()");
                dr_Extension.Add("CreatorUserId", "'job'");
                dr_Extension.Add("CreatorUserName", "'job'");
                dr_Extension.Add("TenantId", "'" + tenantId + "'");

                // Adds only attribute combinations this tenant lacks. The join rebuilds the key
                // without ISNULL, and this still equals Colspan because every attribute column
                // here is a literal or wrapped in ISNULL, so none is NULL.
                sql = sql + LANTAVIAHelper.InsertSQL("LANTAVIAExtension", dr_Extension) + @"#TempExtension a
                        LEFT JOIN LANTAVIAExtension b ON a.ProjectCode+'~'+a.cBatch+'~'+a.Version+'~'+a.Brand+'~'+a.cFree1+'~'+a.cFree2+'~'+a.cFree3+'~'+a.cFree4+'~'+a.cFree5+'~'+a.cFree6+'~'+a.cFree7+'~'+a.cFree8+'~'+a.cFree9+'~'+a.cFree10=b.Colspan  and a.TenantId=b.TenantId
                        WHERE b.Colspan IS NULL";
                // Collects this tenant's LANTAVIABrrow rows whose BrrowDetailID no longer exists
                // in InvDoc_LendLine and then deletes them. This only runs when #Brrow has rows,
                // because of the RETURN above.
                sql += @"--删除数据
                              --  DELETE LANTAVIABrrow WHERE BrrowDetailID NOT IN ( SELECT AutoID  FROM {1}.dbo.InvDoc_LendLine)
SELECT  a.BrrowDetailID INTO #tableLANTAVIABrrow
FROM LANTAVIABrrow a With(NoLock)
LEFT JOIN {1}.dbo.[InvDoc_LendLine] b With(NoLock) ON a.BrrowDetailID=b.ID
		WHERE a.TenantId='{0}' and b.ID IS NULL 

	DELETE LANTAVIABrrow 
	WHERE TenantId='{0}' and  BrrowDetailID IN ( SELECT BrrowDetailID from #tableLANTAVIABrrow)

                                ";
                //更新数据
                Dictionary<string, string> values = new Dictionary<string, string>();
                values.Add("BrrowCode", "a.BrrowCode");
                values.Add("DepCode", "a.DepCode");
                values.Add("WarehouseId", "a.Warehouseld");
                values.Add("WarehouseCode", "a.WHCode");
                values.Add("InventoryId", "a.InventoryId");
                values.Add("InvCode", "a.InvCode");
                values.Add("Quantity", "a.Quantity");
                values.Add("WarehouseQuantity", "a.Quantity");
                values.Add("Amount", "0");
                values.Add("Sequence", "a.Sequence");
                values.Add("Status", "a.Status ");
                values.Add("TransUnit", "a.TransUnit ");
                values.Add("CreatePerson", "a.CreatePerson");
                values.Add("CreateDateTime", "a.CreateDateTime");
                values.Add("BrrowID", "a.BrrowID");
                values.Add("BrrowDetailID", "a.BrrowDetailID");
                // Taken from LANTAVIAExtension through alias c, so the extension insert has to
                // come earlier in the batch for new combinations to match.
                values.Add("ExtensionID", "c.ID");
                values.Add("CreationTime", "GetDate()");
                values.Add("CreatorUserId", "'job'");
                values.Add("CreatorUserName", "'job'");
                values.Add("TenantId", "'" + tenantId + "'");
                // Each configured WMSColumn is copied from the #Brrow column of the same name. A
                // WMSColumn that repeats a key already in values makes Dictionary.Add throw, and
                // that tenant is then skipped.
                foreach (DataRow drr in columnSql.Rows)
                {
                    values.Add(drr["WMSColumn"].ToString(), "a." + drr["WMSColumn"].ToString() + "");
                }
                // Because of the inner join on LANTAVIAExtension, a line updates only when its
                // Colspan has an extension row for this tenant.
                sql = sql + LANTAVIAHelper.UpdateSQL("LANTAVIABrrow", values) + @" #Brrow a
                            INNER JOIN LANTAVIABrrow b ON a.BrrowDetailID=b.BrrowDetailID  and a.TenantId=b.TenantId 
                             inner join LANTAVIAExtension c on a.Colspan=c.Colspan   and a.TenantId=c.TenantId 
                            WHERE a.TenantId='" + tenantId + @"' ";

                //插入数据
                values.Add("InitialQuantity", "0");
                // Added after the update SQL has been built, so these quantities start at 0 on
                // insert and existing rows keep their values.
                values.Add("BrrowQuantity", "0");
                sql = sql + LANTAVIAHelper.InsertSQL("LANTAVIABrrow", values) + @"  #Brrow a
                            LEFT JOIN LANTAVIABrrow b ON a.BrrowDetailID=b.BrrowDetailID  and a.TenantId=b.TenantId 
                             inner join LANTAVIAExtension c on a.Colspan=c.Colspan   and a.TenantId=c.TenantId 
                            WHERE b.BrrowDetailID IS NULL and a.TenantId='" + tenantId + @"' ";
                sql += "DROP TABLE #Brrow ";
                sql += " " +
                    " DROP TABLE #TempExtension " +
                    " DROP TABLE #tableLANTAVIABrrow ";
                // Formatting comes last so that {0} to {3} resolve in every appended section; any
                // other literal brace in the batch text would make string.Format throw.
                sql = string.Format(sql, tenantId, str, fieldStr, erpId);
                LANTAVIAHelper.ExecuteDate(conStr, sql);
                // The batch is logged only after it has run; if it fails, the catch logs only the
                // exception.
                log.Info(sql);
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
                return;
            }
        }
    }
}
