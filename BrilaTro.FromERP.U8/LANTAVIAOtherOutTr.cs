/*
 * Copies ERP transfer-out lines into the local LANTAVIAOtherOut table, as a Quartz job, for every
 * tenant that GetERPDB returns. It uses the same staged batch as the receipt job. Changed lines go
 * into #TempPick, new attribute combinations into LANTAVIAExtension, rows whose ERP line is gone
 * are deleted, matching rows are updated and the rest inserted. Each tenant's batch carries
 * placeholders {0} to {3} and is formatted once before it runs on the local connection. Unlike the
 * receipt job, each tenant has its own try, so one tenant's failure is logged and the loop
 * continues.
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
    /// Execute(context) adds the lock and the start and end logging around Execute(), which does
    /// the sync.
    /// </summary>
    public class LANTAVIAOtherOutTr : IJob
    {
        //执行状态锁
        private static Object key = new Object();
        //日志
        private static ILog log = LogManager.GetLogger(System.Reflection.MethodBase.GetCurrentMethod().DeclaringType);
        //执行
        public void Execute(IJobExecutionContext context)
        {
            try
            {
                // The static lock makes overlapping triggers of this class wait for each other
                // instead of running the sync at the same time.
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
        /// Has no lock of its own. Its outer try only catches errors outside the per-tenant guard,
        /// such as reading the connection string or the tenant list.
        /// </summary>
        public void Execute()
        {
            try
            {

                string strConn = LANTAVIAHelper.GetConnectString(); //本库连接串
                string ActName = this.GetType().Namespace;
                DataTable erpdt = LANTAVIAHelper.GetERPDB(strConn);
                foreach (DataRow erpItem in erpdt.Rows)
                {
                    // Per-tenant guard: a failed query, a missing column or a duplicate dictionary
                    // key for one tenant is logged, and the next tenant is still processed.
                    try
                    {

                    string extensionColumns = "";
                    // The mapping is looked up under the name LANTAVIAOtherOut with the TenantId,
                    // whereas the receipt job passes the TenantCode. Each row adds one column to
                    // #TempPick through placeholder {2}.
                    DataTable LANTAVIAOtherOut = LANTAVIAHelper.GetConfigStr(strConn, "LANTAVIAOtherOut", erpItem["TenantId"].ToString());
                    foreach (DataRow row in LANTAVIAOtherOut.Rows)
                    {
                        // An empty ERPColumn still creates the WMS column as an empty string, so
                        // a.<WMSColumn> resolves in the update and insert.
                        if (row["ERPColumn"].ToString() == "")
                        { extensionColumns = extensionColumns + ",'' AS " + row["WMSColumn"].ToString(); }
                        else
                        {
                            // ERPColumn is raw SQL over the query's aliases. For example,
                            // ERPColumn A14.Memo with WMSColumn Note adds ,A14.Memo AS Note.
                            extensionColumns = extensionColumns + "," + row["ERPColumn"].ToString() + " AS " + row["WMSColumn"].ToString();
                        }
                    }

                    // The ERPDB setting is completed with the TenantId and becomes {1}, the
                    // database prefix of every ERP table reference.
                    string erpDb = LANTAVIAHelper.GetConfigString()["ERPDB"]; //U9库链接
                    string TenantId = erpItem["TenantId"].ToString();//租户ID
                    string TenantCode = erpItem["TenantCode"].ToString();
                    string erpId = erpItem["ErpID"].ToString();
                    // This local key hides the static lock field. It is the class name plus the
                    // tenant code, for example LANTAVIAOtherOutTrT01 for code T01, and it only
                    // goes to LANTAVIAHelper.Time.
                    string key = this.GetType().Name + TenantCode;
                    // The query reads transfer-out documents with Status below 2 issued by the
                    // organisation whose ID is ErpID ({3}), keeping only lines changed at or after
                    // @LastTime. Rows come per line and transfer-in subline, so a line with two
                    // sublines gives two rows with the same OutDetailID. The from and to
                    // organisations are the owners of the out and in warehouses. TransferID and
                    // TransferDetailID repeat OutID and OutDetailID. Colspan and #TempExtension
                    // are built as in the receipt job, and an empty result ends the batch at
                    // RETURN.
                    erpDb = string.Format(erpDb, TenantId);
                    //核心
                    string sql = @"  

                                        SELECT A1.DocNo AS OutCode,
                                        CAST(A2.DocLineNo AS NVARCHAR(50)) AS Sequence,
                                        A3.Code AS WarehouseCode,
                                        --d.LocationCode as FromLocationCode,
                                        A6.Code AS ToWarehouseCode,
                                        '1' AS Status,
                                        A2.ItemInfo_ItemCode AS InvCode,
                                        A2.StoreUOMQty AS Quantity,
                                        0 as Amount,
                                        A21.ID FromTenantId,
                                        A21.CODE FromTenantCode,
                                        A20.ID ToTenantId,
                                        A20.CODE ToTenantCode,
                                        '1' AS Type,
                                       A10.Name as TransUnit,
                                        A14.Memo as Memo,
                                        A1.CreatedBy as CreatePerson,
                                        A1.CreatedOn as CreateDateTime,
                                        A1.ID as OutID,
                                        CAST(A2.ID AS NVARCHAR(50)) AS OutDetailID,
                                        A1.ID as TransferID,
                                        CAST(A2.ID AS NVARCHAR(50)) AS TransferDetailID,
                                        ISNULL(A2.ModifiedOn ,A2.CreatedOn) AS MTIME,
                                        isnull(A11.Code,'') ProjectCode,isnull(A2.LotInfo_LotCode,'') cBatch,'' version ,'' brand,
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
										INTO  #TempPick
                                        FROM {1}.dbo.InvDoc_TransferOut A1
                                        LEFT JOIN {1}.dbo.InvDoc_TransOutLine A2 ON A2.TransferOut=A1.ID
                                        LEFT JOIN {1}.dbo.CBO_Wh A3 ON A2.TransOutWh=A3.ID
                                        LEFT JOIN {1}.dbo.CBO_Wh_Trl A4 ON A4.ID = A3.ID AND A4.SysMLFlag='zh-CN'
                                        LEFT JOIN {1}.dbo.InvDoc_TransOutSubLine A5 ON A5.TransOutLine=A2.ID
                                        LEFT JOIN {1}.dbo.CBO_Wh A6 ON A5.TransInWh=A6.ID
                                        LEFT JOIN {1}.dbo.CBO_Wh_Trl A7 ON A7.ID = A6.ID AND A7.SysMLFlag='zh-CN'
                                        LEFT JOIN {1}.dbo.Base_Organization A8 ON A5.TransInOrg=A8.ID
                                        LEFT JOIN {1}.dbo.[CBO_Project] as A11 on (A2.[Project] = A11.[ID])  
                                        LEFT JOIN {1}.dbo.[CBO_Project] as A12 on (A5.[Project] = A12.[ID]) 
                                        LEFT JOIN {1}.dbo.Base_Organization A13 ON A1.Org=A13.ID
                                        LEFT JOIN {1}.dbo.Base_Organization A21 ON A3.Org=A21.ID
                                        LEFT JOIN {1}.dbo.Base_Organization A20 ON A6.Org=A20.ID
                                        LEFT JOIN {1}.dbo.InvDoc_TransferOut_Trl A14 ON A14.ID=A1.ID AND A14.SysMLFlag='zh-CN'
                                        LEFT JOIN {1}.dbo.Base_UOM A9 ON A2.StoreUOM=A9.ID
                                        LEFT JOIN {1}.dbo.Base_UOM_Trl A10 ON A10.ID = A9.ID AND A10.SysMLFlag='zh-CN'
                                        where ISNULL(A2.ModifiedOn ,A2.CreatedOn)>=@LastTime and A1.Status<2 AND A13.ID='{3}' 




                                     update #TempPick set Colspan=isNULL(ProjectCode,'')+'~'+isNULL(cBatch,'')+'~'+isNULL(Version,'')+'~'+isNULL(Brand,'')+'~'+isNULL(cFree1,'')+'~'+isnull(cFree2,'')+'~'+isnull(cFree3,'')+'~'+isnull(cFree4,'')+'~'+isnull(cFree5,'')+'~'+isnull(cFree6,'')+'~'+isnull(cFree7,'')+'~'+isnull(cFree8,'')+'~'+isnull(cFree9,'')+'~'+isnull(cFree10,'')
                                select distinct
                                Colspan,ProjectCode,cFree1,cFree2,cFree3,cFree4,cFree5,cFree6,cFree7,cFree8,cFree9,cFree10,TenantId,cBatch,version ,brand
                                INTO #TempExtension
                                from  #TempPick
                                        IF NOT EXISTS(SELECT * FROM #TempPick)
                                        RETURN";
                    //获取时间
                    sql = LANTAVIAHelper.Time(ActName, key, TenantId, sql, "#TempPick");

                    // sql now holds what LANTAVIAHelper.Time returned for this key and #TempPick,
                    // and that text has to declare @LastTime. dicex fills LANTAVIAExtension from
                    // #TempExtension (alias a), taking BatchCode from cBatch and using 'job' as
                    // creator.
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
                    // A combination is inserted only when no LANTAVIAExtension row of the same
                    // Colspan exists for this tenant. The delete text appended next removes this
                    // tenant's rows whose OutDetailID has no InvDoc_TransOutLine row. It touches
                    // only rows with a non-empty TransferID, so rows with an empty TransferID are
                    // kept.
                    sql = sql + LANTAVIAHelper.InsertSQL("LANTAVIAExtension", dicex) + @"#TempExtension a
                        LEFT JOIN LANTAVIAExtension b ON a.ProjectCode+'~'+a.cBatch+'~'+a.Version+'~'+a.Brand+'~'+a.cFree1+'~'+a.cFree2+'~'+a.cFree3+'~'+a.cFree4+'~'+a.cFree5+'~'+a.cFree6+'~'+a.cFree7+'~'+a.cFree8+'~'+a.cFree9+'~'+a.cFree10=b.Colspan and a.TenantId=b.TenantId
                        WHERE b.Colspan IS NULL";


                    //处理执行语句
                    sql = sql + @"--删除数据
                               -- DELETE LANTAVIAOtherOut WHERE OutDetailID NOT IN ( SELECT AutoID  FROM {1}.dbo.rdrecords09)

                                SELECT  a.OutDetailID INTO #tableLANTAVIAOtherOut
                                FROM LANTAVIAOtherOut a With(NoLock)
                                LEFT JOIN {1}.dbo.[InvDoc_TransOutLine] b With(NoLock) ON a.OutDetailID= b.ID
	                                WHERE a.TenantId='{0}' and b.ID IS NULL    and a.TransferID <>''

                                DELETE LANTAVIAOtherOut 
                                WHERE TenantId='{0}' and  OutDetailID IN ( SELECT OutDetailID from #tableLANTAVIAOtherOut)

                                ";

                    //往[其他出库表更新数据]
                    Dictionary<String, String> dic = new Dictionary<string, string>();
                    // dic maps LANTAVIAOtherOut columns to expressions over the join aliases. a is
                    // #TempPick, c the extension row, d the ICSINVENTORY item and e the warehouse.
                    // WarehouseQuantity is the absolute quantity, so -3 stores 3.
                    dic.Add("OutCode", "a.OutCode");
                    dic.Add("WarehouseCode", "a.WarehouseCode");
                    dic.Add("WarehouseId", "e.ID");
                    dic.Add("WarehouseQuantity", "abs(a.Quantity)");
                    dic.Add("Sequence", "a.Sequence");
                    dic.Add("InvCode", "a.InvCode");
                    dic.Add("InventoryId", "d.Id");
                    dic.Add("Quantity", "a.Quantity");
                    dic.Add("Amount", "a.Amount");
                    dic.Add("Status", "a.Status");
                    dic.Add("Type", "1");
                    dic.Add("CreatePerson", "a.CreatePerson");
                    dic.Add("CreateDateTime", "a.CreateDateTime");
                    dic.Add("OutID", "a.OutID");
                    dic.Add("OutDetailID", "a.OutDetailID");
                    dic.Add("TransferID", "a.TransferID");
                    dic.Add("TransferDetailID", "a.TransferDetailID");
                    dic.Add("ExtensionID", "c.ID");
                    // CreationTime is the run time here, unlike the receipt job's ERP modification
                    // time, so every update overwrites it with the current time.
                    dic.Add("CreationTime", "GETDATE()");
                    dic.Add("CreatorUserId", "'job'");
                    dic.Add("CreatorUserName", "'job'");
                    dic.Add("TenantId", "'" + TenantId + "'");

                    // The update and insert share their joins. The inner joins to
                    // LANTAVIAExtension and ICSINVENTORY drop lines whose item has no local
                    // inventory row, and the left join to LantaviaWarehouse leaves WarehouseId
                    // null for an unknown code. Rows match on OutDetailID within the tenant.
                    foreach (DataRow row in LANTAVIAOtherOut.Rows)
                    {
                        // Each configured WMS column is copied from its #TempPick column. A
                        // WMSColumn equal to a fixed key makes Add throw, and the per-tenant catch
                        // then skips only this tenant.
                        dic.Add(row["WMSColumn"].ToString(), "a." + row["WMSColumn"].ToString());
                    }
                    //拼接执行语句
                    sql = sql + LANTAVIAHelper.UpdateSQL("LANTAVIAOtherOut", dic) + @" #TempPick a
                            INNER JOIN LANTAVIAOtherOut b ON a.OutDetailID=b.OutDetailID and a.TenantId=b.TenantId
                             inner join LANTAVIAExtension c on a.Colspan=c.Colspan  and a.TenantId=c.TenantId
                            INNER JOIN ICSINVENTORY d ON a.InvCode=d.ItemCode   and a.TenantId=d.TenantId                         
                            Left JOIN LantaviaWarehouse e ON a.WarehouseCode=e.WarehouseCode   and a.TenantId=e.TenantId
                            WHERE a.TenantId='" + TenantId + @"' ";

                    //往其他出库表插入数据
                    dic.Add("OutQuantity", "0");
                    // OutQuantity and InitialQuantity were added after the update text was built,
                    // so they are set to 0 on insert only and never reset by an update. The insert
                    // takes lines with no local row of the same OutDetailID.
                    dic.Add("InitialQuantity", "0");

                    //拼接执行语句
                    sql = sql + LANTAVIAHelper.InsertSQL("LANTAVIAOtherOut", dic) + @"  #TempPick a
                            LEFT JOIN LANTAVIAOtherOut b ON a.OutDetailID=b.OutDetailID and a.TenantId=b.TenantId
                            inner join LANTAVIAExtension c on a.Colspan=c.Colspan  and a.TenantId=c.TenantId
                            INNER JOIN ICSINVENTORY d ON a.InvCode=d.ItemCode   and a.TenantId=d.TenantId                         
                            Left JOIN LantaviaWarehouse e ON a.WarehouseCode=e.WarehouseCode   and a.TenantId=e.TenantId
                            WHERE b.OutID IS NULL and a.TenantId='" + TenantId + @"' 
                            ";

                    sql += " DROP TABLE #TempPick";
                    sql += "  DROP TABLE #TempExtension   DROP TABLE #tableLANTAVIAOtherOut";
                    // One format pass fills {0} with TenantId, {1} with erpDb, {2} with
                    // extensionColumns and {3} with erpId across every appended piece. Any literal
                    // brace concatenated into sql must be doubled.
                    sql = string.Format(sql, TenantId, erpDb, extensionColumns, erpId);

                    // The batch runs in one call on the local connection. An exception here goes
                    // to the per-tenant catch.
                    LANTAVIAHelper.ExecuteDate(strConn, sql);
                    }
                    catch (Exception tenantErr)
                    {
                        // Logged only; this tenant is picked up again on the next trigger.
                        log.Error(tenantErr.ToString());
                    }

                }
            }
            catch (Exception err)
            {
                // Reached only for errors outside the tenant loop body, which end the whole run.
                log.Error(err.ToString());
            }

        }
    }
}
