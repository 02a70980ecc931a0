/*
 * Synchronises verified, unclosed ERP dispatch-list lines into the ICSSDN table one tenant at a
 * time, adding extra columns configured per tenant. For each tenant a single T-SQL batch first
 * stages the changed lines in #TempSO and builds a '~'-joined key of their extended attributes.
 * Key combinations not yet seen are added to LANTAVIAExtension. The batch then deletes ICSSDN
 * lines whose dispatch line is gone, updates existing lines and inserts new ones, joining both to
 * the extension, inventory and warehouse tables. Each tenant has its own try/catch, and the Quartz
 * entry point serializes runs with a static lock.
 */
using System;
using Quartz;
using System.Linq;
using System.Data.SqlClient;
using System.Collections.Generic;
using System.Data;
using System.Windows;
using System.Reflection;
using log4net;
namespace BrilaTro.FromERP.U8
{
    /// <summary>
    /// 收货单
    /// </summary>
    public class ICSSDN_U8 : IJob
    {
        /// <summary>
        /// Shared by all instances of this class, so two runs of this job never execute the batch
        /// at the same time in one process.
        /// </summary>
        private static object key = new object();
        static ILog log = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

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

        public void Execute()
        {
            try
            {
                string conn = LANTAVIAHelper.GetConnectString();
                string namesapce = this.GetType().Namespace;
                DataTable erpDB_TABLE = LANTAVIAHelper.GetERPDB(conn);
                foreach (DataRow drv in erpDB_TABLE.Rows)
                {
                  // Per-tenant guard: an error while building or running one tenant's batch is
                  // logged, and the next tenant is still processed.
                  try
                  {
                    string hsColumn = "";
 // Each config row for ICSSDN pairs an ERP expression (ERPColumn) with a WMS column (WMSColumn).
 // These rows extend both the staging SELECT and the update and insert column lists below.
 DataTable dt_config = LANTAVIAHelper.GetConfigStr(conn, "ICSSDN", drv["TenantId"].ToString());
                    foreach (DataRow dataRow in dt_config.Rows)
                    {
                        // An empty ERPColumn still creates the WMS column, filled with an empty
                        // string. For example, rows (b.cDefine2, Remark) and ('', Note) build
                        // ",b.cDefine2 AS Remark,'' AS Note".
                        if (dataRow["ERPColumn"].ToString() == "")
                        {
                            hsColumn = hsColumn + ",'' AS " + dataRow["WMSColumn"].ToString();
                        }
                        else
                        {
                            hsColumn = hsColumn + "," + dataRow["ERPColumn"].ToString() + " AS " + dataRow["WMSColumn"].ToString() + "";
                        }

                    }
                    string ERPDB = LANTAVIAHelper.GetConfigString()["ERPDB"];
                    string tenantId = drv["TenantId"].ToString();
                    string tenantCode = drv["TenantCode"].ToString();
                    string erpid = drv["ErpID"].ToString();
                    string jobName = this.GetType().Name + tenantCode;

                    // Any {0} in the configured ERPDB value becomes the tenant id. The result
                    // later fills {1} in the batch as the prefix for ERP tables.
                    ERPDB = string.Format(ERPDB, tenantId);
                    // hsColumn has its leading comma trimmed and a trailing one added so it fits
                    // before b.cDefine1; with no config rows nothing is inserted. cFree1 to
                    // cFree10 are kept only when the inventory enables that free item, otherwise
                    // they are ''. Colspan starts as an NVARCHAR(500) placeholder and is then
                    // filled with fourteen fields joined by '~': ProjectCode 'P1' and cBatch 'B7'
                    // with the rest empty give 'P1~B7' followed by twelve tildes. #TempExtension
                    // holds each distinct combination once. An empty #TempSO makes RETURN end the
                    // batch before anything appended below.
                    string sql = @" SELECT b.cDLCode AS SDNCode,
                                        CAST(a.irowno AS NVARCHAR(50)) AS Sequence,
                                        ISNULL(d.cSoCode,'') AS SOCode,
                                        CAST(ISNULL(d.iRowNo,'') AS NVARCHAR(50)) AS SOSequence,
                                        b.cCusCode AS CusCode,
                                        h.cCusName AS CusName,
                                        CASE WHEN a.iQuantity>=0 THEN '1' ELSE '2' END AS Type,
                                        a.cInvCode AS InvCode,
                                        a.cWhCode AS WHCode,
										a.iUnitPrice  AS UnitPrice,
										a.iSum AS Sum,
                                        CASE WHEN a.iQuantity>=0 THEN a.iQuantity ELSE -a.iQuantity END  AS Quantity,
																	isnull(a.iNum,0) as Amount,
                                        b.cMaker  AS CreatePerson,
                                        b.dcreatesystime  as CreateDateTime,
                                        CASE WHEN ISNULL(b.cVerifier, '')='' THEN '1' ELSE '2' END AS Status,
                                        CAST(b.DLID AS NVARCHAR(50)) AS SDNID,
                                        CAST(a.AutoID AS NVARCHAR(50)) AS SDNDetailID,
                                        ISNULL(b.dverifysystime,ISNULL(b.dmodifysystime, b.dcreatesystime)) AS MTIME,
                                        ISNULL(b.dverifysystime,ISNULL(b.dmodifysystime, b.dcreatesystime)) AS ArriveDate,
                                isnull(a.cItemCode,'') ProjectCode,isnull(a.cbatch,'') cBatch, ''  version ,'' brand,
                                (case WHEN inv.bFree1=1 THEN isnull(a.cFree1,'') ELSE '' END) as cFree1,
(case WHEN inv.bFree2=1 THEN isnull(a.cFree2,'') ELSE '' END) as cFree2,
(case WHEN inv.bFree3=1 THEN isnull(a.cFree3,'') ELSE '' END) as cFree3,
(case WHEN inv.bFree4=1 THEN isnull(a.cFree4,'') ELSE '' END) as cFree4,
(case WHEN inv.bFree5=1 THEN isnull(a.cFree5,'') ELSE '' END) as cFree5,
(case WHEN inv.bFree6=1 THEN isnull(a.cFree6,'') ELSE '' END) as cFree6,
(case WHEN inv.bFree7=1 THEN isnull(a.cFree7,'') ELSE '' END) as cFree7,
(case WHEN inv.bFree8=1 THEN isnull(a.cFree8,'') ELSE '' END) as cFree8,
(case WHEN inv.bFree9=1 THEN isnull(a.cFree9,'') ELSE '' END) as cFree9,
(case WHEN inv.bFree10=1 THEN isnull(a.cFree10,'') ELSE '' END) as cFree10,CAST('' AS NVARCHAR(500)) as Colspan,
                                (case WHEN inv.bService=1 THEN '1' ELSE '0' END) as EATTRIBUTE1,  a.cMemo EATTRIBUTE2
                                      ,  '{0}' as TenantId       ," + ((hsColumn.Trim(',') != "") ? hsColumn.Trim(',') + "," : "") + @"b.cDefine1  EATTRIBUTE3
                                        INTO  #TempSO
                                        FROM {1}.dbo.DispatchLists a 
                                        INNER JOIN {1}.dbo.DispatchList b ON a.DLID = b.DLID
left join {1}.dbo.Customer h ON b.cCusCode = h.cCusCode
                                        LEFT JOIN {1}.dbo.Inventory inv ON a.cInvCode = inv.cInvCode
                                        LEFT JOIN {1}.dbo.Inventory c ON a.cInvCode = c.cInvCode
                                        LEFT JOIN {1}.dbo.SO_SODetails d ON a.iSOsID = d.iSOsID
                                        LEFT JOIN {1}.dbo.ComputationUnit e ON c.cComUnitCode = e.cComunitCode
                                        WHERE  ISNULL(b.cVerifier, '')!='' AND ISNULL(b.cCloser, '')='' AND a.cWhCode is not null and  ISNULL(b.dverifysystime,ISNULL(b.dmodifysystime, b.dcreatesystime))>=@LastTime
                                  update #TempSO set Colspan=isNULL(ProjectCode,'')+'~'+isNULL(cBatch,'')+'~'+isNULL(Version,'')+'~'+isNULL(Brand,'')+'~'+isNULL(cFree1,'')+'~'+isnull(cFree2,'')+'~'+isnull(cFree3,'')+'~'+isnull(cFree4,'')+'~'+isnull(cFree5,'')+'~'+isnull(cFree6,'')+'~'+isnull(cFree7,'')+'~'+isnull(cFree8,'')+'~'+isnull(cFree9,'')+'~'+isnull(cFree10,'')
                                select distinct
                                Colspan,ProjectCode,cFree1,cFree2,cFree3,cFree4,cFree5,cFree6,cFree7,cFree8,cFree9,cFree10,TenantId,cBatch,version ,brand
                                INTO #TempExtension
                                from  #TempSO

                                        IF NOT EXISTS(SELECT * FROM #TempSO)
                                        RETURN";
                    // Called before the extension, delete, update and insert text is appended, so
                    // LANTAVIAHelper.Time only receives the staging part of the batch.
                    sql = LANTAVIAHelper.Time(namesapce, jobName, tenantId, sql, "#TempSO");
                    //扩展属性头部信息

                    Dictionary<string, string> dic1 = new Dictionary<string, string>();
                    dic1.Add("BatchCode", "a.cBatch"); //物料批次号
                    dic1.Add("version", "a.version"); //物料版本号
                    dic1.Add("brand", "a.brand"); //物料品牌
                    dic1.Add("ProjectCode", "a.ProjectCode"); //项目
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
                    dic1.Add("CreationTime", "GetDate()");
                    dic1.Add("CreatorUserId", "'job'");
                    dic1.Add("CreatorUserName", "'job'");
                    dic1.Add("TenantId", "'" + tenantId + "'");

                    // The anti-join rebuilds the same '~' key from its parts and compares it with
                    // the stored Colspan for the tenant, so combinations already present are not
                    // inserted again. This step must come before the ICSSDN update and insert,
                    // because both inner-join LANTAVIAExtension to get ExtensionID.
                    sql = sql + LANTAVIAHelper.InsertSQL("LANTAVIAExtension", dic1) + @"#TempExtension a
                        LEFT JOIN LANTAVIAExtension b ON a.ProjectCode+'~'+a.cBatch+'~'+a.Version+'~'+a.Brand+'~'+a.cFree1+'~'+a.cFree2+'~'+a.cFree3+'~'+a.cFree4+'~'+a.cFree5+'~'+a.cFree6+'~'+a.cFree7+'~'+a.cFree8+'~'+a.cFree9+'~'+a.cFree10=b.Colspan  and a.TenantId=b.TenantId
                        WHERE b.Colspan IS NULL";
                    // Only Type '1' lines (non-negative quantity) whose SDNDetailID no longer
                    // matches a DispatchLists AutoID are deleted. Type '2' lines stay even after
                    // their ERP line is gone. AutoID is cast to VARCHAR so it can be compared with
                    // SDNDetailID as text.
                    sql += @"--删除数据
                               -- DELETE ICSSDN WHERE SDNDetailID NOT IN  (SELECT CAST(AutoID as VARCHAR) FROM {1}.dbo.DispatchLists)
                                
                                SELECT * INTO #tableICSSDN FROM(
                                SELECT  a.SDNDetailID FROM ICSSDN a With(NoLock)
                                LEFT JOIN {1}.dbo.[DispatchLists] b With(NoLock) ON a.SDNDetailID=CAST(b.AutoID as VARCHAR)
	                            WHERE a.TenantId='{0}' AND a.Type='1' and b.AutoID IS NULL 
                                ) SDN

                                DELETE ICSSDN 
                                WHERE TenantId='{0}' and  SDNDetailID IN ( SELECT SDNDetailID from #tableICSSDN)

";

                    // Column map for the update. Keys added after the UpdateSQL call reach only
                    // the insert.
                    Dictionary<string, string> dic = new Dictionary<string, string>();
                    dic.Add("SDNCode", "a.SDNCode"); //送货单号
                    dic.Add("Sequence", "a.Sequence");//行号
                    dic.Add("SOCode", "a.SOCode");//来源单号
                    dic.Add("SOSequence", "a.SOSequence"); //来源行号
                    dic.Add("CusCode", "a.CusCode"); //客户编码
                    dic.Add("CusName", "a.CusName");//客户名称
                    dic.Add("Type", "a.Type");//类型
                    dic.Add("ArriveDate", "a.ArriveDate");//到货时间
                    // e comes from a LEFT JOIN, so a warehouse code with no LantaviaWarehouse row
                    // leaves WarehouseId null instead of dropping the line.
                    dic.Add("WarehouseId", "e.id");//仓库
                    dic.Add("WarehouseCode", "a.WHCode");//仓库编码            
                    // d comes from an INNER JOIN on item code, so a line whose InvCode has no
                    // ICSINVENTORY row for the tenant is neither updated nor inserted.
                    dic.Add("InventoryId", "d.id");//物料
                    dic.Add("InvCode", "a.InvCode");//物料编码
                    dic.Add("UnitPrice", "a.UnitPrice");//单价
                    dic.Add("Sum", "a.Sum");//实际金额
                    // WarehouseQuantity and Quantity both take the positive staged quantity.
                    dic.Add("WarehouseQuantity", "a.Quantity");
                    dic.Add("Quantity", "a.Quantity");//数量
                    dic.Add("Amount", "a.Amount");//件数
                    dic.Add("CreatePerson", "a.CreatePerson");//创建人
                    dic.Add("CreateDateTime", "a.CreateDateTime");//创建时间
                    dic.Add("Status", "a.Status");//状态
                    dic.Add("SDNID", "a.SDNID");
                    dic.Add("ExtensionID", "c.ID");//扩展属性
                    dic.Add("SDNDetailID", "a.SDNDetailID");
                    // Adds each configured WMS column as a copy of the #TempSO column of the same
                    // name. Dictionary.Add throws on a duplicate WMSColumn, or on one equal to a
                    // fixed key such as SDNCode, which sends this tenant to the catch and skips
                    // it.
                    foreach (DataRow dataRow in dt_config.Rows)
                    {
                        dic.Add(dataRow["WMSColumn"].ToString(), "a." + dataRow["WMSColumn"].ToString() + "");
                    }

                    //更新
                    sql = sql + LANTAVIAHelper.UpdateSQL("ICSSDN", dic) + @" #TempSO a
                            INNER JOIN ICSSDN b ON a.SDNDetailID=b.SDNDetailID and a.TenantId=b.TenantId
                            inner join LANTAVIAExtension c on a.Colspan=c.Colspan  and a.TenantId=c.TenantId
                            INNER JOIN ICSINVENTORY d ON a.InvCode=d.ItemCode   and a.TenantId=d.TenantId                         
                            left JOIN LantaviaWarehouse e ON a.WHCode=e.WarehouseCode   and a.TenantId=e.TenantId
                            WHERE a.TenantId='" + tenantId + "' ";
                    // SDNQuantity and InitialQuantity start at 0 on insert. They are not in the
                    // update, so later runs of this job leave their values alone.
                    dic.Add("SDNQuantity", "0");//送货数量
                    dic.Add("InitialQuantity", "0");//期初数量
                    // CreationTime takes MTIME, which is the header's verify time, else its modify
                    // time, else its create time.
                    dic.Add("CreationTime", "a.MTIME");
                    dic.Add("CreatorUserId", "'job'");
                    dic.Add("CreatorUserName", "'job'");
                    dic.Add("TenantId", "'" + tenantId + "'");
                    //插入
                    sql = sql + LANTAVIAHelper.InsertSQL("ICSSDN", dic) + @"  #TempSO a
                            LEFT JOIN ICSSDN b With(NoLock) ON a.SDNDetailID=b.SDNDetailID and a.TenantId=b.TenantId
                            inner join LANTAVIAExtension c With(NoLock) ON a.Colspan=c.Colspan  and a.TenantId=c.TenantId
                            INNER JOIN ICSINVENTORY d With(NoLock) ON a.InvCode=d.ItemCode   and a.TenantId=d.TenantId                         
                            left JOIN LantaviaWarehouse e With(NoLock) ON a.WHCode=e.WarehouseCode   and a.TenantId=e.TenantId
                            WHERE b.SDNDetailID IS NULL and a.TenantId='" + tenantId + @"' 
                            ";
                    sql += " DROP TABLE #TempSO";
                    sql += " DROP TABLE #TempExtension DROP TABLE #tableICSSDN";
                    // {0} becomes the tenant id and {1} the ERP database prefix everywhere in the
                    // batch, including the extension and delete text.
                    sql = string.Format(sql, tenantId, ERPDB, hsColumn, erpid);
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
                log.Error(ex.ToString());
            }
        }

    }
}
