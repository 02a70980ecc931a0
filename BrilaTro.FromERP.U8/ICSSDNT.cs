/*
 * Copies customer return lines from each tenant's ERP RMA tables into the shared ICSSDN table as
 * Type '2' rows, next to the Type '1' shipment rows that ICSSDN writes. The flow mirrors that job.
 * For each tenant, the LANTAVIAReturnIn column mapping is spliced into a staging query on
 * #TempSOt, and new attribute keys go to LANTAVIAExtension. Type '2' rows whose RMA line is gone
 * are deleted, existing rows are updated and new ones inserted, all in one script run by
 * ExecuteDate. A single string.Format fills the placeholders at the end, and a per-tenant try
 * keeps one tenant's error from stopping the others.
 */
using log4net;
using Quartz;
using System;
using System.Collections.Generic;
using System.Data;
using System.Reflection;

namespace BrilaTro.FromERP.U8
{
    /// <summary>
    /// ICS来源 U8 退货入库通知单
    /// </summary>
    public class ICSSDNT : IJob
    {
        /// <summary>
        /// Static lock that serializes runs of this job class in one process. It is a different
        /// object from ICSSDN's lock, so the two jobs can write ICSSDN at the same time.
        /// </summary>
        static object key = new object();
        static ILog log = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);
        /// <summary>
        /// Logs start and end around Execute. Exceptions go to the log and are never rethrown to
        /// Quartz.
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

