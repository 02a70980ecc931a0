/*
 * Copies purchase order lines from each tenant's ERP database into ICSOODeliveryNotice.
 * Execute(context) holds a static lock while the parameterless Execute loads the tenant list and,
 * for each tenant, builds and runs one T-SQL script. The script stages changed lines in
 * #LANTAVIADelive and adds unseen attribute combinations to LANTAVIAExtension. It then deletes
 * notices whose order line is gone, updates existing notices and inserts new ones. A failure for
 * one tenant is logged and the loop moves on to the next.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
using System.Linq;
using System.Reflection;
using log4net;
using log4net.Config;
using Quartz;

namespace BrilaTro.FromERP.U8
{
    /// <summary>
    /// Quartz will not start this job again while a run is in progress; the static lock below also
    /// makes calls through Execute(context) in this process wait for each other.
    /// </summary>
    [DisallowConcurrentExecution]
    public class ICSRTODeliveryNotice : IJob
    {
        private static readonly Object key = new Object();
        private static readonly ILog log = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

        /// <summary>
        /// Exceptions are logged and not rethrown, so none reach the scheduler.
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
        /// This method takes no lock itself, so calling it directly skips the serialization done in
        /// Execute(context).
        /// </summary>
        public void Execute()
        {
            try
            {
                string conn = LANTAVIAHelper.GetConnectString();
                String jobname = this.GetType().Namespace;
                // Every tenant row needs TenantId, ErpID and TenantCode columns; a missing one
                // throws inside the per-tenant try, and only that tenant is skipped.
                DataTable dt = LANTAVIAHelper.GetERPDB(conn);
				foreach (DataRow item in dt.Rows)
				{
					try
					{
					string DBName = LANTAVIAHelper.GetConfigString()["ERPDB"];
					// 获取租户
					string TenantId = item["TenantId"].ToString();
					string ErpID = item["ErpID"].ToString();
                    string TenantCode = item["TenantCode"].ToString();
                    // The key joins a fixed prefix with the tenant code, so it differs per tenant;
                    // for example, tenant code 'T01' gives 'ICSRTODeliveryNoticeT01'.
                    string key = "ICSRTODeliveryNotice" + TenantCode;
					// The ERPDB setting is a format pattern whose {0} becomes the tenant id, so
					// 'ERP_{0}' with tenant 7 gives 'ERP_7'; the result fills {1} in every ERP
					// table reference.
					DBName = string.Format(DBName, TenantId);
					// Stages lines with Status '2' on SubType '0' orders of organization {2},
					// changed or created at or after @LastTime, into #LANTAVIADelive. A null item
					// code passes the '9' prefix test because ISNULL turns it into ''. Colspan
					// joins fourteen attribute parts with '~', so ProjectCode 'P1' with every
					// other part empty gives 'P1' followed by thirteen tildes. RETURN ends the
					// batch when nothing was staged, so every step appended below, the delete
					// included, runs only when there are changed lines.
					string sql = @" 
                                select distinct A1.DocNO as ODNCode,
                                CAST(A2.DocLineNo AS NVARCHAR(50)) as Sequence,
                                A1.Supplier_Code as VenCode ,
                                A3.Code as DepCode ,
                                '1' AS ODNType,
                                A2.ItemInfo_ItemCode as InvCode,
								A2.PurQtyTU as Quantity ,
                                A25.Name AS TransUnit,
                                0 as Amount,
                                '' as Currency,
                                0 as UnitPrice,
                                A1.CreatedBy as CreatePerson,
                                A1.CreatedOn as CreateDateTime,
                                '2' as Status,
                                ISNULL(A2.ModifiedOn, A2.CreatedOn) as MTIME,
                                CAST(A1.ID AS NVARCHAR(50)) as ODNID,
                                CAST(A1.ID AS NVARCHAR(50)) as OOID, 
                                CAST(A2.ID AS NVARCHAR(50)) as OODetailID,
                                cast(A2.ID as varchar(100)) as ODNDetailID,
                                isnull(A7.Code, '') ProjectCode,'' as cBatch,'' version ,'' brand,
                                '' as cFree1,
                                '' as cFree2,
                                '' as cFree3,
                                '' as cFree4,
                                '' as cFree5,
                                '' as cFree6,
                                '' as cFree7,
                                '' as cFree8,
                                '' as cFree9,
                                '' as cFree10,CAST('' AS NVARCHAR(500)) as Colspan,
                                '{0}' as TenantId
                                INTO #LANTAVIADelive
                                FROM {1}.dbo.PM_PurchaseOrder A1
                                LEFT JOIN {1}.dbo.PM_POLine A2 ON A2.PurchaseOrder = A1.ID
                                LEFT JOIN {1}.dbo.CBO_Department A3 ON A1.PurDept = A3.ID
                                LEFT JOIN {1}.dbo.CBO_Department_Trl A4 ON A4.ID = A3.ID AND A4.SysMLFlag = 'zh-CN'
                                LEFT JOIN {1}.dbo.Base_Organization A6 ON A1.Org = A6.ID
                                LEFT JOIN {1}.dbo.CBO_Project A7 ON A7.ID = A2.Project
                                LEFT JOIN {1}.dbo.PM_PODocType A8 ON A1.DocumentType = A8.ID                                
                                left join {1}.dbo.[Base_UOM] as A24 on (A2.TradeUOM = A24.[ID]) 
                                left join {1}.dbo.[Base_UOM_Trl] as A25 on (A25.SysMlFlag = 'zh-CN') and (A24.[ID] = A25.[ID])

                                WHERE A2.Status = '2' and A1.SubType = '0'
                                and ISNULL(LEFT(A2.ItemInfo_ItemCode, 1),'')<> '9'
                                and ISNULL(A2.ModifiedOn , A2.CreatedOn)>= @LastTime AND A6.ID = '{2}'

                                update #LANTAVIADelive set Colspan=isNULL(ProjectCode,'')+'~'+isNULL(cBatch,'')+'~'+isNULL(Version,'')+'~'+isNULL(Brand,'')+'~'+isNULL(cFree1,'')+'~'+isnull(cFree2,'')+'~'+isnull(cFree3,'')+'~'+isnull(cFree4,'')+'~'+isnull(cFree5,'')+'~'+isnull(cFree6,'')+'~'+isnull(cFree7,'')+'~'+isnull(cFree8,'')+'~'+isnull(cFree9,'')+'~'+isnull(cFree10,'')
                                select distinct
                                Colspan,ProjectCode,cFree1,cFree2,cFree3,cFree4,cFree5,cFree6,cFree7,cFree8,cFree9,cFree10,TenantId,cBatch,version ,brand
                                INTO #TempExtension
                                from  #LANTAVIADelive
                                        IF NOT EXISTS(SELECT * FROM #LANTAVIADelive)
                                        RETURN";
					// The string that Time returns becomes the base that every later step is
					// appended to.
					sql = LANTAVIAHelper.Time(jobname, key, TenantId, sql, "#LANTAVIADelive");

					Dictionary<string, string> columnMapping = new Dictionary<string, string>();
					columnMapping.Add("BatchCode", "a.cBatch");

                    columnMapping.Add("version", "a.version");
                    columnMapping.Add("brand", "a.brand");
                    columnMapping.Add("ProjectCode", "a.ProjectCode");
					columnMapping.Add("cFree1", "a.cFree1");
					columnMapping.Add("cFree2", "a.cFree2");
					columnMapping.Add("cFree3", "a.cFree3");
					columnMapping.Add("cFree4", "a.cFree4");
					columnMapping.Add("cFree5", "a.cFree5");
					columnMapping.Add("cFree6", "a.cFree6");
					columnMapping.Add("cFree7", "a.cFree7");
					columnMapping.Add("cFree8", "a.cFree8");
					columnMapping.Add("cFree9", "a.cFree9");
					columnMapping.Add("cFree10", "a.cFree10");
					columnMapping.Add("Colspan", "a.Colspan");
					columnMapping.Add("CreationTime", "GetDate()");
					columnMapping.Add("CreatorUserId", "'job'");
					columnMapping.Add("CreatorUserName", "'job'");
					columnMapping.Add("TenantId", "'" + TenantId + "'");

					// Adds only the tenant's new combinations: the LEFT JOIN rebuilds the '~' key
					// from the parts and keeps the rows that have no match in b. Every staged part
					// is a literal or passed through ISNULL, so none is NULL and the rebuilt key
					// equals Colspan.
					sql += LANTAVIAHelper.InsertSQL("LANTAVIAExtension", columnMapping) + @"#TempExtension a
                        LEFT JOIN LANTAVIAExtension b ON a.ProjectCode+'~'+a.cBatch+'~'+a.Version+'~'+a.Brand+'~'+a.cFree1+'~'+a.cFree2+'~'+a.cFree3+'~'+a.cFree4+'~'+a.cFree5+'~'+a.cFree6+'~'+a.cFree7+'~'+a.cFree8+'~'+a.cFree9+'~'+a.cFree10=b.Colspan  and a.TenantId=b.TenantId
                        WHERE b.Colspan IS NULL";

					// Collects this tenant's ODNType '1' notices that have a null ODNCode and an
					// ODNDetailID matching no PM_POLine ID, then deletes them. The {0} and {1}
					// here are filled by the single Format call at the end, so this text must be
					// appended before that call.
					sql += @"--删除数据
                                --DELETE ICSOODeliveryNotice WHERE ODNDetailID NOT IN ( SELECT AutoID  FROM {1}.dbo.PU_ArrivalVouchs)and ICSOODeliveryNotice.ODNType='1' and ODNCode is NULL

                                    SELECT  a.ODNDetailID INTO #tableICSOODeliveryNotice
                                    FROM ICSOODeliveryNotice a With(NoLock)
                                    LEFT JOIN {1}.dbo.[PM_POLine] b With(NoLock) ON a.ODNDetailID=b.ID
	                                    WHERE a.TenantId='{0}' and b.ID IS NULL  --and a.EATTRIBUTE1='1' 
                                               and a.ODNCode is NULL and ODNType='1'

                                    DELETE ICSOODeliveryNotice 
                                    WHERE TenantId='{0}' and  ODNDetailID IN ( SELECT ODNDetailID from #tableICSOODeliveryNotice) 


                                ";

					columnMapping = new Dictionary<string, string>();
					columnMapping.Add("ODNCode", "a.ODNCode");
					columnMapping.Add("Sequence", "a.Sequence");
					columnMapping.Add("VenCode", "a.VenCode");
					columnMapping.Add("DepCode", "a.DepCode");
					columnMapping.Add("ODNType", "a.ODNType");
					columnMapping.Add("InvCode", "a.InvCode");
					columnMapping.Add("InventoryId", "d.Id");
					// Quantity and WarehouseQuantity both take the absolute value, so a negative
					// ERP quantity is stored as a positive one.
					columnMapping.Add("Quantity", "abs(a.Quantity)");
					columnMapping.Add("WarehouseQuantity", "abs(a.Quantity)");
					columnMapping.Add("InitialQuantity", "0");
					columnMapping.Add("Amount", "a.Amount");
					columnMapping.Add("UnitPrice", "a.UnitPrice ");
					columnMapping.Add("TransUnit", "a.TransUnit");
					columnMapping.Add("Currency", "a.Currency");
					columnMapping.Add("Status", "a.Status");
					columnMapping.Add("CreatePerson", "a.CreatePerson");
					columnMapping.Add("CreateDateTime", "a.CreateDateTime");
					columnMapping.Add("OOID", "a.OOID");
					columnMapping.Add("OODetailID", "a.OODetailID");
					columnMapping.Add("ODNDetailID", "a.ODNDetailID");
					columnMapping.Add("ODNID", "a.ODNID");
					columnMapping.Add("ExtensionID", "c.ID");
					// Updates notices matched on ODNDetailID and tenant. Because of the inner
					// joins, a staged line is written only when its Colspan is in
					// LANTAVIAExtension (which the step above ensures) and its item code is in
					// ICSINVENTORY. A line with an unknown item is neither updated nor inserted.
					sql += LANTAVIAHelper.UpdateSQL("ICSOODeliveryNotice", columnMapping) + @" #LANTAVIADelive a
                            INNER JOIN ICSOODeliveryNotice b ON a.ODNDetailID=b.ODNDetailID  and a.TenantId=b.TenantId
                            inner join LANTAVIAExtension c on a.Colspan=c.Colspan   and a.TenantId=c.TenantId
                            INNER JOIN ICSINVENTORY d ON a.InvCode=d.ItemCode   and a.TenantId=d.TenantId
                            --left JOIN LantaviaWarehouse e ON a.WHCode=e.WarehouseCode   and a.TenantId=e.TenantId
                            WHERE a.TenantId='" + TenantId + "' ";

					// The insert reuses the update mapping plus audit columns, so both statements
					// write the same data columns; CreationTime takes the ERP change time MTIME.
					// Adding a key that is already in the dictionary throws, and the tenant is
					// skipped.
					columnMapping.Add("CreationTime", "a.MTime");
					columnMapping.Add("CreatorUserId", "'job'");
					columnMapping.Add("CreatorUserName", "'job'");
					columnMapping.Add("TenantId", "'" + TenantId + "'");
					columnMapping.Add("RCVQuantity", "0");
					// Inserts only lines that have no notice yet, so in one run a line is either
					// updated above or inserted here, never both.
					sql += LANTAVIAHelper.InsertSQL("ICSOODeliveryNotice", columnMapping) + @"  #LANTAVIADelive a
                            LEFT JOIN ICSOODeliveryNotice b ON a.ODNDetailID=b.ODNDetailID  and a.TenantId=b.TenantId
                            inner join LANTAVIAExtension c on a.Colspan=c.Colspan   and a.TenantId=c.TenantId
                            INNER JOIN ICSINVENTORY d ON a.InvCode=d.ItemCode   and a.TenantId=d.TenantId
                           -- left JOIN LantaviaWarehouse e ON a.WHCode=e.WarehouseCode   and a.TenantId=e.TenantId
                            WHERE b.ODNDetailID IS NULL  and a.TenantId='" + TenantId + @"' ";
					sql += @"  DROP TABLE #LANTAVIADelive ";
					sql += "  DROP TABLE #TempExtension" +
						   "      DROP TABLE #tableICSOODeliveryNotice";

					// Format runs once, after all appends: {0} is the tenant id, {1} the ERP
					// database name and {2} the ErpID. Text concatenated earlier must hold no
					// other braces, or Format throws and this tenant is skipped.
					sql = string.Format(sql, TenantId, DBName, ErpID);
					// The script runs on the local connection; ERP tables are reached only through
					// the {1}.dbo prefix.
					LANTAVIAHelper.ExecuteDate(conn, sql);
					}
					catch (Exception ex)
					{
						log.Error(ex.ToString());
					}
				}
            }
			catch (Exception ex)
            {
                // Catches failures outside the per-tenant body, such as loading the tenant list;
                // when one happens, the run stops there.
                log.Error(ex.ToString());
            }
        }
    }
}
