/*
 * Copies miscellaneous-receipt lines from the ERP database into the local LANTAVIAOtherIn table,
 * as a Quartz job, for every tenant that GetERPDB returns. For each tenant, one T-SQL batch is
 * built in stages and run once on the local connection. First, ERP lines changed since @LastTime
 * go into #TempPickIN. Next, new attribute combinations are added to LANTAVIAExtension and local
 * rows whose ERP line is gone are deleted. Last, matching rows are updated and the remaining lines
 * are inserted. The stages share temp tables, so they work only in this order inside one batch,
 * and placeholders {0} to {3} stay in the text until the single string.Format at the end.
 */
using BrilaTro.FromERP.Model;
using log4net;
using Quartz;
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;

namespace BrilaTro.FromERP.U8
{
    /// <summary>
    /// Execute(context) adds the lock and the start and end log lines around Execute(), which does
    /// the actual sync.
    /// </summary>
    public class LANTAVIAOtherIn : IJob
    {
        //执行状态锁
        private static Object key = new Object();
        //日志
        private static ILog log = LogManager.GetLogger(System.Reflection.MethodBase.GetCurrentMethod().DeclaringType);
        //执行
        public void Execute(IJobExecutionContext context)
        {
            // Any exception is logged and swallowed, so it never reaches Quartz. This includes one
            // thrown while the lock is held.
            try
            {
                // The lock object is static, so two triggers of this job class in one process
                // never sync at the same time. A second run waits for the first to finish rather
                // than being skipped.
                lock (key)
                {
                    log.Info("开始……………………………………………………………………");
                    this.Execute();
                    log.Info("结束……………………………………………………………………");
                }
            }
            catch (Exception err)
            {
                log.Error(err.ToString());
            }
        }
        /// <summary>
        /// Has no lock of its own, so a direct caller skips the serialisation that Execute(context)
        /// provides. The try covers the whole tenant loop. An exception for one tenant, such as a
        /// failed query or a duplicate dictionary key, is logged, and the remaining tenants wait
        /// until the next run.
        /// </summary>
        public void Execute()
        {
            try
            {

                string strConn = LANTAVIAHelper.GetConnectString(); //本库连接串
                // The namespace name and the per-tenant key below are used only as arguments to
                // LANTAVIAHelper.Time.
                string ActName = this.GetType().Namespace;
                // Returns one row per tenant, and each row must supply TenantId, TenantCode and
                // ErpID. A missing column throws from the DataRow indexer, which ends the loop
                // through the outer catch.
                DataTable erpdt = LANTAVIAHelper.GetERPDB(strConn);
                foreach (DataRow erpItem in erpdt.Rows)
                {


                    string extensionColumns = "";
                    // The column mapping is looked up by the job name and the TenantCode. An empty
                    // result leaves extensionColumns empty, and the query then selects only its
                    // fixed columns.
                    DataTable configColumns = LANTAVIAHelper.GetConfigStr(strConn, "LANTAVIAOtherIn", erpItem["TenantCode"].ToString());
                    foreach (DataRow row in configColumns.Rows)
                    {
                        // extensionColumns becomes placeholder {2}, a comma-led list of select
                        // items placed after TenantId in the SELECT INTO. An empty ERPColumn still
                        // creates the WMS column as an empty string, so later a.<WMSColumn>
                        // references resolve. For example, WMSColumn Memo with no ERPColumn adds
                        // ,'' AS Memo.
                        if (row["ERPColumn"].ToString() == "")
                        { extensionColumns = extensionColumns + ",'' AS " + row["WMSColumn"].ToString(); }
                        else
                        {
                            // ERPColumn is inserted as raw SQL, so it can be any expression over
                            // the aliases in the FROM clause. For example, ERPColumn A1.DocNo with
                            // WMSColumn Ref adds ,A1.DocNo AS Ref.
                            extensionColumns = extensionColumns + "," + row["ERPColumn"].ToString() + " AS " + row["WMSColumn"].ToString();
                        }
                    }

                    // The ERPDB setting is a format string completed with the TenantId. The result
                    // becomes placeholder {1}, the database prefix of every {1}.dbo. reference, so
                    // the ERP tables are read by cross-database names through the local
                    // connection.
                    string strConn1 = LANTAVIAHelper.GetConfigString()["ERPDB"]; //U9库链接
                    string TenantId = erpItem["TenantId"].ToString();//租户ID
                    string TenantCode = erpItem["TenantCode"].ToString();
                    string erpId = erpItem["ErpID"].ToString();
                    // This local key hides the static lock field inside the loop. It is the class
                    // name plus the tenant code, for example LANTAVIAOtherInT01 for code T01.
                    string key = this.GetType().Name + TenantCode;
                    // The query keeps lines of documents with Status below 2 whose organisation ID
                    // equals ErpID ({3}). A line must also have been modified, or created if never
                    // modified, at or after @LastTime. Colspan is then the fourteen attribute
                    // values joined by '~': project P1 and batch B7 with all else empty give P1~B7
                    // followed by twelve more '~'. Its distinct combinations fill #TempExtension.
                    // When no line qualifies, RETURN ends the batch, so the extension insert, the
                    // delete, the update and the insert do not run.
                    strConn1 = string.Format(strConn1, TenantId);
                    //核心
                    string sql = @"SELECT distinct
                                        CAST(A2.ID AS NVARCHAR(50)) AS InDetailID,
                                        CAST(A1.ID AS NVARCHAR(50)) AS InID,
                                        A1.DocNo AS InCode,
                                        A3.Code AS WarehouseCode,
                                        '' as TransferID,
                                        '' as TransferDetailID,
                                        CAST(A2.DocLineNo AS NVARCHAR(50)) AS Sequence,
                                        A2.ItemInfo_ItemCode AS InvCode,
                                        A2.StoreUOMQty AS Quantity,
                                        0 as Amount,
                                        A1.CreatedBy as CreatePerson,
                                        A1.CreatedOn as CreateDateTime,
                                        A1.BusinessDate AS VoucherDate,
                                        '1' AS Status,
                                        ISNULL(A2.LotInfo_LotCode,'')  AS cBatch,
                                        '入' AS TransType,
                                        A25.Name as TransUnit,
                                        ISNULL(A2.ModifiedOn ,A2.CreatedOn) AS MTIME,
                                        isnull(A7.Code,'') ProjectCode, '' version ,'' brand,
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
                                        {2}
                                        INTO #TempPickIN
                                        FROM {1}.dbo.InvDoc_MiscRcvTrans A1 
                                        LEFT JOIN {1}.dbo.InvDoc_MiscRcvTransL A2 ON A2.MiscRcvTrans=A1.ID
                                        LEFT JOIN {1}.dbo.CBO_Wh A3 ON A2.Wh=A3.ID
                                        LEFT JOIN {1}.dbo.CBO_Wh_Trl A4 ON A4.ID = A3.ID AND A4.SysMLFlag='zh-CN'
                                        LEFT JOIN {1}.dbo.Base_Organization A5 ON A1.Org=A5.ID
                                        LEFT JOIN {1}.dbo.Base_Organization_Trl A6 ON A6.ID = A5.ID AND A6.SysMLFlag='zh-CN'
                                        LEFT JOIN {1}.dbo.CBO_Project A7 ON A2.Project=A7.ID
                                        LEFT JOIN {1}.dbo.CBO_Project_Trl AA7 ON AA7.ID=A7.ID
										LEFT JOIN {1}.DBO.CBO_Customer A8 ON A8.ID=A2.CustomerInfo_Customer
										LEFT JOIN {1}.dbo.CBO_Customer_Trl AA8 ON AA8.ID=A8.ID
                                        LEFT JOIN {1}.DBO.CBO_Supplier A9 on A9.ID=A2.SupplierInfo_Supplier
                                        LEFT JOIN {1}.DBO.CBO_Supplier_Trl AA9 ON AA9.ID=A9.ID
                                        LEFT JOIN {1}.DBO.CBO_Department A10 ON A10.ID=A2.BenefitDept
                                        LEFT JOIN {1}.DBO.CBO_Department_Trl AA10 ON AA10.ID=A10.ID
                                       LEFT JOIN {1}.dbo.[Base_UOM] as A24 on (A2.TradeUOM = A24.[ID]) 
                                       LEFT JOIN {1}.dbo.[Base_UOM_Trl] as A25 on (A25.SysMlFlag = 'zh-CN') and (A24.[ID] = A25.[ID])
                                        WHERE A1.Status<2 AND A5.ID='{3}'
                                        --下面条件为蓝湾独有，U9存储地点表私有段1维护了02后，杂收发，采购订单同步时不同步对应存储地点的行，
                                        --不维护或者维护其他内容则正常同步，其他项目如果也用到了相同的私有段，尽量不要使用02作为维护值
                                        --AND ISNULL(A3.DescFlexField_PrivateDescSeg1,'')!='02' 
                                        AND ISNULL(A2.ModifiedOn ,A2.CreatedOn)>=@LastTime

                                update #TempPickIN set Colspan=isNULL(ProjectCode,'')+'~'+isNULL(cBatch,'')+'~'+isNULL(Version,'')+'~'+isNULL(Brand,'')+'~'+isNULL(cFree1,'')+'~'+isnull(cFree2,'')+'~'+isnull(cFree3,'')+'~'+isnull(cFree4,'')+'~'+isnull(cFree5,'')+'~'+isnull(cFree6,'')+'~'+isnull(cFree7,'')+'~'+isnull(cFree8,'')+'~'+isnull(cFree9,'')+'~'+isnull(cFree10,'')
                                select distinct
                                Colspan,ProjectCode,cFree1,cFree2,cFree3,cFree4,cFree5,cFree6,cFree7,cFree8,cFree9,cFree10,TenantId,cBatch,version ,brand
                                INTO #TempExtension
                                from  #TempPickIN
                                        IF NOT EXISTS(SELECT * FROM #TempPickIN)
                                        RETURN";


                    //获取时间
                    sql = LANTAVIAHelper.Time(ActName, key, TenantId, sql, "#TempPickIN");
                    // sql now holds what LANTAVIAHelper.Time returned for this key and
                    // #TempPickIN. The query uses @LastTime without declaring it, so that returned
                    // text has to declare it. dicex maps LANTAVIAExtension columns to expressions
                    // over #TempExtension (alias a), with BatchCode taken from cBatch.
                    Dictionary<String, String> dicex = new Dictionary<string, string>();
                    dicex.Add("BatchCode", "a.cBatch");
                    dicex.Add("version", "a.version");
                    dicex.Add("brand", "a.brand");
                    dicex.Add("ProjectCode", "a.ProjectCode");
                    dicex.Add("cFree1", "a.cFree1");
                    dicex.Add("cFree2", "a.cFree2");
                    dicex.Add("cFree3", "a.cFree3");
                    dicex.Add("cFree4", "a.cFree4");
                    dicex.Add("cFree5", "a.cFree5");
                    dicex.Add("cFree6", "a.cFree6");
                    dicex.Add("cFree7", "a.cFree7");
                    dicex.Add("cFree8", "a.cFree8");
                    dicex.Add("cFree9", "a.cFree9");
                    dicex.Add("cFree10", "a.cFree10");
                    dicex.Add("Colspan", "a.Colspan");
                    dicex.Add("CreationTime", "GetDate()");
                    dicex.Add("CreatorUserId", "'job'");
                    dicex.Add("CreatorUserName", "'job'");
                    dicex.Add("TenantId", "'" + TenantId + "'");
                    // The appended text starts at the FROM source, so InsertSQL's text has to end
                    // just before a source table. A combination is inserted only when its
                    // '~'-joined key has no LANTAVIAExtension row for this tenant, which keeps
                    // each Colspan once per tenant. The delete text appended next collects this
                    // tenant's rows with an empty TransferDetailID whose InDetailID no longer
                    // exists in the ERP receipt-line table, then deletes them. Rows with a
                    // TransferDetailID are kept.
                    sql = sql + LANTAVIAHelper.InsertSQL("LANTAVIAExtension", dicex) + @"#TempExtension a
                        LEFT JOIN LANTAVIAExtension b ON a.ProjectCode+'~'+a.cBatch+'~'+a.Version+'~'+a.Brand+'~'+a.cFree1+'~'+a.cFree2+'~'+a.cFree3+'~'+a.cFree4+'~'+a.cFree5+'~'+a.cFree6+'~'+a.cFree7+'~'+a.cFree8+'~'+a.cFree9+'~'+a.cFree10=b.Colspan and a.TenantId=b.TenantId
                        WHERE b.Colspan IS NULL";


                    //处理执行语句
                    sql = sql + @"--删除数据
                                --DELETE LANTAVIAOtherIn WHERE InDetailID NOT IN (SELECT AutoID FROM {1}.dbo.rdrecords08)

                                SELECT  a.InDetailID INTO #tableLANTAVIAOtherIn
                                FROM LANTAVIAOtherIn a With(NoLock)
                                LEFT JOIN {1}.dbo.[InvDoc_MiscRcvTransL] b With(NoLock) ON a.InDetailID= b.ID
	                                WHERE a.TenantId='{0}' and b.ID IS NULL    and TransferDetailID=''

                                DELETE LANTAVIAOtherIn 
                                WHERE TenantId='{0}' and  InDetailID IN ( SELECT InDetailID from #tableLANTAVIAOtherIn)

";

                    //往[其他入库表更新数据]
                    Dictionary<String, String> dic = new Dictionary<string, string>();
                    // dic maps LANTAVIAOtherIn columns to expressions over the join aliases. a is
                    // #TempPickIN, c the extension row, d the ICSINVENTORY item and e the
                    // warehouse. WarehouseQuantity is the absolute quantity, so -5 stores 5, while
                    // Quantity keeps its sign.
                    dic.Add("InCode", "a.InCode");
                    dic.Add("WarehouseCode", "a.WarehouseCode");
                    dic.Add("WarehouseId", "e.ID");
                    dic.Add("WarehouseQuantity", "abs(a.Quantity)");
                    dic.Add("LocationCode", "''");
                    dic.Add("Sequence", "a.Sequence");
                    dic.Add("InvCode", "a.InvCode");
                    dic.Add("Quantity", "a.Quantity");
                    dic.Add("InitialQuantity", "0");
                    dic.Add("Amount", "a.Amount");
                    dic.Add("Status", "a.Status");
                    dic.Add("InventoryId", "d.Id");
                    dic.Add("TransUnit", "a.TransUnit");
                    dic.Add("Type", "1");
                    dic.Add("CreatePerson", "a.CreatePerson");
                    dic.Add("CreateDateTime", "a.CreateDateTime");
                    dic.Add("InID", "a.InID");
                    dic.Add("InDetailID", "a.InDetailID");
                    dic.Add("TransferID", "a.TransferID");
                    dic.Add("TransferDetailID", "a.TransferDetailID");
                    dic.Add("ExtensionID", "c.ID");
                    // CreationTime takes the ERP modification time rather than the run time, so an
                    // update rewrites it whenever the ERP line changes.
                    dic.Add("CreationTime", "a.MTime");
                    dic.Add("CreatorUserId", "'job'");
                    dic.Add("CreatorUserName", "'job'");
                    dic.Add("TenantId", "'" + TenantId + "'");

                    // The update and the insert below share the same joins. The inner joins to
                    // LANTAVIAExtension on Colspan and to ICSINVENTORY on InvCode drop any line
                    // whose item has no local inventory row, so it is neither updated nor
                    // inserted. The left join to LantaviaWarehouse leaves WarehouseId null for an
                    // unknown warehouse code. Rows match on InDetailID within the tenant, because
                    // both sides append the same a.TransType.
                    foreach (DataRow row in configColumns.Rows)
                    {
                        // Each configured WMS column is copied from the same-named #TempPickIN
                        // column that extensionColumns created. Dictionary.Add throws on a key
                        // already present, so a WMSColumn equal to a fixed key such as InCode
                        // aborts the run for this tenant and every later one.
                        dic.Add(row["WMSColumn"].ToString(), "a." + row["WMSColumn"].ToString());
                    }
                    //拼接执行语句
                    sql = sql + LANTAVIAHelper.UpdateSQL("b", dic) + @" #TempPickIN a
                            INNER JOIN LANTAVIAOtherIn b ON a.InDetailID+a.TransType=b.InDetailID+a.TransType and a.TenantId=b.TenantId
                            inner join LANTAVIAExtension c on a.Colspan=c.Colspan  and a.TenantId=c.TenantId
                            INNER JOIN ICSINVENTORY d ON a.InvCode=d.ItemCode   and a.TenantId=d.TenantId                         
                            Left JOIN LantaviaWarehouse e ON a.WarehouseCode=e.WarehouseCode   and a.TenantId=e.TenantId
                            WHERE a.TenantId='" + TenantId + @"' ";

                    //往其他入库表插入数据
                    dic.Add("InQuantity", "0");

                    //拼接执行语句
                    sql = sql + LANTAVIAHelper.InsertSQL("LANTAVIAOtherIn", dic) + @"  #TempPickIN a
                            LEFT JOIN LANTAVIAOtherIn b ON a.InDetailID+a.TransType=b.InDetailID+a.TransType and a.TenantId=b.TenantId
                            inner join LANTAVIAExtension c on a.Colspan=c.Colspan  and a.TenantId=c.TenantId
                            INNER JOIN ICSINVENTORY d ON a.InvCode=d.ItemCode   and a.TenantId=d.TenantId                         
                            Left JOIN LantaviaWarehouse e ON a.WarehouseCode=e.WarehouseCode   and a.TenantId=e.TenantId
                            WHERE b.ID IS NULL and a.TenantId='" + TenantId + @"' 
                            ";
                    // InQuantity was added after the update text was built, so only inserted rows
                    // get 0 and an update never resets it. The insert takes lines with no local
                    // row of the same InDetailID for this tenant.
                    sql += "DROP TABLE #TempPickIN";
                    sql += "  DROP TABLE #TempExtension  DROP TABLE #tableLANTAVIAOtherIn";
                    // One format pass fills {0} with TenantId, {1} with the ERP database prefix,
                    // {2} with extensionColumns and {3} with ErpID in every appended piece.
                    // extensionColumns is passed as an argument, so braces inside it are not
                    // parsed. Any literal brace concatenated into sql must be doubled.
                    sql = string.Format(sql, TenantId, strConn1, extensionColumns, erpId);

                    // The whole batch runs in one call on the local connection. A failure here
                    // reaches the outer catch and stops the remaining tenants.
                    LANTAVIAHelper.ExecuteDate(strConn, sql);

                }
            }
            catch (Exception err)
            {
                log.Error(err.ToString());
            }

        }
    }
}
