/*
 * Copies transfer-out lines from each tenant's ERP database into the MES table LANTAVIATransfer as
 * Type '2' rows. Execute builds one SQL batch for each tenant row returned by
 * LANTAVIAHelper.GetERPDB. The batch fills #TempTrans with approved lines of the tenant's
 * organization that changed since @LastTime. It then adds unseen attribute combinations to
 * LANTAVIAExtension, deletes Type '2' rows whose ERP line is gone, updates rows that already exist
 * and inserts the rest. The batch is formatted once with tenant id, database name, extra columns
 * and ErpID, then executed in one call, and a static lock keeps runs from overlapping.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Quartz;
using System.Data;
using System.Reflection;
using System.Web;
using log4net;

namespace BrilaTro.FromERP.U8
{
    public class LANTAVIATransferOut : IJob
    {
        /// <summary>
        /// Static, so every instance of the job shares it and runs within one process never
        /// overlap.
        /// </summary>
        static object key = new object();
        private static readonly ILog log = LogManager.GetLogger(System.Reflection.MethodBase.GetCurrentMethod().DeclaringType);
        /// <summary>
        /// Quartz entry point; any exception is logged here and never passed back to the scheduler.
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

                // The same MES connection reads the tenant list and configuration and also runs
                // each tenant's batch.
                string ConnectionString = LANTAVIAHelper.GetConnectString();
                // Passed with the job key to LANTAVIAHelper.Time.
                string miJobName = GetType().Namespace;
                // The whole loop sits inside one try, so an exception for one tenant ends the run
                // and the tenants after it wait for the next trigger.
                foreach (DataRow dr in LANTAVIAHelper.GetERPDB(ConnectionString).Rows)
                {
                    #region ===调出单===
                    // Collects one ", expression AS column" fragment per configuration row, in row
                    // order, and reaches the select through {2}. The rows (A2.X, ColA) and ('',
                    // ColB) give ",A2.X AS ColA,'' AS ColB"; with no rows it stays empty.
                    string extensionColumns = "";
                    DataTable dt4 = LANTAVIAHelper.GetConfigStr(ConnectionString, "LANTAVIATransfer", dr["TenantId"].ToString());
                    foreach (DataRow dr1 in dt4.Rows)
                    {
                        // An empty ERPColumn still yields the column, filled with '', so the
                        // update and insert below can always read a.WMSColumn.
                        if (dr1["ERPColumn"].ToString() == "")
                        {
                            extensionColumns += ",'' AS " + dr1["WMSColumn"].ToString();
                        }
                        else
                        {
                            extensionColumns += "," + dr1["ERPColumn"].ToString() + " AS " + dr1["WMSColumn"].ToString();
                        }
                    }

                    // A template whose {0} is filled with the tenant id just below, giving the
                    // database name that prefixes every ERP table.
                    string erpDb = LANTAVIAHelper.GetConfigString()["ERPDB"];
                    string TenantId = dr["TenantId"].ToString();


                    string TenantCode = dr["TenantCode"].ToString();

                    // Becomes {3}, the Base_Organization ID that limits the select to one
                    // organization's documents.
                    string ErpId = dr["ErpID"].ToString();
                    // Class name plus tenant code, so each tenant of this job gets its own key in
                    // LANTAVIAHelper.Time.
                    string _mstrJobKey = GetType().Name + TenantCode;
                    erpDb = string.Format(erpDb, TenantId);

                    #region 同步调出单
                    // Reads approved (Status=1) transfer-out lines changed on or after @LastTime.
                    // The From tenant and warehouse come from the line's out warehouse, and the To
                    // values come from the subline's in warehouse. Colspan joins fourteen
                    // attribute fields with '~', so ProjectCode P1 and batch B7 with all else
                    // empty give P1~B7 followed by twelve tildes. RETURN leaves the batch when
                    // #TempTrans is empty, so the statements appended below do nothing on that
                    // run.
                    string sql = @"
                                        SELECT distinct A1.DocNo AS TransferNO,
                                        CAST(A2.DocLineNo AS NVARCHAR(50)) AS Sequence,
                                        A3.Code AS FromWarehouseCode,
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
                                        '2' AS Type,
                                       A10.Name as TransUnit,
                                        A14.Memo as Memo,
                                        A1.CreatedBy as CreatePerson,
                                        A1.CreatedOn as CreateDateTime,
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
										INTO  #TempTrans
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
                                        where ISNULL(A2.ModifiedOn ,A2.CreatedOn)>=@LastTime and A1.Status=1 AND A13.ID='{3}' -- and a2.SrcDocInfo_SrcDoc_EntityID <>0

                                update #TempTrans set Colspan=isNULL(ProjectCode,'')+'~'+isNULL(cBatch,'')+'~'+isNULL(Version,'')+'~'+isNULL(Brand,'')+'~'+isNULL(cFree1,'')+'~'+isnull(cFree2,'')+'~'+isnull(cFree3,'')+'~'+isnull(cFree4,'')+'~'+isnull(cFree5,'')+'~'+isnull(cFree6,'')+'~'+isnull(cFree7,'')+'~'+isnull(cFree8,'')+'~'+isnull(cFree9,'')+'~'+isnull(cFree10,'')
                                select distinct
                                Colspan,ProjectCode,cFree1,cFree2,cFree3,cFree4,cFree5,cFree6,cFree7,cFree8,cFree9,cFree10,TenantId,cBatch,version ,brand
                                INTO #TempExtension
                                from  #TempTrans
                                        IF NOT EXISTS(SELECT * FROM #TempTrans)
                                        RETURN";
                    // The placeholders are still unformatted when the batch is handed over; they
                    // are filled only at the end.
                    sql = LANTAVIAHelper.Time(miJobName, _mstrJobKey, TenantId, sql, "#TempTrans");

                    #region 同步辅助属性
                    // Keys name LANTAVIAExtension columns and values are expressions over
                    // #TempExtension, aliased a. The tenant id is embedded as a literal.
                    Dictionary<string, string> dic4 = new Dictionary<string, string>();
                    dic4.Add("BatchCode", "a.cBatch");
                    dic4.Add("version", "a.version");
                    dic4.Add("brand", "a.brand");
                    dic4.Add("ProjectCode", "a.ProjectCode");
                    dic4.Add("cFree1", "a.cFree1");
                    dic4.Add("cFree2", "a.cFree2");
                    dic4.Add("cFree3", "a.cFree3");
                    dic4.Add("cFree4", "a.cFree4");
                    dic4.Add("cFree5", "a.cFree5");
                    dic4.Add("cFree6", "a.cFree6");
                    dic4.Add("cFree7", "a.cFree7");
                    dic4.Add("cFree8", "a.cFree8");
                    dic4.Add("cFree9", "a.cFree9");
                    dic4.Add("cFree10", "a.cFree10");

                    dic4.Add("Colspan", "a.Colspan");
                    dic4.Add("CreationTime", "GetDate()");
                    dic4.Add("CreatorUserId", "'job'");
                    dic4.Add("CreatorUserName", "'job'");
                    dic4.Add("TenantId", "'" + TenantId + "'");
                    // Only combinations with no LANTAVIAExtension row of the same Colspan in this
                    // tenant are inserted, so repeated runs add each combination once.
                    sql += LANTAVIAHelper.InsertSQL("LANTAVIAExtension", dic4) + @"#TempExtension a
                        LEFT JOIN LANTAVIAExtension b ON a.ProjectCode+'~'+a.cBatch+'~'+a.Version+'~'+a.Brand+'~'+a.cFree1+'~'+a.cFree2+'~'+a.cFree3+'~'+a.cFree4+'~'+a.cFree5+'~'+a.cFree6+'~'+a.cFree7+'~'+a.cFree8+'~'+a.cFree9+'~'+a.cFree10=b.Colspan   and a.TenantId=b.TenantId
                        WHERE b.Colspan IS NULL";
                    #endregion
                    // The lines starting with -- are SQL comments. The rest collects this tenant's
                    // Type '2' rows whose TransferDetailID, with NULL read as '', matches no
                    // InvDoc_TransOutLine ID. It deletes them before the update and insert run.
                    sql += "--删除数据\r\n                               -- DELETE LANTAVIATransfer where ISNULL(TransferDetailID,'') NOT IN ( SELECT autoID FROM {1}.dbo.TransVouchs ) \r\n\r\n                                SELECT  ISNULL(a.TransferDetailID,'') TransferDetailID INTO #tableLANTAVIATransfer\r\n                                FROM LANTAVIATransfer a With(NoLock)\r\n                                LEFT JOIN {1}.dbo.[InvDoc_TransOutLine] b With(NoLock) ON ISNULL(a.TransferDetailID,'')=b.ID\r\n	                                WHERE a.TenantId='{0}' and b.ID IS NULL   and a.Type='2'\r\n\r\n                                DELETE LANTAVIATransfer \r\n                                WHERE TenantId='{0}' and  ISNULL(TransferDetailID,'') IN ( SELECT TransferDetailID from #tableLANTAVIATransfer)\r\n                                AND Type='2'\r\n\r\n                                ";
                    sql += "\r\n";
                    #region 同步
                    // Keys name LANTAVIATransfer columns. Values read #TempTrans (a),
                    // LANTAVIAExtension (c), ICSINVENTORY (d) and the two warehouse lookups (e, f)
                    // joined below. The location columns are fixed at 0 and ''.
                    Dictionary<string, string> dic = new Dictionary<string, string>();
                    dic.Add("TransferNO", "a.TransferNO");
                    dic.Add("Sequence", "a.Sequence");
                    dic.Add("FromTenantId", "a.FromTenantId");
                    dic.Add("FromTenantCode", "a.FromTenantCode");
                    dic.Add("ToTenantId", "a.ToTenantId");
                    dic.Add("ToTenantCode", "a.ToTenantCode");
                    dic.Add("FromWarehouseId", "e.id");
                    dic.Add("ToWarehouseId", "f.id");
                    dic.Add("InventoryId", "d.id");
                    dic.Add("TransUnit", "a.TransUnit");
                    dic.Add("WarehouseQuantity", "a.Quantity");

                    dic.Add("FromWarehouseCode", "a.FromWarehouseCode");
                    dic.Add("ToWarehouseCode", "a.ToWarehouseCode");
                    dic.Add("FromLocationId", "0");
                    dic.Add("FromLocationCode", "''");
                    dic.Add("ToLocationId", "0");
                    dic.Add("ToLocationCode", "''");
                    dic.Add("Status", "a.Status");
                    dic.Add("InvCode", "a.InvCode");
                    dic.Add("Quantity", "a.Quantity");
                    dic.Add("Amount", "a.Amount");
                    dic.Add("Type", "a.Type");
                    dic.Add("Memo", "a.Memo");
                    dic.Add("CreateDateTime", "a.CreateDateTime");
                    dic.Add("CreatePerson", "a.CreatePerson");
                    dic.Add("TransferID", "a.TransferID");
                    dic.Add("TransferDetailID", "a.TransferDetailID");
                    dic.Add("ExtensionID", "c.ID");


                    // Each configured WMSColumn is copied from the #TempTrans column of the same
                    // name. A name equal to a key already in dic makes Add throw
                    // ArgumentException.
                    foreach (DataRow dr1 in dt4.Rows)
                    {
                        dic.Add(dr1["WMSColumn"].ToString(), "a." + dr1["WMSColumn"].ToString());
                    }

                    sql += "\r\n";
                    // Existing rows are matched by TransferDetailID and tenant. The inner joins
                    // skip lines whose Colspan or InvCode has no row in this tenant, and a
                    // warehouse code without a match leaves its Id NULL.
                    sql += LANTAVIAHelper.UpdateSQL("b", dic) + @" #TempTrans a
                            INNER JOIN LANTAVIATransfer b ON a.TransferDetailID=b.TransferDetailID    and a.TenantId=b.TenantId
                            inner join LANTAVIAExtension c on a.Colspan=c.Colspan  and a.TenantId=c.TenantId
                            INNER JOIN ICSINVENTORY d ON a.InvCode=d.ItemCode   and a.TenantId=d.TenantId
                            left JOIN LantaviaWarehouse e ON a.FromWarehouseCode=e.WarehouseCode   and a.TenantId=e.TenantId
                            left JOIN LantaviaWarehouse f ON a.ToWarehouseCode=f.WarehouseCode   and a.TenantId=f.TenantId
                            WHERE a.TenantId='" + TenantId + @"' ";

                    // Added after the update text is built, so only inserted rows get these
                    // values; CreationTime takes the ERP line's modification time.
                    dic.Add("InitialQuantity", "0");
                    dic.Add("TransferQuantity", "0");
                    dic.Add("CreationTime", "a.MTime");
                    dic.Add("CreatorUserId", "'job'");
                    dic.Add("CreatorUserName", "'job'");
                    dic.Add("TenantId", "'" + TenantId + "'");

                    sql += "\r\n";
                    // Inserts lines that have no LANTAVIATransfer row with that TransferDetailID
                    // in the tenant, under the same join rules as the update.
                    sql += LANTAVIAHelper.InsertSQL("LANTAVIATransfer", dic) + @"  #TempTrans a
                            LEFT JOIN LANTAVIATransfer b ON a.TransferDetailID=b.TransferDetailID    and a.TenantId=b.TenantId
                            inner join LANTAVIAExtension c on a.Colspan=c.Colspan  and a.TenantId=c.TenantId
                            INNER JOIN ICSINVENTORY d ON a.InvCode=d.ItemCode   and a.TenantId=d.TenantId
                            left JOIN LantaviaWarehouse e ON a.FromWarehouseCode=e.WarehouseCode   and a.TenantId=e.TenantId
                            left JOIN LantaviaWarehouse f ON a.ToWarehouseCode=f.WarehouseCode   and a.TenantId=f.TenantId
                            WHERE b.TransferDetailID IS NULL and a.TenantId='" + TenantId + @"' ";
                    #endregion
                    sql += "DROP TABLE #TempTrans";
                    #endregion

                    #endregion

                    // The three temp tables are dropped at the end of the batch.
                    sql += "  DROP TABLE #TempExtension" +
                                                      "  DROP TABLE #tableLANTAVIATransfer";
                    // Fills {0} with the tenant id, {1} with the database name, {2} with the extra
                    // columns and {3} with the ErpID. Format reads the whole batch, so any literal
                    // brace added to it must be written doubled.
                    sql = string.Format(sql, TenantId, erpDb, extensionColumns, ErpId);

                    // A single call runs the whole tenant batch.
                    LANTAVIAHelper.ExecuteDate(ConnectionString, sql);


                }
            }
            catch (Exception ex)
            {
                log.Error(ex.ToString());
            }

        }


    }
}
