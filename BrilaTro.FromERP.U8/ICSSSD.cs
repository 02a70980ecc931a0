/*
 * Mirrors ERP shipment lines and receipt lines of ReceivementType 2 into the ICSSSD table, tenant
 * by tenant. Execute(context) takes a static lock and calls the parameterless Execute, which reads
 * the tenant list. For each tenant, it first turns a column configuration into extra SELECT
 * columns, then builds one T-SQL script. The script unions both line sources into #TempSO, adds
 * new attribute combinations to LANTAVIAExtension, deletes rows whose ERP line is gone, and
 * updates matching rows before inserting new ones. The same configuration rows also extend the
 * update and insert mappings, so the staged extra columns are written through to ICSSSD.
 */
using System;
using System.Collections.Generic;
using System.Data.SqlClient;
using System.Linq;
using System.Reflection;
using Quartz;
using log4net;
using System.Data;

namespace BrilaTro.FromERP.U8
{
    /// <summary>
    /// Quartz will not start this job again while a run is in progress; the static lock below also
    /// makes calls through Execute(context) in this process wait for each other.
    /// </summary>
    [DisallowConcurrentExecution]
    public class ICSSSD:IJob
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
                DataTable dt = LANTAVIAHelper.GetERPDB(conn);
				foreach (DataRow item in dt.Rows)
				{
					try
					{
					// Each configuration row adds ",<ERPColumn> AS <WMSColumn>", or ",'' AS
					// <WMSColumn>" when ERPColumn is blank. For example, rows (A1.DocNo, ColA) and
					// ('', ColB) give ",A1.DocNo AS ColA,'' AS ColB". The leading comma lets the
					// text follow the Memo column directly; with no rows the string stays empty
					// and the SELECT is unchanged.
					string mapColumn = "";
					DataTable _dtmes = LANTAVIAHelper.GetConfigStr(conn, "ICSSSD", item["TenantCode"].ToString());
					foreach (DataRow I in _dtmes.Rows)
					{
						// DBNull.ToString() returns an empty string, so a NULL ERPColumn also
						// takes the blank branch.
						if (I["ERPColumn"].ToString() == "")
						{
							mapColumn += ",'' AS " + I["WMSColumn"].ToString();
						}
						else
						{
							mapColumn += "," + I["ERPColumn"].ToString() + " AS " + I["WMSColumn"].ToString();
						}
					}

					// The ERPDB setting is a format pattern whose {0} becomes the tenant id, so
					// 'ERP_{0}' with tenant 7 gives 'ERP_7'; the result fills {1} in every ERP
					// table reference.
					string DBName = LANTAVIAHelper.GetConfigString()["ERPDB"];
					string TenantId = item["TenantId"].ToString();
					string TenantCode = item["TenantCode"].ToString();
					// The key is the class name plus the tenant code, so tenant code 'T01' gives
					// 'ICSSSDT01'; it is passed to Time with the script.
					string key = this.GetType().Name + TenantCode;
					string ErpID = item["ErpID"].ToString();
					DBName = string.Format(DBName, TenantId);
						// Type '1' rows come from shipments with Status 2 at organization {3},
						// excluding document type 'ST1'; their ArriveDate falls back to the
						// current time. Type '2' rows come from receipts with ReceivementType 2,
						// Status 3 and SplitFlag 0 or 2; they reach the sales order number through
						// A14 to A15. UNION ALL needs matching column lists, and {2} goes into
						// both branches, so each configured ERPColumn must resolve in both, where
						// A1 and A2 name different tables. The @LastTime cutoff is applied once,
						// after the union.
						string sql = @"SELECT distinct * into #TempSO FROM (
                                       							 SELECT A1.DocNo AS SSDCode,
                                        CAST(A2.DocLineNo AS NVARCHAR(50)) AS Sequence,
                                        ISNULL(A2.SONo,'') AS SDNCode,
                                        CAST(ISNULL(A2.SrcDocLineNo,'') AS NVARCHAR(50)) AS SDNSequence,
                                        A3.Code AS CusCode,
                                        A4.Name AS CusName,
                                        '1' AS Type,
                                        A5.Code AS InvCode,
                                        A7.Code AS WarehouseCode,
                                        A2.ShipQtyInvAmount AS Quantity,
                                        0 as Amount,
                                        A1.CreatedBy AS CreatePerson,
                                        A1.CreatedOn  as CreateDateTime,
                                        '1' AS Status,
                                        A10.Name as TransUnit,
                                        CAST(A1.ID AS NVARCHAR(50)) AS SSDID,
                                        CAST(A2.ID AS NVARCHAR(50)) AS SSDDetailID,
                                        ISNULL(A2.ModifiedOn ,A2.CreatedOn) AS MTIME,
                                        isnull(A1.ShipConfirmDate,getdate()) AS ArriveDate,
                                isnull(A13.Code,'') ProjectCode,isnull(A2.LotInfo_LotCode,'') cBatch, ''  version ,isnull(brand.code,'') brand,
                                isnull(cfv1.code,'') as cFree1,
                                isnull(cfv2.code,'') as cFree2,
                                isnull(cfv3.code,'') as cFree3,
                                '' as cFree4,
                                '' as cFree5,
                                '' as cFree6,
                                '' as cFree7,
                                '' as cFree8,
                                '' as cFree9,
                                '' as cFree10,CAST('' AS NVARCHAR(500)) as Colspan,
                                '{0}' as TenantId
                                ,A1.SaleDept as Detp
                                ,'' AS Memo
                                {2}
                                FROM {1}.dbo.SM_Ship A1
                                LEFT JOIN {1}.dbo.SM_ShipLine A2 ON A2.Ship=A1.ID
                                left join {1}.dbo.CBO_Supplier brand on a2.Manufacturer=brand.id
                                left join  {1}.dbo.CBO_FreeValue cfv1 on A2.iteminfo_itemopt1=cfv1.id
                                left join  {1}.dbo.CBO_FreeValue cfv2 on A2.iteminfo_itemopt2=cfv2.id
                                left join  {1}.dbo.CBO_FreeValue cfv3 on A2.iteminfo_itemopt3=cfv3.id
                                LEFT JOIN {1}.dbo.SM_ShipDocType A14 ON A1.DocumentType=A14.ID
                                LEFT JOIN {1}.dbo.CBO_Customer A3 ON A1.OrderBy_Customer=A3.ID
                                LEFT JOIN {1}.dbo.CBO_Customer_Trl A4 ON A4.ID = A3.ID AND A4.SysMLFlag='zh-CN'
                                LEFT JOIN {1}.dbo.CBO_ItemMaster A5 ON A2.ItemInfo_ItemID=A5.ID
                                LEFT JOIN {1}.dbo.CBO_ItemMaster_Trl A6 ON A6.ID = A5.ID AND A6.SysMLFlag='zh-CN'
                                LEFT JOIN {1}.dbo.CBO_Wh A7 ON A2.WH=A7.ID
                                LEFT JOIN {1}.dbo.CBO_Wh_Trl A8 ON A8.ID = A7.ID AND A8.SysMLFlag='zh-CN'
                                LEFT JOIN {1}.dbo.Base_UOM A9 ON A2.InvUom=A9.ID
                                LEFT JOIN {1}.dbo.Base_UOM_Trl A10 ON A10.ID = A9.ID AND A10.SysMLFlag='zh-CN'
                                LEFT JOIN {1}.dbo.Base_Organization A11 ON A1.Org=A11.ID
                                LEFT JOIN {1}.dbo.Base_Organization_Trl A12 ON A12.ID = A11.ID AND A12.SysMLFlag='zh-CN'
                                LEFT JOIN {1}.dbo.CBO_Project A13 ON A2.Project=A13.ID
                                WHERE A1.Status=2  AND A11.ID='{3}'AND ISNULL(A14.Code,'')<>'ST1'
                                UNION ALL
                                SELECT A1.DocNo AS SSDCode,
                                        CAST(A2.DocLineNo AS NVARCHAR(10)) AS Sequence,
                                        ISNULL(A15.SONO,'') AS SDNCode,
                                        CAST(ISNULL(A15.soLineNo,'') AS NVARCHAR(50)) AS SDNSequence,
                                        A1.RtnCustomer_Code AS CusCode,
                                        A1.RtnCustomer_ShortName AS CusName,
                                        '2' AS Type,
                                        A2.ItemInfo_ItemCode AS InvCode,
                                        A6.Code AS WarehouseCode,
                                        A2.ArriveQtyPU  AS Quantity,
                                        0 as Amount,
                                        A1.CreatedBy  AS CreatePerson,
                                        A1.CreatedOn  as CreateDateTime,
                                        '1' AS Status,
                                        A9.Name as TransUnit,
                                        CAST(A1.ID AS NVARCHAR(50)) AS SSDID,
                                        CAST(A2.ID AS NVARCHAR(50)) AS SSDDetailID,
                                        ISNULL(A2.ModifiedOn ,A2.CreatedOn) AS MTIME,
                                        A2.ArrivedTime AS ArriveDate,
                                isnull(A12.Code,'') ProjectCode,isnull(A13.LotCode,'') cBatch, ''  version ,isnull(a2.mfc_code,'') brand,
                                isnull(cfv1.code,'') as cFree1,
                                isnull(cfv2.code,'') as cFree2,
                                isnull(cfv3.code,'') as cFree3,
                                '' as cFree4,
                                '' as cFree5,
                                '' as cFree6,
                                '' as cFree7,
                                '' as cFree8,
                                '' as cFree9,
                                '' as cFree10,CAST('' AS NVARCHAR(500)) as Colspan,
                                '{0}' as TenantId  
                                ,'' as Detp 
                                ,A3.Memo AS Memo 

                                {2}
                                FROM {1}.dbo.PM_Receivement A1
                                LEFT JOIN {1}.dbo.PM_RcvLine A2 ON A2.Receivement=A1.ID
                                left join  {1}.dbo.CBO_FreeValue cfv1 on A2.iteminfo_itemopt1=cfv1.id
                                left join  {1}.dbo.CBO_FreeValue cfv2 on A2.iteminfo_itemopt2=cfv2.id
                                left join  {1}.dbo.CBO_FreeValue cfv3 on A2.iteminfo_itemopt3=cfv3.id
                                LEFT JOIN {1}.dbo.PM_RcvLine_Trl A3 ON A2.ID=A3.ID AND A3.SysMLFlag='zh-CN'
                                LEFT JOIN {1}.dbo.PM_RcvDocType A4 ON A1.RcvDocType=A4.ID
                                LEFT JOIN {1}.dbo.PM_RcvDocType_Trl A5 ON A5.ID = A4.ID AND A5.SysMLFlag='zh-CN'
                                LEFT JOIN {1}.dbo.CBO_Wh A6 ON A2.Wh=A6.ID
                                LEFT JOIN {1}.dbo.CBO_Wh_Trl A7 ON A7.ID = A6.ID AND A7.SysMLFlag='zh-CN'
                                LEFT JOIN {1}.dbo.Base_UOM A8 ON A2.PriceUOM=A8.ID
                                LEFT JOIN {1}.dbo.Base_UOM_Trl A9 ON A9.ID = A8.ID AND A9.SysMLFlag='zh-CN'
                                LEFT JOIN {1}.dbo.Base_Organization A10 ON A1.Org=A10.ID
                                LEFT JOIN {1}.dbo.Base_Organization_Trl A11 ON A11.ID = A10.ID AND A11.SysMLFlag='zh-CN'
                                LEFT JOIN {1}.dbo.CBO_Project A12 ON A2.Project=A12.ID
                                LEFT JOIN {1}.dbo.Lot_LotMaster A13 ON A2.InvLot=A13.ID
                                LEFT JOIN {1}.dbo.SM_RMALine A14  ON A2.SrcDoc_SrcDocLine_EntityID=A14.ID
								LEFT JOIN {1}.dbo.SM_ShipLine A15 ON A14.SrcDocLine_EntityID=A15.ID
								LEFT JOIN {1}.dbo.SM_Ship A16 ON A15.Ship=A16.ID
                                LEFT JOIN {1}.dbo.InvDoc_TransferIn_Trl A17 ON A17.ID=A1.ID
                                WHERE A1.ReceivementType=2 AND A1.Status=3 AND A10.ID='{3}'
                                AND (A2.SplitFlag=0 OR A2.SplitFlag=2)
                                ) t
                                where t.MTIME>=@LastTime

                                  update #TempSO set Colspan=isNULL(ProjectCode,'')+'~'+isNULL(cBatch,'')+'~'+isNULL(Version,'')+'~'+isNULL(Brand,'')+'~'+isNULL(cFree1,'')+'~'+isnull(cFree2,'')+'~'+isnull(cFree3,'')+'~'+isnull(cFree4,'')+'~'+isnull(cFree5,'')+'~'+isnull(cFree6,'')+'~'+isnull(cFree7,'')+'~'+isnull(cFree8,'')+'~'+isnull(cFree9,'')+'~'+isnull(cFree10,'')
                                select distinct
                                Colspan,ProjectCode,cFree1,cFree2,cFree3,cFree4,cFree5,cFree6,cFree7,cFree8,cFree9,cFree10,TenantId,cBatch,version ,brand
                                INTO #TempExtension
                                from  #TempSO

                                        IF NOT EXISTS(SELECT * FROM #TempSO)
                                        RETURN";
					// The string that Time returns becomes the base that every later step is
					// appended to. Its RETURN ends the batch when #TempSO is empty, so the steps
					// below run only when lines changed.
					sql = LANTAVIAHelper.Time(jobname, key, TenantId, sql, "#TempSO");

					// Maps LANTAVIAExtension columns to expressions over #TempExtension alias a;
					// the audit columns take constants, and TenantId is spliced in as a quoted
					// literal.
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
					// is ISNULL'd or a literal, so none is NULL and the rebuilt key equals
					// Colspan.
					sql += LANTAVIAHelper.InsertSQL("LANTAVIAExtension", columnMapping) + @"#TempExtension a
                        LEFT JOIN LANTAVIAExtension b ON a.ProjectCode+'~'+a.cBatch+'~'+a.Version+'~'+a.Brand+'~'+a.cFree1+'~'+a.cFree2+'~'+a.cFree3+'~'+a.cFree4+'~'+a.cFree5+'~'+a.cFree6+'~'+a.cFree7+'~'+a.cFree8+'~'+a.cFree9+'~'+a.cFree10=b.Colspan  and a.TenantId=b.TenantId
                        WHERE b.Colspan IS NULL";

					// Gathers this tenant's rows whose ERP line has disappeared, then deletes
					// them. Type '1' rows are checked against SM_ShipLine and Type '2' rows
					// against PM_RcvLine, with the ID cast to VARCHAR because SSDDetailID holds
					// text. Rows of any other Type are never collected. The {0} and {1} here are
					// filled by the final Format call.
					sql += @"--删除数据
                               -- DELETE ICSSSD WHERE SSDDetailID NOT IN  (SELECT CAST(AutoID as VARCHAR) FROM {1}.dbo.DispatchLists)
                                
                                SELECT * INTO #tableICSSSD FROM(
                                SELECT  a.SSDDetailID FROM ICSSSD a With(NoLock)
                                LEFT JOIN {1}.dbo.[SM_ShipLine] b With(NoLock) ON a.SSDDetailID=CAST(b.ID as VARCHAR)
	                            WHERE a.TenantId='{0}' AND a.Type='1' and b.ID IS NULL 
                                UNION ALL 
                                SELECT  a.SSDDetailID FROM ICSSSD a With(NoLock)
                                LEFT JOIN {1}.dbo.[PM_RcvLine] b With(NoLock) ON a.SSDDetailID=CAST(b.ID as VARCHAR)
	                            WHERE a.TenantId='{0}' AND a.Type='2' and b.ID IS NULL
                                ) SDN

                                DELETE ICSSSD 
                                WHERE TenantId='{0}' and  SSDDetailID IN ( SELECT SSDDetailID from #tableICSSSD)

";

					// Quantity keeps its sign while WarehouseQuantity takes the absolute value, so
					// an ERP quantity of -5 is stored as -5 and 5. WarehouseId comes from the
					// joined warehouse table e.
					columnMapping = new Dictionary<string, string>();
					columnMapping.Add("SSDCode", "a.SSDCode");
					columnMapping.Add("Sequence", "a.Sequence");
					columnMapping.Add("SDNCode", "a.SDNCode");
					columnMapping.Add("SDNSequence", "a.SDNSequence");
					columnMapping.Add("CusCode", "a.CusCode");
					columnMapping.Add("CusName", "a.CusName");
					columnMapping.Add("Type", "a.Type");
					columnMapping.Add("InvCode", "a.InvCode");
					columnMapping.Add("WarehouseCode", "a.WarehouseCode");
					columnMapping.Add("WarehouseId", "e.ID");
					columnMapping.Add("WarehouseQuantity", "abs(a.Quantity)");
					columnMapping.Add("InventoryId", "d.Id");
					columnMapping.Add("TransUnit", "a.TransUnit");
					columnMapping.Add("ArriveDate", "a.ArriveDate");
					columnMapping.Add("Quantity", "a.Quantity");
					columnMapping.Add("Amount", "a.Amount");
					columnMapping.Add("CreatePerson", "a.CreatePerson");
					columnMapping.Add("CreateDateTime", "a.CreateDateTime");
					columnMapping.Add("Status", "a.Status");
					columnMapping.Add("SSDID", "a.SSDID");
					columnMapping.Add("ExtensionID", "c.ID");
					columnMapping.Add("SSDDetailID", "a.SSDDetailID");
					// Each configured WMSColumn is copied from the same-named #TempSO column that
					// mapColumn created. Dictionary.Add throws on a name already mapped, such as a
					// WMSColumn 'Quantity', a duplicate configuration row or one of the audit
					// names added for the insert below. That aborts this tenant through the catch.
					foreach (DataRow I in _dtmes.Rows)
					{
						columnMapping.Add(I["WMSColumn"].ToString(), "a." + I["WMSColumn"].ToString());
					}
					// Updates ICSSSD rows matched on SSDDetailID and tenant. The inner joins
					// require the Colspan in LANTAVIAExtension, the item code in ICSINVENTORY and
					// the warehouse code in LantaviaWarehouse. A line whose warehouse is unknown
					// or null is neither updated nor inserted.
					sql += LANTAVIAHelper.UpdateSQL("ICSSSD", columnMapping) + @" #TempSO a
                            INNER JOIN ICSSSD b ON a.SSDDetailID=b.SSDDetailID and a.TenantId=b.TenantId
                             inner join LANTAVIAExtension c on a.Colspan=c.Colspan  and a.TenantId=c.TenantId
                            INNER JOIN ICSINVENTORY d ON a.InvCode=d.ItemCode   and a.TenantId=d.TenantId                         
                            INNER JOIN LantaviaWarehouse e ON a.WarehouseCode=e.WarehouseCode   and a.TenantId=e.TenantId
                            WHERE a.TenantId='" + TenantId + "' ";

					// These columns are only in the insert mapping. An update therefore never
					// resets SSDQuantity or InitialQuantity on an existing row, while a new row
					// starts both at 0 and takes the ERP change time as CreationTime.
					columnMapping.Add("SSDQuantity", "0");
					columnMapping.Add("InitialQuantity", "0");
					columnMapping.Add("CreationTime", "a.MTime");
					columnMapping.Add("CreatorUserId", "'job'");
					columnMapping.Add("CreatorUserName", "'job'");
					columnMapping.Add("TenantId", "'" + TenantId + "'");
					// Inserts only lines that have no ICSSSD row yet, so in one run a line is
					// either updated above or inserted here, never both.
					sql += LANTAVIAHelper.InsertSQL("ICSSSD", columnMapping) + @"  #TempSO a
                            LEFT JOIN ICSSSD b ON a.SSDDetailID=b.SSDDetailID and a.TenantId=b.TenantId
                            inner join LANTAVIAExtension c on a.Colspan=c.Colspan  and a.TenantId=c.TenantId
                            INNER JOIN ICSINVENTORY d ON a.InvCode=d.ItemCode   and a.TenantId=d.TenantId                         
                            INNER JOIN LantaviaWarehouse e ON a.WarehouseCode=e.WarehouseCode   and a.TenantId=e.TenantId
                            WHERE b.SSDDetailID IS NULL and a.TenantId='" + TenantId + @"' 
                            ";
					// The temp tables are dropped at the end of the script, after all steps that
					// read them have run.
					sql += @" DROP TABLE #TempSO";
					sql += @" DROP TABLE #TempExtension" +
						   " DROP TABLE #tableICSSSD";
					// Format fills {0} with the tenant id, {1} with the ERP database name, {2}
					// with the configured column list and {3} with the ErpID. mapColumn is passed
					// as an argument, so braces inside configured expressions are not read as
					// format items.
					sql = string.Format(sql, TenantId, DBName, mapColumn, ErpID);
					// The script runs on the local connection; ERP tables are reached only through
					// the {1}.dbo prefix.
					LANTAVIAHelper.ExecuteDate(conn, sql);
					}
					catch (Exception ex)
					{
						// Logs the failure and continues with the next tenant.
						log.Error(ex.ToString());
					}
				}
            }
            catch(Exception ex)
            {
                // Catches failures outside the per-tenant body, such as loading the tenant list;
                // when one happens, the run stops there.
                log.Error(ex.ToString());
            }

        }


    }
}