        public void Execute()
        {
            try
            {
                // 数据库连接字符串
                var sqlConnString = LANTAVIAHelper.GetConnectString();
                // 作业名称
                var nameSpace = this.GetType().Namespace;

                // 获取ERPDB
                var erpDbTable = LANTAVIAHelper.GetERPDB(sqlConnString);
                // Each row supplies TenantId, TenantCode and ErpID for one tenant.
                foreach (DataRow row in erpDbTable.Rows)
                {
                    // Errors for this tenant are logged in the matching catch, and the loop
                    // continues with the next tenant.
                    try
                    {
                    string colspan = "";//动态列
                    // Mapping rows become ",ERPColumn AS WMSColumn", or ",'' AS WMSColumn" when
                    // ERPColumn is empty. The colspan variable is this select-list fragment and is
                    // unrelated to the Colspan key column.
                    var configColumns = LANTAVIAHelper.GetConfigStr(sqlConnString, "LANTAVIAReturnIn", row["TenantId"].ToString());
                    foreach (DataRow item2 in configColumns.Rows)
                    {
                        if (item2["ERPColumn"].ToString() == "")
                        {
                            colspan += ",''" + " AS " + item2["WMSColumn"].ToString();
                        }
                        else
                        {
                            colspan += "," + item2["ERPColumn"].ToString() + " AS " + item2["WMSColumn"].ToString();
                        }
                    }
                    var sourceDB = LANTAVIAHelper.GetConfigString()["ERPDB"];
                    var tenantId = row["TenantId"].ToString();
                    var tenantCode = row["TenantCode"].ToString();
                    var Erpid = row["ErpID"].ToString();
                    // Key passed to Time: class name plus tenant code, for example ICSSDNT01 for
                    // tenant code 01.
                    var Logname = this.GetType().Name + tenantCode;
                    // One ERP database per tenant: the configured pattern's {0} takes the tenant
                    // ID.
                    var erpDb = string.Format(sourceDB, tenantId);

                    /*
                     LANTAVIA 本地附属数据表
                     退货入库通知单TB---->ICSSDN 
                     退货入库通知单附属数据项目--->LANTAVIAExtension  
                     */

                    var sql = @" SELECT distinct * into #TempSOt FROM (
                                       SELECT A1.DocNo AS SDNCode,a9.name TransUnit,a2.OrderPrice UnitPrice,a2.RtnMoneyTC Sum,
                                        CAST(A2.DocLineNo AS NVARCHAR(10)) AS Sequence,
                                        A2.SrcDocNo AS SOCode,
                                        CAST(A2.SrcDocLineNo AS NVARCHAR(50)) AS SOSequence,
                                        A13.code AS CusCode,
                                        A14.Name AS CusName,
                                        '2' AS Type,
                                        A2.ItemInfo_ItemCode AS InvCode,
                                        Isnull(A6.Code,'') AS WHCode,
                                        A2.ApplyQtyTU1  AS Quantity,
                                        0 as Amount,
                                        A1.CreatedBy  AS CreatePerson,
                                        A1.CreatedOn  as CreateDateTime,
                                        '2' AS Status,
                                         '销售出库' as EATTRIBUTE10,
                                        Isnull(A1.RequireDate,GETDATE()) AS ArriveDate,
                                        CAST(A1.ID AS NVARCHAR(50)) AS SDNID,
                                        CAST(A2.ID AS NVARCHAR(50)) AS SDNDetailID,
                                        ISNULL(A2.ModifiedOn ,A2.CreatedOn) AS MTIME,
                                isnull(A12.Code,'') ProjectCode,'' cBatch, ''  version ,isnull(ItemManufacturer_code,'') brand,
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
                                '' as EATTRIBUTE1
                                ,'' AS Memo  
                                ,'{0}' as TenantId  
                                {2}
                                FROM {1}.dbo.SM_RMA A1
                                LEFT JOIN {1}.dbo.SM_RMALine A2 ON A2.rma=A1.ID
                                left join  {1}.dbo.CBO_FreeValue cfv1 on A2.iteminfo_itemopt1=cfv1.id
                                left join  {1}.dbo.CBO_FreeValue cfv2 on A2.iteminfo_itemopt2=cfv2.id
                                left join  {1}.dbo.CBO_FreeValue cfv3 on A2.iteminfo_itemopt3=cfv3.id
                                LEFT JOIN {1}.dbo.SM_RMALine_Trl A3 ON A2.ID=A3.ID AND A3.SysMLFlag='zh-CN'
                                LEFT JOIN {1}.dbo.SM_RMADocType A4 ON A1.DocumentType=A4.ID
                                LEFT JOIN {1}.dbo.SM_RMADocType_Trl A5 ON A5.ID = A4.ID AND A5.SysMLFlag='zh-CN'
                                LEFT JOIN {1}.dbo.CBO_Wh A6 ON A2.Warehouse=A6.ID
                                LEFT JOIN {1}.dbo.CBO_Wh_Trl A7 ON A7.ID = A6.ID AND A7.SysMLFlag='zh-CN'
                                LEFT JOIN {1}.dbo.Base_UOM A8 ON A2.PU=A8.ID
                                LEFT JOIN {1}.dbo.Base_UOM_Trl A9 ON A9.ID = A8.ID AND A9.SysMLFlag='zh-CN'
                                LEFT JOIN {1}.dbo.Base_Organization A10 ON A2.Org=A10.ID
                                LEFT JOIN {1}.dbo.Base_Organization_Trl A11 ON A11.ID = A10.ID AND A11.SysMLFlag='zh-CN'
                                LEFT JOIN {1}.dbo.CBO_Project A12 ON A2.Project=A12.ID 
                                LEFT JOIN {1}.dbo.CBO_Customer A13 ON A2.Org=A13.org and A1.Customer_Customer=A13.Id
                                LEFT JOIN {1}.dbo.CBO_Customer_trl A14 ON A13.ID = A14.ID AND A14.SysMLFlag='zh-CN'
                                where A2.Status=3 AND A10.ID='{3}'
                                ) t
                                where t.MTIME>=@LastTime

                                  update #TempSOt set Colspan=isNULL(ProjectCode,'')+'~'+isNULL(cBatch,'')+'~'+isNULL(Version,'')+'~'+isNULL(Brand,'')+'~'+isNULL(cFree1,'')+'~'+isnull(cFree2,'')+'~'+isnull(cFree3,'')+'~'+isnull(cFree4,'')+'~'+isnull(cFree5,'')+'~'+isnull(cFree6,'')+'~'+isnull(cFree7,'')+'~'+isnull(cFree8,'')+'~'+isnull(cFree9,'')+'~'+isnull(cFree10,'')
                                select distinct
                                Colspan,ProjectCode,cFree1,cFree2,cFree3,cFree4,cFree5,cFree6,cFree7,cFree8,cFree9,cFree10,TenantId,cBatch,version ,brand
                                INTO #TempExtension
                                from  #TempSOt

                                        IF NOT EXISTS(SELECT * FROM #TempSOt)
                                        RETURN";


                    // The staging query keeps only RMA lines with status 3 in organisation ErpID
                    // and writes them all with Status '2'. Quantity is ApplyQtyTU1, and the
                    // customer code comes through the header's customer. MTIME is the modified
                    // time, else the created time, and is compared with @LastTime. Time gets
                    // #TempSOt and this tenant's key, and its text leads the script.
                    sql = LANTAVIAHelper.Time(nameSpace, Logname, tenantId, sql, "#TempSOt");


                    #region 附属表数据插入
                    // The join concatenates a's parts rather than reading Colspan. Every part is
                    // ISNULL-wrapped or '' in the staging query, so the result equals Colspan and
                    // keys this tenant already has are not inserted twice.
                    var dic3 = new Dictionary<string, string>();
                    dic3.Add("BatchCode", "a.cBatch");
                    dic3.Add("version", "a.version");
                    dic3.Add("brand", "a.brand");
                    dic3.Add("ProjectCode", "a.ProjectCode");
                    dic3.Add("cFree1", "a.cFree1");
                    dic3.Add("cFree2", "a.cFree2");
                    dic3.Add("cFree3", "a.cFree3");
                    dic3.Add("cFree4", "a.cFree4");
                    dic3.Add("cFree5", "a.cFree5");
                    dic3.Add("cFree6", "a.cFree6");
                    dic3.Add("cFree7", "a.cFree7");
                    dic3.Add("cFree8", "a.cFree8");
                    dic3.Add("cFree9", "a.cFree9");
                    dic3.Add("cFree10", "a.cFree10");
                    dic3.Add("Colspan", "a.Colspan");
                    dic3.Add("CreationTime", "GetDate()");
                    dic3.Add("CreatorUserId", "'job'");
                    dic3.Add("CreatorUserName", "'job'");
                    dic3.Add("TenantId", "'" + tenantId + "'");
                    sql += LANTAVIAHelper.InsertSQL("LANTAVIAExtension", dic3) +
                        @"#TempExtension a
                        LEFT JOIN LANTAVIAExtension b ON a.ProjectCode+'~'+a.cBatch+'~'+a.Version+'~'+a.Brand+'~'+a.cFree1+'~'+a.cFree2+'~'+a.cFree3+'~'+a.cFree4+'~'+a.cFree5+'~'+a.cFree6+'~'+a.cFree7+'~'+a.cFree8+'~'+a.cFree9+'~'+a.cFree10=b.Colspan  and a.TenantId=b.TenantId
                        WHERE b.Colspan IS NULL";

                    #endregion
                    // Deletes only this tenant's Type '2' rows whose SDNDetailID matches no
                    // SM_RMALine ID, compared as text. Type '1' shipment rows stay.
                    sql += @"--删除数据
                               -- DELETE ICSSDN WHERE SDNDetailID NOT IN  (SELECT CAST(AutoID as VARCHAR) FROM {1}.dbo.DispatchLists)
                                
                                SELECT * INTO #tableICSSDN FROM(
                                SELECT  a.SDNDetailID FROM ICSSDN a With(NoLock)
                                LEFT JOIN {1}.dbo.[SM_RMALine] b With(NoLock) ON a.SDNDetailID=CAST(b.ID as VARCHAR)
	                            WHERE a.TenantId='{0}' AND a.Type='2' and b.ID IS NULL 
                                ) SDN

                                DELETE ICSSDN 
                                WHERE TenantId='{0}' and  SDNDetailID IN ( SELECT SDNDetailID from #tableICSSDN)

";

                    #region  更新

                    // Column map used for both the update and the insert. ExtensionID comes from
                    // joining LANTAVIAExtension on Colspan, and Amount is the staged 0. A row is
                    // written only when its item exists in ICSINVENTORY for this tenant.
                    var dic = new Dictionary<string, string>();
                    dic.Add("SDNCode", "a.SDNCode");
                    dic.Add("Sequence", "a.Sequence");
                    dic.Add("SOCode", "a.SOCode");
                    dic.Add("SOSequence", "a.SOSequence");
                    dic.Add("CusCode", "a.CusCode");
                    dic.Add("CusName", "a.CusName");
                    dic.Add("Type", "a.Type");
                    dic.Add("ArriveDate", "a.ArriveDate");
                    dic.Add("WarehouseId", "e.id");
                    dic.Add("WarehouseCode", "a.WHCode");
                    dic.Add("InventoryId", "d.id");
                    dic.Add("InvCode", "a.InvCode");
                    dic.Add("TransUnit", "a.TransUnit");
                    dic.Add("UnitPrice", "a.UnitPrice");
                    dic.Add("Sum", "a.Sum");
                    dic.Add("WarehouseQuantity", "a.Quantity");
                    dic.Add("Quantity", "a.Quantity");
                    dic.Add("Amount", "a.Amount");
                    dic.Add("CreatePerson", "a.CreatePerson");
                    dic.Add("CreateDateTime", "a.CreateDateTime");
                    dic.Add("Status", "a.Status");
                    dic.Add("SDNID", "a.SDNID");
                    dic.Add("ExtensionID", "c.ID");
                    dic.Add("SDNDetailID", "a.SDNDetailID");

                    // Rewrites every mapped field on rows that already exist for this tenant. A
                    // warehouse code missing from LantaviaWarehouse leaves WarehouseId NULL
                    // instead of skipping the line.
                    sql += LANTAVIAHelper.UpdateSQL("ICSSDN", dic) +
                           @" #TempSOt a
                            INNER JOIN ICSSDN b ON a.SDNDetailID=b.SDNDetailID and a.TenantId=b.TenantId
                            inner join LANTAVIAExtension c on a.Colspan=c.Colspan  and a.TenantId=c.TenantId
                            INNER JOIN ICSINVENTORY d ON a.InvCode=d.ItemCode   and a.TenantId=d.TenantId                         
                            left JOIN LantaviaWarehouse e ON a.WHCode=e.WarehouseCode   and a.TenantId=e.TenantId
                            WHERE a.TenantId='" + tenantId + "' ";


                    #endregion

                    #region 新增数据
                    // Added after the update text, so SDNQuantity and InitialQuantity start at 0
                    // only on insert and are not reset for existing rows. CreationTime takes the
                    // ERP change time.
                    dic.Add("SDNQuantity", "0");
                    dic.Add("InitialQuantity", "0");
                    dic.Add("CreationTime", "a.MTIME");
                    dic.Add("CreatorUserId", "'job'");
                    dic.Add("CreatorUserName", "'job'");
                    dic.Add("TenantId", "'" + tenantId + "'");

                    // Inserts staged lines that have no ICSSDN row with the same SDNDetailID and
                    // tenant.
                    sql += LANTAVIAHelper.InsertSQL("ICSSDN", dic) +
                    @"  #TempSOt a
                            LEFT JOIN ICSSDN b ON a.SDNDetailID=b.SDNDetailID and a.TenantId=b.TenantId
                            inner join LANTAVIAExtension c on a.Colspan=c.Colspan  and a.TenantId=c.TenantId
                            INNER JOIN ICSINVENTORY d ON a.InvCode=d.ItemCode   and a.TenantId=d.TenantId                         
                            left JOIN LantaviaWarehouse e ON a.WHCode=e.WarehouseCode   and a.TenantId=e.TenantId
                            WHERE b.SDNDetailID IS NULL and a.TenantId='" + tenantId + @"' 
                            ";


                    #endregion


                    // These drops happen only if the script did not stop at the RETURN.
                    sql += $" DROP TABLE #TempSOt";
                    sql += $" DROP TABLE #TempExtension DROP TABLE #tableICSSDN";
                    // {0} is the tenant ID, {1} the ERP database, {2} the mapped columns and {3}
                    // ErpID. Format runs over the whole script, including the text from Time and
                    // the helpers, so a stray brace anywhere makes it throw.
                    sql = string.Format(sql, tenantId, erpDb, colspan, Erpid);

                    // 执行同步
                    LANTAVIAHelper.ExecuteDate(sqlConnString, sql);
                    }
                    catch (Exception ex)
                    {
                        log.Error(ex.ToString());
                    }
                }
            }
            catch (Exception ex)
            {
                // Covers failures before the tenant loop, such as reading the connection string or
                // GetERPDB.
                log.Error(ex.ToString());
            }
        }
    }
}
